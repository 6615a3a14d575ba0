/*
 * Dashboard buttons switch the application to another page by asking the hosting MainWindow to
 * change to a page key. The connected-device search chooses a path from the window's last recorded
 * USB statuses. With only the CDN status set, it reads a device and gathers firmware-update
 * candidates without leaving the page. With only a PRO or PRO ST status set, it may start a
 * monitor check and then opens the device selection page.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl
    {
        public Dashboard()
        {
            InitializeComponent();
        }

        private void btnApartments_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast assumes this control sits inside a MainWindow, and every handler repeats
            // the same lookup on each click.
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            MW.ChangePage("apartments");
        }

        private void btnPanels_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            MW.ChangePage("panels");
        }

        private void btnMonitors_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            MW.ChangePage("insideUnits");
        }

        private void btnSoftware_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            MW.ChangePage("software");
        }

        private bool _noDevices = true;

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "PROv3Manager.MainWindow.SaveToLog(System.String,System.String)")]
        private void btnSearchConnected_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow MW = (MainWindow)System.Windows.Window.GetWindow(this);
            // Neither branch runs when both kinds of USB status are set or when none is set, so in
            // those cases the click does nothing.
            if ((MW._lastCdnUsbStatus && !MW._lastProUsbStatus && !MW._lastProUsbSTStatus))
            {
                try
                {
                    // Any exception from reading or listing is logged, and the handler returns
                    // without changing the page.
                    MW.SelectAndReadDevice(10);
                    MW.GetDevicesForFirmwareUpdate();
                }
                catch (System.Exception ex)
                {
                    MW.SaveToLog(ex);
                }
                return;
            }
            else if (!MW._lastCdnUsbStatus && (MW._lastProUsbStatus || MW._lastProUsbSTStatus))
            {
                // The monitor check starts only when noDevice reports true, but the selection page
                // opens in either case.
                if (MW.noDevice())
                {
                    try
                    {
                        MW.checkMonitorsAsync();
                    }
                    catch (System.Exception ex)
                    {
                        MW.SaveToLog(ex);
                    }
                }

                MW.ChangePage("selectDevice");
            }
        }
    }
}
