/*
 * Shared static palette of colours, brushes and fonts for the painted controls, created once when
 * the class is first used; brushes are shared objects, so disposing one would affect every control
 * that uses it.
 */
using System.Drawing;


namespace CyleTia.Controls
{
    /// <summary>
    /// The colours, brushes and fonts that every painted control of this library shares.
    /// </summary>
    public static class Gui
    {
        /// <summary>
        /// Base accent colour reused by the title bar, borders, control buttons and progress fill;
        /// changing it recolours all of them.
        /// </summary>
        public static readonly Color DMLightBlue = Color.FromArgb(0, 141, 210);
        public static readonly SolidBrush DMLightBlueBrush = new SolidBrush(DMLightBlue);

        /// <summary>
        /// One font with a text brush for each control state: normal, disabled and read-only.
        /// </summary>
        public static readonly TextSchema Text = new TextSchema
        {
            Font = new Font("Segoe UI", 9f, FontStyle.Regular),
            Normal = new SolidBrush(Color.Black),
            Disabled = new SolidBrush(Color.FromArgb(100, 100, 100)),
            ReadOnly = new SolidBrush(Color.FromArgb(60, 60, 60))
        };

        /// <summary>
        /// Background brushes for the same states, plus one for the item under the mouse.
        /// </summary>
        public static readonly ControlBackgroundSchema ControlBackground = new ControlBackgroundSchema
        {
            Normal = new SolidBrush(Color.White),
            Disabled = new SolidBrush(Color.FromArgb(210, 210, 210)),
            ReadOnly = new SolidBrush(Color.FromArgb(235, 235, 235)),
            ItemHover = new SolidBrush(Color.FromArgb(210, 230, 255))
        };

        public static readonly Color FormBackground = Color.FromArgb(240, 240, 240);
        public static readonly Color FormTitleBarColorActive = DMLightBlue;
        public static readonly Color FormTitleBarColorInactive = Color.FromArgb(120, 120, 120);
        public static readonly Color FormCaptionTextColor = Color.White;
        public static readonly Color FormBorderColorActive = DMLightBlue;
        /// <summary>
        /// Inactive title bar and border share the same grey, 120 in every channel.
        /// </summary>
        public static readonly Color FormBorderColorInactive = Color.FromArgb(120, 120, 120);

        public static readonly Color FormControlButtonDefault = DMLightBlue;
        /// <summary>
        /// Hover is lighter and pressed is darker than the default accent.
        /// </summary>
        public static readonly Color FormControlButtonHover = Color.FromArgb(40, 165, 225);
        public static readonly Color FormControlButtonDown = Color.FromArgb(0, 110, 170);
        /// <summary>
        /// The close button turns red on hover and a lighter red when pressed.
        /// </summary>
        public static readonly Color CloseButtonHoverColor = Color.FromArgb(232, 17, 35);
        public static readonly Color CloseButtonDownColor = Color.FromArgb(241, 112, 122);

        public static readonly Color ProgressFillColor = DMLightBlue;
    }
}
