/*
 * Finds the device the user picked among the detected ProV3 devices, unlocks it through the
 * communicator and loads it into the matching grid and settings view. SelectAndReadDevice opens a
 * progress dialog. When the CDN USB link is up and nothing was detected, it forces a search
 * through SearchConnected, then takes the device from the SelectDevice window or from the selected
 * row of the devices grid. After the dashboard icon and label are set, one branch per device
 * family rebuilds that family's list with fresh AdoptDevice copies and sets the shared password
 * pass on each. It then calls UnlockProV3Device with hwSender, and on success sets the family's
 * connected flag, starts tmrRefreshConnectedDevice and appends a further copy to the family's
 * readed list. Most branches then close the dialog and select the grid row whose MacString equals
 * the chosen device's. The method is async void, so callers cannot await it and an exception it
 * throws is not handed back to them as a Task.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using PROv3Libraries;
using Dropbox.Api;
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Metodo che controlla se sono stati trovati dispositivi collegati. Se sono presenti effettua la lettura di default su quello selezionato
        /// </summary>
        public async void SelectAndReadDevice(int limit)
        {
            // limit caps the reading only in the MPRO7, UMPRO/UPro and xPRO800 branches. Once more
            // than limit units have unlocked, the loop stops at the first entry whose MAC differs
            // from the chosen one. For example, with limit 0 the first entry is tried; after it
            // unlocks, counter is 1, and the next entry ends the loop unless it is the chosen
            // device. The other branches ignore limit.
            ProV3DeviceClass selectedDevice;
            // The dialog is opened before any search or unlock, and each path below that ends
            // normally closes it; a new early exit would have to close it as well.
            ProgressDialogController ProgressAlert = await this.ShowProgressAsync(this.FindResource("sendingMessage").ToString(), this.FindResource("searchingTitle").ToString());
            ProgressAlert.SetCancelable(true);
            ProgressAlert.SetProgress(0.0);
            // SearchConnected's result replaces the _detectedDevices field, so the forced search
            // also serves later calls. A search is forced only on the CDN link and only when the
            // list is empty.
            if (_detectedDevices.Count == 0 && _lastCdnUsbStatus) // Se USBCDN è collegato ed è stato rilevato nessun dispositivo, forza una ricerca
            {
                _detectedDevices = this.SearchConnected();
            }
            // When the list is still empty here, control goes to the last else, which closes the
            // dialog and shows msgTitle4 and msgMessage4.
            if (_detectedDevices.Count != 0)
            {
                selectedDevice = null;
                if (_lastCdnUsbStatus)
                {

                    // The dialog is closed before the modal SelectDevice window opens. ShowDialog
                    // does not return until that window closes, and a null Results is handled
                    // below as no choice.
                    if (ProgressAlert.IsOpen)
                    {
                        await ProgressAlert.CloseAsync();
                    }
                    SelectDevice x = new SelectDevice(_detectedDevices);
                    x.ShowDialog();
                    selectedDevice = x.Results;


                }
                else if (_lastProUsbStatus || _lastProUsbSTStatus || _lastDirectUsbStatus)
                {
                    // On the other interfaces the device is the row selected in the devices grid.
                    // With no row selected, the value is null, the progress dialog is closed and
                    // nothing else below runs.
                    selectedDevice = (ProV3DeviceClass)devices.dgdDevices.SelectedItem;
                }
                // selectedDevice is still null here when the SelectDevice window gave no result,
                // when no grid row is selected, or when none of the four interface flags is set.
                // The method then only closes the dialog and ends without a message.
                if (selectedDevice == null && ProgressAlert.IsOpen)
                {
                    await ProgressAlert.CloseAsync();
                }
                if (selectedDevice != null)
                {
                    // The tick icon and the label are set as soon as a device is chosen, before
                    // any unlock, and they stay in place if the unlock later fails.
                    dashboard.imgDeviceStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));

                    // On the Pro USB interface the label is lblMoreDevices whatever the type; only
                    // on the other interfaces does the switch pick a per-type label.
                    if (_lastProUsbStatus)
                    {
                        dashboard.lblDevice.Content = (string)this.Resources["lblMoreDevices"];
                    }
                    else
                    {
                        switch (selectedDevice.DevType)
                        {
                            case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelFamilioPro6NpV3"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_NotDeclared:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelNone"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_MPRO7:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelMPRO7"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_MODULO:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelModulo"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_xPRO800:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelXPRO800"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelXPRO800Video"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_UPRO:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelUPRO"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                                System.Version vers = new Version(selectedDevice.SoftVerString);
                                if (new Version("3.0.6") < vers)
                                {
                                    dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelMPRO"];
                                }
                                else
                                {
                                    dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelUMPRO4"];
                                }
                                break;
                            case ProV3DeviceClass.eDevType.eDT_Multigate:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelMultigate"];
                                break;
                            case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelComoProCode"];
                                break;
                            // Types without a case here, such as eDT_PRO_IO60 and
                            // eDT_VideoSW2Mini, get a blank label, even though they have a reading
                            // branch below.
                            default:
                                dashboard.lblDevice.Content = " ";
                                break;
                        }
                    }
                    // From here exactly one branch runs, chosen by DevType. The Panel, PanelProZS
                    // and MODULO branches all work on the panels grid, while MPRO7, UMPRO/UPro and
                    // xPRO800 share the inside-units grid.
                    if (ProV3DeviceClass.eDevType.eDT_PanelPro6NP == selectedDevice.DevType)
                    {
                        // On the CDN link the family list is cut down to the single edit object,
                        // carrying the chosen device's MAC and type. On the other interfaces every
                        // entry already in _panelList is read. An exception during this reset is
                        // logged, and the loop below runs on whatever the list then holds.
                        if (_lastCdnUsbStatus)
                        {
                            try
                            {
                                _panelToEdit.MAC = selectedDevice.MAC;
                                _panelToEdit.DevType = selectedDevice.DevType;
                                _panelList.Clear();
                                _panelList.Add(_panelToEdit);
                            }
                            catch (Exception ex)
                            {
                                SaveToLog(ex);
                            }
                        }
                        // The list is copied to an array and cleared, so the loop enumerates the
                        // array while it adds the fresh clones back into _panelList.
                        ProV3PanelClass[] clonePanels = new ProV3PanelClass[_panelList.Count];
                        _panelList.CopyTo(clonePanels);
                        _panelList.Clear();
                        foreach (ProV3PanelClass panel in clonePanels)
                        {
                            ProV3PanelClass clonedPanel = new ProV3PanelClass();
                            clonedPanel.AdoptDevice(panel);
                            _panelList.Add(clonedPanel);
                            // The grid is bound to _panelList itself; setting ItemsSource again on
                            // each pass keeps the same target.
                            panels.dgdPanelContent.ItemsSource = _panelList;
                            // _panelToEdit is passed by ref below, so the callee may assign a
                            // different object to it. The grid entry and the later steps use
                            // clonedPanel, not the field.
                            _panelToEdit = clonedPanel;
                            _panelToEdit.PasswordToUnlock = pass;
                            // Only eCommES_unblocked counts as success, and every other status
                            // goes to the else branch. On success the panel settings view is given
                            // the unlocked panel's type through setPanelInterface.
                            if (communicator.UnlockProV3Device(ref hwSender, ref _panelToEdit) == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                isPanelConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                clonedPanel.DevType = selectedDevice.DevType;
                                panels.dgdPanelContent.Items.Refresh();
                                panels.panelsettings.setPanelInterface(clonedPanel.DevType);
                                {
                                    // readedPanelList gets its own instance, built by the copy
                                    // constructor and then AdoptDevice, not the object shown in
                                    // the grid.
                                    ProV3PanelClass clonePanel = new ProV3PanelClass(clonedPanel);
                                    clonePanel.AdoptDevice(clonedPanel);
                                    readedPanelList.Add(clonePanel);
                                }
                            }
                            else
                            {
                                // A message is shown for each panel that fails, so with three
                                // failing entries the user sees three messages in turn. The dialog
                                // is closed before the first one.
                                if (ProgressAlert.IsOpen)
                                {
                                    await ProgressAlert.CloseAsync();
                                }
                                await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                            }
                        }

                        // Clearing DataContext detaches the panel settings view from whatever
                        // object it showed before this read.
                        panels.panelsettings.DataContext = null;
                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }
                        // Only the first row whose MacString matches is selected and scrolled into
                        // view; when no row matches, nothing is selected.
                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++)
                        {
                            ProV3PanelClass panel = (ProV3PanelClass)panels.dgdPanelContent.Items.GetItemAt(i);
                            if (panel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = panel;
                                    panels.dgdPanelContent.ScrollIntoView(panel);
                                });
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_MPRO7 == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)
                        {
                            // Unlike the panel branch, this reset has no try/catch, so an
                            // exception here propagates out of the method.
                            _monitorToEdit.MAC = selectedDevice.MAC;
                            _monitorToEdit.DevType = selectedDevice.DevType;
                            _monitorList.Clear();
                            _monitorList.Add(_monitorToEdit);
                        }
                        ProV3Mpro7Class[] cloneMonitors = new ProV3Mpro7Class[_monitorList.Count];
                        _monitorList.CopyTo(cloneMonitors);
                        _monitorList.Clear();
                        // counter counts successful unlocks only and drives both the progress
                        // value and the limit check. oneExists records whether at least one unlock
                        // succeeded.
                        int counter = 0;
                        bool oneExists = false;
                        foreach (ProV3Mpro7Class monitor in cloneMonitors)
                        {
                            ProV3Mpro7Class clonedMonitor = new ProV3Mpro7Class();
                            clonedMonitor.AdoptDevice(monitor);
                            _monitorList.Add(clonedMonitor);
                            insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                            // Progress is set before this entry is tried, and failures do not
                            // raise it. With four monitors of which the first two unlock, the
                            // values shown are 0, 0.25, 0.5 and 0.5.
                            ProgressAlert.SetProgress((double)counter / cloneMonitors.Length);
                            // The entry is already in _monitorList when the loop breaks, so it
                            // stays in the grid without being tried, while any later entries are
                            // left out of the list.
                            if (counter > limit && selectedDevice.MAC != clonedMonitor.MAC)
                            {
                                break;
                            }
                            // Firmware below 3.0.7 is not unlocked at all; status is taken as eCommES_unblocked
                            // and FlagUnlock is set instead. For example, "3.0.6" skips
                            // UnlockProV3Device, while "3.0.7" and later go through it.
                            // Version.Parse throws on a SoftVerString that is not a version, and
                            // the exception propagates out of this method.
                            Version firstVersion = Version.Parse(clonedMonitor.SoftVerString);
                            Version secondVersion = Version.Parse("3.0.7");
                            CommunicationClass.eCommExaminationStatus status;
                            if (firstVersion < secondVersion)
                            {
                                status = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            }
                            else
                            {
                                clonedMonitor.PasswordToUnlock = pass;
                                status = communicator.UnlockProV3Device(ref hwSender, ref clonedMonitor);
                            }
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                counter++;
                                oneExists = true;
                                // FlagUnlock is set only on units below 3.0.7, which are the ones
                                // that skipped UnlockProV3Device above.
                                if (firstVersion < secondVersion)
                                {
                                    clonedMonitor.FlagUnlock = true;
                                }
                                isMonitorConnected = true;
                                clonedMonitor.DevType = selectedDevice.DevType;
                                tmrRefreshConnectedDevice.Start();
                                // On the CDN link the monitors button is enabled, while the panels
                                // button and read-all-cards are disabled.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = true;
                                    dashboard.btnPanels.IsEnabled = false;
                                    panels.btnReadAllCards.IsEnabled = false;
                                }
                                {
                                    // As with the panels, readedMonitorList gets a separate
                                    // instance built from clonedMonitor.
                                    ProV3Mpro7Class clonedMonitor2 = new ProV3Mpro7Class(clonedMonitor);
                                    clonedMonitor2.AdoptDevice(clonedMonitor);
                                    readedMonitorList.Add(clonedMonitor2);
                                }
                            }
                        }
                        // Unlike the panel branch, failures here produce at most one message for
                        // the whole batch, and only when no unit unlocked.
                        if (!oneExists)
                        {
                            await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }

                        insideUnits.insideUnitsSettings.DataContext = null;
                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }

                        // The grid is refreshed before the search, so its rows reflect the list as
                        // rebuilt above.
                        insideUnits.dgdInsideUnits.Items.Refresh();
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            ProV3Mpro7Class monitor = (ProV3Mpro7Class)insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            if (monitor.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = monitor;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(monitor);
                                    // Inside the dispatched call, the matched row's DevType is set
                                    // to the chosen type again, after it is selected.
                                    monitor.DevType = selectedDevice.DevType;
                                });
                                break;
                            }
                        }

                    }
                    else if (ProV3DeviceClass.eDevType.eDT_PRO_IO60 == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)
                        {
                            _ioMiniToEdit.MAC = selectedDevice.MAC;
                            _io60List.Clear();

                            _io60List.Add(_ioMiniToEdit);
                        }
                        ProV3IoMiniClass[] cloneIos = new ProV3IoMiniClass[_io60List.Count];
                        _io60List.CopyTo(cloneIos);
                        _io60List.Clear();
                        bool oneExists = false;
                        // This branch has no limit check and no progress steps: every entry in the
                        // copied array is tried.
                        foreach (ProV3IoMiniClass io in cloneIos)
                        {
                            ProV3IoMiniClass clonedIo = new ProV3IoMiniClass();
                            clonedIo.AdoptDevice(io);
                            clonedIo.PasswordToUnlock = pass;
                            // Here the unlock runs before the clone is added to _io60List, and the
                            // clone is added whatever the status, so units that failed also stay
                            // in the list.
                            CommunicationClass.eCommExaminationStatus status = communicator.UnlockProV3Device(ref hwSender, ref clonedIo);
                            _io60List.Add(clonedIo);
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                oneExists = true;
                                isIO60Connected = true;
                                clonedIo.DevType = selectedDevice.DevType;
                                tmrRefreshConnectedDevice.Start();
                                {
                                    ProV3IoMiniClass clonedIo2 = new ProV3IoMiniClass(clonedIo);
                                    clonedIo2.AdoptDevice(clonedIo);
                                    readedIo60List.Add(clonedIo2);
                                }
                            }
                        }
                        if (!oneExists)
                        {
                            this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }
                        await ProgressAlert.CloseAsync();
                        // This branch does not set the grid's ItemsSource, and it selects the
                        // matching row directly rather than through Dispatcher.Invoke.
                        modules.proIOSettings.dgdProIOs.Items.Refresh();
                        for (int i = 0; i < modules.proIOSettings.dgdProIOs.Items.Count; i++)
                        {
                            ProV3IoMiniClass io = (ProV3IoMiniClass)modules.proIOSettings.dgdProIOs.Items.GetItemAt(i);
                            if (io.MacString == selectedDevice.MacString)
                            {
                                modules.proIOSettings.dgdProIOs.SelectedItem = io;
                                modules.proIOSettings.dgdProIOs.ScrollIntoView(io);
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_VideoSW2Mini == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)
                        {
                            _videoSw2MiniToEdit.MAC = selectedDevice.MAC;
                            _videoSw2List.Clear();
                            _videoSw2List.Add(_videoSw2MiniToEdit);
                        }
                        ProV3VideoSw2Mini[] cloneVideoSW2s = new ProV3VideoSw2Mini[_videoSw2List.Count];
                        _videoSw2List.CopyTo(cloneVideoSW2s);
                        _videoSw2List.Clear();
                        bool oneExists = false;
                        foreach (ProV3VideoSw2Mini sw in cloneVideoSW2s)
                        {
                            ProV3VideoSw2Mini clonedVideoSw2 = new ProV3VideoSw2Mini();
                            clonedVideoSw2.AdoptDevice(sw);
                            // _videoSw2MiniToEdit is moved to each clone in turn and passed by
                            // ref. After the loop it refers to the last entry tried, or to
                            // whatever the callee assigned to it.
                            _videoSw2MiniToEdit = clonedVideoSw2;
                            _videoSw2MiniToEdit.PasswordToUnlock = pass;
                            // The clone joins _videoSw2List before the unlock, so a unit that
                            // fails still appears in the list.
                            _videoSw2List.Add(clonedVideoSw2);
                            if (communicator.UnlockProV3Device(ref hwSender, ref _videoSw2MiniToEdit) == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                oneExists = true;
                                isVideoSWConnected = true;
                                clonedVideoSw2.DevType = selectedDevice.DevType;
                                tmrRefreshConnectedDevice.Start();
                                {
                                    ProV3VideoSw2Mini clonedVideoSw3 = new ProV3VideoSw2Mini(clonedVideoSw2);
                                    clonedVideoSw3.AdoptDevice(clonedVideoSw2);
                                    readedVideoSw2List.Add(clonedVideoSw3);
                                }
                            }
                        }
                        if (!oneExists)
                        {
                            await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }

                        await ProgressAlert.CloseAsync();
                        modules.videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                        for (int i = 0; i < modules.videoSW2MiniSettings.dgdVideoSW2Mini.Items.Count; i++)
                        {
                            ProV3VideoSw2Mini vSW2 = (ProV3VideoSw2Mini)modules.videoSW2MiniSettings.dgdVideoSW2Mini.Items.GetItemAt(i);
                            if (vSW2.MacString == selectedDevice.MacString)
                            {
                                modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItem = vSW2;
                                modules.videoSW2MiniSettings.dgdVideoSW2Mini.ScrollIntoView(vSW2);
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_UMPRO4 == selectedDevice.DevType || ProV3DeviceClass.eDevType.eDT_UPRO == selectedDevice.DevType)
                    {
                        // This branch serves both UMPRO4 and UPro, and the two types share
                        // _umproToEdit and _umproList.
                        if (_lastCdnUsbStatus)
                        {
                            _umproToEdit.MAC = selectedDevice.MAC;
                            _umproToEdit.DevType = selectedDevice.DevType;
                            _umproList.Clear();

                            _umproList.Add(_umproToEdit);
                        }
                        ProV3UMpro4Class[] cloneUMPro4s = new ProV3UMpro4Class[_umproList.Count];
                        _umproList.CopyTo(cloneUMPro4s);
                        _umproList.Clear();
                        int counter = 0;
                        // This local list hides the member named modules inside this branch. Here
                        // the name means the units that match the chosen type, not the view used
                        // by the IO60 and video switch branches.
                        List<ProV3UMpro4Class> modules = new List<ProV3UMpro4Class>();
                        bool oneExists = false;
                        foreach (ProV3UMpro4Class umpro in cloneUMPro4s)
                        {
                            ProV3UMpro4Class clonedUPro4 = new ProV3UMpro4Class();
                            clonedUPro4.AdoptDevice(umpro);
                            _umproList.Add(clonedUPro4);
                            ProgressAlert.SetProgress((double)counter / cloneUMPro4s.Length);
                            if (counter > limit && selectedDevice.MAC != clonedUPro4.MAC)
                            {
                                break;
                            }
                            // Status starts as eCommES_error, so entries skipped by the type check
                            // below count as not reached. They stay in _umproList but do not raise
                            // counter. The grid's ItemsSource is the local list, so the grid shows
                            // only units of the selected type.
                            CommunicationClass.eCommExaminationStatus status = CommunicationClass.eCommExaminationStatus.eCommES_error;
                            clonedUPro4.PasswordToUnlock = pass;
                            //DO NOT read a module if it was not physically detected!
                            if (clonedUPro4.DevType == selectedDevice.DevType)
                            {
                                status = communicator.UnlockProV3Device(ref hwSender, ref clonedUPro4);
                                modules.Add(clonedUPro4);
                                // ItemsSource is assigned only when a matching unit is added, so
                                // if no entry matches, the grid keeps the source it had before.
                                insideUnits.dgdInsideUnits.ItemsSource = modules;
                            }
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                counter++;
                                oneExists = true;
                                isUmproConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                // On the CDN link the monitors button, the panels button and
                                // read-all-cards are all disabled.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = false;
                                    dashboard.btnPanels.IsEnabled = false;
                                    panels.btnReadAllCards.IsEnabled = false;
                                }
                                {
                                    ProV3UMpro4Class clonedUPro4_2 = new ProV3UMpro4Class(clonedUPro4);
                                    clonedUPro4_2.AdoptDevice(clonedUPro4);
                                    readedUmproList.Add(clonedUPro4_2);
                                }
                            }
                        }
                        if (!oneExists)
                        {
                            await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }

                        // Clearing DataContext detaches the inside-units settings view before the
                        // matching row is picked.
                        insideUnits.insideUnitsSettings.DataContext = null;

                        await ProgressAlert.CloseAsync();
                        // Only a unit of the chosen type can match in the search below. When no
                        // unit matched above, the search runs over whatever the grid was bound to
                        // before.
                        insideUnits.dgdInsideUnits.Items.Refresh();
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            ProV3UMpro4Class umpro = (ProV3UMpro4Class)insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            if (umpro.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = umpro;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(umpro);
                                    umpro.DevType = selectedDevice.DevType;
                                });
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDT_PanelProZS == selectedDevice.DevType)
                    {
                        // PanelProZS uses its own list and edit object but binds them to the same
                        // panels grid as the Panel branch, replacing what that grid showed.
                        if (_lastCdnUsbStatus)
                        {
                            _panelZSToEdit.MAC = selectedDevice.MAC;
                            _panelZSToEdit.DevType = selectedDevice.DevType;
                            _panelZSList.Clear();
                            _panelZSList.Add(_panelZSToEdit);
                        }
                        ProV3PanelZSClass[] clonePanels = new ProV3PanelZSClass[_panelZSList.Count];
                        _panelZSList.CopyTo(clonePanels);
                        _panelZSList.Clear();
                        foreach (ProV3PanelZSClass panel in clonePanels)
                        {
                            ProV3PanelZSClass clonedPanel = new ProV3PanelZSClass();
                            clonedPanel.AdoptDevice(panel);
                            _panelZSList.Add(clonedPanel);
                            panels.dgdPanelContent.ItemsSource = _panelZSList;
                            _panelZSToEdit = clonedPanel;
                            _panelZSToEdit.PasswordToUnlock = pass;
                            // As in the Panel branch, _panelZSToEdit is passed by ref, the later
                            // steps use clonedPanel, and each unit that fails gets its own
                            // message.
                            if (communicator.UnlockProV3Device(ref hwSender, ref _panelZSToEdit) == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                // The PanelProZS branch also sets isPanelConnected, and it shares
                                // the panel grid and panel settings with the Panel branch.
                                isPanelZSConnected = true;
                                isPanelConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                clonedPanel.DevType = selectedDevice.DevType;
                                panels.dgdPanelContent.Items.Refresh();
                                panels.panelsettings.setPanelInterface(clonedPanel.DevType);


                                {
                                    ProV3PanelZSClass clonePanel = new ProV3PanelZSClass(clonedPanel);
                                    clonePanel.AdoptDevice(clonedPanel);
                                    readedPanelZSList.Add(clonePanel);
                                }
                            }
                            else
                            {
                                if (ProgressAlert.IsOpen)
                                {
                                    await ProgressAlert.CloseAsync();
                                }
                                await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                            }
                        }

                        panels.panelsettings.DataContext = null;
                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }

                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++)
                        {
                            ProV3PanelClass panel = (ProV3PanelClass)panels.dgdPanelContent.Items.GetItemAt(i);
                            if (panel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = panel;
                                    panels.dgdPanelContent.ScrollIntoView(panel);
                                });
                                break;
                            }
                        }


                    }
                    else if (ProV3DeviceClass.eDevType.eDT_MODULO == selectedDevice.DevType)
                    {
                        // Modulo entries are shown in the panels grid and passed to
                        // setPanelInterface with their type, like the panel families.
                        if (_lastCdnUsbStatus)
                        {
                            _moduloToEdit.MAC = selectedDevice.MAC;
                            _moduloToEdit.DevType = selectedDevice.DevType;
                            _moduloList.Clear();
                            _moduloList.Add(_moduloToEdit);
                        }
                        ProV3ModuloClass[] clonemoduli = new ProV3ModuloClass[_moduloList.Count];
                        _moduloList.CopyTo(clonemoduli);
                        _moduloList.Clear();
                        foreach (ProV3ModuloClass modulo in clonemoduli)
                        {
                            ProV3ModuloClass clonedmodulo = new ProV3ModuloClass();
                            clonedmodulo.AdoptDevice(modulo);
                            _moduloList.Add(clonedmodulo);
                            panels.dgdPanelContent.ItemsSource = _moduloList;
                            _moduloToEdit = clonedmodulo;
                            _moduloToEdit.PasswordToUnlock = pass;
                            // hwChecker's device-order check is turned off for the span of each
                            // unlock and turned back on after it, whether that unlock succeeded or
                            // not.
                            hwChecker._checkDeviceOrder = false;
                            if (communicator.UnlockProV3Device(ref hwSender, ref _moduloToEdit) == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                isModuloConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                clonedmodulo.DevType = selectedDevice.DevType;
                                panels.dgdPanelContent.Items.Refresh();
                                panels.panelsettings.setPanelInterface(clonedmodulo.DevType);


                                {
                                    ProV3ModuloClass clonedmodulo2 = new ProV3ModuloClass(clonedmodulo);
                                    clonedmodulo2.AdoptDevice(clonedmodulo);
                                    readedModuloList.Add(clonedmodulo2);
                                }
                            }
                            else
                            {
                                if (ProgressAlert.IsOpen)
                                {
                                    await ProgressAlert.CloseAsync();
                                }
                                await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                            }
                            hwChecker._checkDeviceOrder = true;

                        }

                        // Clearing DataContext detaches the panel settings view before the
                        // matching modulo row is selected.
                        panels.panelsettings.DataContext = null;
                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }

                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++)
                        {
                            ProV3ModuloClass modulo = (ProV3ModuloClass)panels.dgdPanelContent.Items.GetItemAt(i);
                            if (modulo.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = modulo;
                                    panels.dgdPanelContent.ScrollIntoView(modulo);
                                });
                                break;
                            }
                        }


                    }
                    else if (ProV3DeviceClass.eDevType.eDT_xPRO800 == selectedDevice.DevType || ProV3DeviceClass.eDevType.eDT_xPRO800V == selectedDevice.DevType)
                    {
                        // This branch serves both xPRO800 and xPRO800 Video, and the two share
                        // _xpro800ToEdit and _xpro800List.
                        if (_lastCdnUsbStatus)
                        {
                            _xpro800ToEdit.MAC = selectedDevice.MAC;
                            _xpro800ToEdit.DevType = selectedDevice.DevType;
                            _xpro800List.Clear();

                            _xpro800List.Add(_xpro800ToEdit);
                        }
                        ProV3xPro800Class[] cloneXPro800s = new ProV3xPro800Class[_xpro800List.Count];
                        _xpro800List.CopyTo(cloneXPro800s);
                        _xpro800List.Clear();
                        // As in the UMPRO branch, this local list hides the member named modules
                        // within the branch.
                        List<ProV3xPro800Class> modules = new List<ProV3xPro800Class>();
                        int counter = 0;
                        bool oneExists = false;
                        foreach (ProV3xPro800Class xpro800 in cloneXPro800s)
                        {
                            ProV3xPro800Class clonedXPro800 = new ProV3xPro800Class();
                            clonedXPro800.AdoptDevice(xpro800);
                            _xpro800List.Add(clonedXPro800);
                            // Progress and limit work as in the MPRO7 branch: progress is counter
                            // divided by the array length, taken before this entry is tried.
                            ProgressAlert.SetProgress((double)counter / cloneXPro800s.Length);
                            if (counter > limit && selectedDevice.MAC != clonedXPro800.MAC)
                            {
                                break;
                            }
                            // As in the UMPRO/UPro branch, only entries whose DevType equals the
                            // selected type are unlocked and shown. The rest keep eCommES_error and do
                            // not raise counter.
                            CommunicationClass.eCommExaminationStatus status = CommunicationClass.eCommExaminationStatus.eCommES_error;
                            clonedXPro800.PasswordToUnlock = pass;
                            //DO NOT read a module if it was not physically detected!
                            if (clonedXPro800.DevType == selectedDevice.DevType)
                            {
                                status = communicator.UnlockProV3Device(ref hwSender, ref clonedXPro800);
                                modules.Add(clonedXPro800);
                                insideUnits.dgdInsideUnits.ItemsSource = modules;
                            }
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                counter++;
                                oneExists = true;
                                isxpro800Connected = true;
                                tmrRefreshConnectedDevice.Start();
                                // On the CDN link the monitors button, the panels button and
                                // read-all-cards are all disabled, as in the UMPRO branch.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = false;
                                    dashboard.btnPanels.IsEnabled = false;
                                    panels.btnReadAllCards.IsEnabled = false;
                                }
                                {
                                    ProV3xPro800Class cloneXPro800_2 = new ProV3xPro800Class(clonedXPro800);
                                    cloneXPro800_2.AdoptDevice(clonedXPro800);
                                    readedXpro800List.Add(cloneXPro800_2);
                                }
                            }
                        }
                        if (!oneExists)
                        {
                            await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }

                        insideUnits.insideUnitsSettings.DataContext = null;

                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }

                        // The search below runs over what the grid is bound to, which is the local
                        // list whenever an entry of the chosen type was found above.
                        insideUnits.dgdInsideUnits.Items.Refresh();
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            ProV3xPro800Class xPro800 = (ProV3xPro800Class)insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            if (xPro800.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = xPro800;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(xPro800);
                                    xPro800.DevType = selectedDevice.DevType;
                                });
                                break;
                            }
                        }

                    }
                    else if (ProV3DeviceClass.eDevType.eDT_Multigate == selectedDevice.DevType)
                    {

                        // Unlike the other branches, the Multigate list is cut down to the edit
                        // object with the chosen MAC on every interface, so exactly one unit is
                        // tried.
                        _multigateToEdit.MAC = selectedDevice.MAC;
                        _multigateList.Clear();
                        _multigateList.Add(_multigateToEdit);
                        ProV3MultigateClass[] cloneMultigates = new ProV3MultigateClass[_multigateList.Count];
                        _multigateList.CopyTo(cloneMultigates);
                        _multigateList.Clear();
                        bool oneExists = false;
                        foreach (ProV3MultigateClass multigateDevice in cloneMultigates)
                        {
                            ProV3MultigateClass clonedMultigate = new ProV3MultigateClass();
                            clonedMultigate.AdoptDevice(multigateDevice);
                            // The clone's type is forced to eDT_Multigate before the unlock. On
                            // success it is set to the chosen type, which in this branch is the
                            // same value.
                            clonedMultigate.DevType = ProV3DeviceClass.eDevType.eDT_Multigate;
                            clonedMultigate.PasswordToUnlock = pass;
                            CommunicationClass.eCommExaminationStatus status = communicator.UnlockProV3Device(ref hwSender, ref clonedMultigate);
                            // The clone stays in _multigateList whatever the status.
                            _multigateList.Add(clonedMultigate);
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                oneExists = true;
                                isMultigateConnected = true;
                                clonedMultigate.DevType = selectedDevice.DevType;
                                tmrRefreshConnectedDevice.Start();

                                {
                                    ProV3MultigateClass clonedMultigate2 = new ProV3MultigateClass(clonedMultigate);
                                    clonedMultigate2.AdoptDevice(clonedMultigate);
                                    readedMultigateList.Add(clonedMultigate2);
                                }
                            }

                        }
                        if (!oneExists)
                        {
                            await this.ShowMessageAsync(this.Resources["msgTitle3"].ToString(), this.Resources["msgMessage3"].ToString());
                        }

                        if (ProgressAlert.IsOpen)
                        {
                            await ProgressAlert.CloseAsync();
                        }

                        // This branch does not set the Multigate grid's ItemsSource. The matched
                        // row is selected directly, and its data is handed to the Multigate
                        // settings view through SetMultigateData.
                        multigate.dgdDevices.Items.Refresh();
                        for (int i = 0; i < multigate.dgdDevices.Items.Count; i++)
                        {
                            ProV3MultigateClass Multigate = (ProV3MultigateClass)multigate.dgdDevices.Items.GetItemAt(i);
                            if (Multigate.MacString == selectedDevice.MacString)
                            {
                                multigate.dgdDevices.SelectedItem = Multigate;
                                multigate.dgdDevices.ScrollIntoView(Multigate);
                                multigate.multigateSettings.SetMultigateData(Multigate);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // eDT_NotDeclared and any type without a branch above end here. The message has
                        // an empty title.
                        if (ProgressAlert.IsOpen)
                        {
                            // The dialog is closed before the unknown-device message so the two do
                            // not overlap.
                            await ProgressAlert.CloseAsync();
                        }

                        await this.ShowMessageAsync("", this.Resources["txtUnknowDevice"].ToString());
                    }
                }
            }
            else
            {
                // Reached when no device was detected, even after the forced search on the CDN
                // link. The dialog is closed before msgTitle4 and msgMessage4 are shown.
                if (ProgressAlert.IsOpen)
                {
                    await ProgressAlert.CloseAsync();
                }

                await this.ShowMessageAsync(this.Resources["msgTitle4"].ToString(), this.Resources["msgMessage4"].ToString());
            }
        }



    }





}
