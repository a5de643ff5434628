// Stand-in for the phone itself: starts the application as the phone does, plays the application
// lifetime, the tasks and the Back and Start keys, and takes typed taps instead of touches.
// What the phone shows prints one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public static class PhoneHost
    {
        private static readonly Queue<Func<Action>> s_Tasks = new Queue<Func<Action>>();
        private static TextReader s_Input = TextReader.Null;
        private static bool s_Closed;
        internal static PhoneApplicationFrame _Frame;

        /// <summary>
        /// The phone's theme resources, dark unless the phone starts light.
        /// </summary>
        public static ResourceDictionary Theme { get; private set; } = _MakeTheme(false);

        public static string ContactsFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "contacts.txt");

        private static ResourceDictionary _MakeTheme(bool light)
        {
            Color background = Color._Parse(light ? "#FFFFFFFF" : "#FF000000");
            Color foreground = Color._Parse(light ? "#DE000000" : "#FFFFFFFF");
            Color accent = Color._Parse("#FF1BA1E2");
            // Only these four resources are defined here, whereas the phone's theme also has many
            // others, such as PhoneAccentBrush and the font sizes.
            ResourceDictionary theme = new ResourceDictionary();
            theme["PhoneBackgroundColor"] = background;
            theme["PhoneForegroundColor"] = foreground;
            theme["PhoneAccentColor"] = accent;
            theme["PhoneForegroundBrush"] = new SolidColorBrush(foreground);
            return theme;
        }

        /// <summary>
        /// Starts the application in the assembly, then takes one typed input a line until the
        /// input ends or the application closes. Returns the exit code.
        /// </summary>
        public static int Run(Assembly app, bool light, TextReader input)
        {
            s_Input = input;
            Theme = _MakeTheme(light);
            Type appType = app.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            _Guard(() => Activator.CreateInstance(appType));
            _Guard(_Service._Launch);
            XElement manifest = XElement.Load(Path.Combine(Path.GetDirectoryName(app.Location), "Properties", "WMAppManifest.xml"));
            string start = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            _Guard(() => _Frame._Navigate(new Uri("/" + start, UriKind.Relative)));
            _Settle();
            string line;
            while (!s_Closed && (line = input.ReadLine()) != null)
            {
                _Guard(() => _Do(line.Trim()));
                _Settle();
            }
            if (!s_Closed)
            {
                _Guard(_Close);
            }
            return 0;
        }

        internal static void _Print(string text)
        {
            Console.Out.WriteLine(text);
            Console.Out.Flush();
        }

        /// <summary>
        /// The user's next input, as the answer to what the phone asked.
        /// </summary>
        internal static string _Ask()
        {
            string answer = s_Input.ReadLine();
            return answer == null ? null : answer.Trim();
        }

        /// <summary>
        /// A task shows once the running handler has returned; the function prints what the phone
        /// shows and gives what to raise when the application is back.
        /// </summary>
        internal static void _ShowTask(Func<Action> task)
        {
            s_Tasks.Enqueue(task);
        }

        /// <summary>
        /// A launcher: the phone shows its line, and nothing comes back.
        /// </summary>
        internal static void _ShowLauncher(Func<string> shown)
        {
            _ShowTask(() =>
            {
                _Print(shown());
                return null;
            });
        }

        /// <summary>
        /// An exception from the application raises UnhandledException; unhandled, the phone
        /// prints it and ends with 1.
        /// </summary>
        private static void _Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(inner, false);
                if (Application.Current != null)
                {
                    Application.Current._RaiseUnhandledException(e);
                }
                if (!e.Handled)
                {
                    _Print("unhandled: " + inner);
                    Environment.Exit(1);
                }
            }
        }

        private static void _Settle()
        {
            while (!s_Closed)
            {
                Action next = Dispatcher._Current._Dequeue();
                if (next != null)
                {
                    _Guard(next);
                }
                else if (s_Tasks.Count > 0)
                {
                    Func<Action> task = s_Tasks.Dequeue();
                    _Guard(() => _RunTask(task));
                }
                else
                {
                    return;
                }
            }
        }

        private static PhoneApplicationService _Service
        {
            get
            {
                return Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();
            }
        }

        private static PhoneApplicationPage _Page
        {
            get
            {
                return (PhoneApplicationPage)_Frame.Content;
            }
        }

        /// <summary>
        /// Leaving the application for a task (or none, for the Start key) and coming back.
        /// </summary>
        private static void _RunTask(Func<Action> task)
        {
            _Page._Leave(new Uri("app://external/"), NavigationMode.New);
            // The application stays in memory with its pages and back stack between deactivation
            // and activation here, whereas the phone may tombstone it and later start it anew from
            // its saved state.
            _Service._Deactivate();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Action completed = task == null ? null : task();
            _Service._Activate();
            if (completed != null)
            {
                completed();
            }
            _Page._Arrive(NavigationMode.Back);
            _Page._RaiseLoaded();
        }

        private static void _Close()
        {
            _Page._Leave(new Uri("app://external/"), NavigationMode.Back);
            _Service._Close();
            IsolatedStorageSettings.ApplicationSettings.Save();
            s_Closed = true;
        }

        private static void _Do(string line)
        {
            string[] words = line.Split(' ');
            switch (words[0])
            {
                case "":
                    return;
                case "show":
                    _Show();
                    return;
                case "tap":
                    _Tap(words.Length > 3 ? _InItem(words[1], words[2]) : _Page, words.Length > 3 ? words[3] : line.Substring(4));
                    return;
                case "select":
                    FrameworkElement scope = words.Length > 3 ? _InItem(words[1], words[2]) : _Page;
                    Selector selector = _Find(scope, words[words.Length - 2]) as Selector;
                    if (selector != null)
                    {
                        selector.SelectedIndex = int.Parse(words.Last());
                    }
                    return;
                case "type":
                    TextBox box = _Find(_Page, words[1]) as TextBox;
                    if (box != null)
                    {
                        box.Text = string.Join(" ", words.Skip(2));
                    }
                    return;
                case "back":
                    if (_Frame._CanGoBack)
                    {
                        _Frame._GoBack();
                    }
                    else
                    {
                        _Close();
                    }
                    return;
                case "home":
                    _ShowTask(null);
                    return;
                case "wait":
                    System.Threading.Thread.Sleep(int.Parse(words[1]));
                    return;
                default:
                    _Print("nothing asked for: " + line);
                    return;
            }
        }

        private static FrameworkElement _Find(FrameworkElement scope, string name)
        {
            FrameworkElement found = scope == null ? null : scope.FindName(name) as FrameworkElement;
            if (found == null)
            {
                _Print("no element: " + name);
            }
            else if (!_IsShown(found))
            {
                _Print("not shown: " + name);
                return null;
            }
            return found;
        }

        private static FrameworkElement _InItem(string list, string index)
        {
            ItemsControl items = _Find(_Page, list) as ItemsControl;
            int i = int.Parse(index);
            if (items != null && i < items._Containers.Count)
            {
                return items._Containers[i];
            }
            _Print("no item: " + list + " " + index);
            return null;
        }

        private static bool _IsShown(FrameworkElement element)
        {
            for (FrameworkElement e = element; e != null; e = e.Parent as FrameworkElement)
            {
                Pivot pivot = e.Parent as Pivot;
                if (e.Visibility == Visibility.Collapsed || (pivot != null && pivot.SelectedItem != e))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool _IsDisabled(FrameworkElement element)
        {
            Control control = element as Control;
            return control != null && !control.IsEnabled;
        }

        private static void _Tap(FrameworkElement scope, string name)
        {
            if (scope == null)
            {
                return;
            }
            FrameworkElement element = scope.FindName(name) as FrameworkElement;
            ApplicationBarMenuItem item = _AppBar().FirstOrDefault(b => b.Text == name);
            if (element == null && item != null)
            {
                if (item.IsEnabled)
                {
                    item._RaiseClick();
                }
                return;
            }
            element = _Find(scope, name);
            if (_IsDisabled(element))
            {
                _Print("disabled: " + name);
            }
            else if (element is Button)
            {
                ((Button)element)._RaiseClick();
            }
            else if (element is ToggleButton)
            {
                ToggleButton toggle = (ToggleButton)element;
                toggle.IsChecked = !(toggle.IsChecked ?? false);
            }
            else if (element != null)
            {
                // Only MouseLeftButtonUp is raised here, passed up through the parents until a
                // handler marks it handled; a touch on the phone also raises MouseLeftButtonDown
                // before it and the Tap event, and neither is raised here.
                MouseButtonEventArgs e = new MouseButtonEventArgs();
                for (UIElement e2 = element; e2 != null && !e.Handled; e2 = ((FrameworkElement)e2).Parent as UIElement)
                {
                    e2._RaiseMouseLeftButtonUp(e);
                }
            }
        }

        private static IEnumerable<ApplicationBarMenuItem> _AppBar()
        {
            ApplicationBar bar = _Page.ApplicationBar;
            if (bar == null || !bar.IsVisible)
            {
                return new ApplicationBarMenuItem[0];
            }
            return bar.Buttons.Concat(bar.IsMenuEnabled ? bar.MenuItems : new List<ApplicationBarMenuItem>());
        }

        #region show

        private static void _Show()
        {
            _Lines(_Page, "");
            List<ApplicationBarMenuItem> bar = _AppBar().ToList();
            if (bar.Count > 0)
            {
                _Print("appbar: " + string.Join(" ", bar.Select(b => "(" + b.Text + ")" + (b.IsEnabled ? "" : " disabled"))));
            }
        }

        /// <summary>
        /// Each visible element a line; a list a line an item, with * on the selected one; a
        /// Pivot only its selected item.
        /// </summary>
        private static void _Lines(FrameworkElement element, string indent)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            Selector selector = element as Selector;
            if (element is Pivot)
            {
                _Lines(selector.SelectedItem as FrameworkElement, indent);
            }
            else if (element is ItemsControl)
            {
                ItemsControl items = (ItemsControl)element;
                _Print(indent + element.Name + ":" + (_IsDisabled(element) ? " disabled" : ""));
                for (int i = 0; i < items._Containers.Count; i++)
                {
                    List<string> texts = new List<string>();
                    _Texts(items._Containers[i], texts);
                    string mark = selector != null && selector.SelectedIndex == i ? "* " : "  ";
                    _Print(indent + mark + i + ". " + string.Join(" ", texts));
                }
            }
            else if (element is Panel || (element is ContentControl && !(element is Button) && !(element is ToggleButton)))
            {
                if (element is PivotItem)
                {
                    _Print(indent + "== " + ((PivotItem)element).Header + " ==");
                }
                foreach (FrameworkElement child in element._Children)
                {
                    _Lines(child, indent);
                }
            }
            else
            {
                List<string> texts = new List<string>();
                _Texts(element, texts);
                if (texts.Count > 0)
                {
                    _Print(indent + string.Join(" ", texts));
                }
            }
        }

        /// <summary>
        /// The visible texts of an element and what it holds, on one line.
        /// </summary>
        private static void _Texts(FrameworkElement element, List<string> texts)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            string disabled = _IsDisabled(element) ? " disabled" : "";
            if (element is TextBlock)
            {
                if (!string.IsNullOrEmpty(((TextBlock)element).Text))
                {
                    texts.Add(((TextBlock)element).Text.Replace("\r\n", " ").Trim());
                }
            }
            else if (element is TextBox)
            {
                texts.Add("[" + element.Name + ": " + ((TextBox)element).Text + "]" + disabled);
            }
            else if (element is Image)
            {
                BitmapImage image = ((Image)element).Source as BitmapImage;
                BitmapSource bitmap = ((Image)element).Source as BitmapSource;
                if (bitmap != null)
                {
                    texts.Add("<" + (image != null ? Path.GetFileName(image.UriSource.OriginalString) : bitmap.PixelWidth + "x" + bitmap.PixelHeight) + ">");
                }
            }
            else if (element is ToggleButton)
            {
                object label = element is ToggleSwitch ? ((ToggleSwitch)element).Header : ((ToggleButton)element).Content;
                texts.Add((((ToggleButton)element).IsChecked == true ? "[x] " : "[ ] ") + label + disabled);
            }
            else if (element is Button)
            {
                List<string> inner = new List<string>();
                object content = ((Button)element).Content;
                if (content is FrameworkElement)
                {
                    _Texts((FrameworkElement)content, inner);
                }
                texts.Add("(" + (content is string ? content : string.Join(" ", inner.Prepend(element.Name))) + ")" + disabled);
            }
            else if (element is Selector && !(element is ListBox))
            {
                List<string> inner = new List<string>();
                Selector selector = (Selector)element;
                if (selector.SelectedIndex >= 0)
                {
                    _Texts(selector._Containers[selector.SelectedIndex], inner);
                }
                texts.Add("{" + string.Join(" ", inner) + "}" + disabled);
            }
            else
            {
                foreach (FrameworkElement child in element._Children)
                {
                    _Texts(child, texts);
                }
            }
        }

        #endregion
    }
}
