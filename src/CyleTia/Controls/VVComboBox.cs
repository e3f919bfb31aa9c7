using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QuataTro.CyleTia.Api;

namespace CyleTia.Controls
{
    /// <summary>
    /// Represents a Windows combo box control.
    /// </summary>
    [DesignerCategory("Code")]
    public class VVComboBox : ComboBox, IEntityBinding, IBoundControl, IValidatedControl, IClipboardCut, IClipboardCopy, IClipboardPaste, IClipboardSelectAll
    {
        private Pen _focusBorderPen;
        private Pen _defaultBorderPen;
        protected EntityBinding _dataBindHelper;
        protected BindingManager _bindingManager;
        private string _boundMember;
        private string _cueBanner = "";
        private bool _hasFocus;
        private bool _arrowHover;
        protected Point _arrowPos;
        private bool _readOnly;
        private bool _isRequired;
        private MemberInfo _cacheGetMemberInfo;

        /// <summary>
        /// Initializes a new instance of the VVComboBox class.
        /// </summary>
        public VVComboBox()
        {
            this.FlatStyle = FlatStyle.Flat;
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.AutoCompleteMode = AutoCompleteMode.None;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.Font = Gui.Text.Font;
            this.BackColor = Color.White;
            this.ForeColor = Color.Black;
            _bindingManager = new BindingManager(this);
            _bindingManager.PropertyChanged += (sender, e) => GetValue();
            RequiredValidationMessage = "You have to enter a value for this field";
            ParseErrorMessage = "The value entered is not valid";

            // The border pen takes the background colour, so the border blends in. Focus uses this
            // same pen, so focus does not change the border either.
            _defaultBorderPen = new Pen(this.BackColor, 1);
            _focusBorderPen = _defaultBorderPen;
        }

        /// <summary>
        /// Gets or sets a value specifying the auto-completion mode.
        /// </summary>
        [DefaultValue(AutoCompleteMode.None), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
        public AutoCompleteMode AutoCompleteMode { get; set; }

        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        /// <summary>
        /// Gets or sets the flat style appearance of the combo box control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(FlatStyle.Flat)]
        public new FlatStyle FlatStyle   // add 'new' as compiler will complain otherwise that base.FlatStyle is hidden
        {
            get { return base.FlatStyle; }
            // The setter ignores the assigned value and always forces FlatStyle.Flat, because the
            // custom painting assumes the flat look.
            set { base.FlatStyle = FlatStyle.Flat; }
        }

        /// <summary>
        /// Gets or sets a value indicating the User Interface (UI) state of the combo box control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public new DrawMode DrawMode   // add 'new' as compiler will complain otherwise that base.DrawMode is hidden
        {
            get { return base.DrawMode; }
            set { base.DrawMode = value; }
        }

        /// <summary>
        /// Gets or sets the background color for the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// Gets or sets the foreground color of the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        /// <summary>
        /// Gets or sets a value specifying the style of the combo box.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(ComboBoxStyle.DropDownList)]
        public new ComboBoxStyle DropDownStyle
        {
            get { return base.DropDownStyle; }
            set { base.DropDownStyle = value; }
        }

        /// <summary>
        /// Gets or sets the text string to be displayed in the textbox edit control as a cue banner.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual string CueBanner
        {
            get
            {
                return _cueBanner;
            }
            set
            {
                if (value == null) value = "";
                // The cue banner can only be sent to the native edit control once the handle
                // exists. Before that the value is just stored, and OnHandleCreated applies it.
                if (IsHandleCreated) InternalNativeMethods.SendMessage(GetComboBoxTextBoxHandle(this), InternalNativeMethods.EM_SETCUEBANNER, (IntPtr)1, value);
                _cueBanner = value;
            }
        }

        /// <summary>
        /// Gets or sets the property name that is displayed in the combo box.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(null)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string BoundMember
        {
            get { return _boundMember; }
            set
            {
                if (string.IsNullOrWhiteSpace(value)) value = null;
                _boundMember = value;
            }
        }

        /// <summary>
        /// Gets or sets the error message when the user enters text which can not be parsed into the data type of the property
        /// the control is bound to.
        /// </summary>
        [Browsable(true)]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual string ParseErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the error message displayed when the user leaves the field without entering any text.
        /// </summary>
        [Browsable(true)]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual string RequiredValidationMessage { get; set; }

        /// <summary>
        /// Gets or sets the object that provides the error message for the control in case it has an error.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ValidationInfoProviderControl ValidationInfoProvider { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is read-only or not.
        /// </summary>
        [Browsable(true)]
        [Localizable(false)]
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                // Any open list is closed first, so a read-only control never stays dropped down.
                if (_readOnly) DroppedDown = false;
                // Read-only is done by disabling the control. Because of this, any code that
                // checks Enabled must also check ReadOnly to tell "disabled" apart from
                // "read-only".
                this.Enabled = !_readOnly;
                this.Invalidate();
                this.OnReadOnlyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user has to select a value.
        /// </summary>
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public virtual bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (_isRequired != value)
                {
                    _isRequired = value;
                    // Validation runs again straight away, so the required-field error shows or
                    // clears as soon as the flag changes, not on the next focus change.
                    OnValidating(new CancelEventArgs());
                }
            }
        }

