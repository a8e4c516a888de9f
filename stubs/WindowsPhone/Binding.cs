// Stand-in for Silverlight's data binding (System.Windows.Data): a binding reads its dotted path from
// its Source or the target's DataContext each time the console phone brings the screen up to date, and
// a two-way binding writes the target's value back to the source.
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    /// <summary>
    /// This stub has OneWay and TwoWay only; Silverlight's BindingMode also has OneTime.
    /// </summary>
    public enum BindingMode
    {
        OneWay,
        TwoWay
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public string Path { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object Source { get; set; }
    }
}

namespace System.Windows
{
    using System.Windows.Data;

    internal class BindingExpression
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private object lastValue;
        private bool evaluated;

        public BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            Target = target;
            Property = property;
            Binding = binding;
        }

        public FrameworkElement Target { get; private set; }

        public PropertyInfo Property { get; private set; }

        public Binding Binding { get; private set; }

        private object Source
        {
            get
            {
                if (Binding.Source != null)
                {
                    return Binding.Source;
                }
                // A binding on DataContext itself reads the DataContext that the element inherits.
                if (Property.Name == "DataContext")
                {
                    return Target.Parent != null ? Target.Parent.DataContext : null;
                }
                return Target.DataContext;
            }
        }

        /// <summary>
        /// Sets the target when the source value differs from the one last set; true when it did.
        /// </summary>
        public bool Refresh()
        {
            // The source is re-read and compared on each refresh. Silverlight instead updates on
            // change notifications such as INotifyPropertyChanged, so a source without them
            // updates here but not there.
            var value = Read();
            if (evaluated && Equals(value, lastValue))
            {
                return false;
            }
            evaluated = true;
            lastValue = value;
            if (Binding.Converter != null)
            {
                value = Binding.Converter.Convert(value, Property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            Target.SettingFromBinding = true;
            try
            {
                Property.SetValue(Target, XamlLoader.ConvertValue(value, Property.PropertyType));
            }
            finally
            {
                Target.SettingFromBinding = false;
            }
            return true;
        }

        public void UpdateSource()
        {
            if (Binding.Mode != BindingMode.TwoWay)
            {
                return;
            }
            var value = Property.GetValue(Target);
            var segments = (Binding.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var owner = Source;
            for (int i = 0; i < segments.Length - 1 && owner != null; i++)
            {
                owner = GetMember(owner, segments[i]).GetValue(owner);
            }
            if (owner == null || segments.Length == 0)
            {
                return;
            }
            var member = GetMember(owner, segments[segments.Length - 1]);
            if (Binding.Converter != null)
            {
                value = Binding.Converter.ConvertBack(value, member.PropertyType, null, CultureInfo.CurrentCulture);
            }
            member.SetValue(owner, XamlLoader.ConvertValue(value, member.PropertyType));
            lastValue = Read();
        }

        private object Read()
        {
            object value = Source;
            foreach (var segment in (Binding.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                {
                    return null;
                }
                value = GetMember(value, segment).GetValue(value);
            }
            return value;
        }

        private static PropertyInfo GetMember(object owner, string name)
        {
            var property = owner.GetType().GetProperty(name, Members);
            if (property == null)
            {
                // A missing property throws here; Silverlight leaves such a binding unset and only
                // writes a debug message.
                throw new XamlParseException(string.Format("Binding: {0} has no property {1}", owner.GetType().Name, name));
            }
            return property;
        }
    }
}
