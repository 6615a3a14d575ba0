/*
 * Shows an About window whose theme, colors and language come from the user settings. The
 * constructor merges resources before building the XAML, then fills in the version and makes the
 * main window its owner. The update button hands an update check to the main window on a
 * background thread.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {       
        public About()
        {
            // The theme and color settings hold absolute URIs. Both dictionaries are merged before
            // InitializeComponent so that resources looked up while the XAML loads can be found.
            ResourceDictionary rd1 = new ResourceDictionary();
            rd1.Source = new Uri(PROv3Manager.Properties.Settings.Default.Theme, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(rd1);

            ResourceDictionary rd2 = new ResourceDictionary();
            rd2.Source = new Uri(PROv3Manager.Properties.Settings.Default.Colors, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(rd2);

            // The culture must be set before SetLanguageDictionary, because its switch reads
            // CurrentCulture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            SetLanguageDictionary();
            InitializeComponent();

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // The localized prefix is read from Resources, so the language dictionary must already
            // be merged; two spaces and the full assembly version follow it.
            txtAbout4.Text = (string)Resources["txtAbout4"] + "  " + version.ToString();

            Owner = Application.Current.MainWindow;
        }

        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Picks the dictionary by culture name; any other culture, for example fr-FR, falls
            // back to the Polish dictionary. Each call adds one more merged dictionary, and WPF
            // resolves keys from the last merged dictionary first.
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
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void btnUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // The check runs on a thread-pool thread so the click handler returns at once; the
            // task is not awaited.
            Task.Run(() =>
            {
                win.CheckIsUpdateAvailbleAsync(true);
            });
        }
    }
}
