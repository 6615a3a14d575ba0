/*
 * A WPF user control that lists IO devices in the dgdProIOs grid and shows the settings of a
 * single selected entry in an embedded Pro_IOSettings view. It forwards every read, program, load,
 * save and cloud action to the hosting MainWindow, which it finds through Window.GetWindow.
 * Selection changes set the control's state: the number of selected rows enables the buttons,
 * picks the label keys and sets selectedMore. btnProgramProIO_Click later reads selectedMore to
 * choose between programming the panel and opening the programming dialog. The grid is refreshed
 * after MainWindow calls that may change its rows.
 */
using PROv3Libraries;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Pro_IO.xaml
    /// </summary>
    public partial class Pro_IO : UserControl
    {
        /// <summary>
        /// This view is hosted in cntProIOContent and receives setData whenever exactly one row is
        /// selected.
        /// </summary>
        public Pro_IOSettings proIOSettings = new Pro_IOSettings();
        /// <summary>
        /// True while more than one grid row is selected; set by the selection handler and read by
        /// the program button.
        /// </summary>
        private bool selectedMore = false;
        /// <summary>
        /// Holds the selectedMore value for which the program label was last set. It starts false,
        /// so the first multi-row selection switches the label.
        /// </summary>
        private bool oldSelectedMore = false;
        private bool unselected = false;

        public Pro_IO()
        {
            InitializeComponent();
            // The displayed view is the same instance later filled by setData, so no rebinding is
            // needed.
            cntProIOContent.Content = proIOSettings;
        }

        private void btnReadProIO_Click(object sender, RoutedEventArgs e)
        {
                ((MainWindow)Window.GetWindow(this)).setProIOSettings((ProV3IoMiniClass)dgdProIOs.SelectedItem);
        }

        private void btnProgramProIO_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = ((MainWindow)Window.GetWindow(this));
            //if device is panel
            if (!selectedMore)
            {
                // With zero or one row selected, the panel path is used; the refresh redraws rows
                // whose data may have changed.
                mainWindow.ProgramProIOSettings();
                dgdProIOs.Items.Refresh();
                
            }
            //if device is monitor(s)
            else
            {
                // With several rows selected, the dialog is opened with false; the program-all
                // button opens it with true.
                mainWindow.dialogProgramProIOs(false);
                dgdProIOs.Items.Refresh();
            }
            
        }

        private void dgdProIOs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //enable or disable buttons depending of selection
                DataGrid d = sender as DataGrid;
                // For example, 0 rows disables both buttons, 1 row loads its settings and uses
                // "lblProgramPanel" and "lblReadMonitor", and 3 rows use "lblProgramMonitors" and
                // "lblReadMonitors".
                if (d.SelectedItems.Count < 1)
                {
                    btnProgramProIO.IsEnabled = false;
                }
                else
                {
                    btnProgramProIO.IsEnabled = true;
                }
                if (d.SelectedItems.Count == 1)
                {
                    proIOSettings.setData((ProV3IoMiniClass)d.SelectedItem);
                }
                if (d.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;
                }
                // The program label is sent only when the selection crosses between one-or-none
                // and many, not on every selection change.
                if (selectedMore == true && selectedMore != oldSelectedMore)
                {
                    ((MainWindow)Window.GetWindow(this)).changeProIOProgramLabel("lblProgramMonitors");
                    oldSelectedMore = selectedMore;
                }
                else if (selectedMore == false && selectedMore != oldSelectedMore)
                {
                    ((MainWindow)Window.GetWindow(this)).changeProIOProgramLabel("lblProgramPanel");
                    oldSelectedMore = selectedMore;
                }
                
                //read
                if (d.SelectedItems.Count != 1)
                {
                    if (d.SelectedItems.Count == 0)
                    {
                        btnReadProIO.IsEnabled = false;
                    }
                    else
                    {
                        ((MainWindow)Window.GetWindow(this)).changeReadProIOLabel("lblReadMonitors");
                        btnReadProIO.IsEnabled = true;
                        
                    }
                }
                else
                {
                    btnReadProIO.IsEnabled = true;
                    ((MainWindow)Window.GetWindow(this)).changeReadProIOLabel("lblReadMonitor");
                }
                ((MainWindow)Window.GetWindow(this)).savedIO60Settings((ProV3IoMiniClass)dgdProIOs.SelectedItem);
            }
            catch (Exception)
            {

            }
        }

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            // Both cloud buttons open the same GDrive window for IO_60; the second argument is
            // false here and true in btnGDrive_Click.
            GDrive gdrive = new GDrive(GDrive.eWindow.IO_60, false);
            gdrive.Show();
        }

        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            GDrive gdrive = new GDrive(GDrive.eWindow.IO_60, true);
            gdrive.Show();
        }

        private void btnLoadIO60s_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).LoadIO60sFromFile();
            dgdProIOs.Items.Refresh();
        }

        private void btnSaveIO60s_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).SaveIO60sToFile();
        }

        private void btnProgramAllProIO_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).dialogProgramProIOs(true);
        }

        private void btnReadAllProIO_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = ((MainWindow)Window.GetWindow(this));
            // The whole row count is passed, not the selection, and any exception from the read is
            // written to the log.
            int itemsCount = dgdProIOs.Items.Count;
            try
            {
                mainWindow.SelectAndReadDevice(itemsCount);
            }
            catch (Exception exc)
            {
               mainWindow.SaveToLog(exc);
            }
        }

        

        
        
    }
}
