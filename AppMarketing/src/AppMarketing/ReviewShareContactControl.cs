/*
 * Gives a page three template buttons: one opens the store review page, one opens the store detail
 * page for this app, and one starts a feedback email. All three share a single InNavigation flag
 * and 500 ms timer, so a tap on any button briefly blocks the others as well. The Share button is
 * disabled when the template is applied while ThisApp is still unknown. The deferred Loaded work
 * then makes sure the marketplace XML exists, finds the current app's entry, and enables Share
 * once that entry has a non-empty MarketplaceId.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace AppMarketing
{
    /// <summary>
    ///   Add this control to a page to allow the user to review, share and contact about this app.
    /// </summary>
    [TemplatePart(Name = "review", Type = typeof (Button))]
    [TemplatePart(Name = "share", Type = typeof (Button))]
    [TemplatePart(Name = "contact", Type = typeof (Button))]
    public class ReviewShareContactControl : ContentControl
    {
        private const string CONTACT_TO_ADDRESS = "support@pelrelix.example";
        private const string CONTACT_SUBJECT = "Feedback on {0} version {1}";

        /// <summary>
        /// This debounce state is shared by the review, share and contact handlers.
        /// </summary>
        private bool InNavigation;
        private readonly DispatcherTimer dt = new DispatcherTimer();

        public ReviewShareContactControl()
        {
            DefaultStyleKey = typeof (ReviewShareContactControl);

            //to ignore double clicks
            dt.Interval = TimeSpan.FromMilliseconds(500);
            dt.Tick += (sender, e) =>
                {
                    dt.Stop();
                    InNavigation = false;
                };

            Unloaded += ReviewShareContactControl_Unloaded;
            Loaded += ReviewShareContactControl_Loaded;
        }

        private void ReviewShareContactControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The file work is queued on the dispatcher, so it runs after the Loaded handler has
            // returned.
            Dispatcher.BeginInvoke(() =>
                {
                    AppMarketingBackgroundAgent.AppInMarketplaceNoFileHelper.EnsureMarketplaceFileExists(@"AppsInMarketplace\AppsInMarketplace.xml");
                    // ThisApp is the first entry that IsCurrentApp accepts, or null when no entry
                    // matches.
                    ThisApp = AppMarketingBackgroundAgent.AppInMarketplaceCollection.AllApps.FirstOrDefault(a => AppMarketingBackgroundAgent.AppInMarketplaceCollection.IsCurrentApp(a));

                    // Without a usable id, Share keeps its earlier state, which is disabled when
                    // OnApplyTemplate ran while ThisApp was null.
                    if (ThisApp != null && ThisApp.MarketplaceId != Guid.Empty)
                    {
                        // share is null if the template has no "share" part or has not been
                        // applied yet.
                        if (share != null)
                        {
                            share.IsEnabled = true;
                        }
                    }
                });
        }

        public AppMarketingBackgroundAgent.AppInMarketplace ThisApp { get; set; }

        private void ReviewShareContactControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dt.Stop();
            InNavigation = false;
        }

        private Button review;
        private Button share;
        private Button contact;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            review = GetTemplateChild("review") as Button;
            share = GetTemplateChild("share") as Button;
            contact = GetTemplateChild("contact") as Button;

            if (review != null)
            {
                review.Click += review_Click;
            }

            if (share != null)
            {
                share.Click += share_Click;
                // Share stays disabled until the Loaded work has found this app's entry.
                if (ThisApp == null)
                {
                    share.IsEnabled = false;
                }
            }

            if (contact != null)
            {
                contact.Click += contact_Click;
            }
        }

        private void contact_Click(object sender, RoutedEventArgs e)
        {
            if (!InNavigation)
            {
                InNavigation = true;
                dt.Start();

                var emailTask = new EmailComposeTask();
                emailTask.To = CONTACT_TO_ADDRESS;

                // The title and version fill CONTACT_SUBJECT's placeholders in that order.
                var version = AppMarketingBackgroundAgent.PhoneHelper.GetAppAttribute("Version");
                var title = AppMarketingBackgroundAgent.PhoneHelper.GetAppAttribute("Title");
                emailTask.Subject = string.Format(CONTACT_SUBJECT, title, version);
                emailTask.Show();
            }
        }

        private void share_Click(object sender, RoutedEventArgs e)
        {
            if (!InNavigation)
            {
                var detailTask = new MarketplaceDetailTask();
                // The entry is looked up again with First rather than taken from ThisApp; unlike
                // FirstOrDefault, First throws InvalidOperationException when no entry matches.
                var thisApp = AppMarketingBackgroundAgent.AppInMarketplaceCollection.AllApps.First(a => AppMarketingBackgroundAgent.AppInMarketplaceCollection.IsCurrentApp(a));
                detailTask.ContentIdentifier = thisApp.MarketplaceId.ToString();
                detailTask.Show();

                // Here the flag is set after Show, whereas the other two handlers set it before.
                InNavigation = true;
                dt.Start();

            }
        }

        private void review_Click(object sender, RoutedEventArgs e)
        {
            if (!InNavigation)
            {
                InNavigation = true;
                dt.Start();

                // MarketplaceReviewTask takes no content identifier; it opens the review page of
                // the running app.
                var reviewTask = new MarketplaceReviewTask();
                reviewTask.Show();
            }
        }
    }
}
