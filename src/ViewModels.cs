/*
 * Two view models raise PropertyChanged events; CardItemViewModel holds a card's name, dial
 * pattern, access number, PIN and number rewrite rules. Each property setter stores the value and
 * notifies only when it differs from the current one. Setting DestFindRep parses its text into
 * DestFindRepTriples, which ApplyFindRepToNumber reads, so rewrite rules take effect only after
 * that setter runs with a changed value. ApplyPatternToNumber separately fills the pattern's
 * tokens with AccessNumber, the given number and Pin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Xml.Serialization;

using System.IO.IsolatedStorage;

namespace CallingCardApp
{
    public class TimeZoneViewModel : INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Raises the event only when a handler is attached, so notifying with no subscribers does
        /// nothing.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }

    /// <summary>
    /// Base class; defines this class a 'Notify' since touch event
    /// with transition animation negates the direct binding of list to XML
    /// Handy way to get the 'template contents' if here
    /// </summary>
    public class CardItemViewModel : INotifyPropertyChanged
    {
        public int Id; // record id (index into list) just an optional helper
        /// <summary>
        /// Each entry is {find, replace, flag}. It stays null until DestFindRep is set to something
        /// other than its initial empty string, and it is rebuilt on every later change.
        /// </summary>
        public string[][] DestFindRepTriples;
        #region Constructor
        public CardItemViewModel() { }
        #endregion

        // Members
        public string PageTitleText = "";

        private string _Name = "";
        private string _Pattern = "";

        private string _AccessNumber = "";
        private string _Pin = "";
        private string _DestFindRep = "";
        private Visibility _EditMode = Visibility.Collapsed;

        // Change color and animate on callnumber change
        private float _CallEnabled = string.IsNullOrEmpty(App.ViewModel.NumberChosen) ?
                                            S_NONUMBER_OPACITY : 1.0f;
        #region UI Bindings - wired to UI template

        /// <summary>
        /// Dialing pattern terms:
        /// [a] for access number
        /// [n] for number to dial
        /// [p] for PIN #
        /// , for pause
        /// w for wait
        /// </summary>
        public static string S_ACCESS_NUMBER = "[a]";
        public static string S_NUMBER_TO_DIAL = "[n]";
        public static string S_PIN = "[p]";
        public static string S_PAUSE = ",";
        public static string S_WAIT = "w";
        /// <summary>
        /// Starting CallEnabled value for a new item when App.ViewModel.NumberChosen is null or
        /// empty; otherwise it starts at 1.0. The field initializer reads App.ViewModel, so it must
        /// exist before any item is constructed.
        /// </summary>
        public static float S_NONUMBER_OPACITY = 0.4f;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Assigning the same value again raises no event.
                if (value != _Name)
                {
                    _Name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Pattern
        {
            get
            {
                return _Pattern;
            }
            set
            {
                if (value != _Pattern)
                {
                    _Pattern = value;
                    NotifyPropertyChanged("Pattern");
                }
            }
        }
        public string AccessNumber
        {
            get
            {
                return _AccessNumber;
            }
            set
            {
                if (value != _AccessNumber)
                {
                    _AccessNumber = value;
                    NotifyPropertyChanged("AccessNumber");
                }
            }
        }
        public string Pin
        {
            get
            {
                return _Pin;
            }
            set
            {
                if (value != _Pin)
                {
                    _Pin = value;
                    NotifyPropertyChanged("Pin");
                }
            }
        }
        public string DestFindRep
        {
            get
            {
                return _DestFindRep;
            }
            set
            {
                if (value != _DestFindRep)
                {
                    _DestFindRep = value;
                    // split by "&" into entries find=replace or find=replace?flag
                    // flag 1 means replace only a matching prefix
                    string[] strstr = _DestFindRep.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                    // Sized after empty entries are dropped: "00=+&&0=44?1" gives two rules, not
                    // three.
                    DestFindRepTriples = new string[strstr.Length][];
                    for (int i = 0; i < strstr.Length; i++)
                    {
                        // Splitting on both "=" and "?" gives "00=+" as ["00","+"] and "0=44?1" as
                        // ["0","44","1"]. Any other piece count, such as "abc" or "a=b=c", keeps
                        // the default below, whose empty find text makes ApplyFindRepToNumber skip
                        // it.
                        string[] pieces = strstr[i].Split(new string[] { "=", "?" }, StringSplitOptions.None);
                        DestFindRepTriples[i] = new string[]{"","","0"};
                        if (pieces.Length == 2)
                        {
                            DestFindRepTriples[i] = new string[] { pieces[0], pieces[1], "0" };
                        }
                        else if (pieces.Length == 3)
                        {
                            // The flag is kept as written; only "1" selects prefix mode, any other
                            // value means replace everywhere.
                            DestFindRepTriples[i] = new string[] { pieces[0], pieces[1], pieces[2] };
                        }
                    }
                    // Notifies after the triples are rebuilt, so listeners reading them see the
                    // new rules.
                    NotifyPropertyChanged("DestFindRep");
                }
            }
        }
        public Visibility EditMode
        {
            get
            {
                return _EditMode;
            }
            set
            {
                if (value != _EditMode)
                {
                    _EditMode = value;
                    NotifyPropertyChanged("EditMode");
                }
            }
        }

        public float CallEnabled
        {
            get
            {
                return _CallEnabled;
            }
            set
            {
                if (value != _CallEnabled)
                {
                    _CallEnabled = value;
                    NotifyPropertyChanged("CallEnabled");
                }
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// The initializer goes through the setters, so the copy's DestFindRep setter re-parses its
        /// own triples instead of sharing the array. PageTitleText and event subscribers are not
        /// copied.
        /// </summary>
        public CardItemViewModel Clone()
        {
            return new CardItemViewModel
            {
                Id = this.Id,
                Name = this.Name,
                Pattern = this.Pattern,
                AccessNumber = this.AccessNumber,
                Pin = this.Pin,
                DestFindRep = this.DestFindRep,
                EditMode = this.EditMode,
                CallEnabled = this.CallEnabled
            };
        }
        /// <summary>
        /// Tokens are replaced in order: access number, then number, then PIN. For Pattern
        /// "[a],[p],[n]" with AccessNumber "555", Pin "12" and number "0044" the result is
        /// "555,12,0044". A token inside an earlier inserted value is also replaced by a later
        /// step.
        /// </summary>
        public string ApplyPatternToNumber(string phoneNumberToDial)
        {
            return Pattern
                                    .Replace(S_ACCESS_NUMBER, AccessNumber)
                                    .Replace(S_NUMBER_TO_DIAL, phoneNumberToDial)
                                    .Replace(S_PIN, Pin);
        }

        /// <summary>
        /// Rules run in list order, each on the previous result. On "0100", prefix rule "0=44?1"
        /// gives "44100", while the plain rule "0=44" replaces every zero, giving "4414444".
        /// </summary>
        public string ApplyFindRepToNumber(string phoneNumberToDial)
        {
            if (this.DestFindRepTriples != null)
            {
                foreach (string[] strr in DestFindRepTriples)
                {
                    // An empty find string is skipped because string.Replace throws on an empty
                    // old value.
                    if (strr.Length >= 2 && !string.IsNullOrEmpty(strr[0]))
                    {
                        bool bPrefixOnly = (strr.Length == 3 && strr[2] == "1");
                        if (bPrefixOnly)
                        {
                            // replace only a matching prefix at the front of the number
                            if (phoneNumberToDial.StartsWith(strr[0]))
                            {
                                // Strips the matched prefix and puts the replacement in front:
                                // "0044" with "00=+?1" becomes "+44".
                                phoneNumberToDial = strr[1] + phoneNumberToDial.Remove(0, strr[0].Length);
                            }
                        }
                        else
                        {
                            phoneNumberToDial = phoneNumberToDial.Replace(strr[0], strr[1]);
                        }
                    }
                }
            }
            // With no rules parsed, the number is returned unchanged.
            return phoneNumberToDial;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same guard as in TimeZoneViewModel: no event is raised unless a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