        /// <summary>
        /// Processes a character KeyDown message.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ReadOnly)
            {
                // The key is still passed to the base handler below with Handled set, so read-only
                // controls swallow navigation keys.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                if (!DroppedDown)
                {
                    // Up or Down only opens the list when it is closed. Once the list is open, the
                    // keys go on to the base control and move the selection.
                    DroppedDown = true;
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// This member overrides Control.OnKeyPress(KeyPressEventArgs).
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (ReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyPress(e);

        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_cueBanner != null)
            {
                // Re-assigning the stored banner sends it to the newly created edit control. This
                // is needed because handles can be recreated, and a recreated control would
                // otherwise lose the banner.
                CueBanner = _cueBanner;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            _hasFocus = true;
            base.OnEnter(e);
            this.Invalidate();       
        }

        protected override void OnLeave(EventArgs e)
        {
            _hasFocus = false;
            base.OnLeave(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _arrowHover = false;
            base.OnMouseLeave(e);
            this.Invalidate();

        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Every change of selection, including ones made in code by SelectItem during a read,
            // writes straight back to the bound source.
            SetValue();
            base.OnSelectedIndexChanged(e);    
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            if (this.Enabled && !ReadOnly)
            {
                // The current value is written back before the required check, so the source holds
                // whatever the user left, even if it is empty.
                SetValue();
            }

            if (this.CanFocus && ValidationInfoProvider != null)
            {
                // The required check only applies to an editable control. Disabled or read-only
                // fields clear the error instead of reporting it.
                if (IsRequired && string.IsNullOrEmpty(this.Text) && this.Enabled && !ReadOnly)
                {
                    ValidationInfoProvider.SetError(this, RequiredValidationMessage, "textboxex::required", false);
                    // When a required field is empty, the method returns before base.OnValidating.
                    // Subscribers to Validating are therefore never raised in that case.
                    return;
                }
                else
                {
                    ValidationInfoProvider.ClearError(this, "textboxex::required", false);
                }
            }

            base.OnValidating(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The arrow area starts 20 pixels from the right edge and its top sits 2 pixels above
            // the vertical middle. For example, a control 120 wide and 24 high gives the point
            // (100, 10).
            _arrowPos = new Point(this.Width - 20, (this.Height / 2) - 2);
            base.OnResize(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any mouse position to the right of the arrow's x counts as hovering. An open list
            // always counts as hovering.
            bool newArrowHover = (e.X > _arrowPos.X) || this.DroppedDown;
            if (newArrowHover != _arrowHover)
            {
                _arrowHover = newArrowHover;
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnDropDown(EventArgs e)
        {
            _arrowHover = true;
            base.OnDropDown(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            _arrowHover = false;
            base.OnDropDownClosed(e);
            this.Invalidate();
        }

        protected virtual SolidBrush GetBackgroundBrush()
        {
            if (this.Enabled && !ReadOnly)
            {
                return Gui.ControlBackground.Normal;
            }
            else if (ReadOnly)
            {
                return Gui.ControlBackground.ReadOnly;
            }
            return Gui.ControlBackground.Disabled;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (DesignMode) return;

            // Item text is clipped at the arrow's x, so long text never runs under the arrow area.
            Rectangle itemRect = new Rectangle(0, e.Bounds.Y, _arrowPos.X, e.Bounds.Height);
            TextFormatFlags txtFormat = TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter;
            string txt;
            SolidBrush backgroundBrush = GetBackgroundBrush();

            if ((e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
            {
                // when in edit mode, display current text
                txt = Text;
            }
            else
            {
                // An index of -1 means there is no item to draw, so blank text is drawn instead of
                // indexing Items.
                txt = (e.Index > -1) ? GetItemText(Items[e.Index]) : "";
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    backgroundBrush = Gui.ControlBackground.ItemHover;
                }
            }

            e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
            TextRenderer.DrawText(e.Graphics, txt, this.Font, itemRect, this.ForeColor, Color.Transparent, txtFormat);

            base.OnDrawItem(e);
        }

        protected virtual void OnDrawCombo(Graphics g, Rectangle bounds)
        {
            Rectangle textRect = new Rectangle(0, bounds.Y, _arrowPos.X, bounds.Height);
            // Read-only controls are disabled, but they still use normal text colour, so they read
            // differently from truly disabled ones.
            SolidBrush txtBrush = (this.Enabled || ReadOnly) ? Gui.Text.Normal : Gui.Text.Disabled;

            SolidBrush backgroundBrush = GetBackgroundBrush();

            g.FillRectangle(backgroundBrush, bounds);

            if (this.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                TextFormatFlags txtFormat = TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter;
                TextRenderer.DrawText(g, this.Text, this.Font, textRect, txtBrush.Color, Color.Transparent, txtFormat);
            }

            if (this.DropDownStyle != ComboBoxStyle.Simple)
            {
                if (_arrowHover && !ReadOnly)
                {
                    // The hover highlight is 19 pixels wide starting at the arrow's x. It is inset
                    // by 1 pixel at the top and bottom.
                    g.FillRectangle(Gui.ControlBackground.ItemHover, _arrowPos.X, 1, 19, bounds.Height - 2);
                }
                DrawCustomArrow(g, _arrowPos, txtBrush);
            }
            if (ShowFocusCues && this.Focused)
            {
                using (Pen pen = new Pen(Color.Black, 1))
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    g.DrawRectangle(pen, 1, 1, this.Width - 3, (this.Height - 3));
                }
            }
        }

        protected virtual void DrawCustomArrow(Graphics g, Point pos, Brush brush)
        {
            // This is a downward triangle 10 pixels wide and 5 pixels high. For example, with pos
            // at (100, 10) its corners are (104, 10), (114, 10) and (109, 15).
            g.FillPolygon(brush, new Point[] {
                    new Point(pos.X + 4, pos.Y),
                    new Point(pos.X + 14, pos.Y), 
                    new Point(pos.X + 9, pos.Y + 5)});
        }

        private void OnWmPaint(ref Message m)
        {
            GdiDoubleBuffer.PaintParams paintParams;
            Graphics g = GdiDoubleBuffer.BeginPaint(m.HWnd, out paintParams);
            if (g == null)
            {
                // If the double buffer could not start a paint, the standard painting runs
                // instead; it also validates the region, so that WM_PAINT does not repeat.
                base.WndProc(ref m);
                return;
            }
            try
            {
                this.OnDrawCombo(g, paintParams.Rectangle);
            }
            finally
            {
                // The Graphics must be disposed and the buffer ended even if drawing throws.
                // Otherwise the paint cycle is left open. Disposing first flushes the drawing.
                g.Dispose();
                GdiDoubleBuffer.EndPaint(ref paintParams);
            }
        }

        protected override void WndProc(ref Message m)
        {
           
            // WM_PAINT is handled here and reaches base.WndProc only when the custom drawing
            // cannot start. This keeps the native combo box from painting over the custom drawing.
            if (m.Msg == InternalNativeMethods.WM_PAINT)
            {
                OnWmPaint(ref m);
                return;
            }

            base.WndProc(ref m);
        }



        /// <summary>
        /// Retrieves the handle of the edit control of the combo box.
        /// </summary>
        private IntPtr GetComboBoxTextBoxHandle(ComboBox control)
        {
            InternalNativeMethods.COMBOBOXINFO info = new InternalNativeMethods.COMBOBOXINFO();
            // GetComboBoxInfo needs cbSize set to the size of the structure before the call.
            info.cbSize = (UInt32)Marshal.SizeOf(info);
            InternalNativeMethods.GetComboBoxInfo(control.Handle, ref info);
            return info.hwndItem;
        }

        /// <summary>
        /// Gets or sets the value of the selected item.
        /// </summary>
        public new virtual object SelectedValue
        {
            get
            {
                if (SelectedItem == null) return null;

                object value;
                // An IComboBoxItem supplies its own Value. Other items go through ValueMember, or
                // are the value themselves when no ValueMember is set.
                if (!IsComboBoxItem(SelectedItem, out value))
                {
                    value = GetItemValue(SelectedItem);
                }
                return value;
            }
            set { SelectItem(value); }
        }

        /// <summary>
        /// Gets the binding manager of the control.
        /// </summary>
        public BindingManager BindingManager
        {
            get { return _bindingManager; }
        }

        void IEntityBinding.Bind(object entity)
        {
            // Any earlier binding is detached first, so a control never listens to two entities at
            // once.
            Unbind();
            _dataBindHelper = new EntityBinding(entity, this.BoundMember);
            _dataBindHelper.PropertyChanged += DataBindHelper_PropertyChanged;
            ReadValue();
        }

        bool IEntityBinding.IsBound
        {
            get
            {
                return _dataBindHelper != null;
            }
        }

        public void Unbind()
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
            ReadValue();
        }

        /// <summary>
        /// Binds the control to the specified entity.
        /// </summary>
        public virtual void Bind(object entity, bool overwrite = false)
        {
            // Without overwrite, a control that already has an entity ignores further Bind calls.
            if (!overwrite && _bindingManager.Entity != null) return;

            if (_bindingManager.Bind(entity, this.BoundMember))
            {
                this.Enabled = _bindingManager.CanWrite;
                GetValue();
                return;
            }
            this.Enabled = false;
            // If the member cannot be resolved, the control is disabled and the missing member
            // name is shown as its text.
            this.Text = string.Format("< not found: {0} >", _boundMember);
        }

        /// <summary>
        /// Selects the item matching the bound value and returns that value.
        /// </summary>
        public virtual object GetValue()
        {
            if (_bindingManager.PropertyInfo != null)
            {
                SelectItem(_bindingManager.Value);
                // In drop-down-list mode the text is tied to the items, so an unmatched value can
                // only be shown as formatted text in the editable styles.
                if (SelectedItem == null && this.DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    this.Text = DataFormatter.FormatText(_bindingManager.Value, DataFormat.Default, 0);
                }
                return _bindingManager.Value;
            }
            return null;
        }

        protected virtual void ReadValue()
        {
            try
            {
                object value = _dataBindHelper.GetValue();
                SelectItem(value);
                if (SelectedItem == null && this.DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    this.Text = DataFormatter.FormatText(value, DataFormat.Default, 0);
                }
            }
            catch
            {
                // Any failure while reading the value leaves the control disabled and showing an
                // error marker, rather than throwing into the caller.
                this.Enabled = false;
                this.Text = "! ERROR !";
            }
        }

        protected virtual void WriteValue()
        {
            // Writes only happen through the entity binding. Without one, nothing is written.
            if (_dataBindHelper == null) return;

            object value = null;
            if (SelectedItem != null)
            {
                if (!IsComboBoxItem(SelectedItem, out value))
                {
                    value = GetItemValue(SelectedItem);
                }
            }
            else if (this.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                // In the editable styles with no item selected, typed text is parsed into the
                // bound type. Blank or unparsable text leaves the value null, which clears the
                // bound property.
                string txt = this.Text.Trim();
                if (txt != "")
                {
                    DataFormatter.TryParse(txt, _dataBindHelper.DesiredType(), out value);
                }
            }

            try
            {
                // A value the setter rejects is reported like one that cannot be parsed.
                _dataBindHelper.SetValue(value);
                ValidationInfoProvider?.ClearError(this, "::internalValidation", false);
            }
            catch
            {
                ValidationInfoProvider?.SetError(this, ParseErrorMessage, "::internalValidation", false);
            }
        }

        /// <summary>
        /// Selects the first item that matches the specified value.
        /// </summary>
        public virtual bool SelectItem(object value)
        {
            // Matching is by value, not by reference, and the first match wins. If nothing
            // matches, the current selection is left as it is.
            foreach (object item in Items)
            {
                if (CompareValue(item, value))
                {
                    SelectedItem = item;
                    return true;
                }
            }
            return false;
        }

        private bool CompareValue(object item, object value)
        {
            if (item == null) throw new ArgumentNullException("item");

            object itemValue;
            if (IsComboBoxItem(item, out itemValue))
            {
                // IComboBoxItem values are compared with Equals, and null only matches null.
                if (itemValue != null && itemValue.Equals(value)) return true;
                if (itemValue == null && value == null) return true;
                return false;
            }

            itemValue = GetItemValue(item);
            if (itemValue == null)
            {
                return value == null;
            }
            return itemValue.Equals(value);
        }

        private MemberInfo GetMemberInfo(object item, string memberName)
        {
            Type itemType = item.GetType();
            // The cache holds a single member, keyed by the declaring type and the name. Mixing
            // item types therefore means repeated lookups.
            if (_cacheGetMemberInfo != null && _cacheGetMemberInfo.DeclaringType == itemType && _cacheGetMemberInfo.Name == memberName)
            {
                return _cacheGetMemberInfo;
            }

            // A property is tried before a field of the same name.
            PropertyInfo pi = itemType.GetProperty(memberName);
            if (pi != null)
            {
                _cacheGetMemberInfo = pi;
                return pi;
            }

            FieldInfo fi = itemType.GetField(memberName);
            if (fi != null)
            {
                _cacheGetMemberInfo = fi;
                return fi;
            }
            return null;
        }

        private object GetMemberValue(object item, MemberInfo mi)
        {
            if (mi is PropertyInfo)
            {
                return ((PropertyInfo)mi).GetValue(item, null);
            }
            if (mi is FieldInfo)
            {
                return ((FieldInfo)mi).GetValue(item);
            }
            return null;
        }

        protected object GetItemValue(object item)
        {
            if (string.IsNullOrEmpty(this.ValueMember)) return item;

            // If no member named ValueMember exists, the item's value is null.
            return GetMemberValue(item, GetMemberInfo(item, this.ValueMember));
        }

        protected bool IsComboBoxItem(object o, out object value)
        {
            IComboBoxItem comboBoxItem = o as IComboBoxItem;
            if (comboBoxItem != null)
            {
                value = comboBoxItem.Value;
                return true;
            }
            value = null;
            return false;
        }

        protected virtual void SetValue()
        {
            // The entity binding takes priority over the binding manager. Only one of them writes
            // on each call.
            if (_dataBindHelper != null)
            {
                WriteValue();
                return;
            }

            if (_bindingManager.PropertyInfo == null || !_bindingManager.CanWrite) return;

            object value = null;
            if (SelectedItem != null)
            {
                if (!IsComboBoxItem(SelectedItem, out value))
                {
                    value = GetItemValue(SelectedItem);
                }
            }
            else if (this.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                string txt = this.Text.Trim();
                if (txt != "")
                {
                    DataFormatter.TryParse(txt, _bindingManager.DesiredType(), out value);
                }
            }

            try
            {
                _bindingManager.Value = value;
                ValidationInfoProvider?.ClearError(this, "::internalValidation", false);
            }
            catch
            {
                ValidationInfoProvider?.SetError(this, ParseErrorMessage, "::internalValidation", false);
            }
        }

        protected virtual void OnReadOnlyChanged()
        {
        }

        bool IClipboardCut.CanCut
        {
            get { return !ReadOnly && SelectionLength > 0; }
        }

        void IClipboardCut.Cut()
        {
            Clipboard.SetText(SelectedText);
            SelectedText = string.Empty;
        }

        bool IClipboardCopy.CanCopy
        {
            get { return SelectionLength > 0; }
        }

        void IClipboardCopy.Copy()
        {
            Clipboard.SetText(SelectedText);
        }

        public virtual bool CanPaste
        {
            get { return !ReadOnly && Clipboard.ContainsText() && !(this.DropDownStyle == ComboBoxStyle.DropDownList); }
        }

        void IClipboardPaste.Paste()
        {
            SelectedText = Clipboard.GetText();
        }

        bool IClipboardSelectAll.CanSelectAll
        {
            get { return this.Text.Length > 0 && !(this.DropDownStyle == ComboBoxStyle.DropDownList); }
        }

        /// <summary>
        /// Cut, Copy and Paste act on the selected text through the ComboBox's own members.
        /// </summary>
        void IClipboardSelectAll.SelectAll()
        {
            SelectAll();
        }

    }
}
