using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using ConsolePhone;
using Microsoft.Phone.Marketplace;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MegaTile2.Tests
{
    /// <summary>
    /// The console phone that the tests drive, on a phone folder of their own.
    /// </summary>
    internal static class TestPhone
    {
        [ModuleInitializer]
        internal static void UseOwnPhoneFolder()
        {
            Environment.SetEnvironmentVariable("PHONE_HOME", Path.Combine(Path.GetTempPath(), "megatile2-tests-" + Environment.ProcessId));
        }

        public static Phone Phone
        {
            get { return Phone.Current; }
        }

        /// <summary>
        /// Starts the library's example on a wiped phone, after what the test puts on it.
        /// </summary>
        public static string StartExample(Action prepare = null)
        {
            Phone.Reset();
            if (prepare != null)
            {
                prepare();
            }
            var path = typeof(TestPhone).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Example").Value;
            var example = Assembly.LoadFrom(path);
            return Phone.Start(() => (Application)Activator.CreateInstance(example.GetType("AppMarketingExample.App")));
        }
    
        /// <summary>
        /// Starts the tile app on a wiped, unpaid phone, after what the test puts on it.
        /// </summary>
        public static string StartTileApp(string uri = null, Action prepare = null)
        {
            Phone.Reset();
            LicenseInformation.Paid = false;
            if (prepare != null)
            {
                prepare();
            }
            return Phone.Start(() => new App(), uri);
        }

        public static string Do(string command)
        {
            return Phone.Command(command);
        }

        /// <summary>
        /// Taps the screen's line that holds the text (the first, or the one after skip others).
        /// </summary>
        public static string Tap(string text, int skip = 0)
        {
            return Do("tap " + LineOf(text, skip));
        }

        /// <summary>
        /// Types into the text box of the screen's first line that holds the text.
        /// </summary>
        public static string Type(string text, string value)
        {
            return Do("type " + LineOf(text, 0) + " " + value);
        }

        private static string LineOf(string text, int skip)
        {
            return Phone.Screen.Split('\n').Where(l => l.Contains(text)).Skip(skip).First().Split('.')[0].Trim();
        }

        public static int Count(string screen, string text)
        {
            return screen.Split('\n').Count(l => l.Contains(text));
        }

        /// <summary>
        /// A picture in the phone's pictures folder: red top left, green top right, blue bottom left,
        /// white bottom right. Its extension says JPEG or PNG.
        /// </summary>
        public static string Picture(string name, int width, int height)
        {
            var pixels = new byte[width * height * 3];
            for (int i = 0; i < width * height; i++)
            {
                int quarter = (i % width < width / 2 ? 0 : 1) + (i / width < height / 2 ? 0 : 2);
                pixels[3 * i] = (byte)(quarter == 0 || quarter == 3 ? 255 : 0);
                pixels[3 * i + 1] = (byte)(quarter == 1 || quarter == 3 ? 255 : 0);
                pixels[3 * i + 2] = (byte)(quarter >= 2 ? 255 : 0);
            }
            var path = Path.Combine(Phone.PicturesFolder, name);
            using (var file = File.Create(path))
            {
                if (name.EndsWith(".png"))
                {
                    new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
                }
                else
                {
                    new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, file, 95);
                }
            }
            return path;
        }

        /// <summary>
        /// From the main page: a new mega tile from the picture, of that size and fill mode, confirmed.
        /// </summary>
        public static string NewMegaTile(string picture, string size = "twoByTwo", string fillMode = "stretchRadio")
        {
            Do("tap new");
            Do("tap cmdChooseImage");
            Do("photo " + picture);
            Tap("ListPicker \"tile size\"");
            Do("tap " + size);
            Do("tap " + fillMode);
            return Tap("appbar.bresenham");
        }

        public static bool StoreHas(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(file);
            }
        }

        /// <summary>
        /// The colour of a stored picture's pixel, as R, G, B, W (white) or K (none of them).
        /// </summary>
        public static char Colour(string file, int x, int y)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(file, FileMode.Open))
            {
                var image = ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                var rgb = image.Data.Skip(4 * (y * image.Width + x)).Take(3).Select(c => c > 200 ? 1 : c < 50 ? 0 : 9).ToArray();
                return "KBGxRxxW"[rgb.Sum() > 3 ? 0 : rgb[0] * 4 + rgb[1] * 2 + rgb[2]];
            }
        }

        public static string StoreText(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile(file, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
