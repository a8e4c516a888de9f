/*
 * Runs the page that creates or edits a mega tile, a picture cut into several pinned tiles. The
 * flags ImageChosen, ChooseSize and EditTile on the view model decide which step is shown: choose
 * a JPEG, choose the size and fill mode, then edit and pin the tiles. Model is created once and
 * bound as the DataContext, so incoming state is copied into it field by field rather than
 * replacing it, which keeps the bindings working. Edits are saved through Model.Save from several
 * handlers and when leaving a new tile. InNavigation keeps the photo chooser from being opened
 * twice before the page is navigated to again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using MegaTile2.Controls;
using MegaTile2.Models;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using System.Windows.Media;

namespace MegaTile2
{
    public partial class MegaTile : PhoneApplicationPage
    {
        #region properties
        public const string REMOVE_PREVIOUS_PAGE_FROM_HISTORY_KEY = "RemovePreviousPageFromHistory";
        PhotoChooserTask taskPhotoChooser;
        string lastImageName;
        /// <summary>
        /// Alpha values for BackgroundColor: 0 lets the theme colour show through, 255 uses the
        /// custom colour as it is.
        /// </summary>
        private byte TRANSPARENT = 0;
        private byte NOT_TRANSPARENT = 255;

        public MegatileViewModel Model { get; set; }
        public bool InNavigation { get; set; }

        #endregion

        #region constructor
        public MegaTile()
        {
            InitializeComponent();

            Model = new MegatileViewModel(true);
            this.DataContext = Model;

            taskPhotoChooser = new PhotoChooserTask();
            taskPhotoChooser.Completed += new EventHandler<PhotoResult>(taskPhotoChooser_Completed);
        }
        #endregion

        #region navigation functions
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Cleared here because returning from the photo chooser navigates back to this page.
            InNavigation = false;
            
            if (this.NavigationContext.QueryString.ContainsKey("TileName"))
            {
                string tileName = this.NavigationContext.QueryString["TileName"];
                // Names are matched exactly; an unknown name gives a fresh view model.
                MegatileViewModel tempModel = App.ViewModel.MegaTiles.FirstOrDefault(a => a.Name.Equals(tileName));
                if (tempModel == null)
                    tempModel = new MegatileViewModel(true);
                // Copies into the existing Model rather than assigning it, so the DataContext set
                // in the constructor stays valid.
                CopyToModel(Model, tempModel);
            }
            else if (Model == null && Model.Tiles == null)
            {
                CopyToModel(Model, new MegatileViewModel(true));
            }
            //incase I dont actually save a megatile before navigating away incase they press cancel
            Model.EnsureName();
            // The state is checked after the name is ensured, and before the step flags are read
            // below.
            Model.CheckState();

            // A picture that was chosen and sized but not marked as being edited is moved to the
            // edit step.
            if (Model.ImageChosen && !Model.ChooseSize && !Model.EditTile)
            {
                Model.EditTile = true;
            }
            RemovePreviousPageIfRequested();

            base.OnNavigatedTo(e);
        }

        private void RemovePreviousPageIfRequested()
        {
            if (NavigationService.CanGoBack)
            {
                bool removePreviousPageIfPossible = false;
                if (NavigationContext.QueryString.ContainsKey(REMOVE_PREVIOUS_PAGE_FROM_HISTORY_KEY))
                {
                    // Only a value that parses as true removes the entry; a missing or unparsable
                    // value leaves it false.
                    bool.TryParse(NavigationContext.QueryString[REMOVE_PREVIOUS_PAGE_FROM_HISTORY_KEY], out removePreviousPageIfPossible);
                }

                if (removePreviousPageIfPossible)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only new tiles that already have their grid are saved here; existing ones are saved
            // by the edit handlers.
            if (Model.IsNewTile && Model.Tiles != null)
            {
                Model.Save();
            }
            base.OnNavigatedFrom(e);
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Copies field by field from source into target.
        /// </summary>
        private void CopyToModel(MegatileViewModel target, MegatileViewModel source)
        {
            // Copies the reference for Tiles and RawStream, so both models share the same grid and
            // stream. FillMode is not copied.
            target.ImageChosen = source.ImageChosen;
            target.Name = source.Name;
            target.LastFileName = source.LastFileName;
            target.SelectedTileSize = source.SelectedTileSize;
            target.Tiles = source.Tiles;
            target.IsNewTile = source.IsNewTile;
            target.ChooseSize = source.ChooseSize;
            target.EditTile = source.EditTile;
            target.BackgroundColor = source.BackgroundColor;
            target.RawStream = source.RawStream;
        }
        #endregion

        #region click functions
        private void cmdChooseImage_Click(object sender, RoutedEventArgs e)
        {
            // When the network interface reports Ethernet, a help prompt is shown instead of the
            // photo chooser.
            if (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
            {
                MessagePrompt mp = new MessagePrompt();
                mp.Body = new ConnectedToZuneControl();
                mp.IsCancelVisible = false;
                mp.Show();
            }
            else
            {
                if (!InNavigation)
                {
                    // Set after Show so that a second tap before the page is navigated to again
                    // does nothing.
                    taskPhotoChooser.Show();
                    InNavigation = true;
                }
            }
        }

        void taskPhotoChooser_Completed(object sender, PhotoResult e)
        {
            try
            {
                if (e != null && e.TaskResult == TaskResult.OK)
                {                    
                    string imageName = e.OriginalFileName;
                    lastImageName = Path.GetFileName(imageName);
                    // The check ignores case, so "IMG_001.JPG" passes and becomes LastFileName
                    // "IMG_001"; other types stop here with a message and leave the model
                    // unchanged.
                    if (!Path.GetExtension(lastImageName).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show("Invalid Image Type (not jpg):\n" + imageName);
                        return;
                    }
                    lastImageName = Path.GetFileNameWithoutExtension(lastImageName);
                    Model.LastFileName = lastImageName;
                    // The stream is kept until a size is chosen, when SizeChosen_Tap decodes it
                    // and then clears it.
                    Model.RawStream = e.ChosenPhoto;
                    Model.ImageChosen = true;
                    Model.ChooseSize = true;
                    // Starts with opaque black, so the custom-colour mode is in effect until the
                    // theme option is checked.
                    Model.BackgroundColor = Color.FromArgb(NOT_TRANSPARENT, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void AddNextTileButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves first so that the stored state matches the tile about to be pinned.
            Model.Save();
            Model.Tiles.AddNextTileAsSecondaryTile();
        }
        #endregion

        #region model save functions
        private void model_save(object sender, RoutedEventArgs e)
        {
            Model.Save();
        }

        private void control_NeedsSaved(object sender, EventArgs e)
        {
            Model.Save();
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Saves on every keystroke.
            Model.Save();
        }
        #endregion

        #region 7.1 tool tray functions
        private void HomeButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
        #endregion

        #region Tile size choose functions
        /// <summary>
        /// event is to choose the tile size (only valid when creating a new Tile)
        /// the TileSize control provides the event with the chosen TileSize.
        /// </summary>
        private void TileSize_SelectionChanged(object sender, SelectedTileSizedChangedEventArgs e)
        {
            //Set the model selected tile size
            Model.SelectedTileSize = new TileSizes() { X = e.TileSize.MaxX, Y = e.TileSize.MaxY };

            //Check the radio button
            switch (e.TileSize.Name)
            {
                case "oneByOne":
                    oneByOne.Selected = true;
                    twoByOne.Selected = false;
                    twoByTwo.Selected = false;
                    twoByThree.Selected = false;
                    twoByFour.Selected = false;
                    break;
                case "twoByOne":
                    oneByOne.Selected = false;
                    twoByOne.Selected = true;
                    twoByTwo.Selected = false;
                    twoByThree.Selected = false;
                    twoByFour.Selected = false;
                    break;
                case "twoByTwo":
                    oneByOne.Selected = false;
                    twoByOne.Selected = false;
                    twoByTwo.Selected = true;
                    twoByThree.Selected = false;
                    twoByFour.Selected = false;
                    break;
                case "twoByThree":
                    oneByOne.Selected = false;
                    twoByOne.Selected = false;
                    twoByTwo.Selected = false;
                    twoByThree.Selected = true;
                    twoByFour.Selected = false;
                    break;
                case "twoByFour":
                    oneByOne.Selected = false;
                    twoByOne.Selected = false;
                    twoByTwo.Selected = false;
                    twoByThree.Selected = false;
                    twoByFour.Selected = true;
                    break;
            }
        }
        #endregion

        #region help status functions
        private void ShowHelpButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MessagePrompt mp = new MessagePrompt();
            mp.Body = new StatusHelpControl();
            mp.IsCancelVisible = false;
            mp.Show();
        }
        #endregion

        private void ShapeGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Only heights 1 and 2 pre-select a control, and other controls are not cleared; any
            // other height leaves all of them as they were.
            switch (Model.SelectedTileSize.Y)
            {
                case 1:
                    twoByOne.Selected = true;
                    break;
                case 2:
                    twoByTwo.Selected = true;
                    break;
            }
        }

        private void purchase_Click(object sender, RoutedEventArgs e)
        {
            if (!InNavigation)
            {
                Microsoft.Phone.Tasks.MarketplaceDetailTask marketplaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                marketplaceDetailTask.Show();
            }
        }

        private void SizeChosen_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // RawStream must still hold the chosen picture, so this works only once per chosen
            // image.
            WriteableBitmap newBitmap = PictureDecoder.DecodeJpeg(Model.RawStream);
            TilesGrid tiles = null;
            // Each fill mode builds its own grid type, and only Center uses the background colour.
            // Any other mode falls back to the plain TilesGrid.
            switch (Model.FillMode)
            {
                case TileFillMode.Stretch:
                    tiles = new StretchTilesGrid(Model.SelectedTileSize, Model.Name, true);
                    break;
                case TileFillMode.Crop:
                    tiles = new CropTilesGrid(Model.SelectedTileSize, Model.Name, true);
                    break;
                case TileFillMode.Center:
                    tiles = new CenterTilesGrid(Model.SelectedTileSize, Model.Name, Model.BackgroundColor, true);
                    break;
                default:
                    tiles = new TilesGrid(Model.SelectedTileSize, Model.Name, true);
                    break;
            }
            tiles.CreateTiles(newBitmap, Model.LastFileName, TileFillMode.Stretch, 173);
            Model.Tiles = tiles;
            Model.ChooseSize = false;
            Model.EditTile = true;
            // Clearing the stream ends the size step, and the stretch preview control no longer
            // regenerates.
            Model.RawStream = null;
        }

        private void ThemeColourBackground_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps the RGB values so that switching back to the custom colour restores the same
            // colour.
            Model.BackgroundColor = new Color { A = TRANSPARENT, R = Model.BackgroundColor.R, G = Model.BackgroundColor.G, B = Model.BackgroundColor.B };
            ColorSliderHorizontal.Visibility = Visibility.Collapsed;
        }

        private void customColour_Checked(object sender, RoutedEventArgs e)
        {
            // Model is null if this fires while InitializeComponent is still running, because the
            // constructor assigns Model afterwards.
            if (Model != null)
            {
                Model.BackgroundColor = new Color { A = NOT_TRANSPARENT, R = Model.BackgroundColor.R, G = Model.BackgroundColor.G, B = Model.BackgroundColor.B };
                ColorSliderHorizontal.Visibility = Visibility.Visible;
            }
        }

        private void megaTile_ChooseAction(object sender, EventArgs e)
        {
            TileControl megaTileControl = (TileControl)sender;
            Tile selectedTile = ((Tile)megaTileControl.DataContext);
            // Must be set before navigating, because the EditTile constructor reads
            // IndividualTileToEdit straight away.
            App.ViewModel.IndividualTileToEdit = selectedTile;
            NavigationService.Navigate(new Uri("/EditTile.xaml", UriKind.Relative));
        }
    }
}
