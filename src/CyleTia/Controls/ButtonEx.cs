/*
 * A button that can show the Windows administrator shield by sending BM_SETSHIELD to its handle.
 * While the shield shows, the text is kept with a single leading space.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;


namespace CyleTia.Controls
{
    public class ButtonEx : Button
    {
        private bool _uacShield;
        bool _shieldVisible;

        public ButtonEx()
        {
        }

        [DefaultValue(false)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool UacShield
        {
            get { return _uacShield; }
            set
            {
                _uacShield = value;
                if (value)
                {
                    // Turning the flag on switches FlatStyle to System, the style used when the
                    // shield is drawn.
                    FlatStyle = FlatStyle.System;
                }

                bool hadShield = _shieldVisible;
                _shieldVisible = value && !IsElevated;
                // The space added beside a shield that is no longer shown is taken away again.
                if (hadShield && !_shieldVisible)
                    Text = Text.Trim();
                // Reading Handle creates the window handle if it does not exist yet. The
                // OnTextChanged call afterwards applies the text spacing for the new state.
                InternalNativeMethods.SendMessage(Handle, InternalNativeMethods.BM_SETSHIELD, IntPtr.Zero,
                                                  _shieldVisible ? (IntPtr)1 : IntPtr.Zero);
                OnTextChanged(EventArgs.Empty);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (DesignMode)
            {
                return;
            }

            if (_shieldVisible)
            {
                // Trimming first keeps the prefix to a single space, so "  Save" becomes " Save".
                Text = " " + Text.Trim();
            }
        }

        /// <summary>
        /// The process counts as elevated when the owner SID of the current Windows identity is the
        /// built-in Administrators group. In the designer this is always false.
        /// </summary>
        [Browsable(false)]
        bool IsElevated
        {
            get
            {
                if (DesignMode)
                {
                    return false;
                }

                using (var identity = WindowsIdentity.GetCurrent())
                    return identity.Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
            }
        }
    }
}
