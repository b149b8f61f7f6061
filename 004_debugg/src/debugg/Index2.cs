/*
 * A debug panel that passes a data file path typed by the user to BaiwangBuild.buildBw and shows
 * the status code and message, stamped with the current time, in label4. The version flag and
 * device number are derived from the file name and the init flag from the checkbox. The control's
 * context menu runs a lookup of three kinds of invoicing software through RegistryKeyHelper and
 * lists each tax number, device and database file found.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using EvmeRix;
using EvmeRix.cs;

namespace debugg
{
	public class Index2 : UserControl
	{
		private Button button1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem 查询开票软件ToolStripMenuItem;
		private ContextMenuStrip contextMenuStrip2;
		private ToolStripMenuItem toolStripMenuItem1;

		private ToolStripMenuItem jXFPToolStripMenuItem;

		private ToolStripMenuItem xXFPToolStripMenuItem;

		private ToolStripMenuItem xXFPMXToolStripMenuItem;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripMenuItem jdcfpkjToolStripMenuItem;

		private ToolStripMenuItem zzsfpkjToolStripMenuItem;

		private ToolStripMenuItem zzsfpkjmxToolStripMenuItem;

		private ToolStripMenuItem zzsfpkjqdToolStripMenuItem;

		private ToolStripMenuItem hyfpfpkjToolStripMenuItem;

		private ToolStripMenuItem hyfpfpkjmxToolStripMenuItem;

		private ToolStripMenuItem jdcfpkjToolStripMenuItem1;

		private Label label1;

		private TextBox textBox1;

		private Label label2;

		private Button button2;

		private Label label4;
		private CheckBox checkBox1;
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			button1 = new System.Windows.Forms.Button();
			contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
			查询开票软件ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(components);
			toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			jXFPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			xXFPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			xXFPMXToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			jdcfpkjToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			zzsfpkjToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			zzsfpkjmxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			zzsfpkjqdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			hyfpfpkjToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			hyfpfpkjmxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			jdcfpkjToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			label1 = new System.Windows.Forms.Label();
			textBox1 = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			button2 = new System.Windows.Forms.Button();
			label4 = new System.Windows.Forms.Label();
			checkBox1 = new System.Windows.Forms.CheckBox();
			contextMenuStrip1.SuspendLayout();
			contextMenuStrip2.SuspendLayout();
			SuspendLayout();
			button1.Location = new System.Drawing.Point(34, 191);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(76, 28);
			button1.TabIndex = 20;
			button1.Text = "调试";
			button1.UseVisualStyleBackColor = true;
			button1.Click += button1_Click;
			contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[1] { 查询开票软件ToolStripMenuItem });
			contextMenuStrip1.Name = "contextMenuStrip1";
			contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			contextMenuStrip1.ShowImageMargin = false;
			contextMenuStrip1.Size = new System.Drawing.Size(122, 26);
			查询开票软件ToolStripMenuItem.Name = "查询开票软件ToolStripMenuItem";
			查询开票软件ToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			查询开票软件ToolStripMenuItem.Text = "查询开票软件";
			查询开票软件ToolStripMenuItem.Click += 查询开票软件ToolStripMenuItem_Click;
			contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[12] { toolStripMenuItem1, jXFPToolStripMenuItem, xXFPToolStripMenuItem, xXFPMXToolStripMenuItem, toolStripSeparator1, jdcfpkjToolStripMenuItem, zzsfpkjToolStripMenuItem, zzsfpkjmxToolStripMenuItem, zzsfpkjqdToolStripMenuItem, hyfpfpkjToolStripMenuItem, hyfpfpkjmxToolStripMenuItem, jdcfpkjToolStripMenuItem1 });
			contextMenuStrip2.Name = "contextMenuStrip1";
			contextMenuStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			contextMenuStrip2.ShowImageMargin = false;
			contextMenuStrip2.Size = new System.Drawing.Size(116, 252);
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new System.Drawing.Size(115, 22);
			toolStripMenuItem1.Text = "collect_log";
			jXFPToolStripMenuItem.Name = "jXFPToolStripMenuItem";
			jXFPToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			jXFPToolStripMenuItem.Text = "JXFP";
			xXFPToolStripMenuItem.Name = "xXFPToolStripMenuItem";
			xXFPToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			xXFPToolStripMenuItem.Text = "XXFP";
			xXFPMXToolStripMenuItem.Name = "xXFPMXToolStripMenuItem";
			xXFPMXToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			xXFPMXToolStripMenuItem.Text = "XXFP_MX";
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(112, 6);
			jdcfpkjToolStripMenuItem.Name = "jdcfpkjToolStripMenuItem";
			jdcfpkjToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			jdcfpkjToolStripMenuItem.Text = "jdc_fpkj";
			zzsfpkjToolStripMenuItem.Name = "zzsfpkjToolStripMenuItem";
			zzsfpkjToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			zzsfpkjToolStripMenuItem.Text = "zzs_fpkj";
			zzsfpkjmxToolStripMenuItem.Name = "zzsfpkjmxToolStripMenuItem";
			zzsfpkjmxToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			zzsfpkjmxToolStripMenuItem.Text = "zzs_fpkj_mx";
			zzsfpkjqdToolStripMenuItem.Name = "zzsfpkjqdToolStripMenuItem";
			zzsfpkjqdToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			zzsfpkjqdToolStripMenuItem.Text = "zzs_fpkj_qd";
			hyfpfpkjToolStripMenuItem.Name = "hyfpfpkjToolStripMenuItem";
			hyfpfpkjToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			hyfpfpkjToolStripMenuItem.Text = "hyfp_fpkj";
			hyfpfpkjmxToolStripMenuItem.Name = "hyfpfpkjmxToolStripMenuItem";
			hyfpfpkjmxToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			hyfpfpkjmxToolStripMenuItem.Text = "hyfp_fpkj_mx";
			jdcfpkjToolStripMenuItem1.Name = "jdcfpkjToolStripMenuItem1";
			jdcfpkjToolStripMenuItem1.Size = new System.Drawing.Size(115, 22);
			jdcfpkjToolStripMenuItem1.Text = "jdc_fpkj";
			label1.AutoSize = true;
			label1.ForeColor = System.Drawing.Color.Red;
			label1.Location = new System.Drawing.Point(31, 255);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(40, 20);
			label1.TabIndex = 21;
			label1.Text = "结果:";
			textBox1.Font = new System.Drawing.Font("宋体", 10f);
			textBox1.Location = new System.Drawing.Point(34, 56);
			textBox1.Multiline = true;
			textBox1.Name = "textBox1";
			textBox1.Size = new System.Drawing.Size(673, 44);
			textBox1.TabIndex = 22;
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(29, 33);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(107, 20);
			label2.TabIndex = 23;
			label2.Text = "百望数据路径：";
			button2.Location = new System.Drawing.Point(713, 56);
			button2.Name = "button2";
			button2.Size = new System.Drawing.Size(50, 44);
			button2.TabIndex = 24;
			button2.Text = "清空";
			button2.UseVisualStyleBackColor = true;
			button2.Click += button2_Click;
			label4.AutoSize = true;
			label4.ForeColor = System.Drawing.Color.Red;
			label4.Location = new System.Drawing.Point(80, 255);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(65, 20);
			label4.TabIndex = 28;
			label4.Text = "调试结果";
			checkBox1.AutoSize = true;
			checkBox1.Checked = true;
			checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			checkBox1.Location = new System.Drawing.Point(118, 194);
			checkBox1.Name = "checkBox1";
			checkBox1.Size = new System.Drawing.Size(70, 24);
			checkBox1.TabIndex = 29;
			checkBox1.Text = "初始化";
			checkBox1.UseVisualStyleBackColor = true;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			Controls.Add(checkBox1);
			Controls.Add(label4);
			Controls.Add(button2);
			Controls.Add(label2);
			Controls.Add(textBox1);
			Controls.Add(label1);
			Controls.Add(button1);
			ContextMenuStrip = contextMenuStrip1;
			Font = new System.Drawing.Font("微软雅黑", 10f);
			Name = "Index2";
			Size = new System.Drawing.Size(784, 377);
			contextMenuStrip1.ResumeLayout(false);
			contextMenuStrip2.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
		/// <summary>
		/// Both context menus are registered with this container in InitializeComponent, so Dispose
		/// releases them along with it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		public Index2()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Trace: "D:\data\12345_V5.dat" gives version "1" and deviceNo "12345";
		/// "D:\data\12345.dat" gives version "0" and the same deviceNo.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			label4.Text = string.Empty;
			string dataPath = textBox1.Text;
			int resultCode;
			if (string.IsNullOrEmpty(dataPath))
			{
				setResult("路径为空");
				return;
			}
			string version = "0";
			string isInit = "0";
			// The suffix checks are case-sensitive, so "_v5.dat" keeps version "0".
			if (dataPath.EndsWith("_UKey.dat") || dataPath.EndsWith("_V5.dat") || dataPath.EndsWith("_V3.dat") || dataPath.EndsWith("_V2.dat"))
			{
				version = "1";
			}
			if (checkBox1.Checked)
			{
				isInit = "1";
			}
			// Only backslashes split the path; with forward slashes the whole path is one segment,
			// so "D:/a/123.dat" yields deviceNo "D:/a/123".
			string[] segments = dataPath.Split('\\');
			// Stays empty when no segment ends with ".dat", and the native call is still made.
			string deviceNo = "";
			foreach (string segment in segments)
			{
				if (!string.IsNullOrEmpty(segment) && segment.EndsWith(".dat"))
				{
					// The tags are removed anywhere in the name, not only before ".dat":
					// "A_V2B.dat" becomes "AB".
					deviceNo = segment.Replace("_UKey", "").Replace("_V5", "").Replace("_V3", "").Replace("_V2", "")
						.Replace(".dat", "");
					break;
				}
			}
			// When the call throws, resultCode is 0 and message holds the exception message, so "0:
			// ..." shows a failure, not a device result.
			string message = BaiwangBuild.buildBw(dataPath, version, isInit, deviceNo, out resultCode);
			setResult(string.Format("{0}: {1}", resultCode, message));
		}
		private string getTime()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		private void setResult(string msg)
		{
			label4.Text = getTime() + "\r\n" + msg;
		}
		private void button2_Click(object sender, EventArgs e)
		{
			textBox1.Text = string.Empty;
		}
		private void 查询开票软件ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The three lookups append to one builder in this order; HX passes a path getter
			// returning null, which concatenates as empty text.
			StringBuilder sb = new StringBuilder();
			findSoftware(sb, "航信", 1, () => null, RegistryKeyHelper.getTaxNoList_HX, RegistryKeyHelper.selectHXDbFiles, RegistryKeyHelper.getSqliteDllByTaxNo_HX);
			findSoftware(sb, "百望", 2, RegistryKeyHelper.getBWAppInstrallPath, RegistryKeyHelper.getTaxNoList_BW, RegistryKeyHelper.selectBWDbFiles, RegistryKeyHelper.findBWDbFile);
			findSoftware(sb, "税务UKey", 3, RegistryKeyHelper.getUKAppInstrallPath, RegistryKeyHelper.getTaxNoList_UK, RegistryKeyHelper.selectUKDbFiles, RegistryKeyHelper.findUKDbFile);
			// TrimEnd drops the newline left by the last AppendLine.
			setResult(sb.ToString().TrimEnd());
		}
		/// <summary>
		/// 查找一种开票软件(1:航信,2:百望,3:UK)：安装路径、税号，及每个开票机号的数据库文件
		/// </summary>
		private void findSoftware(StringBuilder sb, string name, int taxEquipmentIndex, Func<string> installPath, Func<List<string>> taxNoList, Func<string, List<string>> deviceNoList, Func<string, string, string> dataFile)
		{
			// Lines appended before an exception stay in sb, so one software can show partial
			// results followed by "未找到".
			try
			{
				List<string> taxNos = taxNoList();
				if (taxNos == null || taxNos.Count == 0)
				{
					sb.AppendLine(name + "：未找到");
					return;
				}
				sb.AppendLine(name + "：" + installPath() + " 税号：" + string.Join(",", taxNos));
				foreach (string taxNo in taxNos)
				{
					// A null device list is treated as empty, leaving only the tax number line.
					foreach (string deviceNo in deviceNoList(taxNo) ?? new List<string>())
					{
						// For HX the path carries the connection options after ';'.
						string dbFile = RegistryKeyHelper.getSqliteDbFilePath(taxEquipmentIndex, taxNo, deviceNo);
						// A path without ';' is kept whole; when no usable database is found, the
						// path from dataFile is shown with a not-found note instead.
						sb.AppendLine("  " + taxNo + " 开票机号" + deviceNo + "：" + (dbFile != null ? dbFile.Split(';')[0] : dataFile(taxNo, deviceNo) + "（未找到可用数据库）"));
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("查询" + name + "开票软件出错：" + ex.Message);
				sb.AppendLine(name + "：未找到");
			}
		}
	}
}
