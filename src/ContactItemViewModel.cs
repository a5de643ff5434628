/*
 * Bindable contact entry with a name, a phone number, an edit state and an optional picture
 * stream, used by the favourites and recents lists. Several properties are computed from others,
 * so each setter raises change notifications for the computed properties that depend on it. The
 * picture is held as a stream and decoded into a bitmap whenever it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using System.IO;

namespace CallingCardApp
{
    public class ContactItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Fields start as empty strings rather than null, so the string comparisons and StartsWith
        /// calls on them work before anything is set.
        /// </summary>
        private string _Name = "";
        private string _PhoneNumber = "";
        private Visibility _EditMode = Visibility.Collapsed;

        private Stream _picStream = null;

        public string Name 
        {
            get
            {
                return _Name;
            }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    NotifyPropertyChanged("Name");
                }
                // DisplayName is raised even when the name is unchanged.
                NotifyPropertyChanged("DisplayName");
            }
        }

        public string DisplayName
        {
            get
            {
                // A number with no name gives "<Unnamed>"; no number gives an empty string. The
                // calling page will not use "<Unnamed>" as a call display name.
                if (!(String.IsNullOrEmpty(PhoneNumber)))
                {
                    return (String.IsNullOrEmpty(Name)) ? "<Unnamed>" : Name;
                }
                else
                {
                    return "";
                }
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
                if (value != _PhoneNumber)
                {
                    _PhoneNumber = value;
                    // Every computed property depends on the number, so a real change refreshes
                    // them all.
                    NotifyAllProperties();
                }
            }
        }

        public Stream PicStream
        {
            get
            {
                return _picStream;
            }
            set
            {
                // Setting the stream raises only Picture; the bitmap itself is built lazily in the
                // getter.
                lock (this)
                {
                    _picStream = value;
                    NotifyPropertyChanged("Picture");
                }
            }
        }

        public WriteableBitmap Picture
        {
            get
            {
                lock (this)
                {
                    try
                    {
                        if (_picStream != null)
                        {
                            // The stream is decoded again on every read of Picture, from its start.
                            _picStream.Position = 0;
                            // A null stream, or a decode that throws, falls through to a 1x1
                            // bitmap, so bindings never get null.
                            return Microsoft.Phone.PictureDecoder.DecodeJpeg(_picStream);
                        }
                    }
                    catch
                    {
                    }
                    return new WriteableBitmap(1, 1);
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
                // ViewMode and IsFave are computed from this, so they are raised on every set,
                // even if the value is unchanged.
                _EditMode = value;
                NotifyPropertyChanged("EditMode");
                NotifyPropertyChanged("ViewMode");
                NotifyPropertyChanged("IsFave");
            }
        }

        public Visibility ViewMode
        {
            get
            {
                // Visible only when there is a number and the entry is not being edited.
                return (!IsEmpty() && EditMode != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string LocalTZText
        {
            get 
            {
                string localtimezone = "";
                if (this.PhoneNumber.StartsWith("+") && App.AREACODE_TZ.IsInitialized())
                {
                    var timezones = App.AREACODE_TZ.GetIDDCodeInfoAtAreaCode(this.PhoneNumber);
                    // Text is produced only when exactly one time zone matches the number; more or
                    // fewer matches give an empty string.
                    if (timezones.Count == 1)
                    {
                        localtimezone = App.AREACODE_TZ.GetTimeFriendlyText(timezones);
                    }
                }
                return localtimezone; 
            }
        }

        public Visibility IsFave
        {
            get
            {
                // Collapsed when any favourite has the same number, this entry included; otherwise
                // it follows ViewMode.
                foreach (var item in App.ViewModel.Faves)
                {
                    if (item.PhoneNumber == this.PhoneNumber)
                    {
                        return Visibility.Collapsed;
                    }
                }
                return this.ViewMode;
            }
        }

        public ContactItemViewModel Clone()
        {
            var clone = new ContactItemViewModel();
            this.CopyTo(clone);
            return clone;
        }

        public bool IsEmpty()
        {
            return String.IsNullOrEmpty(_PhoneNumber);
        }

        public void CopyTo(ContactItemViewModel other)
        {
            other.Name = _Name;
            other.EditMode = _EditMode;
            // The number is copied after the name and edit mode, so its setter's full notification
            // pass sees the new values.
            other.PhoneNumber = _PhoneNumber;
            // The picture stream is shared with the copy, not duplicated; each read of Picture
            // decodes it from the start.
            other._picStream = _picStream;
        }

        public void ClearValues()
        {
            // The stream is cleared directly without its own notification; the number change that
            // follows raises Picture, but only if the number was not already empty.
            this._picStream = null;
            this.PhoneNumber = "";
            this.Name = "";
        }

        #region INotifyPropertyChanged Members
        private void NotifyAllProperties()
        {
            NotifyPropertyChanged("PhoneNumber");
            NotifyPropertyChanged("LocalTZText");
            NotifyPropertyChanged("IsFave");
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("EditMode");
            NotifyPropertyChanged("ViewMode");
            NotifyPropertyChanged("Picture");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
