/*
 * A check box bound to one member of an entity through a BindingManager, converting between the
 * member's value and the checked state. Bind passes the entity and BoundMember to the manager,
 * reads the value in, and enables the box only when the member can be written. GetValue records
 * the value's type in _boundType and maps the value to Checked, and OnCheckedChanged uses that
 * recorded type to write the state back. The manager's PropertyChanged event re-runs GetValue, so
 * the box follows changes made elsewhere.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace CyleTia.Controls
{
    public class VVCheckBox : CheckBox, IBoundControl
    {
        protected BindingManager _bindingManager;
        private string _boundMember;
        private Type _boundType;
        /// <summary>
        /// Matches the DefaultValue on ForeColorDisabled, so the designer does not write an
        /// unchanged colour.
        /// </summary>
        private Color _disabledColor = Color.FromArgb(210, 210, 210);

        public VVCheckBox()
        {
            _bindingManager = new BindingManager(this);
            _bindingManager.PropertyChanged += (sender, e) => { GetValue(); };
            SetStyle(ControlStyles.UserPaint, true);
            CheckAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleLeft;
            Font = Gui.Text.Font;
        }
        #region New designer and browser properties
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
        public override Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override Font Font {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(typeof(Color), "210, 210, 210")]
        [Localizable(false)]
        public Color ForeColorDisabled
        {
            get { return _disabledColor; }
            set { _disabledColor = value; Invalidate(); }
        }
        #endregion

        #region IBoundControl binding properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        public string BoundMember {
            get { return _boundMember; }
            set {
                // Blank or whitespace names are stored as null, so an empty name and no name mean
                // the same thing.
                if (string.IsNullOrWhiteSpace(value)) {
                    value = null;
                }
                _boundMember = value; Invalidate();
            }
        }

        public BindingManager BindingManager { get { return _bindingManager; } }

        public void Bind(object entity, bool overwrite = false)
        {
            // Without overwrite, a box that is already bound to an entity keeps its first binding
            // and the call does nothing.
            if (!overwrite && _bindingManager.Entity != null) return;

            if (_bindingManager.Bind(entity, BoundMember)) {
                GetValue();
                // Read-only members leave the box disabled, so the user cannot change a value that
                // cannot be stored.
                Enabled = _bindingManager.CanWrite;
            }
            else {
                // A failed bind disables the box instead of leaving it editable with no binding.
                Enabled = false;
            }
        }
        #endregion

        private void GetValue()
        {
            object value = _bindingManager.Value;
            // A null value falls back to the declared property type, so a null string still counts
            // as a string.
            _boundType = value != null ? value.GetType() : _bindingManager.PropertyInfo.PropertyType;
            // _boundType is set before Checked, because changing Checked runs OnCheckedChanged,
            // which writes back using _boundType. Examples: an int of 5 or a long of -1 checks the
            // box, 0 clears it, a string of "  " clears it, and any other type is checked when the
            // value is non-null.
            if (_boundType == typeof(bool))
                Checked = (bool)value;
            else if (_boundType == typeof(int))
                Checked = (int)value != 0;
            else if (_boundType == typeof(long))
                Checked = (long)value != 0;
            else if (_boundType == typeof(string))
                Checked = !string.IsNullOrWhiteSpace((string)value);
            else
                Checked = value != null;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            if (!Enabled) {
                // When disabled, the text is drawn again in ForeColorDisabled at the fixed point
                // (16, 1), on top of what the base painted.
                TextRenderer.DrawText(pevent.Graphics, Text, Font, new Point(16, 1), _disabledColor);
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);

            // Nothing is written until the manager holds a property to write to.
            if (_bindingManager.PropertyInfo != null) {
                // A bool takes Checked directly, an unchecked int becomes 0, and any other
                // unchecked type becomes null.
                if (_boundType == typeof(bool)) {
                    _bindingManager.Value = Checked;
                }
                else if (_boundType == typeof(int) && !Checked) {
                    _bindingManager.Value = 0;
                }
                else if (Checked) {
                    throw new NotImplementedException();
                }
                else {
                    _bindingManager.Value = null;
                }
            }
        }
    }
}
