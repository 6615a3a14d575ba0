/*
 * Reads the configuration of a chosen intercom device over USB and shows it in the window's grids.
 * The method first finds connected devices, reusing `_detectedDevices` when it is not empty and
 * otherwise calling `SearchConnected`. It then picks a target, either from a `SelectDevice` dialog
 * in CDN mode or from the selected row of the devices grid. By device type, a branch snapshots
 * that type's shared list into an array, clears the list and rebuilds it with fresh copies. Each
 * copy is unlocked and examined through `communicator` with `hwSender`, and examining is reached
 * only after an `eCommUnlocked` status. Afterwards the branch binds the list, sets the dashboard
 * icons, starts `tmrRefreshConnectedDevice` and selects the grid row whose `MacString` matches the
 * chosen device.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using PROv3Libraries;
using System.Runtime.CompilerServices;

namespace PROv3Manager
{
	public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Because this is `async void`, callers cannot await it or see its completion, and an
        /// exception such as a failed `Version.Parse` goes to the dispatcher's synchronization
        /// context instead of to the caller. The `limit` parameter is used only in the MPro7,
        /// UMPro4 and xPro800 branches. There it caps how many units are read before the loop stops
        /// at the first unit that is not the selected one.
        /// </summary>
        public async void SelectAndReadDevice(int limit)
        {
            // The progress dialog is opened before the device search so the user sees activity
            // while `SearchConnected` runs. Every exit path below closes it, mostly after checking
            // `IsOpen`, because an earlier failure in the same run may already have closed it.
            var ProgressAlert = await DialogManager.ShowProgressAsync(this, (string)FindResource("sendingMessage"), (string)FindResource("searchingTitle"), false, null);
            // The dialog is created with its cancelable flag false and then switched to cancelable
            // here. The code in this method does not read any cancel state from it.
            ProgressAlert.SetCancelable(true);
            // Progress starts at zero. Only the MPro7, UMPro4 and xPro800 loops advance it, so for
            // other device types it stays at 0.0 until the dialog closes.
            ProgressAlert.SetProgress(0.0);

            //Buscando dispositivos conectados
            if (_detectedDevices.Count == 0)
                _detectedDevices = SearchConnected();

            //Verificando si hay dispositivos conectados
            if (_detectedDevices.Count != 0)
            {
                // `selectedDevice` stays null when no USB status flag is set, when the selection
                // dialog returns no result, or when the devices grid has no selected row. Each of
                // those cases ends the method quietly at the null check below.
                ProV3DeviceClass selectedDevice = null;
                // CDN mode is tested first, so it wins over the Pro USB flags when several are
                // set. The progress dialog is closed before the modal selector opens, because
                // `ShowDialog` blocks this method until the user closes the selector.
                if (_lastCdnUsbStatus)
                {
                    if (ProgressAlert.IsOpen)
                        await ProgressAlert.CloseAsync();
                    // The selector gets the same detected-device list that the search produced, so
                    // it can only offer devices found in this run or cached from an earlier one.
                    SelectDevice newSelector = new SelectDevice(_detectedDevices);
                    newSelector.ShowDialog();
                    // `Results` is read only after `ShowDialog` returns. A null result means
                    // nothing was chosen and leads to the silent exit below.
                    selectedDevice = newSelector.Results;
                }
                else if (_lastProUsbStatus || _lastProUsbSTStatus)
                {
                    // The devices grid supplies the target in Pro USB modes. An empty selection
                    // gives null. A selected item that is not a `ProV3DeviceClass` would make this
                    // cast throw `InvalidCastException`.
                    selectedDevice = (ProV3DeviceClass)devices.dgdDevices.SelectedItem;
                }

                // With no selected device, the progress dialog is closed and the whole read block
                // below is skipped, so the method ends without any message to the user.
                if (selectedDevice == null && ProgressAlert.IsOpen)
                    await ProgressAlert.CloseAsync();

                if (selectedDevice != null)
                {
                    // The device-status tick is set as soon as a device is chosen, before
                    // unlocking or reading. It reflects selection, not a successful read.
                    dashboard.imgDeviceStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                    // When `_lastProUsbStatus` is set, the label shows a generic several-devices
                    // text instead of the device type. In CDN mode, or with only the ST flag set,
                    // the switch below picks a per-type label.
                    if (_lastProUsbStatus)
                    {
                        dashboard.lblDevice.Content = (string)this.Resources["lblMoreDevices"];
                    }
                    else
                    {
                        // IoMini and VideoSwMini devices are not listed in this switch, so they
                        // fall to the default case and show a single space as their label.
                        switch (selectedDevice.DevType)
                        {
                            case ProV3DeviceClass.eDevType.eDevTypeFamilioPro6Np:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelFamilioPro6NpV3"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeUnknown:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelNone"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeMPro7:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelMPRO7"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeModulo1x10:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelModulo"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeChasisPro:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelXPRO800"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeVideoPro:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelXPRO800Video"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeUMPro4:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelUMPRO4"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypeMultigate:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelMultigate"];
                                break;
                            case ProV3DeviceClass.eDevType.eDevTypePanelZS:
                                dashboard.lblDevice.Content = (string)this.Resources["lblDevLabelComoProCode"];
                                break;
                            default:
                                dashboard.lblDevice.Content = " ";
                                break;
                        }
                    }

                    // The settings icon is hidden and the busy ring started here. Each branch
                    // below turns the ring off and shows a tick on success or a close icon on
                    // failure.
                    dashboard.imgSettingsReaded.Visibility = Visibility.Hidden;
                    dashboard.prgSettingsReaded.IsActive = true;

                    
                    // Intercom panel branch: the panels are read one by one, only panels that
                    // unlock are kept in `_panelList`, and both panel grids are bound to that
                    // list.
                    if (ProV3DeviceClass.eDevType.eDevTypeFamilioPro6Np == selectedDevice.DevType)
                    {
                        //Envia el dispositivo seleccionado a la lista
                        if (_lastCdnUsbStatus)
                        {
                            // Any exception while copying the selected device into `_panelToEdit`
                            // is logged and otherwise ignored. The read then continues with
                            // whatever `_panelList` holds at that point.
                            try
                            {
                                _panelToEdit.MAC = selectedDevice.MAC;
                                _panelToEdit.DevType = selectedDevice.DevType;
                                // In CDN mode the list is reduced to just the chosen panel, so
                                // only that panel is read. In Pro USB modes every panel already in
                                // `_panelList` is read again.
                                _panelList.Clear();
                                _panelList.Add(_panelToEdit);
                            }
                            catch (Exception exc) { SaveToLog(exc); }
                        }

                        // The list is copied to an array and cleared so it can be rebuilt while
                        // iterating. Adding to the list inside a `foreach` over the list itself
                        // would throw `InvalidOperationException`.
                        ProV3PanelClass[] _list = new ProV3PanelClass[_panelList.Count];
                        _panelList.CopyTo(_list);
                        _panelList.Clear();
                        
                        //Recorriendo lista para obtener los datos
                        foreach (ProV3PanelClass _panel in _list)
                        {
                            // A fresh object receives the old entry's data through `AdoptDevice`,
                            // so each read result lands in a new instance. `_panelToEdit` points
                            // at it because the unlock and examine calls take that field by `ref`.
                            ProV3PanelClass _tmpPanel = new ProV3PanelClass();
                            _tmpPanel.AdoptDevice(_panel);
                            _panelToEdit = _tmpPanel;
                            // Panels are unlocked with the `pass` field. The IoMini, VideoSwMini
                            // and Multigate branches instead parse the management password text
                            // box.
                            _panelToEdit.PasswordToUnlock = pass;

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _panelToEdit))
                            {
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _panelToEdit);

                                // Any examine status other than `eCommOk` aborts the whole method:
                                // it closes the progress dialog, shows the error and returns.
                                // Panels not yet visited are then missing from `_panelList`, which
                                // was cleared above, and `FinalizeDeviceSendingProcess` is skipped
                                // for this panel.
                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this,
                                    (string)Resources["msgExamineDeviceErrorTitle"],
                                    (string)Resources["msgExamineDeviceError"],
                                    MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                // The connected flag and the refresh timer are set only after a
                                // panel was both unlocked and examined successfully.
                                isPanelConnected = true;
                                tmrRefreshConnectedDevice.Start();

                                // Only successfully read panels are added back. A panel whose
                                // unlock fails is dropped from `_panelList`, unlike the IoMini and
                                // Multigate branches, which keep unread units listed.
                                _panelList.Add(_tmpPanel);
                                // The same list backs both the panels grid and the apartments
                                // grid. `Items.Refresh` makes each grid re-read the rebuilt
                                // contents.
                                panels.dgdPanelContent.ItemsSource = _panelList;
                                apartments.apartmentslist.dgdPanelContent.ItemsSource = _panelList;
                                panels.dgdPanelContent.Items.Refresh();
                                apartments.apartmentslist.dgdPanelContent.Items.Refresh();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                                // The settings view is configured from the type of the panel just
                                // read, so after the loop it reflects the last panel that was read
                                // successfully.
                                panels.panelsettings.setPanelInterface(_tmpPanel.DevType);
                            }
                            else
                            {
                                // A failed unlock does not stop the loop. The user sees the
                                // failure message, and the next panel is still attempted, now with
                                // the progress dialog already closed.
                                if (ProgressAlert.IsOpen)
                                    await ProgressAlert.CloseAsync();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"], MessageDialogStyle.Affirmative, null);
                            }

                            // The sending process is finalized after every panel whose examine did
                            // not fail, whether its unlock succeeded or not.
                            hwSender.FinalizeDeviceSendingProcess();
                        }

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();

                        // This selects the first grid row whose `MacString` equals the chosen
                        // device's and scrolls to it. The `break` stops at the first match, so a
                        // duplicate MAC later in the list is never selected.
                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++ )
                        {
                            object row = panels.dgdPanelContent.Items.GetItemAt(i);
                            ProV3PanelClass _tmpPanel = (ProV3PanelClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                // The method runs on the dispatcher thread. `Dispatcher.Invoke`
                                // called from that thread runs the delegate immediately, so the
                                // selection is made before the loop exits.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = _tmpPanel;
                                    panels.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }

                        // The apartments grid is bound to the same `_panelList`, so the same
                        // matching row is selected there too.
                        for (int i = 0; i < apartments.apartmentslist.dgdPanelContent.Items.Count; i++)
                        {
                            object row = apartments.apartmentslist.dgdPanelContent.Items.GetItemAt(i);
                            ProV3PanelClass _tmpPanel = (ProV3PanelClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    apartments.apartmentslist.dgdPanelContent.SelectedItem = _tmpPanel;
                                    apartments.apartmentslist.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeMPro7 == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)//Envia el dispositivo seleccionado a la lista de MonitorsClass
                        {
                            // In CDN mode only the chosen monitor is read. Its MAC and type are
                            // copied into `_monitorToEdit`, which becomes the list's sole entry.
                            // In other modes every monitor already listed is visited.
                            _monitorToEdit.MAC = selectedDevice.MAC;
                            _monitorToEdit.DevType = selectedDevice.DevType;
                            _monitorList.Clear();
                            _monitorList.Add(_monitorToEdit);
                        }

                        // This takes the same snapshot-and-clear step as the panel branch, so
                        // `_monitorList` can be refilled while iterating the array.
                        ProV3Mpro7Class[] _list = new ProV3Mpro7Class[_monitorList.Count];
                        _monitorList.CopyTo(_list);
                        _monitorList.Clear();
                        
                        // `inc` counts monitors that reported unlocked. It drives both the
                        // progress fraction and the `limit` cut-off.
                        int inc = 0;
                        foreach (ProV3Mpro7Class _monitor in _list)
                        {
                            // `Read` is reset for each monitor, so a failure message is shown for
                            // every monitor that does not unlock. The IoMini and VideoSwMini
                            // branches instead use one flag for the whole loop.
                            bool Read = false;
                            ProV3Mpro7Class _tmpMonitor = new ProV3Mpro7Class();
                            _tmpMonitor.AdoptDevice(_monitor);
                            // The monitor is added to the list before any unlock attempt, so a
                            // unit that fails to unlock still appears in the grid. `ItemsSource`
                            // is reassigned on each pass.
                            _monitorList.Add(_tmpMonitor);
                            insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                            // Progress is unlocked count over total. For example, with four
                            // monitors of which two have already unlocked, the bar shows 0.5
                            // before the third. An empty array never enters the loop, so this
                            // division never sees a zero length.
                            ProgressAlert.SetProgress((double)inc / _list.Length);
                            // Once more than `limit` monitors have unlocked, the loop breaks at
                            // the first unit whose MAC is not the selected one. For example, with
                            // `limit` 2 and `inc` 3, the next non-selected unit stays in the list
                            // unread and every later unit is left out. If the selected unit comes
                            // next, it is still read.
                            if (inc > limit)
                            {
                                if (selectedDevice.MAC != _tmpMonitor.MAC)
                                    break;
                            }
 
                            CommunicationClass.eCommExaminationStatus status;
                            // `Version.Parse` throws when `SoftVerString` is null or not a valid
                            // version string. That exception escapes this `async void` method.
                            var version = Version.Parse(_tmpMonitor.SoftVerString);
                            // Monitors whose firmware is older than 3.0.7 skip the password and
                            // are treated as unlocked. Comparison is numeric per component: 3.0.6
                            // skips, while 3.0.7 and 3.0.10 send `pass`.
                            var newPassVersion = Version.Parse("3.0.7");
                            if (version < newPassVersion)
                                status = CommunicationClass.eCommExaminationStatus.eCommUnlocked;
                            else
                            {
                                _tmpMonitor.PasswordToUnlock = pass;
                                status = communicator.UnlockProV3Device(ref hwSender, ref _tmpMonitor);
                            }
                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == status)
                            {
                                // `inc` is bumped on unlock, before examining. A unit that unlocks
                                // but fails to examine therefore counts, even though the method
                                // returns right after.
                                inc++;
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _tmpMonitor);

                                // A failed examine aborts the whole method. Monitors not yet
                                // visited are left out of `_monitorList`, and the settings panel's
                                // `DataContext` is not refreshed.
                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this, 
                                        (string)Resources["msgExamineDeviceErrorTitle"], 
                                        (string)Resources["msgExamineDeviceError"], 
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                // `FlagUnlock` is set only on monitors that took the pre-3.0.7
                                // path and were examined successfully.
                                if (version < newPassVersion)
                                    _tmpMonitor.FlagUnlock = true;
                       
                                isMonitorConnected = true;
                                tmrRefreshConnectedDevice.Start();

                                // In CDN mode, reading a monitor enables the monitors button and
                                // disables the panels and card-reading buttons.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = true;
                                    dashboard.btnPanels.IsEnabled = false;
                                    apartments.btnReadCards.IsEnabled = false;
                                    apartments.btnReadAllCards.IsEnabled = false;
                                }

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }

                            // This path is reached only when the unlock status was not
                            // `eCommUnlocked`. It marks the read as failed and shows the message
                            // for this monitor, then continues with the next one.
                            if (!Read)
                            {
                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, 
                                    (string)Resources["msgTitle3"], 
                                    (string)Resources["msgMessage3"], 
                                    MessageDialogStyle.Affirmative, null);
                            }
                        }

                        // Setting `DataContext` to null first forces a change. Assigning the same
                        // list reference again would not raise a property change, and the settings
                        // bindings would not re-evaluate.
                        insideUnits.insideUnitsSettings.DataContext = null;
                        insideUnits.insideUnitsSettings.DataContext = _monitorList;

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();
                        // The grid is refreshed after the loop so it shows the final rebuilt list,
                        // including unread monitors.
                        insideUnits.dgdInsideUnits.Items.Refresh();

                        // The grid is searched for the chosen monitor. The matching row gets the
                        // chosen device's type, and then its object is handed to the settings view
                        // through `setData`.
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            object row = insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            ProV3Mpro7Class _tmpMonitor = (ProV3Mpro7Class)row;
                            if (_tmpMonitor.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = _tmpMonitor;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(_tmpMonitor);
                                    // `DevType` is copied onto the grid item before `setData`, so
                                    // the settings view sees the type from the chosen device.
                                    _tmpMonitor.DevType = selectedDevice.DevType;
                                    insideUnits.insideUnitsSettings.setData(ref row);
                                }));
                                break;
                            }

                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeIoMini == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)//Envia el dispositivo seleccionado a la lista de IO60sClass
                        {
                            // In CDN mode `_io60List` is reduced to `_ioMiniToEdit` with the
                            // chosen MAC. Unlike most other branches, the device type is not
                            // copied here.
                            _ioMiniToEdit.MAC = selectedDevice.MAC;
                            _io60List.Clear();
                            _io60List.Add(_ioMiniToEdit);
                        }

                        // `_io60List` is snapshotted and cleared in the same way so it can be
                        // refilled in the loop.
                        ProV3IoMiniClass[] _list = new ProV3IoMiniClass[_io60List.Count];
                        _io60List.CopyTo(_list);
                        _io60List.Clear();
                        // One `Read` flag covers the whole loop, so the failure message appears at
                        // most once, and only when no module unlocked.
                        bool Read = false;
                        //Recorriendo lista para obtener los datos
                        foreach (ProV3IoMiniClass _proIO in _list)
                        {
                            ProV3IoMiniClass _tmpProIO = new ProV3IoMiniClass();
                            _tmpProIO.AdoptDevice(_proIO);
                            // The password is parsed from the management password box.
                            // Text that is not a number or is above 65535 leaves the module
                            // listed but unread.
                            ushort mgmtPass;
                            if (!ushort.TryParse(devices.pwdManagementPassword.Text, out mgmtPass))
                            {
                                // The text box is re-read for each module. With unparsable text
                                // every module is listed unread, and `Read` stays false.
                                _io60List.Add(_tmpProIO);
                                continue;
                            }
                            _tmpProIO.PasswordToUnlock = mgmtPass;

                            // The module is added to the list right after the unlock attempt,
                            // whatever the status, so modules that fail to unlock still appear in
                            // the grid.
                            CommunicationClass.eCommExaminationStatus status = communicator.UnlockProV3Device(ref hwSender, ref _tmpProIO);
                            _io60List.Add(_tmpProIO);
                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == status)
                            {
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _tmpProIO);

                                // A failed examine ends the method here, leaving later modules out
                                // of `_io60List`.
                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    ProgressAlert.CloseAsync();

                                    DialogManager.ShowMessageAsync(this, 
                                        (string)Resources["msgExamineDeviceErrorTitle"],
                                        (string)Resources["msgExamineDeviceError"],
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                // The connected flag and refresh timer are set only after a module
                                // was examined successfully.
                                isIO60Connected = true;
                                tmrRefreshConnectedDevice.Start();
                                
                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }
                        }

                        // Example: with three modules of which one unlocks, `Read` is true and no
                        // failure message is shown, although two modules stayed unread.
                        if (!Read)
                        {
                            dashboard.prgSettingsReaded.IsActive = false;
                            dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                            dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                            DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"], 
                                MessageDialogStyle.Affirmative, null);
                        }

                        await ProgressAlert.CloseAsync();
                        // This branch does not assign the grid's `ItemsSource`. `Refresh` re-reads
                        // whatever source the grid already has.
                        proIO.dgdProIOs.Items.Refresh();

                        // The chosen module's row is selected and scrolled into view directly on
                        // the UI thread. No settings view is filled for this type.
                        for (int i = 0; i < proIO.dgdProIOs.Items.Count; i++)
                        {
                            ProV3IoMiniClass _tmpProIO = (ProV3IoMiniClass)proIO.dgdProIOs.Items.GetItemAt(i);
                            if (_tmpProIO.MacString == selectedDevice.MacString)
                            {
                                proIO.dgdProIOs.SelectedItem = _tmpProIO;
                                proIO.dgdProIOs.ScrollIntoView(_tmpProIO);
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeVideoSwMini == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)//Envia el dispositivo seleccionado a la lista
                        {
                            // In CDN mode `_videoSw2List` is reduced to `_videoSw2MiniToEdit`
                            // carrying the chosen MAC. The device type is not copied here.
                            _videoSw2MiniToEdit.MAC = selectedDevice.MAC;
                            _videoSw2List.Clear();
                            _videoSw2List.Add(_videoSw2MiniToEdit);
                        }

                        // This is the snapshot-and-clear step again, so `_videoSw2List` can be
                        // rebuilt while iterating the array.
                        ProV3VideoSw2Mini[] _list = new ProV3VideoSw2Mini[_videoSw2List.Count];
                        _videoSw2List.CopyTo(_list);
                        _videoSw2List.Clear();
                        // One `Read` flag is shared by all modules, so the failure message is
                        // shown once, and only when none unlocked.
                        bool Read = false;     //Recorriendo lista para obtener los datos

                        foreach (ProV3VideoSw2Mini _videoSW2Mini in _list)
                        {
                            ProV3VideoSw2Mini _tmpVideoSw2Mini = new ProV3VideoSw2Mini();
                            _tmpVideoSw2Mini.AdoptDevice(_videoSW2Mini);
                            // The field is pointed at the fresh copy before the password check.
                            // After the loop it therefore refers to the last module visited, even
                            // if that module was skipped.
                            _videoSw2MiniToEdit = _tmpVideoSw2Mini;
                            ushort mgmtPass;
                            // As in the IoMini branch, unparsable management-password text lists
                            // the module without unlocking it.
                            if (!ushort.TryParse(devices.pwdManagementPassword.Text, out mgmtPass))
                            {
                                _videoSw2List.Add(_tmpVideoSw2Mini);
                                continue;
                            }
                            _videoSw2MiniToEdit.PasswordToUnlock = mgmtPass;

                            // The module is listed before the unlock attempt, so a module that
                            // fails to unlock still appears in the grid.
                            _videoSw2List.Add(_tmpVideoSw2Mini);

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _videoSw2MiniToEdit))
                            {
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _videoSw2MiniToEdit);

                                // A failed examine closes the progress dialog, shows the error and
                                // returns at once. Modules not yet visited are not re-added.
                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    await ProgressAlert.CloseAsync();
                                    await DialogManager.ShowMessageAsync(this, (string)Resources["msgExamineDeviceErrorTitle"],
                                    (string)Resources["msgExamineDeviceError"],
                                    MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                // The connected flag and refresh timer are set only after a
                                // successful examine.
                                isVideoSWConnected = true;
                                tmrRefreshConnectedDevice.Start();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }
                        }

                        if (!Read)
                        {
                            dashboard.prgSettingsReaded.IsActive = false;
                            dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                            dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                            await DialogManager.ShowMessageAsync(this,
                                (string)Resources["msgTitle3"],
                                (string)Resources["msgMessage3"],
                                MessageDialogStyle.Affirmative, null);
                        }

                        await ProgressAlert.CloseAsync();
                        // The VideoSW grid is refreshed from its existing source, and the chosen
                        // module's row is then selected.
                        videoSW2.dgdVideoSW2Mini.Items.Refresh();

                        for (int i = 0; i < videoSW2.dgdVideoSW2Mini.Items.Count; i++)
                        {
                            ProV3VideoSw2Mini _tmpProIO = (ProV3VideoSw2Mini)videoSW2.dgdVideoSW2Mini.Items.GetItemAt(i);
                            if (_tmpProIO.MacString == selectedDevice.MacString)
                            {
                                videoSW2.dgdVideoSW2Mini.SelectedItem = _tmpProIO;
                                videoSW2.dgdVideoSW2Mini.ScrollIntoView(_tmpProIO);
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeUMPro4 == selectedDevice.DevType)
                    {
                        if (_lastCdnUsbStatus)//Envia el dispositivo seleccionado a la lista
                        {
                            // In CDN mode only the chosen UMPro4 is read, with its MAC and type
                            // copied into `_umproToEdit`.
                            _umproToEdit.MAC = selectedDevice.MAC;
                            _umproToEdit.DevType = selectedDevice.DevType;
                            _umproList.Clear();
                            _umproList.Add(_umproToEdit);
                        }

                        // This is the same snapshot-and-clear step on `_umproList` before it is
                        // rebuilt.
                        ProV3UMpro4Class[] _list = new ProV3UMpro4Class[_umproList.Count];
                        _umproList.CopyTo(_list);
                        _umproList.Clear();
                        //Recorriendo lista para obtener los datos
                        int inc = 0;

                        foreach (ProV3UMpro4Class _umPro in _list)
                        {
                            // `Read` is reset for each unit, so every unit that fails to unlock
                            // triggers its own failure message.
                            bool Read = false;
                            ProV3UMpro4Class _tmpUmpro = new ProV3UMpro4Class();
                            _tmpUmpro.AdoptDevice(_umPro);
                            // The unit is listed and bound to the inside-units grid before
                            // unlocking. That grid is shared with the MPro7 and xPro800 branches.
                            _umproList.Add(_tmpUmpro);
                            insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                            // The progress and `limit` logic match the MPro7 branch. For example,
                            // with `limit` 0, after one unit unlocks the loop stops at the next
                            // unit that is not the selected one.
                            ProgressAlert.SetProgress((double)inc / _list.Length);
                            if (inc > limit)
                            {
                                if (selectedDevice.MAC != _tmpUmpro.MAC)
                                    break;
                            }

                            // UMPro4 units always receive `pass`. There is no firmware-version
                            // bypass as in the MPro7 branch.
                            _tmpUmpro.PasswordToUnlock = pass;

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _tmpUmpro))
                            {
                                // `inc` counts unlocked units for the progress bar and the `limit`
                                // check.
                                inc++;
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _tmpUmpro);

                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    // Any exception from closing the progress dialog is swallowed,
                                    // so the error message still appears.
                                    try { await ProgressAlert.CloseAsync(); }
                                    catch { }

                                    await DialogManager.ShowMessageAsync(this, (string)Resources["msgExamineDeviceErrorTitle"],
                                    (string)Resources["msgExamineDeviceError"], MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                isUmproConnected = true;
                                tmrRefreshConnectedDevice.Start();

                                // In CDN mode a UMPro4 read disables the monitors, panels and both
                                // card-reading buttons.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = false;
                                    dashboard.btnPanels.IsEnabled = false;
                                    apartments.btnReadCards.IsEnabled = false;
                                    apartments.btnReadAllCards.IsEnabled = false;
                                }

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }

                            if (!Read)
                            {
                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"], MessageDialogStyle.Affirmative, null);
                            }
                        }

                        // Nulling the `DataContext` first makes the settings bindings re-evaluate
                        // against the rebuilt list.
                        insideUnits.insideUnitsSettings.DataContext = null;
                        insideUnits.insideUnitsSettings.DataContext = _umproList;

                        await ProgressAlert.CloseAsync();
                        insideUnits.dgdInsideUnits.Items.Refresh();

                        // This searches the inside-units grid for the chosen unit, copies the
                        // chosen device's type onto it and passes the row to the settings view.
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            object row = insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            ProV3UMpro4Class _tmpUmpro = (ProV3UMpro4Class)row;
                            if (_tmpUmpro.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = _tmpUmpro;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(_tmpUmpro);
                                    _tmpUmpro.DevType = selectedDevice.DevType;
                                    insideUnits.insideUnitsSettings.setData(ref row);
                                }));
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypePanelZS == selectedDevice.DevType)
                    {
                        //Envia el dispositivo seleccionado a la lista
                        if (_lastCdnUsbStatus)
                        {
                            // In CDN mode only the chosen panel is read, through `_panelZSToEdit`
                            // with its MAC and type copied in.
                            _panelZSToEdit.MAC = selectedDevice.MAC;
                            _panelZSToEdit.DevType = selectedDevice.DevType;
                            _panelZSList.Clear();
                            _panelZSList.Add(_panelZSToEdit);
                        }

                        // `_panelZSList` is snapshotted and cleared so successfully read panels
                        // can be added back during the loop.
                        ProV3PanelZSClass[] _list = new ProV3PanelZSClass[_panelZSList.Count];
                        _panelZSList.CopyTo(_list);
                        _panelZSList.Clear();

                        //Recorriendo lista para obtener los datos
                        foreach (ProV3PanelZSClass _panel in _list)
                        {
                            ProV3PanelZSClass _tmpPanel = new ProV3PanelZSClass();
                            _tmpPanel.AdoptDevice(_panel);
                            // The unlock and examine calls work on `_panelZSToEdit` by `ref`, so
                            // the field is pointed at the fresh copy first.
                            _panelZSToEdit = _tmpPanel;
                            _panelZSToEdit.PasswordToUnlock = pass;

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _panelZSToEdit))
                            {
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _panelZSToEdit);

                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this, 
                                        (string)Resources["msgExamineDeviceErrorTitle"],
                                        (string)Resources["msgExamineDeviceError"],
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                isPanelZSConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                // The type is copied from the chosen device after a successful
                                // read, before the panel is listed and the settings interface is
                                // chosen from it.
                                _tmpPanel.DevType = selectedDevice.DevType;

                                // Only successfully read panels go back into the list, which is
                                // then bound to both the panels and the apartments grids.
                                _panelZSList.Add(_tmpPanel);
                                panels.dgdPanelContent.ItemsSource = _panelZSList;
                                apartments.apartmentslist.dgdPanelContent.ItemsSource = _panelZSList;
                                panels.dgdPanelContent.Items.Refresh();
                                apartments.apartmentslist.dgdPanelContent.Items.Refresh();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                                panels.panelsettings.setPanelInterface(_tmpPanel.DevType);
                            }
                            else
                            {
                                // An unlock failure shows the failure message and moves on to the
                                // next panel. It does not abort the method.
                                if (ProgressAlert.IsOpen)
                                    await ProgressAlert.CloseAsync();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"],
                                    MessageDialogStyle.Affirmative, null);
                            }
                            // The sending process is finalized after every panel whose examine did
                            // not fail.
                            hwSender.FinalizeDeviceSendingProcess();
                        }

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();

                        // This selects and scrolls to the panels-grid row whose MAC matches the
                        // chosen device, stopping at the first match.
                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++)
                        {
                            object row = panels.dgdPanelContent.Items.GetItemAt(i);
                            ProV3PanelClass _tmpPanel = (ProV3PanelClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = _tmpPanel;
                                    panels.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }

                        // The apartments grid shares the list, so its matching row is selected as
                        // well.
                        for (int i = 0; i < apartments.apartmentslist.dgdPanelContent.Items.Count; i++)
                        {
                            object row = apartments.apartmentslist.dgdPanelContent.Items.GetItemAt(i);
                            ProV3PanelZSClass _tmpPanel = (ProV3PanelZSClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    apartments.apartmentslist.dgdPanelContent.SelectedItem = _tmpPanel;
                                    apartments.apartmentslist.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeModulo1x10 == selectedDevice.DevType)
                    {
                        //Envia el dispositivo seleccionado a la lista
                        if (_lastCdnUsbStatus)
                        {
                            // In CDN mode only the chosen module is read, through `_moduloToEdit`.
                            _moduloToEdit.MAC = selectedDevice.MAC;
                            _moduloToEdit.DevType = selectedDevice.DevType;
                            _moduloList.Clear();
                            _moduloList.Add(_moduloToEdit);
                        }

                        // `_moduloList` is snapshotted and cleared before the read loop refills
                        // it.
                        ProV3ModuloClass[] _list = new ProV3ModuloClass[_moduloList.Count];
                        _moduloList.CopyTo(_list);
                        _moduloList.Clear();

                        //Recorriendo lista para obtener los datos
                        foreach (ProV3ModuloClass _modulo in _list)
                        {
                            ProV3ModuloClass _tmpModulo = new ProV3ModuloClass();
                            _tmpModulo.AdoptDevice(_modulo);
                            // The field is pointed at the fresh copy because unlock and examine
                            // take it by `ref`.
                            _moduloToEdit = _tmpModulo;
                            _moduloToEdit.PasswordToUnlock = pass;

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _moduloToEdit))
                            {
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _moduloToEdit);

                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this,
                                        (string)Resources["msgExamineDeviceErrorTitle"],
                                        (string)Resources["msgExamineDeviceError"],
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                isModuloConnected = true;
                                tmrRefreshConnectedDevice.Start();
                                // After a successful read the module takes the chosen device's
                                // type. That type then drives `setPanelInterface` below.
                                _tmpModulo.DevType = selectedDevice.DevType;

                                _moduloList.Add(_tmpModulo);
                                // Modules are shown in the same panels and apartments grids used
                                // by the panel branches. Here they are bound to `_moduloList`.
                                panels.dgdPanelContent.ItemsSource = _moduloList;
                                apartments.apartmentslist.dgdPanelContent.ItemsSource = _moduloList;
                                panels.dgdPanelContent.Items.Refresh();
                                apartments.apartmentslist.dgdPanelContent.Items.Refresh();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                                panels.panelsettings.setPanelInterface(_tmpModulo.DevType);
                            }
                            else
                            {
                                // An unlock failure marks the read as failed and shows the
                                // message, then continues with the next module.
                                if (ProgressAlert.IsOpen)
                                    await ProgressAlert.CloseAsync();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"],
                                    MessageDialogStyle.Affirmative, null);
                            }

                            // Finalizing runs after each module unless the method already returned
                            // on an examine failure.
                            hwSender.FinalizeDeviceSendingProcess();
                        }

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();

                        // This selects the chosen module's row in both grids, matched by
                        // `MacString` and stopping at the first match.
                        for (int i = 0; i < panels.dgdPanelContent.Items.Count; i++)
                        {
                            object row = panels.dgdPanelContent.Items.GetItemAt(i);
                            ProV3ModuloClass _tmpPanel = (ProV3ModuloClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    panels.dgdPanelContent.SelectedItem = _tmpPanel;
                                    panels.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }

                        for (int i = 0; i < apartments.apartmentslist.dgdPanelContent.Items.Count; i++)
                        {
                            object row = apartments.apartmentslist.dgdPanelContent.Items.GetItemAt(i);
                            ProV3ModuloClass _tmpPanel = (ProV3ModuloClass)row;
                            if (_tmpPanel.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    apartments.apartmentslist.dgdPanelContent.SelectedItem = _tmpPanel;
                                    apartments.apartmentslist.dgdPanelContent.ScrollIntoView(_tmpPanel);
                                }));
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeChasisPro == selectedDevice.DevType || ProV3DeviceClass.eDevType.eDevTypeVideoPro == selectedDevice.DevType)
                    {
                        // This branch serves both ChasisPro and VideoPro types. In CDN mode the
                        // chosen type is copied into `_xpro800ToEdit`, so the two stay distinct.
                        if (_lastCdnUsbStatus)//Envia el dispositivo seleccionado a la lista de XPRO800sClass
                        {
                            _xpro800ToEdit.MAC = selectedDevice.MAC;
                            _xpro800ToEdit.DevType = selectedDevice.DevType;
                            _xpro800List.Clear();
                            _xpro800List.Add(_xpro800ToEdit);
                        }

                        // `_xpro800List` is snapshotted and cleared before being rebuilt.
                        ProV3xPro800Class[] _list = new ProV3xPro800Class[_xpro800List.Count];
                        _xpro800List.CopyTo(_list);
                        _xpro800List.Clear();
                        //Recorriendo lista para obtener los datos
                        int inc = 0;

                        foreach (ProV3xPro800Class _xpro in _list)
                        {
                            // `Read` is reset for each unit, giving one failure message per unit
                            // that does not unlock.
                            bool Read = false;
                            ProV3xPro800Class _tmpXpro = new ProV3xPro800Class();
                            _tmpXpro.AdoptDevice(_xpro);
                            _xpro800List.Add(_tmpXpro);
                            insideUnits.dgdInsideUnits.ItemsSource = _xpro800List;
                            // The progress and `limit` cut-off work as in the MPro7 branch, with
                            // units listed before the cut-off check.
                            ProgressAlert.SetProgress((double)inc / _list.Length);
                            if (inc > limit)
                            {
                                if (selectedDevice.MAC != _tmpXpro.MAC)
                                    break;
                            }

                            // These units are unlocked with `pass`, with no version bypass.
                            _tmpXpro.PasswordToUnlock = pass;

                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == communicator.UnlockProV3Device(ref hwSender, ref _tmpXpro))
                            {
                                inc++;
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _tmpXpro);

                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this, 
                                        (string)Resources["msgExamineDeviceErrorTitle"],
                                        (string)Resources["msgExamineDeviceError"],
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                isxpro800Connected = true;
                                tmrRefreshConnectedDevice.Start();

                                // In CDN mode reading one of these units disables the monitors,
                                // panels and card-reading buttons.
                                if (_lastCdnUsbStatus)
                                {
                                    dashboard.btnMonitors.IsEnabled = false;
                                    dashboard.btnPanels.IsEnabled = false;
                                    apartments.btnReadCards.IsEnabled = false;
                                    apartments.btnReadAllCards.IsEnabled = false;
                                }

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }

                            if (!Read)
                            {
                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"], MessageDialogStyle.Affirmative, null);
                            }
                        }

                        // The `DataContext` reset forces the settings bindings to pick up the
                        // rebuilt `_xpro800List`.
                        insideUnits.insideUnitsSettings.DataContext = null;
                        insideUnits.insideUnitsSettings.DataContext = _xpro800List;

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();
                        insideUnits.dgdInsideUnits.Items.Refresh();

                        // The chosen unit's row is selected. Its `DevType` is set from the chosen
                        // device so the settings view can tell ChasisPro from VideoPro.
                        for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                        {
                            object row = insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                            ProV3xPro800Class _tmpXpro = (ProV3xPro800Class)row;
                            if (_tmpXpro.MacString == selectedDevice.MacString)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    insideUnits.dgdInsideUnits.SelectedItem = _tmpXpro;
                                    insideUnits.dgdInsideUnits.ScrollIntoView(_tmpXpro);
                                    _tmpXpro.DevType = selectedDevice.DevType;
                                    insideUnits.insideUnitsSettings.setData(ref row);
                                }));
                                break;
                            }
                        }
                    }
                    else if (ProV3DeviceClass.eDevType.eDevTypeMultigate == selectedDevice.DevType)
                    {
                        // Unlike other branches, this runs in every USB mode. The list is always
                        // reduced to the chosen gateway, so the loop below runs exactly once.
                        _multigateToEdit.MAC = selectedDevice.MAC;
                        _multigateList.Clear();
                        _multigateList.Add(_multigateToEdit);

                        ProV3MultigateClass[] _list = new ProV3MultigateClass[_multigateList.Count];
                        _multigateList.CopyTo(_list);
                        _multigateList.Clear();
                        // `Read` stays false if the password text cannot be parsed or the unlock
                        // fails. Either case leads to the failure message after the loop.
                        bool Read = false;

                        foreach (ProV3MultigateClass _multigate in _list)
                        {
                            ProV3MultigateClass _tmpMultigate = new ProV3MultigateClass();
                            _tmpMultigate.AdoptDevice(_multigate);
                            // `DevType` is set from the chosen device before unlocking, so the
                            // listed item carries it even when the read fails.
                            _tmpMultigate.DevType = selectedDevice.DevType;
                            ushort mgmtPass;
                            if (!ushort.TryParse(devices.pwdManagementPassword.Text, out mgmtPass))
                            {
                                _multigateList.Add(_tmpMultigate);
                                continue;
                            }
                            _tmpMultigate.PasswordToUnlock = mgmtPass;
                            // The gateway is added to the list after the unlock attempt, whatever
                            // the status.
                            CommunicationClass.eCommExaminationStatus status = communicator.UnlockProV3Device(ref hwSender, ref _tmpMultigate);

                            _multigateList.Add(_tmpMultigate);
                            //Desbloqueando
                            if (CommunicationClass.eCommExaminationStatus.eCommUnlocked == status)
                            {
                                Read = true;
                                //Leyendo
                                CommunicationClass.eCommExaminationStatus e = communicator.ExamineProV3Device(ref hwSender, ref _tmpMultigate);

                                // A failed examine aborts the method before the grid is refreshed
                                // or the settings are filled.
                                if (CommunicationClass.eCommExaminationStatus.eCommOk != e)
                                {
                                    if (ProgressAlert.IsOpen)
                                        await ProgressAlert.CloseAsync();

                                    await DialogManager.ShowMessageAsync(this,
                                        (string)Resources["msgExamineDeviceErrorTitle"],
                                        (string)Resources["msgExamineDeviceError"],
                                        MessageDialogStyle.Affirmative, null);
                                    return;
                                }

                                isMultigateConnected = true;
                                tmrRefreshConnectedDevice.Start();

                                dashboard.prgSettingsReaded.IsActive = false;
                                dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                                dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                            }
                        }

                        if (!Read)
                        {
                            dashboard.prgSettingsReaded.IsActive = false;
                            dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                            dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

                            await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle3"], (string)Resources["msgMessage3"],
                                MessageDialogStyle.Affirmative, null);
                        }

                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();
                        // After refresh, the matching row is selected and its object is passed to
                        // `SetMultigateData` to fill the settings view.
                        multigate.dgdDevices.Items.Refresh();

                        for (int i = 0; i < multigate.dgdDevices.Items.Count; i++)
                        {
                            ProV3MultigateClass _tmpMultigate = (ProV3MultigateClass)multigate.dgdDevices.Items.GetItemAt(i);
                            if (_tmpMultigate.MacString == selectedDevice.MacString)
                            {
                                multigate.dgdDevices.SelectedItem = _tmpMultigate;
                                multigate.dgdDevices.ScrollIntoView(_tmpMultigate);
                                multigate.multigateSettings.SetMultigateData(_tmpMultigate);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Types with no branch, including `eDevTypeUnknown`, end here. The user
                        // sees an unknown-device message with an empty title, and the read is
                        // marked failed.
                        if (ProgressAlert.IsOpen)
                            await ProgressAlert.CloseAsync();

                        await DialogManager.ShowMessageAsync(this, "", (string)Resources["txtUnknowDevice"], MessageDialogStyle.Affirmative, null);

                        dashboard.prgSettingsReaded.IsActive = false;
                        dashboard.imgSettingsReaded.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                        dashboard.imgSettingsReaded.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // No devices were found, so the progress dialog is closed and the no-device
                // message is shown.
                if (ProgressAlert.IsOpen)
                    await ProgressAlert.CloseAsync();

                await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle4"], (string)Resources["msgMessage4"], MessageDialogStyle.Affirmative, null);
            }
        }
    }
}
