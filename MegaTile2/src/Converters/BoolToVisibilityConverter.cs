/*
 * Binds the generic BoolToValueConverter base to the Visibility type, adding no members.
 */
using System.Windows;

namespace MegaTile2.Converters
{
    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility>
    {
    }
}
