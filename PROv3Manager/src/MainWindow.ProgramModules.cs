/*
 * These MainWindow methods write settings to video switch and I/O modules through the hardware
 * communicator, and they save and load the apartment list as XML. Each Program method walks a list
 * of devices and checks the four-digit password box. The methods that program the selected devices
 * also copy values from a shared edit object onto each device. Each device is then written with
 * WriteDevice, using the shared hwSender and hwChecker. Any failure is recorded, and the run ends
 * with a success or failure message, in one-device or many-device form. The dialog methods ask for
 * confirmation before they program anything. The apartment methods serialize _apartmentList to a
 * chosen file or to a temp file sent to Google Drive or Dropbox. Loading replaces _apartmentList,
 * rebinds the grid and resets the related buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

using PROv3Libraries;
using HardwareCommunicator;

using System.IO;
using System.ComponentModel.Design;
using Microsoft.Win32;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Programs only the rows selected in the video switch grid. Every selected device receives
        /// the same values from _videoSw2MiniToEdit, and each keeps its other properties.
        /// </summary>
        public void ProgramVideoSW2()
        {
            bool communicationResult = false;     // To check for communication error
            bool responseOkSummary = true;        // To check the communication results of all addresses
            int numberOfProgramedDevices = 0;     // Number of programmed devices

            // ToList takes a copy of the selection before any write starts. Cast throws
            // InvalidCastException if a selected row is not a ProV3VideoSw2Mini.
            foreach (ProV3VideoSw2Mini device in modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems.Cast<ProV3VideoSw2Mini>().ToList())
            {
                // check password and set it to the device
                ushort newPassword;
                if (modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text, out newPassword))
                { device.Password = newPassword; }
                else
                {
                    // The password text does not change inside the loop, so a wrong length always
                    // stops the run on the first device, before anything is written. Text that is
                    // not a number also stops the run here. Four digits fit in a UInt16: "9999" gives
                    // 9999, below 65535.
                    DialogManager.ShowMessageAsync(this, (string)this.Resources["msgWrongNewPasswordMessage_caption"], (string)this.Resources["msgWrongNewPasswordMessage"]);
                    return;
                }

                // The counter goes up before the write, so it counts devices that were attempted,
                // including failed ones. Only a count of exactly 1 picks the one-device message
                // texts.
                numberOfProgramedDevices++;
                // Only these three fields come from the edit object. For example, selecting three
                // switches gives all three the same switch number and global address.
                device.SwitchNumber = _videoSw2MiniToEdit.SwitchNumber;
                device.AddressGlobal = _videoSw2MiniToEdit.AddressGlobal;
                device.ModeConfigFromDpsw1 = _videoSw2MiniToEdit.ModeConfigFromDpsw1;

                // device program
                try
                {
                    // hwSender and hwChecker are passed by ref, so the communicator can replace
                    // the shared instances that later writes will use.
                    communicationResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception ex) { SaveToLog(ex); communicationResult = false; }

                // One failed device does not stop the loop. The summary stays false from then on,
                // while the remaining devices are still written.
                if (!communicationResult)
                { responseOkSummary = false; }
            }

            // Trace with three devices where the second fails: the count is 3 and the summary is
            // false, so msgTitle22 is shown. With nothing selected, the count is 0 and the summary
            // stays true, so the many-device success message msgTitle21 appears.
            if (responseOkSummary)
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle7"], (string)this.Resources["msgMessage7"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle21"], (string)this.Resources["msgMessage21"]); }
            }
            else
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle8"], (string)this.Resources["msgMessage8"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle22"], (string)this.Resources["msgMessage22"]); }
            }
        }

        /// <summary>
        /// Writes every device in _videoSw2List with the values already stored on it. Only the
        /// password comes from the settings box, and nothing is copied from _videoSw2MiniToEdit.
        /// </summary>
        public void ProgramAllVideoSW2()
        {
            bool communicationResult = false;     // To check for communication error
            bool responseOkSummary = true;        // To check the communication results of all addresses
            int numberOfProgramedDevices = 0;     // Number of programmed devices

            foreach (ProV3VideoSw2Mini device in _videoSw2List)
            {
                // check password and set it to the device
                ushort newPassword;
                // The check runs again for each device but reads the same text each time. A bad
                // password therefore ends the run at the first device, and no message about
                // results is shown.
                if (modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text, out newPassword))
                { device.Password = newPassword; }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)this.Resources["msgWrongNewPasswordMessage_caption"], (string)this.Resources["msgWrongNewPasswordMessage"]);
                    return;
                }

                numberOfProgramedDevices++;

                // device program
                try
                {
                    // A thrown exception is logged and counted as a failure, in the same way as a
                    // false return.
                    communicationResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception ex) { SaveToLog(ex); communicationResult = false; }


                if (!communicationResult)
                { responseOkSummary = false; }
            }

            if (responseOkSummary)
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle7"], (string)this.Resources["msgMessage7"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle21"], (string)this.Resources["msgMessage21"]); }
            }
            else
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle8"], (string)this.Resources["msgMessage8"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle22"], (string)this.Resources["msgMessage22"]); }
            }
        }
        /// <summary>
        /// Same flow as ProgramVideoSW2, but for the I/O modules selected in the proIOSettings
        /// grid. The password is read from that panel's own box.
        /// </summary>
        public void ProgramProIOs()
        {
            bool communicationResult = false;     // To check for communication error
            bool responseOkSummary = true;        // To check the communication results of all addresses
            int numberOfProgramedDevices = 0;     // Number of programmed devices

            foreach (ProV3IoMiniClass device in modules.proIOSettings.dgdProIOs.SelectedItems.Cast<ProV3IoMiniClass>().ToList())
            {
                // check password and set it to the device
                ushort newPassword;
                // This check uses proIOSettings.txtNewAdministratorPassword, not the video switch
                // box, so each panel's password is validated on its own.
                if (modules.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
                { device.Password = newPassword; }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)this.Resources["msgWrongNewPasswordMessage_caption"], (string)this.Resources["msgWrongNewPasswordMessage"]);
                    return;
                }

                numberOfProgramedDevices++;
                // Eight settings are copied from _ioMiniToEdit, so every selected I/O module gets
                // the same addresses, output modes, monostable time and relay behaviour.
                device.AddressGlobal = _ioMiniToEdit.AddressGlobal;
                device.AddressIntercom = _ioMiniToEdit.AddressIntercom;
                device.ModeConfigFromDpsw1 = _ioMiniToEdit.ModeConfigFromDpsw1;
                device.ModeOutputWithElock1 = _ioMiniToEdit.ModeOutputWithElock1;
                device.ModeOutputMode1 = _ioMiniToEdit.ModeOutputMode1;
                device.ModeOutputStable1 = _ioMiniToEdit.ModeOutputStable1;
                device.MonostableTime = _ioMiniToEdit.MonostableTime;
                device.RelayKeppOffSynchronous = _ioMiniToEdit.RelayKeppOffSynchronous;
                
                // device program
                try
                {
                    // The write happens after the copy, so the device is sent the values from the
                    // edit object.
                    communicationResult = communicator.WriteDevice(device, ref hwSender, ref hwChecker);
                }
                catch (Exception ex) { SaveToLog(ex); communicationResult = false; }

                if (!communicationResult)
                { responseOkSummary = false; }
            }

            if (responseOkSummary)
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle7"], (string)this.Resources["msgMessage7"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle21"], (string)this.Resources["msgMessage21"]); }
            }
            else
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle8"], (string)this.Resources["msgMessage8"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle22"], (string)this.Resources["msgMessage22"]); }
            }
        }

        /// <summary>
        /// Writes every I/O module in _io60List with its own stored settings plus the new password.
        /// </summary>
        public void ProgramAllProIOs()
        {
            bool communicationResult = false;     // To check for communication error
            bool responseOkSummary = true;        // To check the communication results of all addresses
            int numberOfProgramedDevices = 0;     // Number of programmed devices

            foreach (ProV3IoMiniClass device in _io60List)
            {
                // check password and set it to the device
                ushort newPassword;
                if (modules.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(modules.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
                { device.Password = newPassword; }
                else
                {
                    DialogManager.ShowMessageAsync(this, (string)this.Resources["msgWrongNewPasswordMessage_caption"], (string)this.Resources["msgWrongNewPasswordMessage"]);
                    return;
                }

                numberOfProgramedDevices++;

                // device program
                try
                {
                    // Failures are collected in the same way as in the other Program methods. A
                    // device that throws does not stop the loop.
                    communicationResult = (communicator.WriteDevice(device, ref hwSender, ref hwChecker));
                }
                catch (Exception ex) { SaveToLog(ex); communicationResult = false; }

                if (!communicationResult)
                { responseOkSummary = false; }
            }

            // The message is chosen from the count and the summary flag, with the same four
            // resource pairs as the other Program methods.
            if (responseOkSummary)
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle7"], (string)this.Resources["msgMessage7"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle21"], (string)this.Resources["msgMessage21"]); }
            }
            else
            {
                if (numberOfProgramedDevices == 1)
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle8"], (string)this.Resources["msgMessage8"]); }
                else
                { DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle22"], (string)this.Resources["msgMessage22"]); }

            }
        }

        /// <summary>
        /// async void lets the caller return as soon as the confirmation dialog opens. Programming
        /// starts only if the user picks the affirmative button. The devices argument is ignored
        /// when all is true.
        /// </summary>
        public async void dialogProgramDevices(bool all, List<Object> devices)
        {
            var msgSettings = new MetroDialogSettings
            {

                AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                NegativeButtonText = (string)this.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true
            };

            // Waiting here keeps programming from starting until the user has answered. Any answer
            // other than Affirmative does nothing.
            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle20"], (string)this.Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                if (all)
                {
                    ProgramAllDevices();
                }
                else
                {
                    ProgramDevices(devices);
                }
            }
        }
        /// <summary>
        /// Same confirmation flow, ending in either ProgramAllPanels or ProgramPanels.
        /// </summary>
        public async void dialogProgramPanels(bool all)
        {
            var msgSettings = new MetroDialogSettings
            {

                AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                NegativeButtonText = (string)this.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true
            };

            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle20"], (string)this.Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                if (all)
                {
                    ProgramAllPanels();
                }
                else
                {
                    ProgramPanels();
                }
            }
        }
        /// <summary>
        /// Confirms first, then runs ProgramAllProIOs for the whole list or ProgramProIOs for the
        /// selected rows.
        /// </summary>
        public async void dialogProgramProIOs(bool all)
        {
            var msgSettings = new MetroDialogSettings
            {

                AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                NegativeButtonText = (string)this.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true
            };

            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle20"], (string)this.Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                if (all)
                {
                    ProgramAllProIOs();
                }
                else
                {
                    ProgramProIOs();
                }
            }
        }
        /// <summary>
        /// Confirms first, then runs ProgramAllVideoSW2 for the whole list or ProgramVideoSW2 for
        /// the selected rows.
        /// </summary>
        public async void dialogProgramVideoSW2(bool all)
        {
            var msgSettings = new MetroDialogSettings
            {

                AffirmativeButtonText = (string)this.Resources["btnInputOk"],
                NegativeButtonText = (string)this.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true
            };

            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle20"], (string)this.Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                if (all)
                {
                    ProgramAllVideoSW2();
                }
                else
                {
                    ProgramVideoSW2();
                }
            }
        }

        /// <summary>
        /// Returns true only when the user picks the affirmative button. Any other result,
        /// including a cancelled dialog, returns false.
        /// </summary>
        public async Task<bool> AskUserToReplace(String fileName) {

            MainWindow _mw = (MainWindow)Window.GetWindow(this);

            var msgSettings = new MetroDialogSettings
            {

                AffirmativeButtonText = (string)_mw.Resources["btnInputOk"],
                NegativeButtonText = (string)_mw.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true
            };

            // The file name is placed between a space and a question mark. For example, "data.xml"
            // gives "<msgMessage24 text> data.xml?".
            var result = await DialogManager.ShowMessageAsync(_mw, (string)this.Resources["msgTitle24"], (string)this.Resources["msgMessage24"] + " " + fileName + "?", MessageDialogStyle.AffirmativeAndNegative, msgSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Needs a row selected in dgdPanelContent. If none is selected, the cast gives null and
        /// reading MacString throws NullReferenceException.
        /// </summary>
        public void SaveApartmentsToFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Colons are removed from the MAC so the default name is a single word. For example,
            // MAC "AA:BB:CC" gives "apartments_AABBCC".
            saveFileDialog.FileName = "apartments_" + ((ProV3DeviceClass)panels.dgdPanelContent.SelectedItem).MacString.Replace(":", "");
            saveFileDialog.DefaultExt = ".xml"; // Default file extension
            saveFileDialog.Filter = (string)FindResource("filetypeXMLFilter");

            
            // ShowDialog returns a nullable bool. Only true goes on, so closing or cancelling the
            // dialog writes nothing.
            Nullable<bool> result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                string filename = saveFileDialog.FileName;

                XmlSerializer x = new XmlSerializer(typeof(List<ApartmentEntry>));
                // StreamWriter replaces any existing file at the chosen path.
                TextWriter writer = new StreamWriter(filename);
                x.Serialize(writer, _apartmentList);
                writer.Close();

                // The message call is not awaited, so the method returns while the message is
                // still showing.
                DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle12"], (string)this.Resources["msgMessage12"]);
            }
        }

        /// <summary>
        /// async void so that the overwrite question can be awaited on the UI thread before the
        /// current list is replaced.
        /// </summary>
        public async void LoadApartmentsFromFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = (string)this.FindResource("filetypeXMLFilter"); 

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                bool overwriteConfirmed = true;

                // The overwrite question is asked only when the list already holds entries. With
                // an empty list, the file is loaded straight away.
                if (_apartmentList.Count != 0)
                {
                    MainWindow _mw = (MainWindow)Window.GetWindow(this);

                    var msgSettings = new MetroDialogSettings
                    {

                        AffirmativeButtonText = (string)_mw.Resources["btnInputOk"],
                        NegativeButtonText = (string)_mw.Resources["btnInputCancel"],
                        AnimateShow = true,
                        AnimateHide = true
                    };

                    MessageDialogResult _msgResult = await DialogManager.ShowMessageAsync(_mw, (string)this.Resources["msgTitle13"], (string)this.Resources["msgMessage13"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);
                    if (_msgResult != MessageDialogResult.Affirmative) {
                        overwriteConfirmed = false;

                    }
                }

                if (overwriteConfirmed) {
                    string filename = dlg.FileName;

                    XmlSerializer x = new XmlSerializer(typeof(List<ApartmentEntry>));
                    // An error while opening or deserializing shows msgTitle23 and returns.
                    // Because the assignment never happens, the old _apartmentList and the grid
                    // stay as they were.
                    try
                    {
                        TextReader reader = new StreamReader(filename);
                        _apartmentList = (List<ApartmentEntry>)x.Deserialize(reader);
                        reader.Close();
                    }
                    catch {
                        DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle23"], (string)this.Resources["msgMessage23"]);
                        return;
                    }

                    // Deserialize makes a new list object, so the grid must be given the new
                    // reference. Otherwise it would keep showing the old list.
                    panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;


                    // The edit and delete buttons are switched off after the list is replaced,
                    // because any earlier row selection pointed at entries of the old list.
                    panels.btnEditApartment.IsEnabled = false;
                    panels.btnDeleteApartment.IsEnabled = false;
                    // Runs only after the new list is assigned and bound.
                    FillKeyboardGrid();

                    DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle14"], (string)this.Resources["msgMessage14"]);
                }
            }
        }

        /// <summary>
        /// Serializes the current list to a temp file, then uploads that file. fileId and update
        /// are used only by the Google Drive branch.
        /// </summary>
        public void SaveApartmentsToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // folderPath is joined by plain concatenation, so it must end with a path separator.
            // For example, "C:\data\" gives "C:\data\temp.xml". The same temp file is overwritten
            // on each save.
            string tempFilePath = folderPath + "temp.xml";

            XmlSerializer x = new XmlSerializer(typeof(List<ApartmentEntry>));
            TextWriter writer = new StreamWriter(tempFilePath);
            x.Serialize(writer, _apartmentList);
            // The writer is closed before the upload so that the whole XML is on disk when the
            // file is read.
            writer.Close();

            if (gDrive)
            {
                // update chooses UpdateToGDrive. Otherwise UploadToGDrive is called, with the same
                // name, id and temp path in both cases.
                if (update)
                { GDriveController.UpdateToGDrive(fileName, fileId, tempFilePath); }
                else
                { GDriveController.UploadToGDrive(fileName, fileId, tempFilePath); }
            }
            else
            {
                // A new controller is created for each save. GetDropboxClient must run before
                // Upload, because Upload reads dbxClient from the controller.
                DropboxController dropbox = new DropboxController();
                dropbox.GetDropboxClient();
                dropbox.Upload(dropbox.dbxClient, "", fileName, tempFilePath);
            }

            // Shown once the upload call returns without throwing.
            DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle12"], (string)this.Resources["msgMessage12"]);
        }

        /// <summary>
        /// Reloads the list from the temp file at folderPath. Unlike LoadApartmentsFromFile, it
        /// shows no success message.
        /// </summary>
        public async void LoadApartmentsFromCloud()
        {
            bool overwriteConfirmed = true;

            // The null check lets this method run before any list exists. With a null or empty
            // list, nothing is asked.
            if (_apartmentList != null && _apartmentList.Count != 0)
            {
                MainWindow _mw = (MainWindow)Window.GetWindow(this);

                var msgSettings = new MetroDialogSettings
                {

                    AffirmativeButtonText = (string)_mw.Resources["btnInputOk"],
                    NegativeButtonText = (string)_mw.Resources["btnInputCancel"],
                    AnimateShow = true,
                    AnimateHide = true
                };

                MessageDialogResult _msgResult = await DialogManager.ShowMessageAsync(_mw, (string)this.Resources["msgTitle13"], (string)this.Resources["msgMessage13"], MessageDialogStyle.AffirmativeAndNegative, msgSettings);
                if (_msgResult != MessageDialogResult.Affirmative) {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed) {
                string tempFilePath = folderPath + "temp.xml";

                XmlSerializer x = new XmlSerializer(typeof(List<ApartmentEntry>));
                try
                {
                    // The using block closes the reader even when Deserialize throws.
                    using (TextReader reader = new StreamReader(tempFilePath))
                    {
                        _apartmentList = (List<ApartmentEntry>)x.Deserialize(reader);
                    }
                }
                catch {
                    // Awaited, so the method does not return until the error message is closed.
                    // _apartmentList is left unchanged.
                    await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitle23"], (string)this.Resources["msgMessage23"]);
                    return;
                }

                panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;

                panels.btnEditApartment.IsEnabled = false;
                panels.btnDeleteApartment.IsEnabled = false;
                // Besides edit and delete, this path also switches off the write-cards button.
                panels.btnWriteCards.IsEnabled = false;
                FillKeyboardGrid();
            }
        }
    }
}
