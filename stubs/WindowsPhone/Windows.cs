// Stand-in for Silverlight for Windows Phone's System.Windows: the element tree, the application,
// resources and message boxes. Only the members that CallingCardApp, its views and the phone use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get
            {
                return Dispatcher._Current;
            }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;

        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>
        /// Only this element's own handlers run here. In Silverlight, MouseLeftButtonUp is a routed
        /// event that bubbles on to the parents until one sets Handled.
        /// </summary>
        internal void _RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            MouseLeftButtonUp?.Invoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _DataContext;
        private bool _HasDataContext;
        private ResourceDictionary _Resources;
        internal Dictionary<string, FrameworkElement> _NameScope;
        internal readonly List<BindingExpression> _Bindings = new List<BindingExpression>();

        public string Name { get; set; }
        /// <summary>
        /// Width starts at 0 in this stub, whereas Silverlight's FrameworkElement starts it at
        /// double.NaN for an automatic width.
        /// </summary>
        public double Width { get; set; }
        public DependencyObject Parent { get; internal set; }

        public event RoutedEventHandler Loaded;

        public ResourceDictionary Resources
        {
            get
            {
                if (_Resources == null)
                {
                    _Resources = new ResourceDictionary { _Next = () => Application.Current.Resources };
                }
                return _Resources;
            }
        }

        /// <summary>
        /// Inherited from the parent unless set here; a change re-evaluates the bindings below.
        /// </summary>
        public object DataContext
        {
            get
            {
                if (_HasDataContext)
                {
                    return _DataContext;
                }
                FrameworkElement parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set
            {
                _DataContext = value;
                _HasDataContext = true;
                _DataContextChanged();
            }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
            {
                if (e._NameScope != null)
                {
                    FrameworkElement found;
                    return e._NameScope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> _Children
        {
            get
            {
                return new FrameworkElement[0];
            }
        }

        internal bool _HasLocalResource(object key, out object value)
        {
            value = null;
            return _Resources != null && _Resources._TryFind(key, out value, false);
        }

        internal void _DataContextChanged()
        {
            foreach (BindingExpression binding in _Bindings.ToArray())
            {
                binding._Update();
            }
            foreach (FrameworkElement child in _Children)
            {
                if (!child._HasDataContext)
                {
                    child._DataContextChanged();
                }
            }
        }

        /// <summary>
        /// Drops this subtree's bindings, for elements that an items control throws away.
        /// </summary>
        internal void _Detach()
        {
            foreach (BindingExpression binding in _Bindings)
            {
                binding._Detach();
            }
            _Bindings.Clear();
            foreach (FrameworkElement child in _Children)
            {
                child._Detach();
            }
        }

        internal void _RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            foreach (FrameworkElement child in new List<FrameworkElement>(_Children))
            {
                child._RaiseLoaded();
            }
        }

        /// <summary>
        /// Called by the properties that a TwoWay binding writes back.
        /// </summary>
        internal void _OnPropertyChanged(string property)
        {
            foreach (BindingExpression binding in _Bindings.ToArray())
            {
                if (binding._Property.Name == property)
                {
                    binding._WriteBack();
                }
            }
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary { _Next = () => PhoneHost.Theme };
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader._LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// A content file of the application's package (copied beside the program that runs it), or
        /// null where there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            // Only a loose file on disk is read here, whereas Silverlight also resolves
            // "/Assembly;component/" Uris to resources inside an assembly.
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }

        internal void _RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _Entries = new Dictionary<object, object>();
        private Uri _Source;
        internal Func<ResourceDictionary> _Next;

        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public Uri Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
                XamlLoader._LoadComponent(this, value);
            }
        }

        public object this[object key]
        {
            // Reading through this indexer falls back through _Next, first to the application's
            // resources and then to the theme. Silverlight's indexer looks only in this dictionary
            // and its merged dictionaries.
            get
            {
                object value;
                _TryFind(key, out value, true);
                return value;
            }
            set
            {
                _Entries[key] = value;
            }
        }

        internal bool _TryFind(object key, out object value, bool further)
        {
            if (_Entries.TryGetValue(key, out value))
            {
                return true;
            }
            for (int i = MergedDictionaries.Count - 1; i >= 0; i--)
            {
                if (MergedDictionaries[i]._TryFind(key, out value, false))
                {
                    return true;
                }
            }
            ResourceDictionary next = (further && _Next != null) ? _Next() : null;
            return next != null && next._TryFind(key, out value, true);
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // No dialog appears and nothing waits: the text goes to PhoneHost._Print and OK comes
            // back at once. Silverlight blocks until the user dismisses the box.
            PhoneHost._Print("message: " + messageBoxText);
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// With OKCancel, the user's next input is the answer.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneHost._Print("message: " + caption + ": " + messageBoxText);
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return PhoneHost._Ask() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// The contentType argument is dropped and this class has no ContentType property, unlike
        /// Silverlight's StreamResourceInfo, which keeps it.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// One queue for the whole phone; the phone runs it after each step until it is empty.
    /// </summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher _Current = new Dispatcher();
        private readonly Queue<Action> _Queue = new Queue<Action>();

        /// <summary>
        /// This returns nothing, whereas Silverlight's BeginInvoke returns a DispatcherOperation
        /// for the queued call.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (_Queue)
            {
                _Queue.Enqueue(a);
            }
        }

        internal Action _Dequeue()
        {
            lock (_Queue)
            {
                return _Queue.Count > 0 ? _Queue.Dequeue() : null;
            }
        }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : NavigationEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) : base(uri, mode)
        {
        }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Navigation runs through the dispatcher, after the handler that asked for it.
    /// </summary>
    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _Frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _Frame = frame;
        }

        public bool Navigate(Uri source)
        {
            Dispatcher._Current.BeginInvoke(() => _Frame._Navigate(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher._Current.BeginInvoke(_Frame._GoBack);
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// "#AARRGGBB", "#RRGGBB" or a colour name.
        /// </summary>
        internal static Color _Parse(string text)
        {
            if (!text.StartsWith("#"))
            {
                System.Drawing.Color named = System.Drawing.Color.FromName(text);
                return FromArgb(named.A, named.R, named.G, named.B);
            }
            uint argb = Convert.ToUInt32(text.Substring(1), 16) | (text.Length == 7 ? 0xFF000000 : 0);
            return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public override string ToString()
        {
            return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageSource
    {
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            // Only a FrameworkElement's Parent is returned, and any other object gives null.
            // Silverlight also finds the visual parent of other UIElements.
            FrameworkElement element = reference as FrameworkElement;
            return element == null ? null : element.Parent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    /// <summary>
    /// Nothing is ever loaded from UriSource, so PixelWidth and PixelHeight stay 0. Silverlight
    /// sets them once the image has been decoded.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get; private set; }
    }
}

namespace System.Windows.Ink
{
    internal class InkMarker
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal class AnimationMarker
    {
    }
}
