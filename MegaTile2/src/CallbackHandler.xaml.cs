/*
 * Turns a secondary tile's launch into one action. The Task query value picks a ValidActions
 * member, and the optional extra-data value goes to a CallbackActions built on this page's
 * NavigationService; eMail and PostStatus show their share tasks directly.
 */
using System;
using System.Windows.Navigation;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace MegaTile2
{
    /// <summary>
    /// The page of every secondary tile's URI (TileHelper.GetUrl): it runs the tile's action with the
    /// tile's data, once, when the tile opens the app.
    /// </summary>
    public partial class CallbackHandler : PhoneApplicationPage
    {
        /// <summary>
        /// Set before the action runs, so a second OnNavigatedTo on the same page, such as when the
        /// user comes back from a launched task, does nothing.
        /// </summary>
        private bool actionStarted;

        public CallbackHandler()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (actionStarted)
            {
                return;
            }
            actionStarted = true;

            string data;
            // data stays null when the URI has no extra-data key.
            NavigationContext.QueryString.TryGetValue(TileHelper.EXTRA_DATA_QUERYSTRING_KEY, out data);
            var actions = new CallbackActions(NavigationService);
            // Task must be present and spell a ValidActions member with matching case, or the
            // indexer or Enum.Parse throws.
            switch ((ValidActions)Enum.Parse(typeof(ValidActions), NavigationContext.QueryString["Task"]))
            {
                case ValidActions.Phone:
                    actions.CheckDataAndPhone(data, Dispatcher);
                    break;
                case ValidActions.SMS:
                    actions.CheckDataAndSMS(data, Dispatcher);
                    break;
                case ValidActions.Web:
                    actions.ParseDataAndStartWeb(data);
                    break;
                case ValidActions.Search:
                    actions.Search(data);
                    break;
                case ValidActions.Camera:
                    actions.TakePhotoAndSave();
                    break;
                case ValidActions.eMail:
                    new EmailComposeTask().Show();
                    break;
                case ValidActions.PostStatus:
                    new ShareStatusTask().Show();
                    break;
                // Any member without a case here opens the main page instead.
                default:
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    break;
            }
        }
    }
}
