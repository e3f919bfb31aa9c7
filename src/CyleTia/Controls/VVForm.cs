/*
 * Paints a custom non-client frame for a Windows Forms window: a colored border, a title bar with
 * centered caption text, an optional shadow and icon, and a row of caption buttons drawn by
 * ButtonChrome objects. The base class's non-client hooks drive the work. Size calculation shrinks
 * the client area and lays the buttons out from right to left. Hit testing maps a point to a
 * button, resize, caption or border code, while mouse moves and presses update the button states.
 * A button press runs a local message loop and turns a release over the button into a system
 * command sent to the window; activation, resizing and property setters invalidate the frame so
 * the next paint uses the new colors, brushes and border width.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using CyleTia.Controls.Internal;
using CyleTia.Controls.SharedResources;

namespace CyleTia.Controls {
    /// <summary>
    /// Exposes its appearance settings as designer-visible properties; each setter that changes the
    /// look invalidates the whole window so the frame is repainted.
    /// </summary>
    [DesignerCategory("form")]
    public class VVForm : NcForm {
        private const int SIZING_MARGIN = 5;
        /// <summary>
        /// Distance from a corner, measured along an edge, within which the hit test reports a
        /// corner instead of an edge; it is compared directly against X or Y, with no border width
        /// added.
        /// </summary>
        private const int SIZING_CORNER_MARGIN = 10;

        /// <summary>
        /// The numbers passed here match the hit-test values that OnNonClientMouseDown switches on
        /// for close, maximize and minimize; every caption button here is 32 by 24 pixels.
        /// </summary>
        private ButtonChrome _closeButton = new ButtonChrome(20, new Size(32, 24));
        private ButtonChrome _maximizeButton = new ButtonChrome(9, new Size(32, 24));
        private ButtonChrome _minimizeButton = new ButtonChrome(8, new Size(32, 24));
        private ButtonChrome _helpButton = new ButtonChrome(21, new Size(32, 24));

        /// <summary>
        /// Its value 1000 is the case that OnNonClientMouseDown routes to OnNotifyButtonClick.
        /// </summary>
        private NotifyButtonChrome _notifyButton = new NotifyButtonChrome(1000);

        /// <summary>
        /// Array order is layout order: UpdateCaptionButtonBounds puts the first visible entry at
        /// the right edge and each following one to its left, and hit testing checks the buttons in
        /// the same order.
        /// </summary>
        private ButtonChrome[] _controlButtons;
        /// <summary>
        /// Backing value for CloseBox; RefreshControlIcons reapplies it to the close button, while
        /// the other buttons copy their visibility from base Form properties.
        /// </summary>
        private bool _closeButtonVisible = true;
        /// <summary>
        /// Copy of Text kept by OnTextChanged and drawn as the caption; it stays null until the
        /// text first changes.
        /// </summary>
        private string _formTitle;

        /// <summary>
        /// Created on the first hover and then reused; _trackingMouse stops it from being
        /// registered again until a leave or a return to normal clears the flag.
        /// </summary>
        private InternalNativeMethods.TRACKMOUSEEVENT _trackMouseEvent;
        private bool _trackingMouse;
        /// <summary>
        /// Set by OnActivated and OnDeactivate; it picks between the active and inactive pens and
        /// title bar brushes during painting.
        /// </summary>
        private bool _formIsActive;
        private Pen _borderPenActive;
        private Pen _borderPenInactive;
        private Brush _titleBarBrush;
        private Brush _titleBarInactiveBrush;
        private Brush _titleTextBrush = Brushes.Black;
        private Brush _titleTextShadowBrush = new SolidBrush(Color.FromArgb(200 , 200 , 200));
        private bool _textShadow;

        /// <summary>
        /// Thickness of the painted frame on each side. WmSize switches it between 1 and 0, and it
        /// feeds the client-area size, hit testing and pen width.
        /// </summary>
        private int _borderWidth = 1;
        private int _titleBarHeight;
        private Color _activeBorderColor = Gui.DMLightBlue;
        private Color _inactiveBorderColor = Gui.DMLightBlue;
        private Color _textColor;
        /// <summary>
        /// Filled from system metrics by DetermineBorderWidth when the form is constructed,
        /// replacing these initial values.
        /// </summary>
        protected int _defaultFormBorderWidth = 8;
        protected int _defaultFormBorderHeight = 8;
        /// <summary>
        /// X of the left edge of the leftmost visible caption button, in window coordinates, and -1
        /// until the first layout; painting uses it as the right limit of the caption text.
        /// </summary>
        private int _leftMostFormButtonPos = -1;

        public VVForm() {
            DetermineBorderWidth();
            // Built before any property setter runs, so the array exists for everything that
            // follows.
            _controlButtons = new ButtonChrome[] {_closeButton, _maximizeButton, _minimizeButton, _helpButton, _notifyButton};

            ShowIcon = false;
            _titleBarBrush = new SolidBrush(Gui.FormTitleBarColorActive);
            _titleBarInactiveBrush = new SolidBrush(Gui.FormTitleBarColorInactive);
            BackColor = Gui.FormBackground;
            TitleTextColor = Gui.FormCaptionTextColor;
            ActiveBorderColor = Gui.FormBorderColorActive;
            InactiveBorderColor = Gui.FormBorderColorInactive;
            TitleBarHeight = 24;

            _closeButton.Image = SharedResourceManager.GetImageResource("Image_FormClose.png");
            _minimizeButton.Image = SharedResourceManager.GetImageResource("Image_FormMinimize.png");
            _maximizeButton.Image = SharedResourceManager.GetImageResource("Image_FormMaximize.png");

            _closeButton.HoverBackgroundBrush = new SolidBrush(Gui.CloseButtonHoverColor);
            _closeButton.PressedBackgroundBrush = new SolidBrush(Gui.CloseButtonDownColor);

            // Needed even though the border color setters also build pens: those setters return
            // early when the new color equals the field's initial value, and without this call the
            // pens could stay null.
            CreateBorderPens();
        }

        /// <summary>
        /// Adds the padded-border metric to both sizing-frame metrics, so width and height receive
        /// the same padding.
        /// </summary>
        private void DetermineBorderWidth() {
            _defaultFormBorderWidth = InternalNativeMethods.GetSystemMetrics(32);
            _defaultFormBorderHeight = InternalNativeMethods.GetSystemMetrics(33);
            var paddedBorder = InternalNativeMethods.GetSystemMetrics(92);
            _defaultFormBorderWidth += paddedBorder;
            _defaultFormBorderHeight += paddedBorder;
        }

        /// <summary>
        /// Height of the painted title bar in pixels. OnNonClientAreaCalcSize adds it to the top
        /// inset, and hit testing uses it to bound the caption zone; setting it only invalidates
        /// the window.
        /// </summary>
        [DefaultValue(24)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public int TitleBarHeight {
            get { return _titleBarHeight; }
            set {
                _titleBarHeight = value;
                InvalidateWindow(true);
            }
        }

        /// <summary>
        /// The setter stores the given brush as is and does not dispose the previous one.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Brush TitleBarBackground {
            get { return _titleBarBrush; }
            set {
                _titleBarBrush = value;
                InvalidateWindow(true);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Brush InactiveTitleBarBackground {
            get { return _titleBarInactiveBrush; }
            set {
                _titleBarInactiveBrush = value;
                InvalidateWindow(true);
            }
        }

        /// <summary>
        /// When true, OnNonClientAreaPaint skips drawing Icon.
        /// </summary>
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public bool CustomTitleBarIcon { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Color TitleTextColor {
            get { return _textColor; }
            set {
                if (_textColor == value)
                    return;
                _textColor = value;
                _titleTextBrush = new SolidBrush(_textColor);
                // An equal color returns early above, so the brushes are rebuilt only on a real
                // change. The shadow takes half of each channel, truncated: a color of (200, 101,
                // 50) gives a shadow of (100, 50, 25).
                _titleTextShadowBrush = new SolidBrush(Color.FromArgb((int) (_textColor.R*0.5) , (int) (_textColor.G*0.5) ,
                    (int) (_textColor.B*0.5)));
                InvalidateWindow(true);
            }
        }

        /// <summary>
        /// Turns on a second drawing of the caption in the shadow brush, offset by one pixel, as
        /// done in OnNonClientAreaPaint.
        /// </summary>
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public bool TitleTextShadow {
            get { return _textShadow; }
            set {
                if (_textShadow == value)
                    return;
                _textShadow = value;
                InvalidateWindow(true);
            }
        }

        /// <summary>
        /// The setter is protected, and within this class only WmSize changes it; a new value
        /// rebuilds both pens, which also invalidates the window.
        /// </summary>
        public int BorderWidth {
            get { return _borderWidth; }
            protected set {
                if (_borderWidth == value)
                    return;
                _borderWidth = value;
                CreateBorderPens();
            }
        }

        [DefaultValue(typeof(Color) , "0, 141, 210")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Color ActiveBorderColor {
            get { return _activeBorderColor; }
            set {
                if (_activeBorderColor == value)
                    return;
                _activeBorderColor = value;
                CreateBorderPens();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Color InactiveBorderColor {
            get { return _inactiveBorderColor; }
            set {
                if (_inactiveBorderColor == value)
                    return;
                _inactiveBorderColor = value;
                CreateBorderPens();
            }
        }

        /// <summary>
        /// Disposes the old pens before replacing them, since this runs on every border width or
        /// color change; the null-conditional calls cover the first run, when no pens exist yet.
        /// </summary>
        private void CreateBorderPens() {
            _borderPenActive?.Dispose();
            _borderPenInactive?.Dispose();
            _borderPenActive = new Pen(_activeBorderColor , BorderWidth);
            _borderPenInactive = new Pen(_inactiveBorderColor , BorderWidth);
            InvalidateWindow(true);
        }

        /// <summary>
        /// Unlike MaximizeBox and MinimizeBox, which RefreshControlIcons copies only on load, this
        /// property applies to the close button at once.
        /// </summary>
        [DefaultValue(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public bool CloseBox {
            get { return _closeButtonVisible; }
            set {
                _closeButtonVisible = value;
                _closeButton.Visible = value;
                InvalidateWindow(true);
            }
        }

        /// <summary>
        /// Hidden from the designer and property grid; callers configure the returned button object
        /// directly.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public NotifyButtonChrome NotifyButton {
            get { return _notifyButton; }
        }

        protected Brush TitleTextBrush {
            get { return _titleTextBrush; }
            set { _titleTextBrush = value; }
        }

        /// <summary>
        /// Exposes the caption layout result to subclasses; it is -1 before the first layout.
        /// </summary>
        protected int LeftMostFormButtonPos {
            get { return _leftMostFormButtonPos; }
        }

        /// <summary>
        /// Button visibility is synced after base.OnLoad, so changes made to MaximizeBox,
        /// MinimizeBox or HelpButton up to that point take effect.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            RefreshControlIcons();
        }

        /// <summary>
        /// Copies base Form flags onto the button objects; layout, hit testing and hover handling
        /// skip hidden buttons. Subclasses can call it again after changing those flags.
        /// </summary>
        protected void RefreshControlIcons() {
            _maximizeButton.Visible = MaximizeBox;
            _minimizeButton.Visible = MinimizeBox;
            _closeButton.Visible = _closeButtonVisible;
            _helpButton.Visible = HelpButton;
        }

        /// <summary>
        /// Shrinks the proposed window bounds to the client area by removing the border on each
        /// side and the title bar on top. For an 800 by 600 window with a 1-pixel border and a
        /// 24-pixel title bar, the client area becomes 798 by 574, offset 1 right and 25 down. The
        /// buttons are laid out from the original width, and only when update is true.
        /// </summary>
        protected override void OnNonClientAreaCalcSize(ref Rectangle bounds , bool update) {
            int width = bounds.Width;
            const int y = 0;
            bounds = new Rectangle(bounds.Left + _borderWidth , bounds.Top + TitleBarHeight + _borderWidth ,
                bounds.Width - _borderWidth*2 , bounds.Height - TitleBarHeight - _borderWidth*2);
            if (!update)
                return;
            UpdateCaptionButtonBounds(width , y);
        }

        /// <summary>
        /// Walks the buttons in array order, moving left from the right inner edge by the width of
        /// each visible button. With width 800, border 1 and close, maximize and minimize visible,
        /// close lands at X 767, maximize at 735 and minimize at 703, which becomes
        /// _leftMostFormButtonPos. Hidden buttons keep whatever bounds they had.
        /// </summary>
        private void UpdateCaptionButtonBounds(int width , int y) {
            _leftMostFormButtonPos = width - _borderWidth;
            foreach (var controlButton in _controlButtons) {
                if (!controlButton.Visible)
                    continue;
                _leftMostFormButtonPos -= controlButton.Size.Width;
                controlButton.Bounds = new Rectangle(_leftMostFormButtonPos , _borderWidth + y , controlButton.Size.Width ,
                    controlButton.Size.Height);
            }
        }

        /// <summary>
        /// Resets each button that is hovered or pressed and repaints with background so the title
        /// bar behind it is restored; clearing the tracking flag lets the next hover arm tracking
        /// again.
        /// </summary>
        protected override void OnNonClientMouseLeave(EventArgs args) {
            foreach (var controlButton in _controlButtons) {
                if (controlButton.State == ButtonChrome.ButtonState.Normal)
                    continue;
                controlButton.State = ButtonChrome.ButtonState.Normal;
                DrawButton(controlButton , true);
                UnhookMouseEvent();
            }
        }

        /// <summary>
        /// Handles left presses only. Each caption button runs the modal ButtonPressed loop and
        /// acts only if the press is released over that button; the event is marked handled either
        /// way, so a cancelled press still consumes the click.
        /// </summary>
        protected override void OnNonClientMouseDown(NonClientMouseEventArgs args) {
            if (args.Button != MouseButtons.Left)
                return;
            var hWnd = Handle;
            // The maximize button sends one of two system commands, chosen by whether the window
            // is in the normal state, so the same button covers both of its states.
            var lParam = WindowState != FormWindowState.Normal ? 61728 : 61488;
            switch (args.HitTest) {
                case 20:
                    if (ButtonPressed(_closeButton))
                        InternalNativeMethods.SendMessage(hWnd , 274 , new IntPtr(61536) , IntPtr.Zero);
                    args.Handled = true;
                    break;
                case 8:
                    if (ButtonPressed(_minimizeButton))
                        InternalNativeMethods.SendMessage(hWnd , 274 , new IntPtr(61472) , IntPtr.Zero);
                    args.Handled = true;
                    break;
                case 9:
                    if (ButtonPressed(_maximizeButton))
                        InternalNativeMethods.SendMessage(hWnd , 274 , new IntPtr(lParam) , IntPtr.Zero);
                    args.Handled = true;
                    break;
                // The notify button raises the virtual hook instead of sending a system command.
                case 1000:
                    if (ButtonPressed(_notifyButton))
                        OnNotifyButtonClick();
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// After the base handling, the size type in WParam updates the frame. Code 0 brings back
        /// the maximize image, the drop shadow and a 1-pixel border. Code 2 shows the restore
        /// image, turns the shadow off and drops the border to 0, and other codes leave the frame
        /// unchanged.
        /// </summary>
        protected override void WmSize(ref Message m) {
            base.WmSize(ref m);
            switch (m.WParam.ToInt64()) {
                case 0L:
                    _maximizeButton.Image = SharedResourceManager.GetImageResource("Image_FormMaximize.png");
                    DwmEnableDropShadow(true);
                    BorderWidth = 1;
                    break;
                case 2L:
                    _maximizeButton.Image = SharedResourceManager.GetImageResource("Image_FormRestore.png");
                    DwmEnableDropShadow(false);
                    BorderWidth = 0;
                    break;
            }
        }

        /// <summary>
        /// Draws a single button straight onto the window device context, so a state change shows
        /// without a full repaint. With repaintBackground the button is not drawn and the
        /// non-client area is invalidated instead, because a button leaving the hover or pressed
        /// look needs the title bar behind it redrawn. Nothing happens before the handle exists or
        /// when no DC is returned.
        /// </summary>
        private void DrawButton(ButtonChrome button , bool repaintBackground = false) {
            if (!IsHandleCreated)
                return;
            var windowDC = InternalNativeMethods.GetWindowDC(Handle);
            if (windowDC == IntPtr.Zero)
                return;
            using (var graphics = Graphics.FromHdc(windowDC)) {
                if (repaintBackground)
                    InvalidateWindow(false);
                else
                    button.DrawButtonChrome(graphics);
            }
            InternalNativeMethods.ReleaseDC(Handle , windowDC);
        }

        /// <summary>
        /// Runs its own loop until the mouse button is released and returns true only if that
        /// release happens over the button. Capturing the mouse keeps mouse messages arriving even
        /// after the pointer leaves the window.
        /// </summary>
        private bool ButtonPressed(ButtonChrome button) {
            if (button == null)
                throw new ArgumentNullException("button");
            button.State = ButtonChrome.ButtonState.Pressed;
            DrawButton(button);
            Capture = true;
            try {
                var msg = default(InternalNativeMethods.MSG);
                while (true) {
                    // Removes messages in the range 512 to 525 from the queue for any window; when
                    // none is waiting, it polls again at once.
                    if (!InternalNativeMethods.PeekMessage(ref msg , IntPtr.Zero , 512 , 525 , 1))
                        continue;
                    // The packed LParam point is split into its low and high 16-bit words, then
                    // mapped from client to screen to window coordinates so it can be compared
                    // with the button bounds.
                    var client = PointToWindow(
                        PointToScreen(new Point((int) msg.LParam.ToInt64())));
                    var overButton = button.Bounds.Contains(client);
                    switch (msg.Msg) {
                        // Moving back over the button shows it pressed again, and moving off it
                        // shows the hover look, so the user can see that a release there will
                        // cancel.
                        case 512:
                            if (overButton) {
                                if (button.State != ButtonChrome.ButtonState.Pressed) {
                                    button.State = ButtonChrome.ButtonState.Pressed;
                                    DrawButton(button);
                                }
                            } else if (button.State != ButtonChrome.ButtonState.Hover) {
                                button.State = ButtonChrome.ButtonState.Hover;
                                DrawButton(button);
                            }
                            break;
                        // The release ends the loop; the finally block then releases capture and
                        // returns the button to normal, even if an exception escapes.
                        case 514:
                            return overButton;
                    }
                }
            } finally {
                Capture = false;
                button.State = ButtonChrome.ButtonState.Normal;
                DrawButton(button , true);
            }
        }

        /// <summary>
        /// Checks in priority order: caption buttons, then the resize band when the form is sizable
        /// and in the normal state, then the title bar, then the border, and last the client area.
        /// The resize band is 5 pixels plus the border width from each edge, and within 10 pixels
        /// of a corner a corner code replaces the edge code. With a 1-pixel border, X 4 and Y 8
        /// fall in the left band near the top, giving 13.
        /// </summary>
        protected override int OnNonClientAreaHitTest(Point p) {
            foreach (var controlButton in _controlButtons) {
                if (controlButton.Visible && controlButton.Bounds.Contains(p) && controlButton.HitTestCode > 0)
                    return controlButton.HitTestCode;
            }
            if ((FormBorderStyle == FormBorderStyle.Sizable || FormBorderStyle == FormBorderStyle.SizableToolWindow) &&
                WindowState == FormWindowState.Normal) {
                if (p.X <= 5 + _borderWidth) {
                    if (p.Y <= SIZING_CORNER_MARGIN)
                        return 13;
                    if (p.Y >= Height - SIZING_CORNER_MARGIN)
                        return 16;
                    return SIZING_CORNER_MARGIN;
                }
                if (p.X >= Width - 5 - _borderWidth) {
                    if (p.Y <= SIZING_CORNER_MARGIN)
                        return 14;
                    if (p.Y >= Height - SIZING_CORNER_MARGIN)
                        return 17;
                    return 11;
                }
                if (p.Y <= 5 + _borderWidth) {
                    if (p.X <= SIZING_CORNER_MARGIN)
                        return 13;
                    if (p.X >= Width - SIZING_CORNER_MARGIN)
                        return 14;
                    return 12;
                }
                if (p.Y >= Height - 5 - _borderWidth) {
                    if (p.X <= SIZING_CORNER_MARGIN)
                        return 16;
                    if (p.X >= Width - SIZING_CORNER_MARGIN)
                        return 17;
                    return 15;
                }
            }
            // Below the band checks, anything above the bottom of the title bar returns 2,
            // including the whole top strip when the window is maximized or not sizable.
            if (p.Y <= _borderWidth + TitleBarHeight)
                return 2;
            if (p.X <= BorderWidth || p.X >= Width - BorderWidth || p.Y >= Height - BorderWidth)
                return 18;
            return 1;
        }

        /// <summary>
        /// Checks each button on its own: the one under the pointer switches to hover and arms
        /// leave tracking, and any other button that is not normal goes back to normal with its
        /// background repainted.
        /// </summary>
        protected override void OnNonClientMouseMove(MouseEventArgs e) {
            foreach (var controlButton in _controlButtons) {
                if (controlButton.Visible && controlButton.Bounds.Contains(e.X , e.Y) && controlButton.HitTestCode > 0) {
                    if (controlButton.State != ButtonChrome.ButtonState.Hover) {
                        controlButton.State = ButtonChrome.ButtonState.Hover;
                        DrawButton(controlButton);
                        HookMouseEvent();
                    }
                } else if (controlButton.State != ButtonChrome.ButtonState.Normal) {
                    controlButton.State = ButtonChrome.ButtonState.Normal;
                    DrawButton(controlButton , true);
                    UnhookMouseEvent();
                }
            }
        }

        /// <summary>
        /// Guarded by _trackingMouse so tracking is requested only once per hover; the request
        /// object is built with the form's handle on first use and then reused.
        /// </summary>
        private void HookMouseEvent() {
            if (_trackingMouse)
                return;
            _trackingMouse = true;
            if (_trackMouseEvent == null) {
                _trackMouseEvent = new InternalNativeMethods.TRACKMOUSEEVENT();
                _trackMouseEvent.dwFlags = 3 | 16;
                _trackMouseEvent.hwndTrack = Handle;
            }
            if (InternalNativeMethods.TrackMouseEvent(_trackMouseEvent))
                return;
            InternalNativeMethods.GetLastError();
        }

        /// <summary>
        /// Only clears the flag; no request is made to cancel tracking.
        /// </summary>
        private void UnhookMouseEvent() {
            _trackingMouse = false;
        }

        /// <summary>
        /// The flag is set before the base call so anything that call triggers sees the new state;
        /// the full invalidate then repaints the frame in the active colors.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            _formIsActive = true;
            base.OnActivated(e);
            InvalidateWindow(true);
        }

        protected override void OnDeactivate(EventArgs e) {
            _formIsActive = false;
            base.OnDeactivate(e);
            InvalidateWindow(true);
        }

        /// <summary>
        /// Paints the whole frame in one pass: clips out the client area, draws the border, fills
        /// the title bar, draws the caption text and icon, and finally draws the buttons on top.
        /// </summary>
        protected override void OnNonClientAreaPaint(NonClientPaintEventArgs e) {
            var bounds = e.Bounds;
            var rect = new Rectangle(_borderWidth , _titleBarHeight + _borderWidth ,
                bounds.Width - _borderWidth*2 , bounds.Height - _titleBarHeight - _borderWidth*2);
            // When no clip region is supplied, a region for the full bounds is created here and
            // disposed below; a supplied region is changed in place but left to its owner.
            var region = e.ClipRegion ?? new Region(bounds);
            region.Exclude(rect);
            e.Graphics.Clip = region;
            // The graphics keeps its own copy of the clip region.
            if (region != e.ClipRegion)
                region.Dispose();
            // The rectangle runs from 0 to the width minus the border width, with the pen centered
            // on that line. Nothing is drawn when the border is 0, as when the window is
            // maximized.
            if (_borderWidth > 0)
                e.Graphics.DrawRectangle(_formIsActive ? _borderPenActive : _borderPenInactive , 0 , 0 ,
                    bounds.Width - _borderWidth*2 + _borderWidth , bounds.Height - _borderWidth*2 + _borderWidth);
            if (_formIsActive)
                e.Graphics.FillRectangle(_titleBarBrush , _borderWidth + bounds.X , _borderWidth + bounds.Y ,
                    bounds.Width - _borderWidth*2 , TitleBarHeight + bounds.Y);
            else
                e.Graphics.FillRectangle(_titleBarInactiveBrush , _borderWidth + bounds.X , _borderWidth + bounds.Y ,
                    bounds.Width - _borderWidth*2 , TitleBarHeight + bounds.Y);

            e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            using (var format = new StringFormat(StringFormat.GenericDefault)) {
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.FormatFlags = StringFormatFlags.NoWrap;
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;
                // The caption is centered between the left border and the leftmost button, with
                // the height of the first array entry, the close button. Long titles end in an
                // ellipsis instead of wrapping.
                var titleBar = new Rectangle(_borderWidth + bounds.X , _borderWidth + bounds.Y ,
                    _leftMostFormButtonPos - _borderWidth , _controlButtons[0].Bounds.Height);
                // The shadow is drawn at the original spot and the main text one pixel up and to
                // the left, so the shadow shows down and to the right.
                if (_textShadow) {
                    e.Graphics.DrawString(_formTitle , Font , _titleTextShadowBrush , titleBar , format);
                    titleBar.Offset(-1 , -1);
                }
                e.Graphics.DrawString(_formTitle , Font , _titleTextBrush , titleBar , format);
            }

            // The icon is drawn 5 pixels in from the border only for forms that show an icon, are
            // not tool windows, have an Icon set and do not use a custom one.
            if (!CustomTitleBarIcon && (ShowIcon && FormBorderStyle != FormBorderStyle.FixedToolWindow) &&
                (FormBorderStyle != FormBorderStyle.SizableToolWindow && Icon != null))
                e.Graphics.DrawIcon(Icon , _borderWidth + bounds.X + 5 , _borderWidth + bounds.Y + 5);
            // Buttons are drawn last so that they cover the title bar fill.
            foreach (var controlButton in _controlButtons)
                controlButton.DrawButtonChrome(e.Graphics);
        }

        /// <summary>
        /// Called when a press on the notify button is released over it; the empty body means
        /// nothing happens unless a subclass overrides it.
        /// </summary>
        protected virtual void OnNotifyButtonClick() {
        }

        private void InitializeComponent() {
            SuspendLayout();
            ClientSize = new Size(535 , 392);
            Name = "CustomChromeForm";
            ResumeLayout(false);
        }

        /// <summary>
        /// Keeps _formTitle in step with Text after the base handling, because OnNonClientAreaPaint
        /// draws this copy rather than reading Text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            _formTitle = Text;
        }
    }
}
