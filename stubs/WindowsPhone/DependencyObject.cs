// Stand-in for Silverlight's dependency property system (System.Windows): values kept per object,
// defaults from the metadata (default(T) for an unset value type), the change callback run only when
// the value changes.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs
    {
        /// <summary>
        /// The arguments carry only the new value, while Silverlight's also carry OldValue and
        /// Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A property is identified by this object, not by its name, so two properties registered under one
    /// name on one owner stay apart.
    /// </summary>
    public class DependencyProperty
    {
        private DependencyProperty()
        {
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null)
                {
                    return Metadata.DefaultValue;
                }
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        /// <summary>
        /// ownerType is ignored in this stub, while Silverlight ties the property to its owner
        /// type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata };
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return System.Windows.Threading.Dispatcher.Main; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// Any value is stored without a check against the property's type, where Silverlight
        /// throws an ArgumentException.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var oldValue = GetValue(dp);
            values[dp] = value;
            if (!Equals(oldValue, value) && dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(value));
            }
        }
    }
}
