/*
 * A user control that lists Video SW2 Mini devices in a grid next to an embedded settings panel,
 * and hands reading, programming, saving and loading to the hosting MainWindow, which each handler
 * looks up again through Window.GetWindow. The selection handler is the hub: it enables the Read
 * and Program buttons, swaps their labels between singular and plural wording, loads a lone
 * selected device into the settings panel and sets selectedMore. The Program button reads
 * selectedMore to choose between the single-device call and the dialog. After calls that can
 * change the devices, the grid calls Items.Refresh so its rows show the new values.
 */
using PROv3Libraries;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para VideoSw2Mini.xaml
    /// </summary>
    public partial class VideoSW2Mini : UserControl
    {
        #region Propiedades

        /// <summary>
        /// Panel placed in cntVideoSW2Content by the constructor and refilled by the selection
        /// handler whenever exactly one row is selected.
        /// </summary>
        public VideoSW2MiniSettings videoSW2Settings = new VideoSW2MiniSettings();

        /// <summary>
        /// True while more than one row is selected; oldSelectedMore holds the value the program
        /// label was last set for, so the label changes only when this flips.
        /// </summary>
        private bool selectedMore = false;
        private bool oldSelectedMore = false;

        #endregion

        #region Constructor

        public VideoSW2Mini()
        {
            InitializeComponent();
            cntVideoSW2Content.Content = videoSW2Settings;
        }

        #endregion

        #region Botones de la lista inferior

        private void btnReadVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            // The Read button is enabled only while a row is selected; SelectedItem is the first
            // selected row.
            win.setVideoSW2Settings((ProV3VideoSw2Mini)dgdVideoSW2Mini.SelectedItem);
        }

        private void btnProgramVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // One selected row is programmed directly from the settings panel; several rows go
            // through the program dialog instead.
            if (!selectedMore)
            {
                win.ProgramVideoSWSettings();
                dgdVideoSW2Mini.Items.Refresh();
            }
            else
            {
                // Passes false here, while the Program All button passes true.
                win.dialogProgramVideoSW2(false);
                dgdVideoSW2Mini.Items.Refresh();
            }
        }

        #endregion

        #region Botones superiores

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            // The Dropbox and GDrive buttons open the same GDrive window and differ only in this
            // second argument, false here and true below.
            GDrive manager = new GDrive(GDrive.eWindow.VideoSW2, false);
            manager.Show();
        }

        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            GDrive manager = new GDrive(GDrive.eWindow.VideoSW2, true);
            manager.Show();         
        }
        #endregion

        private void btnSaveVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.SaveVideoSW2ToFile();
        }

        private void btnLoadVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.LoadVideoSW2FromFile();
            dgdVideoSW2Mini.Items.Refresh();
        }

        private void btnProgramAllVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.dialogProgramVideoSW2(true);
        }

        private void btnReadAllVideoSW2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            try
            {
                // Passes the current number of grid rows, whatever is selected.
                win.SelectAndReadDevice(dgdVideoSW2Mini.Items.Count);
            }
            catch (Exception ex)
            {
                win.SaveToLog(ex);
            }
        }

        private void dgdVideoSW2Mini_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataGrid dg = sender as DataGrid;

                // Program stays enabled for any non-empty selection, single or multiple.
                if (dg.SelectedItems.Count < 1)
                {
                    btnProgramVideoSW2.IsEnabled = false;
                }
                else
                {
                    btnProgramVideoSW2.IsEnabled = true;
                }

                // With several rows selected, the panel keeps showing the last single device
                // loaded.
                if (dg.SelectedItems.Count == 1)
                {
                    videoSW2Settings.setData((ProV3VideoSw2Mini)dg.SelectedItem);
                }

                if (dg.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;
                }

                // Only transitions reach MainWindow: going from one to two selected rows sets the
                // monitors label, but going from two to three makes no call because
                // oldSelectedMore is already true.
                if (selectedMore && selectedMore != oldSelectedMore)
                {
                    MainWindow win = (MainWindow)Window.GetWindow(this);
                    win.changeVideoSW2ProgramLabel("lblProgramMonitors");
                    oldSelectedMore = selectedMore;
                }
                else if (!selectedMore && selectedMore != oldSelectedMore)
                {
                    MainWindow win = (MainWindow)Window.GetWindow(this);
                    win.changeVideoSW2ProgramLabel("lblProgramPanel");
                    oldSelectedMore = selectedMore;
                }

                // Zero rows disables Read, several rows use the plural label, and exactly one uses
                // the singular label.
                if (dg.SelectedItems.Count != 1)
                {
                    if (dg.SelectedItems.Count == 0)
                    {
                        btnReadVideoSW2.IsEnabled = false;
                    }
                    else
                    {
                        MainWindow win = (MainWindow)Window.GetWindow(this);
                        win.changeReadVideoSW2Label("lblReadMonitors");
                        btnReadVideoSW2.IsEnabled = true;
                    }
                }
                else
                {
                    btnReadVideoSW2.IsEnabled = true;
                    MainWindow win = (MainWindow)Window.GetWindow(this);
                    win.changeReadVideoSW2Label("lblReadMonitor");
                }

                MainWindow win2 = (MainWindow)Window.GetWindow(this);
                // Passes the first selected row, or null when the selection is empty.
                win2.savedVideoSW2Settings((ProV3VideoSw2Mini)dgdVideoSW2Mini.SelectedItem);
            }
            catch (Exception) { }
        }
    }
}
