/*
 * A modal picker that lets the user choose one apartment from a supplied list and narrow the list
 * by typed text. The constructor merges the theme, colour and language dictionaries and sets the
 * thread culture before InitializeComponent runs. It then attaches UserFilter to the list's
 * default collection view. Each change to the filter text refreshes that view so the filter runs
 * again, and closing the window detaches it. OK sets DialogResult to true only when a row is
 * selected, and after that Apartment returns the selected entry's Number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for SelectApartment.xaml
    /// </summary>
    public partial class SelectApartment : Window
    {
        /// <summary>
        /// Holds the list's default view so the filter can be removed when the window closes.
        /// </summary>
        private CollectionView _view;

        public SelectApartment(List<ApartmentEntry> apartmentList, ushort defaultApartment = 1)
        {
            System.Windows.ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            Resources.MergedDictionaries.Add(dictionary);
            System.Windows.ResourceDictionary colors = new ResourceDictionary();
            colors.Source = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            Resources.MergedDictionaries.Add(colors);
            // The culture must be set before SetLanguageDictionary, which picks its file from
            // CurrentCulture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            SetLanguageDictionary();
            InitializeComponent();

            //for filtering
            lvApartmentList.ItemsSource = apartmentList;
            // The filter is set on the view that WPF uses to show this list, so it hides entries
            // without changing apartmentList.
            _view = (CollectionView)CollectionViewSource.GetDefaultView(lvApartmentList.ItemsSource);
            _view.Filter = UserFilter;
            //end for filtering

            if (apartmentList.Count == 0)
            {
                // An empty list disables OK; otherwise the first row is preselected so that
                // Apartment has an entry to return.
                btnSelectOk.IsEnabled = false;
            }
            else
            {
                lvApartmentList.SelectedIndex = 0;
            }

            Owner = System.Windows.Application.Current.MainWindow;

        }

        private void SelectApartmentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _view.Filter = null;
        }

        private bool UserFilter(object item)
        {
            // An empty filter shows every entry. Otherwise the match is a case-insensitive
            // substring test on Description, so "b2" matches "Block B2".
            if (String.IsNullOrEmpty(txtFilter.Text))
            {
                return true;
            }
            return ((item as ApartmentEntry).Description.IndexOf(txtFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void btnSelectOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvApartmentList.SelectedItems.Count == 0)
            {
                return;
            }
            this.DialogResult = true;
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh runs UserFilter again for every entry.
            CollectionViewSource.GetDefaultView(lvApartmentList.ItemsSource).Refresh();
        }

        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            // The culture name selects the language file, and any culture other than the three
            // listed falls back to the pl-PL file.
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                default:
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        public ushort Apartment
        {
            get
            {
                // This needs at least one selected row, which btnSelectOk_Click requires before it
                // sets DialogResult.
                ApartmentEntry selectedEntry = (ApartmentEntry)lvApartmentList.SelectedItems[0];
                return selectedEntry.Number;
            }
        }
    }
}
