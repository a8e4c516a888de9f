using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using ConsolePhone;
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
    }
}
