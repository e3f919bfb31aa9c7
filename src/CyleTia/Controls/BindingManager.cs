/*
 * Links a WinForms control to one property of an entity, reached by a dot-separated path of public
 * instance properties. An optional suffix after a colon names one flag of an enum tied to that
 * property by EnumerationAttribute. Bind resolves the path into PropertyInfo objects, takes an
 * OriginalValue snapshot and caches the current value. Assigning Value writes through SetValue,
 * which raises a static changing event whose handlers may replace the new value, then refreshes
 * every live instance bound to the same entity and path. Instances join a static list on
 * construction and leave it when their owner control is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuataTro.CyleTia.Api;


namespace CyleTia.Controls
{
    public class BindingManager
    {
        /// <summary>
        /// Shared by all owners, so a write through one binding can refresh the others on the same
        /// entity and path. Entries leave only through the owner's Disposed event.
        /// </summary>
        private static readonly List<BindingManager> _instances = new List<BindingManager>();
        /// <summary>
        /// Chain of properties from the entity to the bound member. It is null when the path is
        /// blank, a segment did not resolve or no entity was given.
        /// </summary>
        private PropertyInfo[] _bindingPath;
        /// <summary>
        /// Cached read of the bound member. In flag mode it holds instead a bool telling whether
        /// the flag is set.
        /// </summary>
        private object _currentValue;
        private readonly Control _parent;
        /// <summary>
        /// Parsed enum value of the flag suffix. When it is non-null, Value is a bool and a write
        /// sets or clears only this flag.
        /// </summary>
        private object _bitFlagValue;
        private Type _bitFlagEnumType;
        /// <summary>
        /// True only when the bound member carries CaseInsensitiveAttribute and its type is string.
        /// Change detection then ignores case.
        /// </summary>
        private bool _caseInsensitive;

        public static event EventHandler<PropertyChangingEventArgs> EntityPropertyChanging;
        public static event EventHandler<PropertyChangedEventArgs> EntityPropertyChanged;

        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

        /// <summary>
        /// Subscribing to Disposed is what later removes this instance from _instances. Without it,
        /// the static list would keep the instance and its owner reachable.
        /// </summary>
        public BindingManager(Control owner)
        {
            _parent = owner;
            _parent.Disposed += Owner_Disposed;
            _instances.Add(this);
        }

        void Owner_Disposed(object sender, EventArgs e)
        {
            _parent.Disposed -= Owner_Disposed;
            _instances.Remove(this);
        }


        /// <summary>
        /// Binds the tree under parent, starting with parent itself if it is an IBoundControl with
        /// a non-empty BoundMember. With includeSiblings every descendant is visited, and an
        /// excluded control is skipped together with its whole subtree. Otherwise only the direct
        /// children are bound, and their own children are not visited.
        /// </summary>
        public static void Bind(Control parent, object entity, bool overwrite = false, bool includeSiblings = true,
                                Control[] excludedControls = null)
        {
            if (IsExcluded(parent, excludedControls))
            {
                return;
            }

            var ctrl = parent as IBoundControl;
            if (ctrl != null)
            {
                if (!string.IsNullOrEmpty(ctrl.BoundMember))
                {
                    ctrl.Bind(entity, overwrite);
                }
            }

            if (parent.HasChildren)
            {
                if (includeSiblings)
                {
                    foreach (Control c in parent.Controls)
                    {
                        Bind(c, entity, overwrite, includeSiblings, excludedControls);
                    }
                }
                else
                {
                    foreach (Control c in parent.Controls)
                    {
                        ctrl = c as IBoundControl;
                        if (ctrl != null && ctrl.BoundMember != null && !IsExcluded(c, excludedControls))
                        {
                            ctrl.Bind(entity, overwrite);
                        }
                    }
                }
            }
        }


        private static void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var handler = EntityPropertyChanging;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises this instance's PropertyChanged first, then the static EntityPropertyChanged,
        /// both with the same sender and arguments.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }

            handler = EntityPropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private static bool IsExcluded(Control ctrl, Control[] excludedControls)
        {
            if (excludedControls == null)
            {
                return false;
            }

            return excludedControls.Contains(ctrl);
        }


        public string Path { get; private set; }
        public object Entity { get; private set; }
        public bool IsChanged { get; private set; }
        public object OriginalValue { get; private set; }

        /// <summary>
        /// The last property in the resolved chain, which is the member actually read and written.
        /// </summary>
        public PropertyInfo PropertyInfo
        {
            get
            {
                if (_bindingPath == null)
                {
                    return null;
                }

                return _bindingPath[_bindingPath.Length - 1];
            }
        }

        /// <summary>
        /// Requires a resolved path. Nullable&lt;T&gt; is unwrapped, so an int? property yields
        /// int.
        /// </summary>
        public Type DesiredType()
        {
            Type type = PropertyInfo.PropertyType;

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
            }

            return type;
        }

        /// <summary>
        /// Only the last property needs a public setter, since the earlier ones are only read.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return (_bindingPath != null) &&
                       (PropertyInfo != null) &&
                       (PropertyInfo.GetSetMethod(false) != null);
            }
        }

        /// <summary>
        /// Returns false for a blank path or an unresolved segment. A null entity returns true and
        /// leaves no binding path. For example, "Address.City" yields two PropertyInfo entries,
        /// each looked up on the previous property's declared type. "Options:Bold" binds Options in
        /// flag mode for the Bold member.
        /// </summary>
        public bool Bind(object entity, string path)
        {
            Path = path;
            if (string.IsNullOrWhiteSpace(Path))
            {
                return false;
            }

            bool result = true;

            string bindingPath = Path;
            int colonIndex = bindingPath.IndexOf(":");
            string flagName;

            // The test is > 0, so a colon at position 0 is not taken as a separator, and the whole
            // text goes to property lookup.
            if (colonIndex > 0)
            {
                flagName = bindingPath.Substring(colonIndex + 1);
                bindingPath = bindingPath.Substring(0, colonIndex);
            }
            else
            {
                flagName = null;
                _bitFlagEnumType = null;
                _bitFlagValue = null;
            }

            _bindingPath = null;
            if (entity != null)
            {
                string[] parts = bindingPath.Split(new[] { '.' });
                if (parts.Length == 1)
                {
                    PropertyInfo property = entity.GetType()
                                                .GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance);

                    if (property != null)
                    {
                        _bindingPath = new[] { property };
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    // Each lookup uses the declared property type, so a segment that exists only
                    // on a runtime subtype does not resolve.
                    Type type = entity.GetType();
                    var properties = new List<PropertyInfo>();
                    foreach (string part in parts)
                    {
                        PropertyInfo property = type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);

                        if (property != null)
                        {
                            type = property.PropertyType;
                            properties.Add(property);
                        }
                        else
                        {
                            result = false;
                            properties = null;

                            // With a debugger attached, execution stops here on an unresolved
                            // segment. Either way the loop ends and the partial chain is
                            // discarded.
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                                break;
                            }

                            break;
                        }
                    }

                    if (properties != null)
                    {
                        _bindingPath = properties.ToArray();
                    }
                }

                // A flag suffix requires EnumerationAttribute on the last property. Enum.Parse
                // throws if the name is not a member of that enum.
                if (flagName != null && _bindingPath != null)
                {
                    EnumerationAttribute enumerationAttribute =
                        _bindingPath[_bindingPath.Length - 1].GetCustomAttribute<EnumerationAttribute>();
                    if (enumerationAttribute != null)
                    {
                        _bitFlagEnumType = enumerationAttribute.EnumType;
                    }

                    if (_bitFlagEnumType == null)
                    {
                        throw new ArgumentException(
                            "BitFlags only valid for properties with the Enumeration attribute supplied");
                    }

                    _bitFlagValue = Enum.Parse(_bitFlagEnumType, flagName);
                }

                if (_bindingPath != null)
                {
                    _caseInsensitive = _bindingPath[_bindingPath.Length - 1].GetCustomAttribute<CaseInsensitiveAttribute>() !=
                                       null &&
                                       _bindingPath[_bindingPath.Length - 1].PropertyType == typeof(string);
                }
            }

            // On failure, Entity, OriginalValue and the cached value keep whatever an earlier Bind
            // left.
            if (result)
            {
                Entity = entity;
                OriginalValue = GetValue();

                ResetValue();
            }

            return result;
        }

        public object Value
        {
            get { return _currentValue; }
            set
            {
                // A write happens when the new value differs by Equals, or when it is null or
                // empty while the cached value is neither. For example, a cached "abc" with a new
                // value of "" writes, but a cached null with a new value of "" does not.
                if ((value != null && !value.Equals(_currentValue)) ||
                    (IsNullOrEmpty(value) && !IsNullOrEmpty(_currentValue)))
                {
                    SetValue(value);
                    ResetValue();
                }
            }
        }

        private bool IsNullOrEmpty(object v)
        {
            // Empty is detected by reference comparison with string.Empty, not by length.
            return v == null || v == (object)string.Empty;
        }

        /// <summary>
        /// Rejects an unresolved path. The holder of the last property is found by reading each
        /// earlier property, and a null link raises NullReferenceException naming that property.
        /// EntityPropertyChanging handlers may replace e.NewValue before the comparison. Only when
        /// the result differs from the cached value is the property written and each matching
        /// instance refreshed and notified.
        /// </summary>
        private void SetValue(object value)
        {
            if (_bindingPath == null)
            {
                throw new InvalidOperationException("Invalid BindingPath");
            }

            if (_bitFlagValue != null)
            {
                if (!(value is bool))
                {
                    throw new ArgumentException("A boolean value expected");
                }

                // Here the cache is overwritten with the raw enum value, so the change test below
                // compares enum values rather than the cached bool.
                _currentValue = GetValue();

                // The bool becomes the full enum value with the single flag bit set or cleared.
                value = ChangeFlag(_currentValue, (bool)value);
            }

            object holder = Entity;
            if (_bindingPath.Length > 1)
            {
                for (int i = 0; i < _bindingPath.Length - 1; i++)
                {
                    holder = _bindingPath[i].GetValue(holder, null);
                    if (holder == null)
                    {
                        throw new NullReferenceException("A property in the binding path is null: " +
                                                         _bindingPath[i].Name);
                    }
                }
            }

            var e = new PropertyChangingEventArgs(Entity, PropertyInfo.Name, OriginalValue, _currentValue, value);
            OnPropertyChanging(_parent, e);

            if (e.NewValue == null)
            {
                // A null new value counts as a change only when the current value is non-null.
                IsChanged = _currentValue != null;
            }
            else
            {
                if (!_caseInsensitive)
                {
                    IsChanged = !e.NewValue.Equals(_currentValue);
                }
                else
                {
                    // For example, "ABC" against a cached "abc" is no change, so nothing is
                    // written.
                    IsChanged = !((string)e.NewValue).Equals(_currentValue as string,
                                                             StringComparison.CurrentCultureIgnoreCase);
                }
            }

            if (IsChanged)
            {
                _bindingPath[_bindingPath.Length - 1].SetValue(holder, e.NewValue, null);

                var eventArgs = new PropertyChangedEventArgs(Entity, PropertyInfo.Name, e.NewValue);
                // The match uses the reference of Entity and the Path string. The writing instance
                // also matches, so it too refreshes and raises its events.
                foreach (BindingManager binding in _instances)
                {
                    if (binding.Entity == Entity && binding.Path == Path)
                    {
                        binding.ResetValue();
                        binding.OnPropertyChanged(_parent, eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the present state as the new baseline: OriginalValue is read again from the entity
        /// and IsChanged is cleared.
        /// </summary>
        public void ResetChangeFlag()
        {
            IsChanged = false;
            OriginalValue = GetValue();
        }


        /// <summary>
        /// In flag mode the cache becomes a bool. For example, a stored value of 0b0110 with flag
        /// 0b0100 gives true.
        /// </summary>
        private void ResetValue()
        {
            _currentValue = GetValue();

            if (_bitFlagValue != null)
            {
                _currentValue = IsFlagSet(_currentValue);
            }
        }

        /// <summary>
        /// Walks the chain from Entity and returns null as soon as a link is null, so a broken
        /// chain reads as null instead of throwing.
        /// </summary>
        private object GetValue()
        {
            if (_bindingPath == null)
            {
                return null;
            }

            if (Entity == null)
            {
                return null;
            }

            object result = null;
            if (_bindingPath.Length == 1)
            {
                result = _bindingPath[0].GetValue(Entity, null);
            }
            else
            {
                result = Entity;
                foreach (PropertyInfo property in _bindingPath)
                {
                    if (result == null)
                    {
                        break;
                    }

                    result = property.GetValue(result, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies OR to set the flag, or AND with its complement to clear it, in the enum's
        /// underlying integer type. For example, 0b0101 with flag 0b0100 and set false gives
        /// 0b0001. Only int, uint, long and ulong are handled.
        /// </summary>
        private object ChangeFlag(object currentValue, bool set)
        {
            Type underlyingType = Enum.GetUnderlyingType(_bitFlagEnumType);
            if (underlyingType == typeof(int))
            {
                return set ? (int)currentValue | (int)_bitFlagValue : (int)currentValue & ~(int)_bitFlagValue;
            }

            if (underlyingType == typeof(uint))
            {
                return set ? (uint)currentValue | (uint)_bitFlagValue : (uint)currentValue & ~(uint)_bitFlagValue;
            }

            if (underlyingType == typeof(long))
            {
                return set ? (long)currentValue | (long)_bitFlagValue : (long)currentValue & ~(long)_bitFlagValue;
            }

            if (underlyingType == typeof(ulong))
            {
                return set ? (ulong)currentValue | (ulong)_bitFlagValue : (ulong)currentValue & ~(ulong)_bitFlagValue;
            }

            throw new NotSupportedException("Type not supported for ChangeFlag()");
        }

        /// <summary>
        /// True only when every bit of the flag value is set. A null value reads as false.
        /// </summary>
        private bool IsFlagSet(object value)
        {
            if (value == null)
            {
                return false;
            }
            Type underlyingType = Enum.GetUnderlyingType(_bitFlagEnumType);
            if (underlyingType == typeof(int))
            {
                return ((int)value & (int)_bitFlagValue) == (int)_bitFlagValue;
            }

            if (underlyingType == typeof(uint))
            {
                return ((uint)value & (uint)_bitFlagValue) == (uint)_bitFlagValue;
            }

            if (underlyingType == typeof(long))
            {
                return ((long)value & (long)_bitFlagValue) == (long)_bitFlagValue;
            }

            if (underlyingType == typeof(ulong))
            {
                return ((ulong)value & (ulong)_bitFlagValue) == (ulong)_bitFlagValue;
            }

            throw new NotSupportedException("Type not supported for IsFlagSet()");
        }
    }
}
