/*
 * Maps selections in the apartments grid and the panel grid to enabled or disabled buttons on the
 * main window's panels view, and turns double-clicks into edit or card-reading calls on the main
 * window. Each handler reaches the panels view through the main window. Each handler wraps its
 * casts and selection reads in empty catches, so an unexpected item type or a missing selection
 * leaves the buttons as they were. The public fields keep the last apartment index and whether
 * several panel rows are selected.
 */
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PROv3Manager
{
    public partial class ApartmentsList : UserControl
    {
        /// <summary>
        /// Set by the panel-grid selection handler below: true only while more than one row of that
        /// grid is selected.
        /// </summary>
        public bool selectedMore = false;
        public bool oldSelectedMore = false;
        /// <summary>
        /// Keeps the last real selection index of the apartments grid; when the selection is
        /// cleared (index -1), the previous value stays.
        /// </summary>
        public int seletedItemIndex = -1;

        public List<ApartmentEntry> editedApartments = new List<ApartmentEntry>();

        public ApartmentsList()
        {
            InitializeComponent();
        }

        private void dgdApartments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow win = (MainWindow)Application.Current.MainWindow;

            try
            {
                System.Windows.Controls.DataGrid gd = (System.Windows.Controls.DataGrid)sender;
                if (gd.SelectedIndex != -1)
                { seletedItemIndex = gd.SelectedIndex; }
            }
            catch { }

            try
            {
                // Edit and Delete are enabled only when at least one apartment and at least one
                // panel row are selected and the panel grid's current item is unlocked; every
                // other case disables both.
                if (dgdApartments.SelectedItems.Count > 0 && win.panels.dgdPanelContent.SelectedItems.Count > 0)
                {
                    if (((ProV3DeviceClass)win.panels.dgdPanelContent.SelectedItem).FlagUnlock)
                    {
                        win.panels.btnEditApartment.IsEnabled = true;
                        win.panels.btnDeleteApartment.IsEnabled = true;
                    }
                    else
                    {
                        win.panels.btnEditApartment.IsEnabled = false;
                        win.panels.btnDeleteApartment.IsEnabled = false;
                    }
                }
                else
                {
                    win.panels.btnEditApartment.IsEnabled = false;
                    win.panels.btnDeleteApartment.IsEnabled = false;
                }
            }
            catch (Exception) { }
        }

        private void dgdApartments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // With no apartment selected, SelectedItem is null and that null is passed on.
            win.EditApartment((ApartmentEntry)dgdApartments.SelectedItem);
        }

        private void dgdPanelContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid GridSender = sender as DataGrid;
            MainWindow win = (MainWindow)Window.GetWindow(this);

            object selectedItem = win.panels.dgdPanelContent.SelectedItem;

            try
            {
                // A locked device ends the handler. A null selection makes the property access
                // throw, and the catch ends the handler as well.
                if (!((ProV3DeviceClass)selectedItem).FlagUnlock)
                    return;

                if (GridSender.SelectedItems.Count >= 1)
                    win.TaskGetCardsForButons();
            }
            catch { }
        }

        private void dgdPanelContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                DataGrid GridSender = sender as DataGrid;

                try
                {
                    // With no current panel, the property access throws and the inner catch
                    // absorbs it, so the count checks below still run.
                    if (!((ProV3DeviceClass)win.panels.dgdPanelContent.SelectedItem).FlagUnlock)
                    {
                        win.panels.btnReadAllCards.IsEnabled = false;
                        win.panels.btnWriteCards.IsEnabled = false;
                        return;
                    }

                }
                catch { }

                // When panels are selected but no apartment is, neither branch runs and the card
                // buttons keep their previous state.
                if (GridSender.SelectedItems.Count < 1)
                {
                    win.panels.btnReadAllCards.IsEnabled = false;
                    win.panels.btnWriteCards.IsEnabled = false;
                }
                else if (dgdApartments.SelectedItems.Count > 0)
                {
                    win.panels.btnReadAllCards.IsEnabled = true;
                    win.panels.btnWriteCards.IsEnabled = true;
                }

                if (GridSender.SelectedItems.Count > 1)
                    selectedMore = true;

                else
                    selectedMore = false;

                // The cast throws for a single row that is not a ProV3PanelClass, and the outer
                // catch ends the handler.
                if (GridSender.SelectedItems.Count == 1)
                {
                    ProV3PanelClass selectedPanel = (ProV3PanelClass)GridSender.SelectedItem;
                    if (!selectedPanel.FlagUnlock)
                    {
                        win.setPanelSettings(selectedPanel);
                    }
                }
            }
            catch { }
        }
    }
}
