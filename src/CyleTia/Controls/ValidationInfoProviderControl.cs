using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace CyleTia.Controls
{
    /// <summary>
    /// Shows the validation messages that controls set on it, one line each, in the order they
    /// were set. A message is kept per control and key until it is cleared.
    /// </summary>
    public class ValidationInfoProviderControl : Label
    {
        private readonly List<Tuple<Control, string, string>> _errors = new List<Tuple<Control, string, string>>();

        public ValidationInfoProviderControl()
        {
            ForeColor = System.Drawing.Color.FromArgb(190, 50, 50);
        }

        public void SetError(Control control, string message, string key, bool suppressDisplay)
        {
            _errors.RemoveAll(e => e.Item1 == control && e.Item2 == key);
            _errors.Add(Tuple.Create(control, key, message));
            if (!suppressDisplay)
                UpdateText();
        }

        public void ClearError(Control control, string key, bool suppressDisplay)
        {
            if (_errors.RemoveAll(e => e.Item1 == control && e.Item2 == key) > 0 && !suppressDisplay)
                UpdateText();
        }

        private void UpdateText()
        {
            Text = string.Join(Environment.NewLine, _errors.Select(e => e.Item3));
        }
    }
}
