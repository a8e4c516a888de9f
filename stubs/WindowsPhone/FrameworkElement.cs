// Stand-in for Silverlight's element base classes (System.Windows): the tree, names, inherited
// DataContext, resources, styles, bindings and the element events. There is no layout or drawing: the
// console phone (ConsolePhone.Phone) walks this tree to bring it up to date and to print it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// One step of a bubbling tap: the control's own handling, then the Tap event.
        /// </summary>
        internal virtual void RaiseTap(GestureEventArgs e)
        {
            if (Tap != null)
            {
                Tap(this, e);
            }
        }

        internal bool HasTapHandler
        {
            get { return Tap != null; }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool dataContextSet;
        private Style style;
        private ResourceDictionary resources;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Name { get; set; }

        public FrameworkElement Parent { get; internal set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double MinHeight { get; set; }

        public object DataContext
        {
            get { return dataContextSet ? dataContext : (Parent != null ? Parent.DataContext : null); }
            set
            {
                dataContext = value;
                dataContextSet = true;
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                value.ApplyTo(this);
            }
        }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event EventHandler LayoutUpdated;

        public event SizeChangedEventHandler SizeChanged;

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// Looks in the name scope of the XAML (or template) that this element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null)
                {
                    object found;
                    return element.NameScope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        #region the console phone's side

        internal Dictionary<string, object> NameScope { get; set; }

        internal List<BindingExpression> Bindings { get; private set; }

        internal bool IsLoaded { get; set; }

        internal bool WasShown { get; set; }

        internal bool ImplicitStyleDone { get; set; }

        /// <summary>
        /// Set while a binding writes the target, so that a two-way binding does not write it back.
        /// </summary>
        internal bool SettingFromBinding { get; set; }

        internal bool HasResources
        {
            get { return resources != null; }
        }

        internal virtual IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        /// <summary>
        /// The line the console phone prints for this element, or null when it prints none.
        /// </summary>
        internal virtual string ScreenText
        {
            get { return HasTapHandler ? "" : null; }
        }

        /// <summary>
        /// What the control does when tapped (a button clicks...); false when it does nothing.
        /// </summary>
        internal virtual bool OnTapAction(FrameworkElement source)
        {
            return false;
        }

        internal virtual void OnAttached()
        {
        }

        internal void AddBinding(PropertyInfo property, Binding binding)
        {
            if (Bindings == null)
            {
                Bindings = new List<BindingExpression>();
            }
            Bindings.RemoveAll(b => b.Property == property);
            Bindings.Add(new BindingExpression(this, property, binding));
        }

        /// <summary>
        /// A two-way binding on the property writes the target's value back to its source.
        /// </summary>
        internal void UpdateSource(string propertyName)
        {
            if (Bindings != null && !SettingFromBinding)
            {
                foreach (var binding in Bindings.Where(b => b.Property.Name == propertyName))
                {
                    binding.UpdateSource();
                }
            }
        }

        internal object FindResource(object key)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                if (element.HasResources && element.Resources.ContainsKey(key))
                {
                    return element.Resources[key];
                }
            }
            var app = Application.Current;
            return app != null && app.Resources.ContainsKey(key) ? app.Resources[key] : null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null)
            {
                Unloaded(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null)
            {
                LayoutUpdated(this, EventArgs.Empty);
            }
        }

        internal void RaiseSizeChanged()
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, new SizeChangedEventArgs { OriginalSource = this });
            }
        }

        #endregion
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that an element's XAML children fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }
    }
}
