/*
 * Edits one apartment entry, bound as the data context: its description, number, code,
 * notification flag and RFID cards, with adding capped at ten cards. Card edits change the entry's
 * card list at once. Each edit is also recorded in an added list or a removed list, next to a
 * snapshot taken when the editor opens, so that cancelling can restore the list. Every card change
 * redraws the grid, which puts the first five cards in one column pair and the next five in a
 * second. Saving checks the form, compares fields to set the edited flag, writes the values into
 * the entry and passes it to the main window.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for ApartmentsEdit.xaml
    /// </summary>
    public partial class ApartmentsEdit
    {
        /// <summary>
        /// The entry being edited, bound as DataContext; GetCardsForApartment takes it by ref and
        /// may swap it for another object.
        /// </summary>
        private ApartmentEntry _apartmentToEdit;
        private readonly bool isPanelConnected;
        public readonly bool isAddApartment;
        /// <summary>
        /// Set by any card change, a changed number, code or notification flag, or typed digits,
        /// and passed to SaveApartment.
        /// </summary>
        public bool isApartmentEdited;

        List<RfidCard> addedCards;
        List<RfidCard> removedCards;
        /// <summary>
        /// A copy of the card list made when the editor opens, used only to restore the order on
        /// cancel; it stays null if the entry had no list.
        /// </summary>
        List<RfidCard> originalCards;
        
        public ApartmentsEdit(ApartmentEntry apartmentToEdit, bool isPanelConnected, bool isAddApartment)
        {
            InitializeComponent();
            _apartmentToEdit = apartmentToEdit;
            this.isPanelConnected = isPanelConnected;
            this.isAddApartment = isAddApartment;

            this.DataContext = _apartmentToEdit;

            isApartmentEdited = false;

            addedCards = new List<RfidCard>();
            removedCards = new List<RfidCard>();

            // If AssociatedCards is null, the List copy throws and the empty catch leaves
            // originalCards null and the grid empty.
            try { originalCards = new List<RfidCard>(_apartmentToEdit.AssociatedCards); AddCardsToGrid(_apartmentToEdit.AssociatedCards); } catch { }

            // Adding cards is enabled only when a panel is connected.
            if (this.isPanelConnected)
            {
                btnAddApartmentCard.IsEnabled = true;
                btnAddApartmentCard.Background = null;
            }
        }

        private void AddCardsToGrid(List<RfidCard> cards)
        {
            // The card's zero-based position; the first card is shown as 1.
            byte cardCounter = 0;

            grdApartmentCards.Children.Clear();

            foreach (RfidCard card in cards)
            {
                // A null entry ends the drawing, so no cards after it are shown.
                if (card == null) return;

                Label lblCardId = new Label();
                lblCardId.FontSize = 18;
                lblCardId.Content = (cardCounter + 1).ToString() + ".  ";
               
                // A card without a description shows its numeric ID instead, for example "2.
                // 123456".
                if (card.Description == null)
                {
                    lblCardId.Content += card.cardID.ToString();
                }
                else
                {
                    lblCardId.Content += card.Description;
                }

                Label lblMaster = new Label();

                lblCardId.VerticalAlignment = VerticalAlignment.Center;
                lblCardId.HorizontalAlignment = HorizontalAlignment.Left;
                // Only the first card in the list gets the bold Master tag.
                if (card == cards[0])
                {
                    lblMaster.Content = "Master";
                    lblMaster.FontSize = 10;
                    lblMaster.FontWeight = FontWeights.Bold;
                    lblMaster.VerticalAlignment = VerticalAlignment.Top;
                    lblMaster.Margin = new Thickness(30, -10, 0, 0);
                    lblCardId.FontWeight = FontWeights.Bold;
                    grdApartmentCards.Children.Add(lblMaster);
                    Grid.SetColumn(lblMaster, 0);
                }

                Button btnDeleteCard = new Button();
                btnDeleteCard.Width = 30;
                btnDeleteCard.Height = 20;
                btnDeleteCard.Margin = new Thickness(1);
                btnDeleteCard.Click += btnDeleteApartmentCard_Click;
                // The card ID is stored on the button so the delete handler can find the matching
                // card.
                btnDeleteCard.CommandParameter = card.cardID;

                StackPanel spContent = new StackPanel { Orientation = Orientation.Horizontal };
                MahApps.Metro.IconPacks.PackIconMaterial icon = new MahApps.Metro.IconPacks.PackIconMaterial { Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.MinusThick, Margin = new Thickness(0), Width = 15, Height = 15, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                spContent.Children.Add(icon);
                btnDeleteCard.Content = spContent;

                grdApartmentCards.Children.Add(lblCardId);
                grdApartmentCards.Children.Add(btnDeleteCard);

                // Positions 0–4 fill rows 0–4 of columns 0 and 1. Positions 5–9 go to columns 3
                // and 4 and reuse rows 0–4, so the seventh card (position 6) sits in row 1.
                // Showing spLine marks that the second column pair is in use.
                if (cardCounter >= 0 && cardCounter <= 4)
                {
                    Grid.SetColumn(lblCardId, 0);
                    Grid.SetColumn(btnDeleteCard, 1);

                    Grid.SetRow(lblCardId, cardCounter);
                    Grid.SetRow(btnDeleteCard, cardCounter);
                }
                else
                {
                    spLine.Visibility = Visibility.Visible;
                    Grid.SetColumn(lblCardId, 3);
                    Grid.SetColumn(btnDeleteCard, 4);

                    Grid.SetRow(lblCardId, cardCounter - 5);
                    Grid.SetRow(btnDeleteCard, cardCounter - 5);
                }
                cardCounter++;
            }

        }

        private void btnDeleteApartmentCard_Click(object sender, RoutedEventArgs e)
        {
            uint cardID = Convert.ToUInt32(((Button)sender).CommandParameter);
            // The card is matched by ID, so the button still works after the grid is rebuilt.
            var foundItem = _apartmentToEdit.AssociatedCards.Find(o => o.cardID == cardID);
            // Recorded here so that cancelling can add the card back.
            removedCards.Add(foundItem);
            _apartmentToEdit.AssociatedCards.Remove(foundItem);
            isApartmentEdited = true;
            grdApartmentCards.Children.Clear();
            AddCardsToGrid(_apartmentToEdit.AssociatedCards);
        }

        private void btnReadApartmentCards_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Reads the cards from the device into the entry, which may now be a different object,
            // and the grid is redrawn from it; the wait cursor is cleared afterwards.
            win.GetCardsForApartment(ref _apartmentToEdit);
            
            AddCardsToGrid(_apartmentToEdit.AssociatedCards);

            Mouse.OverrideCursor = null;
        }

        private void btnAddApartmentCard_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            // Ten cards fill both five-row column pairs of the grid; at ten, the too-many-cards
            // message is shown instead.
            if (_apartmentToEdit.AssociatedCards.Count < 10)
            {
                InputDialog inputDialog = new InputDialog();
                if (inputDialog.ShowDialog() == true)
                {
                    if (inputDialog.card != null)
                    {
                        CheckCardIsUnique(inputDialog);
                    }
                }
            }
            else
            {
                _ = DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)win.Resources["txtTooManyCardsMessageCaption"], (string)win.Resources["txtTooManyCardsMessage"]);
            }
        }

        /// <summary>
        /// Accepts the dialog's card only when no card in the entry has the same ID. The
        /// description becomes either the ID as text or the typed answer, and the card is logged as
        /// added. A duplicate hides the dialog and shows the card-exists message.
        /// </summary>
        public void CheckCardIsUnique(InputDialog inputDialog)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            RfidCard card = inputDialog.card;
            if (_apartmentToEdit.AssociatedCards.Find(result => result.cardID == card.cardID) == null)
            {
                if (inputDialog.UseNumber == true)
                {
                    card.Description = card.cardID.ToString();
                }
                else
                {
                    card.Description = inputDialog.Answer;
                }
                _apartmentToEdit.AssociatedCards.Add(card);
                addedCards.Add(card);
                AddCardsToGrid(_apartmentToEdit.AssociatedCards);
                isApartmentEdited = true;
            }
            else
            {
                inputDialog.Hide();
                _ = DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)win.Resources["txtCardExistCaption"], (string)win.Resources["txtCardExist"]);
            }
        }

        /// <summary>
        /// Undoes card changes made since the editor opened: added cards are removed, removed
        /// cards are added again, and the cards are put back in their first order. With cards A,
        /// B, C, deleting A and cancelling gives A, B, C again, so A stays Master.
        /// </summary>
        private void btnCancelEdition_Click(object sender, RoutedEventArgs e)
        {
            foreach (RfidCard card in addedCards)
            {
                _apartmentToEdit.AssociatedCards.Remove(card);
            }
            foreach (RfidCard card in removedCards)
            {
                // A card that was added and then deleted in this session is left out, since it was
                // not there when the editor opened.
                if (!addedCards.Contains(card))
                {
                    _apartmentToEdit.AssociatedCards.Add(card);
                }
            }
            try
            {
                // Cards are ordered by their index in the snapshot; a card missing from it, such
                // as one read from the device, gets -1 and goes first. If originalCards is null
                // the sort throws, and the catch skips the redraw.
                _apartmentToEdit.AssociatedCards.Sort((a, b) => originalCards.IndexOf(a).CompareTo(originalCards.IndexOf(b)));
                AddCardsToGrid(_apartmentToEdit.AssociatedCards);
            }
            catch (Exception)
            {
            }
            // The change logs are emptied before the main window is told that editing was
            // cancelled.
            addedCards.Clear();
            removedCards.Clear();

            MainWindow win = (MainWindow)Window.GetWindow(this);

            win.CancelEdition();
        }

        private void btnSaveApartment_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            // An empty description blocks saving and shows message 17.
            if (txtApartmentDescription.Text != "")
            {
                // The code must have exactly four characters or be empty: "123" is rejected, while
                // "" and "1234" pass.
                if (txtApartmentCode.Text.Length != 4 && txtApartmentCode.Text.Length != 0)
                {
                    _ = DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)win.Resources["msgTitle26"], (string)win.Resources["msgMessage26"]);
                }
                else
                {
                    // The apartments listed in the panels grid, used to catch duplicate numbers.
                    List<ApartmentEntry> list = win.panels.panelApartments.dgdApartments.Items.Cast<ApartmentEntry>().ToList();
                    // Value is a nullable double limited to 0–65535 in XAML. A cleared spinner
                    // keeps the entry's number.
                    ushort currentApartmentNumber = (ushort)(updApartmentNumber.Value ?? _apartmentToEdit.Number);
                    // The list contains the edited entry itself, so a match is an error only when
                    // the number changed or the entry is new (Description null). Keeping number 12
                    // on apartment 12 passes; moving it to 15 when 15 exists shows message 27.
                    if (list.Find(x => x.Number == currentApartmentNumber) != null)
                    {
                        if (_apartmentToEdit.Number != currentApartmentNumber || _apartmentToEdit.Description == null)
                        {
                            _ = DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)win.Resources["msgTitle27"], (string)win.Resources["msgMessage27"]);
                        }
                        else
                        {
                            // isAdded ends up equal to isAddApartment.
                            bool isAdded = true;
                            if (!isAddApartment)
                            {
                                isAdded = false;
                            }

                            if (_apartmentToEdit.Number != currentApartmentNumber)
                            {
                                isApartmentEdited = true;
                            }

                            // Each changed field sets the edited flag, and only then are the form
                            // values written back into the entry.
                            if (!_apartmentToEdit.CodeHumanFormat.Equals(txtApartmentCode.Text))
                            {
                                isApartmentEdited = true;
                            }

                            if (_apartmentToEdit.OpenNotification != tglApartmentNotification.IsOn)
                            {
                                isApartmentEdited = true;
                            }

                            _apartmentToEdit.Description = txtApartmentDescription.Text;
                            _apartmentToEdit.Number = currentApartmentNumber;
                            _apartmentToEdit.CodeHumanFormat = txtApartmentCode.Text;
                            _apartmentToEdit.OpenNotification = tglApartmentNotification.IsOn;

                            // SaveApartment receives whether the entry is new and whether anything
                            // changed.
                            win.SaveApartment(_apartmentToEdit, isAdded, isApartmentEdited);
                        }
                    }
                    else
                    {
                        // No listed apartment has this number, so the entry is saved the same way
                        // as in the branch above.
                        bool isAdded = true;
                        if (!isAddApartment)
                        {
                            isAdded = false;
                        }

                        if (_apartmentToEdit.Number != currentApartmentNumber)
                        {
                            isApartmentEdited = true;
                        }

                        if (!_apartmentToEdit.CodeHumanFormat.Equals(txtApartmentCode.Text))
                        {
                            isApartmentEdited = true;
                        }

                        if (_apartmentToEdit.OpenNotification != tglApartmentNotification.IsOn)
                        {
                            isApartmentEdited = true;
                        }

                        _apartmentToEdit.Description = txtApartmentDescription.Text;
                        _apartmentToEdit.Number = currentApartmentNumber;
                        _apartmentToEdit.CodeHumanFormat = txtApartmentCode.Text;
                        _apartmentToEdit.OpenNotification = tglApartmentNotification.IsOn;

                        win.SaveApartment(_apartmentToEdit, isAdded, isApartmentEdited);
                    }
                }
                
            }
            else
            {
                _ = DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, (string)win.Resources["msgTitle17"], (string)win.Resources["msgMessage17"]);

            }


        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a non-digit, such as "a", is blocked; the edited flag is
            // set even when the input is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

            isApartmentEdited = true;
        }
    }
}
