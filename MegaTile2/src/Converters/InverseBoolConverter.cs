/*
 * A one-way binding converter that returns the logical negation of a bool value.
 */
using System;
using System.Windows.Data;

namespace MegaTile2.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the value is null or not a bool.
            var val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, so a binding that writes back will throw.
            throw new NotSupportedException();
        }
    }
}
