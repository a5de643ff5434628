/*
 * Turns a stored dialing pattern into an ordered list of steps and rebuilds the pattern from them.
 * PopulateDialingOrderList cuts the pattern into one DialingOrder per token or run of literal
 * characters, and GetPattern concatenates their Names back together. Each DialingOrder derives its
 * display text, pause picker state, width and delete state from its Name alone. Entries are
 * numbered from 0 when added, and FixIndices renumbers them after the list changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;





namespace CallingCardApp
{
    /// <summary>
    /// One step of the dialing sequence, classified by comparing Name with the CardItemViewModel
    /// token constants.
    /// </summary>
    public class DialingOrder : INotifyPropertyChanged
    {
        private string _Index;
        private string _Name;

        /// <summary>
        /// The getter decorates the stored value as "Step N. ", but the setter compares against the
        /// raw stored number, so assign the bare number.
        /// </summary>
        public string Index { get { return "Step " + _Index +". "; } set { if (value != _Index) { _Index = value; NotifyPropertyChanged("Index"); } } }
        /// <summary>
        /// DisplayName is computed from Name, so a change here raises notifications for both.
        /// </summary>
        public string Name { get { return _Name; } set { if (value != _Name) { _Name = value; NotifyPropertyChanged("Name"); NotifyPropertyChanged("DisplayName"); } } }
        /// <summary>
        /// Checks run in order and the first match wins; a pause is matched with StartsWith so that
        /// a run of pause tokens still reads as one "Pause". Any other Name is treated as literal
        /// digits, e.g. "123" shows as "Enter '123'".
        /// </summary>
        public string DisplayName
        {
            get 
            {
                string ret = "";
                if (Name.Equals(CardItemViewModel.S_ACCESS_NUMBER))
                {
                    ret = "Dial the Access Number";
                }
                else if (Name.Equals(CardItemViewModel.S_NUMBER_TO_DIAL))
                {
                    ret = "Enter Destination Number";
                }
                else if (Name.Equals(CardItemViewModel.S_PIN))
                {
                    ret = "Dial the Pin";
                }
                else if (Name.Equals(CardItemViewModel.S_WAIT))
                {
                    ret = "Wait for my confirmation to Send the rest of the digits";
                }
                else if (Name.StartsWith(CardItemViewModel.S_PAUSE))
                {
                    ret = "Pause";
                }
                else
                {
                    ret = "Enter '" + Name + "'";
                }

                return ret; 
            }
        }

        public Visibility PauseListPickerVisible
        {
            get 
            {
                if (Name.StartsWith(CardItemViewModel.S_PAUSE))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed; 
            }
        }

        /// <summary>
        /// Maps a pause run to a zero-based picker index by character count, capped at 4.
        /// </summary>
        public int PauseSecondsIndex
        {
            get
            {
                // A name three characters long gives index 2.
                int retIndex = Name.Length - 1;
                if (retIndex > 4)   // limit pauses to 5 commas
                    retIndex = 4;
                return retIndex;
            }
            set
            {
                // Rebuilds Name from scratch, so the step becomes value + 1 pause tokens; value 2
                // gives three, and each append raises the Name and DisplayName notifications.
                Name = "";
                // the logic below will add value + 1 number of pauses
                int num = value + 1;    // zero based, add 1
                for (int i = 0; i < num; i++)  
                {
                    Name = Name + CardItemViewModel.S_PAUSE;
                }
            }
        }

        /// <summary>
        /// Width for the name text: 200 for ordinary steps, 60 for pause steps, which also show the
        /// picker.
        /// </summary>
        public int NameTextWidth
        {
            get
            {
                if (Name.StartsWith(CardItemViewModel.S_PAUSE) == false)
                    return 200;
                else
                    return 60;
            }
        }
        /// <summary>
        /// The access number and number-to-dial steps cannot be deleted; every other step can.
        /// </summary>
        public bool DeleteAvailable
        {
            get { return (!(Name.Equals(CardItemViewModel.S_ACCESS_NUMBER) || Name.Equals(CardItemViewModel.S_NUMBER_TO_DIAL))); }
        }

        /// <summary>
        /// Applies the same test as DeleteAvailable, giving 1.0 for deletable steps and 0.4 for
        /// fixed ones.
        /// </summary>
        public float DeleteEnabled
        {
            get { return (!(Name.Equals(CardItemViewModel.S_ACCESS_NUMBER) || Name.Equals(CardItemViewModel.S_NUMBER_TO_DIAL))) ? 1.0f : 0.4f; }
        }

        /// <summary>
        /// Index is stored as given; the getter adds the "Step" wording.
        /// </summary>
        public DialingOrder(string index, string name)
        {
            Index = index;
            Name = name;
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

    /// <summary>
    /// Holds the editable step list for one pattern; callers fill it, change it, then read it back
    /// with GetPattern.
    /// </summary>
    public class DialingOrderViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<DialingOrder> DialingOrderList { get; private set; }

        public DialingOrderViewModel()
        {
            DialingOrderList = new ObservableCollection<DialingOrder>();
        }

        /// <summary>
        /// Renumbers the steps 0, 1, 2 in list order, for use after removals or reordering leave
        /// gaps.
        /// </summary>
        public void FixIndices()
        {
            int i = 0;
            foreach (DialingOrder dOrder in DialingOrderList)
            {
                dOrder.Index = (i++).ToString();
            }
        }

        /// <summary>
        /// Appends steps to the existing list without clearing it, numbering them from 0. For
        /// example, an access number token, then "123", then two pause tokens, then a pin token
        /// become steps 0 to 3: access number, "123", one merged pause run, and pin.
        /// </summary>
        public void PopulateDialingOrderList(string pattern)
        {
            int patIndex = 0;
            int index = 0;
            string chunk = "";
            string addDigit = "";
            int patternLen = pattern.Length;

            // Each pass either consumes one known token or takes one literal character into
            // addDigit.
            while (patIndex < patternLen)
            {
                chunk = pattern.Substring(patIndex);

                // Before every token, pending literal characters are flushed as their own step, so
                // literals stay in the same order relative to the tokens.
                if (chunk.StartsWith(CardItemViewModel.S_PAUSE))
                {
                    if (string.IsNullOrEmpty(addDigit) == false)
                    {
                        DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                        addDigit = "";
                    }
                    string pauseDigit = "";
                    // Consecutive pause tokens merge into one step; at the end of the pattern
                    // Substring returns an empty string and the loop stops.
                    while (chunk.StartsWith(CardItemViewModel.S_PAUSE))
                    {
                        pauseDigit += CardItemViewModel.S_PAUSE;
                        patIndex += CardItemViewModel.S_PAUSE.Length;
                        chunk = pattern.Substring(patIndex);
                    }
                    DialingOrderList.Add(new DialingOrder((index++).ToString(), pauseDigit));
                }
                else if (chunk.StartsWith(CardItemViewModel.S_WAIT))
                {
                    if (string.IsNullOrEmpty(addDigit) == false)
                    {
                        DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                        addDigit = "";
                    }
                    DialingOrderList.Add(new DialingOrder((index++).ToString(), CardItemViewModel.S_WAIT));
                    patIndex += CardItemViewModel.S_WAIT.Length;
                }
                else if (chunk.StartsWith(CardItemViewModel.S_ACCESS_NUMBER))
                {
                    if (string.IsNullOrEmpty(addDigit) == false)
                    {
                        DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                        addDigit = "";
                    }
                    DialingOrderList.Add(new DialingOrder((index++).ToString(), CardItemViewModel.S_ACCESS_NUMBER));
                    patIndex += CardItemViewModel.S_ACCESS_NUMBER.Length;
                }
                else if (chunk.StartsWith(CardItemViewModel.S_PIN))
                {
                    if (string.IsNullOrEmpty(addDigit) == false)
                    {
                        DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                        addDigit = "";
                    }
                    DialingOrderList.Add(new DialingOrder((index++).ToString(), CardItemViewModel.S_PIN));
                    patIndex += CardItemViewModel.S_PIN.Length;
                }
                else if (chunk.StartsWith(CardItemViewModel.S_NUMBER_TO_DIAL))
                {
                    if (string.IsNullOrEmpty(addDigit) == false)
                    {
                        DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                        addDigit = "";
                    }
                    DialingOrderList.Add(new DialingOrder((index++).ToString(), CardItemViewModel.S_NUMBER_TO_DIAL));
                    patIndex += CardItemViewModel.S_NUMBER_TO_DIAL.Length;
                }
                else
                {
                    // Characters matching no token build up a literal run until the next token or
                    // the end.
                    addDigit += pattern[patIndex];
                    patIndex += 1;
                }
            } // end while

            // Flushes a literal run that ends the pattern, which no token would otherwise flush.
            if (string.IsNullOrEmpty(addDigit) == false)
            {
                DialingOrderList.Add(new DialingOrder((index++).ToString(), addDigit));
                addDigit = "";
            }
        }

        /// <summary>
        /// Joins the Names in list order, the reverse of PopulateDialingOrderList; merged pause
        /// runs come back as the same consecutive tokens.
        /// </summary>
        public string GetPattern()
        {
            string pattern = "";
            foreach (DialingOrder dOrder in DialingOrderList)
            {
                pattern = pattern + dOrder.Name;
            }
            return pattern;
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
