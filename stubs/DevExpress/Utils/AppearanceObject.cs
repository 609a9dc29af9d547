// Stand-in for DevExpress.Utils.AppearanceObject and DevExpress.Utils.Drawing.GraphicsCache: the cell
// appearance a TreeList hands to CustomDrawNodeCell, drawing with plain GDI+.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils {

    public class AppearanceObject {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }

        public void DrawBackground(GraphicsCache cache, Rectangle bounds) {
            using (var brush = new SolidBrush(BackColor)) cache.Graphics.FillRectangle(brush, bounds);
        }

        /// <summary>One line, vertically centred, cut with an ellipsis.</summary>
        public void DrawString(GraphicsCache cache, string text, Rectangle bounds) {
            TextRenderer.DrawText(cache.Graphics, text, Font ?? Control.DefaultFont, bounds, ForeColor,
                                  TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
                                  | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}

namespace DevExpress.Utils.Drawing {

    public class GraphicsCache {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
    }
}
