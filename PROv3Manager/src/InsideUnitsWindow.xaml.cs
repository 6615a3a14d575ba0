/*
 * Lists inside units in a DataGrid and hosts an InsideUnitsSettings panel that shows the single
 * selected unit. Each button handler takes either the selected rows or all rows and passes them to
 * the hosting MainWindow for reading, programming, loading from file or saving to file. Selection
 * changes set which buttons are enabled and feed the selected unit to the panel. They also switch
 * MainWindow labels between single and multiple wording, tracked through selectedMore and
 * oldSelectedMore. Every handler casts Window.GetWindow(this) to MainWindow, so the control
 * expects to be hosted in a MainWindow, and the cast throws for any other window type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para InsideUnits.xaml
    /// </summary>
    public partial class InsideUnits : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True while more than one row is selected; the program-device click uses it to choose
        /// between direct programming and the programming dialog.
        /// </summary>
        private bool selectedMore = false;
        /// <summary>
        /// Holds the selectedMore value the labels were last switched for, so labels change only
        /// when the selection crosses one item: going from 2 to 3 rows leaves them alone, going
        /// from 2 to 1 switches them back.
        /// </summary>
        private bool oldSelectedMore = false;
        public InsideUnitsSettings insideUnitsSettings = new InsideUnitsSettings();

        public InsideUnits()
        {
            InitializeComponent();
            cntInsideUnitsContent.Content = insideUnitsSettings;
        }

        private void btnReadDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // With exactly one row in the grid, the SelectedItem is passed; otherwise each
            // selected row is read in turn, from a list copied by ToList so the loop is not
            // affected if the calls change the selection.
            if (dgdInsideUnits.Items.Count == 1)
            {
                mainWindow.setInsideUnitSettings(dgdInsideUnits.SelectedItem);
            }
            else
            {
                foreach (var item in dgdInsideUnits.SelectedItems.Cast<object>().ToList())
                {
                    mainWindow.setInsideUnitSettings(item); // Pasamos cada panel a ser leído
                }
            }

        }

        private void btnReadAllDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            try
            {
                // Passes the count of all rows, not of the selected ones.
                mainWindow.SelectAndReadDevice(dgdInsideUnits.Items.Count); // Declarado en MainWindow.xaml.cs
            }
            catch (Exception ex)
            {
                mainWindow.SaveToLog(ex);
            }
        }

        private void btnProgramDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            List<dynamic> devices = dgdInsideUnits.SelectedItems.Cast<dynamic>().ToList();
            // One or no selected row goes straight to ProgramDevices; several rows go through the
            // dialog, and Refresh then redraws the grid so any changes to the listed objects show.
            if (!selectedMore)
            {
                mainWindow.ProgramDevices(devices);
            }
            else
            {
                mainWindow.dialogProgramDevices(false, devices);
                dgdInsideUnits.Items.Refresh();
            }
        }

        private void btnProgramAllDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<dynamic> devices = dgdInsideUnits.SelectedItems.Cast<dynamic>().ToList();
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // Passes true and the currently selected rows to the same dialog used for multiple
            // selection.
            mainWindow.dialogProgramDevices(true, devices);
        }

        private void btnLoadDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hands every row to the load, then redraws the grid so values loaded into the listed
            // objects appear.
            List<dynamic> devices = dgdInsideUnits.Items.Cast<dynamic>().ToList();
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.LoadDevicesFromFile(devices);
            dgdInsideUnits.Items.Refresh();
        }

        private void btnSaveDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<dynamic> devices = dgdInsideUnits.Items.Cast<dynamic>().ToList();
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // The settings panel's actualDevTypeInterface is saved alongside all rows.
            mainWindow.SaveDevicesToFile(insideUnitsSettings.actualDevTypeInterface, devices);
        }

        private void btnGDrive_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Differs from the Dropbox handler only in the second constructor argument, true here
            // and false there.
            GDrive Gdrive = new GDrive(GDrive.eWindow.Monitor, true);
            Gdrive.Show();
        }

        private void btnDropbox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GDrive Gdrive = new GDrive(GDrive.eWindow.Monitor, false);
            Gdrive.Show();
        }

        private void dgdInsideUnits_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                DataGrid dgd = sender as DataGrid;

                // With nothing selected, both single-device buttons are disabled; any selection
                // enables programming, while the read button is enabled only below, for one
                // unlocked unit.
                if (dgd.SelectedItems.Count < 1)
                {
                    btnProgramDevice.IsEnabled = false;
                    btnReadDevice.IsEnabled = false;
                }
                else
                {
                    btnProgramDevice.IsEnabled = true;
                }

                if (dgd.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;

                }

                if (dgd.SelectedItems.Count == 1)
                {
                    insideUnitsSettings.first = true;
                    object item = dgd.SelectedItem;
                    // A unit whose FlagUnlock is false cannot be programmed here and has its
                    // settings read at once; an unlocked unit enables the read button instead.
                    if (!((PROv3Libraries.ProV3DeviceClass)item).FlagUnlock)
                    {
                        btnProgramDevice.IsEnabled = false;
                        mainWindow.setInsideUnitSettings(item);
                    }
                    else
                    {
                        btnReadDevice.IsEnabled = true;
                    }
                    // The first flag is set before setData, so the panel receives it already true
                    // for every single-row selection.
                    insideUnitsSettings.setData(ref item);
                }
                // Labels are switched only on a transition, and oldSelectedMore is updated in the
                // same branch so the next call with the same count skips both branches.
                if (selectedMore == true && selectedMore != oldSelectedMore)
                {
                    mainWindow.changeMonitorsProgramLabel("lblProgramMonitors");
                    mainWindow.changeReadMonitorLabel("lblReadMonitors");
                    oldSelectedMore = selectedMore;
                }
                else if (selectedMore == false && selectedMore != oldSelectedMore)
                {
                    mainWindow.changeMonitorsProgramLabel("lblProgramPanel");
                    mainWindow.changeReadMonitorLabel("lblReadMonitor");
                    oldSelectedMore = selectedMore;
                }
                // SelectedItem is the first selected row, or null when the selection is empty.
                mainWindow.savedInsideUnitSettings(dgd.SelectedItem);
                // Re-evaluated on every selection change because reading a unit can change its
                // FlagUnlock.
                foundUnlockedDevice();
            }
            catch (Exception mel)
            {

            }
        }

        private void dgdInsideUnits_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Reads the selected unit's settings on double-click, then rechecks the all-devices
        /// buttons.
        /// </summary>
        private void dgdInsideUnits_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.setInsideUnitSettings(dgdInsideUnits.SelectedItem);
            foundUnlockedDevice();

        }

        /// <summary>
        /// Enables both all-devices buttons when at least one row has FlagUnlock set; an empty grid
        /// leaves them disabled, and every row must be a ProV3DeviceClass or the cast throws.
        /// </summary>
        private void foundUnlockedDevice()
        {
            bool found = false;
            foreach (object z in dgdInsideUnits.Items)
            {
                if (((PROv3Libraries.ProV3DeviceClass)z).FlagUnlock == true)
                {
                    found = true;
                    break;
                }

            }
            btnReadAllDevices.IsEnabled = found;
            btnProgramAllDevices.IsEnabled = found;
        }
    }
}
