/*
 * Window that lists the devices passed to it and lets the user pick one, optionally with a numeric
 * unlock code. Before the XAML loads, it merges the theme and colour dictionaries named in
 * settings, sets the thread culture and adds the matching language dictionary. Confirming stores
 * the picked device in Results and copies its PasswordToUnlock to the main window's pass field.
 * Results stays null after Cancel and is reset to null when the code does not parse.
 */
using System;
using System.Collections.Generic;
using PROv3Libraries;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for SelectDevice.xaml
    /// </summary>
    public partial class SelectDevice : Window
    {
        /// <summary>
        /// Stays null unless a device is confirmed with a valid or empty code.
        /// </summary>
        private ProV3DeviceClass _results;
        public ProV3DeviceClass Results
        {
            get { return _results; }
        }

        //Constructor - Opens the window for selecting the right device, and shows
        //   the results after the user OKs selection
        public SelectDevice(List<ProV3DeviceClass> detectedDevices)
        {
            // The settings strings must be absolute URIs; otherwise the Uri constructor throws.
            var uriSource1 = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uriSource1 });
            var uriSource2 = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uriSource2 });

            // Set before SetLanguageDictionary, which chooses its file from CurrentCulture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            // Dictionaries are merged before InitializeComponent, so they are already in place
            // when the XAML loads.
            this.SetLanguageDictionary();

            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            foreach (var dev in detectedDevices)
            {
                this.cboSelectDevice.Items.Add(dev);
            }
            if (detectedDevices.Count > 0)
            {
                // Selecting the first device raises SelectionChanged, which fills the details
                // label.
                this.cboSelectDevice.SelectedItem = detectedDevices[0];
            }
            if (detectedDevices.Count == 0)
            {
                // With no devices the confirm button is disabled, so btnManageSelected_Click never
                // runs without a selection.
                this.btnManageSelected.IsEnabled = false;
            }
        }

        private void btnCancelSelecting_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnManageSelected_Click(object sender, RoutedEventArgs e)
        {
            // The `as` cast means the device type is a reference type, so the object here is the
            // same one held in the caller's list.
            this._results = cboSelectDevice.SelectedItem as ProV3DeviceClass;
            
            // An empty code keeps the device's existing PasswordToUnlock, and the main window gets
            // that same value. Otherwise the text must parse as UInt16 (0 to 65535), else the
            // window stays open with no result.
            if (!string.IsNullOrEmpty(pwdManagementPassword.Text))
            {
                ushort code;
                if (!UInt16.TryParse(pwdManagementPassword.Text, out code))
                {
                    this._results = null;
                    return;
                }
                // Writes the code onto that shared device object, not onto a copy.
                this._results.PasswordToUnlock = code;
            }

            ((MainWindow)Application.Current.MainWindow).pass = this._results.PasswordToUnlock;
            
            // Closing after setting _results lets the caller read Results once the window is gone.
            this.Close();
        }

        private void cboSelectDevice_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ProV3DeviceClass dev = this.cboSelectDevice.SelectedItem as ProV3DeviceClass;
            // Maps the device type to a language-resource key; eDT_MODULO and any other unlisted
            // type get no label key.
            string devLabel = "";
            switch (dev.DevType)
            {
                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                    devLabel = "lblDevLabelFamilioPro6NpV3";
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                    devLabel = "lblDevLabelComoProCode";
                    break;
                case ProV3DeviceClass.eDevType.eDT_NotDeclared:
                    devLabel = "lblDevLabelNone";
                    break;
                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                    devLabel = "lblDevLabelMPRO7";
                    break;

                default:
                    devLabel = "";
                    break;
            }

            // If the key has no resource, ?. yields null and the concatenation treats it as empty,
            // so the label shows only " Dev ID: " plus the MAC string.
            this.lblDeviceDetails.Content = this.Resources[devLabel]?.ToString() + " Dev ID: " + dev.MacString;
        }

        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Only Polish, English and German have files; any other culture name falls back to the
            // Polish dictionary.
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
            // In WPF, dictionaries merged later take precedence, so this language dictionary wins
            // any key it shares with the theme and colour dictionaries.
            this.Resources.MergedDictionaries.Add(dict);
        }
    }
}
