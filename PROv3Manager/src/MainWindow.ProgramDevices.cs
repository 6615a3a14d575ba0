/*
 * Handles the apartment list and the device settings screens of the main window, and writes
 * settings to connected intercom devices. Saving, cancelling and deleting an apartment each change
 * the shared _apartmentList, rebind its grid and switch the panel toolbar back on. The toolbar
 * state depends on isPanelConnected and on whether the list is empty. The Program methods read a
 * four-digit administrator password from the matching settings screen and pass each device to
 * communicator.WriteDevice, sharing hwSender and hwChecker by reference. ProgramDevices also reads
 * each written device back through ReadDevice to check it. Each program run ends with one dialog,
 * worded for a single device or for several depending on how many writes were attempted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Deployment.Application;
using HardwareCommunicator;
using PROv3Libraries;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using MahApps.Metro;
using Dropbox.Api;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Returns to the apartment grid after an add or edit form is saved, and puts back the
        /// toolbar and navigation state that the form had turned off. When isNew is false, the
        /// object is taken to be already in _apartmentList and is only redisplayed.
        /// </summary>
        public void SaveApartment(ApartmentEntry apartmentToSave, bool isNew, bool isEdited)
        {
            if (isNew)
            {
                _apartmentList.Add(apartmentToSave);
            }

            // Assigning the same list instance again would leave the property unchanged, so the
            // source is cleared first to make the grid rebind and show added or changed rows.
            panels.panelApartments.dgdApartments.ItemsSource = null;
            panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
            panels.panelApartments.dgdApartments.Items.Refresh();
            panels.cntPanelsContent.Content = panels.panelApartments;

            // Unlike CancelEdition, this does not turn the edit and delete buttons back on, so
            // they stay off until the user selects a row again.
            panels.btnCards.IsEnabled = true;
            panels.btnAddApartment.IsEnabled = true;
            panels.leftBarPanels.IsEnabled = true;
            panels.btnLoadPanels.IsEnabled = true;
            panels.btnSavePanels.IsEnabled = true;

            // Reading and writing cards needs a connected panel. Writing also needs at least one
            // apartment, so after the first apartment is saved on a connected panel the write
            // button turns on.
            if (isPanelConnected)
            {
                panels.btnReadAllCards.IsEnabled = true;

                if (_apartmentList.Count > 0)
                {
                    panels.btnWriteCards.IsEnabled = true;
                }
            }

            btnNavigationBack.Visibility = Visibility.Visible;
            panels.wpPanelContent.Visibility = Visibility.Visible;

            // The not-found notice only comes back when the device grid is empty. It is never
            // hidden here, so a notice that is already showing stays visible.
            if (panels.dgdPanelContent.Items.Count == 0)
            {
                panels.txtDevicesNotFound.Visibility = Visibility.Visible;
            }

            btnDeviceSelect.Visibility = Visibility.Visible;

            // Edited apartments are also recorded in editedApartments, apart from the main list.
            // New apartments are recorded there only when the caller also passes isEdited as true.
            if (isEdited)
            {
                panels.panelApartments.editedApartments.Add(apartmentToSave);
            }

            BoldApartmentFont();
        }

        /// <summary>
        /// Leaves the edit form without touching _apartmentList and puts back the same toolbar and
        /// navigation state as SaveApartment. Edit and delete also come back on when grid rows are
        /// still selected.
        /// </summary>
        public void CancelEdition()
        {
            panels.cntPanelsContent.Content = panels.panelApartments;

            panels.btnAddApartment.IsEnabled = true;

            if (panels.panelApartments.dgdApartments.SelectedItems.Count > 0)
            {
                panels.btnEditApartment.IsEnabled = true;
                panels.btnDeleteApartment.IsEnabled = true;
            }

            panels.btnLoadPanels.IsEnabled = true;
            panels.btnSavePanels.IsEnabled = true;
            panels.btnCards.IsEnabled = true;

            if (isPanelConnected)
            {
                panels.btnReadAllCards.IsEnabled = true;

                if (_apartmentList.Count > 0)
                {
                    panels.btnWriteCards.IsEnabled = true;
                }
            }

            btnNavigationBack.Visibility = Visibility.Visible;
            panels.wpPanelContent.Visibility = Visibility.Visible;

            if (panels.dgdPanelContent.Items.Count == 0)
            {
                panels.txtDevicesNotFound.Visibility = Visibility.Visible;
            }

            btnDeviceSelect.Visibility = Visibility.Visible;

            panels.leftBarPanels.IsEnabled = true;

            BoldApartmentFont();
        }

        /// <summary>
        /// Asks for confirmation and then removes every given apartment from _apartmentList. The
        /// method is async void, so the caller resumes as soon as the dialog opens and cannot await
        /// the deletion or catch its errors.
        /// </summary>
        public async void DeleteApartments(List<ApartmentEntry> apartmentsToDelete)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                NegativeButtonText = (string)this.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = false
            };

            // Only the affirmative button deletes. The negative button, or closing the dialog any
            // other way, leaves the list as it was.
            var result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle11"], (string)this.Resources["msgMessage11"], MessageDialogStyle.AffirmativeAndNegative, mySettings);

            if (result == MessageDialogResult.Affirmative)
            {
                // Each entry is removed by reference, so passing the grid's SelectedItems snapshot
                // removes exactly the selected rows.
                foreach (ApartmentEntry _ent in apartmentsToDelete)
                {
                    _apartmentList.Remove(_ent);
                }

                panels.panelApartments.dgdApartments.ItemsSource = null;
                panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
                // Rebinding clears the grid selection, so edit and delete would have nothing to
                // act on and are turned off.
                panels.btnEditApartment.IsEnabled = false;
                panels.btnDeleteApartment.IsEnabled = false;

                // Write cards is only turned off when the list becomes empty. Otherwise it keeps
                // whatever state it had.
                if (_apartmentList.Count < 1)
                {
                    panels.btnWriteCards.IsEnabled = false;
                }
            }

            // Runs whether or not the user confirmed.
            BoldApartmentFont();
        }

        /// <summary>
        /// Writes the single panel held in _panelToEdit after putting the new password into it. A
        /// bad password shows an error and skips the write.
        /// </summary>
        public void ProgramPanelSettings()
        {
            // Error texts come from the resources of the window that contains this one, while the
            // result texts come from this.Resources.
            MainWindow _wnd = (MainWindow)Window.GetWindow(this);
            PanelSettings _panSet = new PanelSettings();

            // The text must be four characters that parse as a number; the password is stored as
            // a UInt16, so "0042" becomes 42.
            ushort newPassword;
            if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
            {
                _panelToEdit.Password = newPassword;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)_wnd.Resources["msgWrongNewPasswordMessage_caption"], (string)_wnd.Resources["msgWrongNewPasswordMessage"]);
                return;
            }
            try
            {
                // WriteDevice returning false shows the failure dialog. An exception shows no
                // dialog at all and is only logged. None of the dialogs are awaited, so the method
                // goes on while they are open.
                if (communicator.WriteDevice(_panelToEdit, ref hwSender, ref hwChecker))
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                else
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);

                // Finishing the send is in the same try as the write, so it is skipped when
                // WriteDevice throws.
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception x)
            {
                SaveToLog(x);
            }
        }

        /// <summary>
        /// Writes the single I/O module held in _ioMiniToEdit, using the same four-character
        /// password rule as ProgramPanelSettings, but with the password read from the module
        /// settings screen.
        /// </summary>
        public void ProgramProIOSettings()
        {
            MainWindow _wnd = (MainWindow)Window.GetWindow(this);
            ushort newPassword;
            if (modules.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
            {
                _ioMiniToEdit.Password = newPassword;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)_wnd.Resources["msgWrongNewPasswordMessage_caption"], (string)_wnd.Resources["msgWrongNewPasswordMessage"]);
                return;
            }
            try
            {
                if (communicator.WriteDevice(_ioMiniToEdit, ref hwSender, ref hwChecker))
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                else
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);
            }
            catch (Exception x)
            {
                SaveToLog(x);
            }
            // Finishing the send has its own try, so it runs even when the write threw, and a
            // failure there is logged apart.
            try
            {
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception x)
            {
                SaveToLog(x);
            }
        }

        /// <summary>
        /// Writes the single video switch held in _videoSw2MiniToEdit, with the same password rule,
        /// dialogs and separate finishing step as ProgramProIOSettings.
        /// </summary>
        public void ProgramVideoSWSettings()
        {
            MainWindow _wnd = (MainWindow)Window.GetWindow(this);

            ushort newPassword;
            if (modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text, out newPassword))
            {
                _videoSw2MiniToEdit.Password = newPassword;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)_wnd.Resources["msgWrongNewPasswordMessage_caption"], (string)_wnd.Resources["msgWrongNewPasswordMessage"]);
                return;
            }

            try
            {
                if (communicator.WriteDevice(_videoSw2MiniToEdit, ref hwSender, ref hwChecker))
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                else
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);
            }
            catch (Exception x)
            {
                SaveToLog(x);
            }
            try
            {
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception x)
            {
                SaveToLog(x);
            }
        }

        /// <summary>
        /// Copies the lock, delay, timeout and reset settings from _panelToEdit onto every panel
        /// selected in the device grid, and writes each one. Unlike ProgramDevices, there is no
        /// read-back check.
        /// </summary>
        public void ProgramPanels()
        {
            bool _res = true;
            int numOfUpdateAttempts = 0;
            // ToList takes a snapshot of the selection, so changes to the grid during the writes
            // do not change the loop. A selected row that is not a ProV3PanelClass makes the cast
            // throw before anything is written.
            foreach (ProV3PanelClass _tempDevice in panels.dgdPanelContent.SelectedItems.Cast<ProV3PanelClass>().ToList())
            {
                numOfUpdateAttempts++;
                // Only these six settings and the password are copied. Every other field keeps the
                // selected panel's own value.
                _tempDevice.ElockType = _panelToEdit.ElockType;
                _tempDevice.InputDelay = _panelToEdit.InputDelay;
                _tempDevice.ElockTime = _panelToEdit.ElockTime;
                _tempDevice.RingTimeout = _panelToEdit.RingTimeout;
                _tempDevice.TalkTimeout = _panelToEdit.TalkTimeout;
                _tempDevice.ResetDisabled = _panelToEdit.ResetDisabled;

                ushort newPassword;
                // The text box does not change during the loop, so an invalid password fails on
                // the first panel, before any write, and the method returns without a summary
                // dialog.
                if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    _tempDevice.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"]);
                    return;
                }
                try
                {
                    // One failing or throwing panel marks the whole run as failed, but the loop
                    // still goes on to write the remaining panels.
                    if (!communicator.WriteDevice(_tempDevice, ref hwSender, ref hwChecker))
                        _res = false;
                }
                catch (Exception x)
                {
                    SaveToLog(x);
                    _res = false;
                }
            }

            // With one panel the single-device messages are used. Any other count, including zero
            // when nothing is selected, uses the multi-device messages. For example, three panels
            // with one failure show msgTitle22.
            if (_res)
            {
                if(numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"]);
                }
            }
            else
            {
                if (numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"]);
                }
            }
        }

        /// <summary>
        /// Gets the new unlock password from the user interface.
        /// </summary>
        /// <param name="device">Pointer to the device.</param>
        /// <returns>Returns <c>true</c> if new password has been set.</returns>
        public bool GetPasswordFromInterface(ProV3DeviceClass device)
        {
            // A device type that is not in the switch keeps the empty string, fails the length
            // check, shows the error dialog and returns false.
            string sPassword="";
            bool result = false;

            // The device type decides which settings screen supplies the password, so each device
            // family takes its password from its own screen.
            switch((ProV3DeviceClass.eDevType)device.DevType)
            {
                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                case ProV3DeviceClass.eDevType.eDT_UPRO:
                    sPassword = insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.eDT_Multigate:
                    sPassword = multigate.multigateSettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                case ProV3DeviceClass.eDevType.eDT_MODULO:
                    sPassword = panels.panelsettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    sPassword = modules.proIOSettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    sPassword = modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text;
                    break;
            }

            // The text must be four characters that parse as a number, so "0123" is stored as
            // 123.
            ushort newPassword;
            if (sPassword.Length == 4 && UInt16.TryParse(sPassword, out newPassword))
            {
                device.Password = newPassword;
                result = true;
            }                
            else
            {
                DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"]);
            }

            return result;
        }

        /// <summary>
        /// Programs all devices from list.
        /// </summary>
        public void ProgramAllDevices()
        {
            List<object> _tempList = insideUnits.dgdInsideUnits.Items.Cast<object>().ToList();
            ProgramDevices(_tempList);
        }

        /// <summary>
        /// Programs the devices from the given list.
        /// </summary>
        /// <param name="devices">Selected devices.</param>
        public void ProgramDevices(List<object> devices)
        {
            // _res holds the outcome of the current device only. _finalRes starts true and turns
            // false when any device fails, so it only stays true if every attempted device both
            // wrote and read back correctly.
            bool _res = false;
            bool _finalRes = true;
            int numOfUpdateAttempts = 0;
            foreach (object _tempDevice in devices)
            {
                // Devices without FlagUnlock are skipped and do not count toward
                // numOfUpdateAttempts. If none are flagged, the count is 0 and the multi-device
                // success message is shown.
                if (((ProV3DeviceClass)_tempDevice).FlagUnlock)
                {
                    numOfUpdateAttempts++;
                    // GetPasswordFromInterface sets the device's password as a side effect, before
                    // the write.
                    if (GetPasswordFromInterface((ProV3DeviceClass)_tempDevice))
                    {
                        // Device-order checking in hwChecker is turned off for the duration of
                        // each write and read-back, and turned back on afterwards, including after
                        // a write that threw.
                        hwChecker._checkDeviceOrder = false;
                        _res = false;
                        try
                        {
                            // The device is cast to the concrete class for its type so the
                            // matching WriteDevice overload is used. A type not listed leaves _res
                            // false, and that device counts as failed.
                            switch ((ProV3DeviceClass.eDevType)((ProV3DeviceClass)_tempDevice).DevType)
                            {
                                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                                    _res = communicator.WriteDevice((ProV3xPro800Class)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                                    _res = communicator.WriteDevice((ProV3Mpro7Class)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                                case ProV3DeviceClass.eDevType.eDT_UPRO:
                                    _res = communicator.WriteDevice((ProV3UMpro4Class)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_Multigate:
                                    _res = communicator.WriteDevice((ProV3MultigateClass)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                                    _res = communicator.WriteDevice((ProV3PanelClass)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                                    _res = communicator.WriteDevice((ProV3PanelZSClass)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_MODULO:
                                    _res = communicator.WriteDevice((ProV3ModuloClass)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                                    _res = communicator.WriteDevice((ProV3VideoSw2Mini)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                                    _res = communicator.WriteDevice((ProV3IoMiniClass)_tempDevice, ref hwSender, ref hwChecker);
                                    break;
                            }
                        }
                        catch (Exception x)
                        {
                            SaveToLog(x);
                        }

                        // A device is read back only if its write succeeded. Either a failed write
                        // or a read-back that does not match fails the whole run.
                        if (!_res)
                            _finalRes = false;
                        else if (!CheckWriteSuccessed(_tempDevice))
                            _finalRes = false;
                        hwChecker._checkDeviceOrder = true;
                    }
                    else
                    {
                        // A bad password stops the run at once with no summary dialog. Devices
                        // written earlier in the list stay written, because each device type reads
                        // its password from a different screen and a later one can still fail.
                        return;
                    }
                }
            }
            // Chooses the dialog the same way as ProgramPanels: exactly one attempted device gets
            // the single-device text, and any other count gets the multi-device text.
            if (_finalRes)
            {
                if (numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"]);
                }
            }
            else
            {
                if (numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"]);
                }
            }
        }

        #region TestingAndVerif

        /// <summary>
        /// Reads the device.
        /// </summary>
        /// <param name="tempDevice">Wrtiteable device.</param>
        /// <returns>Returns <c>true</c> if read device is the same as PC device.</returns>
        public bool ReadDevice(object tempDevice)
        {
            // Starting from the error status means the result is false unless one of the cases
            // below sets the status to ok.
            CommunicationClass.eCommExaminationStatus examinationResult = CommunicationClass.eCommExaminationStatus.eCommES_error;
            bool testRes = false;
            switch ((ProV3DeviceClass.eDevType)((ProV3DeviceClass)tempDevice).DevType)
            {
                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                    ProV3xPro800Class tempDev = (ProV3xPro800Class)tempDevice;
                    // Each case builds a second object of the same class from the device and
                    // adopts it, then passes that copy by reference to ExamineProV3Device and
                    // compares it with the unchanged PC-side object. The cast throws if the
                    // object's class does not match its DevType.
                    ProV3xPro800Class readDev = new ProV3xPro800Class(tempDev);
                    readDev.AdoptDevice(tempDev);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDev);
                    testRes = readDev.Compare(tempDev);
                    break;

                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                    ProV3Mpro7Class tempDev7 = (ProV3Mpro7Class)tempDevice;
                    ProV3Mpro7Class readDev7 = new ProV3Mpro7Class(tempDev7);
                    readDev7.AdoptDevice(tempDev7);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDev7);
                    testRes = readDev7.Compare(tempDev7);
                    break;
                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                case ProV3DeviceClass.eDevType.eDT_UPRO:
                    ProV3UMpro4Class tempDev45 = (ProV3UMpro4Class)tempDevice;
                    ProV3UMpro4Class readDev45 = new ProV3UMpro4Class(tempDev45);
                    readDev45.AdoptDevice(tempDev45);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDev45);
                    testRes = readDev45.Compare(tempDev45);
                    break;

                case ProV3DeviceClass.eDevType.eDT_Multigate:
                    ProV3MultigateClass tempDev13 = (ProV3MultigateClass)tempDevice;
                    ProV3MultigateClass readDev13 = new ProV3MultigateClass(tempDev13);
                    readDev13.AdoptDevice(tempDev13);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDev13);
                    testRes = readDev13.Compare(tempDev13);
                    break;

                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                    ProV3PanelClass tempDevPan = (ProV3PanelClass)tempDevice;
                    ProV3PanelClass readDevPan = new ProV3PanelClass(tempDevPan);
                    readDevPan.AdoptDevice(tempDevPan);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDevPan);
                    testRes = readDevPan.Compare(tempDevPan);
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                    ProV3PanelZSClass tempDevPanZS = (ProV3PanelZSClass)tempDevice;
                    ProV3PanelZSClass readDevPanZS = new ProV3PanelZSClass(tempDevPanZS);
                    readDevPanZS.AdoptDevice(tempDevPanZS);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDevPanZS);
                    testRes = readDevPanZS.Compare(tempDevPanZS);
                    break;
                case ProV3DeviceClass.eDevType.eDT_MODULO:
                    ProV3ModuloClass tempDevPanMod = (ProV3ModuloClass)tempDevice;
                    ProV3ModuloClass readDevPanMod = new ProV3ModuloClass(tempDevPanMod);
                    readDevPanMod.AdoptDevice(tempDevPanMod);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDevPanMod);
                    testRes = readDevPanMod.Compare(tempDevPanMod);
                    break;

                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    ProV3VideoSw2Mini tempDevVideoMini = (ProV3VideoSw2Mini)tempDevice;
                    ProV3VideoSw2Mini readDevVideoMini = new ProV3VideoSw2Mini(tempDevVideoMini);
                    readDevVideoMini.AdoptDevice(tempDevVideoMini);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDevVideoMini);
                    testRes = readDevVideoMini.Compare(tempDevVideoMini);
                    break;
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    ProV3IoMiniClass tempDevIOMini = (ProV3IoMiniClass)tempDevice;
                    ProV3IoMiniClass readDevIOMini = new ProV3IoMiniClass(tempDevIOMini);
                    readDevIOMini.AdoptDevice(tempDevIOMini);
                    examinationResult = communicator.ExamineProV3Device(ref hwSender, ref readDevIOMini);
                    testRes = readDevIOMini.Compare(tempDevIOMini);
                    break;
            }
            // A read-back comparison counts only when the examination reports eCommES_ok.
            // The status starts as eCommES_error, so a device type not listed in the switch returns
            // false.
            if (examinationResult == CommunicationClass.eCommExaminationStatus.eCommES_ok)
                return testRes;
            else
                return false;
        }

        /// <summary>
        /// Checks the write procedure.
        /// </summary>
        /// <param name="tempDevice">Writeable device.</param>
        /// <returns>Returns <c>true</c> if the device read back is the same.</returns>
        bool CheckWriteSuccessed(object tempDevice)
        {
            // Verification is a full ReadDevice, so it fails both when the examination does not
            // return eCommES_ok and when the object read back differs from the one written.
            return ReadDevice(tempDevice);
        }

        /// <summary>
        /// Sets the new password on every panel in _panelList and writes each one. Unlike
        /// ProgramPanels, it copies none of the other settings from _panelToEdit, and it does not
        /// read the panels back.
        /// </summary>
        public void ProgramAllPanels()
        {
            bool _res = true;
            int numOfUpdateAttempts = 0;
            foreach (ProV3PanelClass _tempDevice in _panelList)
            {
                numOfUpdateAttempts++;
                ushort newPassword;
                // The password check is the same on every pass. An invalid password therefore
                // returns on the first panel before anything is written, and an empty _panelList
                // skips the check altogether.
                if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    _tempDevice.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"]);
                    return;
                }
                try
                {
                    if (!communicator.WriteDevice(_tempDevice, ref hwSender, ref hwChecker))
                        _res = false;
                }
                catch (Exception x)
                {
                    SaveToLog(x);
                    _res = false;
                }
            }

            // Same dialog choice as the other program methods. An empty _panelList gives zero
            // attempts and the multi-device success message.
            if (_res)
            {
                if (numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"]);
                }
            }
            else
            {
                if (numOfUpdateAttempts == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"]);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"]);
                }
            }
        }
        #endregion
    }
}
