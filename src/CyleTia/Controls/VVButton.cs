/*
 * An owner-drawn flat push button that paints its own background, border, focus rectangle,
 * optional image and centred text, using a fixed set of per-instance brushes. The mouse, keyboard
 * and default-button overrides set the _hover, _mouseDown and _isDefault flags, and OnPaint reads
 * those flags together with Enabled and focus state to choose colours and borders. Click is raised
 * by hand when a left-button release follows a left-button press, because the standard click style
 * is turned off. The colour, font and flat-style properties are hidden from the designer, so
 * serialized values cannot replace the look set in the constructor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using CyleTia.Controls;

namespace CyleTia.Controls
{
    [DesignerCategory("Code")]
    public class VVButton : ButtonEx
    {
        /// <summary>
        /// Static, so every button shares one font object; that is why Dispose does not release it.
        /// </summary>
        private static Font _buttonFont = new Font("Segoe UI", 9, FontStyle.Regular);
        /// <summary>
        /// Per-instance GDI+ objects, created in the constructor and released in Dispose(true).
        /// </summary>
        private Brush _textBrush, _textBrushDisabled, _backBrushNormal, _backBrushHover, _backBrushDisabled;
        private Pen _borderPenClick;
        /// <summary>
        /// _hover comes from mouse enter and leave, _mouseDown from a held left button or Space,
        /// and _isDefault from NotifyDefault.
        /// </summary>
        private bool _hover, _mouseDown, _isDefault;

        public VVButton()
        {
            // With AllPaintingInWmPaint, erase-background messages are ignored and all drawing
            // happens in the paint pass.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            // Standard click handling is off, so OnMouseUp raises Click itself.
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);

            BackColor = Color.Black;
            Font = _buttonFont;
            FlatStyle = FlatStyle.Flat;

            _borderPenClick = new Pen(Gui.DMLightBlue, 1F);
            _backBrushNormal = new SolidBrush(Color.FromArgb(255, 255, 255));
            _backBrushHover = new SolidBrush(Color.FromArgb(210, 230, 255));
            _textBrush = new SolidBrush(Color.FromArgb(0, 0, 0));
            _textBrushDisabled = new SolidBrush(Color.FromArgb(100, 100, 100));
            _backBrushDisabled = new SolidBrush(Color.FromArgb(210, 210, 210));

            Size = new Size(75, 23);
        }

        /// <summary>
        /// The property is hidden from the Properties window and not serialized, so
        /// designer-written values cannot override the constructor's settings.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Localizable(false)]
        public override Color ForeColor {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override Font Font {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [DefaultValue(FlatStyle.Flat)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new FlatStyle FlatStyle {
            get { return base.FlatStyle; }
            // The setter ignores the value it is given and always forces Flat, so the owner-drawn
            // look cannot be switched to a system style.
            set { base.FlatStyle = FlatStyle.Flat; }
        }

        /// <summary>
        /// WinForms calls this when the button becomes or stops being the form's default button;
        /// the flag makes OnPaint draw the blue border even when the button is not pressed.
        /// </summary>
        public override void NotifyDefault(bool value)
        {
            _isDefault = value;
            Invalidate();
            base.NotifyDefault(value);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            _hover = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            _hover = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left) {
                _mouseDown = true;
                base.OnMouseDown(mevent);
                // Releases any mouse capture left by the base press handling, so a release outside
                // the button is not delivered here and raises no click.
                Capture = false;
            }
            else { base.OnMouseDown(mevent); }
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // A click needs a left release after a left press recorded here, so a right press
            // followed by a left release does nothing.
            if (mevent.Button == MouseButtons.Left && _mouseDown) {
                _mouseDown = false;
                base.OnMouseUp(mevent);
                OnClick(mevent);
                Invalidate();
            }
            else { base.OnMouseUp(mevent); }
        }

        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            // While Space is held, the pressed flag is set so the same border shows as for a mouse
            // press.
            if (kevent.KeyCode == Keys.Space) {
                _mouseDown = true;
                Invalidate();
            }
            base.OnKeyDown(kevent);
        }

        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            if (kevent.KeyCode == Keys.Space) {
                _mouseDown = false;
                Invalidate();
            }
            base.OnKeyUp(kevent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _borderPenClick.Dispose();
                _backBrushNormal.Dispose();
                _backBrushHover.Dispose();
                _textBrush.Dispose();
                _textBrushDisabled.Dispose();
                _backBrushDisabled.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Brush background;

            // Hover or a visible keyboard focus is tested first, so it wins over the
            // enabled/disabled choice.
            if (_hover || (Focused && ShowFocusCues)) {
                background = _backBrushHover;
            }
            else if (Enabled) {
                background = _backBrushNormal;
            }
            else {
                background = _backBrushDisabled;
            }
            e.Graphics.FillRectangle(background, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Paints the background first, because the border, focus rectangle and text are
            // layered over it.
            OnPaintBackground(e);

            if (_mouseDown || _isDefault) {
                if (Enabled) {
                    // With a 1-pixel pen, DrawRectangle covers width+1 by height+1 pixels, so
                    // Width-1 and Height-1 keep the right and bottom edges inside the control.
                    Rectangle clientRectangle = new Rectangle(0, 0, Width - 1, Height - 1);
                    e.Graphics.DrawRectangle(_borderPenClick, clientRectangle);
                }
            }

            if (ShowFocusCues && Focused) {
                // A dotted focus rectangle, inset one pixel inside the border.
                Rectangle clientRectangle = new Rectangle(1, 1, Width - 3, Height - 3);
                using Pen focusPen = new Pen(Brushes.Black, 1F);
                focusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                e.Graphics.DrawRectangle(focusPen, clientRectangle);
            }

            using StringFormat textFormat = new StringFormat();
            textFormat.LineAlignment = StringAlignment.Center;
            textFormat.Alignment = StringAlignment.Center;
            textFormat.Trimming = StringTrimming.EllipsisCharacter;
            // Ampersand mnemonics are underlined only when Windows is showing keyboard cues.
            textFormat.HotkeyPrefix = ShowKeyboardCues ? HotkeyPrefix.Show : HotkeyPrefix.Hide;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // The text area is inset one pixel on each side; with EllipsisCharacter trimming, text
            // that does not fit ends in an ellipsis.
            Rectangle textRectangle = new Rectangle(1, 1, Width - 2, Height - 2);

            if (Image != null)
            {
                // The image and text are centred together as one block with a 4-pixel gap. For a
                // 75x23 button, a 16x16 image and text 30 pixels wide: imageWidth is 20, imageX is
                // (75-50)/2 = 12 and imageY is (23-16)/2 = 3. The text rectangle then starts at x
                // 32 with width 73-32 = 41 and is left-aligned.
                SizeF stringSize = e.Graphics.MeasureString(Text, Font, textRectangle.Size, textFormat);
                int imageWidth = Image.Width + 4;
                int imageX = (Width - (imageWidth + (int)stringSize.Width)) / 2;
                int imageY = (Height - Image.Height) / 2;
                e.Graphics.DrawImage(Image, imageX, imageY);
                textFormat.Alignment = StringAlignment.Near;
                textRectangle = new Rectangle(imageX + imageWidth, textRectangle.Top, textRectangle.Width - (imageX + imageWidth), textRectangle.Height);
            }
            e.Graphics.DrawString(Text, Font, Enabled ? _textBrush : _textBrushDisabled, textRectangle, textFormat);
        }
    }
}
