using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PROv3Libraries;

namespace PROv3Manager
{
    public partial class Panels : UserControl, IComponentConnector
    {
        #region CONSTRUCTOR
        /// <summary>
        /// The field initialisers run before this body, so panelsettings already exists when it
        /// becomes the default view.
        /// </summary>
        public Panels()
        {
            InitializeComponent();
            // Widok domyślny - settings            
            cntPanelsContent.Content = panelsettings;
        }
        #endregion CONSTRUCTOR

        #region LIST AND OBJECTS DECLARE
        /// <summary>
        /// Each view is created once and reused, so whatever state it holds survives switching
        /// between Settings and Keyboard.
        /// </summary>
        public PanelSettings panelsettings = new PanelSettings();
        public PanelKeyboard panelkeyboard = new PanelKeyboard();
        public PanelAdministration panelAdministration = new PanelAdministration();
        /// <summary>
        /// selectedMore is true when more than one row is selected. oldSelectedMore keeps the value
        /// last applied to the Program label, so the label changes only when the value flips.
        /// </summary>
        public bool selectedMore;
        public bool oldSelectedMore;
        #endregion LIST AND OBJECTS DECLARE

        #region METHODS
        /// <summary>
        /// Obsługuje ładowanie interfejsu  Settings Test.
        /// </summary>
        private void btnPanelSettings_Click(object sender, RoutedEventArgs e)
        {
            cntPanelsContent.Content = panelsettings;
        }
        /// <summary>
        /// Obsługuje ładowanie interfejsu Klawiatura Test.
        /// </summary>
        private void btnPanelKeyboard_Click(object sender, RoutedEventArgs e)
        {
            cntPanelsContent.Content = panelkeyboard;
        }

        /// <summary>
        /// Obsługuje programowanie wybranych urządzeń.
        /// </summary> 
        private void btnProgramPanel_Click(object sender, RoutedEventArgs e)
        {
            // Uzyskanie odniesienia do aktualnegow okna programu
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // Odczyt wybranych urządzeń wielu - spełnia warunki na projekcie - oddzielnie liczba.
            List<object> myselectedPanels = dgdPanelContent.SelectedItems.Cast<object>().ToList();
            // One selected row is programmed directly. Several selected rows go through the
            // multi-device dialog; false means only the selection is programmed, not every row.
            if (!selectedMore)
            {
                window.ProgramDevices(myselectedPanels);
            }
            else
            {
                window.dialogProgramDevices(false, myselectedPanels);
                // Redraws the rows so values changed by the dialog show up without reselecting.
                dgdPanelContent.Items.Refresh();
            }
        }
        /// <summary>
        /// Obsługuje zapis do pliku bazy za pomoca nowego program. (Yes)
        /// </summary>
        private void btnSavePanels_Click(object sender, RoutedEventArgs e)
        {
            // Assumes this control sits inside MainWindow; the cast throws when it does not.
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.SavePanelToFile();
        }

        /// <summary>
        /// Obsługuje ładowanie do programu bazy za pomoca nowego programu. (Yes->No)
        /// </summary>
        private void btnLoadPanels_Click(object sender, RoutedEventArgs e)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.LoadPanelFromFile();
        }

