using System.Drawing;
using System.Windows.Forms;
using Quest.Toad.Util;

namespace Quest.Toad.Gui
{
    /// <summary>
    /// The splash: the program's title and version. The splash art is missing, so it has no image.
    /// </summary>
    public class SplashControl : PictureBox
    {
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            TextRenderer.DrawText(pe.Graphics, Global.ApplicationTitle + " " + typeof(Global).Assembly.GetName().Version, Font,
                ClientRectangle, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
