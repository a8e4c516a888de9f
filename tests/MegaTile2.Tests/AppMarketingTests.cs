/*
 * Drives the marketing library's example app on the console phone and checks the screen text it
 * shows and the replies its taps give. Each test starts the example through TestPhone on a wiped
 * phone. One test first runs a prepare step that writes to isolated storage before the app starts.
 * Every test reads and writes the same static phone and storage, so they depend on the assembly
 * attribute in TestPhone that turns off parallel runs.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AppMarketing;
using AppMarketingBackgroundAgent;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace MegaTile2.Tests
{
    /// <summary>
    /// The library's jobs, through its example app on the console phone.
    /// </summary>
    public class AppMarketingTests
    {
        /// <summary>
        /// Relative path in isolated storage of the catalogue copy; the same path is read by the
        /// first test and written by the prepare step of the second.
        /// </summary>
        private const string Catalogue = @"AppsInMarketplace\AppsInMarketplace.xml";

        [Fact]
        public void AppsListShowsEveryAppOfTheDefaultCatalogueCopiedWhole()
        {
            // StartExample wipes the phone first, so any catalogue found in storage below was
            // written by the example during start.
            var screen = TestPhone.StartExample();

            Assert.Contains("appNameTextBlock \"MegaTile\"", screen);
            Assert.Contains("appDescriptionTextBlock \"A live tile that shows the time in the cities you choose.\"", screen);
            Assert.Contains("appNameTextBlock \"Pocket Notes\"", screen);
            // Three 62x62 link images means the default catalogue yields three app cards on the
            // list.
            Assert.Equal(3, screen.Split('\n').Count(l => l.Contains("Image linkimage 62x62")));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var copy = store.OpenFile(Catalogue, FileMode.Open))
            using (var resource = typeof(AppInMarketplace).Assembly.GetManifestResourceStream("DefaultData.AppsInMarketplace.xml"))
            {
                // Keeps the equality below from passing on two empty streams; over 512 bytes means
                // a real catalogue is compared.
                Assert.True(resource.Length > 512);
                // Byte-for-byte comparison, so a truncated or rewritten copy fails.
                Assert.Equal(ReadAll(resource), ReadAll(copy));
            }
        }

        [Fact]
        public void CatalogueAlreadyThereIsKeptAndWithoutTheRunningAppShareStaysDisabled()
        {
            // The prepare step runs after the reset but before the app starts, so the app finds
            // this catalogue already there.
            var screen = TestPhone.StartExample(() =>
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    using (var writer = new StreamWriter(store.CreateFile(Catalogue)))
                    {
                        // A one-app catalogue: if start replaced it with the default, "MegaTile"
                        // would appear and the next asserts would fail.
                        writer.Write("<AppsInMarketplace><App MarketplaceId='c04746b6-6af6-4e5c-adf0-8eaec3e558ee' Name='Only' Description='One app' Image='DefaultData.TileClock.png' /></AppsInMarketplace>");
                    }
                });

            Assert.Contains("appNameTextBlock \"Only\"", screen);
            Assert.DoesNotContain("MegaTile", screen);
            // The test name ties the disabled share button to the running app being absent from
            // this catalogue.
            Assert.Contains("Button share \"share\" disabled", screen);
            // The console phone answers a tap on a disabled button with a refusal rather than
            // ignoring it.
            Assert.Contains("refused: share is disabled", TestPhone.Phone.Command("tap share"));
        }

        [Fact]
        public void AppCardOpensItsStorePageOnceWithin500Milliseconds()
        {
            TestPhone.StartExample();

            // The first tap opens the store page of the first card's app.
            Assert.Contains("ContentIdentifier: e6537f3c-58c1-4696-a442-530bbd47798e", TestPhone.Phone.Command("tap marketplaceButton"));
            TestPhone.Phone.Command("back");
            // A second tap right after returning opens nothing, because it falls inside the 500
            // millisecond window.
            Assert.DoesNotContain("MarketplaceDetailTask", TestPhone.Phone.Command("tap marketplaceButton"));
            // 600 ms is past the 500 ms window, so the next tap must open the task again.
            Thread.Sleep(600);
            Assert.Contains("MarketplaceDetailTask", TestPhone.Phone.Command("tap marketplaceButton"));
        }

        [Fact]
        public void ReviewOpensTheReviewTaskAgainAfterTheBarWasUnloadedWithin500Milliseconds()
        {
            TestPhone.StartExample();

            Assert.StartsWith("MarketplaceReviewTask", TestPhone.Phone.Command("tap review"));
            TestPhone.Phone.Command("back");
            // Walks the live tree: root frame, its current page, the page's StackPanel; the
            // panel's second child is the bar that holds review.
            var page = (StackPanel)((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content).Content;
            var bar = page.Children[1];
            // Removing and re-adding the bar unloads and reloads it, with an empty command sent
            // after each change.
            page.Children.Remove(bar);
            TestPhone.Phone.Command("");
            page.Children.Add(bar);
            TestPhone.Phone.Command("");
            // After the wait, review must still open, so reloading the bar must not leave it
            // blocked.
            Thread.Sleep(600);
            Assert.StartsWith("MarketplaceReviewTask", TestPhone.Phone.Command("tap review"));
        }

        [Fact]
        public void ShareOpensTheStorePageOfTheRunningApp()
        {
            var screen = TestPhone.StartExample();

            // The newline right after the label shows no "disabled" marker follows, unlike the
            // prepared catalogue case.
            Assert.Contains("Button share \"share\"\n", screen);
            // Share opens the store page of the running app's own id, not one of the catalogue's
            // cards.
            Assert.StartsWith("MarketplaceDetailTask\nContentIdentifier: ebc717e2-0226-4825-a6c4-04a15c61e244", TestPhone.Phone.Command("tap share"));
        }

        [Fact]
        public void ContactWritesToSupportAboutTheRunningAppsTitleAndVersion()
        {
            TestPhone.StartExample();

            // The recipient is fixed and the subject carries the running app's title and version.
            Assert.StartsWith("EmailComposeTask\nTo: support@pelrelix.example\nSubject: Feedback on Pocket Notes version 1.2.0.0", TestPhone.Phone.Command("tap contact"));
        }

        [Fact]
        public void BackgroundTaskIsRegisteredAtStartAndOnceWhenRegisteredAgain()
        {
            TestPhone.StartExample();
            // Start registers a ResourceIntensiveTask under the name "AppMarketing".
            Assert.IsType<ResourceIntensiveTask>(ScheduledActionService.Find("AppMarketing"));

            MarketingDataDownloaderScheduler.RegisterBackgroundAgent();

            // Exactly one scheduled action remains after registering again, so a repeat
            // registration does not add a second.
            Assert.Equal(new[] { "AppMarketing" }, ScheduledActionService.Actions.Keys);
        }

        /// <summary>
        /// Copies from the stream's current position to its end so two streams can be compared as
        /// byte arrays.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}
