/*
 * Lets the user pick the interface language, base theme and accent color. A language change is
 * applied at once to this window and the main window, while theme and accent are only written to
 * the saved settings. The constructor loads the saved theme, accent and culture into merged
 * resource dictionaries, then maps each saved value back to a combo box index. The selection
 * handlers turn indices into a culture or into the colorStr and themeStr names. Saving writes the
 * culture and rebuilt pack URIs and persists them, while cancelling restores the saved culture in
 * both windows before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Windows.Threading;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        enum eTheme {light, dark};
        enum eColor { red, green, blue, purple, orange, magenta};
        /// <summary>
        /// Accent and base theme names, set only by the color and theme selection handlers and
        /// spliced into pack URIs on save, e.g. "Dark" becomes .../Accents/BaseDark.xaml.
        /// </summary>
        private string colorStr, themeStr;

        public Settings()
        {
            ResourceDictionary theme = new ResourceDictionary();
            // The saved theme is a full pack URI, so it must parse as absolute; a relative or
            // malformed value throws here before the window is built.
            theme.Source = new Uri(PROv3Manager.Properties.Settings.Default.Theme.ToString(), UriKind.Absolute);

            this.Resources.MergedDictionaries.Add(theme);
            ResourceDictionary themeColor = new ResourceDictionary();

            themeColor.Source = new Uri(PROv3Manager.Properties.Settings.Default.Colors.ToString(), UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(themeColor);

            // The culture is set before SetLanguageDictionary because that method picks its file
            // from the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture.ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture.ToString());
            SetLanguageDictionary();
            // The combo boxes exist only after InitializeComponent, so the index selection below
            // must follow it.
            InitializeComponent();

            // Language list order is Polish 0, German 1, English 2; an unlisted saved culture such
            // as fr-FR falls back to Polish.
            switch (PROv3Manager.Properties.Settings.Default.Culture.ToString())
            {
                  case "pl-PL":
                      cboLanguage.SelectedIndex = 0;
                      break;
                  case "en-US":
                      cboLanguage.SelectedIndex = 2;
                      break;
                  case "de-DE":
                      cboLanguage.SelectedIndex = 1;
                      break;
                  default:
                      cboLanguage.SelectedIndex = 0;
                      break;
            }

            // The saved theme URI ends with Base plus the name, e.g. BaseDark.xaml, so the suffix
            // test recovers the choice; if neither suffix matches, the index is left unchanged.
            string theme_ = PROv3Manager.Properties.Settings.Default.Theme.ToString();

            if (theme_.EndsWith("Light.xaml"))
            {
                cboTheme.SelectedIndex = 0; 
            }
            else if (theme_.EndsWith("Dark.xaml"))
            {
                cboTheme.SelectedIndex = 1;
            }

            string color = PROv3Manager.Properties.Settings.Default.Colors.ToString();

            // Accent indices follow the same order as cboColors_SelectionChanged, Red 0 through
            // Magenta 5.
            if (color.EndsWith("Magenta.xaml"))
            {
                cboColors.SelectedIndex = 5;
            }
            else if (color.EndsWith("Red.xaml"))
            {
                cboColors.SelectedIndex = 0;
            }
            else if (color.EndsWith("Green.xaml"))
            {
                cboColors.SelectedIndex = 1;
            }
            else if (color.EndsWith("Blue.xaml"))
            {
                cboColors.SelectedIndex = 2;
            }
            else if (color.EndsWith("Purple.xaml"))
            {
                cboColors.SelectedIndex = 3;
            }
            else if (color.EndsWith("Orange.xaml"))
            {
                cboColors.SelectedIndex = 4;
            }

            // Makes the main window the owner of this dialog.
            Owner = Application.Current.MainWindow;
        }
        
        // Change language
        private void cboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any index other than 0 or 1, including -1 for no selection, selects en-US.
            if(cboLanguage.SelectedIndex == 0)
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
            }
            else if(cboLanguage.SelectedIndex == 1)
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            }
            else
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            // Both this window and the main window reload their texts, so the new language shows
            // immediately, before anything is saved.
            SetLanguageDictionary();
            (Application.Current.MainWindow as MainWindow).SetLanguageDictionary();

        }

        /// <summary>
        /// Reverts a previewed language change by reapplying the saved culture to both windows;
        /// theme and accent picks are dropped because they were neither applied nor stored.
        /// </summary>
        private void btnCancelAppSetting_Click(object sender, RoutedEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture.ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture.ToString());
            SetLanguageDictionary();
            (Application.Current.MainWindow as MainWindow).SetLanguageDictionary();
            this.Close();
        }

        private void btnSaveAppSetting_Click(object sender, RoutedEventArgs e)
        {
             // Stores the culture name, e.g. "de-DE", in the same form that the constructor switch
             // and SetLanguageDictionary compare against.
             PROv3Manager.Properties.Settings.Default.Culture = Thread.CurrentThread.CurrentCulture.ToString();

            // The accent URI is .../Accents/ + colorStr + .xaml, e.g. Orange gives
            // .../Accents/Orange.xaml, matching the suffixes the constructor tests.
            PROv3Manager.Properties.Settings.Default.Colors = "pack://application:,,,/MahApps.Metro;component/Styles/Accents/" + colorStr + ".xaml";
            PROv3Manager.Properties.Settings.Default.Theme = "pack://application:,,,/MahApps.Metro;component/Styles/Accents/Base" + themeStr + ".xaml";

            // Persists the values so the next Settings constructor loads them.
            PROv3Manager.Properties.Settings.Default.Save();
            this.Close();
        }

        /// <summary>
        /// Adds a new dictionary on every call without removing older ones; WPF resolves keys from
        /// the most recently merged dictionary first, so the newest language wins.
        /// </summary>
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                  case "pl-PL":
                      dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                      break;
                  case "en-US":
                      dict.Source = new Uri("..\\Resources\\LanguageDictionary.en-US.xaml", UriKind.Relative);
                      break;
                  case "de-DE":
                      dict.Source = new Uri("..\\Resources\\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                      break;
                  default:
                      // Any culture other than the three listed loads the Polish texts, matching
                      // the constructor's default index.
                      dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                      break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void cboTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cboTheme.SelectedIndex)
            {
                  case 0:
                      themeStr = "Light";
                      break;
                  case 1:
                      themeStr = "Dark";
                      break;
                  // Other indices, including -1, leave themeStr as it was.
                  default:
                      break;
            }
        }

        private void cboColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cboColors.SelectedIndex)
            {
                  case 0:
                      colorStr = "Red";
                      break;
                  case 1:
                      colorStr = "Green";
                      break;
                  case 2:
                      colorStr = "Blue";
                      break;
                  case 3:
                      colorStr = "Purple";
                      break;
                  case 4:
                      colorStr = "Orange";
                      break;
                  case 5:
                      colorStr = "Magenta";
                      break;
                  // No selection or an unknown index falls back to Magenta.
                  default:
                      colorStr = "Magenta";
                      break;
            }
        }
    }
}
