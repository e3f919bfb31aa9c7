/*
 * A Label whose Text stays visible and serialized in the designer but is marked non-localizable,
 * so the designer keeps it out of resources.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace CyleTia.Controls
{
    public class NonLocalizableLabel : Label
    {
        public NonLocalizableLabel() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Localizable(false)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
    }
}
