/*
 * Main page for placing calls. The user picks a destination number from the phonebook chooser, by
 * typing, or from the favourites and recents lists, then picks a card in a list picker. The call
 * goes out through PhoneCallTask, with the number rewritten by that card's find/replace and
 * pattern rules. The picker index is saved in App.UserSettings under SELECTED_CARD;
 * _fPickerListLoaded gates that saving so the picker's own events during navigation are not
 * stored. Each call moves its number to the top of the recents list, and contact pictures for
 * favourites and recents are loaded by asynchronous contact searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using Microsoft.Phone.UserData;
using Microsoft.Devices;

namespace CallingCardApp
{
    public partial class CardsListPage : PhoneApplicationPage
    {
        #region fields
        /// <summary>
        /// Settings key for the current pane index; the constructor seeds it with 0 on first
        /// launch.
        /// </summary>
        public static String CURRENT_PIVOT = "MF_CurrentPane";
        /// <summary>
        /// Settings key for the card picker index; it is read back as an int and compared against
        /// App.ViewModel.Items.Count to find the card to dial with.
        /// </summary>
        public static String SELECTED_CARD = "RF_SelectedCard";
        /// <summary>
        /// Appended after all card names in the picker, so its index equals Items.Count; that index
        /// maps to no card and the number is dialed unchanged.
        /// </summary>
        public static String DIRECT_DIAL = "<Direct Dial>";

        private Microsoft.Phone.Shell.ApplicationBarIconButton settingsButton;
        /// <summary>
        /// Static so it survives page instances; it stops the phonebook chooser from being shown
        /// again until its Completed handler has cleared it.
        /// </summary>
        private static bool s_phoneTaskCalled = false;

        /// <summary>
        /// Searches for favourite pictures; its completion handler fills each item's picture
        /// stream.
        /// </summary>
        private Microsoft.Phone.UserData.Contacts FaveContacts = new Microsoft.Phone.UserData.Contacts();
        private Microsoft.Phone.UserData.Contacts RecentContacts = new Microsoft.Phone.UserData.Contacts();
        #endregion
        public CardsListPage()
        {
            InitializeComponent();

            // initialize the application bar
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;

            settingsButton = new ApplicationBarIconButton(new Uri("/Images/settings.png",UriKind.Relative));
            settingsButton.Text = "Settings";
            settingsButton.Click += new EventHandler(settingsButton_Click);
            ApplicationBar.Buttons.Add(settingsButton);

            // The chooser task and its Completed handler are created and attached only once per
            // page instance.
            if (_phoneNumberTask == null)
            {
                _phoneNumberTask = new PhoneNumberChooserTask();
                _phoneNumberTask.Completed += new EventHandler<PhoneNumberResult>(_phoneNumberTask_Completed);
            }

            if (_phoneCallTask == null)
            {
                _phoneCallTask = new PhoneCallTask();
            }

            // if this is the first time launching, start on the first pane
            if (!App.UserSettings.Contains(CURRENT_PIVOT))
            {
                // Later code casts this value straight to int, so both keys need a default before
                // the page is first shown.
                App.UserSettings[CURRENT_PIVOT] = 0;
            }

            // store index of selected card
            if (!App.UserSettings.Contains(SELECTED_CARD))
            {
                App.UserSettings[SELECTED_CARD] = 0;
            }
            // Each search passes the view model item as its state, so the completion handler knows
            // which entry gets the picture.
            FaveContacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(FaveContacts_SearchCompleted);
            RecentContacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(RecentContacts_SearchCompleted);
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void SetPickerDialogItemSource()
        {
            // Rebuilt in full on every arrival and after a delete, so the picker order always
            // matches Items, followed by the direct-dial entry.
            App.ViewModel.Cards.Clear();
            foreach (var item in App.ViewModel.Items)
            {
                App.ViewModel.Cards.Add(item.Name);
            }
            App.ViewModel.Cards.Add(DIRECT_DIAL);
        }

        private void addCardButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/EditCardDetails.xaml",UriKind.Relative));
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Saves the current picker index while the loaded flag is still set. The flag is then
            // cleared, so selection events raised on the next arrival are ignored until
            // CardListPicker_Loaded restores the index.
            CardListPicker_SelectionChanged(null, null);
            _fPickerListLoaded = false;

        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = App.ViewModel;

            // Setting this text raises phoneSelectedTextBlock_TextChanged. The text equals
            // NumberChosen, so the stored contact name is kept.
            phoneSelectedTextBlock.Text = App.ViewModel.NumberChosen;
            _NumberChosenChanged();

            if (_phoneCallTask == null)
            {
                _phoneCallTask = new PhoneCallTask();
            }

            SetPickerDialogItemSource();

            // The favourites and recents panels are shown only when their feature is on and the
            // list has at least one entry.
            this.EditB4DialPanel.Visibility = App.ViewModel.IsEditBeforeDialEnabled ? Visibility.Visible : Visibility.Collapsed;
            this.FavesPanel.Visibility = (App.ViewModel.IsFavesEnabled && App.ViewModel.Faves.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.RecentsPanel.Visibility = (App.ViewModel.IsHistoryEnabled && App.ViewModel.Recents.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            
            
            // Called directly after the item source is rebuilt, so the stored card index is
            // reapplied and selection saving turns back on.
            CardListPicker_Loaded(null, null);
        }

        void CallUsingCard(string DisplayName, string PhoneNumber, CardItemViewModel card)
        {
            // An empty number stops here with a prompt. The trial check and the recents list are
            // not touched.
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                MessageBox.Show("Please choose a destination number to call");
                return;
            }
            // A failed trial check blocks this one call; the recents list is not updated.
            if (_TrialCheckFailed()) return;

            try
            {
                // The recents entry is added before Show, so it is recorded even if Show throws
                // below.
                _AddToRecentList(DisplayName, PhoneNumber);
                _phoneCallTask.DisplayName = "";
                // The placeholder names produced by ContactItemViewModel.DisplayName are not
                // passed on as the call's display name.
                if(!String.IsNullOrEmpty(DisplayName) && DisplayName!="<Unnamed>" && DisplayName!="<NoFaveSet>")
                {
                    _phoneCallTask.DisplayName = DisplayName;
                }
                // Find/replace runs first and the pattern is applied to its output. With no card
                // (the direct-dial entry), the number is dialed as entered.
                _phoneCallTask.PhoneNumber = (card!=null)? card.ApplyPatternToNumber(card.ApplyFindRepToNumber(PhoneNumber)) : PhoneNumber;
                _phoneCallTask.Show();
            }
            catch (System.InvalidOperationException e)
            {
                // A failure to show the call task is only logged. The caller gets no error and the
                // recents change stays.
                System.Console.WriteLine("InvalidOperationException from Show: {0}", e);
            }
    
        }

        private bool _TrialCheckFailed()
        {
            // Only trial mode is checked; a full licence always passes.
            if (App.ViewModel.IsTrial)
            {
                DateTime firstuseDate;
                int numDaysFirstUsed;
                // On the first call the current date is stored as a string, the 7-day notice is
                // shown, and the call goes ahead.
                if (!App.UserSettings.Contains("FirstUseDate"))
                {
                    App.UserSettings["FirstUseDate"] = DateTime.Today.ToString();
                    MessageBox.Show("Trial mode expires in " + 7.ToString() + " days.");
                }
                else if (DateTime.TryParse((string)App.UserSettings["FirstUseDate"], out firstuseDate))
                {
                    // Whole days since first use. For example, 8 days is more than 7, so every
                    // call is blocked with the buy prompt; 6 days blocks one call with the
                    // one-time warning, and later calls on day 6 or 7 pass.
                    numDaysFirstUsed = DateTime.Today.Subtract(firstuseDate).Days;
                    if (numDaysFirstUsed > 7)
                    {
                        _LaunchMarketplace("Launch marketplace to buy?", "Trial Expired");
                        return true;
                    }
                    else if (numDaysFirstUsed > 5 && !App.UserSettings.Contains("TrialAboutToExpireWarned"))
                    {
                        // The flag is set before prompting, so the warning appears only once even
                        // though it blocks that call.
                        App.UserSettings["TrialAboutToExpireWarned"] = true;
                        _LaunchMarketplace("Trial is about to expire in " + (7 - numDaysFirstUsed).ToString() + " days. Launch marketplace to buy?", "Reminder");
                        return true;
                    }

                }
            }
            // Reached when not in trial, on the first use, within 5 days, after the one-time
            // warning, or when the stored date does not parse.
            return false;
        }

        private void _LaunchMarketplace(String messageText, String caption)
        {
            // The marketplace task opens only if the user confirms; either way the caller has
            // already decided whether to block.
            var result = MessageBox.Show(messageText, caption, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
                marketPlaceDetailTask.Show();
            }
        }

        private void _AddToRecentList(string displayName, string phoneNumber)
        {

            ContactItemViewModel recent = null;
            ContactItemViewModel itemToClone = null;
            // Only the first entry with the same number is handled. It is cloned, removed, and
            // reinserted at the top with its old name, so a repeat call moves it instead of
            // duplicating it.
            foreach (var item in App.ViewModel.Recents)
            {
                if (item.PhoneNumber == phoneNumber)
                {
                    itemToClone = item;
                    recent = item.Clone();
                    break;                            
                }
            }
            if (recent != null)
            {
                App.ViewModel.Recents.Remove(itemToClone);
            }
            else
            {
                recent = new ContactItemViewModel();
                recent.PhoneNumber = phoneNumber;
                recent.Name = displayName;
                // A new entry takes the caller's name, but a favourite with the same number
                // overrides it; if several match, the last one wins.
                foreach (var item in App.ViewModel.Faves)
                {
                    if (item.PhoneNumber == phoneNumber)
                    {
                        recent.Name = item.Name;
                    }
                }
            }
            // When the list is already at Settings.MAX_RECENTS, the oldest (last) entry is dropped
            // before the new one is inserted at index 0.
            if (App.ViewModel.Recents.Count == Settings.MAX_RECENTS)
            {
                App.ViewModel.Recents.RemoveAt(Settings.MAX_RECENTS - 1);
            }
            App.ViewModel.Recents.Insert(0, recent);
            // Starts picture searches for all recents again, including the entry just inserted.
            RecentsListBox_Loaded(null, null);

        }

        private CardItemViewModel selectedCard;
        private void CardChosen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the tap handled so it does not go on to other handlers. The tapped card is
            // used directly instead of the stored picker index.
            e.Handled = true;
            this.selectedCard = (CardItemViewModel)((FrameworkElement)sender).DataContext;
            CallUsingCard(App.ViewModel.DisplayName, App.ViewModel.NumberChosen, this.selectedCard);
        }

        private void buttonEditCard_Click(object sender, RoutedEventArgs e)
        {
            App.CardToEdit = (CardItemViewModel)((FrameworkElement)sender).DataContext;
            NavigationService.Navigate(new Uri("/EditCardDetails.xaml", UriKind.Relative));
        }

        private void DeleteImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.selectedCard = (CardItemViewModel)((FrameworkElement)sender).DataContext;
            var result = MessageBox.Show("Are you sure you want to delete this card?", selectedCard.Name, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // The index is taken before removal because KeepChosenCardAfterDelete compares it
                // with the stored picker index.
                int deletedIndex = App.ViewModel.Items.IndexOf(this.selectedCard);
                App.ViewModel.Items.Remove(this.selectedCard);
                // Card ids are renumbered from 1 in list order; for example, deleting the second
                // of ids 1, 2, 3 leaves 1, 2.
                for (int x = 0; x < App.ViewModel.Items.Count; x++)
                {
                    App.ViewModel.Items[x].Id = x+1;
                }
                // The picker is rebuilt as on arrival.
                KeepChosenCardAfterDelete(deletedIndex);
                // Clearing the flag first keeps the picker events raised by the source rebuild
                // from overwriting the stored index; CardListPicker_Loaded then reapplies it.
                _fPickerListLoaded = false;
                SetPickerDialogItemSource();
                CardListPicker_Loaded(null, null);
            }
        }

        /// <summary>
        /// The stored card index follows the chosen card when a card before it is deleted.
        /// </summary>
        public static void KeepChosenCardAfterDelete(int deletedIndex)
        {
            // For example, stored index 2 and deleted index 0 gives 1. Deleting the chosen card
            // itself keeps the index, which then points at the next card, or at the direct-dial
            // entry if the deleted card was last.
            if (deletedIndex < (int)App.UserSettings[SELECTED_CARD])
            {
                App.UserSettings[SELECTED_CARD] = (int)App.UserSettings[SELECTED_CARD] - 1;
            }
        }

        private void buttonPhonebook_Click(object sender, RoutedEventArgs e)
        {
            if (!s_phoneTaskCalled)
            {
                _phoneNumberTask.Show();
                s_phoneTaskCalled = true;
            }
        }

        void _phoneNumberTask_Completed(object sender, PhoneNumberResult e)
        {
            // Cleared before any early return so the chooser can be opened again after Back or an
            // error.
            s_phoneTaskCalled = false;
            // result may be null if the user pressed the Back key
            if (null == e)
            {
                return;
            }

            // the error property will have a value if an exception occurred
            if (null != e.Error)
            {
                // rethrow the exception
                throw e.Error;
            }

            if (TaskResult.OK == e.TaskResult)
            {
                // The chosen name is stored along with the number and is used as the call's
                // display name.
                App.ViewModel.NumberChosen = e.PhoneNumber;
                App.ViewModel.DisplayName = e.DisplayName;

                phoneSelectedTextBlock.Text = App.ViewModel.NumberChosen;

                // Without edit-before-dial, the call goes out at once using the card stored in the
                // picker settings.
                if (!App.ViewModel.IsEditBeforeDialEnabled)
                {
                    CallButton_Click(null, null);
                }
   
            }    
        }

        private PhoneNumberChooserTask _phoneNumberTask;
        private PhoneCallTask _phoneCallTask;

        private void buttonAddCard_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/EditCardDetails.xaml", UriKind.Relative));
        }

        private void phoneSelectedTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing a number clears the contact name, since it may no longer match the number.
            // The event also follows the chooser setting the box to the number just chosen, which
            // keeps its name.
            if (phoneSelectedTextBlock.Text.Trim() != App.ViewModel.NumberChosen)
            {
                App.ViewModel.DisplayName = "";
            }
            App.ViewModel.NumberChosen = phoneSelectedTextBlock.Text.Trim();
            _NumberChosenChanged();
        }

        private void _NumberChosenChanged()
        {
            // The number text uses the accent colour once a number is chosen and the normal
            // foreground colour otherwise.
            phoneSelectedText.Foreground = string.IsNullOrEmpty(App.ViewModel.NumberChosen) ? 
                new SolidColorBrush((Color)this.Resources["PhoneForegroundColor"]) : new SolidColorBrush((Color)this.Resources["PhoneAccentColor"]);
            // With no number, the call button is dimmed to CardItemViewModel.S_NONUMBER_OPACITY
            // and disabled.
            this.CallButton.Opacity = string.IsNullOrEmpty(App.ViewModel.NumberChosen) ? CardItemViewModel.S_NONUMBER_OPACITY : 1;
            this.CallButton.IsEnabled = !string.IsNullOrEmpty(App.ViewModel.NumberChosen);
        

            this.LocalTZText.Text="";
            // Local time is looked up only for numbers in "+" international form and once the
            // area-code lookup is initialized; otherwise the text stays empty and the panel
            // collapses.
            if (App.ViewModel.NumberChosen.StartsWith("+") && App.AREACODE_TZ.IsInitialized())
            {
                var timezones = App.AREACODE_TZ.GetIDDCodeInfoAtAreaCode(App.ViewModel.NumberChosen);
                this.LocalTZText.Text = App.AREACODE_TZ.GetTimeFriendlyText(timezones);
            }
            this.LocalTZTextPanel.Visibility = String.IsNullOrEmpty(this.LocalTZText.Text) ? Visibility.Collapsed : Visibility.Visible;

        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Resetting SelectedIndex below raises this event again with no selected item, and
            // this check skips that second pass.
            if (listBox.SelectedItem != null)
            {
                ContactItemViewModel item = listBox.SelectedItem as ContactItemViewModel;
                if (!String.IsNullOrEmpty(item.PhoneNumber))
                {
                    // Calls from the lists use the card stored in settings; an index at or past
                    // Items.Count (the direct-dial entry) means no card.
                    var selectedCardIndex = (int)App.UserSettings[SELECTED_CARD];
                    var card = (selectedCardIndex < App.ViewModel.Items.Count) ? App.ViewModel.Items[selectedCardIndex] : null;
                    CallUsingCard(item.Name, item.PhoneNumber, card);
                }
                // Clearing the selection lets the same entry be tapped again to call it a second
                // time.
                listBox.SelectedIndex = -1;
            }
        }

        private void buttonFavorites_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void CardListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // the listpicker raises selectionchanged before it is loaded after navigation
            if (_fPickerListLoaded)
            {
                // Saved only between CardListPicker_Loaded and the next navigation away.
                App.UserSettings[SELECTED_CARD] = CardListPicker.SelectedIndex;
            }
        }

        /// <summary>
        /// True once the stored index has been applied to the picker; while false, picker selection
        /// changes are not saved.
        /// </summary>
        private bool _fPickerListLoaded = false;

        private void CardListPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // get selectedindex
            var selectedCardIndex = (int)App.UserSettings[SELECTED_CARD];
            // An out-of-range stored index is not applied, and the picker keeps whatever selection
            // it already has.
            if (selectedCardIndex < CardListPicker.Items.Count)
            {
                CardListPicker.SelectedIndex = selectedCardIndex;
            }

            _fPickerListLoaded = true;
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedCardIndex = (int)App.UserSettings[SELECTED_CARD];
            // Same lookup as in ListBox_SelectionChanged; the direct-dial index gives a null card,
            // so the number is dialed unchanged.
            var card = (selectedCardIndex < App.ViewModel.Items.Count) ? App.ViewModel.Items[selectedCardIndex] : null;
            CallUsingCard(App.ViewModel.DisplayName, App.ViewModel.NumberChosen, card);
        }

        private void FavesListBox_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in App.ViewModel.Faves)
            {
                if (!String.IsNullOrEmpty(item.PhoneNumber))
                {
                            // One asynchronous phone-number search per favourite with a number.
                            // Results come back through FaveContacts_SearchCompleted.
                            FaveContacts.SearchAsync(item.PhoneNumber,FilterKind.PhoneNumber,item);
                }
            }

        }

        void FaveContacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            try
            {
                var favevm = e.State as ContactItemViewModel;
                foreach (var contact in e.Results)
                {
                    // A single result is taken as the match; with several, the first whose display
                    // name matches the favourite is taken.
                    if (e.Results.Count() == 1 || contact.DisplayName == favevm.DisplayName)
                    {
                        // Setting the stream raises a Picture change, so the bound image
                        // refreshes. Any exception during matching is swallowed and the item keeps
                        // its old picture.
                        favevm.PicStream = contact.GetPicture();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void RecentsListBox_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in App.ViewModel.Recents)
            {
                if (!String.IsNullOrEmpty(item.PhoneNumber))
                {
                    // These searches run on FaveContacts, so their results are handled by
                    // FaveContacts_SearchCompleted.
                    FaveContacts.SearchAsync(item.PhoneNumber, FilterKind.PhoneNumber, item);
                }
            }
        }

        void RecentContacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            // Results for recents are matched exactly as for favourites.
            FaveContacts_SearchCompleted(sender, e);
        }

    }
}
