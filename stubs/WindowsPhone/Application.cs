// Stand-in for Silverlight's Application (System.Windows): the running app, its resources, its root
// visual, its XAML and content files, and its handler of unhandled exceptions; and MessageBox, which
// puts its text on the console phone's screen.
using System.IO;
using System.Windows.Resources;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// "/Assembly;component/path" is a resource of that assembly; a plain relative path is one of
        /// the app's content files, beside its assembly. Null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = uriResource.OriginalString;
            Stream stream;
            if (path.Contains(";component/"))
            {
                var parts = path.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
                stream = XamlLoader.FindAssembly(parts[0], Current.GetType().Assembly).GetManifestResourceStream(parts[1]);
            }
            else
            {
                var file = Path.Combine(Path.GetDirectoryName(Current.GetType().Assembly.Location), path.TrimStart('/'));
                stream = File.Exists(file) ? File.OpenRead(file) : null;
            }
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        /// <summary>
        /// True when the app's handler marked the exception handled; else the app closes.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public enum MessageBoxResult
    {
        OK
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            ConsolePhone.Phone.Current.Notify("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}
