/*
 * Edits one calling card held in App.CardToEdit. On arrival the page builds a fresh
 * DialingOrderViewModel, creates a default card if none is pending, and copies the card into the
 * text boxes, the dialing-order list and three find/replace rows; StoreCardFromUI copies them
 * back. Save merges the card into App.ViewModel.Items by Id, while Cancel, Delete and back
 * navigation clear App.CardToEdit. A PhoneNumberChooserTask supplies the access number, and a
 * static flag stops a second Show while one is pending. App.DialingOrderViewModel must be set
 * before LoadCardToUI or StoreCardFromUI run, and tilt is off on the root frame while the page is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace CallingCardApp
{
    public partial class EditCardDetails : PhoneApplicationPage
    {
        private Microsoft.Phone.Tasks.PhoneNumberChooserTask _phoneNumberTask = null;
        /// <summary>
        /// Static, so it is shared by every instance of this page: set when the chooser is shown
        /// and cleared in the Completed handler.
        /// </summary>
        private static bool s_phoneTaskCalled = false;
       
        public EditCardDetails()
        {
            InitializeComponent();
            if (_phoneNumberTask == null)
            {
                // The Completed handler is wired here, once per page instance, so the result
                // reaches this page's card.
                _phoneNumberTask = new Microsoft.Phone.Tasks.PhoneNumberChooserTask();
                _phoneNumberTask.Completed += new EventHandler<PhoneNumberResult>(_phoneNumberTask_Completed);
            }
            //
            // Application bar configuration
            //
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            // The buttons appear in the order added: Delete, Save, Cancel; the "delete" menu item
            // below reuses the same handler.
            ApplicationBarIconButton button2 = new ApplicationBarIconButton(new Uri("/Images/delete.png", UriKind.Relative));
            button2.Text = "Delete";
            button2.Click += menuDelete_Click;
            ApplicationBar.Buttons.Add(button2);

            ApplicationBarIconButton button = new ApplicationBarIconButton(new Uri("/Images/save.png", UriKind.Relative));
            button.Text = "Save";
            button.Click += saveButton_Click;
            ApplicationBar.Buttons.Add(button);
            button = new ApplicationBarIconButton(new Uri("/Images/cancel.png", UriKind.Relative));
            button.Text = "Cancel";
            button.Click += cancelButton_Click;
            ApplicationBar.Buttons.Add(button);
            ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem("delete");
            menuItem.Click += menuDelete_Click;
            ApplicationBar.MenuItems.Add(menuItem);
        }
        
        /// <summary>
        /// Runs on first arrival and again when coming back from DialingSequencePage or the
        /// chooser. The view model is rebuilt each time, so dialing-order edits survive only
        /// because OnNavigatingFrom stored them into the card before leaving.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // initialize the DialingOrderList
            App.DialingOrderViewModel = new DialingOrderViewModel();
            DataContext = App.DialingOrderViewModel;

            // if the "Card" is empty, populate with defaults
            if (App.CardToEdit == null) // make sure *something* is initialized
            {
                // default content, providing new card info
                CardItemViewModel card = new CardItemViewModel();
                card.PageTitleText = "New Card";
                // With 3 cards this gives Id 4 and name "Card #4"; Save then finds no item with Id
                // 4 and appends the card.
                card.Id = App.ViewModel.Items.Count + 1;
                card.Name = "Card #" + card.Id;
                card.Pattern = "[a],,,[p],,,[n]"; // default dialing macro
                App.CardToEdit = card;
            }
            LoadCardToUI();

            // tilt animations don't work on the page's Grid, oddly, so deactivate it at the app level
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, false);

            base.OnNavigatedTo(e);
        }

        private void LoadFindReplacePairsToTextBox(CardItemViewModel cardvm)
        {
            // Stays true when DestFindRepTriples is null or every row present is blank and
            // unchecked; then the More button shows and the rows stay hidden.
            bool fAllEmpty = true;

            if (cardvm.DestFindRepTriples != null)
            {
                if (cardvm.DestFindRepTriples.Length > 0)
                {
                    // Each triple is read as [0] find, [1] replace, [2] "1" for checked; a row is
                    // filled only when the array is long enough, otherwise it keeps its current
                    // contents.
                    findTextBox1.Text = cardvm.DestFindRepTriples[0][0];
                    replaceTextBox1.Text = cardvm.DestFindRepTriples[0][1];
                    matchCheckBox1.IsChecked = (cardvm.DestFindRepTriples[0][2] == "1") ? true : false;
                    fAllEmpty = fAllEmpty &&
                        String.IsNullOrEmpty(findTextBox1.Text) &&
                        String.IsNullOrEmpty(replaceTextBox1.Text) &&
                        matchCheckBox1.IsChecked == false;
                }
                if (cardvm.DestFindRepTriples.Length > 1)
                {
                    findTextBox2.Text = cardvm.DestFindRepTriples[1][0];
                    replaceTextBox2.Text = cardvm.DestFindRepTriples[1][1];
                    matchCheckBox2.IsChecked = (cardvm.DestFindRepTriples[1][2] == "1") ? true : false;
                    fAllEmpty = fAllEmpty &&
                        String.IsNullOrEmpty(findTextBox2.Text) &&
                        String.IsNullOrEmpty(replaceTextBox2.Text) &&
                        matchCheckBox2.IsChecked == false;
                }
                if (cardvm.DestFindRepTriples.Length > 2)
                {
                    findTextBox3.Text = cardvm.DestFindRepTriples[2][0];
                    replaceTextBox3.Text = cardvm.DestFindRepTriples[2][1];
                    matchCheckBox3.IsChecked = (cardvm.DestFindRepTriples[2][2] == "1") ? true : false;
                    fAllEmpty = fAllEmpty &&
                        String.IsNullOrEmpty(findTextBox3.Text) &&
                        String.IsNullOrEmpty(replaceTextBox3.Text) &&
                        matchCheckBox3.IsChecked == false;
                }
            }
            moreButton.Visibility = (fAllEmpty) ? Visibility.Visible : Visibility.Collapsed;
            moreGrid.Visibility = (fAllEmpty) ? Visibility.Collapsed : Visibility.Visible;
        }
        // encode find/replace/checked pairs from textbox into a single string (multiple sets actually)
        // find=replace?1&find=replace?0&
        private string GetFindReplacePairsFromTextBox()
        {
            // Always emits three segments, even for blank rows: blank unchecked rows give
            // "=?0&=?0&=?0&", and find "1", replace "011", checked in row 1 starts with
            // "1=011?1&".
            string result = findTextBox1.Text + @"=" + replaceTextBox1.Text + ((matchCheckBox1.IsChecked ?? false) ? @"?1" : @"?0") + @"&" +
                findTextBox2.Text + @"=" + replaceTextBox2.Text + ((matchCheckBox2.IsChecked ?? false) ? @"?1" : @"?0") + @"&" +
                findTextBox3.Text + @"=" + replaceTextBox3.Text + ((matchCheckBox3.IsChecked ?? false) ? @"?1" : @"?0") + @"&";
            return result;
        }

        // abandon the card and go back
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Clearing the shared state here means the next visit starts fresh; OnNavigatingFrom
            // also clears the card on the back navigation that follows.
            App.CardToEdit = null; // abandon the card
            App.DialingOrderViewModel = null;
            NavigationService.GoBack();
        }

        // save the card if user chooses to do so
        private void saveButton_Click(object sender, EventArgs e)
        {
            // The UI is copied first so the blank-name check below sees what the user typed; an
            // empty name falls back to "Card #" plus the Id.
            StoreCardFromUI();
            App.CardToEdit.Name = String.IsNullOrEmpty(App.CardToEdit.Name) ? "Card #" + App.CardToEdit.Id : App.CardToEdit.Name;

            // A matching Id replaces the list entry in place; nulling CardToEdit marks that it was
            // found, so the add below is skipped.
            for (int i = 0; i < App.ViewModel.Items.Count; i++)
            {
                if (App.ViewModel.Items[i].Id == App.CardToEdit.Id)
                {
                    App.ViewModel.Items[i] = App.CardToEdit;
                    App.CardToEdit = null;
                    break;
                }
            }
            if (App.CardToEdit != null) // we didn't see this card before, so add it to cardlist
            {
                App.ViewModel.Items.Add(App.CardToEdit);
            } 
            App.CardToEdit = null;
            App.DialingOrderViewModel = null;
            NavigationService.GoBack();
        }

        private void DeleteDialOrderComponentImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.FrameworkElement)
            {
                System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;
                DialingOrder dialOrder = fe.DataContext as DialingOrder;
                // Components with DeleteAvailable false are ignored; FixIndices renumbers the
                // remaining entries after removal.
                if (dialOrder != null && dialOrder.DeleteAvailable)
                {
                    App.DialingOrderViewModel.DialingOrderList.Remove(dialOrder);
                    App.DialingOrderViewModel.FixIndices();
                }
            }
        }

        private void UpDialOrderComponentImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.FrameworkElement)
            {
                System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;
                if (fe.DataContext is DialingOrder)
                {
                    DialingOrder dialOrder = fe.DataContext as DialingOrder;
                    int index = App.DialingOrderViewModel.DialingOrderList.IndexOf(dialOrder);
                    // At the top item index is 0, so nothing moves; otherwise the item swaps with
                    // its predecessor, e.g. index 2 goes to 1.
                    if (index-1 >= 0)
                    {
                        App.DialingOrderViewModel.DialingOrderList.RemoveAt(index);
                        App.DialingOrderViewModel.DialingOrderList.Insert(index - 1, dialOrder);
                        App.DialingOrderViewModel.FixIndices();
                    }
                }
            }
        }

        private void DownDialOrderComponentImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.FrameworkElement)
            {
                System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;
                if (fe.DataContext is DialingOrder)
                {
                    DialingOrder dialOrder = fe.DataContext as DialingOrder;
                    int index = App.DialingOrderViewModel.DialingOrderList.IndexOf(dialOrder);
                    // At the last item index+1 equals Count, so nothing moves; with 3 items, the
                    // item at 1 is removed and reinserted at 2.
                    if (index+1 < App.DialingOrderViewModel.DialingOrderList.Count)
                    {
                        App.DialingOrderViewModel.DialingOrderList.RemoveAt(index);
                        App.DialingOrderViewModel.DialingOrderList.Insert(index + 1, dialOrder);
                        App.DialingOrderViewModel.FixIndices();
                    }
                }
            }

        }

        private void ChooserImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores repeated taps while a chooser launched from any instance of this page has
            // not completed.
            if (s_phoneTaskCalled == false)
            {
                _phoneNumberTask.Show();
                s_phoneTaskCalled = true;
            }
        }

        private void _phoneNumberTask_Completed(object sender, PhoneNumberResult e)
        {
            // Cleared before the checks so the chooser can be reopened after a cancel or error.
            s_phoneTaskCalled = false;
            if (e == null) // no result, so just return
                return;
            if (e.Error != null)
                throw e.Error;
            // Only an OK result changes the card; the number goes to the card, not to
            // accessTextBox, and LoadCardToUI is what copies card fields into the boxes.
            if (e.TaskResult == TaskResult.OK)
            {
                App.CardToEdit.AccessNumber = e.PhoneNumber;
            }
        }
        private void StoreCardFromUI()
        {
            App.CardToEdit.PageTitleText = PageTitle.Text;
            App.CardToEdit.Name = nameTextBox.Text;
            App.CardToEdit.AccessNumber = accessTextBox.Text;
            App.CardToEdit.Pin = pinTextBox.Text;
            // The dialing order is serialized back into a pattern string by the view model; the
            // find/replace rows go into DestFindRep in the encoded form built above.
            App.CardToEdit.Pattern = App.DialingOrderViewModel.GetPattern();
            App.CardToEdit.DestFindRep = GetFindReplacePairsFromTextBox();
        }
        private void LoadCardToUI()
        {
            // New cards carry "New Card" from OnNavigatedTo; a card with an empty title shows
            // "Edit Card".
            PageTitle.Text = String.IsNullOrEmpty(App.CardToEdit.PageTitleText) ? "Edit Card" : App.CardToEdit.PageTitleText;
            nameTextBox.Text = App.CardToEdit.Name;
            accessTextBox.Text = App.CardToEdit.AccessNumber;
            pinTextBox.Text = App.CardToEdit.Pin;
            // decode pattern into DialingOrderList
            App.DialingOrderViewModel.PopulateDialingOrderList(App.CardToEdit.Pattern);
            LoadFindReplacePairsToTextBox(App.CardToEdit);
        }

        // store card on the CardToEdit variable in case something wants to use it
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Back navigation discards the card; any other navigation, such as to
            // DialingSequencePage or the chooser, stores the UI into the card so the reload in
            // OnNavigatedTo shows the edits.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                App.CardToEdit = null; // abandon changes
            } else
                StoreCardFromUI();
            // undo specifically disabling of Tilt for UI first.
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, true);
            base.OnNavigatingFrom(e);
        }



        private void moreButton_Click(object sender, RoutedEventArgs e)
        {
            moreGrid.Visibility = Visibility.Visible;
            moreButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears only the generated default name, e.g. "Card #4" for Id 4, so a user-typed name is
        /// left alone.
        /// </summary>
        private void nameTextBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (nameTextBox.Text == "Card #" + App.CardToEdit.Id)
            {
                nameTextBox.Text = "";
            }
        }
        // delete the card being edited
        private void menuDelete_Click(object sender, EventArgs e)
        {
            MessageBoxResult result =
                MessageBox.Show("Are you sure you want to delete this card?",
                App.CardToEdit.Name, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                // The position is read before removal so CardsListPage can pick a neighbouring
                // card afterwards.
                int deletedIndex = App.ViewModel.Items.IndexOf(App.CardToEdit);
                App.ViewModel.Items.Remove(App.CardToEdit);
                // Ids are renumbered 1..n so they stay dense; deleting the second of three cards
                // leaves Ids 1 and 2.
                for (int i = 0; i < App.ViewModel.Items.Count; i++)
                    App.ViewModel.Items[i].Id = i + 1;
                CardsListPage.KeepChosenCardAfterDelete(deletedIndex);
                // Reuses Cancel to clear the shared card and view model and to go back.
                cancelButton_Click(sender, e);
            }
        }

        private void buttonDialingSequence_Click(object sender, RoutedEventArgs e)
        {
            // Forward navigation, so OnNavigatingFrom stores the current edits into the card
            // first.
            NavigationService.Navigate(new Uri("/DialingSequencePage.xaml", UriKind.Relative));
        }

    }
}
