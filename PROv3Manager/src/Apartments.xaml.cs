/*
 * Hosts the apartments list and turns each toolbar button into a call on the MainWindow that
 * contains this control, passing the rows selected in the list's data grid. The control keeps no
 * apartment state of its own. Reading, writing, editing and loading or saving files all happen in
 * MainWindow, and a write first needs the user to confirm a warning dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for Apartments.xaml
    /// </summary>
    public partial class Apartments : UserControl
    {
        /// <summary>
        /// Public so that callers can reach the list and its grid; the constructor places it into
        /// the content host.
        /// </summary>
        public ApartmentsList apartmentslist = new ApartmentsList();

        public Apartments()
        {
            InitializeComponent();
            cntApartmentsContent.Content = apartmentslist;
        }

        private void btnAddApartment_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns the hosting window, and the cast requires that window to be
            // a MainWindow.
            var window = (MainWindow)Window.GetWindow(this);
            window.AddApartment();
        }

        private void btnEditApartment_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            window.EditApartment((ApartmentEntry)apartmentslist.dgdApartments.SelectedItem);
        }

        private void btnDeleteApartment_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);

            // SelectedItems is an untyped list, so its rows are copied into a typed list that no
            // longer follows later selection changes.
            List<ApartmentEntry> apartmentToDelete = new List<ApartmentEntry>();
            foreach (ApartmentEntry temp in apartmentslist.dgdApartments.SelectedItems)
            {
                apartmentToDelete.Add(temp);
            }

            window.DeleteApartments(apartmentToDelete);
        }

        private void btnReadCards_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            window.TaskGetCardsForButons();
        }

        private void btnReadAllCards_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            // All apartments, 0 to 1023, as the older main window's read of all cards did.
            window.TaskGetAllCards(0, 1024);
        }

        private async void btnWriteCards_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            // The warning text and both button captions come from the main window's language
            // resources; only the affirmative button leads to a write.
            var message = await DialogManager.ShowMessageAsync(window, "", (string)window.Resources["txtAttentionClearFlash"], MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings() { AffirmativeButtonText = (string)window.Resources["btnInputOk"], NegativeButtonText = (string)window.Resources["btnInputCancel"], AnimateShow = true, AnimateHide = true });
            if (message == MessageDialogResult.Affirmative)
            {
                List<ApartmentEntry> apartmentToWrite = new List<ApartmentEntry>();
                foreach (ApartmentEntry temp in apartmentslist.dgdApartments.SelectedItems)
                {
                    apartmentToWrite.Add(temp);
                }

                window.WriteApartments(apartmentToWrite);
            }
        }

        private void btnLoadApartments_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            window.LoadApartmentsFromFile();
        }

        private void btnSaveApartments_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            window.SaveApartmentsToFile();
        }


        private void btnGDrive_Click(object sender, RoutedEventArgs e)
        {
            // Both cloud buttons open the same GDrive window for apartments and differ only in the
            // second argument: true here, false for the Dropbox button. Show opens it non-modally.
            GDrive gDrive = new GDrive(GDrive.eWindow.Apartment, true);
            gDrive.Show();
        }

        private void btnDropbox_Click(object sender, RoutedEventArgs e)
        {
            GDrive gDrive = new GDrive(GDrive.eWindow.Apartment, false);
            gDrive.Show();
        }
    }
}
