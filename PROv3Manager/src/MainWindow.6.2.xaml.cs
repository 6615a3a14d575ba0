/*
 * Keeps two views of each device family in step, and runs the main window's firmware update and
 * device polling. The Add<Type> methods turn the live device lists into editable entry lists and
 * give each entry a password parsed from a settings text box. The <Type>Add methods do the reverse
 * and rebuild the device lists from those entries; DevicesAdd pairs that rebuild with rebinding
 * the inside-units grid. Firmware work runs in stages: LoadUpdateFromFile opens a file into
 * firmwareUpdater, GetDevicesForFirmwareUpdate searches for connected devices, and
 * SendFirmwareWithProgress pushes the file while a polling loop feeds a progress dialog. Two timer
 * handlers track USB adapter changes and re-examine unlocked devices, clearing FlagUnlock when an
 * examination fails; setInsideUnitSettings reads that flag before it opens a device for editing.
 */
namespace PROv3Manager {
    
    
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {
        
        /// <summary>
        /// Rebuilds _monitorEntrys from _monitorList, creating one MonitorEntry per monitor.
        /// </summary>
        public void AddMonitor() {
            // Entries are collected in a local list and copied into _monitorEntrys only at the
            // end, so if a password parse throws partway through, _monitorEntrys keeps its
            // previous contents.
            System.Collections.Generic.List<PROv3Libraries.MonitorEntry> newEntrys = new System.Collections.Generic.List<PROv3Libraries.MonitorEntry>();
            
            foreach (PROv3Libraries.ProV3Mpro7Class mpro in _monitorList) {
                PROv3Libraries.MonitorEntry item = new PROv3Libraries.MonitorEntry(mpro);
                string passwordString = this.insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
                // Convert.ToUInt16 accepts only decimal text in 0..65535. For example, "1234"
                // gives 1234, "" throws FormatException and "70000" throws OverflowException. The
                // same text box is read on every pass, so every entry gets the same password.
                item.Password = System.Convert.ToUInt16(passwordString);
                newEntrys.Add(item);
            }
            
            _monitorEntrys.Clear();
            foreach (PROv3Libraries.MonitorEntry item in newEntrys) {
                _monitorEntrys.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds _xpro800Entrys from _xpro800List, creating one XPro800Entry per device.
        /// </summary>
        public void AddXPro800() {
            // The target list is cleared before the loop, so an exception from the password parse
            // leaves it holding only the entries added so far.
            _xpro800Entrys.Clear();
            foreach (PROv3Libraries.ProV3xPro800Class xpro800 in _xpro800List) {
                PROv3Libraries.XPro800Entry item = new PROv3Libraries.XPro800Entry(xpro800);
                // The xPro800 entries read the password box of the inside-units settings panel,
                // the same box AddMonitor and AddUMPRO read.
                string passwordString = this.insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
                item.Password = System.Convert.ToUInt16(passwordString);
                _xpro800Entrys.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds _videoSw2Entrys from _videoSw2List, one VideoSW2Entry per switch.
        /// </summary>
        public void AddVideoSW2() {
            _videoSw2Entrys.Clear();
            
            foreach (PROv3Libraries.ProV3VideoSw2Mini videoSW2 in _videoSw2List) {
                PROv3Libraries.VideoSW2Entry item = new PROv3Libraries.VideoSW2Entry(videoSW2);
                // Video switch entries take their password from the video switch settings panel.
                string passwordString = this.videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text;
                item.Password = System.Convert.ToUInt16(passwordString);
                _videoSw2Entrys.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds _io60Entry from _io60List, one IO60Entry per device.
        /// </summary>
        public void AddIO60() {
            _io60Entry.Clear();
            
            foreach (PROv3Libraries.ProV3IoMiniClass io60 in _io60List) {
                PROv3Libraries.IO60Entry item = new PROv3Libraries.IO60Entry(io60);
                // IO60 entries take their password from the proIO settings panel.
                string passwordString = this.proIO.proIOSettings.txtNewAdministratorPassword.Text;
                item.Password = System.Convert.ToUInt16(passwordString);
                _io60Entry.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds _panelEntrys from _panelList, one PanelEntry per panel.
        /// </summary>
        public void AddPanel() {
            _panelEntrys.Clear();
            
            foreach (PROv3Libraries.ProV3PanelClass panel in _panelList) {
                PROv3Libraries.PanelEntry item = new PROv3Libraries.PanelEntry(panel);
                // Panel entries take their password from the panels settings panel.
                string passwordString = this.panels.panelsettings.txtNewAdministratorPassword.Text;
                item.Password = System.Convert.ToUInt16(passwordString);
                _panelEntrys.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds _umproEntrys from _umproList, one umproEntry per device.
        /// </summary>
        public void AddUMPRO() {
            _umproEntrys.Clear();
            
            foreach (PROv3Libraries.ProV3UMpro4Class umpro in _umproList) {
                PROv3Libraries.umproEntry item = new PROv3Libraries.umproEntry(umpro);
                string passwordString = this.insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
                item.Password = System.Convert.ToUInt16(passwordString);
                _umproEntrys.Add(item);
            }
        }
        
        /// <summary>
        /// Rebuilds the device list for one inside-unit type from its entries, points the
        /// inside-units grid at that list, and loads the first row into the settings panel. Only
        /// MONITOR, UMPRO, XPRO800 and XPRO800_PASSIVE are matched, and both xPro800 values share
        /// one list. For any other type neither switch matches, so the grid keeps its current
        /// source but is still refreshed and read.
        /// </summary>
        public void DevicesAdd(PROv3Libraries.ProV3DeviceClass.eDevType devType) {
            switch (devType)
            {
                case PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR:
                    MonitorAdd();
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.UMPRO:
                    UMPROAdd();
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800:
                case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800_PASSIVE:
                    XPro800Add();
                    break;
            }
            
            // The grid is rebound after the rebuild, and the rebuild refills the list instance the
            // grid shows.
            switch (devType)
            {
                case PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR:
                    insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.UMPRO:
                    insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800:
                case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800_PASSIVE:
                    insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
                    break;
            }
            
            // Refresh makes the grid re-read its list, because the list's contents were replaced
            // while its instance stayed the same.
            insideUnits.dgdInsideUnits.Items.Refresh();
            
            // The first grid row is passed by reference to setData, so the settings panel opens on
            // the first device of the rebuilt list.
            object temp = insideUnits.dgdInsideUnits.Items.GetItemAt(0);
            insideUnits.insideUnitsSettings.setData(ref temp);
        }
        
        /// <summary>
        /// Creates one ProV3Mpro7Class per MonitorEntry and copies the entry's settings across. The
        /// previous objects are removed from the list, so a field still holding one of them, such
        /// as _monitorToEdit, keeps pointing at the old instance.
        /// </summary>
        public void MonitorAdd() {
            _monitorList.Clear();
            foreach (PROv3Libraries.MonitorEntry item in _monitorEntrys) {
                PROv3Libraries.ProV3Mpro7Class mpro7 = new PROv3Libraries.ProV3Mpro7Class();
               
                mpro7.Address = item.Address;
                mpro7.Brightness = item.Brightness;
                mpro7.ModeConfigFromDpsw1 = item.ConfigFromDpsw;
                mpro7.Color = item.Color;
                mpro7.ConversationVolume = item.ConversationVolume;
                mpro7.IntercomAddress = item.IntercomAddress;
                mpro7.IntercomNew = item.IntercomNew;
                mpro7.MAC = item.MAC;
                mpro7.RingGlobalType = item.RingGlobalType;
                mpro7.RingingVolume = item.RingingVolume;
                mpro7.RingIntercomType = item.RingIntercomType;
                mpro7.AbilityToAutoOpening = item.AbilityToAutoOpening;
                mpro7.AbilityToPreview = item.AbilityToPreview;
                mpro7.EnableAutoOpening = item.EnableAutoOpening;
                mpro7.EnablePreview = item.EnablePreview;
                mpro7.EnableAutoCallEnd = item.EnableAutoCallEnd;
                // Rebuilt monitors start unlocked, so tmrRefreshConnectedDevice_Tick examines them
                // on its next tick.
                mpro7.FlagUnlock = true;
                mpro7.DevType = PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR;
                
                _monitorList.Add(mpro7);
            }
        }
        
        /// <summary>
        /// Rebuilds _videoSw2List from _videoSw2Entrys, one ProV3VideoSw2Mini per entry.
        /// </summary>
        public void VideoSW2Add() {
            _videoSw2List.Clear();
            foreach (PROv3Libraries.VideoSW2Entry item in _videoSw2Entrys) {
                PROv3Libraries.ProV3VideoSw2Mini videoSw2mini = new PROv3Libraries.ProV3VideoSw2Mini();
                
                videoSw2mini.AddressGlobal = item.GlobalAddress;
                videoSw2mini.ModeConfigFromDpsw1 = item.ConfigFromDpsw;
                videoSw2mini.SwitchNumber = item.SwitchNumber;
                videoSw2mini.MAC = item.MAC;
                // This password was set on the entry by AddVideoSW2, from the video switch
                // settings box.
                videoSw2mini.Password = item.Password;
                
                _videoSw2List.Add(videoSw2mini);
            }
        }
        
        /// <summary>
        /// Rebuilds _io60List from _io60Entry, one ProV3IoMiniClass per entry.
        /// </summary>
        public void IO60Add() {
            _io60List.Clear();
            foreach (PROv3Libraries.IO60Entry item in _io60Entry) {
                PROv3Libraries.ProV3IoMiniClass ioMini = new PROv3Libraries.ProV3IoMiniClass();
                
                ioMini.AddressGlobal = item.GlobalAddress;
                ioMini.AddressIntercom = item.IntercomAddress;
                ioMini.ModeConfigFromDpsw1 = item.ConfigFromDpsw;
                ioMini.ModeOutputMode1 = item.ModeOutputMode;
                ioMini.ModeOutputStable1 = item.ModeOutputStable;
                ioMini.ModeOutputWithElock1 = item.ModeOutputWithElock;
                ioMini.MonostableTime = item.MonostableTime;
                ioMini.RelayKeppOffSynchronous = item.RelayKeepOffSynchronous;
                ioMini.MAC = item.MAC;
                ioMini.Password = item.Password;
                
                _io60List.Add(ioMini);
            }
        }
        
        /// <summary>
        /// Rebuilds _panelList from _panelEntrys, one ProV3PanelClass per entry.
        /// </summary>
        public void PanelAdd() {
            _panelList.Clear();
            foreach (PROv3Libraries.PanelEntry item in _panelEntrys) {
                PROv3Libraries.ProV3PanelClass panel = new PROv3Libraries.ProV3PanelClass();
                
                panel.ButtonList = item.ButtonList;
                panel.ElockTime = item.ElockTime;
                panel.ElockType = item.ElockType;
                panel.InputDelay = item.InputDelay;
                panel.MAC = item.MAC;
                panel.Password = item.Password;
                panel.RingTimeout = item.RingTimeout;
                panel.TalkTimeout = item.TalkTimeout;
                panel.ResetDisabled = item.ResetDisabled;
                
                _panelList.Add(panel);
                // _panelToEdit is overwritten on each pass, so it ends as the last rebuilt panel;
                // with no entries it keeps its previous value.
                _panelToEdit = panel;
            }
        }
        
        /// <summary>
        /// Rebuilds _umproList from _umproEntrys, one ProV3UMpro4Class per entry.
        /// </summary>
        public void UMPROAdd() {
            _umproList.Clear();
            foreach (PROv3Libraries.umproEntry item in _umproEntrys) {
                PROv3Libraries.ProV3UMpro4Class umpro = new PROv3Libraries.ProV3UMpro4Class();
              
                umpro.Address = item.Address;
                umpro.IntercomAddress = item.IntercomAddress;
                umpro.ModeConfigFromDpsw1 = item.ConfigFromDpsw;
                umpro.IntercomNew = item.IntercomNew;
                umpro.MAC = item.MAC;
                umpro.RingGlobalType = item.RingGlobalType;
                umpro.RingIntercomType = item.RingIntercomType;
                umpro.AbilityToAutoOpening = item.AbilityToAutoOpening;
                umpro.AbilityToPreview = item.AbilityToPreview;
                umpro.EnableAutoOpening = item.EnableAutoOpening;
                umpro.EnablePreview = item.EnablePreview;
                umpro.EnableAutoCallEnd = item.EnableAutoCallEnd;
                // As with monitors, rebuilt UMPRO units start unlocked so the refresh timer
                // examines them.
                umpro.FlagUnlock = true;
                umpro.DevType = PROv3Libraries.ProV3DeviceClass.eDevType.UMPRO;
                
                _umproList.Add(umpro);
            }
        }
        
        /// <summary>
        /// Rebuilds _xpro800List from _xpro800Entrys, one ProV3xPro800Class per entry.
        /// </summary>
        public void XPro800Add() {
            _xpro800List.Clear();
            foreach (PROv3Libraries.XPro800Entry item in _xpro800Entrys) {
                PROv3Libraries.ProV3xPro800Class xpro = new PROv3Libraries.ProV3xPro800Class();
                xpro.Address = item.Address;
                xpro.Brightness = item.Brightness;
                xpro.Color = item.Color;
                xpro.ConversationVolume = item.ConversationVolume;
                xpro.IntercomAddress = item.IntercomAddress;
                xpro.IntercomNew = item.IntercomNew;
                xpro.MAC = item.MAC;
                xpro.RingGlobalType = item.RingGlobalType;
                xpro.RingingVolume = item.RingingVolume;
                xpro.RingIntercomType = item.RingIntercomType;
                xpro.ActiveF2Time = item.ActiveF2Time;
                xpro.IntercomRingingAddress = item.IntercomRingingAddress;
                xpro.Password = item.Password;
                xpro.ModeConfigFromDpsw1 = item.ConfigFromDpsw;
                xpro.AbilityToAutoOpening = item.AbilityToAutoOpening;
                xpro.AbilityToPreview = item.AbilityToPreview;
                xpro.EnableAutoOpening = item.EnableAutoOpening;
                xpro.EnablePreview = item.EnablePreview;
                xpro.EnableAutoCallEnd = item.EnableAutoCallEnd;
                xpro.FlagUnlock = true;
                // DevType comes from the type the inside-units settings panel currently reports,
                // so every xPro800 rebuilt in this call gets that same type.
                xpro.DevType = insideUnits.insideUnitsSettings.actualDevTypeInterface;
                
                _xpro800List.Add(xpro);
            }
        }
        
        /// <summary>
        /// Searches for connected devices on a background thread while a wait cursor and a progress
        /// dialog are shown. It then binds the result to the software and devices grids and reports
        /// the outcome. The result is kept in _devicesForFirmwareUpdateList, which noDevice reads.
        /// </summary>
        public async System.Threading.Tasks.Task GetDevicesForFirmwareUpdate() {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            ProgressAlert = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(this, ((string)(this.FindResource("sendingMessage"))), ((string)(this.FindResource("searchingTitle"))));
            ProgressAlert.SetProgress(0);
            
            try {
                // SearchConnected runs off the UI thread so the progress dialog stays responsive;
                // the field is assigned on that thread before the await resumes.
                await System.Threading.Tasks.Task.Run(delegate () {
                            return _devicesForFirmwareUpdateList = SearchConnected();
                        });
            } catch (System.Exception ex) {
                SaveToLog(ex);
            }
            
            if (ProgressAlert.IsOpen) {
                await ProgressAlert.CloseAsync();
            }
            
            // Setting ItemsSource to null first forces the grid to rebind even when the field
            // still holds the same list instance.
            software.dgdDevicesForUpdate.ItemsSource = null;
            software.dgdDevicesForUpdate.ItemsSource = _devicesForFirmwareUpdateList;
            
            devices.dgdDevices.ItemsSource = null;
            devices.dgdDevices.ItemsSource = _devicesForFirmwareUpdateList;
            
            System.Windows.Input.Mouse.OverrideCursor = null;
            
            // There are three outcomes. With no adapter and no list, msgTitle1/msgMessage1 is
            // shown. With an adapter present but no list, msgTitle2/msgMessage2 is shown. A
            // non-empty list enables the search button. An empty but non-null list matches no
            // branch, so the button and the dashboard keep their state.
            if ((!_lastCdnUsbStatus 
                        && !_lastProUsbStatus 
                        && _devicesForFirmwareUpdateList == null)) {
                // this.Resources looks only in the window's own dictionary, unlike the
                // FindResource calls above, which also search application resources.
                await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.Resources["msgTitle1"])), ((string)(this.Resources["msgMessage1"])));
                software.btnSearchForFirmware.IsEnabled = false;
            } else if (_devicesForFirmwareUpdateList == null) {
                software.btnSearchForFirmware.IsEnabled = false;
                await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.Resources["msgTitle2"])), ((string)(this.Resources["msgMessage2"])));
            } else if ((noDevice() == false)) {
                software.btnSearchForFirmware.IsEnabled = true;
                
                // The "more devices" label is set only while the Pro USB adapter is connected.
                if (_lastProUsbStatus) {
                    dashboard.lblDevice.Content = this.Resources["lblMoreDevices"];
                }
                
                dashboard.imgDeviceStatus.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Resources/if_Tick_Mark_Circle_1398913.png", System.UriKind.Relative));
            }
        }
        
        /// <summary>
        /// Shows a progress dialog, runs FirmwareSendingProcess on a worker thread and reports
        /// success or failure. ProgressAlert must be assigned before the worker starts, because the
        /// worker writes progress into it. Any exception from the send, including one rethrown by
        /// the inner task's Wait, ends in the error dialog; it is not logged.
        /// </summary>
        public async System.Threading.Tasks.Task SendFirmwareWithProgress() {
            ProgressAlert = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(this, ((string)(this.FindResource("sendingMessage"))), ((string)(this.FindResource("sendingTitle"))));
            ProgressAlert.SetProgress(0);
            
            try {
                await System.Threading.Tasks.Task.Run(() => { FirmwareSendingProcess(); });
                
                if (ProgressAlert.IsOpen) {
                    await ProgressAlert.CloseAsync();
                }
                
                await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.FindResource("sendingFinished"))), ((string)(this.FindResource("sendingSuccess"))));
            }
            catch {
                if (ProgressAlert.IsOpen) {
                    await ProgressAlert.CloseAsync();
                }
                
                await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.FindResource("sendingError"))), ((string)(this.FindResource("sendingErrorMessage"))));
            }
        }
        
        /// <summary>
        /// Opens the tunnel when needed, starts the firmware load on a second task and polls its
        /// progress every 500 ms until that task completes. The ratio is sent blocks divided by
        /// blocks in the file; for example, 250 of 1000 gives 0.25. The final Wait rethrows any
        /// exception from the load, wrapped in an AggregateException, so the caller's catch handles
        /// it.
        /// </summary>
        private void FirmwareSendingProcess() {
            double ratio = 0;
            
            // The tunnel is opened only when the Pro USB ST adapter is connected and hwSender
            // reports the tunnel as not open. hwSender is passed by ref, so the call can change
            // what the field refers to.
            if ((_lastProUsbSTStatus && hwSender.tunnelOpened == false)) {
                communicator.OpenTunnel(ref hwSender);
            }
            
            System.Threading.Tasks.Task thread = System.Threading.Tasks.Task.Run(new System.Action(this.FirmwareSendingThread));
            
            // Progress counters are read while the other task updates them, so the shown ratio can
            // trail the real count by up to one poll.
            while (!thread.IsCompleted) {
                ratio = (System.Convert.ToDouble(firmwareUpdater.numberOfSendedBlocks)
                            / System.Convert.ToDouble(firmwareUpdater.numberOfBlocksInFile));
                ProgressAlert.SetProgress(ratio);
                System.Threading.Thread.Sleep(500);
            }
            thread.Wait();
        }
        
        /// <summary>
        /// Loads the firmware through communicator, then runs the same adapter-and-tunnel test used
        /// before opening and closes the tunnel if it holds. The test is evaluated after the load,
        /// against hwSender as the load left it.
        /// </summary>
        private void FirmwareSendingThread() {
            firmwareUpdater.LoadFirmwareToDevice(communicator, ref hwSender);
            
            if ((_lastProUsbSTStatus && (hwSender.tunnelOpened == false))) {
                communicator.CloseTunnel(ref hwSender);
            }
        }
        
        /// <summary>
        /// Lets the user pick a .bin firmware file. If firmwareUpdater opens it, the device type
        /// and version it carries are shown and sending is enabled. A cancelled dialog and a file
        /// that fails to open both reset the labels and disable the send button, so sending always
        /// needs a file that opened.
        /// </summary>
        public void LoadUpdateFromFile() {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".bin";
            openFileDialog.Filter = ((string)(this.FindResource("filetypeBinFilter")));
            
            bool? result = openFileDialog.ShowDialog();
            
            if ((result == true)) {
                string patch = openFileDialog.FileName;
                if (firmwareUpdater.OpenFile(patch)) {
                    software.lblSoftwareDeviceFromFile.Content = PROv3Libraries.ProV3DeviceClass.GetDevName(firmwareUpdater.supportedDevType);
                    software.lblSoftwareVersionFromFile.Content = firmwareUpdater.versionText;
                    software.btnSendFirmware.IsEnabled = true;
                }
                else {
                    software.lblSoftwareDeviceFromFile.Content = "n/a";
                    software.lblSoftwareVersionFromFile.Content = "n/a";
                    software.btnSendFirmware.IsEnabled = false;
                }
            }
            else {
                software.lblSoftwareDeviceFromFile.Content = "n/a";
                software.lblSoftwareVersionFromFile.Content = "n/a";
                software.btnSendFirmware.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Compares each adapter status with the last one seen. On any change, connect or
        /// disconnect, it stores the new status, selects that adapter as hwSender's transceiver and
        /// refreshes the communication tabs. The checks run in the order Pro USB, CDN, Pro USB ST,
        /// so when several change in one tick the last changed one decides the transceiver; Pro USB
        /// and Pro USB ST changing together leaves SELVEDEX_DEV_PRO_USB_ST.
        /// </summary>
        private void usbCheckingTimer_Tick(object sender, System.EventArgs e) {
            if ((hwChecker.GetProUsbStatus != _lastProUsbStatus)) {
                _lastProUsbStatus = hwChecker.GetProUsbStatus;
                hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.SELVEDEX_DEV_PRO_USB7;
                UpdateComunicationTabstrip();
            }
            if ((hwChecker.GetCdnUsbStatus != _lastCdnUsbStatus)) {
                _lastCdnUsbStatus = hwChecker.GetCdnUsbStatus;
                hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.SELVEDEX_DEV_MINIPRO;
                UpdateComunicationTabstrip();
            }
            if ((hwChecker.GetProUsbSTStatus != _lastProUsbSTStatus)) {
                _lastProUsbSTStatus = hwChecker.GetProUsbSTStatus;
                hwSender.Transciver = HardwareCommunicator.HardwareCommunicatorClass.eSelvedexDev.SELVEDEX_DEV_PRO_USB_ST;
                // The Pro USB ST firmware version is queried on every change of its status,
                // including when it goes from connected to disconnected.
                proUsbStFrimwareVersion = communicator.GetProUsbSTFirmwareVersion(ref hwSender);
                UpdateComunicationTabstrip();
            }
        }
        
        /// <summary>
        /// For each device family flagged as connected, passes every device in that family's list
        /// to timerExamine. Families not flagged as connected are skipped, even if their lists hold
        /// devices.
        /// </summary>
        private void tmrRefreshConnectedDevice_Tick(object sender, System.EventArgs e) {
            if (isPanelConnected) {
                foreach (PROv3Libraries.ProV3PanelClass item in _panelList) {
                    timerExamine(item);
                }
            }
            
            if (isMonitorConnected) {
                foreach (PROv3Libraries.ProV3Mpro7Class item in _monitorList) {
                    timerExamine(item);
                }
            }
            
            if (isIO60Connected) {
                foreach (PROv3Libraries.ProV3IoMiniClass item in _io60List) {
                    timerExamine(item);
                }
            }
            
            if (isVideoSWConnected) {
                foreach (PROv3Libraries.ProV3VideoSw2Mini item in _videoSw2List) {
                    timerExamine(item);
                }
            }
            
            if (isUmproConnected) {
                foreach (PROv3Libraries.ProV3UMpro4Class item in _umproList) {
                    timerExamine(item);
                }
            }
            
            if (isxpro800Connected) {
                foreach (PROv3Libraries.ProV3xPro800Class item in _xpro800List) {
                    timerExamine(item);
                }
            }
            
            if (isPanelZSConnected) {
                foreach (PROv3Libraries.ProV3PanelZSClass item in _panelZSList) {
                    timerExamine(item);
                }
            }
            
            if (isModuloConnected) {
                foreach (PROv3Libraries.ProV3ModuloClass item in _moduloList) {
                    timerExamine(item);
                }
            }
        }
        
        /// <summary>
        /// Examines one device only while it is unlocked and timerBlock is clear. A non-success
        /// result clears FlagUnlock, so later ticks skip the device until something sets the flag
        /// again, as the monitor, UMPRO and xPro800 rebuilds do for the objects they create. An
        /// exception is logged and leaves the flag unchanged.
        /// </summary>
        private void timerExamine(PROv3Libraries.ProV3DeviceClass dev) {
            if ((dev.FlagUnlock == true)) {
                if (timerBlock) {
                    return;
                }
                
                try {
                    if ((PROv3Libraries.CommunicationClass.eCommExaminationStatus.COMM_EXAM_SUCCESS != communicator.TimerExamine(ref hwSender, dev))) {
                        dev.FlagUnlock = false;
                    }
                }
                catch (System.Exception ex) {
                    SaveToLog(ex);
                }
            }
        }
        
        // Metoda overuje prazdnou promennou _devicesForFirmwareUpdateList
        public bool noDevice() {
            
            // Returns true for a null list and for an empty one; false comes only from a list with
            // at least one element.
            if (_devicesForFirmwareUpdateList == null)
            {
                return true;
            }
            else if (_devicesForFirmwareUpdateList.Count != 0)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Opens a device for editing in the inside-units panel. It decides whether the device is
        /// unlocked, examines it, binds the grid to its family's list, records it as the edit
        /// target, loads it into the settings panel and selects its row by MAC. Any exception, such
        /// as a failed cast or an unparsable version string, is swallowed, and the remaining steps
        /// are skipped.
        /// </summary>
        public void setInsideUnitSettings(object device) {
            try {
                PROv3Libraries.ProV3DeviceClass devToEdit = ((PROv3Libraries.ProV3DeviceClass)(device));
                devToEdit.AdoptDevice(devToEdit);
                bool unlocked;
                // Monitors below firmware 3.0.7 count as unlocked whatever FlagUnlock says. For
                // example, "3.0.6" passes outright, while "3.0.7" and "3.1" depend on the flag.
                // Other types rely on FlagUnlock alone.
                if ((devToEdit.DevType == PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR)) {
                    System.Version devVersion = System.Version.Parse(devToEdit.SoftVerString);
                    System.Version requiredVersion = System.Version.Parse("3.0.7");
                    if (devVersion < requiredVersion) {
                        unlocked = true;
                    }
                    else if ((device as PROv3Libraries.ProV3Mpro7Class).FlagUnlock) {
                        unlocked = true;
                    }
                    else {
                        unlocked = false;
                    }
                }
                else {
                    if (devToEdit.FlagUnlock)
                    {
                        unlocked = true;
                    }
                    else
                    {
                        unlocked = false;
                    }
                }
                
                if (unlocked) {
                    // exam starts as COMM_EXAM_FAILED, so a type missing from the switch below
                    // counts as a failed examination.
                    PROv3Libraries.CommunicationClass.eCommExaminationStatus exam = PROv3Libraries.CommunicationClass.eCommExaminationStatus.COMM_EXAM_FAILED;
                    switch (devToEdit.DevType)
                    {
                        case PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR:
                            var monitorToGo = (PROv3Libraries.ProV3Mpro7Class)device;
                            exam = communicator.ExamineProV3Device(ref hwSender, ref monitorToGo);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800_PASSIVE:
                            var xproToGo = (PROv3Libraries.ProV3xPro800Class)device;
                            exam = communicator.ExamineProV3Device(ref hwSender, ref xproToGo);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.UMPRO:
                            var umproToGo = (PROv3Libraries.ProV3UMpro4Class)device;
                            exam = communicator.ExamineProV3Device(ref hwSender, ref umproToGo);
                            break;
                    }
                    if ((PROv3Libraries.CommunicationClass.eCommExaminationStatus.COMM_EXAM_SUCCESS != exam)) {
                        try {
                            // Neither dialog call is awaited: the close and the error message are
                            // started, and the method returns without binding the device. If
                            // either call throws, the empty catch lets execution continue with the
                            // steps below.
                            if (this.ProgressAlert.IsOpen)
                            {
                                this.ProgressAlert.CloseAsync();
                            }
                            
                            MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.Resources["msgExamineDeviceErrorTitle"])), ((string)(this.Resources["msgExamineDeviceError"])));
                            return;
                        } catch {}
                    }
                    if (devToEdit.DevType == PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR) {
                        var devVersion = System.Version.Parse(devToEdit.SoftVerString);
                        var Requiredv3037 = System.Version.Parse("3.0.7");
                        // After a successful examination, a monitor below 3.0.7 is marked unlocked
                        // so the refresh timer examines it as well.
                        if (devVersion < Requiredv3037) {
                            devToEdit.FlagUnlock = true;
                        }
                    }
                    
                    // Clearing ItemsSource first makes the grid rebind even when the same list is
                    // assigned again.
                    insideUnits.dgdInsideUnits.ItemsSource = null;
                    switch (devToEdit.DevType)
                    {
                        case PROv3Libraries.ProV3DeviceClass.eDevType.MONITOR:
                            insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                            // The edit target is the object that was passed in. MonitorAdd,
                            // UMPROAdd and XPro800Add later put new objects in the lists, and this
                            // reference stays on the old one.
                            _monitorToEdit = (PROv3Libraries.ProV3Mpro7Class)device;
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.UMPRO:
                            insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                            _umproToEdit = (PROv3Libraries.ProV3UMpro4Class)device;
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.XPRO800_PASSIVE:
                            insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
                            _xpro800ToEdit = (PROv3Libraries.ProV3xPro800Class)device;
                            break;
                    }
                    
                    // device is passed by ref, so setData can reassign it; the row search below
                    // matches by devToEdit's MAC either way.
                    insideUnits.insideUnitsSettings.setData(ref device);
                    
                    // Rows are matched by MacString, not by reference, so the row is found even
                    // when the grid shows a rebuilt object for the same device. Only the first
                    // match is selected.
                    for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                    {
                        var temp = insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                        var item = ((PROv3Libraries.ProV3DeviceClass)(temp));
                        if ((item.MacString == devToEdit.MacString))
                        {
                            // Dispatcher.Invoke runs the selection and scroll on the UI thread,
                            // and runs them directly when already on it.
                            this.Dispatcher.Invoke(new System.Action(() => {
                                        insideUnits.dgdInsideUnits.SelectedItem = item;
                                        insideUnits.dgdInsideUnits.ScrollIntoView(item);
                                    }));
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Examines the device held in _ioMiniToEdit, which replaces the argument's value before
        /// use. On success it binds that device to the proIO settings panel and refreshes the proIO
        /// grid. A failed examination shows the error dialog without awaiting it, and any
        /// exception, such as a null _ioMiniToEdit, is swallowed.
        /// </summary>
        public void setProIOSettings(PROv3Libraries.ProV3IoMiniClass proIOToEdit) {
            try {
                proIOToEdit = _ioMiniToEdit;
                proIOToEdit.AdoptDevice(proIOToEdit);
                    var exam = communicator.ExamineProV3Device(ref hwSender, ref proIOToEdit);
                    if ((PROv3Libraries.CommunicationClass.eCommExaminationStatus.COMM_EXAM_SUCCESS != exam)) {
                        try {
                            if (this.ProgressAlert.IsOpen)
                            {
                                this.ProgressAlert.CloseAsync();
                            }
                            
                            MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, ((string)(this.Resources["msgExamineDeviceErrorTitle"])), ((string)(this.Resources["msgExamineDeviceError"])));
                        } catch {}
                    } else {
                        // DataContext is cleared first so the bindings refresh even when the same
                        // device object is assigned again.
                        proIO.proIOSettings.DataContext = null;
                        proIO.proIOSettings.DataContext = proIOToEdit;
                        proIO.proIOSettings.setData(proIOToEdit);
                        proIO.dgdProIOs.Items.Refresh();
                    }
            }
            catch
            {
            }
        }
    }
}
