/*
 * Pairs a typed value with the text a combo box shows for it. ToString returns that text, and the
 * non-generic IComboBoxItem.Value exposes the same value boxed.
 */
using System;


namespace CyleTia.Controls
{
    public class ComboBoxItem<TValue> : IComboBoxItem
    {
        private TValue _value;
        private string _displayText;

        /// <summary>
        /// Without explicit text the value's ToString is shown, and a null value shows as "null".
        /// </summary>
        public ComboBoxItem(TValue value) : this(value, value == null ? "null" : value.ToString())
        {
        }

        public ComboBoxItem(Tuple<TValue, string> valueAndText) : this(valueAndText.Item1, valueAndText.Item2)
        {
        }

        public ComboBoxItem(TValue value, string displayText)
        {
            _value = value;
            _displayText = displayText;
        }

        public virtual TValue Value
        {
            get { return _value; }
            protected set { _value = value; }
        }

        object IComboBoxItem.Value
        {
            get { return _value; }
        }

        public virtual string DisplayText
        {
            get { return _displayText; }
            set { _displayText = value; }
        }

        public override string ToString()
        {
            return _displayText;
        }
    }
}
