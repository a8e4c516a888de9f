// The console phone: the stand-in for the phone itself. It runs one app on its UI thread (the
// dispatcher), brings the app's screen up to date after each action (bindings, items, templates,
// Loaded, LayoutUpdated), prints the screen as numbered lines and takes a user's commands: tap, type,
// the answers to choosers and prompts, back, the Start screen and its tiles. Programs and tests drive it
// through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace ConsolePhone
{
    public class Phone
    {
        private static Phone current;
        private readonly List<MessagePrompt> prompts = new List<MessagePrompt>();
        private readonly List<string> notices = new List<string>();
        private readonly HashSet<FrameworkElement> loaded = new HashSet<FrameworkElement>();
        private readonly List<FrameworkElement> lines = new List<FrameworkElement>();
        private Func<Application> appFactory;
        private Application app;
        private string closedReason;
        private string away;
        private Chooser chooser;
        private List<ShellTile> tiles;

        /// <summary>
        /// The phone keeps its files in PHONE_HOME, else in the user's local data folder; the apps'
        /// isolated stores (.NET's own) are made under it.
        /// </summary>
        private Phone()
        {
            var home = Environment.GetEnvironmentVariable("PHONE_HOME");
            Folder = string.IsNullOrEmpty(home) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ConsolePhone") : home;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            Directory.CreateDirectory(PicturesFolder);
        }

        public static Phone Current
        {
            get { return current ?? (current = new Phone()); }
        }

        private string Folder { get; set; }

        public string PicturesFolder
        {
            get { return Path.Combine(Folder, "Pictures"); }
        }

        private string TilesFile
        {
            get { return Path.Combine(Folder, "tiles.json"); }
        }

        internal List<ShellTile> Tiles
        {
            get
            {
                if (tiles == null)
                {
                    tiles = File.Exists(TilesFile) ? JsonSerializer.Deserialize<List<ShellTile>>(File.ReadAllText(TilesFile)) : new List<ShellTile>();
                }
                return tiles;
            }
        }

        private PhoneApplicationFrame Frame
        {
            get { return app == null ? null : app.RootVisual as PhoneApplicationFrame; }
        }

        #region what programs and tests call

        /// <summary>
        /// Runs a program's app on the console: options --reset and --uri URI, then commands from the
        /// input until it ends or says quit.
        /// </summary>
        public void Run(Func<Application> appFactory, string[] args, TextReader input, TextWriter output)
        {
            if (args.Contains("--reset"))
            {
                Reset();
            }
            int uri = Array.IndexOf(args, "--uri");
            output.Write(Start(appFactory, uri >= 0 ? args[uri + 1] : null));
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                output.Write(Command(line));
            }
        }

        /// <summary>
        /// Wipes the phone: the isolated stores and their settings, the Start screen and the scheduled
        /// tasks. The pictures folder stays.
        /// </summary>
        public void Reset()
        {
            Stop();
            foreach (var directory in Directory.GetDirectories(Folder).Where(d => d != PicturesFolder))
            {
                Directory.Delete(directory, true);
            }
            File.Delete(TilesFile);
            tiles = null;
            ScheduledActionService.Actions.Clear();
        }

        /// <summary>
        /// Starts the app at the URI, or else at its manifest's start page, and returns the screen.
        /// </summary>
        public string Start(Func<Application> appFactory, string uri = null)
        {
            this.appFactory = appFactory;
            notices.Clear();
            Launch(uri);
            return Screen;
        }

        /// <summary>
        /// One command of the user's; returns the screen after it.
        /// </summary>
        public string Command(string line)
        {
            notices.Clear();
            Settle();
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    var target = rest.Split(new[] { ' ' }, 2);
                    Type(target[0], target.Length > 1 ? target[1] : "");
                    break;
                case "photo":
                case "contact":
                case "cancel":
                    Answer(parts[0], rest);
                    break;
                case "ok":
                    ClosePrompt(PopUpResult.Ok);
                    break;
                case "back":
                    Back();
                    break;
                case "tiles":
                    ShowStartScreen();
                    break;
                case "tile":
                    int number;
                    if (int.TryParse(rest, out number) && number >= 1 && number <= Tiles.Count)
                    {
                        Launch(Tiles[number - 1].NavigationUri.OriginalString);
                    }
                    else
                    {
                        Notify("refused: no tile " + rest);
                    }
                    break;
                case "start":
                    Launch(null);
                    break;
                case "":
                    break;
                default:
                    Notify("refused: unknown command " + parts[0]);
                    break;
            }
            Settle();
            return Screen;
        }

        /// <summary>
        /// The screen: what the app shows (its page or an open prompt, as numbered lines), a task that
        /// is open, and the phone's notices.
        /// </summary>
        public string Screen
        {
            get
            {
                var text = new StringBuilder();
                notices.ForEach(n => text.AppendLine("* " + n));
                lines.Clear();
                if (chooser != null)
                {
                    text.AppendLine(chooser.GetType().Name + " is open: photo FILE | contact NAME NUMBER | cancel");
                }
                else if (away != null)
                {
                    text.AppendLine(away).AppendLine("(back: return)");
                }
                if (app == null)
                {
                    text.AppendLine(closedReason ?? "The app is not running.").AppendLine("(start | tiles | tile N)");
                }
                else if (chooser == null && away == null && Frame.CurrentPage != null)
                {
                    var page = Frame.CurrentPage;
                    text.AppendLine("[" + page.GetType().Name + "]");
                    if (page.ApplicationBar != null && prompts.Count == 0)
                    {
                        text.AppendLine("app bar: " + string.Join(" | ", page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text)));
                    }
                    Print(prompts.Count > 0 ? prompts.Last() : (FrameworkElement)page, text);
                    if (prompts.Count > 0)
                    {
                        text.AppendLine(prompts.Last().IsCancelVisible ? "(ok | cancel)" : "(ok)");
                    }
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// The visible element of that name on the screen (the page, or an open prompt).
        /// </summary>
        public FrameworkElement Find(string name)
        {
            return app == null || Frame.CurrentPage == null ? null : Visible(prompts.Count > 0 ? prompts.Last() : (FrameworkElement)Frame.CurrentPage).FirstOrDefault(e => e.Name == name);
        }

        #endregion

        #region what the stand-in calls

        public abstract class Chooser
        {
            internal abstract TaskEventArgs Answer(string verb, string argument);

            internal abstract TaskEventArgs Cancelled();

            internal abstract void Complete(TaskEventArgs result);
        }

        internal void Notify(string notice)
        {
            notices.Add(notice);
        }

        internal void ShowTask(string text)
        {
            away = text;
            LeaveApp();
        }

        internal void Choose(Chooser task)
        {
            chooser = task;
            LeaveApp();
        }

        internal void Prompt(MessagePrompt prompt)
        {
            prompts.Add(prompt);
        }

        internal void ShowStartScreen()
        {
            away = "Start screen:" + string.Concat(Tiles.Select((t, i) => string.Format("\n{0,3}. {1}", i + 1, t)));
            LeaveApp();
        }

        internal void SaveTiles()
        {
            File.WriteAllText(TilesFile, JsonSerializer.Serialize(Tiles));
        }

        /// <summary>
        /// A file, or else one in the pictures folder.
        /// </summary>
        internal string FindPicture(string name)
        {
            var file = File.Exists(name) ? name : Path.Combine(PicturesFolder, name);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("No picture " + name);
            }
            return Path.GetFullPath(file);
        }

        #endregion

        #region the app's life

        private void Launch(string uri)
        {
            if (appFactory == null)
            {
                Notify("refused: no app");
                return;
            }
            Stop();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Shared/ShellContent");
            }
            Guard(() =>
                {
                    app = appFactory();
                    Frame.Navigate(new Uri(uri ?? StartPage(), UriKind.Relative));
                });
            Settle();
        }

        private static string StartPage()
        {
            var manifest = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative));
            using (manifest.Stream)
            {
                return "/" + XDocument.Load(manifest.Stream).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            }
        }

        private void Stop()
        {
            Close(null);
            closedReason = null;
            away = null;
            IsolatedStorageSettings.Forget();
        }

        private void Close(string reason)
        {
            app = null;
            closedReason = reason == null ? "The app has closed." : "The app has closed: " + reason;
            chooser = null;
            prompts.Clear();
            loaded.Clear();
            Dispatcher.Main.Clear();
        }

        /// <summary>
        /// Runs the app's code; what it throws goes to the app's UnhandledException, and unhandled
        /// there, the app closes.
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                while (exception is TargetInvocationException && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                if (app == null || !app.RaiseUnhandledException(exception))
                {
                    Close(exception.GetType().Name + ": " + exception.Message);
                }
            }
        }

        private void LeaveApp()
        {
            var page = Frame == null ? null : Frame.CurrentPage;
            if (page != null)
            {
                Dispatcher.Main.BeginInvoke(() => page.NavigatedFrom(null));
            }
        }

        private void ReturnToApp()
        {
            away = null;
            if (app != null && Frame.CurrentPage != null)
            {
                Guard(Frame.CurrentPage.NavigatedTo);
            }
        }

        #endregion

        #region commands

        private void Tap(string name)
        {
            var target = Target(name);
            if (target == null)
            {
                var button = AppBarButton(name);
                if (button != null)
                {
                    Guard(button.RaiseClick);
                }
                return;
            }
            if (IsDisabled(target))
            {
                Notify("refused: " + name + " is disabled");
                return;
            }
            foreach (var menu in loaded.OfType<ContextMenu>().Where(m => m.IsOpen && !Ancestors(target).Contains(m)))
            {
                menu.IsOpen = false;
            }
            Guard(() =>
                {
                    var e = new GestureEventArgs { OriginalSource = target };
                    for (var element = target; element != null && !e.Handled; element = element.Parent)
                    {
                        element.RaiseTap(e);
                    }
                    Ancestors(target).FirstOrDefault(element => element.OnTapAction(target));
                });
        }

        private void Type(string name, string text)
        {
            var target = Target(name);
            var textBox = target as TextBox;
            var slider = target as ColorSlider;
            if (textBox != null && !textBox.IsReadOnly)
            {
                Guard(() => textBox.Type(text));
            }
            else if (slider != null)
            {
                Guard(() => slider.Color = System.Windows.Media.Color.Parse(text));
            }
            else if (target != null)
            {
                Notify("refused: " + name + " takes no typing");
            }
        }

        private void Answer(string verb, string argument)
        {
            var task = chooser;
            if (task == null)
            {
                if (verb == "cancel")
                {
                    ClosePrompt(PopUpResult.Cancelled);
                }
                else
                {
                    Notify("refused: no chooser is open");
                }
                return;
            }
            TaskEventArgs result;
            try
            {
                result = verb == "cancel" ? task.Cancelled() : task.Answer(verb, argument);
            }
            catch (IOException e)
            {
                Notify("refused: " + e.Message);
                return;
            }
            if (result == null)
            {
                Notify("refused: " + task.GetType().Name + " does not take " + verb);
                return;
            }
            chooser = null;
            Guard(() => task.Complete(result));
            if (chooser == null && away == null)
            {
                ReturnToApp();
            }
        }

        private void ClosePrompt(PopUpResult result)
        {
            var prompt = prompts.LastOrDefault();
            if (prompt == null || (result == PopUpResult.Cancelled && !prompt.IsCancelVisible))
            {
                Notify("refused: no prompt to " + (result == PopUpResult.Ok ? "ok" : "cancel"));
                return;
            }
            prompts.Remove(prompt);
            Guard(() => prompt.Close(result));
        }

        /// <summary>
        /// The hardware back key: back from a chooser or a task, else closes a prompt or a menu, else
        /// goes back a page; on the first page the app closes.
        /// </summary>
        private void Back()
        {
            var menu = loaded.OfType<ContextMenu>().FirstOrDefault(m => m.IsOpen);
            if (chooser != null)
            {
                Answer("cancel", "");
            }
            else if (away != null)
            {
                ReturnToApp();
            }
            else if (app == null)
            {
                Notify("refused: the app is not running");
            }
            else if (prompts.Count > 0)
            {
                ClosePrompt(PopUpResult.Cancelled);
            }
            else if (menu != null)
            {
                menu.IsOpen = false;
            }
            else if (Frame.CanGoBack)
            {
                Guard(Frame.GoBack);
            }
            else
            {
                var page = Frame.CurrentPage;
                Guard(() => page.NavigatedFrom(null));
                Close(null);
            }
        }

        private FrameworkElement Target(string name)
        {
            int number;
            FrameworkElement target = null;
            if (app != null && away == null && chooser == null)
            {
                Print(prompts.Count > 0 ? prompts.Last() : (FrameworkElement)Frame.CurrentPage, new StringBuilder());
                target = int.TryParse(name, out number) && number >= 1 && number <= lines.Count ? lines[number - 1] : Find(name);
            }
            if (target == null && AppBarButton(name) == null)
            {
                Notify("refused: nothing on the screen is " + name);
            }
            return target;
        }

        private ApplicationBarIconButton AppBarButton(string text)
        {
            var page = app == null || away != null || chooser != null || prompts.Count > 0 ? null : Frame.CurrentPage;
            return page == null || page.ApplicationBar == null ? null : page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text);
        }

        private static bool IsDisabled(FrameworkElement element)
        {
            return Ancestors(element).OfType<Control>().Any(c => !c.IsEnabled);
        }

        #endregion

        #region the screen

        /// <summary>
        /// Brings the app up to date after an action: queued work and due timers, then the screen,
        /// until nothing more changes.
        /// </summary>
        private void Settle()
        {
            for (int pass = 0; pass < 1000 && app != null; pass++)
            {
                var work = Dispatcher.Main.Next();
                if (work != null)
                {
                    Guard(work);
                    continue;
                }
                bool changed = false;
                Guard(() => changed = Refresh());
                if (!changed)
                {
                    break;
                }
            }
        }

        private bool Refresh()
        {
            var changed = false;
            var seen = new List<FrameworkElement>();
            var shown = new List<FrameworkElement>();
            foreach (var root in new FrameworkElement[] { Frame }.Concat(prompts))
            {
                Walk(root, true, seen, shown, ref changed);
            }
            foreach (var gone in loaded.Except(seen).ToList())
            {
                loaded.Remove(gone);
                gone.IsLoaded = false;
                gone.RaiseUnloaded();
            }
            foreach (var element in seen.Where(e => !e.IsLoaded))
            {
                element.IsLoaded = true;
                loaded.Add(element);
                element.RaiseLoaded();
                changed = true;
            }
            shown.ForEach(e => e.RaiseSizeChanged());
            if (changed)
            {
                seen.ForEach(e => e.RaiseLayoutUpdated());
            }
            return changed;
        }

        private static void Walk(FrameworkElement element, bool visible, List<FrameworkElement> seen, List<FrameworkElement> shown, ref bool changed)
        {
            seen.Add(element);
            if (!element.ImplicitStyleDone)
            {
                element.ImplicitStyleDone = true;
                var style = element.Style == null ? element.FindResource(element.GetType()) as Style : null;
                if (style != null)
                {
                    style.ApplyTo(element);
                }
            }
            if (element.Bindings != null)
            {
                foreach (var binding in element.Bindings.ToList())
                {
                    changed |= binding.Refresh();
                }
            }
            if (!element.IsLoaded)
            {
                element.OnAttached();
            }
            var items = element as ItemsControl;
            if (items != null)
            {
                changed |= items.SyncItems();
            }
            visible = visible && element.Visibility == Visibility.Visible;
            if (visible && !element.WasShown)
            {
                shown.Add(element);
            }
            element.WasShown = visible;
            foreach (var child in Children(element).ToList())
            {
                Walk(child, visible, seen, shown, ref changed);
            }
        }

        private static IEnumerable<FrameworkElement> Children(FrameworkElement element)
        {
            var menu = ContextMenuService.GetContextMenu(element);
            return menu != null && menu.IsOpen ? element.VisualChildren.Concat(new[] { menu }) : element.VisualChildren;
        }

        private static IEnumerable<FrameworkElement> Visible(FrameworkElement element)
        {
            return element.Visibility != Visibility.Visible ? Enumerable.Empty<FrameworkElement>() : new[] { element }.Concat(Children(element).SelectMany(Visible));
        }

        private static IEnumerable<FrameworkElement> Ancestors(FrameworkElement element)
        {
            for (; element != null; element = element.Parent)
            {
                yield return element;
            }
        }

        private void Print(FrameworkElement root, StringBuilder text)
        {
            lines.Clear();
            foreach (var element in Visible(root))
            {
                var line = element.ScreenText;
                if (line != null)
                {
                    lines.Add(element);
                    text.AppendLine(string.Format("{0,3}. {1}{2}{3}{4}", lines.Count, element.GetType().Name, element.Name == null ? "" : " " + element.Name, line, IsDisabled(element) ? " disabled" : ""));
                }
            }
        }

        #endregion
    }
}
