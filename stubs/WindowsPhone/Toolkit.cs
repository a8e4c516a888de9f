// Stand-in for the outside controls that the project uses: the phone's Pivot and the phone toolkit's
// ListPicker and ContextMenu (Microsoft.Phone.Controls), and Coding4Fun's MessagePrompt and ColorSlider
// (Coding4Fun.Phone.Controls). The console phone shows them and takes their taps and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public class Pivot : ItemsControl
    {
    }

    public class PivotItem : ContentControl
    {
    }

    /// <summary>
    /// Shows its selected item; a tap opens it to show every item, and a tap on an item selects it and
    /// closes it.
    /// </summary>
    public class ListPicker : Selector
    {
        public object Header { get; set; }

        internal bool IsOpen { get; set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return IsOpen ? base.VisualChildren : Enumerable.Empty<FrameworkElement>(); }
        }

        internal override string ScreenText
        {
            get
            {
                var element = SelectedItem as FrameworkElement;
                return string.Format(" \"{0}\": {1}{2}", Header, element != null ? element.Name : SelectedItem, IsOpen ? " (open)" : "");
            }
        }

        internal override void RaiseTap(GestureEventArgs e)
        {
            var item = ItemFor((FrameworkElement)e.OriginalSource);
            if (IsOpen && item != null)
            {
                SelectedItem = item;
            }
            IsOpen = !IsOpen;
            base.RaiseTap(e);
        }

        /// <summary>
        /// The first item is selected until another is.
        /// </summary>
        internal override bool SyncItems()
        {
            var changed = base.SyncItems();
            if (!CurrentItems.Contains(SelectedItem))
            {
                SelectedItem = CurrentItems.FirstOrDefault();
            }
            return changed;
        }
    }

    public class ContextMenu : ItemsControl
    {
        public bool IsOpen { get; set; }
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }

        internal override string ScreenText
        {
            get { return " \"" + Header + "\""; }
        }

        internal override void OnClick()
        {
            ((ContextMenu)Parent).IsOpen = false;
            base.OnClick();
        }
    }

    public static class ContextMenuService
    {
        private static readonly Dictionary<DependencyObject, ContextMenu> Menus = new Dictionary<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return Menus.TryGetValue(element, out menu) ? menu : null;
        }

        /// <summary>
        /// The menu belongs to the element: it takes the element's DataContext and, while open, shows
        /// below it.
        /// </summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            Menus[element] = value;
            value.Parent = (FrameworkElement)element;
        }
    }
}

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult
    {
        Ok,
        Cancelled
    }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public TPopUpResult PopUpResult { get; internal set; }
    }

    /// <summary>
    /// The phone shows the prompt over the page and waits for `ok` (or `cancel` when it is visible).
    /// </summary>
    public class MessagePrompt : ContentControl
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public object Body
        {
            get { return Content; }
            set { Content = value; }
        }

        public bool IsCancelVisible { get; set; }

        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        internal override string ScreenText
        {
            get { return string.Format(" \"{0}\" \"{1}\"", Title, Message); }
        }

        public void Show()
        {
            ConsolePhone.Phone.Current.Prompt(this);
        }

        internal void Close(PopUpResult result)
        {
            if (Completed != null)
            {
                Completed(this, new PopUpEventArgs<string, PopUpResult> { PopUpResult = result });
            }
        }
    }

    public class ColorSlider : Control
    {
        private Color color;

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                UpdateSource("Color");
            }
        }

        internal override string ScreenText
        {
            get { return " " + color; }
        }
    }
}
