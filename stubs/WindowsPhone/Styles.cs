// Stand-in for Silverlight's resources, styles and templates (System.Windows): a style sets its
// setters (a binding setter binds), a template keeps its XAML and builds a new tree each time.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Setter
    {
        public string Property { get; set; }

        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style()
        {
            Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }

        public List<Setter> Setters { get; private set; }

        internal void ApplyTo(FrameworkElement element)
        {
            foreach (var setter in Setters)
            {
                var property = element.GetType().GetProperty(setter.Property);
                if (property == null)
                {
                    XamlLoader.CheckPassedOver(element.GetType(), setter.Property);
                }
                else if (setter.Value is Binding)
                {
                    element.AddBinding(property, (Binding)setter.Value);
                }
                else
                {
                    property.SetValue(element, XamlLoader.ConvertValue(setter.Value, property.PropertyType));
                }
            }
        }
    }

    /// <summary>
    /// Keeps the XAML of its content and the loader context it was read in.
    /// </summary>
    public class FrameworkTemplate
    {
        internal XElement Content { get; set; }

        internal XamlLoader Loader { get; set; }

        internal FrameworkElement Build()
        {
            var loader = Loader.ForTemplate();
            var root = (FrameworkElement)loader.Create(Content);
            root.NameScope = loader.Names;
            return root;
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Build();
        }
    }
}

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
