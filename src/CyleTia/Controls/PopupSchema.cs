/*
 * Fixed drawing resources for popups: a translucent light border, a translucent black background,
 * white text and an 8.5 point Segoe UI font.
 */
using System.Drawing;


namespace CyleTia.Controls
{
    public class PopupSchema
    {
        public readonly Pen BorderPen;

        public readonly Color BackColor;
        public readonly Brush BackColorBrush;

        public readonly Color ForeColor;
        public readonly Brush ForeColorBrush;

        public readonly Font Font;

        public PopupSchema()
        {
            // Alpha values of 128 here and 180 below, out of 255, make the border and background
            // partly transparent.
            BorderPen = new Pen(Color.FromArgb(128, 225, 225, 225), 1);

            BackColor = Color.FromArgb(180, 0, 0, 0);
            BackColorBrush = new SolidBrush(BackColor);

            ForeColor = Color.White;
            ForeColorBrush = new SolidBrush(ForeColor);

            Font = new Font("Segoe UI", 8.5f, FontStyle.Regular);
        }
    }
}
