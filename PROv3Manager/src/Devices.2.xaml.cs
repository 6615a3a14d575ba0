/*
 * The device list page lets the user pick a row, optionally type a numeric management password,
 * and open the page that matches the device type. On manage, a parsed password is stored on the
 * device and copied to MainWindow.pass before SelectAndReadDevice runs. The device type then picks
 * the page key, and unknown types fall back to the dashboard. A text-input filter keeps the
 * password box to digits. Selection changes enable the manage button only while a row is selected.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using PROv3Libraries;

namespace PROv3Manager
{
    public partial class Devices : UserControl
    {
        public Devices()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the last parsed password and is written only when parsing succeeds.
        /// </summary>
        private ushort _result;
        private void btnManageSelected_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ProV3DeviceClass CurrentDevice = dgdDevices.SelectedItem as ProV3DeviceClass;
            if (!string.IsNullOrEmpty(pwdManagementPassword.Text))
            {
                // ushort accepts 0 to 65535, so "1234" becomes 1234. Text such as "70000" fails to
                // parse and leaves the device's existing PasswordToUnlock unchanged.
                if (ushort.TryParse(pwdManagementPassword.Text, out _result))
                {
                    CurrentDevice.PasswordToUnlock = _result;
                }
            }
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            // Set before the read call so the window already holds this device's password when
            // SelectAndReadDevice runs.
            MW.pass = CurrentDevice.PasswordToUnlock;
            try
            {
                // A failed read is only logged, and the switch below still navigates.
                MW.SelectAndReadDevice(10);
            }
            catch (Exception ex)
            {
                MW.SaveToLog(ex);
            }
            switch (((ProV3DeviceClass)dgdDevices.SelectedItem).DevType)
            {
                case ProV3DeviceClass.eDevType.VIDEO_SW_PRO_V4: //VideoSwitch
                    MW.ChangePage("videoSW2");
                    break;
                case ProV3DeviceClass.eDevType.IO_PRO_V4:
                    MW.ChangePage("proIO");
                    break;
                case ProV3DeviceClass.eDevType.MONITOR:
                    MW.ChangePage("monitors");
                    break;
                case ProV3DeviceClass.eDevType.UM_PRO_V4:
                    MW.ChangePage("umpro");
                    break;
                case ProV3DeviceClass.eDevType.XPRO800:
                    MW.ChangePage("xpro800");
                    break;
                case ProV3DeviceClass.eDevType.VIDEO_SW_PRO_V5_XPRO800:
                    MW.ChangePage("xpro800video");
                    break;
                case ProV3DeviceClass.eDevType.MULTIGATE_V2_XPRO800:
                    MW.ChangePage("multigate");
                    break;
                // Device types not listed here return the user to the dashboard.
                default:
                    MW.ChangePage("dashboard");
                    break;
            }
        }

        private void btnCancelSelecting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            MW.ChangePage("dashboard");
        }

        private void btnRefreshDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            // Refreshing starts the monitor check again and leaves this page shown.
            MW.checkMonitorsAsync();
        }

        private void DgdDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manage button stays disabled until at least one row is selected.
            if (dgdDevices.SelectedItems.Count < 1)
            {
                btnManageSelected.IsEnabled = false;
            }
            else
            {
                btnManageSelected.IsEnabled = true;
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any non-digit character, and setting Handled drops that input.
            // For example, typing "5" is kept, while "a" or "-" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
