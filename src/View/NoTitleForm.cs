/*
 * A borderless form that can clip itself to a rounded rectangle and draw a gray frame. Setting the
 * radius or resizing rebuilds the window region from RoundControl.RoundRect, and painting draws
 * the frame when Border is above zero.
 */
using EltaRia.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EltaRia.View
{
    /// <summary>
    /// 无标题栏的圆角窗体
    /// </summary>
    public class NoTitleForm : Form
    {
        private int roundRadius;

        public NoTitleForm()
        {
            FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// 边框宽度，0 为无边框
        /// </summary>
        public int Border { get; set; }

        /// <summary>
        /// 圆角半径
        /// </summary>
        public int SetRoundRadius
        {
            get { return roundRadius; }
            set
            {
                roundRadius = value;
                ApplyRound();
            }
        }

        /// <summary>
        /// 是否显示在任务栏
        /// </summary>
        public void Visibility(bool visible)
        {
            ShowInTaskbar = visible;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ApplyRound();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Border > 0)
            {
                using (var pen = new Pen(Color.Gray, Border))
                {
                    // Using Width - 1 and Height - 1 keeps the right and bottom edges of the frame
                    // inside the form.
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }

        private void ApplyRound()
        {
            // A radius of 0 leaves the current region in place, so going back to 0 keeps the
            // earlier rounded corners. The size check skips forms not yet sized.
            if (roundRadius > 0 && Width > 0 && Height > 0)
            {
                Region = new Region(RoundControl.RoundRect(new Rectangle(0, 0, Width, Height), roundRadius));
            }
        }
    }
}
