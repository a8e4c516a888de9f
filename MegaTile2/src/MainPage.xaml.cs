/*
 * Shows the saved megatiles through the shared view model; when opened with a "token" query value,
 * it turns that media library picture into a new megatile and goes straight to the editing page.
 * On each arrival, saved megatiles are loaded before any token is checked, so a new tile is added
 * after that load. Each arrival also sets the marketing area's height from trial state and clears
 * the flag that guards the purchase button.
 */
namespace MegaTile2
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;
    using Microsoft.Xna.Framework.Media;
    using MegaTile2.Models;

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Query key read in Pivot_Loaded; its value is kept in lastImageName.
        /// </summary>
        private const string IMAGE_KEY_NAME_QUERY_STRING = "Image";

        private bool InNavigation { get; set; }

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            lblVersion.Text = "version " + AppMarketingBackgroundAgent.PhoneHelper.GetAppAttribute("Version");

            // Set the data context of the main page to the main view model
            this.DataContext = App.ViewModel;
        }

        private string lastImageName = "";

        private void Pivot_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.NavigationContext.QueryString.ContainsKey(IMAGE_KEY_NAME_QUERY_STRING))
            {
                this.lastImageName = this.NavigationContext.QueryString[IMAGE_KEY_NAME_QUERY_STRING];
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            App.ViewModel.LoadMegatilesFromIsolatedStorage(this.Dispatcher);

            // Cleared on each arrival so purchase_Click responds again after the user returns from
            // the marketplace.
            this.InNavigation = false;

            base.OnNavigatedTo(e);

            CreateNewMegaTileAndNavigateIfFromMediaLibrary();

            if (App.IsTrial) {
                this.appMarketing.MinHeight = 144;
            }
            else {
                this.appMarketing.MinHeight = 216;
            }
        }

        private void CreateNewMegaTileAndNavigateIfFromMediaLibrary() {
            IDictionary<string, string> querystring = this.NavigationContext.QueryString;
            // Only a launch that carries a picture token creates a tile; plain arrivals skip this
            // block.
            if (querystring.ContainsKey("token")) {
                MediaLibrary library = new MediaLibrary();
                Picture pic = library.GetPictureFromToken(querystring["token"]);

                // create a new megatile
                MegatileViewModel megatile = new MegatileViewModel(true);
                // The name must exist here because it is passed to the edit page in the query
                // string.
                megatile.EnsureName();
                megatile.LastFileName = System.IO.Path.GetFileNameWithoutExtension(pic.Name);
                megatile.RawStream = pic.GetImage();
                // Rewinds the image stream so later reads start at its first byte.
                megatile.RawStream.Position = 0;
                megatile.ImageChosen = true;
                megatile.ChooseSize = true;
                megatile.BackgroundColor = Color.FromArgb(255, 0, 0, 0);
                App.ViewModel.MegaTiles.Add(megatile);

                // go to the megatile editing page
                this.NavigationService.Navigate(
                    new Uri(String.Format("/MegaTile.xaml?TileName={0}&{1}=True",
                        megatile.Name,
                        "RemovePreviousPageFromHistory"),
                        UriKind.Relative));
            }
        }

        private void NewMegaTileButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/MegaTile.xaml", UriKind.Relative));
        }

        private void purchase_Click(object sender, RoutedEventArgs e)
        {
            // Ignores further taps until OnNavigatedTo clears the flag, so rapid taps open only
            // one marketplace task.
            if (!this.InNavigation)
            {
                var marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.Show();
                this.InNavigation = true;
            }
        }
    }
}
