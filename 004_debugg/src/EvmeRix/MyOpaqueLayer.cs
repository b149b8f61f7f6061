/*
 * Draws a control that covers its own area with a fill of its BackColor, and can hold a loading
 * picture centered inside it. The fill is see-through when TransparentBG is true and solid
 * otherwise. The constructor sets the Opaque style and the creation parameters add an extended
 * style bit, so the only painting comes from OnPaint. OnPaint reads the two fields that the
 * TransparentBG and Alpha setters change; each setter then asks for a repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace EvmeRix
{
    [ToolboxBitmap(typeof(MyOpaqueLayer))]
    public class MyOpaqueLayer : System.Windows.Forms.Control
    {
        private bool _transparentBG = true;
        private int _alpha = 125;

        private System.ComponentModel.Container components = new System.ComponentModel.Container();


        /// <summary>
        /// Defaults to an alpha of 125 with the loading picture shown.
        /// </summary>
        public MyOpaqueLayer():this(125,true)
        {

        }
        public MyOpaqueLayer(Int32 Alpha, bool IsShowLoadingImage)
        {

            // With Opaque set, the framework skips erasing the background, so the fill drawn in
            // OnPaint is all that covers the area.
            SetStyle(ControlStyles.Opaque, true);

            CreateControl();
            _alpha = Alpha;
            if (IsShowLoadingImage)
            {
                PictureBox p = new PictureBox();
                p.BackColor = Color.White;
                p.Image = debugg.Properties.Resources.loading;
                p.Name = "pictureBox_Loading";
                p.Size = new System.Drawing.Size(48, 48);
                p.SizeMode = PictureBoxSizeMode.AutoSize;
                // The picture is centered from this control's size at construction time, offset by
                // its Location; for example, a 100-wide layer and a 48-wide picture give (100 -
                // 48) / 2 = 26 pixels from the left.
                Point pp = new Point(this.Location.X + (this.Width - p.Width) / 2,
                    this.Location.Y + (this.Height - p.Height) / 2);
                p.Location = pp;
                // Anchor None shifts the picture by half of any later size change of the layer,
                // which keeps it near the middle.
                p.Anchor = AnchorStyles.None;
                this.Controls.Add(p);               
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen p;
            SolidBrush s;

            if (_transparentBG)
            {
                // Alpha must be in 0 to 255 or FromArgb throws; 125 gives a roughly half-opaque
                // fill, 0 none and 255 a solid one.
                Color col = Color.FromArgb(_alpha, BackColor);
                p = new Pen(col, 0);
                s = new SolidBrush(col);
            }
            else
            {
                p = new Pen(BackColor, 0);
                s = new SolidBrush(BackColor);
            }

            base.OnPaint(e);

            float w = Size.Width;
            float h = Size.Height;
            e.Graphics.DrawRectangle(p, 0, 0, w, h);
            e.Graphics.FillRectangle(s, 0, 0, w, h);
            // A new pen and brush are made on each paint and released here.
            p.Dispose();
            s.Dispose();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cParms = base.CreateParams;
                // The bit is ORed into the extended style that is read when the window handle is
                // created, so it affects only handles made after this getter runs.
                cParms.ExStyle |= 0x20;
                return cParms;
            }
        }

        [Category("MyOpaqueLayer"), Description("是否使用透明,默认为True")]
        public bool TransparentBG
        {
            get { return _transparentBG; }
            // Invalidate makes the change show on the next paint.
            set { _transparentBG = value; Invalidate(); }
        }
        [Category("MyOpaqueLayer"), Description("设置透明度")]
        public Int32 Alpha
        {
            get { return _alpha; }
            set { _alpha = value; Invalidate(); }
        }
    }
}
