/*
 * Shows a device picker filled with the detected devices, styled and localised from the saved user
 * settings before its XAML loads. The user picks a device and may type a management password.
 * Confirming stores the device in Results and copies its unlock password into the main window's
 * pass field. Cancelling closes the window with Results left null. The label under the combo box
 * describes the chosen device using a key looked up in the language dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PROv3Libraries;
using static PROv3Libraries.ProV3DeviceClass;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for SelectDevice.xaml
    /// </summary>
    public partial class SelectDevice : Window
    {
        /// <summary>
        /// Null until a device is confirmed; it is also reset to null when the typed password fails
        /// to parse.
        /// </summary>
        private ProV3DeviceClass _results;
        public ProV3DeviceClass Results
        {
            get { return _results; }
        }


        public SelectDevice(List<ProV3DeviceClass> detectedDevices)
        {
            // The theme and colour dictionaries are merged before InitializeComponent so the XAML
            // can resolve their resources when it loads.
            Uri uri = new Uri(PROv3Manager.Properties.Settings.Default.Theme, UriKind.Absolute);
            ResourceDictionary resourceDict = new ResourceDictionary();
            resourceDict.Source = uri;
            Resources.MergedDictionaries.Add(resourceDict);

            uri = new Uri(PROv3Manager.Properties.Settings.Default.Colors, UriKind.Absolute);
            resourceDict = new ResourceDictionary();
            resourceDict.Source = uri;
            Resources.MergedDictionaries.Add(resourceDict);

            // The thread culture is set before SetLanguageDictionary because that method picks its
            // file from CurrentCulture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);

            SetLanguageDictionary();

            InitializeComponent();

            Owner = Application.Current.MainWindow;

            foreach (ProV3DeviceClass d in detectedDevices)
            {
                cboSelectDevice.Items.Add(d);
            }

            // With no devices, nothing is selected and the confirm button is disabled.
            if (detectedDevices.Count > 0)
                cboSelectDevice.SelectedItem = detectedDevices[0];

            if (detectedDevices.Count == 0)
            {
                btnManageSelected.IsEnabled = false;
            }

        }

        private void btnCancelSelecting_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// An empty password box keeps the device's existing PasswordToUnlock. Otherwise the text
        /// must parse as a ushort (0 to 65535). For example, '70000' fails, Results becomes null,
        /// and the window stays open for another try.
        /// </summary>
        private void btnManageSelected_Click(object sender, RoutedEventArgs e)
        {
            _results = cboSelectDevice.SelectedItem as ProV3DeviceClass;
            if (!String.IsNullOrEmpty(pwdManagementPassword.Text))
            {
                ushort pwd;
                if (!UInt16.TryParse(pwdManagementPassword.Text, out pwd)) { _results = null; return; }
                _results.PasswordToUnlock = pwd;
            }
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            mw.pass = _results.PasswordToUnlock;
            this.Close();
        }

        /// <summary>
        /// Builds the label from a resource key chosen by device type, followed by the device's MAC
        /// string. Types without a case take the default branch. The lookup searches the merged
        /// dictionaries, including the language dictionary.
        /// </summary>
        private void cboSelectDevice_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ProV3DeviceClass selectedDev = cboSelectDevice.SelectedItem as ProV3DeviceClass;
            String description = "";
            switch(selectedDev.DevType)
            {   
                case eDevType.ProV3:
                    description = "lblDevLabelFamilioPro6NpV3";
                    break;
                case eDevType.NotRecognized:
                    description = "lblDevLabelNone";
                    break;
                case eDevType.ProScale:
                    description = "lblDevLabelMPRO7";
                    break;
                default:
                    description = "";
                    break;
            }
            lblDeviceDetails.Content = this.Resources[description] + " Dev ID: " + selectedDev.MacString;
        }

        /// <summary>
        /// Unknown cultures fall back to the Polish dictionary. Each call appends another merged
        /// dictionary, and WPF lookups prefer the one added last.
        /// </summary>
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dict.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    dict.Source = new Uri(@"..\Resources\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dict.Source = new Uri(@"..\Resources\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                default:
                    dict.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

    }
}
