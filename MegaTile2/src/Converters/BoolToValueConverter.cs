using System;
using System.Windows.Data;

namespace MegaTile2.Converters
{
    /// <summary>
    /// Gives TrueValue for true and FalseValue for anything else, for one-way bindings.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true.Equals(value) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
