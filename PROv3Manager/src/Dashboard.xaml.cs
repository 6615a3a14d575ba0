/*
 * Backs the dashboard page, whose buttons switch the main window to another page or start device
 * discovery. The search button reads the main window's last known status of four USB connections.
 * When only the CDN link is up, it reads a device and collects firmware-update candidates. When
 * the CDN link is down and any other link is up, it may check monitors and then opens the device
 * selection page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PROv3Manager
{
    public partial class Dashboard
    {
        private bool _noDevices = true;
       
        public Dashboard() => InitializeComponent();
        private void btnPanels_Click(object sender, RoutedEventArgs e) => ((MainWindow)Window.GetWindow(this)).ChangePage("panels");
        private void btnMonitors_Click(object sender, RoutedEventArgs e) => ((MainWindow)Window.GetWindow(this)).ChangePage("insideUnits");
        private void btnModules_Click(object sender, RoutedEventArgs e) => ((MainWindow)Window.GetWindow(this)).ChangePage("modules");
        private void btnSoftware_Click(object sender, RoutedEventArgs e) => ((MainWindow)Window.GetWindow(this)).ChangePage("software");

        private void btnSearchConnected_Click(object sender, RoutedEventArgs e)
        {
            var win = (MainWindow)Window.GetWindow(this);

            // Only the CDN link up: reads device 10, then lists devices for a firmware update.
            // When the CDN link is up together with another link, or when all four are down,
            // nothing happens.
            if (win._lastCdnUsbStatus && !win._lastProUsbStatus && !win._lastProUsbSTStatus && !win._lastDirectUsbStatus)
            {
                try
                {
                    win.SelectAndReadDevice(10);
                    win.GetDevicesForFirmwareUpdate();

                }
                catch (Exception exc)
                {
                    win.SaveToLog(exc);
                }
            }
            else if (!win._lastCdnUsbStatus)
            {
                if (win._lastProUsbStatus || win._lastProUsbSTStatus || win._lastDirectUsbStatus)
                {
                    // Monitors are checked only when the main window reports no device, but the
                    // selection page opens in either case.
                    if (win.noDevice())
                    {
                        
                        try
                        {
                            win.checkMonitorsAsync();

                        }
                        catch (Exception exc)
                        {
                            win.SaveToLog(exc);
                        }

                    }
                    win.ChangePage("selectDevice");
                }
                
            }
        }

        private async void BtnProUsbUpdate_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).CheckFirmwareUpdateForPROUSB();
            // The button is hidden once the PRO USB update check has been called.
            btnProUsbUpdate.Visibility = Visibility.Hidden;
        }
    }
}
