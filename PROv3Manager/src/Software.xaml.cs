/*
 * Forwards the firmware page's button clicks to the hosting MainWindow, which is looked up from
 * this control on each click and does the device search, firmware loading, sending and update
 * check. Only the device search has logic of its own: it picks a path from MainWindow's last known
 * USB connection flags and logs exceptions through SaveToLog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per Software.xaml
    /// </summary>
    public partial class Software : UserControl
    {
        public Software()
        {
            InitializeComponent();
        }

        private void btnFindDevicesForUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWin = (MainWindow)Window.GetWindow(this);
            //questo if lo devo fare perche' con 
            //     ***CDN USB Connesso inserisco e muovo l'interruttore *** ==> devo fare la prima riga
            //     ***PRO USB o Pro usb ST Connesso o inserisco  ***         ==> devo fare la seconda         
            if (mainWin._lastCdnUsbStatus == true && mainWin._lastProUsbStatus == false && mainWin._lastProUsbSTStatus == false)
            {
                // Reached only when the CDN USB flag is set and both PRO USB flags are clear. The
                // device is selected and read before the list of devices for a firmware update is
                // built.
                try
                {
                    mainWin.SelectAndReadDevice(10);
                    mainWin.GetDevicesForFirmwareUpdate();
                }
                catch (Exception ex)
                {
                    mainWin.SaveToLog(ex);
                }
            }
            else if (mainWin._lastCdnUsbStatus == false)
            {
                // With no CDN USB connection, either PRO USB flag leads to a monitor check. With
                // all three flags clear, or CDN set together with a PRO flag, the click does
                // nothing.
                if (mainWin._lastProUsbStatus == true || mainWin._lastProUsbSTStatus == true)
                {
                    try
                    {
                        mainWin.checkMonitorsAsync();
                    }
                    catch (Exception ex)
                    {
                        mainWin.SaveToLog(ex);
                    }
                }
            }


        }

        private void btnLoadFirmware_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWin = (MainWindow)Window.GetWindow(this);
            mainWin.LoadUpdateFromFile();
        }

        private async void btnSendFirmware_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWin = (MainWindow)Window.GetWindow(this);
            await mainWin.SendFirmwareWithProgress();
        }

        private void btnSearchForFirmware_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWin = (MainWindow)Window.GetWindow(this);
            mainWin.CheckFirmwareUpdate();
        }
    }
}
