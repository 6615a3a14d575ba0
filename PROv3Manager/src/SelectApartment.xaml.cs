/*
 * Shows a modal list of apartments that the user can narrow by typing text matched
 * case-insensitively against each entry's Description, and exposes the chosen entry's Number
 * through Apartment once OK sets DialogResult. The constructor merges theme, colour and language
 * resource dictionaries before InitializeComponent, binds the list, and attaches UserFilter to the
 * list's default collection view. Each change of the filter text refreshes that view so UserFilter
 * runs again, and closing the window detaches the filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Binding = System.Windows.Data.Binding;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for SelectApartment.xaml
    /// </summary>
    public partial class SelectApartment : Window
    {
        private CollectionView _view;
        /// <summary>
        /// Reads the first selected item, so it fails when nothing is selected; btnSelectOk_Click
        /// only sets DialogResult when there is a selection.
        /// </summary>
        public ushort Apartment => ((ApartmentEntry)lvApartmentList.SelectedItems[0]).Number;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apartmentList">List of apartments to show</param>
        public SelectApartment(List<ApartmentEntry> apartmentList, ushort defaultApartment = 1)
        {
            ResourceDictionary themeDictionaryFile = new ResourceDictionary
            {
                Source = new Uri(PROv3Manager.Properties.Settings.Default.Theme, UriKind.Absolute)
            };
            Resources.MergedDictionaries.Add(themeDictionaryFile);

            ResourceDictionary colorsDictionaryFile = new ResourceDictionary
            {
                Source = new Uri(PROv3Manager.Properties.Settings.Default.Colors, UriKind.Absolute)
            };
            Resources.MergedDictionaries.Add(colorsDictionaryFile);

            // The culture is set before SetLanguageDictionary because its switch reads
            // CurrentCulture, and all dictionaries are merged before InitializeComponent so they
            // are already present when the XAML loads.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            InitializeComponent();

            lvApartmentList.ItemsSource = apartmentList;

            // Get the default view
            _view = (CollectionView)CollectionViewSource.GetDefaultView(lvApartmentList.ItemsSource);
            // The default view belongs to the list object itself, so other bindings to the same
            // list also see this filter until the Closing handler clears it.
            _view.Filter = UserFilter;

            // With an empty list OK stays disabled; otherwise the first entry is preselected so
            // Apartment has an item to read.
            if (apartmentList.Count == 0)
            {
                btnSelectOk.IsEnabled = false;
            }
            else
            {
                lvApartmentList.SelectedIndex = 0;
            }

            Owner = System.Windows.Application.Current.MainWindow;
        }

        /// <summary>
        /// Window closing - unselect filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectApartmentWindow_Closing(object sender, CancelEventArgs e)
        {
            // Removes the filter from the list's default view so other bindings to the same list
            // show every entry again.
            _view.Filter = null;
        }

        /// <summary>
        /// User filtering, searching in the whole list. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool UserFilter(object item)
        {
            // Empty text accepts every item; otherwise a match anywhere counts, e.g. text "ab"
            // accepts the description "Flat AB 3".
            if (String.IsNullOrEmpty(txtFilter.Text))
                return true;
            else
                return ((item as ApartmentEntry).Description.IndexOf(txtFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// On ok button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvApartmentList.SelectedItems.Count == 0)
                return;
            // Setting DialogResult closes the dialog, and ShowDialog returns true.
            DialogResult = true;
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Get the default view
            CollectionView collectionView = (CollectionView)CollectionViewSource.GetDefaultView(lvApartmentList.ItemsSource);
            // Refresh re-runs UserFilter on every item against the current filter text.
            collectionView.Refresh();
        }

        public void SetLanguageDictionary()
        {
            var themeDictionaryFile = new ResourceDictionary();

            // Any culture other than the three listed falls back to the pl-PL dictionary.
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    themeDictionaryFile.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    themeDictionaryFile.Source = new Uri(@"..\Resources\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    themeDictionaryFile.Source = new Uri(@"..\Resources\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                default:
                    themeDictionaryFile.Source = new Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }

            Resources.MergedDictionaries.Add(themeDictionaryFile);
        }
    }
}
