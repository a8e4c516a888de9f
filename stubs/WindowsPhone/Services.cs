// Stand-in for the phone's services that the project uses: scheduled tasks
// (Microsoft.Phone.Scheduler), application settings (IsolatedStorageSettings, kept in a file in the
// app's isolated store), the store licence (always trial unless a test's own call makes it paid), the
// network type, the design-tool flag and the picture library (files in the phone's pictures folder).
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Description { get; set; }
    }

    public sealed class ResourceIntensiveTask : ScheduledAction
    {
        public ResourceIntensiveTask(string name)
            : base(name)
        {
        }
    }

    public static class ScheduledActionService
    {
        /// <summary>
        /// The actions are held in memory for this process only, whereas the phone keeps scheduled
        /// actions across app runs.
        /// </summary>
        internal static readonly Dictionary<string, ScheduledAction> Actions = new Dictionary<string, ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return Actions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            if (Actions.ContainsKey(action.Name))
            {
                throw new System.InvalidOperationException("BNS Error: The action is already scheduled: " + action.Name);
            }
            Actions.Add(action.Name, action);
        }

        public static void Remove(string name)
        {
            if (!Actions.Remove(name))
            {
                throw new System.InvalidOperationException("BNS Error: No action is scheduled as " + name);
            }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set
            {
                // Each set writes the whole dictionary to the store at once, whereas the phone's
                // settings change in memory and reach the store only on Save or when the app
                // closes.
                values[key] = value;
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.CreateFile(FileName))
                {
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, values);
                }
            }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// The next app run reads the settings from the store again.
        /// </summary>
        internal static void Forget()
        {
            applicationSettings = null;
        }

        private static IsolatedStorageSettings Load()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return new IsolatedStorageSettings(new Dictionary<string, object>());
                }
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                {
                    return new IsolatedStorageSettings((Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
                }
            }
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        /// <summary>
        /// Unpaid: only a test's own call sets it.
        /// </summary>
        internal static bool Paid { get; set; }

        public bool IsTrial()
        {
            return !Paid;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Wireless80211,
        Ethernet
    }

    public static class NetworkInterface
    {
        static NetworkInterface()
        {
            // It is always Wi-Fi unless a test changes it, whereas the phone's property reports
            // the connection the device actually has.
            NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
        }

        /// <summary>
        /// Ethernet while tethered to the desktop: only a test sets it.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType { get; internal set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Picture
    {
        private readonly string file;

        internal Picture(string file)
        {
            this.file = file;
        }

        public string Name
        {
            get { return Path.GetFileName(file); }
        }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(file));
        }
    }

    public class MediaLibrary
    {
        /// <summary>
        /// The token names a picture: a file, or one in the phone's pictures folder.
        /// </summary>
        public Picture GetPictureFromToken(string token)
        {
            return new Picture(ConsolePhone.Phone.Current.FindPicture(token));
        }

        public Picture SavePictureToCameraRoll(string name, Stream source)
        {
            var file = Path.Combine(ConsolePhone.Phone.Current.PicturesFolder, Path.GetFileName(name));
            // A second picture of the same name replaces the file here, whereas the phone's camera
            // roll keeps both pictures.
            using (var target = File.Create(file))
            {
                source.CopyTo(target);
            }
            return new Picture(file);
        }
    }
}
