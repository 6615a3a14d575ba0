using MahApps.Metro.Controls;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for ReadPanelCardsDialog.xaml
    /// </summary>
    public partial class ReadPanelCardsDialog : Window
    {
        private int lowerValue;
        private int upperValue;

        public ReadPanelCardsDialog()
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

            // The culture has to be set before SetLanguageDictionary, which picks the language
            // file from CurrentCulture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            // The starting range is apartments 0 to 6 inclusive.
            lowerValue = 0;
            upperValue = 6;
            InitializeComponent();

            // Lower is pushed first while upperValue is already 6, so its range check passes. Each
            // assignment raises ValueChanged, which moves the matching slider thumb.
            updLowerValue.Value = lowerValue;
            updUpperValue.Value = upperValue;

            // btnInputOk_Click casts Owner's window to MainWindow, so the dialog only works when
            // owned by the main window.
            Owner = System.Windows.Application.Current.MainWindow;
        }

        public void SetLanguageDictionary()
        {
            var themeDictionaryFile = new ResourceDictionary();

            // Any culture other than the three listed falls back to the Polish dictionary.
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

        /// <summary>
        /// Selection of apartments to read keys
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sldApartmentsRange_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs<double> e)
        {
            try
            {
                // Slider values are doubles; Convert.ToInt32 rounds half to even, e.g. 2.5 gives 2
                // and 3.5 gives 4. If conversion fails, both fields keep their previous values.
                lowerValue = Convert.ToInt32(e.NewLowerValue);
                upperValue = Convert.ToInt32(e.NewUpperValue);

                // These writes raise the up/down ValueChanged handlers, which set the slider back
                // to the same value.
                updLowerValue.Value = lowerValue;
                updUpperValue.Value = upperValue;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read/reread cards from selected apartment range on OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInputOk_Click(object sender, RoutedEventArgs e)
        {
            // Owner is still read after Close.
            Close();
            MainWindow main = (MainWindow)Window.GetWindow(Owner);
            // The selected upper apartment is passed plus one, e.g. selecting 0 to 6 passes (0,
            // 7).
            main.TaskGetAllCards(Convert.ToInt32(lowerValue), (Convert.ToInt32(upperValue + 1)));
            // Once the read has been requested, pending edits are cleared and writing cards is
            // enabled again.
            main.panels.panelApartments.editedApartments.Clear();
            main.panels.btnWriteCards.IsEnabled = true;
        }

        /// <summary>
        /// Close dialog on Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInputCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Window activate, select text and set focus to lower NumericUpDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Select the text in the lower NumericUpDown
            updLowerValue.SelectAll();
            // Set keyboard focus to the lower NumericUpDown
            updLowerValue.Focus();
        }

        /// <summary>
        /// Lower NumericUpDown value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updLowerValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            try
            {
                // A cleared field gives a null NewValue and .Value throws, so OK stays disabled
                // and lowerValue keeps its last value.
                lowerValue = Convert.ToInt32(e.NewValue.Value);
            }
            catch
            {
                btnInputOk.IsEnabled = false;
                return;
            }

            // if OK button is disabled, but we fixed set values, then enable it.
            if (!btnInputOk.IsEnabled)
            {
                btnInputOk.IsEnabled = true;
            }

            // if new lower NumericUpDown value is higher than upper value, then reset value to possible.
            if (lowerValue > upperValue)
            {
                // Restoring OldValue re-enters this handler, which then stores the old value.
                updLowerValue.Value = e.OldValue;
            }

            try
            {
                // Slider failures are ignored; the up/down value stays as entered.
                sldApartmentsRange.LowerValue = Convert.ToDouble(lowerValue);
                sldApartmentsRange.UpdateLayout();
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Upper NumericUpDown value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updUpperValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            try
            {
                // A cleared field gives a null NewValue and .Value throws, so OK stays disabled
                // and upperValue keeps its last value.
                upperValue = Convert.ToInt32(e.NewValue.Value);
            }
            catch
            {
                btnInputOk.IsEnabled = false;
                return;
            }

            // if OK button is disabled, but we fixed set values, then enable it.
            if (!btnInputOk.IsEnabled)
            {
                btnInputOk.IsEnabled = true;
            }

            // if new upper NumericUpDown value is lower than lower value, then reset value to possible.
            if (upperValue < lowerValue)
            {
                // Restoring OldValue re-enters this handler, which then stores the old value.
                updUpperValue.Value = e.OldValue;
            }

            try
            {
                sldApartmentsRange.UpperValue = Convert.ToDouble(upperValue);
                sldApartmentsRange.UpdateLayout();
            }
            catch
            {
                ;
            }
        }
    }
}