        /// <summary>
        /// Nowy: Obsługuje ładowanie do programu bazy za pomoca G-Drive".
        /// </summary>
        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            // true opens the Google Drive variant and false (below) the Dropbox one. Show is
            // modeless, so the panel list stays usable while it is open.
            GDrive gd = new GDrive(GDrive.eWindow.Panel, true);
            gd.Show();
        }
        /// <summary>
        /// Nowy: Obsługuje ładowanie do programu bazy za pomoca Dropbox.
        /// </summary>
        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            GDrive gd = new GDrive(GDrive.eWindow.Panel, false);
            gd.Show();

        }
        #endregion METHODS

        #region METHODS COMUNICATION

        /// <summary>
        /// Obsługuje czytanie wybranych urządzeń /Button Read/.
        /// </summary>
        private void btnReadPanel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // Branches on the number of rows in the grid, not on the selection. A one-row grid
            // reads SelectedItem; otherwise every selected row is read in turn.
            if (dgdPanelContent.Items.Count == 1)
            {
                // Pobranie odczytu jednego wybranego elementu panelu do edycji.
                window.setPanelSettings(dgdPanelContent.SelectedItem);
            }
            else
            {
                // Pobranie odczytu wiecej niz jednego elementu panelu do edycji.
                List<object> myselectedPanels = dgdPanelContent.SelectedItems.Cast<object>().ToList();
                // Iterates a copy of the selection, so a selection change while reading does not
                // break the loop.
                foreach (object o_myselectedPanels in myselectedPanels)
                {
                    // Pobranie odczytu jednego wybranego elementu panelu do edycji.
                    window.setPanelSettings(o_myselectedPanels);
                }
            }
        }

        /// <summary>
        /// Obsługuje czytanie wszystkich podłączonych urządzeń /Button Read All Panel/.
        /// </summary>
        private void btnReadAllPanels_Click(object sender, RoutedEventArgs e)
        {
            // Pobranie odczytu wszystkich elementów panelu do edycji.
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.checkMonitorsAsync();
        }

        /// <summary>
        /// Obsługuje programowanie wszystkich podłączonych urządzeń /Button Program All Panel/.
        /// </summary>
        private void btnProgramAllPanels_Click(object sender, RoutedEventArgs e)
        {
            // Takes every row in the grid, selected or not; true tells the dialog to program all
            // of them.
            List<object> myselectedPanels = dgdPanelContent.Items.Cast<object>().ToList();
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // Programowanie wielu urzadzeń.
            window.dialogProgramDevices(true, myselectedPanels);
        }
        /// <summary>
        /// Obsługuje dwukrotne kliknięcie na field wybranie urządzenia z Listy pobranych urządzeń.
        /// </summary>
        private void dgdPanelContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // Refreshes the Read All and Program All buttons before acting on the double-click.
            foundUnlockedDevice();
            // `as` gives null for an empty selection or a row of another type, so such a
            // double-click does nothing.
            ProV3DeviceClass selectedDevice = dgdPanelContent.SelectedItem as ProV3DeviceClass;
            if (selectedDevice != null && selectedDevice.FlagUnlock)
            {
                window.setPanelSettings((ProV3PanelClass)dgdPanelContent.SelectedItem);
            }
        }
        #endregion METHODS COMUNICATION

        #region PANELS

        private void dgdPanelContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception is swallowed, leaving the buttons and labels as they were before the
            // selection changed.
            try
            {
                MainWindow window = (MainWindow)Application.Current.MainWindow;
                DataGrid myData = sender as DataGrid;
                object ob_dgdPanelContent = dgdPanelContent.SelectedItem;
                try
                {
                    // With a locked device selected, nothing below runs. With no selection the
                    // null makes FlagUnlock throw, the inner catch absorbs it, and the handler
                    // continues, so the Program and Read buttons get disabled.
                    if (!((ProV3DeviceClass)ob_dgdPanelContent).FlagUnlock) return;
                }
                catch { }
                foundUnlockedDevice();
                if (myData.SelectedItems.Count < 1)
                {
                    btnProgramPanel.IsEnabled = false;
                }
                else
                {
                    btnProgramPanel.IsEnabled = true;
                }
                if (myData.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;
                }
                // Only a transition changes the label. Going from 1 to 3 rows switches it to
                // plural; going from 3 to 2 rows leaves it alone.
                if (selectedMore && selectedMore != oldSelectedMore)
                {
                    window.changePanelsProgramLabel("lblProgramMonitors");
                    oldSelectedMore = selectedMore;
                }
                else if (!selectedMore && selectedMore != oldSelectedMore)
                {
                    window.changePanelsProgramLabel("lblProgramPanel");
                    oldSelectedMore = selectedMore;
                }

                // Jeśli na liście wybrany tylko jeden element wtedy podpis pojedynczy
                if (myData.SelectedItems.Count == 1)
                {
                    btnReadPanel.IsEnabled = true;
                    // Zmiana podpisu przycisku odczytu dla pojedyńczego elementu
                    window.changeReadPanelLabel("lblReadMonitor");


                }
                // Jeśli na liście wybrany tylko więcej niż 1 element wtedy podpis "(s)"
                else
                {
                    // Odczytuje przypadek gdy nie jest zaznaczony żaden element z Listy - wtedy nieaktywny buton
                    if (myData.SelectedItems.Count == 0)
                    {
                        btnReadPanel.IsEnabled = false;
                    }
                    // Odczytuje przypadek gdy na liście wybrany tylko więcej niż 1 element - wtedy aktywny buton
                    else
                    {
                        btnReadPanel.IsEnabled = true;
                        // Zmiana podpisu przycisku odczytu dla wiecej niż 1 elementu     

                        window.changeReadPanelLabel("lblReadMonitors");
                    }
                }

                // Pobranie kompletu informacji o bieżącym urzadzeniu.
                window.GetPanelInterface(ob_dgdPanelContent);
            }
            catch
            {
            }
        }

        #endregion PANELS

        #region #FOUND DEVICE
        /// <summary>
        /// Enables Read All and Program All when at least one row is unlocked. An empty grid
        /// disables both. Every row must be a ProV3DeviceClass, or the cast throws.
        /// </summary>
        private void foundUnlockedDevice()
        {
            // Sprawdzenie z Listy czy jest choć jedno aktywne urządzenie z FlagUnlock = true
            bool found = false;
            foreach (object item in this.dgdPanelContent.Items)
            {
                if (((ProV3DeviceClass)item).FlagUnlock)
                {
                    found = true;
                    break;
                }
            }
            this.btnReadAllPanels.IsEnabled = found;
            this.btnProgramAllPanels.IsEnabled = found;
        }
        #endregion #FOUND DEVICE

    }
}
