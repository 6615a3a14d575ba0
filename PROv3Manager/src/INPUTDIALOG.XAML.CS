using System;

using System.Timers;
using System.IO.Ports;
using System.Globalization;
using System.Threading;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using HardwareCommunicator;
using PROv3Libraries;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        public RfidCard card;

        public InputDialog()
        {
            // the visual style of the modal window will match the parent window
            var resources = new ResourceDictionary();
            resources.Source = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(resources);
            var resources2 = new ResourceDictionary();
            resources2.Source = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(resources2);

            Thread.CurrentThread.CurrentCulture =
                new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            InitializeComponent();

            UseNumber = false;

            this.Owner = Application.Current.MainWindow;
        }

        private void btnInputOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (card == null && txtInputAnswer.Text != "")
                {
                    card = new RfidCard();
                }
                card.cardID = Convert.ToUInt32(txtInputAnswer.Text);
            }
            catch (Exception)
            {
                card = null;

            }
            try
            {
                this.DialogResult = true;
            }
            catch
            {
                this.Close();
            }
        }

        private void btnInputUseNumber_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win=(MainWindow )this.Owner;

            card = null;
            try
            {
                card = win.GetCard();
            }
            catch (Exception w)
            {
                win.SaveToLog(w);
            }


            
                if (card!=null && card.cardID != 0)
                {
                    txtInputAnswer.Text = card.cardID.ToString();
                }
                else if (card != null)
                {
                    this.Dispatcher.Invoke(async () =>
                    {
                        this.Hide();
                        var dialog = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings();
                        dialog.AffirmativeButtonText = (string)Resources["btnInputOk"];
                        dialog.NegativeButtonText = (string)Resources["btnInputCancel"];
                        dialog.AnimateShow = true;
                        dialog.AnimateHide = true;

                        var u = await ((MetroWindow)(Application.Current.MainWindow))
                                        .ShowMessageAsync((string)win.Resources["txtNoCardMessageCaption"], (string)win.Resources["txtNoCardMessage"]);

                        if (u == MessageDialogResult.Affirmative)
                        {
                            bool? dialogResult = this.ShowDialog();
                            if (dialogResult == true)
                            {
                                if (card != null)
                                {
                                    ((ApartmentsEdit)
                                        ((MainWindow)win).panels.cntPanelsContent.Content).
                                        CheckCardIsUnique(this);
                                }
                            }
                        }
                    });
                }
                else if (card == null)
                {
                    this.Dispatcher.Invoke(async () =>
                    {
                        this.Hide();
                        var u = await ((MetroWindow)(Application.Current.MainWindow))
                                        .ShowMessageAsync((string)win.Resources["txtNoCardMessageCaption"], (string)win.Resources["txtNoCardMessage"]);
                    });
            }
                UseNumber = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            txtInputAnswer.SelectAll();
            txtInputAnswer.Focus();
        }

        public string Answer
        {
            get { return txtInputAnswer.Text; }
        }
        public bool UseNumber { get; set; }

        #region LANGUAGE MANAGER
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (Thread.CurrentThread.CurrentCulture.ToString())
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
        #endregion

        private void txtInputAnswer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
