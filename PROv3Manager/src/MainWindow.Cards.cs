/*
 * Finds connected devices and reads and writes the RFID cards that a selected panel keeps for each
 * apartment. checkMonitorsAsync closes an open tunnel, runs SearchConnected on a worker thread,
 * then sorts the result by DevType into per-type lists bound to the grids of the devices,
 * inside-units, panels, modules and multigate views. The bulk card methods copy the row selected
 * in panels.dgdPanelContent into _panelToEdit and call communicator with the shared hwSender and
 * hwChecker. Long reads and writes run in Task.Run behind the ProgressAlert dialog, reach the UI
 * through Dispatcher.Invoke, and leave apartment data in _apartmentList for the apartment grid.
 */
using PROv3Libraries;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using System.Windows;
using HardwareCommunicator;
using System.Windows.Threading;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows.Controls;
using System.IO.Packaging;
using System.IO.Ports;

namespace PROv3Manager
{
    /// <summary>
    /// Interação lógica para MainWindow.xam
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public async Task checkMonitorsAsync()
        {
            // The progress dialog cannot be canceled here. ProgressAlert is a window field, so
            // this dialog is the one that later steps of this method check with IsOpen and close.
            ProgressAlert = await this.ShowProgressAsync(this.FindResource("sendingMessage").ToString(), this.FindResource("searchingTitle").ToString(), false);
            ProgressAlert.SetProgress(0);
            // When a tunnel is open, the refresh timer is stopped before the tunnel is closed
            // through hwSender, and the flag is cleared, so SearchConnected starts with the
            // connection closed. The 100 ms sleep runs on the UI thread.
            if (hwSender.tunnelOpened)
            {
                tmrRefreshConnectedDevice.Stop();
                communicator.CloseTunnel(ref hwSender);
                hwSender.tunnelOpened = false;
                Thread.Sleep(100);
            }

            // SearchConnected runs on a thread-pool thread, and the lambda assigns its result to
            // _devicesForFirmwareUpdateList. The field can therefore be null afterwards, and the
            // else branch further down handles that case.
            await Task.Run(() =>
            {
                return _devicesForFirmwareUpdateList = this.SearchConnected();
            });
            //update datagrids
            software.dgdDevicesForUpdate.ItemsSource = null;
            // The grid is set to null on the line above and then rebound. ItemsSource raises no
            // change when the same reference is assigned again, so the null step makes the grid
            // reload the list. Every grid in this file uses this pair.
            software.dgdDevicesForUpdate.ItemsSource = _devicesForFirmwareUpdateList;
            devices.dgdDevices.ItemsSource = null;
            devices.dgdDevices.ItemsSource = _devicesForFirmwareUpdateList;
            Mouse.OverrideCursor = null;
            //clean lists
            if (_monitorList.Count != 0) { _monitorList.Clear(); }
            // These lists, and _monitorList above, are emptied before the loop refills them, so a
            // device missing from this search no longer shows. The Count checks only skip Clear on
            // lists that are already empty.
            if (_videoSw2List.Count != 0) { _videoSw2List.Clear(); }
            if (_io60List.Count != 0) { _io60List.Clear(); }
            if (_panelList.Count != 0) { _panelList.Clear(); }
            if (_umproList.Count != 0) { _umproList.Clear(); }
            if (_panelZSList.Count != 0) { _panelZSList.Clear(); }
            if (_xpro800List.Count != 0) { _xpro800List.Clear(); }
            if (_moduloList.Count != 0) { _moduloList.Clear(); }
            if (_multigateList.Count != 0) { _multigateList.Clear(); }

            // Each flag is shared by the branches that fill one grid. umproNotFound serves MPRO7,
            // UMPRO4/UPRO and xPRO800 in insideUnits, and panelsNotFound serves PanelPro6NP,
            // PanelProZS and MODULO in panels.
            bool umproNotFound = false;
            bool panelsNotFound = false;

            //fill lists and reset datagrids
            devices.txtDevicesNotFound.Visibility = Visibility.Visible;
            // The devices view starts with its not-found text visible and hides it only when the
            // search returned at least one device. A null result skips the loop and goes to the
            // message branch.
            if (_devicesForFirmwareUpdateList != null)
            {
                if (_devicesForFirmwareUpdateList.Count > 0)
                {
                    devices.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                }
                // Each found device is copied into an object of its type with AdoptDevice and
                // appended to that type's list, and the view's grid is rebound after every add.
                // Several types share one grid, so the grid ends up showing the list bound by the
                // last device of that group in search order. Example: a search that returns a
                // PanelPro6NP and then a PanelProZS leaves panels.dgdPanelContent showing only
                // _panelZSList.
                foreach (ProV3DeviceClass device in _devicesForFirmwareUpdateList)
                {
                    if (ProV3DeviceClass.eDevType.eDT_MPRO7 == device.DevType)
                    {
                        ProV3Mpro7Class tempDevice = new ProV3Mpro7Class();
                        tempDevice.AdoptDevice(device);
                        // DevType is assigned after AdoptDevice, so the new object carries the
                        // type tested in this branch.
                        tempDevice.DevType = ProV3DeviceClass.eDevType.eDT_MPRO7;
                        _monitorList.Add(tempDevice);
                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                        if (_monitorList.Count > 0 && !umproNotFound)
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Visible;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_PanelPro6NP == device.DevType)
                    {
                        ProV3PanelClass tempDevice = new ProV3PanelClass();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = ProV3DeviceClass.eDevType.eDT_PanelPro6NP;
                        _panelList.Add(tempDevice);
                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _panelList;
                        if (_panelList.Count > 0 && !panelsNotFound)
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Visible;
                            panelsNotFound = true;
                        }
                        // Finding a PanelPro6NP disables the lock-code toggle, and the PanelProZS
                        // branch enables it. When both types are found, the one later in search
                        // order decides the final state.
                        panels.panelsettings.tglLockCodeChange.IsEnabled = false;
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_VideoSW2Mini == device.DevType)
                    {
                        ProV3VideoSw2Mini tempDevice = new ProV3VideoSw2Mini();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = ProV3DeviceClass.eDevType.eDT_VideoSW2Mini;
                        _videoSw2List.Add(tempDevice);
                        modules.videoSW2MiniSettings.dgdVideoSW2Mini.ItemsSource = null;
                        modules.videoSW2MiniSettings.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                        if (_videoSw2List.Count > 0)
                        {
                            modules.videoSW2MiniSettings.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            modules.videoSW2MiniSettings.txtDevicesNotFound.Visibility = Visibility.Visible;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_PRO_IO60 == device.DevType)
                    {
                        ProV3IoMiniClass tempDevice = new ProV3IoMiniClass();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = ProV3DeviceClass.eDevType.eDT_PRO_IO60;
                        _io60List.Add(tempDevice);
                        modules.proIOSettings.dgdProIOs.ItemsSource = null;
                        modules.proIOSettings.dgdProIOs.ItemsSource = _io60List;
                        if (_io60List.Count > 0)
                        {
                            modules.proIOSettings.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            modules.proIOSettings.txtDevicesNotFound.Visibility = Visibility.Visible;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_UMPRO4 == device.DevType || ProV3DeviceClass.eDevType.eDT_UPRO == device.DevType)
                    {
                        ProV3UMpro4Class tempDevice = new ProV3UMpro4Class();
                        tempDevice.AdoptDevice(device);
                        // UMPRO4 and UPRO share this class, so the found device's own DevType is
                        // copied to keep the two apart.
                        tempDevice.DevType = device.DevType;
                        _umproList.Add(tempDevice);
                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                        if (_umproList.Count > 0 && !umproNotFound)
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Visible;
                            umproNotFound = true;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_PanelProZS == device.DevType)
                    {
                        ProV3PanelZSClass tempDevice = new ProV3PanelZSClass();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = (ProV3DeviceClass.eDevType)device.DevType;
                        _panelZSList.Add(tempDevice);
                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _panelZSList;
                        if (_panelZSList.Count > 0 && !panelsNotFound)
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Visible;
                            panelsNotFound = true;
                        }
                        panels.panelsettings.tglLockCodeChange.IsEnabled = true;

                    }
                    else if (ProV3DeviceClass.eDevType.eDT_xPRO800 == device.DevType || ProV3DeviceClass.eDevType.eDT_xPRO800V == device.DevType)
                    {
                        ProV3xPro800Class tempDevice = new ProV3xPro800Class();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = (ProV3DeviceClass.eDevType)device.DevType;
                        _xpro800List.Add(tempDevice);
                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
                        if (_xpro800List.Count > 0 && !umproNotFound)
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            insideUnits.txtDevicesNotFound.Visibility = Visibility.Visible;
                            umproNotFound = true;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_Multigate == device.DevType)
                    {
                        ProV3MultigateClass tempDevice = new ProV3MultigateClass();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = (ProV3DeviceClass.eDevType)ProV3DeviceClass.eDevType.eDT_Multigate;
                        _multigateList.Add(tempDevice);
                        multigate.dgdDevices.ItemsSource = null;
                        multigate.dgdDevices.ItemsSource = _multigateList;

                        if (_multigateList.Count > 0)
                        {
                            multigate.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            multigate.txtDevicesNotFound.Visibility = Visibility.Visible;
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_MODULO == device.DevType)
                    {
                        ProV3ModuloClass tempDevice = new ProV3ModuloClass();
                        tempDevice.AdoptDevice(device);
                        tempDevice.DevType = (ProV3DeviceClass.eDevType)device.DevType;
                        _moduloList.Add(tempDevice);
                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _moduloList;
                        if (_moduloList.Count > 0 && !panelsNotFound)
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            panels.txtDevicesNotFound.Visibility = Visibility.Visible;
                            panelsNotFound = true;
                        }
                    }
                }
            }
            else
            {
                // This branch is reached only when SearchConnected returned null. The two USB
                // status fields choose the outcome. When both are false, the dialog is closed,
                // firmware search is disabled, ResetFTDI runs and the first message pair is shown.
                // Otherwise the second pair is shown without the reset.
                if (false == _lastCdnUsbStatus && false == _lastProUsbStatus)
                {
                    if (ProgressAlert.IsOpen)
                        await ProgressAlert.CloseAsync();
                    software.btnSearchForFirmware.IsEnabled = false;
                    ResetFTDI();
                    await this.ShowMessageAsync((string)base.Resources["msgTitle1"], (string)base.Resources["msgMessage1"]);
                }
                else
                {
                    if (ProgressAlert.IsOpen)
                        await ProgressAlert.CloseAsync();
                    software.btnSearchForFirmware.IsEnabled = false;
                    await this.ShowMessageAsync((string)base.Resources["msgTitle2"], (string)base.Resources["msgMessage2"]);
                }
            }

            // The firmware search button and the dashboard tick image are set only when noDevice
            // returns false. Nothing here reverts them when it returns true.
            if (!noDevice())
            {
                software.btnSearchForFirmware.IsEnabled = true;
                dashboard.lblDevice.Content = base.Resources["lblMoreDevices"];
                dashboard.imgDeviceStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
            }
            // The null-result branch may already have closed the dialog, so IsOpen is checked
            // before closing it again.
            if (ProgressAlert.IsOpen)
                await ProgressAlert.CloseAsync();

            // Runs after the dialog is closed and every per-type list is filled.
            CheckFoundedDeviceUpdate();
        }

