/*
 * A single-line text box bound to one member of an entity through BindingManager. GetValue formats
 * the member into Text, through either the Format event or DataFormatter, and runs again whenever
 * the binding reports a change. OnValidating sends the edited text back through SetValue and
 * TryParse and reports required and parse errors to the ValidationInfoProvider. Two styles set
 * colours and editability, and the border is drawn by hand on every WM_PAINT. Escape and native
 * undo restore the text held on focus entry, and Auto scroll-bar mode shows the vertical bar only
 * when the text overflows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using QuataTro.CyleTia.Api;
using CyleTia.Controls;

namespace CyleTia.Controls
{
    public class VVTextBox : TextBox, IBoundControl, IValidatedControl, IClipboardCopy, IClipboardCut, IClipboardPaste, IClipboardSelectAll
    {
        /// <summary>
        /// After DetermineColors runs, the focus pen is the same object as the normal pen, so focus
        /// does not change the border.
        /// </summary>
        private Pen _normalBorderPen = new Pen(Color.White, 1f);
        private Pen _focusBorderPen = new Pen(Color.White, 1f);
        /// <summary>
        /// Holds the requested mode, including Auto, which the base ScrollBars property cannot
        /// express.
        /// </summary>
        private ScrollBarsEx _scrollbars;
        /// <summary>
        /// Records whether Auto mode is showing the vertical bar, so ShowScrollBar is called only
        /// when that changes.
        /// </summary>
        private bool _autoScrollbarVisible;
        protected readonly BindingManager _bindingManager;
        private string _boundMember;
        private VVTextBoxStyle _style;
        private bool _hasFocus;
        private string _cueBanner;
        /// <summary>
        /// The text as it was when the control last gained focus; Undo restores it.
        /// </summary>
        private string _undoBuffer;
        private bool _isRequired;
        /// <summary>
        /// Only the DataLabel style reads this, and when it is null that style uses a fixed grey.
        /// </summary>
        private Color? _backColorOverride;

        /// <summary>
        /// With any handler attached, GetValue takes the handler's FormattedText instead of
        /// DataFormatter's result.
        /// </summary>
        public event EventHandler<FormatEventArgs> Format;

        #region [ Class Construction ]

        public VVTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;

            RequiredValidationMessage = "You have to enter a value for this field";
            ParseErrorMessage = "The value entered is not valid";
            Multiline = false;
            Height = 23;
            Font = Gui.Text.Font;
            Padding = new Padding(3);
            Margin = new Padding(2);
            // Setting Style runs DetermineColors and sets TabStop. This happens before the binding
            // manager exists, which the colour logic does not need.
            Style = VVTextBoxStyle.TextBox;

            _bindingManager = new BindingManager(this);
            // Any property change reported by the binding reloads Text from the bound member.
            _bindingManager.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e) { GetValue(); };
        }
        #endregion 

        #region [ Framework Properties ]

        /// <summary>
        /// This override and the next three only forward to the base. Their attributes keep colour,
        /// font and border out of the designer, because style and code set them.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Localizable(false)]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        [Browsable(false)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Localizable(false)]
        public new BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }
        #endregion

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(VVTextBoxStyle.TextBox)]
        [Localizable(false)]
        [Browsable(true)]
        public VVTextBoxStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                // The DataLabel style is left out of the tab order.
                TabStop = _style == VVTextBoxStyle.TextBox;

                DetermineColors();
                Invalidate();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The cue banner belongs to the native handle, so a new handle is given it again.
            if (_cueBanner != null)
                InternalNativeMethods.SendMessage(Handle, InternalNativeMethods.EM_SETCUEBANNER, (IntPtr)1, _cueBanner);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [DefaultValue(null)]
        [Localizable(true)]
        public virtual string CueBanner
        {
            get { return _cueBanner; }
            set
            {
                // EM_SETCUEBANNER is sent with a wParam of 1 and the banner text; the handle is created here
                // if it does not exist yet.
                InternalNativeMethods.SendMessage(Handle, InternalNativeMethods.EM_SETCUEBANNER, (IntPtr)1, value);
                _cueBanner = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(false)]
        [DefaultValue(null)]
        [Browsable(true)]
        public string BoundMember
        {
            get { return _boundMember; }
            set
            {
                // Blank names are stored as null, so DesignModeText shows "< unbound >".
                if (string.IsNullOrWhiteSpace(value))
                    value = null;

                _boundMember = value;
                Invalidate();
            }
        }

        [DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Color? BackColorOverride
        {
            get { return _backColorOverride; }
            set
            {
                _backColorOverride = value;
                // Colours are recomputed, but the control is not invalidated here.
                DetermineColors();
            }
        }

        [Browsable(true)]
        [DefaultValue(ScrollBarsEx.None)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ScrollBarsEx ScrollBars
        {
            get { return _scrollbars; }
            set
            {
                _scrollbars = value;

                // Auto leaves the native bars off and shows the vertical one through
                // CheckAutoScrollBar. Other values are cast by number, so each must equal the
                // System.Windows.Forms.ScrollBars member with the same meaning.
                if (_scrollbars == ScrollBarsEx.Auto)
                {
                    base.ScrollBars = System.Windows.Forms.ScrollBars.None;
                    CheckAutoScrollBar();
                }
                else
                {
                    base.ScrollBars = (System.Windows.Forms.ScrollBars)value;
                }
            }
        }

        #region IValidatedControl Members

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ValidationInfoProviderControl ValidationInfoProvider { get; set; }

        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public virtual bool IsRequired
        {
            get
            {
                return _isRequired;
            }
            set
            {
                // A change re-runs validation at once so the required error appears or clears;
                // when the control is enabled and editable, this also writes the text back through
                // SetValue.
                if (_isRequired != value)
                {
                    _isRequired = value;
                    OnValidating(new CancelEventArgs());
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(true)]
        [Browsable(true)]
        public virtual string RequiredValidationMessage { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(true)]
        [Browsable(true)]
        public virtual string ParseErrorMessage { get; set; }
        #endregion

        [Localizable(false)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DataFormat.Default)]
        public DataFormat TextFormat { get; set; }

        public BindingManager BindingManager
        {
            get { return _bindingManager; }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            DetermineColors();
        }

        protected void DetermineColors()
        {
            // The old pen is disposed before a new one is made; the focus pen refers to the same
            // object and is replaced at the end.
            _normalBorderPen.Dispose();
            switch (_style)
            {
                case VVTextBoxStyle.TextBox:
                    // Disabled wins over read-only, which wins over normal. The border pen takes
                    // the background colour, so in this style the border blends in.
                    if (!Enabled)
                    {
                        BackColor = Gui.ControlBackground.Disabled.Color;
                        ForeColor = Gui.Text.Disabled.Color;
                    }
                    else if (ReadOnly)
                    {
                        BackColor = Gui.ControlBackground.ReadOnly.Color;
                        ForeColor = Gui.Text.ReadOnly.Color;
                    }
                    else
                    {
                        BackColor = Gui.ControlBackground.Normal.Color;
                        ForeColor = Gui.Text.Normal.Color;
                    }

                    _normalBorderPen = new Pen(BackColor, 1f);
                    break;

                case VVTextBoxStyle.DataLabel:
                    _normalBorderPen = new Pen(Color.FromArgb(255, 105, 105, 105), 1f);

                    if (!_backColorOverride.HasValue)
                        BackColor = Color.FromArgb(95, 95, 95);
                    else
                        BackColor = _backColorOverride.Value;

                    ForeColor = Color.White;
                    // Forcing ReadOnly raises OnReadOnlyChanged only if it was false, and that
                    // handler's DataLabel branch neither recolours nor recurses.
                    ReadOnly = true;
                    break;
            }
            _focusBorderPen = _normalBorderPen;
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            // A DataLabel cannot be made editable: the value is put back to true, and setting it
            // to true again raises no further change. The base handler, and with it the
            // ReadOnlyChanged event, is skipped for this style.
            if (Style == VVTextBoxStyle.DataLabel)
            {
                ReadOnly = true;
                return;
            }

            base.OnReadOnlyChanged(e);
            DetermineColors();
        }

        protected override void OnEnter(EventArgs e)
        {
            _hasFocus = true;
            base.OnEnter(e);
            // The snapshot serves Escape and undo. Editable text is then fully selected, while
            // read-only text only gets a caret at the start.
            _undoBuffer = Text;

            if (Style == VVTextBoxStyle.DataLabel || ReadOnly)
            {
                SelectionStart = 0;
                SelectionLength = 0;
            }
            else
            {
                SelectAll();
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            _hasFocus = false;
            base.OnLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape reverts the text unless an earlier handler marked it handled, and the key
            // still goes on to the base.
            if (e.KeyCode == Keys.Escape && !e.Handled)
                Undo();
            
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (_scrollbars == ScrollBarsEx.Auto)
                CheckAutoScrollBar();
        }

        /// <summary>
        /// Logic to hide and show the scroll bar when appropriate (in Auto ScrollBar mode).
        /// </summary>
        private void CheckAutoScrollBar()
        {
            using (var g = Graphics.FromHwnd(Handle))
            {
                // Measures the text wrapped at the client width, and the bar shows once the
                // rounded-up height reaches the client height. Example: with a client height of
                // 40, a measured height of 39.2 rounds up to 40, so the bar is shown. Reading
                // Handle creates the window if needed.
                var size = g.MeasureString(Text, Font, ClientSize.Width);
                if (Math.Ceiling(size.Height) >= ClientSize.Height)
                {
                    if (!_autoScrollbarVisible)
                    {
                        _autoScrollbarVisible = true;
                        InternalNativeMethods.ShowScrollBar(Handle, NativeConstants.SB_VERT, NativeConstants.TRUE);
                    }
                }
                else
                {
                    if (_autoScrollbarVisible)
                    {
                        _autoScrollbarVisible = false;
                        InternalNativeMethods.ShowScrollBar(Handle, NativeConstants.SB_VERT, NativeConstants.FALSE);
                    }
                }
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // In the designer nothing is written back and the Validating event is not raised.
            if (DesignMode)
                return;

            // The edited text is written to the entity before the required check, whatever that
            // check finds.
            if (Enabled && !ReadOnly)
                SetValue();

            if (CanFocus && ValidationInfoProvider != null)
            {
                // An empty required field sets its error and returns before base.OnValidating, so
                // Validating handlers do not run and Cancel stays unset. The required error is set
                // or cleared only while the control can take focus and a provider is set, and its
                // key differs from the parse error's key, so each error is cleared separately.
                if (IsRequired && string.IsNullOrEmpty(Text) && Enabled && !ReadOnly)
                {
                    ValidationInfoProvider.SetError(this, RequiredValidationMessage, "textboxex::required", false);
                    return;
                }

                ValidationInfoProvider.ClearError(this, "textboxex::required", false);
            }

            base.OnValidating(e);
        }

        public virtual void Undo()
        {
            // Restores the text captured on the last focus entry and selects all of it.
            Text = _undoBuffer;
            SelectAll();
        }

        public virtual bool CanUndo => Text != _undoBuffer;

        public void Bind(object entity, bool overwrite = false)
        {
            // Without overwrite, a control that already has an entity keeps it.
            if (!overwrite && _bindingManager.Entity != null)
                return;

            if (_bindingManager.Bind(entity, BoundMember))
            {
                AdhereToAttributes();
                GetValue();
            }
            else
            {
                // A member that cannot be bound disables the control and shows the member's name
                // in the text.
                Enabled = false;
                Text = string.Format("< not found: {0} >", _boundMember);
            }
        }

        /// <summary>
        /// Any exception from reading the value, from the Format handler or from the formatter is
        /// swallowed, which leaves Text as it was.
        /// </summary>
        public virtual void GetValue()
        {
            try
            {
                var value = _bindingManager.Value;
                if (Format != null)
                {
                    var args = new FormatEventArgs(value);
                    Format(this, args);
                    Text = args.FormattedText;
                }
                else
                {
                    Text = DataFormatter.FormatText(value, TextFormat, 2);
                }
            }
            catch { }
        }

        public virtual bool SetValue()
        {
            // Returns true only when the binding is writable, the text parses and the assignment
            // succeeds; every other path returns false.
            if (_bindingManager.CanWrite)
            {
                object val;
                if (TryParse(out val))
                {
                    // The parse error is cleared before assigning and set again if the setter
                    // throws.
                    if (ValidationInfoProvider != null)
                        ValidationInfoProvider.ClearError(this, "::internalValidation", false);

                    try
                    {
                        _bindingManager.Value = val;
                        return true;
                    }
                    catch
                    {
                        // A setter that refuses the value is reported like text that cannot be parsed.
                        if (ValidationInfoProvider != null)
                            ValidationInfoProvider.SetError(
                                this, ParseErrorMessage, "::internalValidation", false);
                    }

                }
                else
                {
                    if (ValidationInfoProvider != null)
                        ValidationInfoProvider.SetError(
                            this, ParseErrorMessage, "::internalValidation", false);
                }
            }
            return false;
        }

        public virtual bool TryParse(out object result)
        {
            // Surrounding whitespace is trimmed before the text is parsed into the bound member's
            // type.
            return DataFormatter.TryParse(Text.Trim(), _bindingManager.DesiredType(), out result);
        }

        protected virtual void AdhereToAttributes()
        {
            // A MaxLength attribute on the bound property limits input, and a property without a
            // setter makes the control read-only, which also recolours it.
            if (_bindingManager.PropertyInfo != null)
            {
                var maxLengthAttr = _bindingManager.PropertyInfo.GetCustomAttribute<MaxLengthAttribute>();
                if (maxLengthAttr != null)
                    MaxLength = maxLengthAttr.MaxLength;

                if (!_bindingManager.PropertyInfo.CanWrite)
                    ReadOnly = true;
            }
        }

        private void DrawBorder(ref Message m)
        {
            // Draws on the window DC, which includes the non-client area, so coordinates start at
            // the window's own corner. A 100 by 23 window gives a rectangle from 0,0 sized 99 by
            // 22, which DrawRectangle draws as the outermost ring of pixels.
            var dc = InternalNativeMethods.GetWindowDC(m.HWnd);
            if (dc == IntPtr.Zero)
                return;

            try
            {
                InternalNativeMethods.RECT rect = default(InternalNativeMethods.RECT);
                // Returning here still releases the DC through the finally block.
                if (InternalNativeMethods.GetWindowRect(m.HWnd, ref rect) == NativeConstants.FALSE)
                    return;

                using (var g = Graphics.FromHdc(dc))
                {
                    Pen borderPen = (_hasFocus && !ReadOnly) ? _focusBorderPen : _normalBorderPen;
                    g.DrawRectangle(
                        borderPen,
                        0, 0, rect.right - rect.left -1, rect.bottom - rect.top - 1);
                }

            }
            finally 
            {
                // Once the DC is obtained it is released on every path, and the message result is
                // set to zero.
                InternalNativeMethods.ReleaseDC(m.HWnd, dc);
                m.Result = IntPtr.Zero;
            }
        }

        private const int WM_PAINT  = 0x000F;
        private const int EM_CANUNDO = 0x00C6;
        private const int EM_UNDO = 0x00C7;

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_PAINT:
                    DrawBorder(ref m);
                    // The border is drawn first. The window region is then clipped to the area
                    // inside the one-pixel frame so the base paint cannot cover the border, and
                    // afterwards the region is removed again.
                    var hrgn = InternalNativeMethods.CreateRectRgn(1, 1, Width - 1, Height - 1);
                    InternalNativeMethods.SetWindowRgn(m.HWnd, hrgn, false);
                    base.WndProc(ref m);
                    InternalNativeMethods.SetWindowRgn(m.HWnd, IntPtr.Zero, false);
                    InternalNativeMethods.DeleteObject(hrgn);
                    return;

                case EM_UNDO:
                    // Native undo requests use this control's undo snapshot instead of the edit
                    // control's own undo.
                    Undo();
                    return;

                case EM_CANUNDO:
                    // Reports 1 while the text differs from the snapshot.
                    m.Result = (IntPtr)(CanUndo ? 1 : 0);
                    return;

                default:
                    base.WndProc(ref m);
                    return;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        [Localizable(false)]
        public override string Text
        {
            // The design-surface placeholder reads as empty. The getter compares exactly, but the
            // setter ignores case: with BoundMember "Name", setting "[name]" stores an empty
            // string.
            get { return (base.Text == DesignModeText) ? "" : base.Text; }
            set
            {
                if (DesignModeText.Equals(value, StringComparison.OrdinalIgnoreCase))
                    base.Text = "";
                else
                    base.Text = value;
            }
        }

        protected string DesignModeText
        {
            get
            {
                // Shows "[Member]" for a bound control, or "< unbound >" for an unbound one.
                if (string.IsNullOrWhiteSpace(BoundMember))
                    return "< unbound >";

                return string.Format("[{0}]", BoundMember);
            }
        }
        #region IClipboard Implementation
        bool IClipboardCut.CanCut
        {
            get
            {
                // Cutting needs an editable box and a selection, while copying needs only a
                // selection, so read-only text can still be copied.
                if (ReadOnly)
                    return false;
                return (SelectionLength > 0);
            }
        }

        bool IClipboardCopy.CanCopy
        {
            get
            {
                return (SelectionLength > 0);
            }
        }

        public virtual bool CanPaste
        {
            get
            {
                if (ReadOnly)
                    return false;
                return Clipboard.ContainsText();
            }
        }

        bool IClipboardSelectAll.CanSelectAll
        {
            get { return (Text.Length > 0); }
        }

        void IClipboardCopy.Copy()
        {
            // These members are explicit interface implementations, so the calls inside them
            // resolve to the TextBoxBase methods of the same name and do not recurse.
            this.Copy();
        }

        void IClipboardCut.Cut()
        {
            this.Cut();
        }

        void IClipboardPaste.Paste()
        {
            Paste();
        }

        void IClipboardSelectAll.SelectAll()
        {
            this.SelectAll();
        }
        #endregion
    }
}
