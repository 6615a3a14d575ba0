/*
 * Firmware-update panel whose buttons only forward to methods on the MainWindow that hosts it, so
 * the control must sit inside a MainWindow; otherwise the cast yields null and each click throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Software.xaml
    /// </summary>
    public partial class Software : UserControl
    {
        public Software( )
        {
            InitializeComponent();
            


        }
        private void btnFindDevicesForUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow).GetDevicesForFirmwareUpdate();           
        }

        private void btnLoadFirmware_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow).LoadUpdateFromFile();
        }

        private async void btnSendFirmware_Click(object sender, RoutedEventArgs e)
        {
            // Awaited, so the handler resumes only after the send finishes, and any exception from
            // the send is raised here.
            await (Window.GetWindow(this) as MainWindow).SendFirmwareWithProgress();
        }

        private void btnSearchForFirmware_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow).CheckFirmwareUpdate();
        }
    }
}
