/*
 * Lets the user pick one tile action with radio buttons and collects that action's data: a phone
 * contact, a list of SMS recipients, a URL or a search term. Every change is reported through
 * ActionChanged as the action plus a data string. Init loads an existing Tile. After that, radio
 * changes set ChosenAction, whose change callback raises the event with GetExtraData. The contact
 * choosers set dependency properties whose callbacks also raise the event. Contacts are encoded in
 * PhoneChooserResult's "name\nnumber" form, and SMS recipients are joined with "; ". A 500 ms
 * timer blocks a second chooser launch while one is opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Coding4Fun.Phone.Controls;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone.Tasks;

namespace MegaTile2.Controls
{
    public partial class ActionChoiceControl : UserControl
    {
        /// <summary>
        /// The change callback raises ActionChanged for the new action, with that action's data
        /// string from GetExtraData. Like every dependency property callback, it runs only when the
        /// value actually changes.
        /// </summary>
        public static readonly DependencyProperty ChosenActionProperty = DependencyProperty.Register("ChosenAction",
                                                                                                     typeof(
                                                                                                         ValidActions),
                                                                                                     typeof(
                                                                                                         ActionChoiceControl
                                                                                                         ),
                                                                                                     new PropertyMetadata
                                                                                                         (ChosenAction_Changed
                                                                                                         ));

        /// <summary>
        /// Each change runs ValidateUrl and stores the result in IsValid.
        /// </summary>
        public static readonly DependencyProperty BrowserUrlProperty =
            DependencyProperty.Register("BrowserUrl",
                                        typeof(string),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(OnBrowserUrlChanged));

        /// <summary>
        /// Starts false. A URL change sets it, and Init sets it to true.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid",
                                                                                                typeof(bool),
                                                                                                typeof(
                                                                                                    ActionChoiceControl),
                                                                                                new PropertyMetadata(false));

        public static readonly DependencyProperty SearchTermProperty =
            DependencyProperty.Register("SearchTerm",
                                        typeof(string),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty BrowserUrlReadOnlyProperty =
            DependencyProperty.Register("BrowserUrlReadOnly",
                                        typeof(bool),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty StatusSearchTermReadOnlyProperty =
            DependencyProperty.Register("StatusSearchTermReadOnly",
                                        typeof(bool),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(false));

        /// <summary>
        /// The change callback raises ActionChanged with the contact's "name\nnumber" text, or an
        /// empty string when the contact is null.
        /// </summary>
        public static readonly DependencyProperty ContactToPhoneProperty =
            DependencyProperty.Register("ContactToPhone",
                                        typeof(PhoneChooserResult),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(ContactToPhone_Changed));

        /// <summary>
        /// The list of SMS recipients.
        /// </summary>
        public static readonly DependencyProperty ContactToSMSProperty = DependencyProperty.Register("ContactToSMS",
                                                                                                     typeof(
                                                                                                         List
                                                                                                         <PhoneChooserResult
                                                                                                         >),
                                                                                                     typeof(
                                                                                                         ActionChoiceControl
                                                                                                         ),
                                                                                                     new PropertyMetadata
                                                                                                         (ContactToSMS_Changed
                                                                                                         ));

        /// <summary>
        /// Holds only the recipients' names joined with "; ". OnSMSGroupChanged refreshes it.
        /// </summary>
        public static readonly DependencyProperty DisplaySMSProperty =
            DependencyProperty.Register("DisplaySMS",
                                        typeof(string),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Set to true when either contact chooser is launched.
        /// </summary>
        public static readonly DependencyProperty ChoosingUserProperty =
            DependencyProperty.Register("ChoosingUser",
                                        typeof(bool),
                                        typeof(ActionChoiceControl),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Clears InNavigation 500 ms after a chooser launch and then stops itself, so taps during
        /// that window do not open another chooser.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer =
            new System.Windows.Threading.DispatcherTimer();

        public ActionChoiceControl()
        {
            InitializeComponent();
            // Each instance gets its own list. The SMS code adds to it and clears it in place, and
            // in-place edits do not fire ContactToSMS_Changed. During construction ActionChanged
            // has no subscribers yet, so the callback only resets DisplaySMS.
            ContactToSMS = new List<PhoneChooserResult>();
            // Makes the control its own binding source, so XAML bindings resolve to the properties
            // below.
            DataContext = this;
            // Both text boxes start read-only until Web or Search is chosen.
            BrowserUrlReadOnly = true;
            StatusSearchTermReadOnly = true;

            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
            dispatcherTimer.Tick += (sender, e) =>
                                    {
                                        InNavigation = false;
                                        dispatcherTimer.Stop();
                                    };
        }

        public ActionChoiceControl(Tile model)
            : this()
        {
            Init(model);
        }

        /// <summary>
        /// Loads a tile's action into the control. The tile's NoDisplayText is set while the
        /// action's data is loaded, and the end of Init puts back the value it had on entry. Each
        /// change below raises ActionChanged.
        /// </summary>
        public void Init(Tile model)
        {
            // Both clear buttons are hidden first and shown again only for a loaded action that
            // has contact data.
            ClearSMSButton.Visibility = ClearPhoneButton.Visibility = Visibility.Collapsed;
            bool origDisplayText = model.NoDisplayText;
            switch (model.Action)
            {
                case ValidActions.Camera:
                    // Raises ActionChanged only if the stored action differs from the current
                    // value.
                    ChosenAction = model.Action;
                    cameraRadio.IsChecked = true;
                    break;
                case ValidActions.eMail:
                    ChosenAction = model.Action;
                    emailRadio.IsChecked = true;
                    break;
                case ValidActions.None:
                    ChosenAction = model.Action;
                    noActionRadio.IsChecked = true;
                    break;
                case ValidActions.Phone:
                    model.NoDisplayText = true;
                    if (!string.IsNullOrEmpty(model.Data))
                    {
                        // For example, Data "Ann\n555" gives DisplayName "Ann" and PhoneNumber
                        // "555". Data without a newline gives null.
                        ContactToPhone = model.Data.ToPhoneChooserResult();
                        ClearPhoneButton.Visibility = Visibility.Visible;
                    }
                    ChosenAction = model.Action;
                    // This interim value is replaced at the end of Init by the value saved on
                    // entry.
                    model.NoDisplayText = false;
                    phoneRadio.IsChecked = true;
                    break;
                case ValidActions.PostStatus:
                    ChosenAction = model.Action;
                    statusRadio.IsChecked = true;
                    break;
                case ValidActions.SMS:
                    model.NoDisplayText = true;
                    ChosenAction = model.Action;
                    // Null Data is treated as empty, which yields an empty array. For example,
                    // "Ann\n555; Bob\n777" yields two contacts.
                    PhoneChooserResult[] result = (model.Data ?? string.Empty).ToSMSChooseResult();
                    if ((result != null) && result.Any())
                    {
                        // AddRange changes the list in place without firing the property callback.
                        // The explicit OnSMSGroupChanged call is therefore needed to refresh
                        // DisplaySMS and raise ActionChanged.
                        ContactToSMS.AddRange(result);
                        OnSMSGroupChanged(ContactToSMS);
                    }
                    model.NoDisplayText = false;
                    smsRadio.IsChecked = true;
                    if ((ContactToSMS != null) && ContactToSMS.Any())
                    {
                        ClearSMSButton.Visibility = Visibility.Visible;
                    }
                    break;
                case ValidActions.Web:
                    model.NoDisplayText = true;
                    ChosenAction = model.Action;
                    // Setting the URL runs ValidateUrl through OnBrowserUrlChanged. The final line
                    // of Init then sets IsValid to true.
                    BrowserUrl = model.Data;
                    // Opens the URL box for editing when the loaded action is Web.
                    BrowserUrlReadOnly = false;
                    model.NoDisplayText = false;
                    webRadio.IsChecked = true;
                    break;
                case ValidActions.Search:
                    model.NoDisplayText = true;
                    ChosenAction = model.Action;
                    SearchTerm = model.Data;
                    // Opens the search box for editing when the loaded action is Search.
                    StatusSearchTermReadOnly = false;
                    model.NoDisplayText = false;
                    searchradio.IsChecked = true;
                    break;
            }
            // Whatever the branch, the tile leaves Init with the NoDisplayText value it had on
            // entry.
            model.NoDisplayText = origDisplayText;
            IsValid = true;
        }


        public ValidActions ChosenAction
        {
            get { return (ValidActions)GetValue(ChosenActionProperty); }
            set { SetValue(ChosenActionProperty, value); }
        }

        // Use this event handler to do something when the ChosenAction changes
        private static void ChosenAction_Changed(object sender, DependencyPropertyChangedEventArgs args)
        {
            var target = (ActionChoiceControl)sender;
            // The new value comes boxed, so it is cast back to the enum before the instance
            // handler runs.
            target.OnChosenActionChanged((ValidActions)args.NewValue);
        }

        private void OnChosenActionChanged(ValidActions newAction)
        {
            // For example, Phone with contact Ann/555 reports the data "Ann\n555", and Camera
            // reports an empty string.
            OnActionChanged(new ActionChangedEventArgs(newAction, GetExtraData()));
        }

        public string BrowserUrl
        {
            get { return ((string)GetValue(BrowserUrlProperty)); }
            set { SetValue(BrowserUrlProperty, value); }
        }

        public bool IsValid
        {
            get { return ((bool)GetValue(IsValidProperty)); }
            set { SetValue(IsValidProperty, value); }
        }

        public string SearchTerm
        {
            get { return ((string)GetValue(SearchTermProperty)); }
            set { SetValue(SearchTermProperty, value); }
        }

        public bool BrowserUrlReadOnly
        {
            get { return ((bool)GetValue(BrowserUrlReadOnlyProperty)); }
            set { SetValue(BrowserUrlReadOnlyProperty, value); }
        }

        public bool StatusSearchTermReadOnly
        {
            get { return ((bool)GetValue(StatusSearchTermReadOnlyProperty)); }
            set { SetValue(StatusSearchTermReadOnlyProperty, value); }
        }

        public bool InTrailMode
        {
            get
            {
                // Read on every access, so it reflects App.IsTrial at call time. IsNotInTrialMode
                // is its inverse.
                return App.IsTrial;
            }
        }

        public bool IsNotInTrialMode
        {
            get
            {
                return App.IsTrial == false;
            }
        }

        public PhoneChooserResult ContactToPhone
        {
            get { return (PhoneChooserResult)GetValue(ContactToPhoneProperty); }
            set { SetValue(ContactToPhoneProperty, value); }
        }

        // Use this event handler to do something when the ContactToPhone changes
        private static void ContactToPhone_Changed(object sender, DependencyPropertyChangedEventArgs args)
        {
            var target = (ActionChoiceControl)sender;
            target.OnContactChanged((PhoneChooserResult)args.NewValue);
        }

        private void OnContactChanged(PhoneChooserResult newContact)
        {
            // The event keeps the current ChosenAction. A cleared contact reports an empty string
            // rather than null.
            OnActionChanged(new ActionChangedEventArgs(ChosenAction,
                                                       newContact == null ? string.Empty : newContact.ToString()));
        }


        /// <summary>
        /// Assigning a new list fires ContactToSMS_Changed. Add, AddRange and Clear on the existing
        /// list do not, so the callers below call OnSMSGroupChanged themselves.
        /// </summary>
        public List<PhoneChooserResult> ContactToSMS
        {
            get { return (List<PhoneChooserResult>)GetValue(ContactToSMSProperty); }
            set { SetValue(ContactToSMSProperty, value); }
        }

        // Use this event handler to do something when the ContactToSMS changes
        private static void ContactToSMS_Changed(object sender, DependencyPropertyChangedEventArgs args)
        {
            var target = (ActionChoiceControl)sender;
            // Passes the newly assigned list on, so DisplaySMS and listeners see its contents.
            target.OnSMSGroupChanged((List<PhoneChooserResult>)args.NewValue);
        }

        private void OnSMSGroupChanged(List<PhoneChooserResult> newRecipients)
        {
            // For example, [Ann/555, Bob/777] gives "Ann; Bob".
            DisplaySMS = string.Join("; ", newRecipients.Select(a => a.DisplayName));

            // The same list gives the data "Ann\n555; Bob\n777". ToSMSChooseResult splits this on
            // ';' and trims the space to rebuild the contacts.
            string result = string.Join("; ", newRecipients.Select(a => a.ToString()));
            OnActionChanged(new ActionChangedEventArgs(ChosenAction, result));
        }

        public string DisplaySMS
        {
            get { return ((string)GetValue(DisplaySMSProperty)); }
            set { SetValue(DisplaySMSProperty, value); }
        }

        // Tracks whether the contact chooser is being used
        public bool ChoosingUser
        {
            get { return ((bool)GetValue(ChoosingUserProperty)); }
            set { SetValue(ChoosingUserProperty, value); }
        }

        /// <summary>
        /// True from a chooser launch until the timer's first tick.
        /// </summary>
        private bool InNavigation { get; set; }

        private void radioButton_Changed(object sender, RoutedEventArgs e)
        {
            // Clear buttons and text boxes are reset first, and then only those for the checked
            // radio are enabled again. The radios are tested in a fixed order, and the first
            // checked one decides the action.
            ClearSMSButton.Visibility = ClearPhoneButton.Visibility = Visibility.Collapsed;
            BrowserUrlReadOnly = true;
            StatusSearchTermReadOnly = true;
            if (noActionRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.None;
            }
            else if (phoneRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.Phone;

                // The clear button appears only when a contact is already stored.
                if (ContactToPhone != null)
                {
                    ClearPhoneButton.Visibility = Visibility.Visible;
                }
            }
            else if (smsRadio.IsChecked.Value)
            {
                // The SMS clear button appears only when at least one recipient is stored.
                if ((ContactToSMS != null) && ContactToSMS.Any())
                {
                    ClearSMSButton.Visibility = Visibility.Visible;
                }
                ChosenAction = ValidActions.SMS;
            }
            else if (cameraRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.Camera;
            }
            else if (statusRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.PostStatus;
            }
            else if (webRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.Web;

                // In trial mode Web can still be chosen, but its URL box stays read-only. The same
                // rule applies to Search below.
                if (IsNotInTrialMode)
                {
                    BrowserUrlReadOnly = false;
                }
            }
            else if (searchradio.IsChecked.Value)
            {
                ChosenAction = ValidActions.Search;
                if (IsNotInTrialMode)
                {
                    StatusSearchTermReadOnly = false;
                }
            }
            else if (emailRadio.IsChecked.Value)
            {
                ChosenAction = ValidActions.eMail;
            }
        }

        /// <summary>
        /// Returns the text for Search and Web, which may be null if never set. Phone returns
        /// "name\nnumber", and SMS returns the contacts joined with "; ". Every other action
        /// returns an empty string.
        /// </summary>
        public string GetExtraData(bool forDisplay = false)
        {
            switch (ChosenAction)
            {
                case ValidActions.Search:
                    return SearchTerm;
                case ValidActions.Web:
                    return BrowserUrl;
                case ValidActions.Phone:
                    if (ContactToPhone == null)
                    {
                        return string.Empty;
                    }
                    return ContactToPhone.ToString();
                case ValidActions.SMS:
                    if (ContactToSMS == null)
                    {
                        return string.Empty;
                    }
                    // An empty recipient list joins to an empty string.
                    return string.Join("; ", ContactToSMS.Select(a => a.ToString()));
                default:
                    return string.Empty;
            }
        }

        private static void OnBrowserUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (ActionChoiceControl)d;
            // Runs on every URL change, including loads from Init.
            bool result = ValidateUrl((string)e.NewValue);
            target.IsValid = result;
        }

        private static bool ValidateUrl(string url)
        {
            // A null or empty URL counts as valid.
            if (string.IsNullOrEmpty(url))
            {
                return true;
            }
            try
            {
                // A URL is valid exactly when the UriBuilder constructor accepts it without
                // throwing.
                new UriBuilder(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Update Choice when url textbox is tapped
        private void browserUrl_Tap(object sender, GestureEventArgs e)
        {
            // Tapping does nothing in trial mode or when Web is already chosen. Otherwise it
            // unlocks the box directly and checks the Web radio.
            if ((webRadio.IsChecked.GetValueOrDefault() == false) && (App.IsTrial == false))
            {
                browserUrl.IsReadOnly = false;
                webRadio.IsChecked = true;
            }
        }

        // Update Choice when the search term textbox is tapped
        private void searchTerm_Tap(object sender, GestureEventArgs e)
        {
            // Tapping does nothing in trial mode or when Search is already chosen. Otherwise it
            // unlocks the box directly and checks the Search radio.
            if ((searchradio.IsChecked.GetValueOrDefault() == false) && (App.IsTrial == false))
            {
                searchTerm.IsReadOnly = false;
                searchradio.IsChecked = true;
            }
        }

        private void chooseContact_Tap(object sender, GestureEventArgs e)
        {
            // InNavigation blocks a second chooser until the timer clears it 500 ms later.
            if (InNavigation == false)
            {
                // Phone is selected before the chooser opens, so the action matches the contact
                // that comes back.
                phoneRadio.IsChecked = true;
                ChoosingUser = true;
                var contactTask = new PhoneNumberChooserTask();
                // Each tap creates a new task and attaches this handler to it.
                contactTask.Completed += phoneNumberChooser_Completed;
                InNavigation = true;
                dispatcherTimer.Start();
                contactTask.Show();
            }
        }

        private void chooseSMS_Tap(object sender, GestureEventArgs e)
        {
            if (InNavigation == false)
            {
                // SMS is selected before the chooser opens, so the action matches the recipient
                // that comes back.
                smsRadio.IsChecked = true;
                ChoosingUser = true;
                var contactTask = new PhoneNumberChooserTask();
                contactTask.Completed += smsChooser_Completed;
                InNavigation = true;
                dispatcherTimer.Start();
                contactTask.Show();
            }
        }

        private void smsChooser_Completed(object sender, PhoneNumberResult e)
        {
            // A cancelled or failed choice leaves the recipient list unchanged.
            if (e.TaskResult == TaskResult.OK)
            {
                var contact = new PhoneChooserResult(e.DisplayName, e.PhoneNumber);
                // Contains uses Equals on both name and number, so picking the same contact twice
                // adds it only once.
                if (ContactToSMS.Contains(contact) == false)
                {
                    ContactToSMS.Add(contact);
                }
                // Needed because Add edits the list in place. It still runs when a duplicate was
                // skipped, so ActionChanged fires either way.
                OnSMSGroupChanged(ContactToSMS);
                ClearSMSButton.Visibility = Visibility.Visible;
            }
        }

        // Grab the phone number and name and concatenate them for use
        private void phoneNumberChooser_Completed(object sender, PhoneNumberResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Assigning the property fires ContactToPhone_Changed, which raises ActionChanged
                // with the contact's text.
                ContactToPhone = new PhoneChooserResult(e.DisplayName, e.PhoneNumber);
                ClearPhoneButton.Visibility = Visibility.Visible;
            }
        }

        // Update where we're going
        private void browserUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reports the live text on each edit, read from the TextBox rather than from
            // BrowserUrl.
            var current = ((TextBox)sender).Text;
            OnActionChanged(new ActionChangedEventArgs(ChosenAction, current));
        }

        // Update how we'll search via Status
        private void searchTerm_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reports the live search text on each edit, read from the TextBox rather than from
            // SearchTerm.
            var current = ((TextBox)sender).Text;
            OnActionChanged(new ActionChangedEventArgs(ChosenAction, current));
        }

        #region clear phone info event handlers
        private void ClearPhoneButton_Tap(object sender, GestureEventArgs e)
        {
            // The contact is removed only if the user confirms. Cancel leaves everything as it
            // was.
            var prompt = new MessagePrompt
                         {
                             Title = "Are you sure?",
                             Message = "Are you sure you want to remove the contact to phone action?",
                             IsCancelVisible = true
                         };

            prompt.Completed += (s, popupResult) =>
                                {
                                    if (popupResult.PopUpResult == PopUpResult.Ok)
                                    {
                                        // Setting null fires ContactToPhone_Changed, which reports
                                        // empty data for the current action.
                                        ContactToPhone = null;
                                        ClearPhoneButton.Visibility = Visibility.Collapsed;
                                    }
                                };

            prompt.Show();
            // Marks the tap handled so it does not bubble up to parent elements.
            e.Handled = true;
        }

        private void ClearSMSButton_Tap(object sender, GestureEventArgs e)
        {
            var prompt = new MessagePrompt
                         {
                             Title = "Are you sure?",
                             Message = "Are you sure you want to remove all the contacts for this SMS action?",
                             IsCancelVisible = true
                         };

            prompt.Completed += (s, popupResult) =>
                                {
                                    if (popupResult.PopUpResult == PopUpResult.Ok)
                                    {
                                        DisplaySMS = string.Empty;
                                        // Clear empties the list in place without firing the
                                        // property callback, so OnSMSGroupChanged is called next
                                        // to report the empty list.
                                        ContactToSMS.Clear();
                                        OnSMSGroupChanged(ContactToSMS);
                                        ClearSMSButton.Visibility = Visibility.Collapsed;
                                    }
                                };

            prompt.Show();
            // Marks the tap handled so it does not bubble up to parent elements.
            e.Handled = true;
        }
        #endregion

        public event ActionChangedEventHandler ActionChanged;

        public delegate void ActionChangedEventHandler(object sender, ActionChangedEventArgs e);

        protected virtual void OnActionChanged(ActionChangedEventArgs e)
        {
            // With no subscribers the change is dropped. Otherwise every handler gets this control
            // as sender.
            if (ActionChanged != null)
            {
                ActionChanged(this, e);
            }
        }
    }
}
