// Stand-in for Silverlight's controls (System.Windows.Controls): the properties and events that the
// project's code and XAML use, the children that the console phone walks, the text it prints for each
// control and what a tap on it does.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
    }

    /// <summary>
    /// Sets the Parent of the elements added to it.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The item's Parent is replaced without a check; Silverlight throws
        /// InvalidOperationException when the element already has a parent.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        private bool templateApplied;

        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public ControlTemplate Template { get; set; }

        protected object DefaultStyleKey { get; set; }

        internal FrameworkElement TemplateRoot { get; private set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return TemplateRoot != null ? new[] { TemplateRoot } : base.VisualChildren; }
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return TemplateRoot == null ? null : TemplateRoot.FindName(childName) as DependencyObject;
        }

        /// <summary>
        /// On reaching the screen: the template (its own, or the default style's in its assembly's
        /// Themes/Generic.xaml), then OnApplyTemplate.
        /// </summary>
        internal override void OnAttached()
        {
            if (templateApplied)
            {
                return;
            }
            templateApplied = true;
            var key = DefaultStyleKey as Type;
            if (Template == null && key != null && XamlLoader.Theme(key.Assembly).ContainsKey(key))
            {
                ((Style)XamlLoader.Theme(key.Assembly)[key]).ApplyTo(this);
            }
            if (Template != null)
            {
                TemplateRoot = Template.Build();
                TemplateRoot.Parent = this;
                OnApplyTemplate();
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;
        private FrameworkElement contentTemplateRoot;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                contentTemplateRoot = null;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.Parent = this;
                }
            }
        }

        public DataTemplate ContentTemplate { get; set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null)
                {
                    return new[] { TemplateRoot };
                }
                if (ContentTemplate != null)
                {
                    if (contentTemplateRoot == null)
                    {
                        contentTemplateRoot = ContentTemplate.Build();
                        contentTemplateRoot.Parent = this;
                        if (content != null)
                        {
                            contentTemplateRoot.DataContext = content;
                        }
                    }
                    return new[] { contentTemplateRoot };
                }
                var element = content as FrameworkElement;
                return element != null ? new[] { element } : Enumerable.Empty<FrameworkElement>();
            }
        }

        internal string ContentText
        {
            get { return content == null || content is FrameworkElement ? "" : " \"" + content + "\""; }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Children.Cast<FrameworkElement>(); }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                // A null Child throws NullReferenceException here in this stub; Silverlight's
                // Border accepts null.
                child = value;
                ((FrameworkElement)value).Parent = this;
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return child != null ? new[] { (FrameworkElement)child } : base.VisualChildren; }
        }
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text starts null here; in Silverlight it starts as an empty string.
        /// </summary>
        public string Text { get; set; }

        internal override string ScreenText
        {
            get { return string.IsNullOrEmpty(Text) ? base.ScreenText : " \"" + Text + "\""; }
        }
    }

    public class TextBox : Control
    {
        private string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                if (text != (value ?? ""))
                {
                    text = value ?? "";
                    RaiseTextChanged();
                }
            }
        }

        public bool IsReadOnly { get; set; }

        public event TextChangedEventHandler TextChanged;

        internal override string ScreenText
        {
            get { return " \"" + text + "\"" + (IsReadOnly ? " read-only" : ""); }
        }

        internal override bool OnTapAction(FrameworkElement source)
        {
            return true;
        }

        /// <summary>
        /// The user's typing: once it is done, a two-way binding takes the text before TextChanged runs.
        /// </summary>
        internal void Type(string value)
        {
            text = value;
            // The source is written as soon as typing ends and before TextChanged. By default, a
            // Silverlight TextBox's two-way Text binding writes only when the box loses focus.
            UpdateSource("Text");
            RaiseTextChanged();
        }

        private void RaiseTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }

        internal override string ScreenText
        {
            get
            {
                var bitmap = Source as BitmapSource;
                if (bitmap != null && bitmap.PixelWidth > 0)
                {
                    return string.Format(" {0}x{1}", bitmap.PixelWidth, bitmap.PixelHeight);
                }
                var image = Source as BitmapImage;
                return image != null && image.UriSource != null ? " " + image.UriSource : " (no picture)";
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnToggle()
        {
            IsChecked = true;
        }

        /// <summary>
        /// Radio buttons with the same GroupName on the screen, or else under the same parent, are one
        /// group: checking one unchecks the others.
        /// </summary>
        internal override void OnChecked()
        {
            var top = this as FrameworkElement;
            while (GroupName != null && top.Parent != null)
            {
                top = top.Parent;
            }
            var candidates = GroupName != null ? Descendants(top) : Parent != null ? Parent.VisualChildren : Enumerable.Empty<FrameworkElement>();
            foreach (var other in candidates.OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName).ToList())
            {
                other.IsChecked = false;
            }
        }

        private static IEnumerable<FrameworkElement> Descendants(FrameworkElement element)
        {
            return new[] { element }.Concat(element.VisualChildren.SelectMany(Descendants));
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private readonly List<FrameworkElement> containers = new List<FrameworkElement>();
        private List<object> shownItems = new List<object>();

        public ItemsControl()
        {
            Items = new ObservableCollection<object>();
        }

        public ObservableCollection<object> Items { get; private set; }

        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        internal IEnumerable<object> CurrentItems
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>() : Items; }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return TemplateRoot != null ? new[] { TemplateRoot } : containers; }
        }

        /// <summary>
        /// Makes one element for each item when the items have changed; true when they had.
        /// </summary>
        internal virtual bool SyncItems()
        {
            // Changes show up only by comparing the whole list on each call; Silverlight follows
            // the collection's INotifyCollectionChanged events instead.
            var items = CurrentItems.ToList();
            if (items.SequenceEqual(shownItems))
            {
                return false;
            }
            shownItems = items;
            containers.Clear();
            foreach (var item in items)
            {
                var container = item as FrameworkElement;
                if (container == null && ItemTemplate != null)
                {
                    container = ItemTemplate.Build();
                }
                container = container ?? new TextBlock { Text = item == null ? "" : item.ToString() };
                if (container != item)
                {
                    container.DataContext = item;
                }
                container.Parent = this;
                containers.Add(container);
            }
            return true;
        }

        internal object ItemFor(FrameworkElement source)
        {
            for (var element = source; element != null && element != this; element = element.Parent)
            {
                int index = containers.IndexOf(element);
                if (index >= 0)
                {
                    return shownItems[index];
                }
            }
            return null;
        }
    }

    public class ListBox : Selector
    {
        internal override bool OnTapAction(FrameworkElement source)
        {
            var item = ItemFor(source);
            if (item == null)
            {
                return false;
            }
            SelectedItem = item;
            return true;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override string ScreenText
        {
            get { return ContentText; }
        }

        /// <summary>
        /// IsEnabled is not checked, so a disabled button still raises Click; in Silverlight a
        /// disabled control takes no input.
        /// </summary>
        internal override bool OnTapAction(FrameworkElement source)
        {
            OnClick();
            return true;
        }

        internal virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                UpdateSource("IsChecked");
                // Only Checked is raised; this stub has no Unchecked or Indeterminate events,
                // which Silverlight's ToggleButton raises on those changes.
                if (value == true)
                {
                    OnChecked();
                    if (Checked != null)
                    {
                        Checked(this, new RoutedEventArgs { OriginalSource = this });
                    }
                }
            }
        }

        public event RoutedEventHandler Checked;

        internal override string ScreenText
        {
            get { return base.ScreenText + (isChecked == true ? " checked" : ""); }
        }

        internal override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        internal virtual void OnToggle()
        {
            IsChecked = isChecked != true;
        }

        internal virtual void OnChecked()
        {
        }
    }

    public class Selector : ItemsControl
    {
        private object selectedItem;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }
                selectedItem = value;
                UpdateSource("SelectedItem");
                if (SelectionChanged != null)
                {
                    // The args hold only the new item; Silverlight's SelectionChangedEventArgs
                    // also give the replaced one in RemovedItems.
                    SelectionChanged(this, new SelectionChangedEventArgs(value == null ? new object[0] : new[] { value }) { OriginalSource = this });
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}
