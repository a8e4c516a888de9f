// The AppMarketing library's example: a phone app whose one page shows the maker's apps and the
// review, share and contact bar, run on the console phone.
using System;
using System.Windows;
using AppMarketing;
using ConsolePhone;
using Microsoft.Phone.Controls;

namespace AppMarketingExample
{
    public class App : Application
    {
        public App()
        {
            RootVisual = new PhoneApplicationFrame();

            // As an app does at start.
            MarketingDataDownloaderScheduler.RegisterBackgroundAgent();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Phone.Current.Run(() => new App(), args, Console.In, Console.Out);
        }
    }
}
