using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using QuataTro.CyleTia.Api;


namespace CyleTia.Controls
{
    /// <summary>
    /// Binds one member path ("Member" or "Member.SubMember") of an entity for the controls that
    /// implement IEntityBinding. A member that does not exist leaves a null at the end of the
    /// property chain, and GetValue then throws. When the entity announces a change of the bound
    /// member through INotifyPropertyChanged, PropertyChanged is raised.
    /// </summary>
    public class EntityBinding : IDisposable
    {
        private readonly object _entity;
        private readonly string _memberPath;
        private readonly PropertyInfo[] _properties;

        public event EventHandler<PropertyChangedExEventArgs> PropertyChanged;

        public EntityBinding(object entity, string memberPath)
        {
            _entity = entity;
            _memberPath = memberPath;

            var properties = new List<PropertyInfo>();
            Type type = entity?.GetType();
            foreach (string part in (memberPath ?? "").Split('.'))
            {
                PropertyInfo property = type?.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                properties.Add(property);
                if (property == null)
                    break;
                type = property.PropertyType;
            }
            _properties = properties.ToArray();

            var notify = entity as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged += Entity_PropertyChanged;
        }

        private void Entity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the first member of the path concerns this binding; an empty name
            // means that every member may have changed.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _properties[0]?.Name)
                return;

            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e as PropertyChangedExEventArgs ?? new PropertyChangedExEventArgs(e.PropertyName, null, GetValue(), false));
        }

        public PropertyInfo[] GetPropertyInfo()
        {
            return _properties;
        }

        public Type DesiredType()
        {
            Type type = GetBoundProperty().PropertyType;
            return Nullable.GetUnderlyingType(type) ?? type;
        }

        public object GetValue()
        {
            GetBoundProperty();
            object result = _entity;
            foreach (PropertyInfo property in _properties)
            {
                if (result == null)
                    break;
                result = property.GetValue(result, null);
            }
            return result;
        }

        public void SetValue(object value)
        {
            PropertyInfo property = GetBoundProperty();
            object holder = _entity;
            for (int i = 0; i < _properties.Length - 1; i++)
            {
                holder = _properties[i].GetValue(holder, null);
                if (holder == null)
                    throw new NullReferenceException("A property in the binding path is null: " + _properties[i].Name);
            }
            property.SetValue(holder, value, null);
        }

        private PropertyInfo GetBoundProperty()
        {
            PropertyInfo property = _properties[_properties.Length - 1];
            if (property == null)
                throw new InvalidOperationException("Member not found: " + _memberPath);
            return property;
        }

        public void Dispose()
        {
            var notify = _entity as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged -= Entity_PropertyChanged;
        }
    }
}
