// Stand-in for Microsoft.Phone: the application bar and lifetime service, the launchers and
// choosers, the contact store, the marketplace licence, PictureDecoder, and
// IsolatedStorageSettings. What the phone shows for them prints one line each (see PhoneHost).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.UserData;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// There is no Current or State here, unlike the phone's PhoneApplicationService; the four
    /// events are raised only when PhoneHost calls the internal methods below.
    /// </summary>
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void _Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void _Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }

        internal void _Activate()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void _Deactivate()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        /// <summary>
        /// These are plain lists, so any number of buttons is kept here, whereas the phone's
        /// application bar allows at most four icon buttons.
        /// </summary>
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
        }

        public ApplicationBarMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void _RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    /// <summary>
    /// Only stores its values: there is no screen.
    /// </summary>
    public static class SystemTray
    {
        private static readonly ConditionalWeakTable<DependencyObject, object> s_Visible = new ConditionalWeakTable<DependencyObject, object>();

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            s_Visible.AddOrUpdate(element, isVisible);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }
    }

    public class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

        public void Show()
        {
            // The call line is printed at once, without the confirmation the phone asks for before
            // it dials.
            PhoneHost._ShowLauncher(() => ("call: " + PhoneNumber + " " + DisplayName).TrimEnd());
        }
    }

    /// <summary>
    /// Lists the contacts, numbered; the user's next input is a number or "cancel".
    /// </summary>
    public class PhoneNumberChooserTask
    {
        public event EventHandler<PhoneNumberResult> Completed;

        public void Show()
        {
            PhoneHost._ShowTask(() =>
            {
                List<Contact> contacts = Contact._All();
                PhoneHost._Print("chooser: " + string.Join(" ", contacts.Select((c, i) => (i + 1) + ") " + c.DisplayName + " " + c._Number)));
                int choice;
                PhoneNumberResult result = new PhoneNumberResult { TaskResult = TaskResult.Cancel };
                if (int.TryParse(PhoneHost._Ask(), out choice) && choice >= 1 && choice <= contacts.Count)
                {
                    result = new PhoneNumberResult { TaskResult = TaskResult.OK, PhoneNumber = contacts[choice - 1]._Number, DisplayName = contacts[choice - 1].DisplayName };
                }
                return () => Completed?.Invoke(this, result);
            });
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            PhoneHost._ShowLauncher(() => "marketplace: detail");
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            PhoneHost._ShowLauncher(() => "marketplace: review");
        }
    }

    /// <summary>
    /// Prints the address; nothing is fetched.
    /// </summary>
    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            PhoneHost._ShowLauncher(() => "browser: " + URL);
        }
    }
}

namespace Microsoft.Phone.UserData
{
    public enum FilterKind
    {
        None,
        PhoneNumber
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        public IEnumerable<Contact> Results { get; internal set; }
        public object State { get; internal set; }
    }

    /// <summary>
    /// The contact store: a text file, one contact a line, "Name|number|picture.jpg" (the picture
    /// optional, beside the file).
    /// </summary>
    public class Contact
    {
        internal string _Number;
        internal string _Picture;

        public string DisplayName { get; internal set; }

        public Stream GetPicture()
        {
            return string.IsNullOrEmpty(_Picture) ? null : File.OpenRead(_Picture);
        }

        internal static List<Contact> _All()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(PhoneHost.ContactsFile));
            return File.ReadAllLines(PhoneHost.ContactsFile)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split('|'))
                .Select(f => new Contact { DisplayName = f[0], _Number = f[1], _Picture = f.Length > 2 && f[2].Length > 0 ? Path.Combine(folder, f[2]) : null })
                .ToList();
        }

        internal static string _Digits(string number)
        {
            return new string(number.Where(ch => char.IsDigit(ch) || ch == '+').ToArray());
        }
    }

    /// <summary>
    /// A search answers through the dispatcher, as the phone's does.
    /// </summary>
    public class Contacts
    {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            // filterKind is ignored, so every search compares phone numbers and FilterKind.None
            // finds only contacts whose number matches the filter; the phone returns all contacts
            // for FilterKind.None.
            System.Windows.Threading.Dispatcher._Current.BeginInvoke(() =>
            {
                List<Contact> found = Contact._All().Where(c => Contact._Digits(c._Number) == Contact._Digits(filter)).ToList();
                SearchCompleted?.Invoke(this, new ContactsSearchEventArgs { Results = found, State = state });
            });
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// This stand-in has no purchases: the app is always a trial, and its own trial rules decide.
    /// </summary>
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

namespace Microsoft.Phone
{
    /// <summary>
    /// Hands on to StbImageSharp; pixels are ARGB as Silverlight's WriteableBitmap keeps them.
    /// Like the phone's, it reads the stream from where it stands.
    /// </summary>
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            MemoryStream rest = new MemoryStream();
            source.CopyTo(rest);
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(rest.ToArray(), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            WriteableBitmap bitmap = new WriteableBitmap(image.Width, image.Height);
            byte[] d = image.Data;
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                bitmap.Pixels[i] = (d[4 * i + 3] << 24) | (d[4 * i] << 16) | (d[4 * i + 1] << 8) | d[4 * i + 2];
            }
            return bitmap;
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    internal class SchedulerMarker
    {
    }
}

namespace Microsoft.Devices
{
    internal class DevicesMarker
    {
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Kept in the application's isolated store, one "key TAB type TAB value" line each; only
    /// bool, int and string values are saved, others live in memory only.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FILE = "__ApplicationSettings";
        private static IsolatedStorageSettings s_ApplicationSettings;
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (s_ApplicationSettings == null)
                {
                    s_ApplicationSettings = new IsolatedStorageSettings();
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(FILE))
                    {
                        using (StreamReader reader = new StreamReader(store.OpenFile(FILE, FileMode.Open)))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                string[] f = line.Split('\t');
                                s_ApplicationSettings._Values[f[0]] = Convert.ChangeType(f[2], Type.GetType("System." + f[1]), CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
                return s_ApplicationSettings;
            }
        }

        public object this[string key]
        {
            get
            {
                return _Values[key];
            }
            set
            {
                _Values[key] = value;
            }
        }

        public bool Contains(string key)
        {
            return _Values.ContainsKey(key);
        }

        public void Save()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (StreamWriter writer = new StreamWriter(store.CreateFile(FILE)))
            {
                foreach (KeyValuePair<string, object> pair in _Values)
                {
                    if (pair.Value is bool || pair.Value is int || pair.Value is string)
                    {
                        writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().Name + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }
}
