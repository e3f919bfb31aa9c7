/*
 * Carries a value to format and a writable field for the formatted text.
 */
using System;


namespace CyleTia.Controls
{
    public class FormatEventArgs : EventArgs
    {
        public readonly object Value;
        public string FormattedText;

        public FormatEventArgs(object value)
        {
            Value = value;
        }
    }
}
