// The project's files name these namespaces in using lines and use nothing in them; a namespace has to
// hold a type to be named.
namespace System.Windows.Ink
{
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Media.Effects
{
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Shapes
{
    internal static class Placeholder
    {
    }
}