        /// <summary>
        /// Unlocks and reads one card from _panelToEdit, then looks for its cardID in the
        /// AssociatedCards of every apartment in _apartmentList. The card is returned when no
        /// apartment holds it, and null is returned otherwise. Both USB branches make the same two
        /// calls.
        /// </summary>
        public RfidCard GetCard()
        {
            //Send command to read card
            RfidCard tempCard = new RfidCard();
            bool cardFound = false;
            if (_lastCdnUsbStatus)
            {
                // The unlock comes before ReadCard on the same hwSender. ReadCard takes
                // _panelToEdit, hwSender and hwChecker by ref, so the call can replace them.
                communicator.UnlockProV3Device(ref hwSender, _panelToEdit);
                tempCard = communicator.ReadCard(ref _panelToEdit, ref hwSender, ref hwChecker);
            }
            else
            {
                communicator.UnlockProV3Device(ref hwSender, _panelToEdit);
                tempCard = communicator.ReadCard(ref _panelToEdit, ref hwSender, ref hwChecker);
            }
            foreach (ApartmentEntry ap in _apartmentList)
            {
                // Find returns null when no card in this apartment has the same cardID. A match in
                // any apartment marks the card as found, and the loop keeps going, so one message
                // is queued for each apartment that holds the card.
                if (ap.AssociatedCards.Find(result => result.cardID == tempCard.cardID) != null)
                {
                    // An async lambda passed to Dispatcher.Invoke runs as an Action, so Invoke
                    // returns at the first await and GetCard does not wait for the user. The owned
                    // InputDialog is hidden while the message shows and is shown again on the
                    // Affirmative result. First throws if this window owns no InputDialog.
                    Dispatcher.Invoke(async () =>
                    {
                        var window = this.OwnedWindows.OfType<InputDialog>().First();
                        window.Hide();
                        var dialogSettings = new MetroDialogSettings
                        {
                            AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                            NegativeButtonText = (string)this.Resources["btnInputCancel"],
                            AnimateShow = true,
                            AnimateHide = true
                        };
                        var inputDialog = await this.ShowMessageAsync((string)this.Resources["msgTitle16"], (string)this.Resources["msgMessage16"] + ap.Number.ToString() + ".", style: MessageDialogStyle.Affirmative, settings: dialogSettings);
                        if (inputDialog == MessageDialogResult.Affirmative)
                        {
                            window.Show();
                        }
                    });
                    cardFound = true;
                }
            }
            if (cardFound)
            {
                // A null result tells the caller that the card already belongs to an apartment.
                return null;
            }
            return tempCard;

        }

