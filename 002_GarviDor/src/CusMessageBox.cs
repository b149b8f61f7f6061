/*
 * Shows a modal message dialog on the MessageBaseForm frame, mirroring MessageBox.Show: each
 * static Show overload builds a new box and returns the DialogResult from ShowDialog. The
 * constructor creates the controls and sets the form height from an estimated line count of the
 * text. It then maps the MessageBoxButtons value onto three fixed buttons, relabelling, hiding and
 * moving them so the visible ones stay against the right edge, and maps the MessageBoxIcon value
 * onto an embedded bitmap. Which button gets focus is decided only after the form is shown, from
 * the buttons left visible. Every button closes the dialog through its DialogResult and shares one
 * click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GarviDor.Properties;

namespace GarviDor
{
    /// <summary>
    /// 自定义消息框，之所以自定义，是因为系统自带的 消息框 虽然有图标，但没有对应的样式，过于简陋
    /// </summary>
    public class CusMessageBox : MessageBaseForm
    {
        #region 设计器自动生成的字段
        private System.ComponentModel.IContainer components;
        private ImageList imageList1;
        private Panel pnlBottom;
        private Button btnNo;
        private Button btnCancel; 
        private Button btnYes;
        private Panel pnlMid;
        private Label lblMsg;
        private PictureBox picEventIco;
        #endregion
        /// <summary>
        /// 初始化消息框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="text">内容</param>
        /// <param name="buttons">消息框显示哪些按钮</param>
        /// <param name="icon">消息框上显示哪些图标</param>
        /// <param name="defaultButton">消息框上的默认按钮</param>
        public CusMessageBox(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Must come first in the constructor, because every later step touches the controls it
            // creates.
            InitializeMessageBoxComponent();
            this.lblTitle.Text = "  " + title;
            // 计算出消息框需要的高度
            int lines = GetRowCount(text.Replace(@"\n", "\n"));
            // Twenty pixels per estimated row, floored at 100, plus 100 for the rest of the form:
            // 2 rows give 40, raised to 100, so the form is 200 high; 5 rows also give 200; 6 rows
            // give 220.
            int h = lines * 20;
            if (h < 100)
                h = 100;
            this.Height = h+100;
            // The label gets Environment.NewLine instead of '\n' for display; line breaks already
            // present in text are kept as they are.
            this.lblMsg.Text = text.Replace(@"\n", Environment.NewLine);
            // SetMyDefaultButton reads the Visible flags that SetMyButtons sets, so the button
            // setup must run first. Visible and Focus only take effect once the box is shown.
            SetMyButtons(buttons);
            SetMyIcon(icon);
            // defaultButton is captured in the closure; Shown fires only the first time the form
            // is displayed.
            this.Shown += delegate { SetMyDefaultButton(defaultButton); };
            // Keeps the icon vertically centred whenever the middle panel is resized, for example
            // when the form height changes.
            this.pnlMid.SizeChanged += new EventHandler(pnlMid_SizeChanged);
        }
        #region Public 显示方法
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="msg">消息</param>
        /// <param name="messageBoxButtons">消息框按钮集合</param>
        /// <param name="messageBoxIcon">显示警告或错误的信息窗口</param>
        /// <param name="messageBoxDefaultButton">消息框中的默认按钮</param>
        /// <returns>DialogResult对象的值之一</returns>
        public static DialogResult Show(string title, string msg, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon, MessageBoxDefaultButton messageBoxDefaultButton)
        {
            DialogResult dr;
            // Each call creates a new box; the result is the DialogResult of the button that
            // closed it, for example DialogResult.Cancel when Cancel is clicked in an OKCancel
            // box.
            CusMessageBox cmb = new CusMessageBox (title, msg, messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
            dr = cmb.ShowDialog();
            return dr;
        }
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns>DialogResult对象的值之一</returns>
        public static DialogResult Show(string msg)
        {
            DialogResult dr;
            // Defaults shared by the short overloads: the title 提示, a single OK button, and the
            // Information icon. Information has the same value as Asterisk, so SetMyIcon shows the
            // tips1 image. Focus goes to the first button.
            CusMessageBox cmb = new CusMessageBox ("提示", msg, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            dr = cmb.ShowDialog();
            return dr;
        }
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="msg">消息</param>
        /// <returns>DialogResult对象的值之一</returns>
        public static DialogResult Show(string title,string msg)
        {
            DialogResult dr;
            CusMessageBox cmb = new CusMessageBox (title, msg, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            dr = cmb.ShowDialog();
            return dr;
        }
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="owner">控件</param>
        /// <returns>DialogResult对象的值之一</returns>
        public static DialogResult Show(string msg, Control owner)
        {
            DialogResult dr;
            CusMessageBox cmb = new CusMessageBox ("提示", msg, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            // Passing owner makes that control's window the owner of the dialog, so the box is
            // modal to it.
            dr = cmb.ShowDialog(owner);
            return dr;
        }
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="msg">消息</param>
        /// <param name="messageBoxButtons">消息框按钮集合</param>
        /// <param name="messageBoxIcon">显示警告或错误的信息窗口</param>
        /// <returns>DialogResult对象的值之一</returns>
        public static DialogResult Show(string title, string msg, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            DialogResult dr;
            // Same as the full overload, with focus on the first visible button.
            CusMessageBox cmb = new CusMessageBox (title, msg, messageBoxButtons, messageBoxIcon, MessageBoxDefaultButton.Button1);
            dr = cmb.ShowDialog();
            return dr;
        }
        #endregion
        #region 自定义方法
        /// <summary>
        /// 计算消息行数量
        /// </summary>
        private int GetRowCount(string str)
        {
            // Lines of 10 and 44 characters: the split yields 2 entries, so rowcount starts at 2.
            string[] ss= str.Split('\n');
            double rowcount = ss.Length;
            for (int i = 0; i < ss.Length; i++)
            {
                if (ss[i] != null)
                {
                    // Each line counts one row for itself plus its length divided by 22, taking
                    // about 22 characters as one wrapped row.
                    rowcount += ss[i].Length / 22.0;
                }
            }
            // Truncates the total and adds one. The example above gives 2 + 0.45 + 2.0 = 4.45, so
            // 5. An empty string splits into one empty line, giving 1 + 0 + 1 = 2.
            return (int)rowcount+1;
        }
        /// <summary>
        /// 图标置于容器中间
        /// </summary>
        private void pnlMid_SizeChanged(object sender, EventArgs e)
        {
            // Centres the 32-pixel icon in the panel height and keeps its X. At the designed panel
            // height of 114 this is (114 - 32) / 2 = 41, the designer's Y.
            int y = (pnlMid.Height - picEventIco.Height) / 2;
            picEventIco.Location = new System.Drawing.Point(picEventIco.Location.X, y);
        }
        /// <summary>
        /// 处理按钮
        /// </summary>
        /// <param name="messageBoxButtons">消息框按钮集合</param>
        private void SetMyButtons(MessageBoxButtons messageBoxButtons)
        {
            // The designer places btnYes, btnNo and btnCancel left to right at X 137, 218 and 299.
            // Each case relabels the buttons, sets the DialogResult each returns, and hides or
            // moves them so the visible ones stay packed against the right. Values not listed keep
            // the designer's texts, results and positions.
            switch (messageBoxButtons)
            {
                case MessageBoxButtons.OK:
                    this.btnYes.Text = "确认";
                    this.btnYes.DialogResult = DialogResult.OK;
                    // A lone OK button takes the rightmost slot.
                    this.btnYes.Location = btnCancel.Location;
                    this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnNo.Visible = false;
                    this.btnCancel.Visible = false;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.btnYes.Text = "确认";
                    this.btnYes.DialogResult = DialogResult.OK;
                    this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnNo.Visible = false;
                    this.btnCancel.Text = "取消";
                    this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnCancel.DialogResult = DialogResult.Cancel;
                    // btnNo is hidden, so OK moves into its middle slot next to Cancel.
                    this.btnYes.Location = btnNo.Location;
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    // All three stay at their designer positions, left to right Abort, Retry,
                    // Ignore.
                    this.btnYes.Text = "终止";
                    this.btnYes.DialogResult = DialogResult.Abort;
                    this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnNo.Text = "重试";
                    this.btnNo.DialogResult = DialogResult.Retry;
                    this.btnNo.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnCancel.Text = "忽略";
                    this.btnCancel.DialogResult = DialogResult.Ignore;
                    this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.btnYes.Text = "是";
                    this.btnYes.DialogResult = DialogResult.Yes;
                    this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnNo.Text = "否";
                    this.btnNo.DialogResult = DialogResult.No;
                    this.btnNo.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnCancel.Text = "取消";
                    this.btnCancel.DialogResult = DialogResult.Cancel;
                    this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
                    break;
                case MessageBoxButtons.YesNo:
                    this.btnYes.Text = "是";
                    this.btnYes.DialogResult = DialogResult.Yes;
                    this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnNo.Text = "否";
                    this.btnNo.DialogResult = DialogResult.No;
                    this.btnNo.Cursor = System.Windows.Forms.Cursors.Hand;
                    // Order matters: btnYes must copy btnNo's middle slot before btnNo moves to
                    // the right slot. Swapping these two lines would put both buttons at X 299.
                    this.btnYes.Location = btnNo.Location;
                    this.btnNo.Location = btnCancel.Location;
                    this.btnCancel.Visible = false;
                    break;
                case MessageBoxButtons.RetryCancel:
                    // Retry and Cancel already sit in the middle and right slots, so only btnYes
                    // has to be hidden.
                    this.btnNo.Text = "重试";
                    this.btnNo.DialogResult = DialogResult.Retry;
                    this.btnNo.Cursor = System.Windows.Forms.Cursors.Hand;
                    this.btnCancel.Text = "取消";
                    this.btnCancel.DialogResult = DialogResult.Cancel;
                    this.btnYes.Visible = false;
                    break;
            }
        }
        /// <summary>
        /// 处理图标
        /// </summary>
        /// <param name="messageBoxIcon">显示警告或错误的信息窗口</param>
        private void SetMyIcon(MessageBoxIcon messageBoxIcon)
        {
            // MessageBoxIcon aliases share values, so Hand also covers Error and Stop, Exclamation
            // covers Warning, and Asterisk covers Information. Question has no case and leaves the
            // picture box without an image.
            switch (messageBoxIcon)
            {
                case MessageBoxIcon.None:
                    this.picEventIco.Image = null;
                    break;
                case MessageBoxIcon.Hand:
                    System.Reflection.Assembly p = this.GetType().Assembly;
                    // Writes every manifest resource name of the assembly to the console; the
                    // image chosen does not depend on it.
                    foreach(string ss in p.GetManifestResourceNames())
                    {
                        Console.WriteLine(ss);
                    }
                    // Looked up by name in the project resources; GetObject returns null for a
                    // name it cannot find, which leaves the picture empty.
                    this.picEventIco.Image = (Bitmap)Resources.ResourceManager.GetObject("error");
                    break;
                case MessageBoxIcon.Exclamation:
                    this.picEventIco.Image = (Bitmap)Resources.ResourceManager.GetObject("warn1");
                    break;
                case MessageBoxIcon.Asterisk:
                    this.picEventIco.Image = (Bitmap)Resources.ResourceManager.GetObject("tips1");
                    break;
            }
        }
        /// <summary>
        /// 处理默认按钮
        /// </summary>
        /// <param name="messageBoxDefaultButton">消息框中的默认按钮</param>
        private void SetMyDefaultButton(MessageBoxDefaultButton messageBoxDefaultButton)
        {
            // In every button layout the visible buttons sit left to right in the order Yes, No,
            // Cancel. Button1 therefore focuses the first visible one in that order.
            if (messageBoxDefaultButton == MessageBoxDefaultButton.Button1)
            {
                if (this.btnYes.Visible)
                    this.btnYes.Focus();
                else if (this.btnNo.Visible)
                    this.btnNo.Focus();
                else if (this.btnCancel.Visible)
                    this.btnCancel.Focus();
            }
            // Button2 picks the second visible button, or the only one when just one is shown.
            // OKCancel shows Yes and Cancel, so Cancel gets focus; a lone OK keeps focus on Yes.
            if (messageBoxDefaultButton == MessageBoxDefaultButton.Button2)
            {
                if (this.btnYes.Visible)
                {
                    if (this.btnNo.Visible)
                        this.btnNo.Focus();
                    else if (this.btnCancel.Visible)
                        this.btnCancel.Focus();
                    else
                        this.btnYes.Focus();
                }
                else if (this.btnNo.Visible)
                {
                    if (this.btnCancel.Visible)
                        this.btnCancel.Focus();
                    else
                        this.btnNo.Focus();
                }
                else if (this.btnCancel.Visible)
                    this.btnCancel.Focus();
            }
            // Button3 picks the rightmost visible button, so with two buttons it matches Button2
            // and with one it matches Button1.
            if (messageBoxDefaultButton == MessageBoxDefaultButton.Button3)
            {
                if(this.btnCancel.Visible)
                    this.btnCancel.Focus();
                else if (this.btnNo.Visible)
                    this.btnNo.Focus();
                else if (this.btnYes.Visible)
                    this.btnYes.Focus();
            }
        }
        /// <summary>
        /// 退出
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            // Click handler shared by all three buttons; the value ShowDialog returns comes from
            // the clicked button's DialogResult property, not from this method.
            this.Dispose();
        }
        #endregion
        #region Windows 窗体设计器生成的成员
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the ImageList created in InitializeMessageBoxComponent, so disposing
            // it releases that list with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// Builds this dialog's own controls inside the inherited panels; the constructor calls it
        /// to set up the form.
        /// </summary>
        private void InitializeMessageBoxComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CusMessageBox));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnNo = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.pnlMid = new System.Windows.Forms.Panel();
            this.lblMsg = new System.Windows.Forms.Label();
            this.picEventIco = new System.Windows.Forms.PictureBox();
            // Layout is suspended on each changed container and resumed at the end, so docking and
            // anchoring are worked out once, after all sizes are set.
            this.pnlForm.SuspendLayout();
            this.TitleArea.SuspendLayout();
            this.BodyBounds.SuspendLayout();
            this.BodyClient.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlMid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picEventIco)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlForm
            // 
            this.pnlForm.Size = new System.Drawing.Size(400, 200);
            // 
            // BodyBounds
            // 
            this.BodyBounds.Size = new System.Drawing.Size(400, 170);
            // 
            // BodyClient
            // 
            this.BodyClient.Controls.Add(this.pnlMid);
            // Added after pnlMid, so this bottom panel is docked first and takes the lower 50
            // pixels, leaving the rest to the Fill panel.
            this.BodyClient.Controls.Add(this.pnlBottom);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.White;
            this.pnlBottom.Controls.Add(this.btnNo);
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnYes);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 114);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(388, 50);
            this.pnlBottom.TabIndex = 8;
            // 
            // btnNo
            // 
            this.btnNo.BackColor = System.Drawing.Color.DodgerBlue;
            // This DialogResult and the texts below are defaults that SetMyButtons replaces or
            // hides for each listed buttons value.
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNo.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Bold);
            this.btnNo.ForeColor = System.Drawing.Color.White;
            this.btnNo.ImageKey = "(无)";
            this.btnNo.Location = new System.Drawing.Point(218, 9);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 30);
            this.btnNo.TabIndex = 17;
            this.btnNo.Text = "否";
            this.btnNo.UseVisualStyleBackColor = true;
            // All three buttons use btnYes_Click.
            this.btnNo.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Bold);
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.ImageKey = "(无)";
            this.btnCancel.Location = new System.Drawing.Point(299, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 30);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnYes
            // 
            this.btnYes.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnYes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnYes.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Bold);
            this.btnYes.ForeColor = System.Drawing.Color.White;
            this.btnYes.ImageKey = "(无)";
            // X positions 137, 218 and 299 are the left, middle and right slots that SetMyButtons
            // moves buttons between.
            this.btnYes.Location = new System.Drawing.Point(137, 9);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 30);
            this.btnYes.TabIndex = 15;
            this.btnYes.Text = "是";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // pnlMid
            // 
            this.pnlMid.BackColor = System.Drawing.Color.Transparent;
            this.pnlMid.Controls.Add(this.lblMsg);
            this.pnlMid.Controls.Add(this.picEventIco);
            // Fills whatever pnlBottom leaves, so it grows with the form height set in the
            // constructor.
            this.pnlMid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMid.Location = new System.Drawing.Point(0, 0);
            this.pnlMid.Name = "pnlMid";
            this.pnlMid.Size = new System.Drawing.Size(388, 114);
            this.pnlMid.TabIndex = 9;
            // 
            // lblMsg
            // 
            this.lblMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMsg.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblMsg.Location = new System.Drawing.Point(60, 4);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(322, 106);
            this.lblMsg.TabIndex = 3;
            this.lblMsg.Text = "";
            // The label is anchored on all four sides, so it stretches with pnlMid; MiddleLeft
            // keeps short messages vertically centred beside the icon.
            this.lblMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picEventIco
            // 
            this.picEventIco.Anchor = System.Windows.Forms.AnchorStyles.Left;
            // Anchored only on the left; its vertical position is set by pnlMid_SizeChanged, and
            // 41 is the centred Y at the designed panel height.
            this.picEventIco.Location = new System.Drawing.Point(15, 41);
            this.picEventIco.Name = "picEventIco";
            this.picEventIco.Size = new System.Drawing.Size(32, 32);
            this.picEventIco.TabIndex = 2;
            this.picEventIco.TabStop = false;
            this.picEventIco.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.picEventIco.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // CusMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.Name = "SysMessageBox";
            this.Text = "SysMessageBox";
            // Keeps the box above other top-level windows.
            this.TopMost = true;
            this.pnlForm.ResumeLayout(false);
            this.TitleArea.ResumeLayout(false);
            this.BodyBounds.ResumeLayout(false);
            this.BodyClient.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlMid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picEventIco)).EndInit();
            this.ResumeLayout(false);

        }
        private void InitializeComponent()
        {
            this.pnlForm.SuspendLayout();
            this.TitleArea.SuspendLayout();
            this.BodyBounds.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlForm
            // 
            this.pnlForm.Size = new System.Drawing.Size(397, 203);
            // 
            // TitleArea
            // 
            this.TitleArea.Size = new System.Drawing.Size(397, 30);
            // 
            // pnlCaption
            // 
            this.pnlCaption.Size = new System.Drawing.Size(397, 30);
            // 
            // lblTitle
            // 
            this.lblTitle.Size = new System.Drawing.Size(397, 30);
            // 
            // BodyBounds
            // 
            this.BodyBounds.Size = new System.Drawing.Size(397, 173);
            // 
            // BodyClient
            // 
            this.BodyClient.Size = new System.Drawing.Size(395, 172);
            this.BodyClient.Paint += new System.Windows.Forms.PaintEventHandler(this.BodyClient_Paint);
            // 
            // CusMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(397, 203);
            this.Margin = new System.Windows.Forms.Padding(32, 16, 32, 16);
            this.Name = "CusMessageBox";
            this.pnlForm.ResumeLayout(false);
            this.TitleArea.ResumeLayout(false);
            this.BodyBounds.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
        private void BodyClient_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
