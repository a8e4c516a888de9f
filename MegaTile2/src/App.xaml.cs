using System.Diagnostics;
using System.Windows;
using AppMarketing;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;

namespace MegaTile2
{
    public partial class App : Application
    {
        private static MainViewModel viewModel;

        /// <summary>
        /// A new view model and the licence's trial state for each run of the app.
        /// </summary>
        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();

            viewModel = new MainViewModel();
            IsTrial = new LicenseInformation().IsTrial();

            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;

            MarketingDataDownloaderScheduler.RegisterBackgroundAgent();
        }

        /// <summary>
        /// The view model that the pages share.
        /// </summary>
        public static MainViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// True while the app has not been bought in the store.
        /// </summary>
        public static bool IsTrial { get; private set; }

        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// The phone gives an app no call to close itself, so the app throws an
        /// ApplicationShouldExitException and leaves it unhandled here; the phone then closes it.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!(e.ExceptionObject is ApplicationShouldExitException) && Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
