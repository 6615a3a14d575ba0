/*
 * Drives the Multigate device page: one device grid, a hosted MultigateSettings panel and toolbar
 * buttons that pass the grid's rows or selection to MainWindow operations. The selection-changed
 * handler is the hub. It compares each row by MAC with the MainWindow's readedMultigateList copy
 * to collect and bold edited devices, sets the selectedMore flag that programming reads, enables
 * buttons and pushes the selected device to the settings calls. The links at the end return to the
 * device selection page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per Multigate.xaml
    /// </summary>
    public partial class Multigate : UserControl
    {
        /// <summary>
        /// Single panel instance, hosted for the control's whole lifetime.
        /// </summary>
        public MultigateSettings multigateSettings = new MultigateSettings();

        /// <summary>
        /// Holds the readedMultigateList copies, not the grid items, with at most one entry per
        /// MAC.
        /// </summary>
        private List<ProV3MultigateClass> editedDevices = new List<ProV3MultigateClass>();

        /// <summary>
        /// True when more than one row is selected; it is set only in dgdDevices_SelectionChanged
        /// and read by btnProgramDevice_Click.
        /// </summary>
        private bool selectedMore;
        private bool oldSelectedMore;

        public Multigate()
        {
            InitializeComponent();

            cntDeviceContent.Content = multigateSettings;
        }

        #region GESTIONE EVENTI

        /// <summary>
        /// When the grid holds exactly one row, only SelectedItem is passed, which is null if
        /// nothing is selected; otherwise each selected device is passed in turn. Example: 5 rows
        /// with 2 selected gives two calls.
        /// </summary>
        private void btnReadDevice_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            if (dgdDevices.Items.Count == 1)
            {
                ProV3MultigateClass device = ((ProV3MultigateClass)dgdDevices.SelectedItem);
                mainWindow.setMultigateSettings(device);
            }
            else
            {
                // The selection is copied into a list first, so the loop works on a snapshot.
                foreach (ProV3MultigateClass device in dgdDevices.SelectedItems.Cast<ProV3MultigateClass>().ToList())
                {
                    mainWindow.setMultigateSettings(device);
                }
            }
        }

        private void btnReadAllDevices_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            try
            {
                mainWindow.SelectAndReadDevice(dgdDevices.Items.Count);
            }
            catch (System.Exception exc)
            {
                mainWindow.SaveToLog(exc);
            }
        }

        /// <summary>
        /// One or no selected rows go straight to ProgramDevices; more than one goes through
        /// dialogProgramDevices with false. Only the dialog path refreshes the grid.
        /// </summary>
        private void btnProgramDevice_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            List<object> selectedDevices = dgdDevices.SelectedItems.Cast<object>().ToList();

            if (!selectedMore)
            {
                mainWindow.ProgramDevices(selectedDevices);
            }
            else
            {
                mainWindow.dialogProgramDevices(false, selectedDevices);
                dgdDevices.Items.Refresh();
            }
        }

        private void btnProgramAllDevices_Click(object sender, RoutedEventArgs e)
        {
            List<object> selectedDevices = dgdDevices.SelectedItems.Cast<object>().ToList();
            var mainWindow = (MainWindow)Window.GetWindow(this);

            // Program-all passes true along with the current selection.
            mainWindow.dialogProgramDevices(true, selectedDevices);
        }

        private void btnLoadDevices_Click(object sender, RoutedEventArgs e)
        {
            // Every row is passed, not only the selection, and the grid is refreshed afterwards so
            // loaded values appear.
            List<object> devicesList = dgdDevices.Items.Cast<object>().ToList();
            var mainWindow = (MainWindow)Window.GetWindow(this);

            mainWindow.LoadDevicesFromFile(devicesList);
            dgdDevices.Items.Refresh();
        }

        private void btnSaveDevices_Click(object sender, RoutedEventArgs e)
        {
            List<object> devicesList = dgdDevices.Items.Cast<object>().ToList();
            var mainWindow = (MainWindow)Window.GetWindow(this);

            mainWindow.SaveDevicesToFile(ProV3DeviceClass.eDevType.eDT_Multigate, devicesList);
        }

        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            // Opens a GDrive window in Monitor mode with true; the Dropbox handler passes false.
            GDrive timerWindow = new GDrive(GDrive.eWindow.Monitor, true);
            timerWindow.Show();
        }

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            GDrive timerWindow = new GDrive(GDrive.eWindow.Monitor, false);
            timerWindow.Show();
        }

        /// <summary>
        /// Any exception in this handler is caught and discarded, so the steps after it are skipped
        /// for that event.
        /// </summary>
        private void dgdDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selectedDataGrid = sender as DataGrid;
                var mainWindow = (MainWindow)Window.GetWindow(this);

                //AGGIORNO LA LISTA DEI DISPOSITIVI MODIFICATI
                foreach (var item in selectedDataGrid.Items)
                {
                    // Rows without a matching read copy are skipped; a row counts as edited when
                    // Compare with that copy returns false.
                    var castedDevice = (ProV3DeviceClass)item;
                    var tempMultigate = mainWindow.readedMultigateList.Find(x => ((ProV3DeviceClass)x).MAC == castedDevice.MAC);
                    if (tempMultigate == null)
                    {
                        continue;
                    }
                    if (!((ProV3MultigateClass)item).Compare(tempMultigate))
                    {
                        var castedTempMultigate = (ProV3DeviceClass)tempMultigate;
                        // The MAC check keeps the list free of duplicates, but BoldDevicesFont
                        // runs for every differing row even when it is already listed.
                        if (editedDevices.Find(x => ((ProV3DeviceClass)x).MAC == castedTempMultigate.MAC) == null)
                        {
                            editedDevices.Add(tempMultigate);
                        }
                        BoldDevicesFont();
                    }
                }

                // Programming needs at least one selected row.
                if (selectedDataGrid.SelectedItems.Count < 1)
                {
                    btnProgramDevice.IsEnabled = false;
                }
                else
                {
                    btnProgramDevice.IsEnabled = true;
                }

                if (selectedDataGrid.SelectedItems.Count > 1)
                {
                    this.selectedMore = true;
                }
                else
                {
                    this.selectedMore = false;
                }

                if (selectedDataGrid.SelectedItems.Count == 1)
                {
                    // The first flag is set before the settings call, and the device is loaded
                    // into the settings only when its FlagUnlock is false.
                    multigateSettings.first = true;
                    var selectedDevice = selectedDataGrid.SelectedItem;
                    if (!((ProV3DeviceClass)selectedDevice).FlagUnlock)
                    {
                        mainWindow.setMultigateSettings((ProV3MultigateClass)selectedDevice);
                    }
                }

                if (selectedMore && selectedMore != oldSelectedMore)
                {
                    oldSelectedMore = selectedMore;
                }
                else if (!selectedMore && selectedMore != oldSelectedMore)
                {
                    oldSelectedMore = selectedMore;
                }

                // Read stays enabled for any non-empty selection; the read label changes only when
                // exactly one row is selected.
                if (selectedDataGrid.SelectedItems.Count == 1)
                {
                    btnReadDevice.IsEnabled = true;
                    mainWindow.changeReadMonitorLabel("lblReadMonitor");
                }
                else if (selectedDataGrid.SelectedItems.Count == 0)
                {
                    btnReadDevice.IsEnabled = false;
                }
                else
                {
                    btnReadDevice.IsEnabled = true;
                }

                // With nothing selected, the first row is selected, which raises SelectionChanged
                // again and re-enters this handler. On an empty grid GetItemAt(0) throws and the
                // catch ends the handler.
                if (dgdDevices.SelectedItem == null)
                {
                    dgdDevices.SelectedItem = dgdDevices.Items.GetItemAt(0);
                }
                // savedMultigateSettings receives the selected row on every selection change.
                mainWindow.savedMultigateSettings((ProV3MultigateClass)dgdDevices.SelectedItem);
            }
            catch (System.Exception exc)
            {

            }
        }

        private void dgdDevices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void dgdDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        #region GESTIONE FONT

        /// <summary>
        /// Aggiorna il font dell'utenza del datagrid dei dispositivi
        /// </summary>
        public void BoldDevicesFont()
        {
            // Marks rows whose MAC is in editedDevices using the same scroll-then-fetch-container
            // approach; rows are never set back to normal weight here.
            try
            {
                DataGrid devicesDataGrid;

                devicesDataGrid = dgdDevices;
                foreach (var item in devicesDataGrid.Items)
                {
                    var device = (ProV3DeviceClass)item;

                    if (editedDevices.Find(o => o.MAC == device.MAC) != null)
                    {
                        int row = devicesDataGrid.Items.IndexOf(item);
                        // Virtualized rows off screen have no container until they are laid out
                        // and scrolled into view.
                        devicesDataGrid.UpdateLayout();
                        devicesDataGrid.ScrollIntoView(devicesDataGrid.Items[row]);

                        DataGridRow currentRow = (DataGridRow)devicesDataGrid.ItemContainerGenerator.ContainerFromIndex(row);
                        currentRow.FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch { }
        }

        #endregion

        #region TEXT BLOCK AND BUTTON

        private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the main window's device selector and switches to the "selectDevice" page;
            // btnGoToDevices_Click does the same.
            MainWindow win = (MainWindow)Application.Current.MainWindow;
            win.btnDeviceSelect.Visibility = Visibility.Hidden;
            win.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseEnter(object sender, MouseEventArgs e)
        {
            // Adds an underline on hover; MouseLeave removes the first decoration, relying on this
            // pairing.
            TextDecoration underline = new TextDecoration();
            ((TextBlock)sender).TextDecorations.Add(underline);
        }

        private void txtFindDevices_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations.RemoveAt(0);
        }

        private void btnGoToDevices_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Application.Current.MainWindow;
            win.btnDeviceSelect.Visibility = Visibility.Hidden;
            win.ChangePage("selectDevice");
        }

        #endregion
    }
}
