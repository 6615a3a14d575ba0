/*
 * Writes settings from the editing screens to intercom hardware through communicator.WriteDevice,
 * passing the shared hwSender and hwChecker fields by reference on every call. Three single-device
 * methods send one working copy (_panelToEdit, _ioMiniToEdit or _videoSw2MiniToEdit) and drive the
 * dashboard's result icon and spinner. The batch methods walk selected grid rows or a whole list,
 * copy shared settings from the working copy onto each item, and write the items one by one. Every
 * path first reads a new administrator password from a settings text box and stops with a dialog
 * if it is not four characters that parse to a ushort. Results are reported with ShowMessageAsync,
 * which is not awaited, so each method returns while its dialog is still open.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using System.Runtime.CompilerServices;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Dropbox.Api;
using Dropbox.Api.Files;

using HardwareCommunicator;
using PROv3Libraries;
using PROv3Manager.PROv3ManagerSupportClasses;

using MahApps.Metro.IconPacks;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Methods

        /// <summary>
        /// Sends the single panel held in _panelToEdit and reports the outcome both on the
        /// dashboard (icon plus spinner) and in a dialog.
        /// </summary>
        public void ProgramPanelSettings()
        {
            // The failure image is loaded here but kept hidden while the spinner runs. The false
            // and exception branches only need to show the icon and stop the spinner, while the
            // success branch swaps in the tick image.
            dashboard.imgSettingsSaved.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
            dashboard.imgSettingsSaved.Visibility = Visibility.Hidden;
            dashboard.prgSettingsSaved.IsActive = true;

            // parent is this window cast through Window.GetWindow; its Resources supply the
            // wrong-password texts, while the result messages below read this.Resources.
            MainWindow parent = ((MainWindow)Window.GetWindow(this));
            PanelSettings	panelSettingsView = new PanelSettings();
            ushort newPassword;
            // The password must be exactly four characters and parse as a ushort: "0042" becomes
            // 42, "12345" fails the length test and "12a4" fails the parse. A ushort holds up to
            // 65535, so any four-digit string fits.
            if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
            {
                // The working copy is changed before the write, so the new password stays on
                // _panelToEdit even if the write then fails.
                _panelToEdit.Password = newPassword;
            }
            else
            {
                // A password that is not four digits stops before anything is sent, so the spinner
                // stays active and the icon stays hidden.
                DialogManager.ShowMessageAsync(this, (string)parent.Resources["msgWrongNewPasswordMessage_caption"], (string)parent.Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                return;
            }
            try
            {
                // WriteDevice reports success as a bool. A false result and a thrown exception
                // both end in the failure dialog, but only the throw is logged.
                if (communicator.WriteDevice(_panelToEdit, ref hwSender, ref hwChecker))
                {
                    dashboard.imgSettingsSaved.Source	= new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                // This call runs only after WriteDevice returns; if WriteDevice throws, control
                // jumps to the catch and finalization is skipped. A throw from this call also
                // lands in the catch, which then shows the failure dialog as well.
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception exc)
            {
                // The icon shown here is still the failure image loaded at the start, because only
                // the success branch replaces it.
                SaveToLog(exc);
                dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                dashboard.prgSettingsSaved.IsActive = false;
                DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
            }
        }

        /// <summary>
        /// Same flow as ProgramPanelSettings, but for the IO unit in _ioMiniToEdit, with the
        /// password taken from the proIO settings box.
        /// </summary>
        public void ProgramProIOSettings()
        {
            dashboard.imgSettingsSaved.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
            dashboard.imgSettingsSaved.Visibility = Visibility.Hidden;
            dashboard.prgSettingsSaved.IsActive = true;

            MainWindow parent = ((MainWindow)Window.GetWindow(this));
            ushort newPassword;
            if (proIO.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(proIO.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
            {
                _ioMiniToEdit.Password = newPassword;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)parent.Resources["msgWrongNewPasswordMessage_caption"], (string)parent.Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                return;
            }
            try
            {
                // Unlike the panel version, the catch below only logs. If WriteDevice throws, the
                // icon stays hidden, the spinner keeps running and no dialog appears.
                if (communicator.WriteDevice(_ioMiniToEdit, ref hwSender, ref hwChecker))
                {
                    dashboard.imgSettingsSaved.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
            }
            catch (Exception exc)
            {
                SaveToLog(exc);
            }
            // Finalization has its own try, so it runs whether the write returned or threw. A
            // failure here is only logged and does not touch the dashboard.
            try
            {
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception ex)
            {
                SaveToLog(ex);
            }
        }

        /// <summary>
        /// Same flow as ProgramProIOSettings, for the video switch in _videoSw2MiniToEdit, with the
        /// password from the videoSW2 settings box. A throw from WriteDevice is only logged and
        /// leaves the spinner running.
        /// </summary>
        public void ProgramVideoSWSettings()
        {
            dashboard.imgSettingsSaved.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
            dashboard.imgSettingsSaved.Visibility = Visibility.Hidden;
            dashboard.prgSettingsSaved.IsActive = true;

            MainWindow parent = ((MainWindow)Window.GetWindow(this));
            ushort newPassword;
            if (videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text, out newPassword))
            {
                _videoSw2MiniToEdit.Password = newPassword;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)parent.Resources["msgWrongNewPasswordMessage_caption"], (string)parent.Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                return;
            }
            try
            {
                if (communicator.WriteDevice(_videoSw2MiniToEdit, ref hwSender, ref hwChecker))
                {
                    dashboard.imgSettingsSaved.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    dashboard.imgSettingsSaved.Visibility = Visibility.Visible;
                    dashboard.prgSettingsSaved.IsActive = false;
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
            }
            catch (Exception exc)
            {
                SaveToLog(exc);
            }
            // As in ProgramProIOSettings, finalization sits in a separate try so it follows both a
            // returned write and a thrown one.
            try
            {
                hwSender.FinalizeDeviceSendingProcess();
            }
            catch (Exception ex)
            {
                SaveToLog(ex);
            }
        }

        /// <summary>
        /// Writes every panel selected in the panel grid, copying six settings from _panelToEdit
        /// onto each before sending. Failures are collected in flagOk instead of stopping the loop,
        /// so one dialog at the end sums up the batch.
        /// </summary>
        public void ProgramPanels()
        {
            bool flagOk = true;
            int numItems = 0;
            // ToList copies the current selection, so the loop walks a fixed list of the grid's
            // own panel objects.
            foreach (ProV3PanelClass device in panels.dgdPanelContent.SelectedItems.Cast<ProV3PanelClass>().ToList())
            {
                numItems++;
                // These assignments change the selected rows' objects themselves, so the copied
                // values stay on them whether or not the write later succeeds.
                device.ElockType = _panelToEdit.ElockType;
                device.InputDelay = _panelToEdit.InputDelay;
                device.ElockTime = _panelToEdit.ElockTime;
                device.RingTimeout = _panelToEdit.RingTimeout;
                device.TalkTimeout = _panelToEdit.TalkTimeout;
                device.ResetDisabled = _panelToEdit.ResetDisabled;

                // If the box holds an invalid value, the method returns on the first device, after
                // its six settings were copied but before any write. No summary dialog is shown in
                // that case.
                ushort newPassword;
                if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    device.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                    return;
                }
                try
                {
                    // A false result does not stop the loop. flagOk stays false for the rest of
                    // the batch, so one failed panel turns the summary into message 8 or 22.
                    if (communicator.WriteDevice(device, ref hwSender, ref hwChecker) == false)
                    {
                        flagOk = false;
                    }
                }
                catch (Exception exc)
                {
                    // A write that throws is logged and counted as failed, and the loop goes on
                    // with the next panel.
                    SaveToLog(exc);
                    flagOk = false;
                }
            }
            // numItems picks the wording: exactly one device gives the single-device messages 7 or
            // 8, and any other count gives the batch messages 21 or 22. With an empty selection
            // numItems is 0 and flagOk stays true, so the batch success message 21 is shown.
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Picks the password text box that matches the device type and stores the parsed value in
        /// device.Password, returning true. Otherwise it shows the wrong-password dialog itself and
        /// returns false, so callers only need to stop.
        /// </summary>
        public bool GetPasswordFromInterface(ProV3DeviceClass device)
        {
            //the function returns true if the password could be extracted from the interface.
            String devicePassword = "";
            bool flagOk = false;
            // Inside units, the multigate and the three panel-like types each read their own
            // settings box. Any other type keeps the initial value, which fails the four-character
            // test below, so it always gets the error dialog and false.
            switch (device.DevType)
            {
                case ProV3DeviceClass.eDevType.MINIX800:
                case ProV3DeviceClass.eDevType.MINIX801:
                case ProV3DeviceClass.eDevType.M7P:
                case ProV3DeviceClass.eDevType.UM4P:
                    devicePassword = insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.MULTIGATE:
                    devicePassword = multigate.multigateSettings.txtNewAdministratorPassword.Text;
                    break;
                case ProV3DeviceClass.eDevType.PANEL:
                case ProV3DeviceClass.eDevType.PANEL_ZS:
                case ProV3DeviceClass.eDevType.MODULO:
                    devicePassword = panels.panelsettings.txtNewAdministratorPassword.Text;
                    break;
            }
            ushort newPassword;
            // This is the same rule as in the other methods: four characters that parse as a
            // ushort, so "1234" is stored as 1234.
            if (devicePassword.Length == 4 && UInt16.TryParse(devicePassword, out newPassword))
            {
                device.Password = newPassword;
                flagOk = true;
            }
            else
            {
                DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
            }
            return flagOk;
        }

        /// <summary>
        /// Sends every row of the inside-units grid, not only the selected ones. ProgramDevices
        /// then skips each device whose FlagUnlock is not true.
        /// </summary>
        public void ProgramAllDevices()
        {
            // Items is a non-generic collection, so Cast<object> and ToList copy it into the
            // List<object> that ProgramDevices takes.
            List<object> devices = insideUnits.dgdInsideUnits.Items.Cast<object>().ToList();
            ProgramDevices(devices);
        }
        
        /// <summary>
        /// Writes a mixed list of devices, choosing the WriteDevice overload by DevType. Only
        /// unlocked devices are counted and sent, failures are pooled in flagOk, and one dialog
        /// reports the whole batch.
        /// </summary>
        public void ProgramDevices(List<Object> devices)
        {
            bool deviceSavingResult = false;
            bool flagOk = true;
            int numItems = 0;
            foreach (Object objDevice in devices)
            {
                // Every element must be a ProV3DeviceClass, because this cast sits outside any
                // try.
                ProV3DeviceClass device = (ProV3DeviceClass)objDevice;
                // A device that is not flagged is skipped entirely: it is not counted, not given a
                // password and not written.
                if (device.FlagUnlock == true)
                {
                    numItems++;

                    //get the password for writing the device
                    if (GetPasswordFromInterface(device) == false)
                    {
                        return;
                    }

                    //send the device....
                    try
                    {
                        // The cast to the concrete class selects the matching WriteDevice
                        // overload. GetPasswordFromInterface accepts only these seven types, so
                        // any other type has already returned above and never reaches this switch
                        // with a result left from an earlier device. If DevType does not match the
                        // object's real class, the cast throws and the catch counts the device as
                        // failed.
                        switch (device.DevType)
                        {
                            case ProV3DeviceClass.eDevType.MINIX800:
                            case ProV3DeviceClass.eDevType.MINIX801:
                                deviceSavingResult = communicator.WriteDevice((ProV3xPro800Class)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.M7P:
                                deviceSavingResult = communicator.WriteDevice((ProV3Mpro7Class)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.UM4P:
                                deviceSavingResult = communicator.WriteDevice((ProV3UMpro4Class)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.MULTIGATE:
                                deviceSavingResult = communicator.WriteDevice((ProV3MultigateClass)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.PANEL:
                                deviceSavingResult = communicator.WriteDevice((ProV3PanelClass)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.PANEL_ZS:
                                deviceSavingResult = communicator.WriteDevice((ProV3PanelZSClass)device, ref hwSender, ref hwChecker);
                                break;
                            case ProV3DeviceClass.eDevType.MODULO:
                                deviceSavingResult = communicator.WriteDevice((ProV3ModuloClass)device, ref hwSender, ref hwChecker);
                                break;
                        }
                    }
                    catch (Exception exc)
                    {
                        SaveToLog(exc);
                        deviceSavingResult = false;
                    }
                    if (deviceSavingResult == false)
                    {
                        flagOk = false;
                    }
                }
            }
            // This uses the same wording rule as ProgramPanels. Zero counted devices, which
            // happens when none is unlocked, also shows the batch success message.
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Writes every panel in _panelList with only the new password applied. Unlike
        /// ProgramPanels it copies nothing from _panelToEdit, so each panel is sent with its own
        /// values.
        /// </summary>
        public void ProgramAllPanels()
        {
            bool flagOk = true;
            int numItems = 0;
            foreach (ProV3PanelClass device in _panelList)
            {
                numItems++;
                ushort newPassword;
                // An invalid password returns on the first panel, before any write and without a
                // summary dialog. With an empty _panelList the box is never checked and the batch
                // success message appears.
                if (panels.panelsettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(panels.panelsettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    device.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                    return;
                }
                try
                {
                    if (communicator.WriteDevice(device, ref hwSender, ref hwChecker) == false)
                    {
                        flagOk = false;
                    }
                }
                catch (Exception exc)
                {
                    SaveToLog(exc);
                    flagOk = false;
                }
            }
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Writes the video switches selected in the grid after copying SwitchNumber, AddressGlobal
        /// and ModeConfigFromDpsw1 from _videoSw2MiniToEdit onto each. Every selected switch
        /// therefore receives the same global address.
        /// </summary>
        public void ProgramVideoSW2()
        {
            bool deviceSavingResult = false;
            bool flagOk = true;
            int numItems = 0;
            foreach (ProV3VideoSw2Mini device in videoSW2.dgdVideoSW2Mini.SelectedItems.Cast<ProV3VideoSw2Mini>().ToList())
            {
                // Here the password is checked before numItems++ and the copies, so an invalid
                // value returns before the first device is touched.
                ushort newPassword;
                if (videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    device.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                    return;
                }
                numItems++;
                device.SwitchNumber = _videoSw2MiniToEdit.SwitchNumber;
                device.AddressGlobal = _videoSw2MiniToEdit.AddressGlobal;
                device.ModeConfigFromDpsw1 = _videoSw2MiniToEdit.ModeConfigFromDpsw1;

                //send the device....
                try
                {
                    // The result is kept in deviceSavingResult. A throw skips this assignment,
                    // is logged, and the result is then set to false.
                    deviceSavingResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception exc)
                {
                    SaveToLog(exc);
                    deviceSavingResult = false;
                }
                // deviceSavingResult is shared across iterations, but each pass assigns it through
                // the write or the catch, so no earlier result carries over.
                if (deviceSavingResult == false)
                {
                    flagOk = false;
                }
            }
            // This uses the same dialog rule as the other batch methods: a count of one gives 7 or
            // 8, and any other count gives 21 or 22.
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Writes every switch in _videoSw2List with only the new password applied. Their other
        /// settings are sent as they stand.
        /// </summary>
        public void ProgramAllVideoSW2()
        {
            bool deviceSavingResult = false;
            bool flagOk = true;
            int numItems = 0;
            
            foreach (ProV3VideoSw2Mini device in _videoSw2List)
            {
                ushort newPassword;
                if (videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(videoSW2.videoSW2Settings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    device.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                    return;
                }
                // numItems counts only devices whose password was set, so it equals the number of
                // write attempts.
                numItems++;

                //send the device....
                try
                {
                    deviceSavingResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception exc)
                {
                    SaveToLog(exc);
                    deviceSavingResult = false;
                }
                if (deviceSavingResult == false)
                {
                    flagOk = false;
                }
            }
            // An empty _videoSw2List skips the password check entirely and reports the batch
            // success message.
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Writes the IO units selected in the proIO grid after copying eight settings from
        /// _ioMiniToEdit, including both addresses. All selected units therefore get the same
        /// AddressGlobal and AddressIntercom.
        /// </summary>
        public void ProgramProIOs()
        {
            bool deviceSavingResult = false;
            bool flagOk = true;
            int numItems = 0;
            foreach (ProV3IoMiniClass device in proIO.dgdProIOs.SelectedItems.Cast<ProV3IoMiniClass>().ToList())
            {
                // The password is checked first, so an invalid value returns before any unit is
                // changed or written.
                ushort newPassword;
                if (proIO.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(proIO.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    device.Password = newPassword;
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgWrongNewPasswordMessage_caption"], (string)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative, null);
                    return;
                }
                numItems++;
                device.AddressGlobal = _ioMiniToEdit.AddressGlobal;
                device.AddressIntercom = _ioMiniToEdit.AddressIntercom;
                device.ModeConfigFromDpsw1 = _ioMiniToEdit.ModeConfigFromDpsw1;
                device.ModeOutputWithElock1 = _ioMiniToEdit.ModeOutputWithElock1;
                device.ModeOutputMode1 = _ioMiniToEdit.ModeOutputMode1;
                device.ModeOutputStable1 = _ioMiniToEdit.ModeOutputStable1;
                device.MonostableTime = _ioMiniToEdit.MonostableTime;
                device.RelayKeppOffSynchronous = _ioMiniToEdit.RelayKeppOffSynchronous;

                //send the device....
                try
                {
                    // A false return and an exception both mark the batch as failed. Only the
                    // exception is logged, and the loop goes on with the next unit.
                    deviceSavingResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception exc)
                {
                    SaveToLog(exc);
                    deviceSavingResult = false;
                }
                if (deviceSavingResult == false)
                {
                    flagOk = false;
                }
            }
            // One counted unit gives messages 7 or 8, and any other count, including zero, gives
            // 21 or 22.
            if (flagOk)
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle7"], (string)Resources["msgMessage7"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle21"], (string)Resources["msgMessage21"], MessageDialogStyle.Affirmative, null);
                }
            }
            else
            {
                if (numItems == 1)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle8"], (string)Resources["msgMessage8"], MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitle22"], (string)Resources["msgMessage22"], MessageDialogStyle.Affirmative, null);
                }
            }
        }

        #endregion Methods

    }
}
