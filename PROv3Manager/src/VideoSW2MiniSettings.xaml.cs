/*
 * Edits settings of video switch devices listed in a data grid and keeps MainWindow's module
 * buttons and labels in step with the grid selection. A selection change compares every grid item
 * with the copy of the same MAC in MainWindow's readedVideoSw2List, records the devices that
 * differ and bolds their rows. It then sets the read, program, load and save buttons and loads a
 * single selected device into the controls. The dipswitch flag is shared by setModeConfigFromDpsw,
 * the toggle handler and setInterface, and must be set before setInterface applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MahApps.Metro.Controls;
using PROv3Libraries;


namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per VideoSW2MiniSettings.xaml
    /// </summary>
    public partial class VideoSW2MiniSettings : UserControl
    {
        /// <summary>
        /// True when the configuration comes from the dipswitches, in which case the address
        /// controls are disabled.
        /// </summary>
        private bool dipswitch;
        /// <summary>
        /// Devices whose grid entry differed from the read copy, kept once per MAC. The stored
        /// objects come from readedVideoSw2List, and nothing here removes them.
        /// </summary>
        private List<ProV3VideoSw2Mini> editedDevices = new List<ProV3VideoSw2Mini>();
        /// <summary>
        /// True when more than one row is selected. oldSelectedMore holds the value the program
        /// label was last set for, so the label changes only on a transition. Both start false, so
        /// a first single selection leaves the label unchanged.
        /// </summary>
        public bool selectedMore;
        private bool oldSelectedMore;

        public VideoSW2MiniSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Sets the interface
        /// </summary>
        private void setInterface()
        {
            // Both branches also notify MainWindow, so its state follows the flag after every
            // toggle or device load.
            if (dipswitch)
            {
                updAddressGlobal.IsEnabled = false;
                updAddressSwitch.IsEnabled = false;
                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                mainWin.setDpswVideoSW2Mini(true);
            }
            else
            {
                updAddressGlobal.IsEnabled = true;
                updAddressSwitch.IsEnabled = true;
                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                mainWin.setDpswVideoSW2Mini(false);
            }
        }


        /// <summary>
        /// Imposto i valori del dispositivo da modificargli
        /// </summary>
        /// <param name="videoSw2Edit">Dispositivo da modificare</param>
        public void setData(ProV3VideoSw2Mini videoSw2Edit)
        {
            setModeConfigFromDpsw(videoSw2Edit.ModeConfigFromDpsw1);
            // The password is shown zero padded to four digits, so 42 is shown as 0042.
            txtNewAdministratorPassword.Text = videoSw2Edit.Password.ToString("D4");
            // Runs after the mode is set, so the address controls match the loaded device.
            setInterface();
        }


        /// <summary>
        /// Set Config mode 
        /// </summary>
        /// <param name="config">Mode to set</param>
        public void setModeConfigFromDpsw(ProV3VideoSw2Mini.ModeConfigFromDpsw config)
        {
            // The mapping is inverted: Dipswitch sets the switch off and dipswitch true. Any other
            // mode changes neither, so the previous state stays.
            if (config == ProV3VideoSw2Mini.ModeConfigFromDpsw.Dipswitch)
            {
                tsConfigDipswitch.IsOn = false;
                dipswitch = true;
            }
            if (config == ProV3VideoSw2Mini.ModeConfigFromDpsw.Memory)
            {
                tsConfigDipswitch.IsOn = true;
                dipswitch = false;
            }
        }


        private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
        {
            // Uses the same inverted mapping as setModeConfigFromDpsw: switch on means memory
            // mode, off means dipswitch.
            if (tsConfigDipswitch.IsOn)
            {
                dipswitch = false;
            }
            else
            {
                dipswitch = true;
            }
            setInterface();
        }


        #region Validation methos for Textbox Addresses, Password and channels


        /// <summary>
        /// Text validation changed onpreviewtextchange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text marks the event handled, which blocks the input. For
            // example, '5' passes, while 'a' or '5a' is rejected.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        #endregion


        /// <summary>
        /// Imposta i dati del dispositivo se viene fatto un cambio sulla selezione di un dispositivo
        /// </summary>
        /// <param name="sender">Datagrid</param>
        /// <param name="e">Nuova selezione</param>
        private void dgdVideoSW2Mini_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                DataGrid grid = sender as DataGrid;

                // Every grid item, not only the selected ones, is checked against the read copy
                // with the same MAC.
                foreach (var device in grid.Items)
                {

                    ProV3DeviceClass castedDevice = (ProV3DeviceClass)device;

                    ProV3VideoSw2Mini tempVideoSw = mainWin.readedVideoSw2List.Find(x => x.MAC == castedDevice.MAC);
                    // This is a break, not a continue: an item with no read copy ends the scan for
                    // every item after it.
                    if (castedDevice == null || tempVideoSw == null)
                        break;

                    // A differing device is recorded once per MAC, and all recorded rows are
                    // bolded again.
                    if (!((ProV3VideoSw2Mini)device).Compare(tempVideoSw))
                    {
                        if (editedDevices.Find(x => x.MAC == tempVideoSw.MAC) == null)
                            editedDevices.Add(tempVideoSw);
                        BoldDevicesFont();
                    }
                }


                // Any selection enables all four buttons. The single-selection block below may
                // disable them again.
                if (grid.SelectedItems.Count < 1)
                {
                    mainWin.modules.btnReadDevice.IsEnabled = false;
                    mainWin.modules.btnProgramDevice.IsEnabled = false;
                    mainWin.modules.btnLoadDevices.IsEnabled = false;
                    mainWin.modules.btnSaveDevices.IsEnabled = false;

                }
                else
                {
                    mainWin.modules.btnReadDevice.IsEnabled = true;
                    mainWin.modules.btnProgramDevice.IsEnabled = true;
                    mainWin.modules.btnLoadDevices.IsEnabled = true;
                    mainWin.modules.btnSaveDevices.IsEnabled = true;
                }

                if (grid.SelectedItems.Count == 1)
                {
                    // Only a single selection loads values into the controls. With several rows
                    // selected, the controls keep their previous values.
                    setData((ProV3VideoSw2Mini)grid.SelectedItem);
                }

                if (grid.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;
                }

                //Must change Program Modules Name
                if (selectedMore == true && selectedMore != oldSelectedMore)
                {
                    mainWin.changeModuleProgramLabel("lblProgramDevices");
                    oldSelectedMore = selectedMore;
                }
                else if (selectedMore == false && selectedMore != oldSelectedMore)
                {
                    mainWin.changeModuleProgramLabel("lblProgramDevice");
                    oldSelectedMore = selectedMore;
                }

                //Must change read Modules Name
                if (grid.SelectedItems.Count == 1)
                {
                    // A single device without the unlock flag disables all four buttons, even
                    // though a row is selected.
                    if (((ProV3VideoSw2Mini)grid.SelectedItem).FlagUnlock)
                    {
                        mainWin.modules.btnReadDevice.IsEnabled = true;
                        mainWin.modules.btnSaveDevices.IsEnabled = true;
                        mainWin.modules.btnProgramDevice.IsEnabled = true;
                        mainWin.modules.btnLoadDevices.IsEnabled = true;
                    }
                    else
                    {
                        mainWin.modules.btnReadDevice.IsEnabled = false;
                        mainWin.modules.btnSaveDevices.IsEnabled = false;
                        mainWin.modules.btnProgramDevice.IsEnabled = false;
                        mainWin.modules.btnLoadDevices.IsEnabled = false;
                    }
                    mainWin.changeReadModuleLabel("lblReadDevice");

                }
                else
                {
                    // With several rows selected, only the read button and its plural label are
                    // set here; the other buttons keep the state set above.
                    if (grid.SelectedItems.Count == 0)
                    {
                        mainWin.modules.btnReadDevice.IsEnabled = false;
                    }
                    else
                    {
                        mainWin.changeReadModuleLabel("lblReadDevices");
                        mainWin.modules.btnReadDevice.IsEnabled = true;
                    }

                }
                // The empty catch means an exception at any step silently skips the remaining
                // steps, including this one.
                mainWin.savedVideoSW2Settings((ProV3VideoSw2Mini)dgdVideoSW2Mini.SelectedItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bolda i device che sono stati editati
        /// </summary>
        public void BoldDevicesFont()
        {

            try
            {
                DataGrid grid = dgdVideoSW2Mini;

                foreach (ProV3DeviceClass device in grid.Items)
                {
                    if (editedDevices.Find(o => o.MAC == device.MAC) != null)
                    {
                        int index = grid.Items.IndexOf(device);
                        // Scrolling the row into view after a layout pass makes the grid generate
                        // its container, which ContainerFromIndex needs under virtualization. The
                        // grid is left scrolled to the last edited row.
                        grid.UpdateLayout();
                        grid.ScrollIntoView(grid.Items[index]);
                        DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
                        row.FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Go to the page devices
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGoToDevices_Click(object sender, RoutedEventArgs e)
        {
            // Uses the application's main window rather than the window hosting this control, and
            // hides the device select button before switching pages.
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            window.btnDeviceSelect.Visibility = Visibility.Hidden;
            window.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the find devices text does the same as the button.
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            window.btnDeviceSelect.Visibility = Visibility.Hidden;
            window.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseEnter(object sender, MouseEventArgs e)
        {
            // Adds a decoration on hover. MouseLeave undoes it by removing the first entry of the
            // collection.
            TextDecoration myUnderline = new TextDecoration();
            ((TextBlock)sender).TextDecorations.Add(myUnderline);
        }

        private void txtFindDevices_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations.RemoveAt(0);
        }
    }
}
