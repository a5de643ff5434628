// Stand-in for Silverlight for Windows Phone's System.Windows.Controls, and for the controls of
// Microsoft.Phone.Controls and the Windows Phone Toolkit: pages, the frame, Pivot, ListPicker,
// ToggleSwitch and TiltEffect. They keep the state and raise the events; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>
    /// Carries nothing here, whereas Silverlight's SelectionChangedEventArgs lists the AddedItems
    /// and RemovedItems of the change.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// A plain flag here, so controls inside a disabled control stay enabled; in Silverlight,
        /// setting IsEnabled to false on a control also disables the controls it holds.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        private object _Content;

        public object Content
        {
            get
            {
                return _Content;
            }
            set
            {
                _Content = value;
                if (value is FrameworkElement)
                {
                    ((FrameworkElement)value).Parent = this;
                }
            }
        }

        internal override IEnumerable<FrameworkElement> _Children
        {
            get
            {
                return _Content is FrameworkElement ? new[] { (FrameworkElement)_Content } : new FrameworkElement[0];
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void _RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ToggleButton : ContentControl
    {
        private bool? _IsChecked = false;

        public bool? IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                // Only the value and the property change are stored here, whereas Silverlight's
                // ToggleButton also raises Checked, Unchecked or Indeterminate for the new value.
                _IsChecked = value;
                _OnPropertyChanged("IsChecked");
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    /// <summary>
    /// A new Text raises TextChanged through the dispatcher, as Silverlight does.
    /// </summary>
    public class TextBox : Control
    {
        private string _Text = "";

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                if (value != _Text)
                {
                    _Text = value ?? "";
                    Dispatcher.BeginInvoke(() => TextChanged?.Invoke(this, new TextChangedEventArgs()));
                }
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override IEnumerable<FrameworkElement> _Children
        {
            get
            {
                foreach (UIElement child in Children)
                {
                    if (child is FrameworkElement)
                    {
                        yield return (FrameworkElement)child;
                    }
                }
            }
        }
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
    }

    /// <summary>
    /// Keeps its XAML; each item of an ItemsControl gets a new instance with its own name scope.
    /// </summary>
    public class DataTemplate
    {
        internal System.Xml.Linq.XElement _Xml;
        internal object _Component;
        internal System.Reflection.Assembly _Assembly;

        internal FrameworkElement _Instantiate()
        {
            return XamlLoader._Instantiate(this);
        }
    }

    public class ItemsControl : Control
    {
        private IEnumerable _ItemsSource;
        internal readonly List<FrameworkElement> _Containers = new List<FrameworkElement>();

        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get
            {
                return _ItemsSource;
            }
            set
            {
                if (value == _ItemsSource)
                {
                    return;
                }
                if (_ItemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)_ItemsSource).CollectionChanged -= _SourceChanged;
                }
                _ItemsSource = value;
                if (value is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)value).CollectionChanged += _SourceChanged;
                }
                _Refresh();
            }
        }

        internal override IEnumerable<FrameworkElement> _Children
        {
            get
            {
                return _Containers;
            }
        }

        private void _SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _Refresh();
        }

        /// <summary>
        /// Makes the items' elements anew: an element item stands for itself, any other item gets
        /// the template (or a TextBlock of its text) with the item as DataContext.
        /// </summary>
        internal void _Refresh()
        {
            if (_ItemsSource != null)
            {
                Items.Clear();
                foreach (object item in _ItemsSource)
                {
                    Items.Add(item);
                }
            }
            foreach (FrameworkElement old in _Containers)
            {
                if (!Items.Contains(old))
                {
                    old._Detach();
                }
            }
            _Containers.Clear();
            foreach (object item in Items)
            {
                FrameworkElement container = item as FrameworkElement;
                if (container == null)
                {
                    container = ItemTemplate != null ? ItemTemplate._Instantiate() : new TextBlock { Text = Convert.ToString(item) };
                    container.DataContext = item;
                }
                container.Parent = this;
                _Containers.Add(container);
            }
            _ItemsChanged();
        }

        internal virtual void _ItemsChanged()
        {
        }
    }

    /// <summary>
    /// SelectedIndex and SelectedItem move together; a change raises SelectionChanged at once.
    /// </summary>
    public class Selector : ItemsControl
    {
        private int _SelectedIndex = -1;
        internal bool _AlwaysSelected;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                if (value != _SelectedIndex)
                {
                    _SelectedIndex = value;
                    _OnPropertyChanged("SelectedIndex");
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Read-only here, while Silverlight's Selector also lets SelectedItem be set to pick an
        /// item.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return (_SelectedIndex >= 0 && _SelectedIndex < Items.Count) ? Items[_SelectedIndex] : null;
            }
        }

        internal override void _ItemsChanged()
        {
            if (_SelectedIndex >= Items.Count)
            {
                _SelectedIndex = -1;
            }
            if (_AlwaysSelected && _SelectedIndex < 0 && Items.Count > 0)
            {
                _SelectedIndex = 0;
            }
        }
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// Does nothing here because nothing is drawn; Silverlight's ListBox scrolls so that the
        /// item shows.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        internal Uri _Source;

        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Leaving this page: OnNavigatingFrom, then OnNavigatedFrom.
        /// </summary>
        internal void _Leave(Uri uri, NavigationMode mode)
        {
            // Cancel set in OnNavigatingFrom is not read here, so OnNavigatedFrom always follows,
            // whereas the phone stops a cancelable navigation when a page sets Cancel.
            OnNavigatingFrom(new NavigatingCancelEventArgs(uri, mode));
            OnNavigatedFrom(new NavigationEventArgs(uri, mode));
        }

        internal void _Arrive(NavigationMode mode)
        {
            OnNavigatedTo(new NavigationEventArgs(_Source, mode));
        }
    }

    /// <summary>
    /// Makes itself the phone's frame when created; keeps the back stack of page instances.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> _BackStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService _Service;

        public PhoneApplicationFrame()
        {
            _Service = new NavigationService(this);
            PhoneHost._Frame = this;
        }

        public event NavigatedEventHandler Navigated;
        /// <summary>
        /// Nothing in this stub raises NavigationFailed; the phone's frame raises it when a
        /// navigation fails.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

        internal bool _CanGoBack
        {
            get
            {
                return _BackStack.Count > 0;
            }
        }

        internal void _Navigate(Uri uri)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null)
            {
                old._Leave(uri, NavigationMode.New);
                _BackStack.Push(old);
            }
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader._ClassOf(uri));
            page._Source = uri;
            page.NavigationService = _Service;
            _Show(page, NavigationMode.New);
        }

        internal void _GoBack()
        {
            PhoneApplicationPage page = _BackStack.Pop();
            ((PhoneApplicationPage)Content)._Leave(page._Source, NavigationMode.Back);
            _Show(page, NavigationMode.Back);
        }

        private void _Show(PhoneApplicationPage page, NavigationMode mode)
        {
            Content = page;
            page._Arrive(mode);
            Navigated?.Invoke(this, new NavigationEventArgs(page._Source, mode));
            page._RaiseLoaded();
            PhoneHost._Print("page: " + page._Source);
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class ListPicker : Selector
    {
        public ListPicker()
        {
            _AlwaysSelected = true;
        }

        public object Header { get; set; }
    }

    public class Pivot : Selector
    {
        public Pivot()
        {
            _AlwaysSelected = true;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }

    /// <summary>
    /// Only stores its values: there is no renderer to tilt.
    /// </summary>
    public static class TiltEffect
    {
        private static readonly ConditionalWeakTable<DependencyObject, object> s_Enabled = new ConditionalWeakTable<DependencyObject, object>();

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            s_Enabled.AddOrUpdate(source, value);
        }
    }
}
