// Stand-in for the phone's frame, pages and navigation (Microsoft.Phone.Controls,
// System.Windows.Navigation) and the app bar (Microsoft.Phone.Shell). A URI's page is the x:Class of
// the app's XAML at that path; navigation is queued on the dispatcher; the back stack keeps its pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        internal readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();

        public bool CanGoBack
        {
            get { return BackStack.Count > 0; }
        }

        internal PhoneApplicationPage CurrentPage
        {
            get { return Content as PhoneApplicationPage; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    var page = CreatePage(source);
                    page.NavigationService = new NavigationService(this);
                    page.NavigationContext = new NavigationContext(source);
                    page.Uri = source;
                    if (CurrentPage != null)
                    {
                        CurrentPage.NavigatedFrom(source);
                        BackStack.Push(CurrentPage);
                    }
                    Content = page;
                    page.NavigatedTo();
                });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("The back stack is empty.");
            }
            Dispatcher.BeginInvoke(() =>
                {
                    var page = BackStack.Pop();
                    CurrentPage.NavigatedFrom(page.Uri);
                    Content = page;
                    page.NavigatedTo();
                });
        }

        public void RemoveBackEntry()
        {
            // This stub returns nothing, unlike the phone's RemoveBackEntry, which returns the
            // JournalEntry it removed; on an empty back stack Stack.Pop throws
            // InvalidOperationException.
            BackStack.Pop();
        }

        private static PhoneApplicationPage CreatePage(Uri source)
        {
            var path = source.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            var xaml = XamlLoader.ReadXaml(assembly, path);
            if (xaml == null)
            {
                throw new InvalidOperationException("No page at " + source);
            }
            var type = assembly.GetType((string)xaml.Root.Attribute(System.Xml.Linq.XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")));
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }
    }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        public ApplicationBar ApplicationBar { get; set; }

        internal Uri Uri { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo()
        {
            // These arguments carry only Uri, whereas the phone's NavigationEventArgs also carries
            // Content and NavigationMode.
            OnNavigatedTo(new NavigationEventArgs { Uri = Uri });
        }

        internal void NavigatedFrom(Uri target)
        {
            OnNavigatedFrom(new NavigationEventArgs { Uri = target });
        }
    }
}

namespace System.Windows.Navigation
{
    using Microsoft.Phone.Controls;

    public class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public void RemoveBackEntry()
        {
            frame.RemoveBackEntry();
        }
    }

    /// <summary>
    /// The query of the page's URI, its values unescaped.
    /// </summary>
    public class NavigationContext
    {
        internal NavigationContext(Uri source)
        {
            QueryString = new Dictionary<string, string>();
            var parts = source.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length < 2)
            {
                return;
            }
            foreach (var pair in parts[1].Split('&').Select(p => p.Split(new[] { '=' }, 2)))
            {
                QueryString[Uri.UnescapeDataString(pair[0])] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
    }
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new ArrayList();
        }

        public IList Buttons { get; private set; }
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}
