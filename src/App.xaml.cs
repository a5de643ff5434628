using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace CallingCardApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        private static String CARDS_FILE = "CardsFile.dat";
        public static IsolatedStorageSettings UserSettings = IsolatedStorageSettings.ApplicationSettings;
         
        //
        // Default ViewModel
        //
        private static MainViewModel viewModel = null;
        public static MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = new MainViewModel();
                }
                return viewModel;
            }
        }
        //
        // Card to edit between pages
        //
        private static CardItemViewModel cardToEdit = null;
        public static CardItemViewModel CardToEdit
        {
            get
            {
                return cardToEdit;
            }
            set
            {
                cardToEdit = value;
            }
        }


        private static DialingOrderViewModel dialingOrderViewModel = null;
        public static DialingOrderViewModel DialingOrderViewModel
        {
            get
            {
                return dialingOrderViewModel;
            }
            set
            {
                dialingOrderViewModel = value;
            }
        }

        //Assumptions: File is never empty, and every line has some content (OK since we wrote it)
        public void LoadSettings()
        {            
            // Reads the file written by SaveSettings. Only IndexOutOfRangeException is caught;
            // other I/O or parse errors propagate to the caller.
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            bool useDefaults = true;
            try
            {                
                if (isoFile.FileExists(CARDS_FILE))
                {
                    useDefaults = false;
                    // Faves is not cleared here, so loaded favorites are appended to whatever it
                    // already holds.
                    ViewModel.Items.Clear();
                    ViewModel.Recents.Clear();
                    using (StreamReader sr = new StreamReader(isoFile.OpenFile(CARDS_FILE, FileMode.Open)))
                    {
                        // The sections must be read in the order SaveSettings writes them:
                        // Recents, Faves, NumberChosen, Cards. Each marker is read whether or not
                        // the section before it matched, so a missing marker shifts every later
                        // section.
                        String line = sr.ReadLine();
                        if (line == "$Recents$")
                        {
                            line = sr.ReadLine();
                            int c = 0;
                            if (int.TryParse(line, out c))
                            {
                            // Each contact takes two lines, name then number. A short file gives
                            // null for the missing lines rather than throwing.
                            for (int i = 0; i < c; i++)
                                {
                                    ContactItemViewModel newRecContact = new ContactItemViewModel();
                                    newRecContact.Name = sr.ReadLine();
                                    newRecContact.PhoneNumber = sr.ReadLine();
                                    ViewModel.Recents.Add(newRecContact);
                                }
                            }
                        }

                        line = sr.ReadLine();
                        if (line == "$Faves$")
                        {
                            line = sr.ReadLine();
                            int c = 0;
                            if (int.TryParse(line, out c))
                            {
                                for (int i = 0; i < c; i++)
                                {
                                    ContactItemViewModel newFaveContact = new ContactItemViewModel();
                                    newFaveContact.Name = sr.ReadLine();
                                    newFaveContact.PhoneNumber = sr.ReadLine();
                                    ViewModel.Faves.Add(newFaveContact);
                                }
                            }
                        }

                        line = sr.ReadLine();
                        if (line == "$NumberChosen$")
                        {
                            ViewModel.NumberChosen = sr.ReadLine();                            
                        }

                        line = sr.ReadLine();
                        // Ids are numbered again from 1 in file order on each load, so they are
                        // not stable across saves that reorder or delete cards.
                        int id = 1;
                        if (line == "$Cards$")
                        {                            
                            // Skips the header line that SaveSettings writes right after
                            // "$Cards$".
                            line = sr.ReadLine();
                            while ((line = sr.ReadLine()) != null)
                            {
                                String[] sp = line.Split(new string[] { "|" }, StringSplitOptions.None);
                                // Each card line holds the fields
                                // Name|Pattern|AccessNumber|Pin|DestFindRep and a trailing '|'. A
                                // line with fewer than five fields throws
                                // IndexOutOfRangeException, which ends the whole load and keeps
                                // only the cards read so far.
                                CardItemViewModel loadedCard = new CardItemViewModel()
                                {
                                    Id = id++,
                                    Name = sp[0],
                                    Pattern = sp[1],
                                    AccessNumber = sp[2],
                                    Pin = sp[3],
                                    DestFindRep = sp[4]
                                };
                                ViewModel.Items.Add(loadedCard);
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {

            }         
            isoFile.Dispose();
            // Defaults apply only when no file exists. An existing file that yields no cards
            // leaves the list empty and adds no Faves slots.
            if (useDefaults == true && ViewModel.Items.Count == 0)
            {
                // Fills Faves with MAX_FAVES empty slots. The Settings page indexes Faves from 0
                // to MAX_FAVES-1 and relies on these slots existing.
                for (uint i = 0; i < Settings.MAX_FAVES; i++)
                {
                    ViewModel.Faves.Add(new ContactItemViewModel());
                }
                CardItemViewModel SamCard = new CardItemViewModel()
                {
                    Id = 1,
                    AccessNumber = "1-800-123-4567",
                    Name = "Sample 1",
                    Pattern = "[a],,,[p],,,[n]"
                };
                ViewModel.Items.Add(SamCard);
                SamCard = new CardItemViewModel()
                {
                    Id = 2,
                    AccessNumber = "",
                    Pin = "",
                    Name = "Sample 2 (To Edit before dialing)",
                    Pattern = "[a][p][n]",
                    DestFindRep = "+=00?1&"
                }; 
                ViewModel.Items.Add(SamCard);
            }
        }

        public void SaveSettings()
        {
            // The old file is deleted and then rewritten in full. If writing fails partway, the
            // next load reads a truncated file.
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();            
            if (isoFile.FileExists(CARDS_FILE))
            {
                isoFile.DeleteFile(CARDS_FILE);
            }
            using (System.IO.StreamWriter sw = new StreamWriter(isoFile.CreateFile(CARDS_FILE)))
            {
                sw.WriteLine("$Recents$");
                sw.WriteLine(ViewModel.Recents.Count.ToString());
                foreach (ContactItemViewModel contact in ViewModel.Recents)
                {
                    sw.WriteLine(contact.Name);
                    sw.WriteLine(contact.PhoneNumber);
                }
                sw.WriteLine("$Faves$");
                sw.WriteLine(ViewModel.Faves.Count.ToString());
                foreach (ContactItemViewModel contact in ViewModel.Faves)
                {
                    // Placeholder names are saved as an empty line so they do not come back as
                    // real names. The number is still written, which keeps two lines per entry.
                    if (contact.Name != "<NoFaveSet>" && contact.Name != "<Unnamed>")
                    {
                        sw.WriteLine(contact.Name);
                    }
                    else
                    {
                        sw.WriteLine(String.Empty);
                    }

                    sw.WriteLine(contact.PhoneNumber);
                }
                sw.WriteLine("$NumberChosen$");
                // This uses the backing field rather than the property, so it assumes the
                // ViewModel has already been created. LoadSettings in the constructor makes sure
                // it has.
                sw.WriteLine(viewModel.NumberChosen);
                sw.WriteLine("$Cards$");
                sw.WriteLine("Name,Pattern,AccessNumber,Pin,DestFindRep");
                foreach (CardItemViewModel card in ViewModel.Items)
                {
                    // A '|' inside any field would shift the columns when LoadSettings splits the
                    // line.
                    sw.WriteLine(card.Name + "|" + card.Pattern + "|" + card.AccessNumber + "|"
                        + card.Pin + "|" + card.DestFindRep + "|");
                }
                sw.Close();
            }
            isoFile.Dispose();
        }



        /// <summary>
        /// Applies the theme based on how the OS has been set by the user.
        /// </summary>
        private void ApplyTheme()
        {
            // Only the chosen theme dictionary stays merged; any other merged dictionaries are
            // removed as well.
            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
            var backgroundColor = Application.Current.Resources["PhoneBackgroundColor"];
            // Only pure white counts as light; every other background color gets the dark theme.
            if (backgroundColor.ToString() == "#FFFFFFFF")
            {
                // Light Mode, so remove Dark.xaml ResourceDictionary
                System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
                // ... and add Light.xaml ResourceDictionary
                var lightThemeResources = new ResourceDictionary();
                lightThemeResources.Source = new Uri("/CallingCardApp;component/Themes/Light.xaml", UriKind.Relative);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(lightThemeResources);
            }
            else
            {
                // Not Light Mode, so remove Light.xaml ResourceDictionary
                System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
                // ... and add Dark.xaml ResourceDictionary
                var darkThemeResources = new ResourceDictionary();
                darkThemeResources.Source = new Uri("/CallingCardApp;component/Themes/Dark.xaml", UriKind.Relative);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(darkThemeResources);
            }

        }


        public static AreaCodeTimeZones AREACODE_TZ = new AreaCodeTimeZones();


        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
            
            // This runs after InitializePhoneApplication because RootFrame is null before it.
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, true);
            
            // Loading happens in the constructor, before Launching or Activated fire, so pages see
            // the data on first navigation.
            LoadSettings();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            ApplyTheme();
            // Both launch and activation call Initialize, so it must cope with being called more
            // than once in a process.
            AREACODE_TZ.Initialize();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            ApplyTheme();
            AREACODE_TZ.Initialize();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saves on deactivation because the process may be ended without Closing ever firing.
            SaveSettings();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveSettings();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
            
         }

        #endregion
    }
}
