/*
 * Drives the tile app through the console phone as a user would: commands such as tap, photo,
 * contact, back and tile go in, and each reply is the screen text the asserts read. Every test
 * starts with StartTileApp, which wipes the phone and sets the license to unpaid, and some first
 * run a prepare step that saves a mega tile, pins tiles or marks the app paid. Later commands rely
 * on state that earlier ones left in isolated storage and on the Start screen, so the order of
 * commands within a test matters. Test pictures have four coloured quarters, so Colour can tell
 * which part of a photo ended up in a tile image.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone.Marketplace;
using Xunit;
using static MegaTile2.Tests.TestPhone;

namespace MegaTile2.Tests
{
    /// <summary>
    /// The tile app's jobs, as a user does them on the console phone.
    /// </summary>
    public class MegaTileTests
    {
        [Fact]
        public void StartShowsAboutAppsSavedMegaTilesAndNew()
        {
            // Saving before start checks that the main page lists a mega tile it finds in storage.
            var screen = StartTileApp(prepare: () => new MegatileViewModel { Name = "saved" }.Save());

            // The main page comes first and its app bar offers only "new".
            Assert.StartsWith("[MainPage]\napp bar: new\n", screen);
            Assert.Contains("TextBlock lblVersion \"version 2.0.0.0\"", screen);
            Assert.Contains("Button purchase", screen);
            Assert.Contains("appNameTextBlock \"Tile Clock\"", screen);
            Assert.Contains("Grid tileSummary\n", screen);
            Assert.Contains("TextBlock \"saved\"", screen);
            Assert.StartsWith("[MegaTile]", Do("tap new"));
        }

        [Fact]
        public void TrialOpensTheStoreToPurchaseAndKeepsTheAppsPanelSmall()
        {
            StartTileApp();

            // An unpaid app gets a minimum height of 144 for the apps panel; the paid case below
            // gets 216.
            Assert.Equal(144, Phone.Find("appMarketing").MinHeight);
            // "(back: return)" shows the store task stays open until back returns to the app.
            Assert.StartsWith("MarketplaceDetailTask\n(back: return)", Do("tap purchase"));
            Do("back");
            Do("tap new");
            // After moving to the new-tile page, purchase still opens the store.
            Assert.StartsWith("MarketplaceDetailTask\n", Do("tap purchase"));
        }

        [Fact]
        public void PaidAppGivesTheAppsPanelMoreRoom()
        {
            // StartTileApp sets the license to unpaid before running prepare, so setting Paid here
            // is what the app sees at start.
            StartTileApp(prepare: () => LicenseInformation.Paid = true);

            Assert.Equal(216, Phone.Find("appMarketing").MinHeight);
        }

        [Fact]
        public void NewMegaTileRefusesAPngThenCutsTheJpgBySizeAndFillMode()
        {
            StartTileApp();
            Do("tap new");
            Do("tap cmdChooseImage");
            // A PNG is refused with a message box and no tile images are made from it.
            Assert.Contains("* MessageBox: Invalid Image Type (not jpg)", Do("photo " + Picture("photo.png", 600, 400)));

            Do("tap cmdChooseImage");
            var screen = Do("photo " + Picture("photo.jpg", 600, 400));

            Assert.Contains("ListPicker \"tile size\"", screen);
            Assert.Contains("RadioButton customColor \"custom colour\" checked", screen);
            // Before a size is chosen, the page shows twelve tile images.
            Assert.Equal(12, Count(screen, "Image 173x173"));
            Tap("ListPicker \"tile size\"");
            Do("tap twoByThree");
            Do("tap cropRadio");
            // Confirming with the bresenham button names the layout "tile 1" and saves it as "tile
            // 1.megatile".
            Assert.Contains("TextBox \"tile 1\"", Tap("appbar.bresenham"));
            Assert.True(StoreHas("tile 1.megatile"));
            // Tile files are named column then row, so the four corner tiles of the 2x3 crop must
            // show the photo's quarters in order red, green, blue, white.
            Assert.Equal("RGBW", string.Concat(new[] { "0_0", "1_0", "0_2", "1_2" }.Select(t => Colour("Shared/ShellContent/photo_" + t + ".png", 86, 86))));
            // The middle row straddles the photo's horizontal mid-line, so tile 0_1 is red near
            // its top and blue near its bottom.
            Assert.Equal('R', Colour("Shared/ShellContent/photo_0_1.png", 86, 10));
            Assert.Equal('B', Colour("Shared/ShellContent/photo_0_1.png", 86, 160));
        }

        [Fact]
        public void CenterFillModePadsWithTheCustomColour()
        {
            StartTileApp();
            Do("tap new");
            Do("tap cmdChooseImage");
            Do("photo " + Picture("tall.jpg", 300, 500));
            Do("tap centerRadio");
            // Sets the padding colour to opaque green through the colour slider.
            Do("type ColorSliderHorizontal #FF00FF00");
            Tap("appbar.bresenham");

            // The tall picture is padded at its sides: the outer edge of tile 0_0 and the far part
            // of tile 1_1 are green padding, while nearer the middle the photo's red shows.
            Assert.Equal('G', Colour("Shared/ShellContent/tall_0_0.png", 10, 86));
            Assert.Equal('R', Colour("Shared/ShellContent/tall_0_0.png", 150, 86));
            Assert.Equal('G', Colour("Shared/ShellContent/tall_1_1.png", 165, 86));
        }

        [Fact]
        public void SharedPictureGoesStraightToTheSizeChoiceWithoutTheMainPageBehind()
        {
            // The token URI starts the app on a shared picture, which the prepare step writes to
            // the pictures folder first.
            var screen = StartTileApp("/MainPage.xaml?token=shared.jpg", () => Picture("shared.jpg", 300, 500));

            Assert.StartsWith("[MegaTile]", screen);
            Assert.Contains("ListPicker \"tile size\"", screen);
            Tap("appbar.bresenham");
            Assert.True(StoreHas("Shared/ShellContent/shared_1_1.png"));
            // No main page is behind the new-tile page, so back closes the app.
            Assert.Contains("The app has closed.", Do("back"));
        }

        [Fact]
        public void NameBoxSavesTheLayoutUnderTheNewName()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));

            // Typing in the name box saves the layout at once under a file named after the new
            // name.
            Type("TextBox \"tile 1\"", "holiday");

            Assert.Contains("<Name>holiday</Name>", StoreText("holiday.megatile"));
        }

        [Fact]
        public void AddNextPinsRowByRowAndTheMenuUpdatesAndUnpins()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));

            // Each plus pins the next tile; the first pin is photo_0_0 and the second photo_1_0,
            // along the top row before any lower row.
            Assert.Contains("1. \"None\" isostore:Shared/ShellContent/photo_0_0.png", Tap("appbar.plus"));
            Do("back");
            Assert.Contains("2. \"None\" isostore:Shared/ShellContent/photo_1_0.png", Tap("appbar.plus"));
            Assert.Equal(2, Count(Do("back"), "TextBlock \"pinned\""));

            Tap("ListPicker \"action\"");
            // Changing the action of a pinned tile marks it dirty until it is updated.
            Assert.Contains("TextBlock \"dirty\"", Tap("TextBlock \"Camera\""));
            Tap("Button \"...\"");
            // Updating after an action change lists the tile second, and its callback URI carries
            // position, image, task, mega tile name and an empty data value.
            Assert.Contains("2. \"Camera\" isostore:Shared/ShellContent/photo_0_0.png /CallbackHandler.xaml?FromTile=0_0&Image=Shared/ShellContent/photo_0_0.png&Task=Camera&MegaTile=tile 1&Data=", Tap("MenuItem \"update\""));
            Do("back");
            // Skips the first "..." button so the menu of the second tile opens.
            Tap("Button \"...\"", 1);
            Tap("MenuItem \"unpin\"");
            Assert.DoesNotContain("photo_1_0", Do("tiles"));
            Do("back");

            Assert.Contains("pinned: the tile is on the Start screen.", Do("tap ShowHelpButton"));
            Do("ok");
            Assert.StartsWith("[MainPage]", Do("tap home"));
        }

        [Fact]
        public void EditPageSetsEachActionAndStoresItWhenLeft()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));
            Tap("Button \"...\"");
            var screen = Tap("MenuItem \"set action\"");
            Assert.Contains("RadioButton webRadio \"Open web page\" disabled", screen);
            Assert.Contains("RadioButton searchradio \"Search\" disabled", screen);

            // Ann is picked twice, yet the list reads "Ann; Bob Smith", so a repeated contact is
            // not added again.
            foreach (var contact in new[] { "Ann 555", "Bob Smith 556", "Ann 555" })
            {
                Do("tap chooseSMS");
                screen = Do("contact " + contact);
                Thread.Sleep(600);
            }
            Assert.Contains("Button chooseSMS \"Ann; Bob Smith\"", screen);
            // The default display text names only the first chosen contact.
            Assert.Contains("TextBox \"SMS - Ann\"", screen);
            Do("tap ClearSMSButton");
            // Clearing asks first, and ok empties the contact list.
            Assert.Contains("Button chooseSMS \"\"", Do("ok"));

            Do("tap chooseContact");
            screen = Do("contact Carl 557");
            Assert.Contains("Button chooseContact \"Carl\"", screen);
            Assert.Contains("TextBox \"Phone - Carl\"", screen);
            Type("TextBox \"Phone - Carl\"", "ring Carl");
            // Text typed by the user stays when the action changes to camera, and ticking
            // noDisplayText then shows an empty box.
            Assert.Contains("TextBox \"ring Carl\"", Do("tap cameraRadio"));
            Assert.Contains("TextBox \"\"", Do("tap noDisplayText"));

            Do("back");
            // Leaving the page stores the last action, and the earlier contact data is not kept
            // with the camera action.
            Assert.Contains("<Action>Camera</Action><Data/>", StoreText("tile 1.megatile"));
        }

        [Fact]
        public void PinnedTileCallsItsContactOrAChosenNumberThenTheAppCloses()
        {
            StartTileApp(prepare: () =>
                {
                    // The first tile's data holds a name and a number split by a line break; the
                    // second has no data, so it must ask for a number.
                    TileHelper.CreateSecondaryTile("0_0", "mega", ValidActions.Phone, "a.png", "Ann\n555", "Phone - Ann");
                    TileHelper.CreateSecondaryTile("1_0", "mega", ValidActions.Phone, "b.png", "", "Phone");
                });

            var screen = Do("tile 1");
            Assert.StartsWith("PhoneCallTask\nPhoneNumber: 555\nDisplayName: Ann\n", screen);
            // After starting the call task the app closes itself by throwing
            // ApplicationShouldExitException.
            Assert.Contains("The app has closed: ApplicationShouldExitException", screen);

            Assert.StartsWith("PhoneNumberChooserTask is open", Do("tile 2"));
            screen = Do("contact Bob 556");
            Assert.StartsWith("PhoneCallTask\nPhoneNumber: 556\nDisplayName: Bob\n", screen);
            Assert.Contains("The app has closed: ApplicationShouldExitException", screen);
        }

        /// <summary>
        /// Each row is an action, its stored data and how the reply must start: several SMS numbers
        /// are joined with "; ", a single word like "example.com" gets an http scheme and a
        /// trailing slash, text with a space becomes a search, and None opens the main page.
        /// </summary>
        [Theory]
        [InlineData(ValidActions.SMS, "Ann\n555; Bob\n556", "SmsComposeTask\nTo: 555; 556\n")]
        [InlineData(ValidActions.SMS, "", "SmsComposeTask\n(back")]
        [InlineData(ValidActions.Web, "example.com", "WebBrowserTask\nUri: http://example.com/\n")]
        [InlineData(ValidActions.Web, "two words", "SearchTask\nSearchQuery: two words\n")]
        [InlineData(ValidActions.Search, "cats", "SearchTask\nSearchQuery: cats\n")]
        [InlineData(ValidActions.eMail, "", "EmailComposeTask\n(back")]
        [InlineData(ValidActions.PostStatus, "", "ShareStatusTask\n(back")]
        [InlineData(ValidActions.None, "", "[MainPage]")]
        public void PinnedTileRunsItsAction(ValidActions action, string data, string shown)
        {
            StartTileApp(prepare: () => TileHelper.CreateSecondaryTile("0_0", "mega", action, "a.png", data, "text"));

            Assert.StartsWith(shown, Do("tile 1"));
        }

        [Fact]
        public void CameraTileSavesThePhotoToTheCameraRollThenTheAppCloses()
        {
            StartTileApp(prepare: () => TileHelper.CreateSecondaryTile("0_0", "mega", ValidActions.Camera, "a.png", "", "Camera"));
            // The process id makes the temp file name unique, and the file name is not in the
            // pictures folder until the camera tile saves it there.
            var photo = Path.Combine(Path.GetTempPath(), "snap" + Environment.ProcessId + ".jpg");
            File.Copy(Picture("snap.jpg", 60, 40), photo, true);

            Assert.StartsWith("CameraCaptureTask is open", Do("tile 1"));
            Assert.Contains("The app has closed", Do("photo " + photo));
            Assert.True(File.Exists(Path.Combine(Phone.PicturesFolder, Path.GetFileName(photo))));
        }

        [Fact]
        public void SavedMegaTileOpensInEditModeWithItsPicturesAndPins()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));
            Tap("appbar.plus");

            // After "start", tapping the saved summary reopens the layout in edit mode.
            Do("start");
            var screen = Do("tap tileSummary");

            Assert.Contains("TextBox \"tile 1\"", screen);
            // Four tile images for the 2x2 layout and one pinned marker for the single pin.
            Assert.Equal(4, Count(screen, "Image 173x173"));
            Assert.Equal(1, Count(screen, "TextBlock \"pinned\""));
        }

        [Fact]
        public void DeleteAsksThenUnpinsAndRemovesTheMegaTile()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));
            Tap("appbar.plus");
            Do("start");

            // Delete asks for confirmation by name, and cancel leaves the summary on screen.
            Assert.Contains("Are you sure you want to delete MegaTile 'tile 1'", Do("tap deleteButton"));
            Assert.Contains("tileSummary", Do("cancel"));
            Do("tap deleteButton");
            Assert.DoesNotContain("tileSummary", Do("ok"));

            // Ok removes the pinned tile from Start, the saved layout file and its tile pictures.
            Assert.DoesNotContain("1.", Do("tiles"));
            Assert.False(StoreHas("tile 1.megatile"));
            Assert.False(StoreHas("Shared/ShellContent/photo_0_0.png"));
        }
    }
}
