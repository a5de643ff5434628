using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CallingCardApp
{
    public partial class DialingSequencePage : PhoneApplicationPage
    {
        public DialingSequencePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The new step takes the next index, which equals the current count when indices run
        /// 0..n-1 as FixIndices keeps them. The pattern is rebuilt from the list right away, so the
        /// card and the list never disagree when the page returns.
        /// </summary>
        private void buttonAddAnyNumber_Click(object sender, RoutedEventArgs e)
        {
            // we only need to add a number since the access number and number to dial always come before
            App.DialingOrderViewModel.DialingOrderList.Add(new DialingOrder(App.DialingOrderViewModel.DialingOrderList.Count.ToString(), AnyNumberTextBox.Text));
            App.CardToEdit.Pattern = App.DialingOrderViewModel.GetPattern();
            this.NavigationService.GoBack();
        }

        private void buttonAddPauseTwice_Click(object sender, RoutedEventArgs e)
        {
            // Two commas become one pause step. When read back, consecutive commas merge into a
            // single step, so this shows as a pause picker at index 1.
            App.DialingOrderViewModel.DialingOrderList.Add(new DialingOrder(App.DialingOrderViewModel.DialingOrderList.Count.ToString(), ",,"));
            App.CardToEdit.Pattern = App.DialingOrderViewModel.GetPattern();
            this.NavigationService.GoBack();
        }

        private void buttonAddWait_Click(object sender, RoutedEventArgs e)
        {
            // The wait marker splits the call: what follows is sent only after the user confirms.
            App.DialingOrderViewModel.DialingOrderList.Add(new DialingOrder(App.DialingOrderViewModel.DialingOrderList.Count.ToString(), "w"));
            App.CardToEdit.Pattern = App.DialingOrderViewModel.GetPattern();
            this.NavigationService.GoBack();
        }
    }
}
