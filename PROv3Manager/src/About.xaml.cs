/*
 * Builds the About window's look and language from saved user settings, then shows the running
 * assembly's version and offers an update check. The constructor merges the theme and colour
 * dictionaries, sets the thread culture, and merges a language dictionary chosen from that
 * culture, so the localized lookups that follow find their strings. The update button hands the
 * check to the main window on a pool thread.
 */
using MahApps.Metro;
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;

namespace PROv3Manager
{
    /// <summary>
    /// Logika interakcji dla klasy About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new System.Uri(PROv3Manager.Properties.Settings.Default.Theme, System.UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(dict);
            dict = new ResourceDictionary();
            dict.Source = new System.Uri(PROv3Manager.Properties.Settings.Default.Colors, System.UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(dict);

            // The culture must be set before SetLanguageDictionary, because its switch reads
            // CurrentCulture to pick the strings.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);

            SetLanguageDictionary();
            InitializeComponent();
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            txtAbout4.Text = (string)this.Resources["txtAbout4"] + "  " + version.ToString();
            Owner = Application.Current.MainWindow;
        }

        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dict.Source = new System.Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    dict.Source = new System.Uri(@"..\Resources\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dict.Source = new System.Uri(@"..\Resources\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                // Any culture not listed, such as fr-FR, falls back to the Polish strings.
                default:
                    dict.Source = new System.Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void btnUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            // win is the first open MainWindow, or null if none is open.
            MainWindow win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            // The check runs off the UI thread, and the true argument is passed through unchanged.
            Task.Run(() =>
            {
                win.CheckIsUpdateAvailbleAsync(true);
            });
        }
    }
}
