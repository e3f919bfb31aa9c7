using System;


namespace CyleTia.Controls
{
    /// <summary>
    /// Raised by BindingManager before a bound property is written; a handler may replace
    /// NewValue, and the replacement is what gets written.
    /// </summary>
    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(object entity, string propertyName, object originalValue, object currentValue, object newValue)
        {
            Entity = entity;
            PropertyName = propertyName;
            OriginalValue = originalValue;
            CurrentValue = currentValue;
            NewValue = newValue;
        }

        public object Entity { get; }
        public string PropertyName { get; }
        public object OriginalValue { get; }
        public object CurrentValue { get; }
        public object NewValue { get; set; }
    }

    /// <summary>
    /// Raised by BindingManager after a bound property was written.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(object entity, string propertyName, object newValue)
        {
            Entity = entity;
            PropertyName = propertyName;
            NewValue = newValue;
        }

        public object Entity { get; }
        public string PropertyName { get; }
        public object NewValue { get; }
    }
}
