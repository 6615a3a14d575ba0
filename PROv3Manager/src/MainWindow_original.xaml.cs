/*
 * Handles device discovery and apartment and card management for the main window, through the
 * shared communicator, hwSender and hwChecker objects. checkMonitorsAsync closes any open tunnel,
 * runs the device search on a worker thread, and then copies each found device into a list for its
 * DevType, which is bound to the matching grids. The card-reading methods run on background
 * threads and reach WPF controls only through Dispatcher.Invoke; they set timerBlock while the
 * panel is being queried. WriteApartments picks a save routine from the connected hardware, and
 * the add, edit, save, cancel and delete methods switch the apartments view between its list and
 * an edit control while turning its buttons on and off. The fields ProgressAlert, _panelToEdit and
 * _apartmentList are shared, and each method that opens a progress dialog replaces ProgressAlert.
 */
using HardwareCommunicator;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using ProV3ManagerClasses;
using ProV3ManagerControls;
using PROv3Manager.src;
using PROv3Manager.Windows;
using PROv3Manager.Windows.DialogResults;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Resources;
using PROv3Libraries;
using System.Windows.Interop;



namespace PROv3Manager
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// This method does a search inside the device list to find all devices available to update
        /// </summary>
        public async Task checkMonitorsAsync()
        {
    

            // The progress dialog goes into the shared ProgressAlert field and cannot be cancelled
            // here, because its last argument is false.
            ProgressAlert = await DialogManager.ShowProgressAsync(this, (string)FindResource("sendingMessage"), (string)FindResource("searchingTitle"), false);
            ProgressAlert.SetProgress(0);

            // When a tunnel is open, the refresh timer is stopped before the tunnel is closed, so
            // the timer cannot use hwSender during the close. tunnelOpened is then reset by hand.
            // The 100 ms sleep runs on the UI thread before the search starts.
            if (hwSender.tunnelOpened)
            {
                tmrRefreshConnectedDevice.Stop();
                communicator.CloseTunnel(ref hwSender);
                hwSender.tunnelOpened = false;
                Thread.Sleep(100);
            }
            // The search runs on a thread-pool thread so the progress dialog keeps updating. A
            // null result sends control to the no-device branch below.
            await Task.Run(() => _devicesForFirmwareUpdateList = SearchConnected());

            // ItemsSource is set to null before it is reassigned so the grid rebinds even when it
            // gets the same list instance again. Every grid in this file uses this pattern.
            software.dgdDevicesForUpdate.ItemsSource = null;
            software.dgdDevicesForUpdate.ItemsSource =_devicesForFirmwareUpdateList;
            devices.dgdDevices.ItemsSource = null;
            devices.dgdDevices.ItemsSource = _devicesForFirmwareUpdateList;


            Mouse.OverrideCursor = null;

            // Every per-type list is emptied before the devices are sorted, so a rescan does not
            // keep devices found by an earlier search.
            if (_monitorList.Count != 0) { _monitorList.Clear(); }
            if (_videoSw2List.Count != 0) { _videoSw2List.Clear(); }
            if (_io60List.Count != 0){ _io60List.Clear(); }
            if (_panelList.Count != 0) { _panelList.Clear(); }
            if (_umproList.Count != 0) { _umproList.Clear(); }
            if (_panelZSList.Count != 0) { _panelZSList.Clear(); }
            if (_xpro800List.Count != 0) { _xpro800List.Clear(); }
            if (_moduloList.Count != 0) { _moduloList.Clear(); }

            if (_multigateList.Count != 0) { _multigateList.Clear(); }

            if (_devicesForFirmwareUpdateList != null)
            {
                // Each device is copied into a type-specific object with AdoptDevice and added to
                // that type's list. A device whose type matches no branch appears only in the
                // firmware and devices grids bound above.
                foreach (var deviceInUse in _devicesForFirmwareUpdateList)
                {
                    if (ProV3DeviceClass.eDevType.ProV3_MONITOR == deviceInUse.DevType)
                    {
                        ProV3Mpro7Class deviceInUseTemp = new ProV3Mpro7Class();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.ProV3_MONITOR;
                        _monitorList.Add(deviceInUseTemp);

                        // Monitors, UMpro4 units and xPro800 units share the inside-units grid, so
                        // the last of these types processed decides which list the grid shows. For
                        // example, a monitor followed by a UMpro4 leaves the grid bound to
                        // _umproList.
                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_PANEL == deviceInUse.DevType)
                    {
                        ProV3PanelClass deviceInUseTemp = new ProV3PanelClass();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.ProV3_PANEL;
                        _panelList.Add(deviceInUseTemp);

                        // Classic panels, ZS panels and Modulo devices share the panel grid in
                        // both the panels view and the apartments list. As with the inside-units
                        // grid, the last type processed wins.
                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _panelList;

                        apartments.apartmentslist.dgdPanelContent.ItemsSource = null;
                        apartments.apartmentslist.dgdPanelContent.ItemsSource = _panelList;

                        // Finding a classic panel turns off the lock-code toggle. Nothing in this
                        // method turns it back on.
                        panels.panelsettings.tglLockCodeChange.IsEnabled = false;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_VIDEOSW == deviceInUse.DevType)
                    {
                        ProV3VideoSw2Mini deviceInUseTemp = new ProV3VideoSw2Mini();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.ProV3_VIDEOSW;
                        _videoSw2List.Add(deviceInUseTemp);

                        videoSW2.dgdVideoSW2Mini.ItemsSource = null;
                        videoSW2.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_60I_SC == deviceInUse.DevType)
                    {
                        ProV3IoMiniClass deviceInUseTemp = new ProV3IoMiniClass();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.ProV3_60I_SC;
                        _io60List.Add(deviceInUseTemp);

                        proIO.dgdProIOs.ItemsSource = null;
                        proIO.dgdProIOs.ItemsSource = _io60List;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_URMPRO4 == deviceInUse.DevType)
                    {
                        ProV3UMpro4Class deviceInUseTemp = new ProV3UMpro4Class();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.ProV3_URMPRO4;
                        _umproList.Add(deviceInUseTemp);

                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_PANEL_ZS == deviceInUse.DevType)
                    {
                        ProV3PanelZSClass deviceInUseTemp = new ProV3PanelZSClass();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = deviceInUse.DevType;
                        _panelZSList.Add(deviceInUseTemp);

                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _panelZSList;

                        apartments.apartmentslist.dgdPanelContent.ItemsSource = null;
                        apartments.apartmentslist.dgdPanelContent.ItemsSource = _panelZSList;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_MODULO == deviceInUse.DevType)
                    {
                        ProV3ModuloClass deviceInUseTemp = new ProV3ModuloClass();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = deviceInUse.DevType;
                        _moduloList.Add(deviceInUseTemp);

                        panels.dgdPanelContent.ItemsSource = null;
                        panels.dgdPanelContent.ItemsSource = _moduloList;

                        apartments.apartmentslist.dgdPanelContent.ItemsSource = null;
                        apartments.apartmentslist.dgdPanelContent.ItemsSource = _moduloList;
                    }
                    else if (ProV3DeviceClass.eDevType.ProV3_XPRO800 == deviceInUse.DevType || ProV3DeviceClass.eDevType.ProV3_XPROSWITCH == deviceInUse.DevType)
                    {
                        ProV3xPro800Class deviceInUseTemp = new ProV3xPro800Class();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = deviceInUse.DevType;
                        _xpro800List.Add(deviceInUseTemp);

                        insideUnits.dgdInsideUnits.ItemsSource = null;
                        insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
                    }
                    else if (ProV3DeviceClass.eDevType.MultiGate == deviceInUse.DevType)
                    {
                        ProV3MultigateClass deviceInUseTemp = new ProV3MultigateClass();
                        deviceInUseTemp.AdoptDevice(deviceInUse);
                        deviceInUseTemp.DevType = ProV3DeviceClass.eDevType.MultiGate;
                        _multigateList.Add(deviceInUseTemp);

                        multigate.dgdDevices.ItemsSource = null;
                        multigate.dgdDevices.ItemsSource = _multigateList;
                    }
                }
            }
            else
            {
                // With no search result, the message depends on the last USB status flags. If
                // neither flag is set, firmware search is turned off, ResetFTDI is called and
                // msgTitle1/msgMessage1 is shown. Otherwise msgTitle2/msgMessage2 is shown. In
                // both cases the progress dialog is closed first so it does not cover the message.
                if (!_lastCdnUsbStatus && !_lastProUsbStatus)
                {
                    if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }                  
                    software.btnSearchForFirmware.IsEnabled = false;                   
                    this.ResetFTDI();
                    await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle1"], (string)Resources["msgMessage1"]);
                }
                else
                {
                    if (ProgressAlert.IsOpen)  { await ProgressAlert.CloseAsync(); }

                    software.btnSearchForFirmware.IsEnabled = false;                  
                    await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle2"], (string)Resources["msgMessage2"]);
                }
            }

            // noDevice is checked after either branch. When it returns false, firmware search is
            // turned back on and the dashboard shows the multi-device label with the tick icon.
            if(!noDevice())
            {
                software.btnSearchForFirmware.IsEnabled = true;

                dashboard.lblDevice.Content = (string)Resources["lblMoreDevices"];
                dashboard.imgDeviceStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));

                
            }

            // The IsOpen check prevents a second close, because the no-device branches may already
            // have closed the dialog.
            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync();}
        }
        
        /// <summary>
        /// Unlocks _panelToEdit and reads one card from it, then looks for that cardID in every
        /// apartment's AssociatedCards. It returns null if the card is already assigned, after
        /// showing msgMessage16 with the owning apartment's number. Otherwise it returns the card
        /// it read. Both branches of the USB status check make the same two calls.
        /// </summary>
        public RfidCard GetCard()
        {
            RfidCard panelCard = new RfidCard();
            bool ownerfound = false;
            if (_lastCdnUsbStatus)
            {
                communicator.UnlockProV3Device(ref hwSender, (ProV3DeviceClass)_panelToEdit);
                panelCard = communicator.ReadCard(ref _panelToEdit, ref hwSender, ref hwChecker);
            }
            else
            {
                communicator.UnlockProV3Device(ref hwSender, (ProV3DeviceClass)_panelToEdit);
                panelCard = communicator.ReadCard(ref _panelToEdit, ref hwSender, ref hwChecker);
            }

            foreach (ApartmentEntry apt in _apartmentList)
            {
                // Only cardID is compared. The loop does not stop at a match, so a card listed
                // under two apartments produces two messages. ShowMessageAsync is not awaited, so
                // the method returns before the user dismisses the dialog.
                var search = apt.AssociatedCards.Find(result => result.cardID == panelCard.cardID);

                if (search != null)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle16"], (string)Resources["msgMessage16"] + apt.Number.ToString() + ".");
                    ownerfound = true;
                }
            }

            if (ownerfound)
            { return null; }
            else
            { return panelCard; }
        }

        /// <summary>
        /// Fills the caller's apartment in place through ref by calling ApartmentAnalyse with the
        /// isPanelZSConnected flag. Exceptions are logged and not rethrown, so the card count is
        /// still checked against whatever the analysis left. When no cards were found, a message
        /// naming the apartment number is shown without being awaited.
        /// </summary>
        public void GetCardsForApartment(ref ApartmentEntry apartmentToGetCards)
        {
            try
            {
                communicator.ApartmentAnalyse(ref apartmentToGetCards,ref _panelToEdit,ref hwSender,ref hwChecker, isPanelZSConnected);
            }
            catch(Exception ex)
            {
                this.SaveToLog(ex);
            }

            if(apartmentToGetCards.AssociatedCards.Count == 0)
            {
                DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle5"],(string)Resources["msgMessage5begin"] + " " + apartmentToGetCards.Number.ToString() + " " + (string)Resources["msgMessage5end"]);
                return;
            }
        }

        /// <summary>
        /// Shows a non-cancellable progress dialog and a wait cursor, runs GetCardsForButons on a
        /// worker thread, then closes the dialog and restores the cursor. GetCardsForButons never
        /// checks for cancellation, which is why the dialog has no cancel option.
        /// </summary>
        public async Task TaskGetCardsForButons()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ProgressAlert =await DialogManager.ShowProgressAsync(this, (string)FindResource("sendingMessage"), (string)FindResource("searchingApartments"),false);
            ProgressAlert.SetProgress(0);
            await Task.Run(() => GetCardsForButons()); 

            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }
            Mouse.OverrideCursor = null;
            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }
        }

        /// <summary>
        /// Does the same as TaskGetCardsForButons but makes the dialog cancellable (true), because
        /// GetAllCards checks ProgressAlert.IsCanceled after each apartment and stops early when it
        /// is set.
        /// </summary>
        public async Task TaskGetAllCards()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ProgressAlert =await DialogManager.ShowProgressAsync(this, (string)FindResource("sendingMessage"), (string)FindResource("searchingApartments"),true);
            ProgressAlert.SetProgress(0);  
            await Task.Run(() => GetAllCards());

            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }
            Mouse.OverrideCursor = null;

            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }                
        }

        /// <summary>
        /// Runs on a worker thread. It reads the selected panel through Dispatcher.Invoke because
        /// WPF controls may only be used from the thread that owns them. It then queries apartment
        /// numbers 0 to 1023 one at a time and finally rebinds the apartments grid on the UI
        /// thread.
        /// </summary>
        public void GetAllCards()
        {
            bool isPanelZS = false;
            Dispatcher.Invoke(() =>
            {
                var temp = apartments.apartmentslist.dgdPanelContent.SelectedItem;
                // The ZS flag is set only when the selected item's exact runtime type is
                // ProV3PanelZSClass. The item is then stored in _panelToEdit, which the
                // communicator calls below receive by ref.
                if (temp.GetType() == typeof(ProV3PanelZSClass))
                {
                    isPanelZS = true;
                }
                _panelToEdit =(ProV3PanelClass)temp;             
            });

            try
            {
                // timerBlock is set before the panel is accessed. It is cleared after the
                // try/catch, so it is also cleared when an exception was caught.
                timerBlock = true;
                // Apartment 0 is looked up first. An existing entry is removed and analysed again.
                // A missing one is created with the administration description and analysed before
                // being added.
                ApartmentEntry tempApartment = _apartmentList.Find(result => result.Number == 0);

                if (tempApartment == null)
                {
                    tempApartment = new ApartmentEntry();
                    tempApartment.Number = 0;
                    tempApartment.Description = (string)Resources["txtAdministrationApartment"];
                    communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                }
                else
                {
                    _apartmentList.Remove(tempApartment);

                }

                communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);

                _apartmentList.Add(tempApartment);

                // The list is emptied before the full scan, so entry 0 in the result comes from
                // the loop below and is described as txtApartmentString followed by 0.
                _apartmentList.Clear();
               // Every number from 0 to 1023 gets an entry, whether or not the panel returns cards
               // for it. Progress is apartmentNumber / 1024.0, so apartment 512 reports 0.5 and
               // the last iteration reports 1023/1024, just below full.
               for (int apartmentNumber = 0; apartmentNumber < 1024; apartmentNumber++)
                {
                    tempApartment = new ApartmentEntry();
                    tempApartment.Number = Convert.ToUInt16(apartmentNumber);
                    tempApartment.Description = (string)Resources["txtApartmentString"] + apartmentNumber.ToString();
                    communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);

                    _apartmentList.Add(tempApartment);
                    
                    
                    // Dispatcher.Invoke is synchronous, so the lambda reads the current value of
                    // the loop variable before the next iteration changes it.
                    Dispatcher.Invoke(() => {ProgressAlert.SetProgress(apartmentNumber / 1024.0);} );

                    // Cancellation is checked after each apartment has been stored. A cancelled
                    // scan therefore keeps the apartments read so far, and the final rebind still
                    // shows them.
                    if (ProgressAlert.IsCanceled)
                    { break; }
                }

                
             
            } 
            catch (Exception ex)
            {
                // On an exception, the UI thread closes the progress dialog, shows the partial
                // list and displays msgMessage19. Invoke with an async lambda returns at the first
                // await that has not finished, so SaveToLog and the final rebind can run before
                // the message is dismissed. The return only leaves the lambda.
                Dispatcher.Invoke(async() => {
                    if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync() ;}

                    apartments.apartmentslist.dgdApartments.ItemsSource = null;
                    apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
                    apartments.cntApartmentsContent.Content = apartments.apartmentslist;
                    await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle19"], (string)Resources["msgMessage19"]);
                    return;
                });


                SaveToLog(ex);
            }

            timerBlock = false;
            
            Dispatcher.Invoke(() =>
            {
                apartments.apartmentslist.dgdApartments.ItemsSource = null;
                apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
                apartments.cntApartmentsContent.Content = apartments.apartmentslist;
            });

        }
        /// <summary>
        /// Works like GetAllCards, but instead of scanning every number it reads apartment 0 and
        /// then one apartment for each entry in the panel's ButtonList. The list is cleared first,
        /// so the lookup for apartment 0 finds nothing and a new administration entry is created.
        /// </summary>
        public void GetCardsForButons()
        {
            bool isPanelZS = false;
            Dispatcher.Invoke(() =>
            {
                var temp = apartments.apartmentslist.dgdPanelContent.SelectedItem;
                if (temp.GetType() == typeof(ProV3PanelZSClass))
                {
                    isPanelZS = true;
                }
                _panelToEdit = (ProV3PanelClass)temp;
            });

            try
            {
                timerBlock = true;
                _apartmentList.Clear();
                ApartmentEntry tempApartment = _apartmentList.Find(result => result.Number == 0);

                if (tempApartment == null)
                {
                    tempApartment = new ApartmentEntry();
                    tempApartment.Number = 0;
                    tempApartment.Description = (string)Resources["txtAdministrationApartment"];
                    communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                }
                else
                {
                    _apartmentList.Remove(tempApartment);

                }

                communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);

                _apartmentList.Add(tempApartment);

                //Get Apartments and Cards
                foreach (ushort button in _panelToEdit.ButtonList)
                {
                    // A repeated button number reuses the existing entry: it is removed, analysed
                    // again and added back at the end. For example, a ButtonList of [5, 5] leaves
                    // one entry for apartment 5. A button numbered 0 matches the administration
                    // entry in the same way.
                    tempApartment = _apartmentList.Find(result => result.Number == button);

                    if (tempApartment == null)
                    {
                        tempApartment = new ApartmentEntry();
                        tempApartment.Number = button;
                        tempApartment.Description = (string)Resources["txtApartmentString"] + button.ToString();
                        communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);
                    }
                    else
                    {
                        _apartmentList.Remove(tempApartment);

                    }

                    communicator.ApartmentAnalyse(ref tempApartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS);

                    _apartmentList.Add(tempApartment);
                }

            }
            catch (Exception ex)
            {
                // The error message is shown without being awaited and then the exception is
                // logged. This path does not close the progress dialog; TaskGetCardsForButons
                // closes it after the worker returns.
                Dispatcher.Invoke(() =>
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle19"], (string)Resources["msgMessage19"]);
                    return;
                });


                SaveToLog(ex);
            }

            timerBlock = false;

            Dispatcher.Invoke(() =>
            {
                apartments.apartmentslist.dgdApartments.ItemsSource = null;
                apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
                apartments.cntApartmentsContent.Content = apartments.apartmentslist;
            });

        }


        /// <summary>
        /// async void, so callers can neither await it nor catch its exceptions. On a worker thread
        /// it saves to every UMpro4 unit first, and if any exist it forces isPanelZS to false, so
        /// the classic panel save also runs. Otherwise a ZS result saves to every ZS panel and
        /// Modulo device. isSuccess keeps only the result of the last save call, so after UMpro4
        /// saves it reflects the panel save.
        /// </summary>
        public async void WriteApartments(List<ApartmentEntry> apartmentsToWrite)
        {     
            Mouse.OverrideCursor = Cursors.Wait;
            ProgressAlert = await DialogManager.ShowProgressAsync(this, (string)FindResource("sendingMessage"), (string)FindResource("savingApartments"),true);
            ProgressAlert.SetProgress(0);

            bool isSuccess = false;
            bool isPanelZS = false;

            

           await Task.Run(async () => 
            {
              

               
                // The new instance is replaced at once by a reference to _panelToEdit. Passing the
                // local by ref lets GetIsPanelZS replace the local variable without reassigning
                // _panelToEdit.
                ProV3PanelClass tempPanel = new ProV3PanelClass();
                tempPanel = _panelToEdit;

                
                isPanelZS = communicator.GetIsPanelZS(ref tempPanel, ref hwSender, ref hwChecker);

                if( _umproList !=null && _umproList.Count > 0)
                {
                    isPanelZS = false;
                    foreach (ProV3UMpro4Class device in _umproList)
                    {
                        isSuccess = communicator.SaveProUAparments(apartmentsToWrite, device, ref hwSender);
                    }
                }
                
                if (isPanelZS)
                {                    
                    foreach(ProV3PanelZSClass device in _panelZSList)
                    {
                        isSuccess = communicator.SaveProZSApartments(apartmentsToWrite, device, ref hwSender); 
                    }

                    foreach (ProV3ModuloClass device in _moduloList)
                    {
                        isSuccess = communicator.SaveProZSApartments(apartmentsToWrite, device, ref hwSender);
                    }
                }
                else
                {
                    //Verifing to escape from the selected panel.
                    communicator.VerifyEscape(ref _panelToEdit, ref hwSender, ref hwChecker);

                    // When a panel is connected, the dialog's title and message change and it
                    // switches to indeterminate mode, so no progress fraction is shown during the
                    // panel save.
                    if (isPanelConnected == true)
                    {
                        ProgressAlert.SetTitle((string)FindResource("searchingTitle"));
                        ProgressAlert.SetMessage((string)FindResource("sendingMessage"));
                        ProgressAlert.SetIndeterminate();
                    }

                    isSuccess = communicator.SavePanelApartments(apartmentsToWrite, _panelToEdit, ref hwSender, ref hwChecker);   
                }
            });

            // timerBlock is cleared once the worker finishes, whichever save path ran.
            timerBlock = false;
            if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }
            Mouse.OverrideCursor = null;
           
            // Both outcomes use msgTitle6. Success shows msgMessage6 and failure shows
            // msgMessage6a.
            if (isSuccess)
            {
                await DialogManager.ShowMessageAsync(this,(string)Resources["msgTitle6"],(string)Resources["msgMessage6"]);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle6"], (string)Resources["msgMessage6a"]);
            }

            
        }

        /// <summary>
        /// Creates a blank entry and hosts an ApartmentsEdit control in new mode (true). It turns
        /// off the list actions and hides the back button until SaveApartment or CancelEdition
        /// restores them. The entry is not added to _apartmentList here; SaveApartment adds it when
        /// isNew is true.
        /// </summary>
        public void AddApartment()
        {
            _apartmentToEdit = new ApartmentEntry();

             ApartmentsEdit temp = new ApartmentsEdit(_apartmentToEdit, this.isPanelConnected, true);

            apartments.cntApartmentsContent.Content = temp;

            temp.lblSaveApartment.Text = (string)Resources["lblSaveApartmentAdd"];
            apartments.btnAddApartment.IsEnabled = false;
            apartments.btnEditApartment.IsEnabled = false;
            apartments.btnDeleteApartment.IsEnabled = false;
            apartments.btnLoadApartments.IsEnabled = false;
            apartments.btnSaveApartments.IsEnabled = false;
            apartments.btnCards.IsEnabled = false;
            apartments.btnReadAllCards.IsEnabled = false;
            apartments.btnReadCards.IsEnabled = false;
            btnNavigationBack.Visibility =Visibility.Hidden;
        }

        /// <summary>
        /// Looks up the entry by Number and passes the list's own instance, not the argument, to
        /// the edit control. SaveApartment with isNew false adds or replaces nothing and only
        /// rebinds. If no entry matches, Find returns null and that null is passed on. Exceptions
        /// are swallowed, so the buttons stay in whatever state they had reached.
        /// </summary>
        public void EditApartment(ApartmentEntry apartmentToEdit)
        {
            try
            {
                _apartmentToEdit = _apartmentList.Find(result => result.Number == apartmentToEdit.Number);

                ApartmentsEdit temp = new ApartmentsEdit(_apartmentToEdit,this.isPanelConnected,false);

               
                apartments.cntApartmentsContent.Content = temp;

                temp.lblSaveApartment.Text = (string)Resources["lblSaveApartmentUpdate"];
                apartments.btnAddApartment.IsEnabled = false;
                apartments.btnEditApartment.IsEnabled = false;
                apartments.btnDeleteApartment.IsEnabled = false;
                apartments.btnLoadApartments.IsEnabled = false;
                apartments.btnSaveApartments.IsEnabled = false;
                apartments.btnWriteCards.IsEnabled = false;
                apartments.btnCards.IsEnabled = false;
                apartments.btnReadAllCards.IsEnabled = false;
                apartments.btnReadCards.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds the entry only when isNew is true, then returns to the rebound list. Add, load and
        /// save are turned back on, and the two read buttons only when a panel is connected. Edit,
        /// delete, write-cards and cards are not turned back on here.
        /// </summary>
        public void SaveApartment(ApartmentEntry apartmentToSave,bool isNew)
        {
            if (isNew)
            {
                _apartmentList.Add(apartmentToSave);
            }


            apartments.apartmentslist.dgdApartments.ItemsSource = null;
            apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
            apartments.cntApartmentsContent.Content = apartments.apartmentslist;

            apartments.btnAddApartment.IsEnabled = true;
            apartments.btnLoadApartments.IsEnabled = true;
            apartments.btnSaveApartments.IsEnabled = true;
            if (isPanelConnected)
            {
                apartments.btnReadAllCards.IsEnabled = true;
                apartments.btnReadCards.IsEnabled = true;
            }

            btnNavigationBack.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns to the list without changing _apartmentList. Edit and delete are turned back on
        /// only when grid rows are still selected, and the read buttons only when a panel is
        /// connected.
        /// </summary>
        public void CancelEdition()
        {
            apartments.cntApartmentsContent.Content = apartments.apartmentslist;
            apartments.btnAddApartment.IsEnabled = true;
            if (apartments.apartmentslist.dgdApartments.SelectedItems.Count > 0)
            {
                apartments.btnEditApartment.IsEnabled = true;
                apartments.btnDeleteApartment.IsEnabled = true;
            }
            apartments.btnLoadApartments.IsEnabled = true;
            apartments.btnSaveApartments.IsEnabled = true;
            apartments.btnCards.IsEnabled = true;
            if (isPanelConnected)
            {
                apartments.btnReadAllCards.IsEnabled = true;
                apartments.btnReadCards.IsEnabled = true;
            }
            btnNavigationBack.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// async void. It asks for confirmation with OK/Cancel texts from the resources and only
        /// acts on the affirmative answer. List.Remove ignores entries that are not in the list, so
        /// passing stale items is harmless. After the grid is rebound, the buttons that act on a
        /// selection are turned off.
        /// </summary>
        public async void DeleteApartments(List<ApartmentEntry> apartmentsToDelete)
        {
            var resultDialog = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = (string)Resources["btnInputOk"],
                NegativeButtonText = (string)Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = false
            };
           
            var result = await  DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle11"], (string)Resources["msgMessage11"],MessageDialogStyle.AffirmativeAndNegative,resultDialog);
            if (result == MessageDialogResult.Affirmative)
            {
                foreach (var apt in apartmentsToDelete)
                {
                    _apartmentList.Remove(apt);
                }
                apartments.apartmentslist.dgdApartments.ItemsSource = null;
                apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;

                apartments.btnEditApartment.IsEnabled = false;
                apartments.btnDeleteApartment.IsEnabled = false;
                apartments.btnWriteCards.IsEnabled = false;
            }       
        }
    }
}
