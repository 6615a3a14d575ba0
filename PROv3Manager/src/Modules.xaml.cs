/*
 * Hosts one of two device settings panels, for VideoSW 2 Mini or PRO IO60 devices, and routes
 * toolbar actions to whichever panel matches the current device type. SetInterface stores the type
 * in eDevType, swaps the hosted panel, syncs the main window's device selector and enables or
 * disables the per-device buttons. Each click handler then switches on eDevType to pick that
 * panel's grid and the matching MainWindow operation. The editedDevices list is read by
 * BoldDevicesFont to mark changed rows in both grids. Device types other than the two handled ones
 * fall through every switch and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per Modules.xaml
    /// </summary>
    public partial class Modules : UserControl
    {
        /// <summary>
        /// The device type every handler switches on; only the VideoSW2Mini and PRO_IO60 values
        /// have a case.
        /// </summary>
        public ProV3DeviceClass.eDevType eDevType;
        /// <summary>
        /// Both panels are created once and kept for the control's lifetime, so switching back and
        /// forth through SetInterface keeps their grids and selections.
        /// </summary>
        public Pro_IOSettings proIOSettings = new Pro_IOSettings();
        public VideoSW2MiniSettings videoSW2MiniSettings = new VideoSW2MiniSettings();
        /// <summary>
        /// Devices whose rows BoldDevicesFont shows in bold, matched by MAC; this class only reads
        /// the list, so callers must fill it.
        /// </summary>
        public List<PROv3Libraries.ProV3DeviceClass> editedDevices = new List<ProV3DeviceClass>();

        public Modules()
        {
            InitializeComponent();

            // Starting state before any SetInterface call, which replaces both the stored type and
            // the hosted content.
            eDevType = ProV3DeviceClass.eDevType.eDT_VideoSW2Mini;
            cntDeviceContent.Content = proIOSettings;
        }

        /// <summary>
        /// Switches the control to a device type: it syncs the main window selector, stores the
        /// type, shows the matching panel and sets the four per-device buttons from that panel's
        /// grid selection.
        /// </summary>
        public void SetInterface(ProV3DeviceClass.eDevType devType)
        {
            // Any failure while syncing the selector is swallowed so that the type switch below
            // still runs.
            try
            {
                var main = (MainWindow)Application.Current.MainWindow;
                // Every item whose DevType matches is selected in turn, so with duplicate types
                // the last match ends up selected.
                foreach (MainWindow.Device item in main.btnDeviceSelect.Items)
                {
                    if (item.DevType == devType)
                    {
                        main.btnDeviceSelect.SelectedItem = item;
                    }
                }
            }
            catch { }

            eDevType = devType;

            switch (devType)
            {
                //Video SW 2 MINI
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    cntDeviceContent.Content = videoSW2MiniSettings;
                    try
                    {
                        var selectedDevice = (ProV3DeviceClass)videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItem;
                        // With no selected row, read, program, load and save are all disabled; any
                        // selection enables all four. Example: 3 selected rows gives a Count of 3,
                        // so all four are enabled.
                        if (videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems.Count < 1)
                        {
                            btnReadDevice.IsEnabled = false;
                            btnProgramDevice.IsEnabled = false;
                            btnLoadDevices.IsEnabled = false;
                            btnSaveDevices.IsEnabled = false;
                        }
                        else
                        {
                            btnReadDevice.IsEnabled = true;
                            btnProgramDevice.IsEnabled = true;
                            btnLoadDevices.IsEnabled = true;
                            btnSaveDevices.IsEnabled = true;
                        }
                    }
                    catch { }
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    cntDeviceContent.Content = proIOSettings;
                    try
                    {
                        var selectedDevice = (ProV3DeviceClass)proIOSettings.dgdProIOs.SelectedItem;
                        if (proIOSettings.dgdProIOs.SelectedItems.Count < 1)
                        {
                            btnReadDevice.IsEnabled = false;
                            btnProgramDevice.IsEnabled = false;
                            btnLoadDevices.IsEnabled = false;
                            btnSaveDevices.IsEnabled = false;
                        }
                        else
                        {
                            btnReadDevice.IsEnabled = true;
                            btnProgramDevice.IsEnabled = true;
                            btnLoadDevices.IsEnabled = true;
                            btnSaveDevices.IsEnabled = true;
                        }
                    }
                    catch { }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the selected device through MainWindow and, when a non-null device comes back,
        /// rebinds the panel to it.
        /// </summary>
        private void btnReadDevice_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                //VideoSW 2 Mini
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    var device_sw2 = (ProV3VideoSw2Mini)videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItem;
                    device_sw2 = mainWindow.setVideoSW2Settings(device_sw2);
                    if (device_sw2 != null)
                    {
                        // Clearing DataContext first makes the bindings refresh even when the
                        // returned object is the instance already bound.
                        videoSW2MiniSettings.DataContext = null;
                        videoSW2MiniSettings.DataContext = device_sw2;
                        videoSW2MiniSettings.setData(device_sw2);
                        videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                    }
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    var device_io = (ProV3IoMiniClass)proIOSettings.dgdProIOs.SelectedItem;
                    device_io = mainWindow.setProIOSettings(device_io);
                    if (device_io != null)
                    {
                        proIOSettings.DataContext = null;
                        proIOSettings.DataContext = device_io;
                        proIOSettings.setData(device_io);
                        proIOSettings.dgdProIOs.Items.Refresh();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the number of rows in the active grid to SelectAndReadDevice; exceptions are
        /// passed to SaveToLog instead of propagating.
        /// </summary>
        private void btnReadAllDevices_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                //VideoSW 2 Mini
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    try
                    {
                        mainWindow.SelectAndReadDevice(videoSW2MiniSettings.dgdVideoSW2Mini.Items.Count);
                    }
                    catch (Exception exc)
                    {
                        mainWindow.SaveToLog(exc);
                    }
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    try
                    {
                        mainWindow.SelectAndReadDevice(proIOSettings.dgdProIOs.Items.Count);
                    }
                    catch (Exception exc)
                    {
                        mainWindow.SaveToLog(exc);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With the panel's selectedMore flag off, the selection goes straight to ProgramDevices;
        /// with it on, it goes through dialogProgramDevices with false. The grid is refreshed after
        /// either path.
        /// </summary>
        private void btnProgramDevice_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                //VideoSW 2 MIni
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    // SelectedItems is copied into a new list, so the call receives a snapshot of
                    // the selection.
                    List<object> sw2SelectedDevices = videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems.Cast<object>().ToList();
                    if (!videoSW2MiniSettings.selectedMore)
                    {
                        mainWindow.ProgramDevices(sw2SelectedDevices);
                        videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                    }
                    else
                    {
                        mainWindow.dialogProgramDevices(false, sw2SelectedDevices);
                        videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                    }

                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    List<object> ioSelectedDevices = proIOSettings.dgdProIOs.SelectedItems.Cast<object>().ToList();
                    if (!proIOSettings.selectedMore)
                    {
                        mainWindow.ProgramDevices(ioSelectedDevices);
                        proIOSettings.dgdProIOs.Items.Refresh();
                    }
                    else
                    {
                        mainWindow.dialogProgramDevices(false, ioSelectedDevices);
                        proIOSettings.dgdProIOs.Items.Refresh();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Program-all hands off to the type-specific dialog with true; unlike single programming,
        /// no grid refresh follows.
        /// </summary>
        private void btnProgramAllDevices_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    mainWindow.dialogProgramVideoSW2(true);
                    break;
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    mainWindow.dialogProgramProIOs(true);
                    break;
                default:
                    break;
            }
        }

        private void btnLoadDevices_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                //VideoSW 2 Mini
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    // The grid is refreshed after loading so the loaded values show in existing
                    // rows.
                    mainWindow.LoadVideoSW2FromFile();
                    videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    mainWindow.LoadIO60sFromFile();
                    proIOSettings.dgdProIOs.Items.Refresh();
                    break;
                default:
                    break;
            }
        }

        private void btnSaveDevices_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);

            switch (eDevType)
            {
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    // No refresh after saving, since saving does not change the grid's contents
                    // here.
                    mainWindow.SaveVideoSW2ToFile();
                    break;

                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    mainWindow.SaveIO60sToFile();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens a GDrive window for the current type with true as second argument; the Dropbox
        /// handler below opens the same window class with false. Neither switch has a default case,
        /// so other types open nothing.
        /// </summary>
        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            switch (eDevType)
            {
                //VideoSW 2 Mini
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    GDrive timerWindow = new GDrive(GDrive.eWindow.VideoSW2, true);
                    timerWindow.Show();
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    GDrive timerWindow_2 = new GDrive(GDrive.eWindow.IO_60, true);
                    timerWindow_2.Show();
                    break;
            }
        }

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            switch (eDevType)
            {
                //VideoSW 2 Mini
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    GDrive timerWindow = new GDrive(GDrive.eWindow.VideoSW2, false);
                    timerWindow.Show();
                    break;

                //IO 60
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    GDrive timerWindow_2 = new GDrive(GDrive.eWindow.IO_60, false);
                    timerWindow_2.Show();
                    break;
            }
        }

        //GRASSETTO
        public void BoldDevicesFont()
        {
            // Sets a bold font on rows of both grids whose device MAC appears in editedDevices. An
            // item that is not a ProV3DeviceClass, or any other exception, ends the whole method
            // through the catch, leaving later rows and the second grid unchanged.
            try
            {
                DataGrid devicesDataGrid;

                devicesDataGrid = proIOSettings.dgdProIOs;
                foreach (var item in devicesDataGrid.Items)
                {
                    var device = (ProV3DeviceClass)item;

                    if (editedDevices.Find(o => o.MAC == device.MAC) != null)
                    {
                        int row = devicesDataGrid.Items.IndexOf(item);
                        // DataGrid virtualizes rows, so a row that is off screen has no container;
                        // updating layout and scrolling it into view lets ContainerFromIndex
                        // return a DataGridRow.
                        devicesDataGrid.UpdateLayout();
                        devicesDataGrid.ScrollIntoView(devicesDataGrid.Items[row]);

                        DataGridRow currentRow = (DataGridRow)devicesDataGrid.ItemContainerGenerator.ContainerFromIndex(row);
                        // Rows are only ever set to bold here; nothing in this method sets them
                        // back to normal weight.
                        currentRow.FontWeight = FontWeights.Bold;
                    }
                }

                // The same pass runs on the VideoSW2 grid, so bolding covers both panels
                // regardless of eDevType.
                devicesDataGrid = videoSW2MiniSettings.dgdVideoSW2Mini;
                foreach (var item in devicesDataGrid.Items)
                {
                    var device = (ProV3DeviceClass)item;

                    if (editedDevices.Find(o => o.MAC == device.MAC) != null)
                    {
                        int row = devicesDataGrid.Items.IndexOf(item);
                        devicesDataGrid.UpdateLayout();
                        devicesDataGrid.ScrollIntoView(devicesDataGrid.Items[row]);

                        DataGridRow currentRow = (DataGridRow)devicesDataGrid.ItemContainerGenerator.ContainerFromIndex(row);
                        currentRow.FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch { }
        }

    }
}
