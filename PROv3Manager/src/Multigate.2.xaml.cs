/*
 * Lists multigate devices in a DataGrid and hosts a MultigateSettings panel for the selected one.
 * Selected items are typed as ProV3MultigateClass. The button handlers pass the selected rows or
 * all rows to the hosting MainWindow in the same way as for inside units. The selection handler
 * enables the program and read buttons by selection count and reads a locked device's settings
 * when it is selected alone. It also forces a selection of the first row whenever the selection
 * becomes empty, so MainWindow always receives a device to store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para Multigate.xaml
    /// </summary>
    public partial class Multigate : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True while more than one row is selected; decides between direct programming and the
        /// programming dialog.
        /// </summary>
        private bool selectedMore = false;
        /// <summary>
        /// Tracks the last selectedMore value so the transition branches in the selection handler
        /// run once per crossing of the one-item boundary.
        /// </summary>
        private bool oldSelectedMore = false;
        public MultigateSettings multigateSettings = new MultigateSettings();
        public Multigate()
        {
            InitializeComponent();
            cntDeviceContent.Content = multigateSettings;
        }

        private void btnReadDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // With exactly one row in the grid, the SelectedItem is read; otherwise each selected
            // row is read, and Cast throws if any selected item is not a ProV3MultigateClass.
            if (dgdDevices.Items.Count == 1)
            {
                    mainWindow.setMultigateSettings((ProV3MultigateClass)dgdDevices.SelectedItem);
            }
            else
            {
                foreach (ProV3MultigateClass item in dgdDevices.SelectedItems.Cast<ProV3MultigateClass>().ToList())
                {
                    mainWindow.setMultigateSettings(item); // Pasamos cada panel a ser leído
                }
            }

        }

        private void btnReadAllDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            try
            {
                // Passes the number of all rows, not of the selected ones.
                mainWindow.SelectAndReadDevice(dgdDevices.Items.Count); // Declarado en MainWindow.xaml.cs
            }
            catch (Exception ex)
            {
                mainWindow.SaveToLog(ex);
            }
        }

        private void btnProgramDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            List<dynamic> devices = dgdDevices.SelectedItems.Cast<dynamic>().ToList();
            // One or no selected row is programmed directly; several go through the dialog,
            // followed by a redraw of the grid.
            if (!selectedMore)
            {
                mainWindow.ProgramDevices(devices);
            }
            else
            {
                mainWindow.dialogProgramDevices(false, devices);
                dgdDevices.Items.Refresh();
            }
        }

        private void btnProgramAllDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes true with the currently selected rows to the programming dialog.
            List<dynamic> devices = dgdDevices.SelectedItems.Cast<dynamic>().ToList();
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.dialogProgramDevices(true, devices);
        }

        private void btnLoadDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hands every row to the load and redraws the grid so loaded values appear.
            List<dynamic> devices = dgdDevices.Items.Cast<dynamic>().ToList();
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.LoadDevicesFromFile(devices);
            dgdDevices.Items.Refresh();
        }

        private void btnSaveDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<dynamic> devices = dgdDevices.Items.Cast<dynamic>().ToList();
        }

        private void btnGDrive_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The two cloud handlers differ only in the second GDrive constructor argument.
            GDrive Gdrive = new GDrive(GDrive.eWindow.Monitor, true);
            Gdrive.Show();
        }

        private void btnDropbox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GDrive Gdrive = new GDrive(GDrive.eWindow.Monitor, false);
            Gdrive.Show();
        }

        private void dgdDevices_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {

                DataGrid dgd = sender as DataGrid;

                // The program button follows only whether anything is selected; unlike the
                // inside-units grid, a locked device does not disable it.
                if (dgd.SelectedItems.Count < 1)
                {
                    btnProgramDevice.IsEnabled = false;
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

                // For a single selection, first is set on the panel, and a device with FlagUnlock
                // false has its settings read immediately.
                if (dgd.SelectedItems.Count == 1)
                {
                    multigateSettings.first = true;
                    ProV3MultigateClass item = (ProV3MultigateClass)dgd.SelectedItem;
                    if (!item.FlagUnlock)
                    {
                        MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                        mainWindow.setMultigateSettings(item);
                    }
                }

                // Keeps oldSelectedMore in step with selectedMore on each crossing of the one-item
                // boundary; no labels are switched in these branches.
                if (selectedMore == true && selectedMore != oldSelectedMore)
                {
                    MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                    oldSelectedMore = selectedMore;
                }
                else if (selectedMore == false && selectedMore != oldSelectedMore)
                {
                    MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                    oldSelectedMore = selectedMore;
                }


                // The read button is disabled for 0 rows and enabled otherwise. Exactly one row
                // also sets the read label to "lblReadMonitor"; for example, 3 rows enable it and
                // leave the label unchanged.
                if (dgd.SelectedItems.Count != 1)
                {
                    if (dgd.SelectedItems.Count == 0)
                    {
                        btnReadDevice.IsEnabled = false;
                    }
                    else
                    {
                        MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                        btnReadDevice.IsEnabled = true;
                    }
                }
                else
                {
                    btnReadDevice.IsEnabled = true;
                    MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                    mainWindow.changeReadMonitorLabel("lblReadMonitor");
                }
                MainWindow main = (MainWindow)Window.GetWindow(this);
                // Setting SelectedItem raises SelectionChanged again, so the handler runs once
                // more with one row selected. On an empty grid GetItemAt(0) throws, and the
                // handler ends in the catch block.
                if (dgdDevices.SelectedItem == null) dgdDevices.SelectedItem = dgdDevices.Items.GetItemAt(0);
                // Stores the selected device, which the line above guarantees is not null when the
                // grid has rows.
                main.savedMultigateSettings((ProV3MultigateClass)dgdDevices.SelectedItem);

            }
            catch (Exception mel)
            {

            }
        }

        private void dgdDevices_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void dgdDevices_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
