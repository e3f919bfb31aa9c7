/*
 * Paints caption-style buttons onto a Graphics. ButtonChrome keeps bounds, three state brushes and
 * a centred image, and the owner sets Bounds and State and then calls DrawButtonChrome.
 * CalculateOffset caches the image offsets whenever the image or the size of the bounds changes.
 * NotifyButtonChrome starts hidden; SetNotifyState picks its background, icon and text colour, and
 * it draws a notification count beside its icon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using CyleTia.Controls.SharedResources;

namespace CyleTia.Controls.Internal
{
    public class NotifyButtonChrome : ButtonChrome
    {
        private string _notifyCount;
        private Brush _foreColorBrush;

        private Font _font;

        public NotifyButtonChrome(): base()
        {
            // These replace the base constructor's brushes, and the button stays hidden until
            // SetNotifyState picks a visible state.
            BackgroundBrush = new SolidBrush(Color.Transparent);
            HoverBackgroundBrush = new SolidBrush(Gui.FormControlButtonHover);
            PressedBackgroundBrush = new SolidBrush(Gui.FormControlButtonDown);
            _font = new Font("Segoe UI", 10f, FontStyle.Regular);

            Visible = false;
        }

        /// <summary>
        /// Only this constructor sets the text brush and the initial count "0", and drawing uses
        /// both.
        /// </summary>
        public NotifyButtonChrome(int hitTestCode): this()
        {
            HitTestCode = hitTestCode;
            Size = new Size(48, 24);

            _foreColorBrush = new SolidBrush(Color.FromArgb(241, 241, 241));
            _notifyCount = "0";
        }

        public void SetNotifyState(NotifyState state, int totalNotifications)
        {
            // The count text is updated for every state, including None, which only hides the
            // button and leaves the last brushes and image in place.
            _notifyCount = totalNotifications.ToString();
            switch (state)
            {
                case NotifyState.None:
                    Visible = false;
                    break;

                case NotifyState.OldInformation:
                    BackgroundBrush = new SolidBrush(Color.Transparent);
                    Image = SharedResourceManager.GetImageResource("Image_FormNotify.png");
                    _foreColorBrush = new SolidBrush(Color.FromArgb(241, 241, 241));
                    Visible = true;
                    break;

                case NotifyState.Information:
                    BackgroundBrush = Gui.DMLightBlueBrush;
                    Image = SharedResourceManager.GetImageResource("Image_FormNotify.png");
                    _foreColorBrush = new SolidBrush(Color.FromArgb(241, 241, 241));
                    Visible = true;
                    break;

                // Warning is the only state with a light background, so it switches to the
                // inverted icon and black text.
                case NotifyState.Warning:
                    BackgroundBrush = new SolidBrush(Color.FromArgb(255, 200, 0));
                    Image = SharedResourceManager.GetImageResource("Image_FormNotifyInv.png");
                    _foreColorBrush = Brushes.Black;
                    Visible = true;
                    break;

                case NotifyState.Error:
                    BackgroundBrush = new SolidBrush(Color.FromArgb(190, 50, 50));
                    Image = SharedResourceManager.GetImageResource("Image_FormNotify.png");
                    _foreColorBrush = new SolidBrush(Color.FromArgb(241, 241, 241));
                    Visible = true;
                    break;
            }
        }

        internal override void DrawButtonChrome(Graphics g)
        {
            if (!Visible)
                return;
            g.SmoothingMode = SmoothingMode.None;
            // Hover paints with the normal background brush here, so this class does not use the
            // hover brush.
            switch (State)
            {
                case ButtonState.Normal:
                case ButtonState.Hover:
                    g.FillRectangle(BackgroundBrush, Bounds);
                    break;
                case ButtonState.Pressed:
                    g.FillRectangle(PressedBackgroundBrush, Bounds);
                    break;
            }

            // The icon sits at a fixed 8,6 inside the bounds at its own size rather than at the
            // centring offsets; every visible state of SetNotifyState assigns an image.
            g.DrawImage(Image, Bounds.Left + 8, Bounds.Top + 6, Image.Width, Image.Height);
            var sf = StringFormat.GenericDefault;
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Far;
            g.SmoothingMode = SmoothingMode.HighQuality;
            // The count is right-aligned in a 16 by 24 box that starts 26 pixels from the left
            // edge, with its top at y 2 in the Graphics' coordinates.
            g.DrawString(_notifyCount, _font, _foreColorBrush, new Rectangle(Bounds.Left + 26, 2, 16, 24), sf);
        }
    }

    public class ButtonChrome
    {
        public enum ButtonState
        {
            Normal,
            Pressed,
            Hover
        }

        private Rectangle _bounds;
        private Image _image;

        private int _offsetX;
        private int _offsetY;

        private Size _imageSize;

        /// <summary>
        /// Defaults to visible with the shared form-button colours; the second constructor adds a
        /// hit-test code and a size.
        /// </summary>
        public ButtonChrome()
        {
            BackgroundBrush = new SolidBrush(Gui.FormControlButtonDefault);
            HoverBackgroundBrush = new SolidBrush(Gui.FormControlButtonHover);
            PressedBackgroundBrush = new SolidBrush(Gui.FormControlButtonDown);
            Visible = true;
        }

        public ButtonChrome(int hitTestCode, Size size): this()
        {
            HitTestCode = hitTestCode;
            Size = size;
        }

        internal Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                // Offsets are relative to the bounds origin, so they are recomputed only when the
                // size changes, not when the button moves.
                if (_bounds.Size != value.Size)
                {
                    _bounds = value;
                    CalculateOffset();
                }
                else
                {
                    _bounds = value;
                }
            }
        }

        public Size Size { get; set; }
        public int HitTestCode { get; set; }
        public Brush BackgroundBrush { get; set; }
        public Brush HoverBackgroundBrush { get; set; }
        public Brush PressedBackgroundBrush { get; set; }

        public bool Visible { get; set; }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value; 
                CalculateOffset();
            }
        }
        
        internal ButtonState State { get; set; }

        /// <summary>
        /// Centres the image with integer division. Bounds of 48 by 24 and a 16 by 16 image give
        /// offsets 16 and 4, and a width of 47 gives 15. An image set before Bounds is measured
        /// against an empty rectangle and gets negative offsets until a Bounds of another size
        /// arrives. With no image the old values stay, but drawing then skips the image.
        /// </summary>
        private void CalculateOffset()
        {
            if (Image != null)
            {
                _offsetX = (Bounds.Width - Image.Width)/2;
                _offsetY = (Bounds.Height - Image.Height)/2;
                _imageSize = Image.Size;
            }
        }

        internal virtual void DrawButtonChrome(Graphics g)
        {
            if (!Visible)
                return;

            // No smoothing keeps the edges of the filled rectangle on whole pixels.
            g.SmoothingMode = SmoothingMode.None;
            switch (State)
            {
                case ButtonState.Normal:
                    g.FillRectangle(BackgroundBrush, Bounds);
                    break;
                case ButtonState.Pressed:
                    g.FillRectangle(PressedBackgroundBrush, Bounds);
                    break;
                case ButtonState.Hover:
                    g.FillRectangle(HoverBackgroundBrush, Bounds);
                    break;
            }

            // The image is drawn at the size captured together with the offsets.
            if (_image != null)
                g.DrawImage(_image, _bounds.Left + _offsetX, _bounds.Top + _offsetY, _imageSize.Width, _imageSize.Height);

        }
    }
}
