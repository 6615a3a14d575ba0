using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PROv3Libraries;

namespace PROv3Manager
{
    public partial class ApartmentsList : UserControl, IComponentConnector
    {
        #region CONSTRUCTOR
        public ApartmentsList()
        {
            InitializeComponent();
        }
        #endregion CONSTRUCTOR

        #region APARTMENTS
        /// <summary>
        /// Set to true in dgdPanelContent_SelectionChanged when more than one panel row is
        /// selected.
        /// </summary>
        public bool selectedMore;
        public bool oldSelectedMore;
        /// <summary>
        /// Obsługa wyboru w liście /DataGrid/ User Controls okna panelu pozwalające na
        /// automatyczną pojawiania lub zmianę /umożliwittwo edycji, kasowania/ panelu "Editor User"
        /// w interface Apartments List.
        /// </summary>
        private void dgdApartments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edit, delete and write cards are enabled only when an apartment is selected and the
            // selected panel is unlocked; in every other case all three are disabled. Exceptions
            // are swallowed.
            MainWindow window = (MainWindow)Window.GetWindow(this);
            try
            {
                // Sprawdzenie czy pozycja Apartments List() był wybrany ALORAZ Panels List() jest odblokowany
                if (dgdApartments.SelectedItems.Count > 0 && dgdPanelContent.SelectedItems.Count > 0)
                {
                    // SelectedItem is the first selected panel, so with several panels selected
                    // only that one's flag decides.
                    if (((ProV3DeviceClass)dgdPanelContent.SelectedItem).FlagUnlock)
                    {
                        // TAK - aktywne i nie jest blokowany przez narzędzia "Administration"
                        window.apartments.btnEditApartment.IsEnabled = true;
                        window.apartments.btnDeleteApartment.IsEnabled = true;
                        window.apartments.btnWriteCards.IsEnabled = true;
                    }
                    else
                    {
                        // NIE - nieaktywne i nie jest blokowany przez narzędzia "Administration"
                        window.apartments.btnEditApartment.IsEnabled = false;
                        window.apartments.btnDeleteApartment.IsEnabled = false;
                        window.apartments.btnWriteCards.IsEnabled = false;
                    }
                }
                else
                {
                    // NIE - nieaktywne i nie jest blokowany przez narzędzia "Administration"
                    window.apartments.btnEditApartment.IsEnabled = false;
                    window.apartments.btnDeleteApartment.IsEnabled = false;
                    window.apartments.btnWriteCards.IsEnabled = false;
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Obsługa dwukrotnego naciśnięcia w liście /DataGrid/ User Controls okna panelu pozwalające na
        /// automatyczne pobranie elementu do "Editor User" interface Apartments List.
        /// </summary>
        private void dgdApartments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // Passes null when no apartment row is selected.
            window.EditApartment((ApartmentEntry)dgdApartments.SelectedItem);
        }

        /// <summary>
        /// Obsługuje dwukrotne kliknięcie na field wybranie urządzenia z Listy pobranych urządzeń
        /// w celu pobrania kompletu kart.
        /// </summary>
        private void dgdPanelContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid myData = sender as DataGrid;
            MainWindow window = (MainWindow)Window.GetWindow(this);
            object ob_dgdPanelContent = dgdPanelContent.SelectedItem;
            try
            {
                // Cards are fetched only for an unlocked panel. With no selection the null makes
                // FlagUnlock throw and the catch skips the fetch.
                if (!((ProV3DeviceClass)ob_dgdPanelContent).FlagUnlock) return;
                if (myData.SelectedItems.Count >= 1)
                {
                    window.TaskGetCardsForButons();
                }
            }
            catch { }
      
        }
        #endregion APARTMENTS

        #region PANELS

        /// <summary>
        /// Obsługa wyboru w liście Apartments List() /DataGrid/ User Controls okna panelu pozwalające na
        /// automatyczna pojawiania lub zmianę /umożliwittwo edycji, kasowania/ panelu Apartments. W tym
        /// przypadku reguluje Editor Apartments używany do budowania nowego elementu Apartments.
        /// </summary>
        private void dgdPanelContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainWindow window = (MainWindow)Application.Current.MainWindow;
                DataGrid myData = sender as DataGrid;
                object ob_dgdPanelContent = dgdPanelContent.SelectedItem;
                try
                {
                    // A locked panel disables the three card buttons and stops here. A null
                    // selection throws instead and goes on to the count check below, which also
                    // disables them.
                    if (!((ProV3DeviceClass)ob_dgdPanelContent).FlagUnlock)
                    {
                        window.apartments.btnReadCards.IsEnabled = false;
                        window.apartments.btnReadAllCards.IsEnabled = false;
                        window.apartments.btnWriteCards.IsEnabled = false;
                        return;
                    }
                }
                catch { }
                if (myData.SelectedItems.Count < 1)
                {
                    window.apartments.btnReadCards.IsEnabled = false;
                    window.apartments.btnReadAllCards.IsEnabled = false;
                    window.apartments.btnWriteCards.IsEnabled = false;
                }
                else
                {
                    // The buttons are enabled only when an apartment is also selected. Otherwise
                    // they keep whatever state they had before.
                    if (dgdApartments.SelectedItems.Count > 0)
                    {
                        // panel user aptts aktywny i nie jest blokowany przez Administration tools
                        // jeżeli wybrane panel jest odblokowany.
                        window.apartments.btnReadCards.IsEnabled = true;
                        window.apartments.btnReadAllCards.IsEnabled = true;
                        // panel user aptts aktywny i nie jest blokowany przez Administration tools 
                        // jeżeli wybrane panel jest odblokowany.
                        window.apartments.btnWriteCards.IsEnabled = true;
                    }
                }


                if (myData.SelectedItems.Count > 1)
                {
                    selectedMore = true;
                }
                else
                {
                    selectedMore = false;
                }

                // Decyduje o pobraniu parametrów urządzenia to elementu Panels Interface.
                if (myData.SelectedItems.Count == 1)
                {
                    ProV3PanelClass pm_myData = (ProV3PanelClass)myData.SelectedItem;
                    ProV3DeviceClass pm_pv3d = pm_myData;
                    if (pm_pv3d.FlagUnlock)
                    {
                        window.setPanelSettings(pm_myData);
                    }
                }

            }
            catch { }

        }

        #endregion PANELS
    }
}
