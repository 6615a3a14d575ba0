/*
 * Shows a window for picking the interface language, a light or dark theme and an accent color,
 * and saves the choice to application settings. The constructor merges the stored theme, color and
 * language resource dictionaries into the window, then selects the combo entries that match the
 * stored values. A language change takes effect at once in this window and the main window by
 * switching the thread culture and merging a new language dictionary; Cancel puts back the stored
 * culture the same way. Theme and color picks stay in two string fields until Save joins them into
 * one resource URI.
 */
using System;
using System.Windows;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Values match cboTheme indices (light = 0, dark = 1), so the theme handler can compare
        /// SelectedIndex against them directly.
        /// </summary>
        private enum eTheme
        {
            light,
            dark
        }
        /// <summary>
        /// Order matches cboColors indices 0 to 6, the same indices the constructor sets from the
        /// saved URI.
        /// </summary>
        private enum eColor
        {
            red,
            green,
            blue,
            purple,
            orange,
            magenta,
            lime
        }
        /// <summary>
        /// Filled only by the theme and color selection handlers and read only by Save, so they
        /// hold whatever was last selected in each combo.
        /// </summary>
        private string colorStr, themeStr;
        public Settings()
        {

            // Read current values from Settings
            ResourceDictionary rdTheme = new ResourceDictionary();
            // The stored values are absolute URIs, such as pack URIs to theme files; the
            // dictionaries are merged before InitializeComponent so resource lookups made while
            // the XAML loads can find them.
            rdTheme.Source = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(rdTheme);

            ResourceDictionary rdColor = new ResourceDictionary();
            rdColor.Source = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(rdColor);

            // Sets the culture before the language dictionary is chosen, because
            // SetLanguageDictionary picks its file from CurrentCulture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            InitializeComponent();

            // Combo order is Polish, German, English (0, 1, 2), the same mapping
            // cboLanguage_SelectionChanged uses; an unknown culture shows Polish.
            switch (Properties.Settings.Default.Culture)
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

            // Save stores the chosen theme inside the Colors URI, so read it from there first.
            string theme = Properties.Settings.Default.Colors;
            // A Colors value such as ".../Themes/Light.Red.xaml" contains "Light" and selects
            // index 0; if neither word appears, the separate Theme setting is checked instead, and
            // if that fails too the selection is left as it is.
            if (!theme.Contains("Light") && !theme.Contains("Dark"))
            {
                theme = Properties.Settings.Default.Theme;
            }
            if (theme.Contains("Light"))
            {
                cboTheme.SelectedIndex = 0;
            }
            else if (theme.Contains("Dark"))
            {
                cboTheme.SelectedIndex = 1;
            }

            // Matches on the file-name suffix, so ".../Dark.Blue.xaml" ends with "Blue.xaml" and
            // selects index 2; an unrecognised name leaves the selection unchanged.
            string color = Properties.Settings.Default.Colors;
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
            else if (color.EndsWith("Lime.xaml"))
            {
                cboColors.SelectedIndex = 6;
            }

            // Making the main window the owner keeps this window above it and closes it together
            // with its owner.
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Change language to selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Changes the culture immediately as a preview; it is written to settings only by Save
            // and is undone by Cancel.
            if (cboLanguage.SelectedIndex == 0)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL");
            }
            else if (cboLanguage.SelectedIndex == 1)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            }
            else
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            }

            // The main window must rebuild its own dictionary too, since it does not share this
            // window's resources.
            SetLanguageDictionary();
            ((MainWindow)Application.Current.MainWindow).SetLanguageDictionary();
        }

        /// <summary>
        /// Close Settings Window without saving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelAppSetting_Click(object sender, RoutedEventArgs e)
        {
            // Resets the culture to the stored value and reloads both windows' language
            // dictionaries, undoing any language preview made in the combo.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            ((MainWindow)Application.Current.MainWindow).SetLanguageDictionary();
            Close();
        }

        /// <summary>
        /// Save selected Settings and close Settings Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveAppSetting_Click(object sender, RoutedEventArgs e)
        {
            // CultureInfo.ToString returns the culture name, for example "de-DE", which is the
            // form the constructor and SetLanguageDictionary compare against.
            Properties.Settings.Default.Culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            // With themeStr "Dark" and colorStr "Blue" this stores
            // ".../Styles/Themes/Dark.Blue.xaml"; the Theme setting is not written here, which is
            // why the constructor reads the theme back out of this URI.
            Properties.Settings.Default.Colors = @"pack://application:,,,/MahApps.Metro;component/Styles/Themes/" + themeStr + "." + colorStr + ".xaml";
            Properties.Settings.Default.Save();
            Close();
        }

        /// <summary>
        /// Set language dictionary according to currnet culture
        /// </summary>
        public void SetLanguageDictionary()
        {
            // Any culture other than the three handled ones loads the Polish dictionary.
            ResourceDictionary dictionary = new ResourceDictionary();
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dictionary.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    dictionary.Source = new Uri(@"..\Resources\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dictionary.Source = new Uri(@"..\Resources\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                default:
                    dictionary.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }
            // Each call adds another dictionary rather than replacing one; in WPF the last merged
            // dictionary wins on duplicate keys, so the newest language takes effect.
            this.Resources.MergedDictionaries.Add(dictionary);

        }

        private void cboTheme_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only indices 0 and 1 are handled; any other index, including -1 with nothing
            // selected, leaves themeStr at its previous value.
            switch(cboTheme.SelectedIndex)
            {
                case (int)eTheme.light:
                    themeStr = "Light";
                    break;
                case (int)eTheme.dark:
                    themeStr = "Dark";
                    break;
            }
        }

        private void cboColors_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (cboColors.SelectedIndex)
            {
                case (int)eColor.red:
                    colorStr = "Red";
                    break;
                case (int)eColor.green:
                    colorStr = "Green";
                    break;
                case (int)eColor.blue:
                    colorStr = "Blue";
                    break;
                case (int)eColor.purple:
                    colorStr = "Purple";
                    break;
                case (int)eColor.orange:
                    colorStr = "Orange";
                    break;
                case (int)eColor.magenta:
                    colorStr = "Magenta";
                    break;
                case (int)eColor.lime:
                    colorStr = "Lime";
                    break;
                // Any index outside 0 to 6, such as -1 when nothing is selected, falls back to
                // "Green".
                default:
                    colorStr = "Green";
                    break;
            }
        }
    }
}
