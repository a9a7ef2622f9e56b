/*
 * Clips a panel to a rounded rectangle by building a closed path of four corner arcs and setting
 * it as the panel's region.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EltaRia.Utils
{
    public static class RoundControl
    {
        /// <summary>
        /// 将面板裁为圆角矩形
        /// </summary>
        public static void SetPanelRoundRectRgn(Panel panel, int radius)
        {
            // Uses the panel's current size, so the region must be set again after a resize.
            panel.Region = new Region(RoundRect(new Rectangle(0, 0, panel.Width, panel.Height), radius));
        }

        internal static GraphicsPath RoundRect(Rectangle rect, int radius)
        {
            var path = new GraphicsPath();
            // Each arc sits in a radius-by-radius square, so the corner curve has radius/2: a
            // radius of 20 rounds the corners by 10 pixels.
            path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
            path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90);
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
            path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