        /// <summary>
        /// Fills the given entry from _panelToEdit with ApartmentAnalyse, using isPanelZSConnected
        /// to choose the panel variant. A failure is logged and not rethrown, and the card count is
        /// still checked afterwards. The no-cards message is started but not awaited, so the method
        /// returns before the user closes it.
        /// </summary>
        public void GetCardsForApartment(ref ApartmentEntry apartmentToGetCards)
        {
            try
            {
                communicator.ApartmentAnalyse(ref apartmentToGetCards, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZSConnected);
            }
            catch (Exception ex)
            {
                SaveToLog(ex);
            }
            if (apartmentToGetCards.AssociatedCards.Count == 0)
            {
                this.ShowMessageAsync((string)base.Resources["msgTitle5"], (string)base.Resources["msgMessage5begin"] + " " + apartmentToGetCards.Number.ToString() + " " + (string)base.Resources["msgMessage5end"]);
            }
        }

        public async Task TaskGetCardsForButons()
        {
            //Cursor setting
            Mouse.OverrideCursor = Cursors.Wait;

            //dialog
            ProgressAlert = await this.ShowProgressAsync(this.FindResource("sendingMessage").ToString(), this.FindResource("searchingApartments").ToString(), false);
            // GetCardsForButons never updates the progress, so the bar stays at 0 until the dialog
            // closes.
            ProgressAlert.SetProgress(0);

            //controll progress
            await Task.Run(new Action(() => { this.GetCardsForButons(); }));

            //close dialog and change cursor to default
            if (ProgressAlert.IsOpen)
            {
                // The dialog is closed once the worker ends, whether or not the read failed,
                // because GetCardsForButons catches its own exceptions. The IsOpen check after the
                // cursor reset closes the dialog if it is still open at that point.
                await this.ProgressAlert.CloseAsync();
            }
            Mouse.OverrideCursor = null;

            if (ProgressAlert.IsOpen)
            {
                await this.ProgressAlert.CloseAsync();
            }
        }

