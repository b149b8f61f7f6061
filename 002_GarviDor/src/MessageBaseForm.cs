/*
 * Builds a borderless, screen-centred dialog shell without a taskbar entry: a 30-pixel blue title
 * strip above a white body framed by one blue pixel on the left, right and bottom.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarviDor
{
    /// <summary>
    /// 消息框的基础窗体：无边框，上方标题栏，下方内容区
    /// </summary>
    public class MessageBaseForm : Form
    {
        protected Panel pnlForm;
        protected Panel TitleArea;
        protected Panel pnlCaption;
        protected Label lblTitle;
        protected Panel BodyBounds;
        protected Panel BodyClient;

        public MessageBaseForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.pnlForm = new Panel();
            this.TitleArea = new Panel();
            this.pnlCaption = new Panel();
            this.lblTitle = new Label();
            this.BodyBounds = new Panel();
            this.BodyClient = new Panel();
            this.SuspendLayout();
            // 标题栏
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.Font = new Font("微软雅黑", 10F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.pnlCaption.Dock = DockStyle.Fill;
            this.pnlCaption.BackColor = Color.FromArgb(71, 127, 232);
            this.pnlCaption.Controls.Add(this.lblTitle);
            this.TitleArea.Dock = DockStyle.Top;
            this.TitleArea.Height = 30;
            this.TitleArea.Controls.Add(this.pnlCaption);
            // 内容区，外留 1 像素边框
            this.BodyClient.Dock = DockStyle.Fill;
            this.BodyClient.BackColor = Color.White;
            this.BodyBounds.Dock = DockStyle.Fill;
            this.BodyBounds.Padding = new Padding(1, 0, 1, 1);
            this.BodyBounds.BackColor = Color.FromArgb(71, 127, 232);
            this.BodyBounds.Controls.Add(this.BodyClient);
            this.pnlForm.Dock = DockStyle.Fill;
            this.pnlForm.Controls.Add(this.BodyBounds);
            this.pnlForm.Controls.Add(this.TitleArea);
            this.Controls.Add(this.pnlForm);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
