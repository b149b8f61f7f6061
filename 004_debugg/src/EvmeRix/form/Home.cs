/*
 * Main window that hosts the Index2 page and two menu items, each running one job from a new
 * debugg.Test. collect covers the window with a layer and captures console output while the job
 * runs. It then echoes that output to the real console and shows the count lines in the status
 * bar.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EvmeRix.form
{
    /// <summary>
    /// 主窗口：调试页Index2，菜单运行发票采集(Test.aa)和清单采集(Test.bb)，采集时显示遮罩层，结束后状态栏显示采集数
    /// </summary>
    public class Home : Form
    {
        private MenuStrip menuStrip1;
        private ToolStripMenuItem 采集发票ToolStripMenuItem;
        private ToolStripMenuItem 采集清单ToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private debugg.Index2 index2;

        public Home()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            menuStrip1 = new MenuStrip();
            采集发票ToolStripMenuItem = new ToolStripMenuItem();
            采集清单ToolStripMenuItem = new ToolStripMenuItem();
            statusStrip1 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            index2 = new debugg.Index2();
            menuStrip1.SuspendLayout();
            statusStrip1.SuspendLayout();
            SuspendLayout();
            menuStrip1.Items.AddRange(new ToolStripItem[] { 采集发票ToolStripMenuItem, 采集清单ToolStripMenuItem });
            menuStrip1.Name = "menuStrip1";
            采集发票ToolStripMenuItem.Name = "采集发票ToolStripMenuItem";
            采集发票ToolStripMenuItem.Text = "采集发票";
            采集发票ToolStripMenuItem.Click += 采集发票ToolStripMenuItem_Click;
            采集清单ToolStripMenuItem.Name = "采集清单ToolStripMenuItem";
            采集清单ToolStripMenuItem.Text = "采集清单";
            采集清单ToolStripMenuItem.Click += 采集清单ToolStripMenuItem_Click;
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1 });
            statusStrip1.Name = "statusStrip1";
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            index2.Dock = DockStyle.Fill;
            index2.Name = "index2";
            ClientSize = new System.Drawing.Size(784, 425);
            Controls.Add(index2);
            Controls.Add(statusStrip1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            Name = "Home";
            Text = "EvmeRix";
            menuStrip1.ResumeLayout(false);
            statusStrip1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private void 采集发票ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            collect(new debugg.Test().aa);
        }

        private void 采集清单ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            collect(new debugg.Test().bb);
        }

        /// <summary>
        /// 遮罩层下运行采集；采集把各项数目写到控制台，结束后把其中的数目显示在状态栏
        /// </summary>
        private void collect(Action job)
        {
            MyOpaqueLayer layer = new MyOpaqueLayer(125, true);
            layer.Bounds = ClientRectangle;
            Controls.Add(layer);
            layer.BringToFront();
            // DoEvents lets the layer paint before the job blocks the UI thread.
            Application.DoEvents();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output goes to a buffer only while the job runs. The finally block restores
            // the console and removes the layer even if the job throws.
            Console.SetOut(output);
            try
            {
                job();
            }
            catch (Exception ex)
            {
                LogHelper.Error("采集出错：" + ex.Message);
                Console.WriteLine("采集出错：" + ex.Message);
            }
            finally
            {
                Console.SetOut(console);
                Controls.Remove(layer);
                layer.Dispose();
            }
            console.Write(output.ToString());
            string[] lines = output.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The status text joins with two spaces every line that contains "数：" or starts with
            // "采集出错", followed by the last line starting with "受影响的行", if there is one.
            toolStripStatusLabel1.Text = string.Join("  ", lines.Where(l => l.Contains("数：") || l.StartsWith("采集出错"))
                .Concat(lines.Where(l => l.StartsWith("受影响的行")).Reverse().Take(1)).ToArray());
        }
    }
}
