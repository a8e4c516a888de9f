// Stand-in for the phone's launchers and choosers (Microsoft.Phone.Tasks). A launcher puts on the
// console phone's screen what the phone would open, with its fields, and the app is away until `back`.
// A chooser leaves the app and waits for the phone's answer (`photo FILE`, `contact NAME NUMBER`,
// `cancel`), then raises Completed and the page is navigated to again.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }

        public string OriginalFileName { get; internal set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string PhoneNumber { get; internal set; }

        public string DisplayName { get; internal set; }
    }

    /// <summary>
    /// Show() puts the task and its fields that are set on the screen.
    /// </summary>
    public abstract class Launcher
    {
        public void Show()
        {
            var fields = GetType().GetProperties().Where(p => p.GetValue(this) != null).Select(p => string.Format("{0}: {1}", p.Name, p.GetValue(this)));
            ConsolePhone.Phone.Current.ShowTask(string.Join("\n", new[] { GetType().Name }.Concat(fields)));
        }
    }

    public abstract class ChooserBase<TTaskEventArgs> : ConsolePhone.Phone.Chooser where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public void Show()
        {
            ConsolePhone.Phone.Current.Choose(this);
        }

        internal override void Complete(TaskEventArgs result)
        {
            if (Completed != null)
            {
                Completed(this, (TTaskEventArgs)result);
            }
        }
    }

    public class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        internal override TaskEventArgs Answer(string verb, string argument)
        {
            if (verb != "photo")
            {
                return null;
            }
            var file = ConsolePhone.Phone.Current.FindPicture(argument);
            return new PhotoResult { TaskResult = TaskResult.OK, OriginalFileName = file, ChosenPhoto = new MemoryStream(File.ReadAllBytes(file)) };
        }

        internal override TaskEventArgs Cancelled()
        {
            return new PhotoResult { TaskResult = TaskResult.Cancel };
        }
    }

    /// <summary>
    /// A camera capture here takes the photo chooser's answer, a stored picture named by `photo
    /// FILE`, unlike the phone, where CameraCaptureTask is its own chooser that opens the camera.
    /// </summary>
    public class CameraCaptureTask : PhotoChooserTask
    {
    }

    public class PhoneNumberChooserTask : ChooserBase<PhoneNumberResult>
    {
        internal override TaskEventArgs Answer(string verb, string argument)
        {
            int space = argument.LastIndexOf(' ');
            if (verb != "contact" || space < 0)
            {
                return null;
            }
            return new PhoneNumberResult { TaskResult = TaskResult.OK, DisplayName = argument.Substring(0, space), PhoneNumber = argument.Substring(space + 1) };
        }

        internal override TaskEventArgs Cancelled()
        {
            return new PhoneNumberResult { TaskResult = TaskResult.Cancel };
        }
    }

    public class MarketplaceDetailTask : Launcher
    {
        public string ContentIdentifier { get; set; }
    }

    public class MarketplaceReviewTask : Launcher
    {
    }

    public class EmailComposeTask : Launcher
    {
        public string To { get; set; }

        public string Subject { get; set; }
    }

    public class PhoneCallTask : Launcher
    {
        public string PhoneNumber { get; set; }

        public string DisplayName { get; set; }
    }

    public class SmsComposeTask : Launcher
    {
        public string To { get; set; }
    }

    public class WebBrowserTask : Launcher
    {
        public Uri Uri { get; set; }
    }

    public class SearchTask : Launcher
    {
        public string SearchQuery { get; set; }
    }

    /// <summary>
    /// This stub has no Status property, unlike the phone's ShareStatusTask, so its screen shows
    /// only the task's name.
    /// </summary>
    public class ShareStatusTask : Launcher
    {
    }
}
