/*
 * A single-line text box that edits one member of an entity object and paints its own one-pixel
 * border. Bind wraps the entity in an EntityBinding for BoundMember, applies the property's
 * attributes and loads the formatted value. Then typing writes parsed values back on each text
 * change, validation writes again and reports required or parse errors through
 * ValidationInfoProvider, and binding PropertyChanged notifications reload the text. The
 * _flagIsChangingText flag keeps these two directions from echoing each other. Style, Enabled and
 * ReadOnly choose colors and pens, which WndProc uses to paint the border around a clipped native
 * paint.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuataTro.CyleTia.Api;
using System.ComponentModel;
using System.Diagnostics;

namespace CyleTia.Controls
{
    public class VVTextBox2 : TextBox, IEntityBinding, IValidatedControl, IClipboardCopy, IClipboardCut, IClipboardPaste, IClipboardSelectAll
    {
        /// <summary>
        /// The constructor reaches DetermineColors through Style, which replaces both pens, so
        /// after construction both fields refer to the pen DetermineColors built.
        /// </summary>
        private Pen _normalBorderPen = new Pen(Color.White, 1);
        private Pen _focusBorderPen = new Pen(Color.White, 1);
        private static Font _designTimeFont = new Font("Segoe UI", 9f, FontStyle.Italic);

        private ScrollBarsEx _scrollbars;
        private bool _autoScrollbarVisible;
        /// <summary>
        /// True while this control itself is setting Text or writing to the entity, so
        /// OnTextChanged and DataBindHelper_PropertyChanged skip their work instead of echoing the
        /// change back.
        /// </summary>
        private bool _flagIsChangingText;

        private EntityBinding _dataBindHelper;

        private string _boundMember;
        private VVTextBoxStyle _style;
        private bool _hasFocus;

        private string _cueBanner;
        private bool _isRequired;
        private Color? _backColorOverride;
        /// <summary>
        /// Text last loaded from or written to the entity; WriteValue compares against it to skip
        /// writes when nothing changed.
        /// </summary>
        private string _currentBoundValue;

        /// <summary>
        /// When a handler is attached, ReadValue takes the display text from it instead of from
        /// DataFormatter.
        /// </summary>
        public event EventHandler<FormatEventArgs> Format;

        [Localizable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual string RequiredValidationMessage { get; set; } =
            "You have to enter a value for this field";

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(true)]
        public virtual string ParseErrorMessage { get; set; } =
            "The value entered is not valid";

        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool SelectAllOnFocus { get; set; } = true;

        public VVTextBox2()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Multiline = false;
            Height = 23;

            Font = Gui.Text.Font;

            Padding = new Padding(3);
            Margin = new Padding(2);

            Style = VVTextBoxStyle.TextBox;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override Color ForeColor
        {
            get => base.ForeColor;
            set => base.ForeColor = value;
        }

        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override Color BackColor
        {
            get => base.BackColor;
            set => base.BackColor = value;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Localizable(false)]
        public override Font Font
        {
            get => base.Font;
            set => base.Font = value;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public new BorderStyle BorderStyle
        {
            get => base.BorderStyle;
            set => base.BorderStyle = value;
        }


        [Localizable(false)]
        [DefaultValue(VVTextBoxStyle.TextBox)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public VVTextBoxStyle Style
        {
            get => _style;

            set
            {
                _style = value;
                // Only the TextBox style takes part in tab navigation; DataLabel is display only.
                TabStop = (_style == VVTextBoxStyle.TextBox);
                DetermineColors();
                Invalidate();
            }
        }

        [Localizable(true)]
        [DefaultValue(null)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual string CueBanner
        {
            get => _cueBanner;
            set
            {
                // Reading Handle creates the native window if it does not exist yet; a wParam of 1
                // asks the edit control to keep showing the cue text while it has focus.
                InternalNativeMethods.SendMessage(Handle, NativeConstants.EM_SETCUEBANNER, (IntPtr)1,
                    value);
                _cueBanner = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(null)]
        [Browsable(true)]
        public Color? BackColorOverride
        {
            get => _backColorOverride;
            set
            {
                _backColorOverride = value;
                DetermineColors();
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(false)]
        [DefaultValue(ScrollBarsEx.None)]
        public new ScrollBarsEx ScrollBars
        {
            get => _scrollbars;
            set
            {
                _scrollbars = value;

                // Auto has no native equivalent: the native bars stay off and CheckAutoScrollBar
                // shows or hides the vertical bar itself.
                if (_scrollbars == ScrollBarsEx.Auto)
                {
                    base.ScrollBars = System.Windows.Forms.ScrollBars.None;
                    CheckAutoScrollBar();
                }
                else
                {
                    // The cast relies on the other ScrollBarsEx members having the same numeric
                    // values as ScrollBars.
                    base.ScrollBars = (System.Windows.Forms.ScrollBars)value;
                }
            }
        }

        [DefaultValue(null)]
        [Localizable(false)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string BoundMember
        {
            get { return _boundMember; }
            set
            {
                // Blank names become null. Only Bind reads the member, so a change takes effect on
                // the next Bind.
                if (string.IsNullOrWhiteSpace(value))
                    value = null;
                _boundMember = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ValidationInfoProviderControl ValidationInfoProvider { get; set; }


        [Browsable(true)]
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                // Rerunning OnValidated updates the required-field error as soon as the flag
                // flips.
                if (_isRequired != value)
                {
                    _isRequired = value;
                    OnValidated(EventArgs.Empty);
                }
            }
        }

        [Browsable(true)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DataFormat.Default)]
        public virtual DataFormat TextFormat { get; set; }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            DetermineColors();
        }

        protected void DetermineColors()
        {
            // The old normal pen is disposed before a branch replaces it; the focus pen is then
            // pointed at the same object, so focused and unfocused borders look alike.
            _normalBorderPen.Dispose();
            switch (_style)
            {
                case VVTextBoxStyle.TextBox:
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

                    // The border is drawn in the background color, so in this style the frame
                    // blends into the fill.
                    _normalBorderPen = new Pen(BackColor, 1);

                    break;

                case VVTextBoxStyle.DataLabel:
                    _normalBorderPen = new Pen(Color.FromArgb(255, 105, 105, 105), 1);
                    if (_backColorOverride == null)
                        BackColor = Color.FromArgb(95, 95, 95);
                    else
                        BackColor = _backColorOverride.Value;
                    ForeColor = Color.White;
                    // DataLabel forces ReadOnly, and OnReadOnlyChanged then keeps it from being
                    // switched off.
                    ReadOnly = true;
                    break;
            }

            _focusBorderPen = _normalBorderPen;
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            if (Style == VVTextBoxStyle.DataLabel)
            {
                // Assigning true again reverses any attempt to clear ReadOnly;
                // base.OnReadOnlyChanged is not called in this branch, so ReadOnlyChanged is not
                // raised.
                ReadOnly = true;
            }
            else
            {
                base.OnReadOnlyChanged(e);
                DetermineColors();
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            _hasFocus = true;

            base.OnEnter(e);

            // Read-only content gets the caret at the start with nothing selected; editable
            // content is either fully selected or gets the caret after the last character.
            if (Style == VVTextBoxStyle.DataLabel || ReadOnly)
            {
                SelectionStart = 0;
                SelectionLength = 0;
            }
            else
            {
                if (SelectAllOnFocus)
                    SelectAll();
                else
                {
                    SelectionStart = Text.Length;
                    SelectionLength = 0;
                }
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            _hasFocus = false;

            base.OnLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape reverts the text through the edit control's Undo before KeyDown handlers run.
            if (e.KeyCode == Keys.Escape && !e.Handled)
                Undo();

            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            // Text set by ReadValue arrives with the flag raised and is neither written back nor
            // used to recheck the scrollbar.
            if (_flagIsChangingText)
                return;

            // Special handling of autoscrollbars, cos when the scrollbar is initially visible
            // it may suddenly become invisible if we remove a few characters (because the scroll
            // bar size default is such that it displays all content)
            if (_scrollbars == ScrollBarsEx.Auto)
                CheckAutoScrollBar();

            // Raising the flag around the write makes any PropertyChanged the binding raises
            // during SetValue return early, so the text being typed is not replaced by its
            // reformatted form. With fullValidate false, parse errors wait for OnValidated.
            _flagIsChangingText = true;
            WriteValue(false);
            _flagIsChangingText = false;
        }

        private void CheckAutoScrollBar()
        {
            using (var graphics = Graphics.FromHwnd(Handle))
            {
                // MeasureString wraps the text at the client width; the bar is shown when the
                // wrapped height, rounded up, reaches the client height, for example 100.2 rounds
                // to 101 against a height of 100. _autoScrollbarVisible prevents repeated
                // ShowScrollBar calls when the state has not changed.
                var minsize = graphics.MeasureString(Text, Font, ClientSize.Width);

                if (Math.Ceiling(minsize.Height) >= ClientSize.Height)
                {
                    if (!_autoScrollbarVisible)
                    {
                        _autoScrollbarVisible = true;
                        InternalNativeMethods.ShowScrollBar(Handle, NativeConstants.SB_VERT,
                            NativeConstants.TRUE);
                    }
                }
                else if (_autoScrollbarVisible)
                {
                    _autoScrollbarVisible = false;
                    InternalNativeMethods.ShowScrollBar(Handle, NativeConstants.SB_VERT,
                        NativeConstants.FALSE);
                }
            }
        }

        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);

            if (DesignMode)
                return;
            // Disabled and read-only boxes are not validated, and their existing errors are left
            // as they are.
            if (!Enabled || ReadOnly)
                return;
            // The required check and the parse check use separate keys so each error can be
            // cleared without touching the other.
            if (ValidationInfoProvider != null)
                ValidationInfoProvider.ClearError(this, "::internalRequired", false);

            if (CanFocus && IsRequired && string.IsNullOrEmpty(Text) && Enabled && !ReadOnly)
            {
                // Show error
                ValidationInfoProvider?.SetError(this, RequiredValidationMessage, "::internalRequired", false);
            }
            else
            {
                // This write runs without _flagIsChangingText, so if the binding raises
                // PropertyChanged during it, the text is reloaded in its formatted form.
                WriteValue(true);
            }
        }

        protected virtual void WriteValue(bool fullValidate)
        {
            // Nothing is written until Bind has run, or while ReadOnly, which AdhereToAttributes
            // sets for properties without a setter.
            if (_dataBindHelper == null)
                return;
            if (ReadOnly)
                return;

            var text = Text;
            // Unchanged text skips the write; this also keeps text that ReadValue just loaded from
            // going straight back to the entity.
            if (text == _currentBoundValue)
                return;

            if (ValidationInfoProvider != null)
                ValidationInfoProvider.ClearError(this, "::internalValidation", false);

            object convertedValue;
            // The text is trimmed before being parsed into the type the binding reports.
            if (!TryParse(text.Trim(), _dataBindHelper.DesiredType(), out convertedValue))
            {
                // While typing, text that does not parse yet is left unwritten without an error;
                // only validation shows ParseErrorMessage.
                if (fullValidate)
                    // This value can not be parsed
                    ValidationInfoProvider?.SetError(this, ParseErrorMessage, "::internalValidation", false);
            }
            else
            {
                try
                {
                    _dataBindHelper.SetValue(convertedValue);
                    // Recorded only after SetValue succeeds, so after a failed write the same text
                    // is tried again the next time WriteValue runs.
                    _currentBoundValue = text;
                }
                catch (Exception ex)
                {
                    if (ValidationInfoProvider != null)
                        ValidationInfoProvider.SetError(this, ParseErrorMessage, "::internalValidation", false);

                    MessageBox.Show(this, "Failed to write value to underlying entity object" + Environment.NewLine + ex.Message, "Internal error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        protected virtual bool TryParse(string value, Type desiredType, out object result)
        {
            return DataFormatter.TryParse(value, desiredType, out result);
        }

        public void Bind(object entity)
        {
            // Any earlier binding is detached first, so the control listens to only one helper.
            Unbind();
            _dataBindHelper = new EntityBinding(entity, BoundMember);
            _dataBindHelper.PropertyChanged += DataBindHelper_PropertyChanged;

            // Attributes are applied before loading so MaxLength and ReadOnly are in place when
            // the text arrives.
            AdhereToAttributes();
            ReadValue();
        }

        bool IEntityBinding.IsBound => _dataBindHelper != null;

        public EntityBinding DataBindHelper => _dataBindHelper;

        protected void Unbind()
        {
            if (_dataBindHelper != null)
            {
                _dataBindHelper.PropertyChanged -= DataBindHelper_PropertyChanged;
                _dataBindHelper.Dispose();
                _dataBindHelper = null;
            }
        }

        private void DataBindHelper_PropertyChanged(object sender, PropertyChangedExEventArgs e)
        {
            // Skips notifications caused by this control's own write from OnTextChanged.
            if (_flagIsChangingText)
                return;

            ReadValue();

            // After an undo or redo on the entity the box takes focus, and a focused box selects
            // all of the reloaded text.
            if (e.UndoRedoOperation)
                Focus();

            if (Focused)
                SelectAll();
        }

        public void ReloadValue()
        {
            ReadValue();
        }

        protected override void Dispose(bool disposing)
        {
            // Unbind runs on both dispose paths, detaching the handler and disposing the helper.
            Unbind();
            if (disposing)
                _normalBorderPen.Dispose();
            base.Dispose(disposing);
        }

        protected virtual void ReadValue()
        {
            try
            {
                object value = _dataBindHelper.GetValue();

                // The flag goes up before Text is assigned below so OnTextChanged does not write
                // the loaded value back.
                _flagIsChangingText = true;
                if (Format == null)
                {
                    _currentBoundValue = DataFormatter.FormatText(value, TextFormat, 2);
                }
                else
                {
                    FormatEventArgs e = new FormatEventArgs(value);
                    Format(this, e);
                    _currentBoundValue = e.FormattedText;
                }
            }
            catch (Exception)
            {
                // If reading or formatting throws, the box is disabled and shows a marker; because
                // _currentBoundValue holds the same marker, WriteValue sees no change and never
                // writes it to the entity.
                Enabled = false;
                _currentBoundValue = "! ERROR !";
            }

            Text = _currentBoundValue;
            _flagIsChangingText = false;

            // Clearing undo makes the loaded text the point Escape in OnKeyDown can return to.
            ClearUndo();
        }

        protected virtual void AdhereToAttributes()
        {
            // Uses the last PropertyInfo in the sequence the binding returns.
            var pi = _dataBindHelper.GetPropertyInfo().Last();

            if (pi != null)
            {
                MaxLengthAttribute maxLengthAttr = pi.GetCustomAttribute<MaxLengthAttribute>();
                if (maxLengthAttr != null)
                    MaxLength = maxLengthAttr.MaxLength;

                // A property without a setter makes the box read-only, which also stops
                // WriteValue.
                if (!pi.CanWrite)
                    ReadOnly = true;
            }
        }

        private void DrawBorder(ref Message m)
        {
            // GetWindowDC covers the whole window including its non-client edge, so a rectangle
            // drawn from 0,0 lands on the outermost pixels.
            IntPtr wndDc = InternalNativeMethods.GetWindowDC(m.HWnd);

            if (wndDc == IntPtr.Zero)
                return;

            try
            {
                InternalNativeMethods.RECT controlRect = new InternalNativeMethods.RECT();
                if (InternalNativeMethods.GetWindowRect(m.HWnd, ref controlRect) == NativeConstants.FALSE)
                    return;

                using (Graphics g = Graphics.FromHdc(wndDc))
                {
                    Pen borderPen;

                    if (!_hasFocus || ReadOnly)
                        borderPen = _normalBorderPen;
                    else
                        borderPen = _focusBorderPen;

                    // One is subtracted because DrawRectangle includes its right and bottom edges:
                    // a 100 by 23 window gets an outline from 0,0 to 99,22.
                    g.DrawRectangle(borderPen, 0, 0, controlRect.right - controlRect.left - 1, controlRect.bottom - controlRect.top - 1);
                }
            }
            finally
            {
                // The DC is released and the message result zeroed even when GetWindowRect fails.
                InternalNativeMethods.ReleaseDC(m.HWnd, wndDc);
                m.Result = IntPtr.Zero;
            }
        }

        [Conditional("DEBUG")]
        private void DrawBoundMemberName(ref Message m)
        {
            if (!DesignMode)
                return;
            if (string.IsNullOrWhiteSpace(BoundMember))
                return;

            IntPtr wndDc = InternalNativeMethods.GetWindowDC(m.HWnd);

            using (Graphics g = Graphics.FromHdc(wndDc))
            {
                g.DrawString("[" + BoundMember + "]", _designTimeFont, Brushes.DarkGray, 2, 2);
            }

            InternalNativeMethods.ReleaseDC(m.HWnd, wndDc);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeConstants.WM_PAINT)
            {
                DrawBorder(ref m);

                // Prepare clipping region
                var region = InternalNativeMethods.CreateRectRgn(1, 1, Width - 1, Height - 1);
                var regionSet = InternalNativeMethods.SetWindowRgn(m.HWnd, region, false) != 0;

                // Call standard WndProc, which will draw the control in the narrower clipping region
                base.WndProc(ref m);

                // Restore window region
                InternalNativeMethods.SetWindowRgn(m.HWnd, IntPtr.Zero, false);

                // Free the region, unless the system took it over when it was set
                if (!regionSet)
                    InternalNativeMethods.DeleteObject(region);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Cut and paste need an editable box, while copy only needs a selection.
        /// </summary>
        bool IClipboardCut.CanCut => !ReadOnly && SelectionLength > 0;

        bool IClipboardCopy.CanCopy => SelectionLength > 0;

        public virtual bool CanPaste => !ReadOnly && Clipboard.ContainsText();
        bool IClipboardSelectAll.CanSelectAll => Text.Length > 0;

        void IClipboardCopy.Copy()
        {
            Copy();
        }

        void IClipboardCut.Cut()
        {
            Cut();
        }

        void IClipboardPaste.Paste()
        {
            base.Paste();
        }

        void IClipboardSelectAll.SelectAll()
        {
            SelectAll();
        }
    }
}