        public async Task TaskGetAllCards(int from, int to)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Unlike the button read, this dialog can be canceled. GetAllCards polls IsCanceled
            // after each apartment and reports progress as it goes.
            ProgressAlert = await this.ShowProgressAsync(this.FindResource("sendingMessage").ToString(), this.FindResource("searchingApartments").ToString(), true);
            ProgressAlert.SetProgress(0);

            // from is inclusive and to is exclusive, and both pass through unchanged to
            // GetAllCards.
            await Task.Run(new Action(() => this.GetAllCards(from, to)));

            if (ProgressAlert.IsOpen)
            {
                await this.ProgressAlert.CloseAsync();
            }
            Mouse.OverrideCursor = null;

            if (ProgressAlert.IsOpen)
            {
                await this.ProgressAlert.CloseAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread. Takes the selected panel, turns off hwChecker._checkDeviceOrder
        /// and sets timerBlock while it reads, refreshes apartment 0 and then reads apartments from
        /// through to-1, and finally shows the apartment grid. A panel row must be selected before
        /// this runs.
        /// </summary>
        public void GetAllCards(int from, int to)
        {
            bool isPanelZS = false;

            // SelectedItem must be read on the UI thread. Invoke is synchronous, so isPanelZS and
            // _panelToEdit are set by the time it returns.
            Dispatcher.Invoke(new Action(() =>
            {
                var temp = panels.dgdPanelContent.SelectedItem;
                if (temp.GetType() == typeof(ProV3PanelZSClass))
                {
                    isPanelZS = true;
                }
                _panelToEdit = (ProV3PanelClass)temp;
            }));

            // This flag is cleared before the try block and set again after the catch, so any
            // exception in the reads still leaves it set back to true.
            hwChecker._checkDeviceOrder = false;
            try
            {
                timerBlock = true;
                ApartmentEntry tempEntry;
                //Get administration card 
                tempEntry = _apartmentList.Find(result => result.Number == 0);
                if (tempEntry == null)
                {
                    tempEntry = new ApartmentEntry();
                    tempEntry.Number = 0;
                    tempEntry.Description = (string)base.Resources["txtAdministrationApartment"];
                    communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                }
                else
                {
                    _apartmentList.Remove(tempEntry);
                }
                // ApartmentAnalyse fills tempEntry through ref, and the filled entry is then
                // appended to the list.
                communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                _apartmentList.Add(tempEntry);

                //Get cards in panel
                // Apartment 0 is kept only when the loop below does not read it again.
                _apartmentList.RemoveAll(result => result.Number != 0 || from == 0);
                int numberOfRead = 0;
                // Each apartment is read into a new entry, so the list ends with apartment 0
                // followed by from through to-1 in order. With from 0, the administration entry
                // removed above comes back from this loop, and its description is
                // txtApartmentString followed by 0.
                for (int i = from; i < to; i++)
                {
                    tempEntry = new ApartmentEntry();
                    tempEntry.Number = Convert.ToUInt16(i);
                    tempEntry.Description = base.Resources["txtApartmentString"] + i.ToString();
                    numberOfRead++;
                    communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                    _apartmentList.Add(tempEntry);
                    // Invoke is synchronous, so the captured numberOfRead is current. Example:
                    // from 1 and to 101 give 0.01 after the first apartment and 1.0 after the
                    // last. When to is not above from, the loop does not run, so nothing divides
                    // by zero.
                    Dispatcher.Invoke(new Action(() => { ProgressAlert.SetProgress(numberOfRead / (double)(to - from)); }));
                    // Canceling stops after the current apartment. Entries already read stay in
                    // _apartmentList and are shown below.
                    if (ProgressAlert.IsCanceled)
                    {
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // On failure, the dialog is closed, the grid is shown with the apartments read so
                // far, and an error message is shown. The lambda is async, so Invoke returns at
                // its first await, and the log call and the rebind below can run before the
                // message appears.
                Dispatcher.Invoke(async () =>
                {
                    if (ProgressAlert.IsOpen)
                    {
                        await ProgressAlert.CloseAsync();
                    }
                    panels.panelApartments.dgdApartments.ItemsSource = null;
                    panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
                    panels.cntPanelsContent.Content = panels.panelApartments;
                    await this.ShowMessageAsync((string)this.Resources["msgTitle19"], (string)this.Resources["msgMessage19"]);
                });
                SaveToLog(ex);
            }
            hwChecker._checkDeviceOrder = true;
            timerBlock = false;

            // Runs on both the success and failure paths, so the apartment view always opens with
            // the current _apartmentList once the method gets past the panel selection.
            Dispatcher.Invoke(new Action(() =>
            {
                panels.panelApartments.dgdApartments.ItemsSource = null;
                panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
                panels.cntPanelsContent.Content = panels.panelApartments;
            }));
        }

        /// <summary>
        /// Works like GetAllCards, but it starts from an empty _apartmentList and reads apartment 0
        /// and then each apartment number in _panelToEdit.ButtonList. It leaves
        /// hwChecker._checkDeviceOrder unchanged.
        /// </summary>
        public void GetCardsForButons()
        {
            bool isPanelZS = false;

            Dispatcher.Invoke(new Action(() =>
            {
                var temp = panels.dgdPanelContent.SelectedItem;
                if (temp.GetType() == typeof(ProV3PanelZSClass))
                {
                    isPanelZS = true;
                }
                _panelToEdit = (ProV3PanelClass)temp;
            }));

            try
            {
                timerBlock = true;
                // Because the list is emptied first, the search for apartment 0 below finds
                // nothing, and a new administration entry is built on every call.
                _apartmentList.Clear();
                ApartmentEntry tempEntry;

                //Get administration card
                tempEntry = _apartmentList.Find(result => result.Number == 0);
                if (tempEntry == null)
                {
                    tempEntry = new ApartmentEntry();
                    tempEntry.Number = 0;
                    tempEntry.Description = (string)base.Resources["txtAdministrationApartment"];
                    communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                }
                else
                {
                    _apartmentList.Remove(tempEntry);
                }
                communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                _apartmentList.Add(tempEntry);

                //Get button apartments
                foreach (var apartmentNumber in _panelToEdit.ButtonList)
                {
                    // A number that appears twice in ButtonList finds the entry added on its first
                    // pass. That entry is removed, read again and appended, so each apartment
                    // appears once, at the place of its last occurrence. Example: ButtonList 3, 5,
                    // 3 leaves the list as 0, 5, 3.
                    tempEntry = _apartmentList.Find(result => result.Number == apartmentNumber);
                    if (tempEntry == null)
                    {
                        tempEntry = new ApartmentEntry();
                        tempEntry.Number = apartmentNumber;
                        tempEntry.Description = base.Resources["txtApartmentString"] + apartmentNumber.ToString();
                        communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                    }
                    else
                    {
                        _apartmentList.Remove(tempEntry);
                    }
                    communicator.ApartmentAnalyse(ref tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                    _apartmentList.Add(tempEntry);
                }
            }
            catch (Exception ex)
            {
                // The error message is started but not awaited, so the log call and the rebind
                // below run right away.
                Dispatcher.Invoke(() =>
                {
                    this.ShowMessageAsync((string)this.Resources["msgTitle19"], (string)this.Resources["msgMessage19"]);
                });
                SaveToLog(ex);
            }
            // Cleared on both paths, and the apartment grid is rebound with whatever was read.
            timerBlock = false;
            Dispatcher.Invoke(new Action(() =>
            {
                panels.panelApartments.dgdApartments.ItemsSource = null;
                panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
                panels.cntPanelsContent.Content = panels.panelApartments;
            }));
        }

        /// <summary>
        /// async void, so callers cannot await the write or catch its errors. Success or failure is
        /// reported only through the final message. The write runs on a worker thread behind a
        /// cancelable dialog.
        /// </summary>
        public async void WriteApartments(List<ApartmentEntry> apartmentsToWrite)
        {
            // new apartment
            Mouse.OverrideCursor = Cursors.Wait;
            ProgressAlert = await this.ShowProgressAsync(this.FindResource("sendingMessage").ToString(), this.FindResource("savingApartments").ToString(), true);
            ProgressAlert.SetProgress(0);
            // isSuccess becomes true only at the end of the try block. The lambda captures it
            // together with isPanelZS, and it is read after the await.
            bool isSuccess = false;
            bool isPanelZS = false;

            await Task.Run(async () =>
            {
                isSuccess = false;
                Dispatcher.Invoke(() =>
                {
                    var temp = panels.dgdPanelContent.SelectedItem;
                    if (temp.GetType() == typeof(ProV3PanelZSClass))
                    {
                        isPanelZS = true;
                    }
                    _panelToEdit = (ProV3PanelClass)temp;
                });
                // The sequence is: lock code change on, remove all cards, write administration
                // cards (apartment 0), remove each apartment's list in FromApto..ToApto-1, write
                // every non-zero apartment, then lock code change off. If a step throws, the error
                // is logged and the unlock is still attempted.
                try
                {
                    // The device list from the last search and the selected panel are passed along
                    // with the lock flag.
                    communicator.LockCodeChange(ref hwSender, true, _devicesForFirmwareUpdateList, _panelToEdit);
                    communicator.ApartmentClear(ref _panelToEdit, ref hwSender, ref hwChecker);
                    // Apartment 0 carries the administration cards and is written first. The loop
                    // below skips it.
                    ApartmentEntry apartmentWithAdministrate = apartmentsToWrite.Find(result => result.Number == 0);
                    if (apartmentWithAdministrate != null)
                    {
                        communicator.ApartmentWrite(apartmentWithAdministrate, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                    }
                    // The removal range comes from hwSender.FromApto and ToApto, not from the
                    // apartment numbers in apartmentsToWrite.
                    for (int i = hwSender.FromApto; i < hwSender.ToApto; i++)
                    {
                        // Dispatcher.Invoke is synchronous, so the captured i is still the current
                        // value. Example: FromApto 1 and ToApto 101 give 0.01 on the first pass and
                        // 1.0 on the last.
                        Dispatcher.Invoke(new Action(() => { ProgressAlert.SetProgress(i / (double)(hwSender.ToApto - hwSender.FromApto)); }));
                        communicator.CardListRemove(ref _panelToEdit, ref hwSender, ref hwChecker, Convert.ToUInt16(i), isPanelZS);
                        // Canceling only leaves this removal loop. The writes, the unlock and
                        // isSuccess below still run, so a canceled run can still report success.
                        if (ProgressAlert.IsCanceled)
                        {
                            break;
                        }
                    }
                    // Apartments are written in list order. Apartment 0 is skipped because it was
                    // written before the loop.
                    foreach (ApartmentEntry tempEntry in apartmentsToWrite)
                    {
                        if (tempEntry.Number != 0)
                        {
                            communicator.ApartmentWrite(tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                        }
                    }

                    // The bar is set to full before the unlock, because the loop above may end
                    // before reaching 1.0.
                    Dispatcher.Invoke(new Action(() => { ProgressAlert.SetProgress(1.0); }));
                    communicator.LockCodeChange(ref hwSender, false, _devicesForFirmwareUpdateList, _panelToEdit);
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    SaveToLog(ex);
                    // The unlock in the catch block has its own try, so a second failure is logged
                    // and does not leave the task. isSuccess stays false and the failure message
                    // is shown.
                    try
                    {
                        communicator.LockCodeChange(ref hwSender, false, _devicesForFirmwareUpdateList, _panelToEdit);
                    }
                    catch (Exception unlockEx)
                    {
                        SaveToLog(unlockEx);
                    }
                }

            });
            // Cleared after the worker ends, on both the success and failure paths.
            timerBlock = false;
            if (ProgressAlert.IsOpen)
            {
                await ProgressAlert.CloseAsync();
            }
            Mouse.OverrideCursor = null;
            // Both outcomes use the same title, and only the message text differs.
            if (isSuccess)
            {
                await this.ShowMessageAsync((string)base.Resources["msgTitle6"], (string)base.Resources["msgMessage6"]);
            }
            else
            {
                await this.ShowMessageAsync((string)base.Resources["msgTitle6"], (string)base.Resources["msgMessage6a"]);
            }
        }

        /// <summary>
        /// Starts the edit view on a new empty entry held in _apartmentToEdit, not yet in
        /// _apartmentList. While the view is shown, the panel buttons, the left bar and the two
        /// navigation buttons are disabled or hidden.
        /// </summary>
        public void AddApartment()
        {
            //open apartment edit
            _apartmentToEdit = new ApartmentEntry();
            // The third argument is true here and false in EditApartment, and the save label text
            // differs in the same way.
            var editPanel = new ApartmentsEdit(_apartmentToEdit, isPanelConnected, true);
            panels.cntPanelsContent.Content = editPanel;
            editPanel.lblSaveApartment.Text = (string)base.Resources["lblSaveApartmentAdd"];

            //set button status
            panels.btnAddApartment.IsEnabled = false;
            panels.btnEditApartment.IsEnabled = false;
            panels.btnDeleteApartment.IsEnabled = false;
            panels.btnLoadPanels.IsEnabled = false;
            panels.btnSavePanels.IsEnabled = false;
            panels.btnCards.IsEnabled = false;
            panels.btnReadAllCards.IsEnabled = false;
            panels.wpPanelContent.Visibility = Visibility.Collapsed;
            panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;

            btnNavigationBack.Visibility = Visibility.Hidden;
            btnDeviceSelect.Visibility = Visibility.Hidden;

            panels.leftBarPanels.IsEnabled = false;
        }

        /// <summary>
        /// Looks up the apartment by Number in _apartmentList, so the edit view works on the list's
        /// own entry rather than on the argument. This method disables btnWriteCards where
        /// AddApartment disables the load and save buttons. Any exception is dropped, and settings
        /// made before it stay in place.
        /// </summary>
        public void EditApartment(ApartmentEntry apartmentToEdit)
        {
            //find apartment to edit
            try
            {
                _apartmentToEdit = _apartmentList.Find(result => result.Number == apartmentToEdit.Number);
                var editPanel = new ApartmentsEdit(_apartmentToEdit, isPanelConnected, false);
                panels.cntPanelsContent.Content = editPanel;

                editPanel.lblSaveApartment.Text = (string)base.Resources["lblSaveApartmentUpdate"];
                panels.btnAddApartment.IsEnabled = false;
                panels.btnEditApartment.IsEnabled = false;
                panels.btnDeleteApartment.IsEnabled = false;
                panels.btnWriteCards.IsEnabled = false;
                panels.btnCards.IsEnabled = false;
                panels.btnReadAllCards.IsEnabled = false;
                panels.wpPanelContent.Visibility = Visibility.Collapsed;
                panels.txtDevicesNotFound.Visibility = Visibility.Collapsed;
                btnNavigationBack.Visibility = Visibility.Hidden;
                btnDeviceSelect.Visibility = Visibility.Hidden;
                panels.leftBarPanels.IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes bold the grid rows whose apartment Number appears in editedApartments. DataGrid
        /// rows get containers only when shown, so each match is scrolled into view after a layout
        /// pass before ContainerFromIndex fetches its row. Any exception ends the whole loop, and
        /// later matches stay normal weight.
        /// </summary>
        public void BoldApartmentFont()
        {
            try
            {
                var grid = panels.panelApartments.dgdApartments;

                foreach (ApartmentEntry item in grid.Items)
                {
                    if(panels.panelApartments.editedApartments.Find(o=> o.Number == item.Number) != null)
                    {
                        // IndexOf returns the first position of the item, which is the index the
                        // row container is fetched by.
                        int x = grid.Items.IndexOf(item);
                        grid.UpdateLayout();
                        grid.ScrollIntoView(grid.Items[x]);
                        ((DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(x)).FontWeight = FontWeights.Bold;
                    }
                }
            }
            catch 
            {

            }
        }
    }
}
