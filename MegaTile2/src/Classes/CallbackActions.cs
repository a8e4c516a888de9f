/*
 * Launches phone tasks (call, SMS, browser, search, camera) from a tile's stored data text. The
 * call and SMS methods use the data when it is present. Without data they let the user pick a
 * number or compose a message. The web method falls back to a search when the text won't parse as
 * a URI. The call and camera paths end by throwing ApplicationShouldExitException after their task
 * has been shown, either queued on the dispatcher or from the task's Completed handler.
 */
using System;
using System.Linq;
using System.Windows.Navigation;
using System.Windows.Threading;
using MegaTile2.Models;
using Microsoft.Phone.Tasks;

namespace MegaTile2.Classes
{
    public class CallbackActions
    {
        public CallbackActions(NavigationService navigation)
        {
            Navigation = navigation;
        }

        /// <summary>
        /// Kept for TakePhotoAndSave, which navigates back after a photo is saved.
        /// </summary>
        private NavigationService Navigation { get; set; }

        public void CheckDataAndPhone(string extraData, Dispatcher dispatcher)
        {
            // Without data, the user picks a number and the chooser's callback places the call.
            if (string.IsNullOrEmpty(extraData))
            {
                ChooseNumberAndPhone();
            }
            else
            {
                PhoneChooserResult phoneNumber = extraData.ToPhoneChooserResult();
                PhoneCallTask phoneCall = new PhoneCallTask();
                phoneCall.PhoneNumber = phoneNumber.PhoneNumber;
                phoneCall.DisplayName = phoneNumber.DisplayName;
                phoneCall.Show();

                // Queued with BeginInvoke so the throw runs later on the dispatcher, after Show
                // has returned, rather than inside this method.
                dispatcher.BeginInvoke(delegate
                    {
                        throw new ApplicationShouldExitException();
                    });
            }
        }

        public void CheckDataAndSMS(string extraData, Dispatcher dispatcher)
        {
            if (string.IsNullOrEmpty(extraData))
            {
                SmsComposeTask sms = new SmsComposeTask();
                sms.Show();
            }
            else
            {
                PhoneChooserResult[] results = extraData.ToSMSChooseResult();

                SmsComposeTask sms = new SmsComposeTask();
                // Numbers from all results are joined into one recipient string; for example, two
                // results give "A; B".
                sms.To = string.Join("; ", results.Select(a => a.PhoneNumber));

                sms.Show();
            }
        }

        public void  ChooseNumberAndPhone()
        {
            PhoneNumberChooserTask number = new PhoneNumberChooserTask();
            number.Completed += (s, r) => 
            {
                if (r.TaskResult == TaskResult.OK)
                {
                    PhoneCallTask phoneCall = new PhoneCallTask();
                    phoneCall.PhoneNumber = r.PhoneNumber;
                    phoneCall.DisplayName = r.DisplayName;
                    phoneCall.Show();
                }

                // Thrown whether the user picked a number or cancelled.
                throw new ApplicationShouldExitException();
            };

            number.Show();
        }

        public void ParseDataAndStartWeb(string extraData)
        {
            try
            {
                // UriBuilder accepts text without a scheme by assuming http. Text it cannot parse
                // throws, and any exception sends the same text to Search instead.
                UriBuilder uribuilder = new UriBuilder(extraData);

                WebBrowserTask webTask = new WebBrowserTask();
                webTask.Uri = uribuilder.Uri;
                webTask.Show();
            }
            catch (Exception ex)
            {
                Search(extraData);
            }
        }

        public void Search(string term)
        {
            SearchTask searchTask = new SearchTask();
            searchTask.SearchQuery = term;
            searchTask.Show();
        }

        #region photose

        public void TakePhotoAndSave()
        {
            var task = new CameraCaptureTask();
            task.Completed += (s, r) =>
            {
                if (r.TaskResult == TaskResult.OK)
                {
                    var lib = new Microsoft.Xna.Framework.Media.MediaLibrary();
                    lib.SavePictureToCameraRoll(r.OriginalFileName, r.ChosenPhoto);
                    Navigation.GoBack();
                }

                // Reached for any result, so a cancelled capture also ends here.
                throw new ApplicationShouldExitException();
            };

            task.Show();
        }
        #endregion
    }
}
