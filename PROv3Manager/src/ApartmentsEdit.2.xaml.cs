/*
 * Edits one apartment entry in place: its fields are bound through the DataContext, and its card
 * list is changed directly. Every add and delete is also logged so that Cancel can undo them. The
 * card list is redrawn into a two-column grid after each change. Reading or adding cards goes
 * through MainWindow and is enabled only when a panel is connected. Save checks the description
 * and the four-character code, copies the form values onto the entry and hands it to MainWindow.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for ApartmentsEdit.xaml
    /// </summary>
    public partial class ApartmentsEdit : UserControl
    {
        private ApartmentEntry _apartmentToEdit;

        private readonly bool isPanelConnected;
        public readonly bool isAddApartment;

        /// <summary>
        /// These hold the cards added and removed in this session; together with originalCards,
        /// which keeps the order before editing, they let Cancel restore the list.
        /// </summary>
        private List<RfidCard> addedCards;
        private List<RfidCard> removedCards;
        private List<RfidCard> originalCards;
        public ApartmentsEdit(ApartmentEntry apartmentToEdit, bool isPanelConnected, bool isAddApartment)
        {
            InitializeComponent();
            this._apartmentToEdit = apartmentToEdit;
            this.isPanelConnected = isPanelConnected;
            this.isAddApartment = isAddApartment;
            
            this.DataContext = this._apartmentToEdit;

            addedCards = new List<RfidCard>();
            removedCards = new List<RfidCard>();

            // If AssociatedCards is null, the List constructor throws and the catch swallows it,
            // so originalCards stays null and the grid stays empty.
            try
            {
                originalCards = new List<RfidCard>(_apartmentToEdit.AssociatedCards);
                AddCardsToGrid(_apartmentToEdit.AssociatedCards);
            }
            catch { }

            // The read and add buttons are enabled only with a connected panel; otherwise they
            // keep the state the XAML gives them.
            if (this.isPanelConnected)
            {
                btnReadApartmentCards.IsEnabled = true;
                btnReadApartmentCards.Background = null;
                btnAddApartmentCard.IsEnabled = true;
                btnAddApartmentCard.Background = null;
            }
        }

        private void AddCardsToGrid(List<RfidCard> cards)
        {
            // Row index within the list; a byte is enough because adding stops at 10 cards.
            byte row = 0; 
            grdApartmentCards.Children.Clear();
            foreach (RfidCard temp in cards)
            {
                var lblApartment = new Label();
                lblApartment.FontSize = 18;
                // The label shows the position, then the description or the ID; for example, the
                // first card with no description and ID 12345 shows "1.  12345".
                lblApartment.Content = (row + 1).ToString() + ".  ";
                if (temp.Description == null)
                    lblApartment.Content += temp.cardID.ToString();
                else
                    lblApartment.Content += temp.Description;

                lblApartment.VerticalAlignment = VerticalAlignment.Center;
                lblApartment.HorizontalAlignment = HorizontalAlignment.Left;

                // Only the card at index 0 is shown in bold; cards are compared by reference.
                if(temp == cards[0])
                    lblApartment.FontWeight = FontWeights.Bold;

                var btnApartment = new Button();
                btnApartment.Width = 20;
                btnApartment.Height = 20;
                btnApartment.Margin = new Thickness(1);
                btnApartment.Click += btnDeleteApartmentCard_Click;
                // The delete button carries the card ID, which its handler uses to find the card
                // again.
                btnApartment.CommandParameter = temp.cardID;

                var smApartment = new MahApps.Metro.IconPacks.PackIconMaterial { Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Delete, Margin = new Thickness(0), Width = 15, Height = 15, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                var spApartment = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                spApartment.Children.Add(smApartment);
                btnApartment.Content = spApartment;

                grdApartmentCards.Children.Add(lblApartment);
                grdApartmentCards.Children.Add(btnApartment);

                // Cards 1 to 5 fill rows 0 to 4 of columns 0 and 1, and later cards go to columns
                // 2 and 3; for example, the eighth card (row 7) lands in grid row 2 of the right
                // pair.
                if (row >= 0 && row <= 4)
                {
                    Grid.SetColumn(lblApartment, 0);
                    Grid.SetColumn(btnApartment, 1);
                    Grid.SetRow(lblApartment, row);
                    Grid.SetRow(btnApartment, row);
                }
                else
                {
                    Grid.SetColumn(lblApartment, 2);
                    Grid.SetColumn(btnApartment, 3);
                    Grid.SetRow(lblApartment, row - 5);
                    Grid.SetRow(btnApartment, row - 5);
                }

                row++;
            }
        }

        private void btnDeleteApartmentCard_Click(object sender, RoutedEventArgs e)
        {
            uint cardId = Convert.ToUInt32(((Button)sender).CommandParameter);
            RfidCard temp = _apartmentToEdit.AssociatedCards.Find(o => o.cardID == cardId);
            // A card added in this session is simply dropped from addedCards; only a card that was
            // there before is recorded in removedCards for Cancel to restore.
            if (!addedCards.Remove(temp))
                removedCards.Add(temp);
            _apartmentToEdit.AssociatedCards.Remove(temp);
            grdApartmentCards.Children.Clear();
            AddCardsToGrid(_apartmentToEdit.AssociatedCards);
        }

        private void btnReadApartmentCards_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            Mouse.OverrideCursor = Cursors.Wait;

            // GetCardsForApartment takes the entry by ref and may replace it; the grid is then
            // redrawn from the result.
            window.GetCardsForApartment(ref _apartmentToEdit);
            AddCardsToGrid(_apartmentToEdit.AssociatedCards);

            Mouse.OverrideCursor = null;
        }

        private void btnAddApartmentCard_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);

            // At most 10 cards are allowed, matching the two five-row columns of the grid.
            if (_apartmentToEdit.AssociatedCards.Count < 10)
            {
                RfidCard cardToAdd = null;
                // A read failure is logged and then treated like no card being present.
                try
                {
                    cardToAdd = window.GetCard();
                }
                catch (Exception ex)
                {
                    window.SaveToLog(ex);
                }

                // A null card or a card with ID 0 counts as no card.
                if (cardToAdd != null && cardToAdd.cardID != 0)
                {
                    // Duplicates are matched by cardID, not by reference.
                    RfidCard findEntry = _apartmentToEdit.AssociatedCards.Find(result => result.cardID == cardToAdd.cardID);
                    if (findEntry == null)
                    {
                        var dialogForm = new InputDialog((string)window.Resources["txtDefaultNewCadrName"]);
                        // The card is added only when the name dialog is confirmed; UseNumber
                        // stores the card ID as its description instead of the typed name.
                        if (dialogForm.ShowDialog() == true)
                        {
                            if (dialogForm.UseNumber)
                            {
                                cardToAdd.Description = cardToAdd.cardID.ToString();
                            }
                            else
                            {
                                cardToAdd.Description = dialogForm.Answer;
                            }

                            _apartmentToEdit.AssociatedCards.Add(cardToAdd);
                            addedCards.Add(cardToAdd);
                            AddCardsToGrid(_apartmentToEdit.AssociatedCards);
                        }
                    }
                    else
                    {
                        // These messages are not awaited, so the handler returns while the dialog
                        // is shown on the main window.
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)window.Resources["txtCardExistCaption"], (string)window.Resources["txtCardExist"], MessageDialogStyle.Affirmative, null);
                    }
                }
                else
                {
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)window.Resources["txtNoCardMessageCaption"], (string)window.Resources["txtNoCardMessage"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)window.Resources["txtTooManyCardsMessageCaption"], (string)window.Resources["txtTooManyCardsMessage"], MessageDialogStyle.Affirmative, null);
            }
        }

        /// <summary>
        /// Cancel removes the added cards first and then re-adds the removed ones. The cards are
        /// then put back in their order from before editing, so the Master card stays first.
        /// </summary>
        private void btnCancelEdition_Click(object sender, RoutedEventArgs e)
        {
            foreach(RfidCard temp in addedCards)
            {
                _apartmentToEdit.AssociatedCards.Remove(temp);
            }

            foreach (RfidCard temp in removedCards)
            {
                _apartmentToEdit.AssociatedCards.Add(temp);
            }
            // Cards are sorted by their index before editing. For example, with original [A, B,
            // C], deleting B and adding X gives [A, C, X]. Cancel removes X and re-adds B to get
            // [A, C, B], and sorting by indexes 0, 2, 1 restores [A, B, C].
            _apartmentToEdit.AssociatedCards.Sort((a, b) => originalCards.IndexOf(a).CompareTo(originalCards.IndexOf(b)));

            AddCardsToGrid(_apartmentToEdit.AssociatedCards);
            // Clearing both logs keeps a later cancel from undoing these changes a second time.
            addedCards.Clear();
            removedCards.Clear();

            var window = (MainWindow)Window.GetWindow(this);
            window.CancelEdition();
        }

        private void btnSaveApartment_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            // An empty description shows the msgTitle17 message, and a code whose length is not
            // exactly 4 shows msgTitle26; in both cases nothing is saved.
            if (txtApartmentDescription.Text != "")
            {
                if (txtApartmentCode.Text.Length != 4)
                {
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)window.Resources["msgTitle26"], (string)window.Resources["msgMessage26"], MessageDialogStyle.Affirmative, null);
                    return;
                }

                bool toUpdate = new bool();
                toUpdate = true;
                // toUpdate stays true unless the save label shows the lblSaveApartmentUpdate text,
                // in which case false is passed to SaveApartment.
                if (lblSaveApartment.Text == (string)window.Resources["lblSaveApartmentUpdate"])
                {
                    toUpdate = false;
                }

                _apartmentToEdit.Description = txtApartmentDescription.Text;
                // With an empty number box the entry keeps its current Number; otherwise the value
                // is cast to ushort.
                if (updApartmentNumber.Value.HasValue)
                    _apartmentToEdit.Number = (ushort)updApartmentNumber.Value.Value;
                _apartmentToEdit.CodeHumanFormat = txtApartmentCode.Text;
                _apartmentToEdit.OpenNotification = (bool)tglApartmentNotification.IsChecked;
                window.SaveApartment(_apartmentToEdit, toUpdate);
            }
            else
            {
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)window.Resources["msgTitle17"], (string)window.Resources["msgMessage17"], MessageDialogStyle.Affirmative, null);
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that contains a non-digit: "7" passes, while "7a" or "-" sets
            // Handled and is dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
