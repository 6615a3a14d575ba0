/*
 * A WPF control that lists inside units in a data grid and hands the user's read, program, load
 * and save requests for the selected rows to the hosting MainWindow, which does the device work.
 * Selection changes drive the rest: each change compares every grid device with the copy
 * MainWindow last read, matched by MAC, records the ones that differ in editedDevices and bolds
 * their rows. It then sets the action buttons from the unlock flags. selectedMore and
 * oldSelectedMore track whether several rows are selected, so the parent's labels switch only when
 * that state flips.
 */
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for InsideUnits.xaml
    /// </summary>
    public partial class InsideUnits : UserControl
    {
        //Istanzio la classe con i settaggi, non posso farlo nello static xaml
        public InsideUnitsSettings insideUnitsSettings = new InsideUnitsSettings();
        //Boolean con la quale riconosco quando ha più selezioni settare la label giusta in insideunitssettings
        private bool selectedMore = false, oldSelectedMore = false, readedDevice = false;
        /// <summary>
        /// Holds the read-list objects that differ from their grid devices, not the grid items
        /// themselves, with at most one entry per MAC because each add first checks for an existing
        /// MAC. BoldDevicesFont uses it to pick the rows to make bold. No code in this class clears
        /// it.
        /// </summary>
        public List<ProV3DeviceClass> editedDevices = new List<ProV3DeviceClass>();

        public InsideUnits()
        {
            InitializeComponent();
            // The same settings instance is later filled through setData when one row is selected,
            // and is read by btnSaveDevices_Click for its interface type.
            cntInsideUnitsContent.Content = insideUnitsSettings;
        }

        private void btnReadDevice_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns the window hosting this control, and the cast assumes it is
            // a MainWindow, as in the other handlers.
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            // Once this is set, every later selection change also calls savedInsideUnitSettings.
            // No code in this class resets it.
            this.readedDevice = true;
            // With exactly one row in the grid, only the selected item is passed. Otherwise each
            // selected row is passed in turn.
            if (this.dgdInsideUnits.Items.Count == 1)
            {
                parent.setInsideUnitSettings(this.dgdInsideUnits.SelectedItem);
            }
            else
            {
                // The selection is copied to a list, so later changes to SelectedItems do not
                // alter the loop.
                var selectedConnections = dgdInsideUnits.SelectedItems.Cast<object>().ToList();
                foreach (var device in selectedConnections)
                {
                    parent.setInsideUnitSettings(device);
                }
            }
        }

        private void btnReadAllDevices_Click(object sender, RoutedEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            try
            {
                // Passes the grid's row count, not the selection. Exceptions from the parent go to
                // its log instead of propagating.
                parent.SelectAndReadDevice(this.dgdInsideUnits.Items.Count);
            }
            catch (Exception ex)
            {
                parent.SaveToLog(ex);
            }
        }

        private void btnProgramDevice_Click(object sender, RoutedEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            var selectedConnections = dgdInsideUnits.SelectedItems.Cast<object>().ToList();
            // A single selected row goes straight to ProgramDevices. Several rows go through
            // dialogProgramDevices with false (the program-all handler passes true), and the grid
            // is then refreshed to show any changed values.
            if (!selectedMore)
                parent.ProgramDevices(selectedConnections);
            else
            {
                parent.dialogProgramDevices(false, selectedConnections);
                this.dgdInsideUnits.Items.Refresh();
            }
        }

        private void btnProgramAllDevices_Click(object sender, RoutedEventArgs e)
        {
            var selectedConnections = dgdInsideUnits.SelectedItems.Cast<object>().ToList();
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            // This is the same dialog as multi-row programming, but with true. The current
            // selection is still passed along.
            parent.dialogProgramDevices(true, selectedConnections);
        }

        private void btnLoadDevices_Click(object sender, RoutedEventArgs e)
        {
            var selectedConnections = dgdInsideUnits.SelectedItems.Cast<object>().ToList();
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.LoadDevicesFromFile(selectedConnections);
            // Refresh re-reads the bound items so loaded values appear. Selecting the first row
            // then fires SelectionChanged, which re-runs the comparison and the button logic. On
            // an empty grid GetItemAt(0) throws, and the empty catch ignores it.
            this.dgdInsideUnits.Items.Refresh();
            try
            {
                this.dgdInsideUnits.SelectedItem = this.dgdInsideUnits.Items.GetItemAt(0);
            }
            catch (Exception) { }
        }

        private void btnSaveDevices_Click(object sender, RoutedEventArgs e)
        {
            var selectedConnections = dgdInsideUnits.SelectedItems.Cast<object>().ToList();
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            // The settings panel's current interface type is passed together with the selected
            // rows.
            parent.SaveDevicesToFile(this.insideUnitsSettings.actualDevTypeInterface, selectedConnections);
        }

        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            // Opens the GDrive window in Monitor mode with true. The Dropbox button opens the same
            // window with false.
            GDrive gDriveWindow = new GDrive(GDrive.eWindow.Monitor, true);
            gDriveWindow.Show();
        }

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            GDrive gDriveWindow = new GDrive(GDrive.eWindow.Monitor, false);
            gDriveWindow.Show();
        }

        private void dgdInsideUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow parent = (MainWindow)Window.GetWindow(this);
                DataGrid grid = sender as DataGrid;
                // Every row is checked, not only the selected ones. Each device is looked up by
                // MAC in the list MainWindow keeps for its type. If Compare reports a difference,
                // the read copy is added to editedDevices once and the rows are bolded again.
                // Types outside the switch are skipped.
                foreach (var device in grid.Items)
                {
                    ProV3DeviceClass castedDevice = (ProV3DeviceClass)device;
                    #region if comparing
                    switch (((ProV3DeviceClass)device).DevType)
                    {
                        // UPRO and UMPRO4 share readedUmproList, and for both the grid item is
                        // cast to ProV3UMpro4Class.
                        case ProV3DeviceClass.eDevType.eDT_UPRO:
                        case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                            ProV3UMpro4Class tempUmpro = parent.readedUmproList.Find(x => x.MAC == castedDevice.MAC);
                            if (!((ProV3UMpro4Class)device).Compare(tempUmpro) && tempUmpro != null)
                            {
                                if (this.editedDevices.Find(x => x.MAC == tempUmpro.MAC) == null)
                                    this.editedDevices.Add(tempUmpro);
                                BoldDevicesFont();
                            }
                            break;
                        case ProV3DeviceClass.eDevType.eDT_MPRO7:
                            ProV3Mpro7Class tempMpro7 = parent.readedMonitorList.Find(x => x.MAC == castedDevice.MAC);
                            if (!((ProV3Mpro7Class)device).Compare(tempMpro7) && tempMpro7 != null)
                            {
                                if (this.editedDevices.Find(x => x.MAC == tempMpro7.MAC) == null)
                                    this.editedDevices.Add(tempMpro7);
                                BoldDevicesFont();
                            }
                            break;
                        // Both xPRO800 variants share ProV3xPro800Class and readedXpro800List.
                        case ProV3DeviceClass.eDevType.eDT_xPRO800:
                        case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                            ProV3xPro800Class tempXpro800 = parent.readedXpro800List.Find(x => x.MAC == castedDevice.MAC);
                            if (!((ProV3xPro800Class)device).Compare(tempXpro800) && tempXpro800 != null)
                            {
                                if (this.editedDevices.Find(x => x.MAC == tempXpro800.MAC) == null)
                                    this.editedDevices.Add(tempXpro800);
                                BoldDevicesFont();
                            }
                            break;
                    }
                    #endregion
                }
                // With no selection, all four buttons are disabled. Otherwise foundUnlockedDevice
                // enables them if any row in the grid, selected or not, is unlocked. With exactly
                // one row selected, the block below then overrides that with the selected row's
                // own flag.
                if (grid.SelectedItems.Count < 1)
                {
                    btnProgramDevice.IsEnabled = false;
                    btnReadDevice.IsEnabled = false;
                    btnLoadDevices.IsEnabled = false;
                    btnSaveDevices.IsEnabled = false;
                }
                else
                    foundUnlockedDevice();
                // For example, three selected rows give true, so btnProgramDevice_Click takes the
                // dialog path.
                if (grid.SelectedItems.Count > 1)
                    selectedMore = true;
                else
                    selectedMore = false;
                if (grid.SelectedItems.Count == 1)
                {
                    insideUnitsSettings.first = true;
                    object device = grid.SelectedItem;
                    #region btnProgramDevice
                    bool xpro_mpro_umpro = ((ProV3DeviceClass)device).FlagUnlock;
                    // A locked device disables every action, yet its settings are still loaded
                    // into the parent. An unlocked device only has its buttons enabled here.
                    if (!xpro_mpro_umpro)
                    {
                        btnProgramDevice.IsEnabled = false;
                        btnReadDevice.IsEnabled = false;
                        btnSaveDevices.IsEnabled = false;
                        btnLoadDevices.IsEnabled = false;
                        parent.setInsideUnitSettings(device);
                    }
                    else
                    {
                        btnProgramDevice.IsEnabled = true;
                        btnReadDevice.IsEnabled = true;
                        btnSaveDevices.IsEnabled = true;
                        btnLoadDevices.IsEnabled = true;
                    }
                    #endregion
                    // Runs for both locked and unlocked single selections and passes the device by
                    // ref.
                    insideUnitsSettings.setData(ref device);
                }

                //Se si cambia il settaggio da monitor singolo a monitor multipli cambiare la label di programmazione
                if (this.selectedMore && (this.selectedMore != this.oldSelectedMore))
                {
                    // Labels change only on a transition. Going from one row to several switches
                    // to the plural labels, and updating oldSelectedMore makes later changes in
                    // the same state do nothing.
                    parent.changeMonitorsProgramLabel("lblProgramMonitors");
                    parent.changeReadMonitorLabel("lblReadMonitors");
                    this.oldSelectedMore = this.selectedMore;
                }
                else if (!this.selectedMore && (this.selectedMore != this.oldSelectedMore))
                {
                    // Dropping back to one or no selected row restores the singular labels.
                    parent.changeMonitorsProgramLabel("lblProgramPanel");
                    parent.changeReadMonitorLabel("lblReadMonitor");
                    this.oldSelectedMore = this.selectedMore;
                }
                // SelectedItem is the first item of the current selection, so with several rows
                // selected only that one is saved.
                if (this.readedDevice)
                    parent.savedInsideUnitSettings(grid.SelectedItem);
            }
            catch (Exception)
            {
            }
        }

        private void dgdInsideUnits_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void dgdInsideUnits_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            // Loads the selected row's settings whatever its unlock flag, then recomputes the
            // buttons from all rows.
            parent.setInsideUnitSettings(this.dgdInsideUnits.SelectedItem);
            foundUnlockedDevice();
        }

        /// <summary>
        /// Enables the four action buttons when at least one grid row has FlagUnlock set, otherwise
        /// disables them. For example, rows that are locked, unlocked and locked leave them
        /// enabled. The foreach cast assumes every item is a ProV3DeviceClass.
        /// </summary>
        private void foundUnlockedDevice()
        {
            bool flag = false;
            foreach (ProV3DeviceClass device in dgdInsideUnits.Items)
                if (device.FlagUnlock)
                {
                    flag = true;
                    break;
                }
            if (!flag)
            {
                btnProgramDevice.IsEnabled = false;
                btnReadDevice.IsEnabled = false;
                btnSaveDevices.IsEnabled = false;
                btnLoadDevices.IsEnabled = false;
            }
            else
            {
                btnProgramDevice.IsEnabled = true;
                btnReadDevice.IsEnabled = true;
                btnSaveDevices.IsEnabled = true;
                btnLoadDevices.IsEnabled = true;
            }
        }

        /// <summary>
        /// For each row whose MAC appears in editedDevices, this updates the layout and scrolls to
        /// the row so that, under row virtualization, ContainerFromIndex can return its container,
        /// and then makes it bold. Any exception ends the pass, and the remaining rows stay as they
        /// are.
        /// </summary>
        public void BoldDevicesFont()
        {
            try
            {
                DataGrid grid = this.dgdInsideUnits;
                foreach (ProV3DeviceClass item in grid.Items)
                {
                    if (this.editedDevices.Find(o => o.MAC == item.MAC) != null)
                    {
                        int t_index = grid.Items.IndexOf(item);
                        grid.UpdateLayout();
                        grid.ScrollIntoView(grid.Items[t_index]);
                        DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(t_index) as DataGridRow;
                        row.FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch
            {

            }
        }

        private void btnGoToDevices_Click(object sender, RoutedEventArgs e)
        {
            // Uses the application's main window rather than the window hosting this control. It
            // hides the device-select button and switches to the "selectDevice" page.
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            mainWindow.btnDeviceSelect.Visibility = Visibility.Hidden;
            mainWindow.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does the same as btnGoToDevices_Click, so clicking the text acts like the button.
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            mainWindow.btnDeviceSelect.Visibility = Visibility.Hidden;
            mainWindow.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A decoration is added on enter, and MouseLeave removes the first one, so enter and
            // leave must pair for the collection to return to its earlier state.
            TextDecoration td = new TextDecoration();
            (sender as TextBlock).TextDecorations.Add(td);
        }

        private void txtFindDevices_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations.RemoveAt(0);
        }
    }
}
