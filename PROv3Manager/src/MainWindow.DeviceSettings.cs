/*
 * Reads device settings over the shared communicator and hwSender, binds the results to the
 * settings views, and writes UI choices back into the selected devices. A read casts the device,
 * calls AdoptDevice, settles the unlock state, runs ExamineProV3Device, closes ProgressAlert,
 * shows a message, and then fills grids or DataContext. The per-type fields such as _ioMiniToEdit
 * and _videoSw2MiniToEdit pass a device from the saved* methods to the matching set* method.
 * hwChecker._checkDeviceOrder is switched off around several hardware exchanges and switched back
 * on afterwards. ResetFTDI and ClearAllLists rebuild the hardware objects and empty the device
 * lists, and SaveToLog appends exceptions to a daily text file.
 */
using HardwareCommunicator;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace PROv3Manager
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Settings are read only when unlockstatus ends up as eCommES_unblocked. That happens when FlagUnlock
        /// is already set, or when an mPro7 reports firmware below 3.0.7. Any exception, including
        /// a failed cast or version parse, ends the method silently in the outer catch.
        /// </summary>
        public void setInsideUnitSettings(object device)
        {
                    // The outer try covers the unlock decision, the read, and the grid filling, so
                    // a failure at any step leaves the grid as it was at that point and shows no
                    // message.
                    try
                    {
                        ProV3DeviceClass proV3DeviceClass = (ProV3DeviceClass)device;
                        // AdoptDevice runs on every call, before the unlock decision, with the
                        // device passed as its own argument.
                        proV3DeviceClass.AdoptDevice(proV3DeviceClass);
                        CommunicationClass.eCommExaminationStatus unlockstatus;
                        if (proV3DeviceClass.DevType == ProV3DeviceClass.eDevType.eDT_MPRO7)
                        {
                            // System.Version compares each component as a number. "3.0.6" is below
                            // "3.0.7", so the unit counts as unlocked without checking FlagUnlock.
                            // "3.0.10" and "3.1" both compare above "3.0.7", so FlagUnlock decides
                            // for them. A string with fewer than two parts, such as "3", makes
                            // Parse throw.
                            System.Version correctVer = System.Version.Parse(proV3DeviceClass.SoftVerString);
                            System.Version version = System.Version.Parse("3.0.7");
                            // On firmware at or above 3.0.7, the flag is read through a
                            // ProV3Mpro7Class cast of the original argument, not through the
                            // base-class variable used in the other branch.
                            if (correctVer < version)
                            {
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            }
                            else if (((ProV3Mpro7Class)device).FlagUnlock)
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            else
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_blocked;
                        }
                        else
                        {
                            // Every non-MPRO7 type relies only on FlagUnlock. Unlike
                            // setPanelSettings, no unlock exchange is sent to the device here.
                            if (proV3DeviceClass.FlagUnlock)
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            else
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_blocked;
                        }

                        // A blocked result skips everything below, so no message is shown and
                        // ProgressAlert is not closed by this method.
                        if (unlockstatus == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                        {
                            // Read settings
                            CommunicationClass.eCommExaminationStatus status = CommunicationClass.eCommExaminationStatus.eCommES_error;

                            // Any other DevType leaves status at eCommES_error, so it falls through
                            // to the error dialog below.
                            switch (proV3DeviceClass.DevType)
                            {
                                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                                    {
                                        // ExamineProV3Device takes a ref of a specific class, so
                                        // the object is first cast into a local of that exact
                                        // type. The outer variable device keeps its own reference
                                        // even if the call assigns something else to p.
                                        ProV3xPro800Class p = (ProV3xPro800Class)device;
                                        status = communicator.ExamineProV3Device(ref hwSender, ref p);
                                    }
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                                    {
                                        ProV3Mpro7Class m = (ProV3Mpro7Class)device;
                                        status = communicator.ExamineProV3Device(ref hwSender, ref m);
                                    }
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                                case ProV3DeviceClass.eDevType.eDT_UPRO:
                                    {
                                        ProV3UMpro4Class m = (ProV3UMpro4Class)device;
                                        status = communicator.ExamineProV3Device(ref hwSender, ref m);
                                    }
                                    break;
                            }


                            // CloseAsync and ShowMessageAsync are not awaited, so the grid filling
                            // below starts while the dialog is still opening.
                            if (status == CommunicationClass.eCommExaminationStatus.eCommES_ok)
                            {
                                if (ProgressAlert.IsOpen)
                                    ProgressAlert.CloseAsync();
                                DialogManager.ShowMessageAsync(this, Resources["msgSettingReadedTitle"].ToString(), Resources["msgSettingReaded"].ToString(), MessageDialogStyle.Affirmative, null);
                            }
                            else
                            {
                                // The return sits inside the try. If a dialog call throws before
                                // it is reached, the empty catch lets execution continue into the
                                // grid filling below.
                                try
                                {
                                    if (ProgressAlert.IsOpen)
                                        ProgressAlert.CloseAsync();
                                    DialogManager.ShowMessageAsync(this, Resources["msgExamineDeviceErrorTitle"].ToString(), Resources["msgExamineDeviceError"].ToString(), MessageDialogStyle.Affirmative, null);

                                    return;
                                }
                                catch
                                {

                                }
                            }

                            // After a successful read, MPRO7 firmware below 3.0.7 gets FlagUnlock
                            // set on the object itself. Later FlagUnlock checks on it, such as the
                            // one in savedInsideUnitSettings, therefore treat it as unlocked.
                            if (proV3DeviceClass.DevType == ProV3DeviceClass.eDevType.eDT_MPRO7)
                            {
                                System.Version correctVer = System.Version.Parse(proV3DeviceClass.SoftVerString);
                                System.Version version = System.Version.Parse("3.0.7");
                                if (correctVer < version)
                                {
                                    proV3DeviceClass.FlagUnlock = true;
                                }
                            }

                            // Clearing ItemsSource first makes the grid rebind even when the same
                            // list instance, such as _monitorList, is assigned again. A DevType
                            // not handled below leaves the grid empty.
                            insideUnits.dgdInsideUnits.ItemsSource = null;
                            switch (proV3DeviceClass.DevType)
                            {
                                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                                    // Only units of the exact same DevType are listed, so
                                    // eDT_xPRO800 and eDT_xPRO800V units never share the grid.
                                    List<ProV3xPro800Class> list9 = new List<ProV3xPro800Class>();
                                    // The foreach casts each element to ProV3xPro800Class, so a
                                    // list element of another class would throw and end the method
                                    // in the outer catch.
                                    foreach (ProV3xPro800Class device4 in _xpro800List)
                                    {
                                        if (device4.DevType == proV3DeviceClass.DevType)
                                            list9.Add(device4);
                                    }
                                    insideUnits.dgdInsideUnits.ItemsSource = list9;
                                    _xpro800ToEdit = ((ProV3xPro800Class)device);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                                    // MPRO7 binds the shared _monitorList itself, without a
                                    // DevType filter or a copy, so changes to that list are what
                                    // the grid shows.
                                    insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                                    _monitorToEdit = ((ProV3Mpro7Class)device);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                                case ProV3DeviceClass.eDevType.eDT_UPRO:
                                    List<ProV3UMpro4Class> list7 = new List<ProV3UMpro4Class>();
                                    foreach (ProV3UMpro4Class device2 in _umproList)
                                    {
                                        if (device2.DevType == proV3DeviceClass.DevType)
                                        {
                                            list7.Add(device2);
                                        }
                                    }

                                    insideUnits.dgdInsideUnits.ItemsSource = list7;
                                    _umproToEdit = ((ProV3UMpro4Class)device);
                                    break;
                            }//End of switch

                            // setData receives the untyped argument, not one of the typed locals
                            // used for the exchange.
                            insideUnits.insideUnitsSettings.setData(ref device);
                            // Finds the grid row whose MacString equals the edited device's and
                            // selects the first match only. With no match, the selection stays as
                            // the rebinding left it.
                            for (int i = 0; i < insideUnits.dgdInsideUnits.Items.Count; i++)
                            {
                                object item = insideUnits.dgdInsideUnits.Items.GetItemAt(i);
                                ProV3DeviceClass add = (ProV3DeviceClass)item;
                                if (add.MacString == proV3DeviceClass.MacString)
                                {
                                    // Dispatcher.Invoke runs the delegate synchronously on the UI
                                    // thread, so the selection is in place before the loop breaks.
                                    Dispatcher.Invoke(() =>
                                    {
                                        insideUnits.dgdInsideUnits.SelectedItem = add;
                                        insideUnits.dgdInsideUnits.ScrollIntoView(add);
                                    });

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
        /// The argument is overwritten at once with _ioMiniToEdit, which savedIO60Settings sets, so
        /// the value passed in is never used. The result is that examined object, or null on a
        /// failed read or any exception, including a null _ioMiniToEdit reaching AdoptDevice.
        /// </summary>
        public ProV3IoMiniClass setProIOSettings(ProV3IoMiniClass proIOToEdit)
        {
            try
            {
                proIOToEdit = _ioMiniToEdit;
                proIOToEdit.AdoptDevice(proIOToEdit);
                // No unlock step or FlagUnlock check precedes the read for this device class.
                CommunicationClass.eCommExaminationStatus status = communicator.ExamineProV3Device(ref hwSender, ref proIOToEdit);
                if (status != CommunicationClass.eCommExaminationStatus.eCommES_ok)
                {
                    try
                    {
                        if (ProgressAlert.IsOpen)
                            ProgressAlert.CloseAsync();
                        DialogManager.ShowMessageAsync(this, Resources["msgExamineDeviceErrorTitle"].ToString(), Resources["msgExamineDeviceError"].ToString(), MessageDialogStyle.Affirmative, null);

                    }
                    catch
                    {

                    }
                    // Null here means the read failed after the error dialog was requested, so
                    // callers must check for null before using the result.
                    return null;
                }
                if (ProgressAlert.IsOpen)
                    ProgressAlert.CloseAsync();
                DialogManager.ShowMessageAsync(this, Resources["msgSettingReadedTitle"].ToString(), Resources["msgSettingReaded"].ToString(), MessageDialogStyle.Affirmative, null);
                return proIOToEdit;
            }catch
            {
                return null;
            }
            
        }

        /// <summary>
        /// Mirrors setProIOSettings: the argument is replaced by _videoSw2MiniToEdit, which
        /// savedVideoSW2Settings stores. The result is that object, or null on failure or
        /// exception.
        /// </summary>
        public ProV3VideoSw2Mini setVideoSW2Settings(ProV3VideoSw2Mini videoSw2Edit)
        {
            try
            {
                videoSw2Edit = _videoSw2MiniToEdit;
                videoSw2Edit.AdoptDevice(videoSw2Edit);
                CommunicationClass.eCommExaminationStatus status = communicator.ExamineProV3Device(ref hwSender, ref videoSw2Edit);
                if (status != CommunicationClass.eCommExaminationStatus.eCommES_ok)
                {
                    try
                    {
                        if (ProgressAlert.IsOpen)
                            ProgressAlert.CloseAsync();
                        DialogManager.ShowMessageAsync(this, Resources["msgExamineDeviceErrorTitle"].ToString(), Resources["msgExamineDeviceError"].ToString(), MessageDialogStyle.Affirmative, null);

                    }
                    catch
                    {

                    }
                    return null;
                }
                if (ProgressAlert.IsOpen)
                    ProgressAlert.CloseAsync();
                DialogManager.ShowMessageAsync(this, Resources["msgSettingReadedTitle"].ToString(), Resources["msgSettingReaded"].ToString(), MessageDialogStyle.Affirmative, null);
                return videoSw2Edit;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Panels differ from inside units because a panel not flagged as unlocked is sent an
        /// unlock request before the read.
        /// </summary>
        public void setPanelSettings(object panelEdit)
        {
            try
            {
                ProV3DeviceClass panelEditx = (ProV3DeviceClass)panelEdit;
                panelEditx.AdoptDevice(panelEditx);

                // Both statuses start as eCommES_error, so a DevType not handled by the switch, or
                // a failed unlock, ends at the error dialog.
                CommunicationClass.eCommExaminationStatus unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_error;
                CommunicationClass.eCommExaminationStatus status = CommunicationClass.eCommExaminationStatus.eCommES_error;

                // Device-order checking by hwChecker is turned off only for the length of the
                // unlock and read exchanges.
                hwChecker._checkDeviceOrder = false;
                switch (panelEditx.DevType)
                {
                    case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                        {
                            ProV3PanelClass p = (ProV3PanelClass)panelEdit;
                            // A panel already flagged as unlocked skips the unlock exchange.
                            // Examine runs only when unlockstatus is eCommES_unblocked, whether that was set
                            // here or returned by UnlockProV3Device.
                            if (panelEditx.FlagUnlock)
                            {
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            }
                            else
                            {
                                unlockstatus = communicator.UnlockProV3Device(ref hwSender, ref p);
                            }
                            if (unlockstatus == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                status = communicator.ExamineProV3Device(ref hwSender, ref p);
                            }
                        }
                        break;
                    case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                        {
                            // The ZS panel follows the same unlock-then-examine rule as the NP
                            // panel, with its own typed local for the ref calls.
                            ProV3PanelZSClass p = (ProV3PanelZSClass)panelEdit;
                            if (panelEditx.FlagUnlock)
                            {
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            }
                            else
                            {
                                unlockstatus = communicator.UnlockProV3Device(ref hwSender, ref p);
                            }

                            if (unlockstatus == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                status = communicator.ExamineProV3Device(ref hwSender, ref p);
                            }
                        }
                        break;
                    case ProV3DeviceClass.eDevType.eDT_MODULO:
                        {
                            // Modulo devices use the same rule, with a ProV3ModuloClass local.
                            ProV3ModuloClass p = (ProV3ModuloClass)panelEdit;
                            if (panelEditx.FlagUnlock)
                            {
                                unlockstatus = CommunicationClass.eCommExaminationStatus.eCommES_unblocked;
                            }
                            else
                            {
                                unlockstatus = communicator.UnlockProV3Device(ref hwSender, ref p);
                            }

                            if (unlockstatus == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                            {
                                status = communicator.ExamineProV3Device(ref hwSender, ref p);
                            }
                        }
                        break;
                }
                hwChecker._checkDeviceOrder = true;
                // panels.devType is set before the status check, so it changes even when reading
                // fails.
                panels.devType = panelEditx.DevType;
                if (status == CommunicationClass.eCommExaminationStatus.eCommES_ok)
                {
                    if (ProgressAlert.IsOpen)
                        ProgressAlert.CloseAsync();
                    DialogManager.ShowMessageAsync(this, Resources["msgSettingReadedTitle"].ToString(), Resources["msgSettingReaded"].ToString(), MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    try
                    {
                        if (ProgressAlert.IsOpen)
                            ProgressAlert.CloseAsync();
                        DialogManager.ShowMessageAsync(this, Resources["msgExamineDeviceErrorTitle"].ToString(), Resources["msgExamineDeviceError"].ToString(), MessageDialogStyle.Affirmative, null);

                    }
                    catch
                    {

                    }

                    return;
                }
                // GetPanelInterface runs only after a successful read. Items.Refresh makes the
                // panel grid re-read its rows so the changed values appear.
                GetPanelInterface(panelEdit);
                panels.dgdPanelContent.Items.Refresh();


            } catch
            {

            }
        }

        /// <summary>
        /// Nothing is shown at all unless UnlockProV3Device returns eCommES_unblocked.
        /// </summary>
        public void setMultigateSettings(ProV3MultigateClass multigateEdit)
        {
            try
            {
                // A null argument throws here and is swallowed by the outer catch without any
                // message.
                multigateEdit.AdoptDevice(multigateEdit);
                // Unlike panels, there is no FlagUnlock shortcut: the unlock exchange is sent on
                // every call.
                if (communicator.UnlockProV3Device(ref hwSender, ref multigateEdit) == CommunicationClass.eCommExaminationStatus.eCommES_unblocked)
                {
                    if (communicator.ExamineProV3Device(ref hwSender, ref multigateEdit) == CommunicationClass.eCommExaminationStatus.eCommES_ok)
                    {
                        if (ProgressAlert.IsOpen)
                            ProgressAlert.CloseAsync();
                        DialogManager.ShowMessageAsync(this, Resources["msgSettingReadedTitle"].ToString(), Resources["msgSettingReaded"].ToString(), MessageDialogStyle.Affirmative, null);
                    }
                    else
                    {
                        try
                        {
                            if (ProgressAlert.IsOpen)
                                ProgressAlert.CloseAsync();
                            DialogManager.ShowMessageAsync(this, Resources["msgExamineDeviceErrorTitle"].ToString(), Resources["msgExamineDeviceError"].ToString(), MessageDialogStyle.Affirmative, null);

                        }
                        catch
                        {

                        }


                        return;
                    }

                    // Refreshes the device grid so its rows show the values just read.
                    multigate.dgdDevices.Items.Refresh();

                    // Setting DataContext to null first forces every binding to re-evaluate even
                    // when the same object is assigned again.
                    multigate.multigateSettings.DataContext = null;
                    multigate.multigateSettings.DataContext = multigateEdit;
                    // "D4" pads the password to four digits, so 7 becomes "0007".
                    multigate.multigateSettings.txtNewAdministratorPassword.Text = multigateEdit.Password.ToString("D4");

                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// The settings view is enabled only for a device whose FlagUnlock is set. The cast sits
        /// outside the try, so an argument that is not a ProV3DeviceClass throws to the caller.
        /// </summary>
        public void savedInsideUnitSettings(object device)
        {
            insideUnits.insideUnitsSettings.DataContext = null;
            insideUnits.insideUnitsSettings.DataContext = device;
            if (((ProV3DeviceClass)device).FlagUnlock)
            {
                insideUnits.insideUnitsSettings.IsEnabled = true;
            }
            else
            {
                insideUnits.insideUnitsSettings.IsEnabled = false;
            }

            try
            {
                // The loop does not break, so when several entries share the DevType the last one
                // ends up selected. An item that is not a Device makes the foreach cast throw, and
                // the catch leaves the selection made so far.
                foreach (Device dev in btnDeviceSelect.Items)
                {
                    if (dev.DevType == ((ProV3DeviceClass)device).DevType)
                    {
                        btnDeviceSelect.SelectedItem = dev;
                    }
                }
            }
            catch
            {

            }

        }

        public void savedVideoSW2Settings(ProV3VideoSw2Mini videoSW2ToEdit)
        {
            modules.videoSW2MiniSettings.DataContext = null;
            modules.videoSW2MiniSettings.DataContext = videoSW2ToEdit;
            // The dipswitch mode is passed to the view after DataContext is set, so the view reads
            // from the new object.
            modules.videoSW2MiniSettings.setModeConfigFromDpsw(videoSW2ToEdit.ModeConfigFromDpsw1);

            // Stored so that a later setVideoSW2Settings call examines this same object.
            _videoSw2MiniToEdit = videoSW2ToEdit;

            try
            {
                foreach (Device dev in btnDeviceSelect.Items)
                {
                    if (dev.DevType == ((ProV3DeviceClass)videoSW2ToEdit).DevType)
                    {
                        btnDeviceSelect.SelectedItem = dev;
                    }
                }
            }
            catch
            {

            }
        }

        public void savedIO60Settings(ProV3IoMiniClass ioMiniToEdit)
        {
            modules.proIOSettings.DataContext = null;
            modules.proIOSettings.DataContext = ioMiniToEdit;
            // The four mode setters run after DataContext is assigned. Each one passes a single
            // enum value from the device to the view.
            modules.proIOSettings.setModeConfigFromDpsw(ioMiniToEdit.ModeConfigFromDpsw1);
            modules.proIOSettings.setModeOutputStable(ioMiniToEdit.ModeOutputStable1);
            modules.proIOSettings.seteLock(ioMiniToEdit.ModeOutputWithElock1);
            modules.proIOSettings.setModeOutputMode(ioMiniToEdit.ModeOutputMode1);
            // Stored so that a later setProIOSettings call examines this same object.
            _ioMiniToEdit = ioMiniToEdit;

            try
            {
                foreach (Device dev in btnDeviceSelect.Items)
                {
                    if (dev.DevType == ((ProV3DeviceClass)ioMiniToEdit).DevType)
                    {
                        btnDeviceSelect.SelectedItem = dev;
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Only rebinds the multigate settings view, with the same null-then-set step that forces a
        /// refresh.
        /// </summary>
        public void savedMultigateSettings(ProV3MultigateClass multigateToEdit)
        {
            multigate.multigateSettings.DataContext = null;
            multigate.multigateSettings.DataContext = multigateToEdit;
        }

        /// <summary>
        /// Writes to whichever instance _panelToEdit holds. ClearAllLists replaces it with a fresh
        /// ProV3PanelClass, so values set before a clear are not kept.
        /// </summary>
        public void SetElectrolockType(ProV3PanelClass.eLockType electrolockType)
        {
            _panelToEdit.ElockType = electrolockType;
        }

        public void SetInputType(bool inputType)
        {
            _panelToEdit.InputType = inputType;
        }

        /// <summary>
        /// Works on the row selected in the grid. With no selection the null reference throws, the
        /// catch swallows it, and nothing changes. true maps to Dipswitch and false maps to Memory.
        /// </summary>
        public void setDpswVideoSW2Mini(bool dipswitch)
        {
            try
            {
                ProV3VideoSw2Mini device = (ProV3VideoSw2Mini)modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItem;

                if (dipswitch)
                    device.ModeConfigFromDpsw1 = ProV3VideoSw2Mini.ModeConfigFromDpsw.Dipswitch;
                else
                    device.ModeConfigFromDpsw1 = ProV3VideoSw2Mini.ModeConfigFromDpsw.Memory;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets every ProIO mode of the selected row in one call. Both eLock branches set
        /// ModeOutputMode1 the same way, so the output mode depends only on modeIO. For example,
        /// eLock false, modeIO true and bistable false give Disabled, InputOutput and Monostable.
        /// </summary>
        public void setDpswProIO60(bool dipswitch, bool eLock, bool modeIO, bool bistable)
        {
            try
            {
                ProV3IoMiniClass device = (ProV3IoMiniClass)modules.proIOSettings.dgdProIOs.SelectedItem;

                if (dipswitch)
                    device.ModeConfigFromDpsw1 = ProV3IoMiniClass.ModeConfigFromDpsw.Dipswitch;
                else
                    device.ModeConfigFromDpsw1 = ProV3IoMiniClass.ModeConfigFromDpsw.Memory;

                if (eLock)
                {
                    device.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Enabled;

                    if (modeIO)
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.InputOutput;
                    else
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OutputOnly;
                }
                else
                {
                    device.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Disabled;

                    if (modeIO)
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.InputOutput;
                    else
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OutputOnly;
                }

                if (bistable)
                {
                    device.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Bistable;
                }
                else
                {
                    device.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Monostable;
                }
            }
            catch
            {

            }
        }

        //ProIO
        public void setModeOutputProIO60(bool eLock, bool modeIO)
        {
            try
            {
                ProV3IoMiniClass device = (ProV3IoMiniClass)modules.proIOSettings.dgdProIOs.SelectedItem;

                if (eLock)
                {
                    device.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Enabled;

                    if (modeIO)
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.InputOutput;
                    else
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OutputOnly;
                }
                else
                {
                    device.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Disabled;

                    if (modeIO)
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.InputOutput;
                    else
                        device.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OutputOnly;
                }
            }
            catch
            {

            }
        }

        //ProIO
        public void setModeOutputStableProIO60(bool bistable)
        {
            // Sets only the stability mode of the selected row: true gives Bistable and false
            // gives Monostable.
            try
            {
                ProV3IoMiniClass device = (ProV3IoMiniClass)modules.proIOSettings.dgdProIOs.SelectedItem;
                if (bistable)
                {
                    device.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Bistable;
                }
                else
                {
                    device.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Monostable;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Device-order checking is turned off only for the read of the name list from
        /// _moduloToEdit. An exception in the call would skip turning it back on.
        /// </summary>
        public void ReadNameList()
        {
            hwChecker._checkDeviceOrder = false;
            communicator.GetListNameFromDevice(ref hwSender, _moduloToEdit);
            hwChecker._checkDeviceOrder = true;
        }

        /// <summary>
        /// Builds a fixed list of three entries and writes it to _moduloToEdit. The entries go out
        /// in insertion order, not sorted by Address.
        /// </summary>
        public void SetNameList()
        {
            List<NameListEntry> list = new List<NameListEntry>();
            NameListEntry entry1 = new NameListEntry();
            entry1.Address = 0x1023;
            entry1.Alias = 4548489;
            entry1.Name = "1. Test Testowy";
            list.Add(entry1);
            NameListEntry entry2 = new NameListEntry();
            entry2.Address = 0x0012;
            entry2.Alias = 257;
            entry2.Name = "12. Jan Nowak";
            list.Add(entry2);
            NameListEntry entry3 = new NameListEntry();
            entry3.Address = 0x0001;
            entry3.Alias = 17;
            entry3.Name = "2. Ędward Życki";
            list.Add(entry3);

            // The write is bracketed the same way as ReadNameList, with device-order checking
            // turned off and then back on.
            hwChecker._checkDeviceOrder = false;
            communicator.SetListNameToDevice(ref hwSender, _moduloToEdit, list);
            hwChecker._checkDeviceOrder = true;
        }

        /// <summary>
        /// Content and the Resources indexer are both object, so == compares references. A case
        /// matches only when the label holds the very resource object, not merely equal text. The
        /// error key is tested first, and no match gives "lblProgrammerNone".
        /// </summary>
        string CheckProgrammerName
        {
            get
            {
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerError"])
                    return "lblProgrammerError";
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerNone"])
                    return "lblProgrammerNone";
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerCdn"])
                    return "lblProgrammerCdn";
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerPro"])
                    return "lblProgrammerPro";
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerProST"])
                    return "lblProgrammerProST";
                return "lblProgrammerNone";
            }
        }

        /// <summary>
        /// Maps the top-bar text back to its resource key by comparing strings, in the listed
        /// order. No match gives "". A null Content or a missing resource throws inside ToString,
        /// which the catch also turns into "".
        /// </summary>
        string CheckTopBarTitle()
        {
            try
            {
                if (lblTopBarTitle.Content.ToString() == Resources["btnPanelsTitle"].ToString())
                {
                    return "btnPanelsTitle";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["btnApartments"].ToString())
                {
                    return "btnApartments";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["btnMonitorsTitle"].ToString())
                {
                    return "btnMonitorsTitle";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["btnSoftware"].ToString())
                {
                    return "btnSoftware";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["SelectDevice"].ToString())
                {
                    return "SelectDevice";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["ProIO"].ToString())
                {
                    return "ProIO";
                }
                else if (lblTopBarTitle.Content.ToString() == Resources["VideoSW2Mini"].ToString())
                {
                    return "VideoSW2Mini";
                }
                return "";
            }
            catch
            {
                return "";
            }
            
        }

        /// <summary>
        /// Rebuilds the whole hardware layer. Timers stop first so their ticks stop reaching the
        /// objects being replaced. Then both device threads are aborted, the communicator is
        /// disposed, and fresh communicator and sender instances are created.
        /// </summary>
        public void ResetFTDI()
        {
            usbCheckingTimer.Stop();
            tmrRefreshConnectedDevice.Stop();
            hwChecker.deviceCheckerThread.Abort();
            hwSender.deviceCheckerThread.Abort();
            communicator.Dispose();
            communicator = new CommunicationClass();
            hwSender = new HardwareCommunicatorClass();
            try
            {
                // Creation of checking communicator which scans connection and creates device list
                hwChecker = HardwareCommunicatorClass.CreateChecker();
                hwChecker.EnableDeviceChecking();
            }
            catch (Exception ex)
            {
                SaveToLog(ex);
            }

            // Removing the handler before adding it keeps exactly one subscription across repeated
            // resets, because removing an absent handler does nothing.
            usbCheckingTimer.Tick -= new EventHandler(usbCheckingTimer_Tick);
            usbCheckingTimer.Tick += new EventHandler(usbCheckingTimer_Tick);
            // 300 ms USB polling. Only usbCheckingTimer is started in this method.
            usbCheckingTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

            usbCheckingTimer.Start();

            tmrRefreshConnectedDevice.Tick -= new EventHandler(tmrRefreshConnectedDevice_Tick);
            tmrRefreshConnectedDevice.Tick += new EventHandler(tmrRefreshConnectedDevice_Tick);
            // The refresh timer's interval is 30 seconds.
            tmrRefreshConnectedDevice.Interval = new TimeSpan(0, 0, 30);
        }


        /// <summary>
        /// Resets the hardware layer, drops the USB connection, clears the three remembered USB
        /// states, and empties every device list. An exception at any step skips the remaining
        /// steps silently, so later lists keep their contents.
        /// </summary>
        public void ClearAllLists()
        {
            try
            {
                ResetFTDI();
                libUSB.disableConnection("");
                _lastCdnUsbStatus = false;
                _lastProUsbStatus = false;
                _lastProUsbSTStatus = false;
                // Fresh edit targets replace the old panel objects, so SetElectrolockType and
                // SetInputType then write to new instances.
                _panelToEdit = new ProV3PanelClass();
                _panelZSToEdit = new ProV3PanelZSClass();
                _detectedDevices.Clear();
                _devicesForFirmwareUpdateList.Clear();
                _io60List.Clear();
                _moduloList.Clear();
                _monitorList.Clear();
                _multigateList.Clear();
                _panelList.Clear();
                _panelZSList.Clear();
                _umproList.Clear();
                _videoSw2List.Clear();
                _xpro800List.Clear();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Appends one line per exception to a daily file named "log", then the yyyyMMdd date, then
        /// ".txt". folderPath is joined without a separator, so it must already end with one. A
        /// failure to write is swallowed.
        /// </summary>
        public void SaveToLog(Exception e)
        {
            try
            {
                string path = this.folderPath + "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (System.IO.File.Exists(path))
                {
                    // Each line holds "[ERROR]", the short local time in the current culture, and
                    // the full exception text, including the stack trace.
                    System.IO.File.AppendAllText(path, "[ERROR] " + DateTime.Now.ToShortTimeString() + " : " + e.ToString() + Environment.NewLine);
                }
                else
                {
                    System.IO.File.WriteAllText(path, "[ERROR] " + DateTime.Now.ToShortTimeString() + " : " + e.ToString() + Environment.NewLine);
                }
            }
            catch
            {

            }
        }
    }
}
