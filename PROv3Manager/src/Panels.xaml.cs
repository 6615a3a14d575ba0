/*
 * Drives the device view: a grid of found devices beside a content area that swaps between
 * settings, keyboard and apartments sub-views. The content field records which sub-view is
 * showing, and the save, load and cloud buttons branch on it, so it is set in the same handler as
 * each swap. Most buttons collect rows from the device grid and hand them to the main window,
 * which programs, reads and stores them. On each selection change, every row is compared with the
 * main window's read copy of the same MAC. Differing copies go into editedDevices and their rows
 * are shown in bold.
 */
using PROv3Libraries;
using System;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace PROv3Manager
{
    public partial class Panels : UserControl
    {
        public ProV3DeviceClass.eDevType devType;

        /// <summary>
        /// Set by the Read button and never cleared here, so once set, every later selection change
        /// also fetches the selected device's interface.
        /// </summary>
        bool readedSettings;
        public bool selectedMore = false;
        /// <summary>
        /// Holds the selectedMore value the labels were last switched for, so the label text
        /// changes only on a transition between one and several selected rows.
        /// </summary>
        public bool oldSelectedMore = false;

        /// <summary>
        /// Chooses between panel files and apartment files in the save, load and cloud handlers.
        /// </summary>
        public choosenContent content;

        public enum choosenContent
        {
            settings,
            keyboard,
            apartments
        }

        /// <summary>
        /// Each sub-view is created once and reused on every switch, so its state survives moving
        /// between views.
        /// </summary>
        public PanelSettings panelsettings = new PanelSettings();
        public PanelKeyboard panelkeyboard = new PanelKeyboard();
        public PanelAdministration panelAdministration = new PanelAdministration();
        public ApartmentsList panelApartments = new ApartmentsList();

        /// <summary>
        /// Holds the main window's read copies of devices whose grid rows differ from them, at most
        /// one per MAC; nothing shown here removes entries.
        /// </summary>
        public List<ProV3DeviceClass> editedDevices = new List<ProV3DeviceClass>();

        public Panels()
        {
            InitializeComponent();

            // The initial view is settings with the apartment buttons hidden, matching the content
            // value set below.
            cntPanelsContent.Content = panelsettings;

            ApartmentsButtons.Visibility = Visibility.Collapsed;

            content = choosenContent.settings;

            devType = ProV3DeviceClass.eDevType.eDT_PanelPro6NP;
        }

        #region PANEL MENU
        private void btnPanelSettings_Click(object sender, RoutedEventArgs e)
        {
            cntPanelsContent.Content = panelsettings;

            SettingButtons.Visibility = Visibility.Visible;
            ApartmentsButtons.Visibility = Visibility.Collapsed;

            content = choosenContent.settings;
        }
        private void btnPanelKeyboard_Click(object sender, RoutedEventArgs e)
        {
            cntPanelsContent.Content = panelkeyboard;

            SettingButtons.Visibility = Visibility.Visible;
            ApartmentsButtons.Visibility = Visibility.Collapsed;

            content = choosenContent.keyboard;
        }
        private void btnCards_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)App.Current.MainWindow;

            // Apartments show their own button row in place of the settings buttons.
            cntPanelsContent.Content = panelApartments;

            SettingButtons.Visibility = Visibility.Collapsed;
            ApartmentsButtons.Visibility = Visibility.Visible;

            content = choosenContent.apartments;

            win.BoldApartmentFont();
        }

        private void btnProgramPanel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // The selection is copied so later changes to the grid selection don't alter what is
            // passed.
            List<object> itemsList = dgdPanelContent.SelectedItems.Cast<object>().ToList();

            // With zero or one selected row, the list goes straight to ProgramDevices. With
            // several rows, it goes through dialogProgramDevices, and the grid is refreshed
            // afterwards to redraw the rows.
            if (!selectedMore)
                win.ProgramDevices(itemsList);

            else
            {
                win.dialogProgramDevices(false, itemsList);
                dgdPanelContent.Items.Refresh();
            }
        }
        private void btnSavePanels_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // Settings and keyboard share the panel file format; only the apartments view uses
            // apartment files.
            switch (content)
            {
                case choosenContent.settings:
                case choosenContent.keyboard:
                    win.SavePanelToFile();
                    break;
                case choosenContent.apartments:
                    win.SaveApartmentsToFile();
                    break;
            }
        }
        private void btnLoadPanels_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            switch (content)
            {
                case choosenContent.settings:
                case choosenContent.keyboard:
                    win.LoadPanelFromFile();
                    break;
                case choosenContent.apartments:
                    win.LoadApartmentsFromFile();
                    break;
            }
        }

        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            switch (content)
            {
                case choosenContent.settings:
                case choosenContent.keyboard:
                    // The second argument is true here and false in the Dropbox handler; otherwise
                    // the two handlers match. The window is opened non-modally.
                    GDrive dialog = new GDrive(GDrive.eWindow.Panel, true);
                    dialog.Show();
                    break;
                case choosenContent.apartments:
                    GDrive dialog2 = new GDrive(GDrive.eWindow.Apartment, true);
                    dialog2.Show();
                    break;
            }
        }
        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            switch (content)
            {
                case choosenContent.settings:
                case choosenContent.keyboard:
                    GDrive dialog = new GDrive(GDrive.eWindow.Panel, false);
                    dialog.Show();
                    break;
                case choosenContent.apartments:
                    GDrive dialog2 = new GDrive(GDrive.eWindow.Apartment, false);
                    dialog2.Show();
                    break;
            }
        }
        private void btnReadPanel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // When the grid holds exactly one row, only its SelectedItem is passed, which is null
            // if that row isn't selected. Otherwise each selected row is passed in turn, and none
            // when nothing is selected.
            if (dgdPanelContent.Items.Count == 1)
                win.setPanelSettings(dgdPanelContent.SelectedItem);
            else
            {
                List<object> items = dgdPanelContent.SelectedItems.Cast<object>().ToList();

                foreach (object item in items)
                    win.setPanelSettings(item);
            }

            readedSettings = true;
        }
        private void btnReadAllPanels_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            // The call's result is not awaited, so the handler returns at once.
            win.checkMonitorsAsync();
        }

        private void btnProgramAllPanels_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // Every row is passed, selected or not; ProgramDevices writes each by its type.
            List<object> itemsList = dgdPanelContent.Items.Cast<object>().ToList();

            win.dialogProgramDevices(false, itemsList);
        }

        private void dgdPanelContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);

                foundUnlockedDevice();

                // Only an unlocked device has its settings loaded. A null selection, or an item
                // that is not a ProV3PanelClass, throws, and the catch ends the handler silently.
                if (((ProV3DeviceClass)dgdPanelContent.SelectedItem).FlagUnlock)
                    win.setPanelSettings((ProV3PanelClass)dgdPanelContent.SelectedItem);
            }

            catch { }
        }

        private void dgdPanelContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                DataGrid GridSender = sender as DataGrid;

                // Every row is checked on every selection change, not only the selected ones; a
                // row that is not a ProV3DeviceClass throws and ends the whole handler.
                foreach (object obj in GridSender.Items)
                {
                    ProV3DeviceClass castedDevice = (ProV3DeviceClass)obj;

                    // Each device type is matched by MAC against its own read list in the main
                    // window.
                    switch (((ProV3DeviceClass)obj).DevType)
                    {
                        case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:

                            ProV3PanelClass tempPanel = win.readedPanelList.Find(x => x.MAC == castedDevice.MAC);

                            // A device with no read copy is skipped. The other rows and the button
                            // and label updates below still run for this selection change.
                            if (castedDevice == null || tempPanel == null)
                                break;

                            // A false Compare means the row differs from the read copy, and the
                            // read copy is what gets stored. Example: the first time the row with
                            // MAC A differs, its copy is added; on later changes, Find returns
                            // that entry, so none is added, but the bolding still reruns.
                            if (!((ProV3PanelClass)obj).Compare(tempPanel))
                            {
                                if (tempPanel != null)
                                {
                                    if (editedDevices.Find(x => x.MAC == tempPanel.MAC) == null)
                                        editedDevices.Add(tempPanel);

                                    BoldDevicesFont();
                                }
                            }

                            break;

                        case ProV3DeviceClass.eDevType.eDT_PanelProZS:

                            ProV3PanelZSClass tempPanelZS = win.readedPanelZSList.Find(x => x.MAC == castedDevice.MAC);

                            if (castedDevice == null || tempPanelZS == null)
                                break;
                            

                            if (!((ProV3PanelZSClass)obj).Compare(tempPanelZS))
                            {
                                if (tempPanelZS != null)
                                {
                                    if (editedDevices.Find(x => x.MAC == tempPanelZS.MAC) == null)
                                        editedDevices.Add(tempPanelZS);

                                    BoldDevicesFont();
                                }
                            }

                            break;

                        case ProV3DeviceClass.eDevType.eDT_MODULO:

                            ProV3ModuloClass tempModulo = win.readedModuloList.Find(x => x.MAC == castedDevice.MAC);

                            if (castedDevice == null || tempModulo == null)
                                break;

                            if (!((ProV3ModuloClass)obj).Compare(tempModulo))
                            {
                                if (tempModulo != null)
                                {
                                    if (editedDevices.Find(x => x.MAC == tempModulo.MAC) == null)
                                        editedDevices.Add(tempModulo);

                                    BoldDevicesFont();
                                }
                            }

                            break;
                    }
                }

                // Read from this control's own grid, not from the sender.
                object selectedItem = dgdPanelContent.SelectedItem;

                try
                {
                    // A locked device ends the handler before any button or label changes; a null
                    // selection throws, is caught, and the handler continues.
                    if (!((ProV3DeviceClass)selectedItem).FlagUnlock)
                        return;
                }
                catch { }

                foundUnlockedDevice();

                // Load and Save stay enabled in the apartments view when nothing is selected,
                // because there they act on apartment files. Any selection enables all three
                // buttons.
                if (GridSender.SelectedItems.Count < 1)
                {
                    btnProgramPanel.IsEnabled = false;
                    if (content != choosenContent.apartments)
                    {
                        btnLoadPanels.IsEnabled = false;
                        btnSavePanels.IsEnabled = false;
                    }
                }
                else
                {
                    btnProgramPanel.IsEnabled = true;
                    btnLoadPanels.IsEnabled = true;
                    btnSavePanels.IsEnabled = true;
                }

                #region CHANGE PROGRAM LABEL
                if (GridSender.SelectedItems.Count > 1)
                    selectedMore = true;

                else
                    selectedMore = false;

                // Example: selecting a second row makes selectedMore true against an old value of
                // false, so the plural labels are set and the old value becomes true. A third row
                // changes nothing. Going back to one row restores the singular labels.
                if (selectedMore && selectedMore != oldSelectedMore)
                {
                    win.changePanelsProgramLabel("lblProgramMonitors");
                    win.changeReadPanelLabel("lblReadMonitors");
                    oldSelectedMore = selectedMore;
                }
                else if (!selectedMore && selectedMore != oldSelectedMore)
                {
                    win.changePanelsProgramLabel("lblProgramPanel");
                    win.changeReadPanelLabel("lblReadMonitor");
                    oldSelectedMore = selectedMore;
                }
                #endregion

                // Read Cards is enabled here whenever a row is selected, but this handler never
                // disables it.
                if (GridSender.SelectedItems.Count == 0)
                    btnReadPanel.IsEnabled = false;
                else
                {
                    btnReadPanel.IsEnabled = true;
                    btnReadAllCards.IsEnabled = true;
                }

                if (readedSettings)
                    win.GetPanelInterface(selectedItem);
            }
            catch { }
        }

        void foundUnlockedDevice()
        {
            foreach (object i in dgdPanelContent.Items)
            {
                if (((ProV3DeviceClass)i).FlagUnlock)
                    return;
            }
        }
        #endregion

        #region APARTMENT MENU
        private void btnAddApartment_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            win.AddApartment();
        }
        private void btnEditApartment_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // Editing takes only the grid's current item even when several apartments are
            // selected, while Delete below takes them all.
            win.EditApartment((ApartmentEntry)panelApartments.dgdApartments.SelectedItem);
        }
        private void btnDeleteApartment_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            List<ApartmentEntry> selectedEntries = new List<ApartmentEntry>();
            // The entries are copied into a separate list, so the call doesn't receive the grid's
            // live selection collection.
            foreach (ApartmentEntry entry in panelApartments.dgdApartments.SelectedItems)
            {
                selectedEntries.Add(entry);
            }
            win.DeleteApartments(selectedEntries);
        }
        private void btnReadCards_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            win.TaskGetCardsForButons();
        }
        private void btnReadAllCards_Click(object sender, RoutedEventArgs e)
        {
            ReadPanelCardsDialog readPanelCards = new ReadPanelCardsDialog();
            // Opened non-modally, so the main window stays usable while it is open.
            readPanelCards.Show();
        }
        private async void btnWriteCards_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            MetroDialogSettings dialogInputSettings = new MetroDialogSettings() { AffirmativeButtonText = (string)win.Resources["btnInputOk"], NegativeButtonText = (string)win.Resources["btnInputCancel"], AnimateShow = true, AnimateHide = true };
            MessageDialogResult result = await win.ShowMessageAsync(string.Empty, (string)win.Resources["txtAttentionClearFlash"], MessageDialogStyle.AffirmativeAndNegative, dialogInputSettings);

            // Only the affirmative answer goes on. Then every row of the apartments grid is
            // written, not just the selected ones.
            if (result == MessageDialogResult.Affirmative)
            {
                List<ApartmentEntry> selectedEntries = new List<ApartmentEntry>();
                foreach (ApartmentEntry entry in panelApartments.dgdApartments.Items)
                {
                    selectedEntries.Add(entry);
                }
                win.WriteApartments(selectedEntries);
            }
        }
        #endregion

        /// <summary>
        /// Rows of a virtualized grid may have no container until shown, so each edited row is
        /// scrolled into view after a layout pass before its container is fetched. The grid is left
        /// scrolled to the last edited row. If a container is still missing, the exception ends the
        /// loop and later rows stay unbolded.
        /// </summary>
        public void BoldDevicesFont()
        {
            try
            {
                foreach (ProV3DeviceClass castedDevice in dgdPanelContent.Items)
                {
                    if (editedDevices.Find(o => o.MAC == castedDevice.MAC) != null)
                    {
                        int tempIndex = dgdPanelContent.Items.IndexOf(castedDevice);
                        dgdPanelContent.UpdateLayout();
                        dgdPanelContent.ScrollIntoView(dgdPanelContent.Items[tempIndex]);
                        DataGridRow row = (DataGridRow)dgdPanelContent.ItemContainerGenerator.ContainerFromIndex(tempIndex);
                        row.FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch { } // quando chegar aqui pode dar exceção, porém não é importante.
        }

        private void btnGoToDevices_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Application.Current.MainWindow;

            // Clicking the find-devices text does the same: it hides the device-select button and
            // opens the selectDevice page.
            win.btnDeviceSelect.Visibility = Visibility.Hidden;
            win.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow win = (MainWindow)Application.Current.MainWindow;

            win.btnDeviceSelect.Visibility = Visibility.Hidden;
            win.ChangePage("selectDevice");
        }

        private void txtFindDevices_MouseEnter(object sender, MouseEventArgs e)
        {
            // A TextDecoration with default settings is an underline, added while the pointer is
            // over the text.
            TextDecoration underline = new TextDecoration();
            ((TextBlock)sender).TextDecorations.Add(underline);
        }

        /// <summary>
        /// RemoveAt(0) pairs with the single decoration added on enter; with an empty decoration
        /// list it throws.
        /// </summary>
        private void txtFindDevices_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations.RemoveAt(0);
        }
    }
}
