/*
 * Checks the rules under the tile app's jobs, one at a time: how crop, stretch and center fill
 * modes resize a picture to a grid's shape, what the image helpers do at a picture's edges, and
 * how names, pinned tiles, display text and contact data behave. Most tests call the classes
 * directly with small WriteableBitmaps whose pixel values make the results easy to check. The
 * naming and pin tests call Phone.Reset first because they read and write the phone's storage and
 * Start screen, and the update test drives the whole app through the console phone.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MegaTile2.Classes;
using MegaTile2.Models;
using Xunit;
using static MegaTile2.Tests.TestPhone;

namespace MegaTile2.Tests
{
    /// <summary>
    /// The rules that the tile app's jobs rest on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Crop keeps the grid's columns:rows shape and cuts the side that is too long; for
        /// 1000x600 at 2x1, 1000 wide gives 500 high, which fits, so the result is 1000x500.
        /// </summary>
        [Theory]
        [InlineData(1000, 600, 1, 1, 600, 600)]
        [InlineData(1000, 600, 2, 4, 300, 600)]
        [InlineData(1000, 600, 2, 1, 1000, 500)]
        [InlineData(1000, 400, 2, 1, 800, 400)]
        [InlineData(600, 1000, 1, 1, 600, 600)]
        [InlineData(600, 1000, 2, 1, 600, 300)]
        [InlineData(600, 1000, 2, 4, 500, 1000)]
        [InlineData(480, 800, 2, 3, 480, 720)]
        public void CropCutsWideAndTallPicturesToTheGridsShape(int width, int height, int columns, int rows, int croppedWidth, int croppedHeight)
        {
            var grid = new CropTilesGrid(new TileSizes { X = columns, Y = rows }, "m", false);

            var cropped = grid.PreProcessSourceImage(new WriteableBitmap(width, height));

            Assert.Equal(new[] { croppedWidth, croppedHeight }, new[] { cropped.PixelWidth, cropped.PixelHeight });
        }

        [Fact]
        public void StretchCutsEqualSlicesDroppingTheRemainder()
        {
            var source = new WriteableBitmap(5, 4);
            for (int i = 0; i < 20; i++)
            {
                // Pixel i is in column i % 5, so columns 0-1 are red, 2-3 green and 4 blue.
                source.Pixels[i] = i % 5 < 2 ? unchecked((int)0xFFFF0000) : i % 5 < 4 ? unchecked((int)0xFF00FF00) : unchecked((int)0xFF0000FF);
            }
            var grid = new StretchTilesGrid(new TileSizes { X = 2, Y = 2 }, "m", false);

            // Two columns over five pixels gives slices two pixels wide, so column 0 is all red,
            // column 1 all green, and the blue fifth column falls in no tile.
            Assert.All(grid.CreateTile(source, 4, 0, 1).Pixels, p => Assert.Equal(unchecked((int)0xFFFF0000), p));
            Assert.All(grid.CreateTile(source, 4, 1, 0).Pixels, p => Assert.Equal(unchecked((int)0xFF00FF00), p));
        }

        /// <summary>
        /// Center pads the short side to the grid's shape; 1000x600 at 2x1 keeps height 600 and
        /// widens to 1200.
        /// </summary>
        [Theory]
        [InlineData(1000, 600, 2, 4, 1000, 2000)]
        [InlineData(1000, 600, 2, 1, 1200, 600)]
        [InlineData(1000, 400, 2, 1, 1000, 500)]
        [InlineData(600, 1000, 2, 4, 600, 1200)]
        [InlineData(400, 1000, 2, 4, 500, 1000)]
        [InlineData(600, 1000, 2, 1, 2000, 1000)]
        [InlineData(600, 600, 1, 1, 600, 600)]
        public void CenterPadsWideTallAndSquarePicturesToTheGridsShape(int width, int height, int columns, int rows, int paddedWidth, int paddedHeight)
        {
            var grid = new CenterTilesGrid(new TileSizes { X = columns, Y = rows }, "m", Colors(255, 0, 255, 0), false);

            var padded = grid.PreProcessSourceImage(new WriteableBitmap(width, height));

            Assert.Equal(new[] { paddedWidth, paddedHeight }, new[] { padded.PixelWidth, padded.PixelHeight });
        }

        [Fact]
        public void ImageHelperAtTheEdgesOfAPicture()
        {
            var source = new WriteableBitmap(10, 10);
            for (int i = 0; i < 100; i++)
            {
                source.Pixels[i] = i;
            }

            // A crop starting past the picture's width gives a zero-width result.
            Assert.Equal(0, ImageHelper.Crop(source, 11, 0, 5, 5).PixelWidth);
            var corner = ImageHelper.Crop(source, 8, 8, 5, 5);
            // The crop is clipped at the corner, leaving 2x2 pixels whose values y*10+x are 88,
            // 89, 98 and 99.
            Assert.Equal(new[] { 88, 89, 98, 99 }, corner.Pixels);
            // Halving 4x4 to 2x2 with false keeps every second pixel in each direction.
            Assert.Equal(new[] { 0, 2, 20, 22 }, ImageHelper.Resize(ImageHelper.Crop(source, 0, 0, 4, 4), 2, 2, false).Pixels);
            var redThenClear = new WriteableBitmap(4, 1);
            redThenClear.Pixels[0] = unchecked((int)0xFFFF0000);
            Assert.Equal(new[] { unchecked((int)0xFFFF0000), 0, 0, 0 }, ImageHelper.Resize(redThenClear, 4, 1, true).Pixels);

            var cleared = new WriteableBitmap(3, 5);
            cleared.Clear(Colors(128, 255, 0, 0));
            // Half-transparent red is stored premultiplied: 255*128/255 = 128 red, giving
            // 0x80800000.
            Assert.All(cleared.Pixels, p => Assert.Equal(unchecked((int)0x80800000), p));

            var red = new WriteableBitmap(2, 2);
            red.Clear(Colors(255, 255, 0, 0));
            // Padding 2x2 to 4x4 centres the picture: index 5, at (1,1), is red and corner index 0
            // is the blue padding.
            var padded = ImageHelper.PadTo(red, 4, 4, Colors(255, 0, 0, 255), true);
            Assert.Equal(unchecked((int)0xFFFF0000), padded.Pixels[5]);
            Assert.Equal(unchecked((int)0xFF0000FF), padded.Pixels[0]);
        }

        [Fact]
        public void AutomaticNameSkipsAFileAlreadyThereAndCountsOn()
        {
            Phone.Reset();
            // A saved "tile 1" must be skipped by automatic naming.
            new MegatileViewModel { Name = "tile 1" }.Save();

            var first = new MegatileViewModel();
            first.EnsureName();
            var second = new MegatileViewModel();
            second.EnsureName();

            Assert.Equal("tile 2", first.Name);
            // The second gets "tile 3" although the first was never saved, so the count goes on
            // past a name already handed out.
            Assert.Equal("tile 3", second.Name);
        }

        [Fact]
        public void PinnedTileIsFoundByItsWholeIdAndMegaTileName()
        {
            Phone.Reset();
            TileHelper.CreateSecondaryTile("1_0", "tile 12", ValidActions.None, "a.png", "", "x");

            Assert.True(TileHelper.Exists("1_0", "tile 12"));
            Assert.False(TileHelper.Exists("1_0", "tile 1"));
            // Exists matches whole values: "tile 1" and "1_" are prefixes of the real name and id
            // but do not match.
            Assert.False(TileHelper.Exists("1_", "tile 12"));
        }

        [Fact]
        public void UpdateKeepsATilesPlaceWhenOnlyItsTextChanged()
        {
            StartTileApp();
            NewMegaTile(Picture("photo.jpg", 600, 400));
            Tap("appbar.plus");
            Do("back");
            Tap("appbar.plus");
            Do("back");
            Tap("Button \"...\"");
            Tap("MenuItem \"set action\"");
            // Changes only the first tile's display text, not its action.
            Type("TextBox \"None\"", "home");
            Do("back");

            Tap("Button \"...\"");
            Assert.StartsWith("[MegaTile]", Tap("MenuItem \"update\""));
            // After the update the tile keeps its first place on Start with the new text, and the
            // app stays on the MegaTile page.
            Assert.Contains("1. \"home\" isostore:Shared/ShellContent/photo_0_0.png", Do("tiles"));
        }

        [Fact]
        public void DisplayTextFollowsTheActionUntilTypedAndMarksAPinnedTileDirty()
        {
            var tile = new Tile(0, 0, "m", TilePosition.LeftEdge);

            tile.Action = ValidActions.Phone;
            // Until text is typed, the display text follows the action, and for Phone it adds the
            // contact name before the line break.
            Assert.Equal("Phone", tile.DisplayAction);
            Assert.Equal("Phone - Ann", tile.GenerateDisplayAction(ValidActions.Phone, "Ann\n555"));
            tile.DisplayAction = "mine";
            tile.Action = ValidActions.SMS;
            // Once text is typed, changing the action no longer replaces it.
            Assert.Equal("mine", tile.DisplayAction);
            tile.NoDisplayText = true;
            Assert.Equal("", tile.DisplayAction);
            tile.NoDisplayText = false;
            // NoDisplayText hides the text without losing it.
            Assert.Equal("mine", tile.DisplayAction);

            Assert.False(tile.Dirty);
            tile.IsShownOnHomeScreen = true;
            tile.Action = ValidActions.Camera;
            // A tile becomes dirty only when it is pinned and then changed.
            Assert.True(tile.Dirty);
        }

        [Fact]
        public void ContactsRoundTripThroughTheTilesData()
        {
            var ann = new PhoneChooserResult("Ann", "555");
            var sms = string.Join("; ", new[] { ann, new PhoneChooserResult("Bob", "556") }.Select(a => a.ToString()));

            Assert.Equal(ann, ann.ToString().ToPhoneChooserResult());
            Assert.Equal(new[] { "555", "556" }, sms.ToSMSChooseResult().Select(r => r.PhoneNumber));
            Assert.Equal("Bob", sms.ToSMSChooseResult()[1].DisplayName);
            // A contact is stored as name and number split by a line break, so text without one
            // gives null.
            Assert.Null("no line break".ToPhoneChooserResult());
        }

        private static Color Colors(byte a, byte r, byte g, byte b)
        {
            return Color.FromArgb(a, r, g, b);
        }
    }
}
