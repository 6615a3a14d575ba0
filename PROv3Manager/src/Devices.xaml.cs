/*
 * Code-behind for a WPF device list: the user picks a device in a grid and may type a numeric
 * management password. The control then passes the unlock password to the hosting MainWindow and
 * asks it to read the selected device. It then switches the window to a page chosen by the device
 * type. Other handlers send the window to the dashboard or software page, or start a device scan.
 * The host is found with Window.GetWindow and cast to MainWindow, so the control expects to sit
 * inside that window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PROv3Libraries;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using MahApps.Metro.IconPacks;
namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Devices.xaml
    /// </summary>
    public partial class Devices : UserControl
    {
        public Devices()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Used only as the out target for ushort.TryParse; it keeps the last parsed value between
        /// clicks.
        /// </summary>
        private ushort _result;

        private void btnManageSelected_Click(object sender, RoutedEventArgs e)
        {
            // The manage button is enabled only while the grid has a selection (see the selection
            // handler), so a device is expected here.
            ProV3DeviceClass s = dgdDevices.SelectedItem as PROv3Libraries.ProV3DeviceClass;

            if (!string.IsNullOrEmpty(pwdManagementPassword.Text))
            {
                // Only typed digits are filtered; a value above 65535 or pasted text stops
                // here, before the read starts.
                if (!ushort.TryParse(pwdManagementPassword.Text, out _result))
                {
                    return;
                }
                s.PasswordToUnlock = _result;
            }
            // With the password box empty, the device's existing PasswordToUnlock is passed on
            // unchanged.
            MainWindow m = (MainWindow)Window.GetWindow(this);
            m.pass = s.PasswordToUnlock;
            try
            {
                // A failed read is only logged, and the page switch below still runs.
                m.SelectAndReadDevice(10);

            }
            catch(Exception ex) {
                m.SaveToLog(ex);
            }

            // Each device type maps to a page name, and any type not listed falls back to the
            // dashboard.
            ProV3DeviceClass temp = (ProV3DeviceClass)dgdDevices.SelectedItem;
            switch (temp.DevType)
            {
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    m.ChangePage("videoSW2");
                    break;
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    m.ChangePage("proIO");
                    break;
                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                    m.ChangePage("monitors");
                    break;

                case ProV3DeviceClass.eDevType.eDT_UPRO:
                    m.ChangePage("upro");
                    break;
                // Before the UMPRO4 page opens, the listed device's software version is copied
                // onto the window's edit object.
                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                    ((PROv3Libraries.ProV3DeviceClass)m._umproToEdit).SoftVer = temp.SoftVer;
                    m.ChangePage("umpro");
                    break;
                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                    m.ChangePage("xpro800");
                    break;
                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                    m.ChangePage("xpro800video");
                    break;
                case ProV3DeviceClass.eDevType.eDT_Multigate:
                    m.ChangePage("multigate");
                    break;
                // These three panel types share one page.
                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                case ProV3DeviceClass.eDevType.eDT_MODULO:
                    m.ChangePage("panels");
                    break;
                default:
                    m.ChangePage("dashboard");
                    break;
            }
        }

        private void btnCancelSelecting_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).ChangePage("dashboard");
        }

        private void btnRefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).checkMonitorsAsync();
        }

        /// <summary>
        /// Keeps the manage button in step with the grid, so it is disabled whenever nothing is
        /// selected.
        /// </summary>
        private void DgdDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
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
            // Marking the input handled rejects it, so typing "a" is dropped while "7" is kept.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnGoToUpdate_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            ((MainWindow)Application.Current.MainWindow).ChangePage("software");
        }


        private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).checkMonitorsAsync();
        }

        /// <summary>
        /// Hovering underlines the text block, and the leave handler takes it off again.
        /// </summary>
        private void txtFindDevices_MouseEnter(object sender, MouseEventArgs e)
        {
            TextDecoration UlLine = new TextDecoration();

            (sender as System.Windows.Controls.TextBlock).TextDecorations.Add(UlLine);
        }

        /// <summary>
        /// Removes the first decoration, which is expected to be the underline added on mouse
        /// enter.
        /// </summary>
        private void txtFindDevices_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.TextBlock).TextDecorations.RemoveAt(0);
            
        }
    }
}
