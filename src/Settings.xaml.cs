/*
 * Settings page with a cards pane, a recents pane and a favorites pane. The pivot index, the
 * edit-mode flag and the favorite slot waiting for a contact are kept in App.UserSettings under
 * the keys below, so the page state can be restored in OnNavigatedTo. Each pivot change saves the
 * index, rebuilds the application bar for that pane and leaves edit mode. Favorites are a fixed
 * row of MAX_FAVES slots in App.ViewModel.Faves. Deleting clears a slot, and _RemoveEmptyFaves
 * moves filled slots forward, so entries are never removed from the row. Recents are edited by
 * removing entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using System.Windows.Threading;

namespace CallingCardApp
{
    public partial class Settings : PhoneApplicationPage
    {
        /// <summary>
        /// Keys into App.UserSettings, which this page and App share.
        /// </summary>
        public static String CURRENT_PIVOT = "S_CurrentPane";
        public static String EDIT_MODE = "S_EditMode";
        public static String SELECTED_FAVE = "S_SelectedFave";
        public static String ENABLE_EDITB4DIAL = "S_EnableEditB4Dial";
        public static String ENABLE_HISTORY = "S_EnableHistory";
        public static String ENABLE_FAVES = "S_EnableFaves";

        /// <summary>
        /// Compared against RecentsAndFavesPivot.SelectedIndex, so they follow the order of the
        /// pivot items.
        /// </summary>
        public static int CARDS_PIVOT = 0;
        public static int RECENTS_PIVOT = 1;
        public static int FAVES_PIVOT = 2;

        public static int MAX_RECENTS = 30;
        /// <summary>
        /// Favorites loops index Faves[0] to Faves[MAX_FAVES - 1] directly, so Faves must hold at
        /// least this many entries. App.LoadSettings adds that many empty contacts when no saved
        /// file exists.
        /// </summary>
        public static int MAX_FAVES = 10;

        /// <summary>
        /// Recreated by _InitAppBar each time the recents or favorites pane is shown, and null
        /// until then. editButton_Click and _OnDone dereference them.
        /// </summary>
        private ApplicationBarIconButton addButton;
        private ApplicationBarIconButton editButton;
        private ApplicationBarIconButton doneButton;

        /// <summary>
        /// Created once by GetPhoneNumberTask, so its Completed handler is attached only once.
        /// </summary>
        private PhoneNumberChooserTask _phoneNumberTask;

        /// <summary>
        /// Static, so it is shared by every Settings instance. Set when the chooser is shown and
        /// cleared when it completes. It blocks a second Show and stops OnNavigatingFrom from
        /// compacting favorites while a slot waits for its contact.
        /// </summary>
        private static bool s_phoneTaskCalled = false;

        public Settings()
        {
            InitializeComponent();

            // The bar starts with no buttons; _InitAppBar fills it according to the selected pane.
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;
            this.ApplicationBar.IsMenuEnabled = true;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!App.UserSettings.Contains(CURRENT_PIVOT))
            {
                App.UserSettings[CURRENT_PIVOT] = CARDS_PIVOT;
            }
            // This restores the last pivot. Setting SelectedIndex can raise
            // Pivot_SelectionChanged, which rebuilds the app bar buttons and clears the edit mode
            // flag, so the flag is read first.
            bool editMode = App.UserSettings.Contains(EDIT_MODE) && (bool)App.UserSettings[EDIT_MODE];
            RecentsAndFavesPivot.SelectedIndex = (int)App.UserSettings[CURRENT_PIVOT];

            if (editMode && doneButton != null)
            {
                // Edit mode is re-entered only after the buttons exist, because
                // editButton_Click dereferences doneButton and editButton. The cards and
                // options panes have none.
                this.editButton_Click(null, null);
            }

            DataContext = App.ViewModel;         
            base.OnNavigatedTo(e);
        }
        
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Back navigation leaves edit mode and favorite positions untouched. Any other
            // navigation also collapses empty favorite slots, except opening the chooser task,
            // whose result is written into the slot stored under SELECTED_FAVE.
            if (e.NavigationMode != NavigationMode.Back)
            {
                App.UserSettings[EDIT_MODE] = false;
                if (!s_phoneTaskCalled)
                {
                    _RemoveEmptyFaves();
                }
            }
            base.OnNavigatingFrom(e);
        }
        
        /// <summary>
        /// Returns the list shown by the current pane. For the cards pane, or any other index, it
        /// returns a new empty collection, so edit loops do nothing and Remove has no effect.
        /// </summary>
        private ObservableCollection<ContactItemViewModel> _GetCollection()
        {           
            if ((int)App.UserSettings[CURRENT_PIVOT] == FAVES_PIVOT)
            {
                return App.ViewModel.Faves;
            }

            if ((int)App.UserSettings[CURRENT_PIVOT] == RECENTS_PIVOT)
            {
                return App.ViewModel.Recents;
            }

            return new ObservableCollection<ContactItemViewModel>();
        }

        private PhoneNumberChooserTask GetPhoneNumberTask()
        {
            if (_phoneNumberTask == null)
            {
                _phoneNumberTask = new PhoneNumberChooserTask();
                _phoneNumberTask.Completed += new EventHandler<PhoneNumberResult>(_phoneNumberTask_Completed);                  
            }
            return _phoneNumberTask;
        }

        /// <summary>
        /// On the favorites pane the slot is cleared in place, which keeps the row at MAX_FAVES
        /// entries. On the recents pane the entry is removed.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            ContactItemViewModel cvim = (ContactItemViewModel)((FrameworkElement)sender).DataContext;
            if ((int)App.UserSettings[CURRENT_PIVOT] == FAVES_PIVOT)
            {
                cvim.ClearValues();
                return;
            }
            _GetCollection().Remove(cvim);
        }
        
        private void AddFaveImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContactItemViewModel cim = (ContactItemViewModel)((FrameworkElement)sender).DataContext;
            _AddToFaves(cim, false);
            // Marks the tap handled so it does not bubble up to the containing list item.
            e.Handled = true;
        }


        /// <summary>
        /// For each empty slot i, the first filled slot after it is copied into i and then cleared,
        /// which keeps the order. Example with five slots [A, -, -, B, C]: i=1 takes B, giving [A,
        /// B, -, -, C], then i=2 takes C, giving [A, B, C, -, -].
        /// </summary>
        private void _RemoveEmptyFaves()
        {
            for (int i = 0; i < Settings.MAX_FAVES; i++)
            {
                if (App.ViewModel.Faves[i].IsEmpty())
                {
                    for (int j = i + 1; j < Settings.MAX_FAVES; j++)
                    {
                        if (!App.ViewModel.Faves[j].IsEmpty())
                        {
                            App.ViewModel.Faves[j].CopyTo(App.ViewModel.Faves[i]);
                            App.ViewModel.Faves[j].ClearValues();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a copy of cvim to the first free slot. If cvim is null (the Add Fave button), a
        /// blank slot is chosen and edit mode is entered so the user can fill it through the
        /// chooser.
        /// </summary>
        private void _AddToFaves(ContactItemViewModel cvim, bool transitionToEditMode)
        {
            // Duplicates are matched by phone number only. An entry without a number never counts
            // as a duplicate.
            if (cvim != null && _IsFave(cvim.PhoneNumber))
            {
                MessageBox.Show("This number is already a favorite.");
                return;
            }
            // Compacting first means the free slot found below comes after every filled slot.
            _RemoveEmptyFaves();
            int i = 0;
            for (i = 0; i < Settings.MAX_FAVES; i++)
            {
                if (string.IsNullOrEmpty(App.ViewModel.Faves[i].PhoneNumber) && string.IsNullOrEmpty(App.ViewModel.Faves[i].Name))
                {
                    if (cvim != null)
                    {
                        // The slot receives a Clone rather than the tapped entry itself.
                        App.ViewModel.Faves[i] = cvim.Clone();
                    }
                    break;
                }
            }
            // i equals MAX_FAVES only when the loop ran out without a break, meaning no slot had
            // both name and number empty.
            if (i == Settings.MAX_FAVES)
            {
                MessageBox.Show("All Favorites slots have been filled. Please delete a favorite slot to add another.");
            }
            else
            {
                // If this changes the pane, Pivot_SelectionChanged rebuilds the bar and leaves
                // edit mode, so edit mode must be entered after this line.
                this.RecentsAndFavesPivot.SelectedIndex = Settings.FAVES_PIVOT;
                // Scrolling is queued on the Dispatcher so it runs after the pane switch has been
                // processed. The lambda captures i, which no longer changes, and any scrolling
                // failure is ignored.
                this.Dispatcher.BeginInvoke(delegate()
                {
                    try
                    {
                        FavesListBox.ScrollIntoView(App.ViewModel.Faves[i]);
                    }
                    catch (Exception)
                    {
                    }
                });
                if (transitionToEditMode)
                {
                    this.editButton_Click(this, new EventArgs());
                }
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            _AddToFaves(null, true);
        }

        /// <summary>
        /// Also called with null arguments from OnNavigatedTo. Tilt is turned off while the edit
        /// controls are visible. EDIT_MODE is saved so a return to the page can restore edit mode.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            foreach (ContactItemViewModel cvim in _GetCollection())
            {
                cvim.EditMode = Visibility.Visible;
            }
            doneButton.IsEnabled = true;
            editButton.IsEnabled = false;
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, false);
            App.UserSettings[EDIT_MODE] = true;
        }

        /// <summary>
        /// Acts only on the recents and favorites panes, because those are the only panes where
        /// _InitAppBar has created the buttons _OnDone uses. Pivot_SelectionChanged calls this on
        /// every pane change.
        /// </summary>
        private void doneButton_Click(object sender, EventArgs e)
        {
            if (this.RecentsAndFavesPivot.SelectedIndex == RECENTS_PIVOT || this.RecentsAndFavesPivot.SelectedIndex == FAVES_PIVOT)
            {
                _OnDone();
                App.UserSettings[EDIT_MODE] = false;
                _RemoveEmptyFaves();
            }            
        }

        private void _OnDone()
        {            
            foreach (ContactItemViewModel cvim in _GetCollection())
            {
                cvim.EditMode = Visibility.Collapsed;
            }
            doneButton.IsEnabled = false;
            editButton.IsEnabled = true;
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, true);
        }       

        /// <summary>
        /// Clears the bar and builds new Add, Edit and Done buttons plus a Clear History item. Done
        /// starts disabled because the page is not in edit mode. On other panes the bar is hidden.
        /// </summary>
        private void _InitAppBar()
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBar.MenuItems.Clear();
            if (this.RecentsAndFavesPivot.SelectedIndex == RECENTS_PIVOT || this.RecentsAndFavesPivot.SelectedIndex == FAVES_PIVOT)
            {
                this.ApplicationBar.IsVisible = true;
                addButton = new ApplicationBarIconButton(new Uri("/Images/addfave.png", UriKind.Relative)) { Text = "Add Fave" };
                addButton.Click += new EventHandler(addButton_Click);
                this.ApplicationBar.Buttons.Add(addButton);
                editButton = new ApplicationBarIconButton(new Uri("/Images/edit.png", UriKind.Relative)) { Text = "Edit" };
                editButton.Click += new EventHandler(editButton_Click);

                this.ApplicationBar.Buttons.Add(editButton);

                doneButton = new ApplicationBarIconButton(new Uri("/Images/done.png", UriKind.Relative)) { Text = "Done" };
                doneButton.Click += new EventHandler(doneButton_Click);
                this.ApplicationBar.Buttons.Add(doneButton);
                doneButton.IsEnabled = false;

                ApplicationBarMenuItem clearRecents = new ApplicationBarMenuItem("Clear History");
                clearRecents.Click += new EventHandler(menuClearRecents_Click);
                ApplicationBar.MenuItems.Add(clearRecents);                
            }
            else
            {
                this.ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Order matters: _GetCollection reads the saved index, and doneButton_Click needs the
        /// buttons that _InitAppBar has just created.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.UserSettings[CURRENT_PIVOT] = this.RecentsAndFavesPivot.SelectedIndex;
            _InitAppBar();
            doneButton_Click(sender, e);            
        }

        /// <summary>
        /// The tapped slot object itself is stored, and _phoneNumberTask_Completed later writes the
        /// chosen contact into that same object.
        /// </summary>
        private void ChooserImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ContactItemViewModel cvim = (ContactItemViewModel)((FrameworkElement)sender).DataContext;
            App.UserSettings[SELECTED_FAVE] = cvim;
            if (!s_phoneTaskCalled)
            {
                GetPhoneNumberTask().Show();
                s_phoneTaskCalled = true;
            }
        }        

        /// <summary>
        /// The flag is cleared first so a later tap can open the chooser again. An error is
        /// rethrown. A result other than OK leaves the slot unchanged.
        /// </summary>
        void _phoneNumberTask_Completed(object sender, PhoneNumberResult e)
        {
            s_phoneTaskCalled = false;
            if (e != null)
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                if (e.TaskResult == TaskResult.OK)
                {
                    if (App.UserSettings.Contains(SELECTED_FAVE))
                    {
                        ContactItemViewModel cvim = (ContactItemViewModel)App.UserSettings[SELECTED_FAVE];
                        cvim.PhoneNumber = e.PhoneNumber;
                        cvim.Name = e.DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Compares phone numbers as exact strings. A null or empty number is never reported as a
        /// favorite.
        /// </summary>
        private bool _IsFave(String PhoneNumber)
        {
            if (!String.IsNullOrEmpty(PhoneNumber))
            {
                foreach (ContactItemViewModel fave in App.ViewModel.Faves)
                {
                    if (fave.PhoneNumber == PhoneNumber)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void menuClearRecents_Click(object sender, EventArgs e)
        {
            App.ViewModel.Recents.Clear();
        }

        private void OnRecentOrFaveSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Moves the entry one place earlier. The first entry, or an entry not found (IndexOf gives
        /// -1), fails the check and stays where it is.
        /// </summary>
        private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe.DataContext is ContactItemViewModel)
                {
                    ContactItemViewModel cvim = fe.DataContext as ContactItemViewModel;
                    int index = App.ViewModel.Faves.IndexOf(cvim);
                    if ((index - 1) >= 0)
                    {
                        App.ViewModel.Faves.RemoveAt(index);
                        App.ViewModel.Faves.Insert(index - 1, cvim);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the entry one place later. The last entry fails the bounds check and stays where
        /// it is.
        /// </summary>
        private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe.DataContext is ContactItemViewModel)
                {
                    ContactItemViewModel cvim = fe.DataContext as ContactItemViewModel;
                    int index = App.ViewModel.Faves.IndexOf(cvim);
                    if ((index + 1) < App.ViewModel.Faves.Count)
                    {
                        App.ViewModel.Faves.RemoveAt(index);
                        App.ViewModel.Faves.Insert(index + 1, cvim);                        
                    }
                }
            }
        }

        private void FavesListBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (FavesListBox.SelectedItem != null)
            {
                FavesListBox.ScrollIntoView(FavesListBox.SelectedItem);
            }
        }

        private void buttonAddCard_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/EditCardDetails.xaml", UriKind.Relative));      
        }        

        /// <summary>
        /// The chosen card is handed to the edit page through App.CardToEdit before navigating.
        /// </summary>
        private void CardsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CardsListBox.SelectedItem != null)
            {
                App.CardToEdit = CardsListBox.SelectedItem as CardItemViewModel;
                NavigationService.Navigate(new Uri("/EditCardDetails.xaml", UriKind.Relative));
                // Setting the index to -1 raises this handler again with no selected item, which
                // the null check skips. It lets the same card be picked again after coming back.
                CardsListBox.SelectedIndex = -1; //HACK, allow us to reselect the same item after getting back                
            }
        }

        private void buttonFAQ_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.URL = "http://dialer-help.example/faq-1";
            webBrowserTask.Show();
        }

        private void buttonLeaveFeedback_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

            marketplaceReviewTask.Show();
        }
    }
}
