/*
 * This part of MainWindow sends edited device objects to the hardware and binds them back into the
 * settings views. For panels, multigates and video switches it unlocks the device where the type
 * calls for it, then examines it through the shared communicator and hwSender, shows an error
 * dialog on failure and refreshes the grids. The "saved" methods rebind a settings control to a
 * device and enable it only when FlagUnlock is true. The dipswitch setters change mode fields on
 * the grid's selected item, and WriteApartments clears a panel's apartments and rewrites them with
 * progress shown.
 */
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using HardwareCommunicator;
using PROv3Libraries;
using MahApps.Metro.IconPacks;
using System.IO;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Update states with fixed numeric values 0, 1 and 2, so casts to or from int give the
        /// same member.
        /// </summary>
        public enum eUpdateStatus
        {
            updated = 0,
            needUpdate = 1,
            errorUpdating = 2
        }

        public void setVideoSW2Settings(ProV3VideoSw2Mini videoSw2Edit)
        {
            try
            {
                // The device examined is the field _videoSw2MiniToEdit, which replaces the
                // parameter here. savedVideoSW2Settings sets that field, so it must run before
                // this method for the right device to be used.
                videoSw2Edit = _videoSw2MiniToEdit;
                videoSw2Edit.AdoptDevice(videoSw2Edit);

                var returnStatus = PROv3Libraries.CommunicationClass.eCommExaminationStatus.error;

                #region Examina VideoSW2
                // hwSender and the device are both passed by ref, so the call may replace either
                // reference. The binding below uses whatever videoSw2Edit holds after the call.
                returnStatus = communicator.ExamineProV3Device(ref hwSender, ref videoSw2Edit);


                // Only ok counts as success here. setPanelSettings and setMultigateSettings also
                // accept locked.
                if (returnStatus != PROv3Libraries.CommunicationClass.eCommExaminationStatus.ok)
                {
                    // The progress dialog is closed before the error message is shown. CloseAsync
                    // is not awaited, so the message call starts while the dialog is still
                    // closing.
                    if (ProgressAlert.IsOpen) { ProgressAlert.CloseAsync(); }
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgExamineDeviceErrorTitle"], (string)Resources["msgExamineDeviceError"]);
                    return;
                }

                #endregion

                // Setting DataContext to null first makes WPF rebind even when the same object is
                // assigned again. Assigning the same reference twice raises no change.
                videoSW2.videoSW2Settings.DataContext = null;
                videoSW2.videoSW2Settings.DataContext = videoSw2Edit;
                videoSW2.videoSW2Settings.setData(videoSw2Edit);
                // Items.Refresh redraws the rows so the grid shows the values the examination
                // wrote into the device.
                videoSW2.dgdVideoSW2Mini.Items.Refresh();

            }
            catch { }

        }
        /// <summary>
        /// The device type decides the steps. Panels and ZS panels are unlocked first and examined
        /// only if the unlock returns unlocked. A modulo is examined at once. Any other DevType, or
        /// a failed unlock, leaves returnStatus at error. For example, if the unlock returns
        /// locked, no examination runs, error stays, and the error dialog shows.
        /// </summary>
        public void setPanelSettings(object panelEdit)
        {
            try
            {

                // If panelEdit is not a ProV3DeviceClass, this cast throws and the empty catch
                // ends the method with no message.
                ProV3DeviceClass device = (ProV3DeviceClass)panelEdit;

                device.AdoptDevice(device);

                var returnStatus = PROv3Libraries.CommunicationClass.eCommExaminationStatus.error;

                switch (device.DevType)
                {
                    case ProV3DeviceClass.eDevType.PRO3_PANEL:

                        var panel = (ProV3PanelClass)panelEdit;

                        // 1. Desbloquear Painel
                        var returnStatusPrev = PROv3Libraries.CommunicationClass.eCommExaminationStatus.error;

                        returnStatusPrev = communicator.UnlockProV3Device(ref hwSender, ref panel);


                        // 2. Examina o Painel
                        if (returnStatusPrev == PROv3Libraries.CommunicationClass.eCommExaminationStatus.unlocked)
                        {
                            returnStatus = communicator.ExamineProV3Device(ref hwSender, ref panel);
                        }

                        break;

                    case ProV3DeviceClass.eDevType.PRO3_PANEL_ZS:

                        var panelZS = (ProV3PanelZSClass)panelEdit;

                        #region 1. Desbloquear ProV3PanelZS

                        var returnStatusPrevZS = PROv3Libraries.CommunicationClass.eCommExaminationStatus.error;

                        returnStatusPrevZS = communicator.UnlockProV3Device(ref hwSender, ref panelZS);

                        #endregion

                        #region 2. Examina ProV3PanelZS

                        if (returnStatusPrevZS == PROv3Libraries.CommunicationClass.eCommExaminationStatus.unlocked)
                        {
                            returnStatus = communicator.ExamineProV3Device(ref hwSender, ref panelZS);
                        }

                        #endregion

                        break;

                    case ProV3DeviceClass.eDevType.PRO3_MODULO:

                        #region MODULO 

                        var moduloPanel = (ProV3ModuloClass)panelEdit;

                        #region 2. Examina Modulo

                        returnStatus = communicator.ExamineProV3Device(ref hwSender, ref moduloPanel);

                        #endregion

                        #endregion

                        break;

                }

                // locked is accepted along with ok, so a locked device still goes on to
                // GetPanelInterface and the grid refresh.
                if ((returnStatus != PROv3Libraries.CommunicationClass.eCommExaminationStatus.ok) && (returnStatus != PROv3Libraries.CommunicationClass.eCommExaminationStatus.locked))
                {
                    if (ProgressAlert.IsOpen) { ProgressAlert.CloseAsync(); }
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgExamineDeviceErrorTitle"], (string)Resources["msgExamineDeviceError"]);
                    return;
                }

                // The panel interface is rebuilt from the original panelEdit. Then both the panels
                // grid and the apartments grid are redrawn.
                GetPanelInterface(panelEdit);
                panels.dgdPanelContent.Items.Refresh();
                apartments.apartmentslist.dgdPanelContent.Items.Refresh();


            }
            catch { }
        }
        /// <summary>
        /// The device is examined only when the unlock returns unlocked. Any other unlock result
        /// ends the method with no dialog and no grid refresh.
        /// </summary>
        public void setMultigateSettings(ProV3MultigateClass multigateEdit)
        {
            try
            {
                multigateEdit.AdoptDevice(multigateEdit);
                var resetStatus = communicator.UnlockProV3Device(ref hwSender, ref multigateEdit);

                if (resetStatus == PROv3Libraries.CommunicationClass.eCommExaminationStatus.unlocked)
                {
                    var examineStatus = communicator.ExamineProV3Device(ref hwSender, ref multigateEdit);

                    // As with panels, ok and locked both count as success. Any other result closes
                    // the progress dialog and shows the examine error.
                    if ((examineStatus != PROv3Libraries.CommunicationClass.eCommExaminationStatus.ok) && (examineStatus != PROv3Libraries.CommunicationClass.eCommExaminationStatus.locked))
                    {
                        if (ProgressAlert.IsOpen) { ProgressAlert.CloseAsync(); }
                        DialogManager.ShowMessageAsync(this, (string)Resources["msgExamineDeviceErrorTitle"], (string)Resources["msgExamineDeviceError"]);
                        return;
                    }
                    multigate.dgdDevices.Items.Refresh();
                }
            }
            catch { }
        }
        /// <summary>
        /// This method has no try, so a device that is not a ProV3DeviceClass throws
        /// InvalidCastException back to the caller. The settings control can be edited only when
        /// FlagUnlock is true.
        /// </summary>
        public void savedInsideUnitSettings(object device)
        {
            insideUnits.insideUnitsSettings.DataContext = null;
            insideUnits.insideUnitsSettings.DataContext = device;
            if (((ProV3DeviceClass)device).FlagUnlock == true) insideUnits.insideUnitsSettings.IsEnabled = true;
            else insideUnits.insideUnitsSettings.IsEnabled = false;
        }
        /// <summary>
        /// Rebinds the video switch settings and copies the dipswitch mode into the control. It
        /// stores the object in _videoSw2MiniToEdit, which setVideoSW2Settings reads later.
        /// </summary>
        public void savedVideoSW2Settings(ProV3VideoSw2Mini videoSW2ToEdit)
        {
            videoSW2.videoSW2Settings.DataContext = null;
            videoSW2.videoSW2Settings.DataContext = videoSW2ToEdit;
            videoSW2.videoSW2Settings.setModeConfigFromDpsw(videoSW2ToEdit.ModeConfigFromDpsw1);
            _videoSw2MiniToEdit = videoSW2ToEdit;

            if (videoSW2ToEdit.FlagUnlock == true) videoSW2.videoSW2Settings.IsEnabled = true;
            else videoSW2.videoSW2Settings.IsEnabled = false;
        }
        /// <summary>
        /// Each of the four mode fields is pushed to its own setter on the control before the
        /// object is saved in _ioMiniToEdit. Editing is enabled only when FlagUnlock is true.
        /// </summary>
        public void savedIO60Settings(ProV3IoMiniClass ioMiniToEdit)
        {
            proIO.proIOSettings.DataContext = null;
            proIO.proIOSettings.DataContext = ioMiniToEdit;
            proIO.proIOSettings.setModeConfigFromDpsw(ioMiniToEdit.ModeConfigFromDpsw1);
            proIO.proIOSettings.setModeOutputStable(ioMiniToEdit.ModeOutputStable1);
            proIO.proIOSettings.seteLock(ioMiniToEdit.ModeOutputWithElock1);
            proIO.proIOSettings.setModeOutputMode(ioMiniToEdit.ModeOutputMode1);

            _ioMiniToEdit = ioMiniToEdit;

            if (ioMiniToEdit.FlagUnlock == true) proIO.proIOSettings.IsEnabled = true;
            else proIO.proIOSettings.IsEnabled = false;
        }
        /// <summary>
        /// Only rebinds the multigate settings. Unlike the other saved methods, it does not change
        /// IsEnabled.
        /// </summary>
        public void savedMultigateSettings(ProV3MultigateClass multigateToEdit)
        {
            multigate.multigateSettings.DataContext = null;
            multigate.multigateSettings.DataContext = multigateToEdit;
        }

        /// <summary>
        /// Writes to _panelToEdit, which must not be null. ClearAllLists sets it to null, and
        /// WriteApartments assigns it.
        /// </summary>
        public void SetElectrolockType(ProV3PanelClass.eLockType electrolockType)
        {
            _panelToEdit.ElockType = electrolockType;
        }

        public void SetInputType(bool inputType)
        {
            _panelToEdit.InputType = inputType;
        }

        #region DIPSWITCH
        /// <summary>
        /// Changes the row selected in the video switch grid. With no selection, the cast gives
        /// null, the assignment throws, and the empty catch makes the call do nothing.
        /// </summary>
        public void setDpswVideoSW2Mini(bool dipswitch)
        {
            try
            {
                ProV3VideoSw2Mini videoSw2Mini = (ProV3VideoSw2Mini)videoSW2.dgdVideoSW2Mini.SelectedItem;

                if (dipswitch)
                    videoSw2Mini.ModeConfigFromDpsw1 = ProV3VideoSw2Mini.ModeConfigFromDpsw.Enabled;
                else
                    videoSw2Mini.ModeConfigFromDpsw1 = ProV3VideoSw2Mini.ModeConfigFromDpsw.Disabled;
            }
            catch { }
        }
        /// <summary>
        /// Maps four flags onto the selected IO device. The output mode depends only on modeIO,
        /// because both eLock branches pick IO or OC the same way. For example, (true, false,
        /// false, true) gives dipswitch Enabled, Elock Disabled, OC and Stable Enabled. With no
        /// selection, nothing changes.
        /// </summary>
        public void setDpswProIO60(bool dipswitch, bool eLock, bool modeIO, bool bistable)
        {
            try
            {
                ProV3IoMiniClass pro_IO = (ProV3IoMiniClass)proIO.dgdProIOs.SelectedItem;

                if (dipswitch)
                    pro_IO.ModeConfigFromDpsw1 = ProV3IoMiniClass.ModeConfigFromDpsw.Enabled;
                else
                    pro_IO.ModeConfigFromDpsw1 = ProV3IoMiniClass.ModeConfigFromDpsw.Disabled;

                if (eLock)
                {
                    pro_IO.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Enabled;

                    if (modeIO)
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.IO;
                    else
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OC;
                }
                else
                {
                    pro_IO.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Disabled;

                    if (modeIO)
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.IO;
                    else
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OC;
                }

                if (bistable)
                    pro_IO.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Enabled;
                else
                    pro_IO.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Disabled;

            }
            catch { }
        }
        /// <summary>
        /// Same mapping as the eLock and modeIO part of setDpswProIO60, leaving the dipswitch and
        /// stable modes as they are.
        /// </summary>
        public void setModeOutputProIO60(bool eLock, bool modeIO)
        {
            try
            {
                ProV3IoMiniClass pro_IO = (ProV3IoMiniClass)proIO.dgdProIOs.SelectedItem;

                if (eLock)
                {
                    pro_IO.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Enabled;

                    if (modeIO)
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.IO;
                    else
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OC;
                }
                else
                {
                    pro_IO.ModeOutputWithElock1 = ProV3IoMiniClass.ModeOutputWithElock.Disabled;

                    if (modeIO)
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.IO;
                    else
                        pro_IO.ModeOutputMode1 = ProV3IoMiniClass.ModeOutputMode.OC;
                }
            }
            catch { }

        }
        /// <summary>
        /// Sets only the stable output mode on the selected IO device. With no selection, nothing
        /// changes.
        /// </summary>
        public void setModeOutputStableProIO60(bool bistable)
        {
            try
            {
                ProV3IoMiniClass pro_IO = (ProV3IoMiniClass)proIO.dgdProIOs.SelectedItem;

                if (bistable)
                    pro_IO.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Enabled;
                else
                    pro_IO.ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Disabled;

            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Stops both timers before disposing the communicator, so no tick uses it while it is
        /// replaced. Then it creates a new communicator and sender.
        /// </summary>
        public void ResetFTDI()
        {
            usbCheckingTimer.Stop();
            tmrRefreshConnectedDevice.Stop();
            communicator.Dispose();
            communicator = new CommunicationClass();
            hwSender = new HardwareCommunicatorClass();

            try
            {
                // If creating the checker fails, the error is logged and hwChecker keeps its
                // earlier value.
                hwChecker = HardwareCommunicatorClass.CreateChecker();
                hwChecker.EnableDeviceChecking();
            }
            catch (Exception erro)
            {
                SaveToLog(erro);
            }

            // Iniciando Timer para verifica a conexão do DEVICE via cabo USB
            usbCheckingTimer.Tick += new EventHandler(usbCheckingTimer_Tick);
            // Interval Must be <500 ms, because if did not, is too slow to response the status connection
            usbCheckingTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            // Only the USB checking timer restarts here. The refresh timer gets its 30-second
            // interval but stays stopped.
            usbCheckingTimer.Start();

            // Iniciando Timer para atualizar a lista de devices conectados
            tmrRefreshConnectedDevice.Tick += tmrRefreshConnectedDevice_Tick;
            tmrRefreshConnectedDevice.Interval = new TimeSpan(0, 0, 30);
        }

        /// <summary>
        /// Stops the refresh timer and closes the USB connection before dropping state, so no tick
        /// fills the lists while they are being cleared. Afterwards _panelToEdit is null until
        /// something assigns it again.
        /// </summary>
        public void ClearAllLists()
        {
            try
            {
                tmrRefreshConnectedDevice.Stop();
                HardwareCommunicator.libUSB.disableConnection("");
                // All three last-seen USB status flags go back to false.
                _lastCdnUsbStatus = false;
                _lastProUsbStatus = false;
                _lastProUsbSTStatus = false;
                _panelToEdit = null;
                _panelZSToEdit = null;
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
        /// Adds one line per exception to a daily file named folderPath + "log" + yyyyMMdd +
        /// ".txt". folderPath is joined as plain text, so it must end with a path separator. Each
        /// line holds the short time and the full exception text. If writing fails, the failure is
        /// ignored.
        /// </summary>
        public void SaveToLog(Exception e)
        {
            try
            {

                string file = folderPath + "log" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt";

                if (File.Exists(file))
                {
                    File.AppendAllText(file, "[ERROR] " + System.DateTime.Now.ToShortTimeString() + " : " + e.ToString() + System.Environment.NewLine);
                }
                else
                {
                    File.WriteAllText(file, "[ERROR] " + System.DateTime.Now.ToShortTimeString() + " : " + e.ToString() + System.Environment.NewLine);
                }

            }
            catch
            {
                
            }
            
        }
        /// <summary>
        /// Content is typed as object, so == compares references. A branch matches only if the
        /// label holds the same object taken from Resources, not just equal text. If nothing
        /// matches, it returns "lblProgrammerNone".
        /// </summary>
        private string CheckProgrammerName
        {
            get
            {
                if (dashboard.lblProgrammer.Content == Resources["lblProgrammerError"])
                {
                    return ("lblProgrammerError");
                }

                else if (dashboard.lblProgrammer.Content == Resources["lblProgrammerNone"])
                {
                    return ("lblProgrammerNone");
                }

                else if (dashboard.lblProgrammer.Content == Resources["lblProgrammerCdn"])
                {
                    return ("lblProgrammerCdn");
                }

                else if (dashboard.lblProgrammer.Content == Resources["lblProgrammerPro"])
                {
                    return ("lblProgrammerPro");
                }

                else return ("lblProgrammerNone");
            }
        }
        /// <summary>
        /// Compares the top bar text with each resource's text and returns the matching resource
        /// key. It returns an empty string when nothing matches, or when Content or a resource is
        /// null and the call throws.
        /// </summary>
        private string CheckTopBarTitle()
        {
            try
            {

                if (lblTopBarTitle.Content.ToString() == Resources["btnPanelsTitle"].ToString())
                    return ("btnPanelsTitle");

                else if (lblTopBarTitle.Content.ToString() == Resources["btnApartments"].ToString())
                    return ("btnApartments");

                else if (lblTopBarTitle.Content.ToString() == Resources["btnMonitorsTitle"].ToString())
                    return ("btnMonitorsTitle");

                else if (lblTopBarTitle.Content.ToString() == Resources["btnSoftware"].ToString())
                    return ("btnSoftware");

                else if (lblTopBarTitle.Content.ToString() == Resources["SelectDevice"].ToString())
                    return ("SelectDevice");

                else if (lblTopBarTitle.Content.ToString() == Resources["ProIO"].ToString())
                    return ("ProIO");

                else if (lblTopBarTitle.Content.ToString() == Resources["VideoSW2Mini"].ToString())
                    return ("VideoSW2Mini");

                else
                    return ("");
            }
            catch {
                return "";
            }

        }


        #region METHODS FOR APARTMENTS

        /// <summary>
        /// Sets timerBlock, reads the selected panel on the UI thread, clears all its apartments,
        /// then writes the entries one by one while updating the progress dialog. The loop stops
        /// early if the user cancels. After it, the dialog is closed and the devices are reset. If
        /// an exception occurs, the cursor is restored and the error is logged.
        /// </summary>
        private async Task WriteApartments(List<ApartmentEntry> apartmentsToWrite)
        {
            bool     isSuccess = false;
            try
            {
                bool     isPanelZS = false;
                isSuccess = false;

                this.timerBlock = true;

                // Dispatcher.Invoke is synchronous, so isPanelZS and _panelToEdit are set before
                // the clear below runs.
                Dispatcher.Invoke(() => {

                    object device = apartments.apartmentslist.dgdPanelContent.SelectedItem;

                    // GetType() == typeof needs the exact type, so a subclass of ProV3PanelZSClass
                    // would not set isPanelZS.
                    if (device.GetType() == typeof(ProV3PanelZSClass))
                    {
                        isPanelZS = true;
                    }
                    _panelToEdit = (ProV3PanelClass)device;

                });

                #region Apaga todos os apartmentos do painel

                communicator.ApartmentClear(ref _panelToEdit, ref hwSender, ref hwChecker);

                #endregion

                // # Construindo apartamentos #
                var i = 0;

                foreach (var apartment in apartmentsToWrite)
                {
                    isSuccess = communicator.ApartmentWrite(apartment, ref _panelToEdit, ref hwSender, ref hwChecker, isPanelZS); 

                    i++;

                    // The progress is the fraction of entries written so far. For example, with 4
                    // entries, the third write sets 3/4 = 0.75. The cast to double keeps integer
                    // division from giving 0.
                    Dispatcher.Invoke(() => ProgressAlert.SetProgress((double)i / apartmentsToWrite.Count));

                    // Cancel is checked after each write. Since the panel was cleared first, a
                    // cancelled run leaves only the entries written up to that point.
                    if (ProgressAlert.IsCanceled)
                        break;
                }

                // Dispatcher.Invoke with an async lambda returns its Task, so awaiting it waits
                // until the dialog has actually closed.
                await Dispatcher.Invoke(async () => {    // Close the controller and set again the cursor

                    Mouse.OverrideCursor = null;
                    if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }

                });

                // The device reset runs only on the normal path. When an exception occurs it is
                // skipped.
                communicator.ResetDevices(ref hwSender);

            }
            catch (Exception erro)
            {
                isSuccess = false;
                // The cursor is reset on the UI thread. The dialog is closed if still open so a
                // failure does not leave it showing.
                Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
                if (ProgressAlert.IsOpen) { await ProgressAlert.CloseAsync(); }
                SaveToLog(erro);
            }            
        }



        #endregion

    }
}
