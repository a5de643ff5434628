/*
 * Holds the main page state: card items, recent and favorite contacts, card names, the chosen
 * number and its display name. Trial status is read from the marketplace license once, at
 * construction. Three settings flags are stored in App.UserSettings; each getter writes its
 * default the first time it finds the key missing, so later reads and the cast to bool see a
 * stored value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.Windows;
using System.IO.IsolatedStorage;

using System.Windows.Resources;

using System.Windows.Threading;
using System.Windows.Controls;




namespace CallingCardApp
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public MainViewModel()
        {
            this.Items = new ObservableCollection<CardItemViewModel>();
            this.Recents = new ObservableCollection<ContactItemViewModel>();
            this.Faves = new ObservableCollection<ContactItemViewModel>();
            this.Cards = new ObservableCollection<string>();

            this.NumberChosen = "";
            this.DisplayName = "";

            // IsTrial is set only here and never refreshed, so a license change shows only in a
            // new instance.
            Microsoft.Phone.Marketplace.LicenseInformation licenseInfo = new Microsoft.Phone.Marketplace.LicenseInformation();
            this.IsTrial = licenseInfo.IsTrial();
        }

        /// <summary>
        /// A collection for CardItemViewModel objects.
        /// </summary>
        public ObservableCollection<CardItemViewModel> Items { get; private set; }

        public ObservableCollection<ContactItemViewModel> Recents { get; private set; }
        public ObservableCollection<ContactItemViewModel> Faves { get; set; }
        public ObservableCollection<string> Cards { get; set; }
        public string NumberChosen { get; set; }
        public string DisplayName { get; set; }
        public bool IsTrial { get; set; }

        /// <summary>
        /// Defaults to false, so editing before dialing is off until the user turns it on.
        /// </summary>
        public bool IsEditBeforeDialEnabled
        {
            get
            {
                if (App.UserSettings.Contains(Settings.ENABLE_EDITB4DIAL) == false)
                    App.UserSettings[Settings.ENABLE_EDITB4DIAL] = false;
                return (bool)App.UserSettings[Settings.ENABLE_EDITB4DIAL];
            }
            set
            {
                App.UserSettings[Settings.ENABLE_EDITB4DIAL] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so call history is kept unless the user turns it off.
        /// </summary>
        public bool IsHistoryEnabled
        {
            get
            {
                if (App.UserSettings.Contains(Settings.ENABLE_HISTORY) == false)
                    App.UserSettings[Settings.ENABLE_HISTORY] = true;
                return (bool)App.UserSettings[Settings.ENABLE_HISTORY];
            }
            set
            {
                App.UserSettings[Settings.ENABLE_HISTORY] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so favorites are kept unless the user turns them off.
        /// </summary>
        public bool IsFavesEnabled
        {
            get
            {
                if (App.UserSettings.Contains(Settings.ENABLE_FAVES) == false)
                    App.UserSettings[Settings.ENABLE_FAVES] = true;
                return (bool)App.UserSettings[Settings.ENABLE_FAVES];
            }
            set
            {
                App.UserSettings[Settings.ENABLE_FAVES] = value;
            }
        }

        #region INotifyPropertyChanged requirements
        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify the page that a data context property changed
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
