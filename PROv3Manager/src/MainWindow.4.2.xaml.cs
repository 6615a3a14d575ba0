/*
 * Confirms and writes device settings to hardware, and saves or loads apartment and device lists
 * as XML, either through a local file dialog or through a cloud service. Each dialogProgram method
 * asks for confirmation and, only on OK, calls the matching Program method. ProgramAllProIOs sets
 * a password on each entry of _io60List, writes each one through communicator and shows one
 * summary message. Every load reads through CreateSafeXmlReader, replaces a list field only after
 * deserializing succeeds, then rebinds the affected grid. The cloud methods share one working
 * file, temp.xml under folderPath: saves write it before uploading, and loads read whatever it
 * holds at that moment.
 */
using Dropbox.Api;
using HardwareCommunicator;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Xml.Serialization;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        // FUNCTIONS //

        // Devices
        #region Devices

        public void ProgramAllProIOs()
        {
            // enabled holds the result for the current device only, while success latches to false
            // once any device fails and is never set back to true.
            bool enabled = false;
            bool success = true;
            int numDevices = 0;

            // Every device is attempted even after an earlier write fails, so the summary reflects
            // the whole list rather than the first error.
            foreach (ProV3IoMiniClass io60 in _io60List)
            {
                // The text does not change inside the loop, so a wrong length returns on the first
                // device, before anything is written. The length is checked and the text must parse
                // as a number; four digits give at most 9999, which fits a UInt16 (max 65535).
                UInt16 newPassword;
                if (proIO.proIOSettings.txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(proIO.proIOSettings.txtNewAdministratorPassword.Text, out newPassword))
                {
                    // Each device gets the same parsed value, since the text box is read again on
                    // every pass.
                    io60.Password = newPassword;
                }
                else
                {
                    // The dialog is not awaited, so the method returns straight away and no device
                    // in the list is written.
                    DialogManager.ShowMessageAsync(this, (String)Resources["msgWrongNewPasswordMessage_caption"], (String)Resources["msgWrongNewPasswordMessage"], MessageDialogStyle.Affirmative);
                    return;
                }
                // Counted after the password check and before the write, so the count includes
                // devices whose write later fails. It only chooses between the singular and plural
                // messages.
                numDevices++;
                try
                {
                    // hwSender and hwChecker are passed by reference, so WriteDevice may replace
                    // them, and the next device then uses whatever it left there.
                    enabled = communicator.WriteDevice(io60, ref hwSender, ref hwChecker);
                }
                catch (Exception e)
                {
                    // An exception counts as a failed write and is logged, and the loop goes on
                    // with the next device instead of stopping.
                    enabled = false;
                    this.SaveToLog(e);
                }

                if (!enabled)
                {
                    success = false;
                }
            }
            // With three devices of which the second fails, success is false and numDevices is 3,
            // so msgTitle22 is shown. With an empty _io60List, numDevices is 0 and success stays
            // true, so the plural msgTitle21 message is shown.
            if (success)
            {
                if (numDevices == 1)
                    DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle7"], (String)Resources["msgMessage7"], MessageDialogStyle.Affirmative);
                else
                    DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle21"], (String)Resources["msgMessage21"], MessageDialogStyle.Affirmative);
            }
            else
            {
                if (numDevices == 1)
                    DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle8"], (String)Resources["msgMessage8"], MessageDialogStyle.Affirmative);
                else
                    DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle22"], (String)Resources["msgMessage22"], MessageDialogStyle.Affirmative);
            }
        }

        /// <summary>
        /// Declared async void, so a caller cannot await it and regains control as soon as the
        /// confirmation dialog opens. The programming runs later, after the user answers.
        /// </summary>
        public async void dialogProgramDevices(bool all, List<Object> devices)
        {
            MetroDialogSettings signInSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (String)Resources["btnInputOk"],
                NegativeButtonText = (String)Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true,
            };

            // Only Affirmative goes on. Negative or a cancelled dialog returns without doing
            // anything.
            var result = await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle20"], (String)Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

            if (result == MessageDialogResult.Affirmative)
            {
                // devices is used only when all is false. With all set to true, the list is
                // ignored and every device is programmed.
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

        public async void dialogProgramPanels(bool all)
        {
            // Same confirmation flow and resource keys as dialogProgramDevices, but it leads to
            // the panel programming methods instead.
            MetroDialogSettings signInSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (String)Resources["btnInputOk"],
                NegativeButtonText = (String)Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true,
            };

            var result = await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle20"], (String)Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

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


        // ProV3-Io
        public async void dialogProgramProIOs(bool all)
        {
            // Confirms before ProgramAllProIOs or ProgramProIOs run, so any password error dialog
            // from those methods only appears after the user has accepted this one.
            MetroDialogSettings signInSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (String)Resources["btnInputOk"],
                NegativeButtonText = (String)Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true,
            };

            var result = await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle20"], (String)Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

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

        public async void dialogProgramVideoSW2(bool all)
        {
            // Same pattern for the video switch units: nothing is written unless the user picks
            // the affirmative button.
            MetroDialogSettings signInSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (String)Resources["btnInputOk"],
                NegativeButtonText = (String)Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true,
            };

            var result = await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle20"], (String)Resources["msgMessage20"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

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
        #endregion 

        // Files /Cloud
        #region Files and Cloud

        private static XmlReader CreateSafeXmlReader(TextReader textReader)
        {
            // Used by every load in this file. With DtdProcessing set to Prohibit, a document that
            // contains a DTD throws an XmlException while it is read, and each caller's catch
            // turns that into the msgTitle23 error dialog.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            // A null resolver means no external entities or schemas are fetched while the document
            // is parsed.
            settings.XmlResolver = null;
            return XmlReader.Create(textReader, settings);
        }

        public async Task<bool> AskUserToReplace(string fileName)
        {
            // The button captions come from this window's resources, while the title and message
            // are read from this instance's Resources.
            MainWindow window = (MainWindow)System.Windows.Window.GetWindow(this);

            MetroDialogSettings signInSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (String)window.Resources["btnInputOk"],
                NegativeButtonText = (String) window.Resources["btnInputCancel"],
                AnimateShow = true,
                AnimateHide = true,
            };

            // The file name is placed between the resource text and a question mark. For
            // "apartments.xml", the message ends with " apartments.xml?".
            var result = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitle24"], (String)Resources["msgMessage24"] + " " + fileName + "?", MessageDialogStyle.AffirmativeAndNegative, signInSettings);

            // Only the affirmative button yields true. Cancelling or dismissing the dialog counts
            // as a refusal.
            if (result == MessageDialogResult.Affirmative)
                return true;
            else
                return false;
        }

        public void SaveApartmentsToFile()
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The dialog adds DefaultExt when the user types a name without an extension.
            saveFileDialog.FileName = "apartments"; // Default file name
            saveFileDialog.DefaultExt = ".xml"; // Default file extension
            saveFileDialog.Filter = (String)FindResource("filetypeXMLFilter"); // Filter files by extension
            // Show save file dialog box
            Nullable<bool> result = saveFileDialog.ShowDialog();
            
            // Process save file dialog box results
            if (result == true)
            {
                string path = saveFileDialog.FileName;

                // The serialized type must match the List<ApartmentEntry> type used by
                // LoadApartmentsFromFile and LoadApartmentsFromCloud, or those loads fail and show
                // their error dialog.
                XmlSerializer mySerializer = new XmlSerializer(typeof(List<ApartmentEntry>));
                // To write a file.
                StreamWriter myWriter = new StreamWriter(path);
                // The whole _apartmentList is written, and an existing file at the chosen path is
                // overwritten.
                mySerializer.Serialize(myWriter, _apartmentList);
                myWriter.Close();

                // Shown only after the writer has been closed, so the file is complete by the time
                // the message appears.
                DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle12"], (String)Resources["msgMessage12"], MessageDialogStyle.Affirmative);
            }
        }

        public async void LoadApartmentsFromFile()
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = (String)FindResource("filetypeXMLFilter"); // Filter files by extension
            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Defaults to true, so an empty list loads without asking.
                bool overwriteConfirmed = true;

                // The prompt only guards against losing entries that already exist.
                if (_apartmentList.Count != 0)
                {
                    MainWindow window = (MainWindow)System.Windows.Window.GetWindow(this);

                    MetroDialogSettings signInSettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = (String)window.Resources["btnInputOk"],
                        NegativeButtonText = (String)window.Resources["btnInputCancel"],
                        AnimateShow = true,
                        AnimateHide = true,
                    };

                    var resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitle13"], (String)Resources["msgMessage13"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

                    // Both Negative and Canceled keep the current list untouched.
                    if (resultAccept != MessageDialogResult.Affirmative)
                    {
                        overwriteConfirmed = false;
                    }
                }

                if (overwriteConfirmed)
                {
                    // Open open file dialog box results
                    string path = dlg.FileName;

                    XmlSerializer mySerializer = new XmlSerializer(typeof(List<ApartmentEntry>));
                    try
                    {
                        // To read a file
                        StreamReader myReader = new StreamReader(path);
                        // The field is assigned only after Deserialize returns, so a malformed
                        // file or one containing a DTD leaves the previous list in place.
                        _apartmentList = (List<ApartmentEntry>)mySerializer.Deserialize(CreateSafeXmlReader(myReader));
                        myReader.Close();
                    }
                    catch
                    {
                        // return skips the grid rebinding below, so the UI keeps showing the old
                        // list that is still in _apartmentList.
                        DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle23"], (String)Resources["msgMessage23"], MessageDialogStyle.Affirmative); return;
                    }

                    // Deserialize produced a new list object, so the grid must be pointed at it,
                    // or it would keep showing the old one.
                    apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
                    // The edit, delete and write-cards buttons are switched off after the list is
                    // replaced.
                    apartments.btnEditApartment.IsEnabled = false;
                    apartments.btnDeleteApartment.IsEnabled = false;
                    apartments.btnWriteCards.IsEnabled = false;
                    // Called last, when _apartmentList already holds the loaded entries.
                    FillKeyboardGrid();
                }
            }
        }


        // Saves
        public void SaveApartmentsToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // folderPath is joined by plain concatenation, so it must end with a directory
            // separator for temp.xml to land inside that folder. The same file is also used by
            // SaveMonitorsToCloud and by both cloud loads.
            string filePath = folderPath + "temp.xml";
            XmlSerializer apartmentSerializerInstance = new XmlSerializer(typeof(List<ApartmentEntry>));
            // To write a file.
            StreamWriter myWriter = new StreamWriter(filePath);
            apartmentSerializerInstance.Serialize(myWriter, _apartmentList);
            // The writer must be closed before uploading so the file on disk is complete.
            myWriter.Close();

            // For Google Drive, update picks UpdateToGDrive with fileId and otherwise
            // UploadToGDrive. The Dropbox branch uses neither update nor fileId.
            if (gDrive)
            {
                if (update) GDriveController.UpdateToGDrive(fileName, fileId, filePath);
                else GDriveController.UploadToGDrive(fileName, fileId, filePath);

            }
            else
            {
                DropboxController dropboxController = new DropboxController();
                // GetDropboxClient is called first so that dbxClient is set before Upload reads
                // it.
                dropboxController.GetDropboxClient();
                dropboxController.Upload(dropboxController.dbxClient, "", fileName, filePath);
            }

            // Reached once the chosen upload call returns without throwing.
            DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle12"], (String)Resources["msgMessage12"], MessageDialogStyle.Affirmative);
        }


        // Loads
        public async void LoadApartmentsFromCloud()
        {
            // Nothing is downloaded here. The method parses whatever temp.xml holds, so the cloud
            // file has to be placed there before this is called.
            bool overwriteConfirmed = true;

            // A null or empty list skips the prompt and loads directly.
            if (_apartmentList != null && _apartmentList.Count != 0)
            {
                MainWindow window = (MainWindow)System.Windows.Window.GetWindow(this);

                MetroDialogSettings signInSettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = (String)window.Resources["btnInputOk"],
                    NegativeButtonText = (String)window.Resources["btnInputCancel"],
                    AnimateShow = true,
                    AnimateHide = true,
                };

                var resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitle13"], (String)Resources["msgMessage13"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

                if (resultAccept != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                string filePath = folderPath + "temp.xml";

                XmlSerializer mySerializer = new XmlSerializer(typeof(List<ApartmentEntry>));
                try
                {
                    // To read a file
                    using (StreamReader myReader = new StreamReader(filePath))
                    {
                        // The using block disposes the reader even when Deserialize throws. The
                        // explicit Close is harmless after success.
                        _apartmentList = (List<ApartmentEntry>)mySerializer.Deserialize(CreateSafeXmlReader(myReader));
                        myReader.Close();
                    }
                }
                catch
                {
                    // The error dialog is awaited before returning, and _apartmentList and the
                    // grid stay as they were.
                    await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle23"], (String)Resources["msgMessage23"], MessageDialogStyle.Affirmative); return; }
                
                apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
                apartments.btnEditApartment.IsEnabled = false;
                apartments.btnDeleteApartment.IsEnabled = false;
                apartments.btnWriteCards.IsEnabled = false;
                // The same UI refresh as LoadApartmentsFromFile, in the same order, after the list
                // has been replaced.
                FillKeyboardGrid();
            }
        }


        // Saves
        public void SaveDevicesToFile(ProV3DeviceClass.eDevType devType, List<Object> devices)
        {
            // Only becomes the default file name. For the XS_HL types no case matches and the name
            // stays empty.
            string path = "";
            switch (devType)
            {
                case ProV3DeviceClass.eDevType.uM_PRO_BM30:

                    path = "monitors";
                    break;

                case ProV3DeviceClass.eDevType.XPRO_800:
                // Both XPRO variants share one default name, since they are saved from the same
                // list.
                case ProV3DeviceClass.eDevType.XPRO_800_VIDEO:

                    path = "pro800s";
                    break;

                case ProV3DeviceClass.eDevType.uM_PRO:

                    path = "umpros";
                    break;
            };

            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = path; // Default file name
            saveFileDialog.DefaultExt = ".xml"; // Default file extension
            saveFileDialog.Filter = (String)FindResource("filetypeXMLFilter"); // Filter files by extension

            // Show save file dialog box
            Nullable<bool> result = saveFileDialog.ShowDialog();
            // Process save file dialog box results
            if (result == true)
            {
                // The file is created or truncated as soon as the user confirms. For
                // uM_PRO_XS_HL_C and uM_PRO_XS_HL, nothing is serialized, so the file is left
                // empty.
                StreamWriter myWriter = new StreamWriter(saveFileDialog.FileName);
                // Runs after the file is open and before any list is serialized. The devices
                // parameter is not read in this method.
                AddDevice(devType);
                switch (devType)
                {
                    case ProV3DeviceClass.eDevType.XPRO_800:
                        XmlSerializer XPRO800SerializerInstance = new XmlSerializer(typeof(List<XPro800Entry>));
                        XPRO800SerializerInstance.Serialize(myWriter, _xpro800Entrys);
                        DialogManager.ShowMessageAsync(this, (String)Resources["msgTitleXPRO800sSave"], (String)Resources["msgMessageXPRO800sSave"], MessageDialogStyle.Affirmative);
                        break;
                    case ProV3DeviceClass.eDevType.XPRO_800_VIDEO:
                        // Serializes the same _xpro800Entrys list as XPRO_800. The two cases
                        // differ only in which confirmation message is shown.
                        XmlSerializer XPRO800VideoSerializerInstance = new XmlSerializer(typeof(List<XPro800Entry>));
                        XPRO800VideoSerializerInstance.Serialize(myWriter, _xpro800Entrys);
                        DialogManager.ShowMessageAsync(this, (String)Resources["msgTitleXPRO800VideosSave"], (String)Resources["msgMessageXPRO800VideosSave"], MessageDialogStyle.Affirmative);
                        break;
                    case ProV3DeviceClass.eDevType.uM_PRO_BM30:
                        XmlSerializer monitorSerializerInstance = new XmlSerializer(typeof(List<MonitorEntry>));
                        monitorSerializerInstance.Serialize(myWriter, _monitorEntrys);
                        DialogManager.ShowMessageAsync(this, (String)Resources["msgTitleMonitorsSave"], (String)Resources["msgMessageMonitorsSave"], MessageDialogStyle.Affirmative);
                        break;
                    case ProV3DeviceClass.eDevType.uM_PRO:
                        XmlSerializer umproSerializerInstance = new XmlSerializer(typeof(List<umproEntry>));
                        umproSerializerInstance.Serialize(myWriter, _umproEntrys);
                        DialogManager.ShowMessageAsync(this, (String)Resources["msgTitleUMPROsSave"], (String)Resources["msgMessageUMPROsSave"], MessageDialogStyle.Affirmative);
                        break;
                    case ProV3DeviceClass.eDevType.uM_PRO_XS_HL_C:
                    case ProV3DeviceClass.eDevType.uM_PRO_XS_HL:

                        // These two types write nothing and show no message, but the file has
                        // still been created.
                        break;
                }
                // Closing flushes the serialized XML to disk.
                myWriter.Close();
            }
        }


        // Loads 
        public async void LoadDevicesFromFile(List<Object> devices)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = (String)FindResource("filetypeXMLFilter"); // Filter files by extension
            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();


            // Process open file dialog box results
            if (result == true)
            {
                bool overwriteConfirmed = true;

                // The prompt depends on devices, but the wording below depends on the grid's
                // selected row.
                if (devices.Count != 0)
                {
                    MainWindow window = (MainWindow)System.Windows.Window.GetWindow(this);

                    MetroDialogSettings signInSettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = (String)window.Resources["btnInputOk"],
                        NegativeButtonText = (String)window.Resources["btnInputCancel"],
                        AnimateShow = true,
                        AnimateHide = true,
                    };

                    MessageDialogResult resultAccept = MessageDialogResult.Canceled;
                    // The message is chosen from the type of the row selected in insideUnits, not
                    // from devices.
                    switch (((ProV3DeviceClass)insideUnits.dgdInsideUnits.SelectedItem).DevType)
                    {
                        case ProV3DeviceClass.eDevType.XPRO_800:
                            resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitleXPRO800sLoad"], (String)Resources["msgMessageXPRO800sLoad"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);
                            break;
                        case ProV3DeviceClass.eDevType.XPRO_800_VIDEO:
                            resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitleXPRO800VideosLoad"], (String)Resources["msgMessageXPRO800VideosLoad"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);
                            break;
                        case ProV3DeviceClass.eDevType.uM_PRO_BM30:
                            resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitleMonitorsLoad"], (String)Resources["msgMessageMonitorsLoad"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);
                            break;
                        case ProV3DeviceClass.eDevType.uM_PRO:
                            resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitleUMPROsLoad"], (String)Resources["msgMessageUMPROsLoad"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);
                            break;
                        // For the XS_HL types no dialog is shown, so resultAccept stays Canceled
                        // and loading is refused.
                        case ProV3DeviceClass.eDevType.uM_PRO_XS_HL_C:
                        case ProV3DeviceClass.eDevType.uM_PRO_XS_HL:

                            break;
                    }
                    // For example, a non-empty uM_PRO list with Cancel chosen sets the flag to
                    // false and leaves _umproEntrys unchanged.
                    if (resultAccept != MessageDialogResult.Affirmative)
                    {
                        overwriteConfirmed = false;
                    }
                }


                // Reached without a prompt when devices is empty.
                if (overwriteConfirmed)
                {
                    // Open open file dialog box results
                    string path = dlg.FileName;

                    try { 

                        // To read a file
                        StreamReader myReader = new StreamReader(path);
                        XmlSerializer deviceSerializerInstance;
                        // The list type is taken from the first entry of devices. If devices is
                        // empty, First throws inside this try, so the error dialog is shown and
                        // nothing loads.
                        switch (((ProV3DeviceClass)devices.First()).DevType)
                        {
                            case ProV3DeviceClass.eDevType.uM_PRO_BM30:
                                deviceSerializerInstance = new XmlSerializer(typeof(List<MonitorEntry>));
                                // Each case replaces its list field only after Deserialize
                                // returns, then calls DevicesAdd for that type.
                                _monitorEntrys = (List<MonitorEntry>)deviceSerializerInstance.Deserialize(CreateSafeXmlReader(myReader));
                                DevicesAdd((ProV3DeviceClass.eDevType.uM_PRO_BM30));
                                break;
                            case ProV3DeviceClass.eDevType.uM_PRO:
                                deviceSerializerInstance = new XmlSerializer(typeof(List<umproEntry>));
                                _umproEntrys = (List<umproEntry>)deviceSerializerInstance.Deserialize(CreateSafeXmlReader(myReader));
                                DevicesAdd((ProV3DeviceClass.eDevType.uM_PRO));
                                break;
                            case ProV3DeviceClass.eDevType.XPRO_800:
                            case ProV3DeviceClass.eDevType.XPRO_800_VIDEO:
                                deviceSerializerInstance = new XmlSerializer(typeof(List<XPro800Entry>));
                                _xpro800Entrys = (List<XPro800Entry>)deviceSerializerInstance.Deserialize(CreateSafeXmlReader(myReader));
                                // Both XPRO variants load into _xpro800Entrys and call DevicesAdd
                                // with XPRO_800, so a file saved as XPRO_800_VIDEO is added as
                                // XPRO_800.
                                DevicesAdd((ProV3DeviceClass.eDevType.XPRO_800));
                                break;
                        }
                        // Reached only when no exception occurred.
                        myReader.Close();
                    }
                    catch (Exception) { await DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle23"], (String)Resources["msgMessage23"], MessageDialogStyle.Affirmative); }
                }
            }
        }


        // Saves
        public void SaveMonitorsToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // Writes to the same temp.xml as SaveApartmentsToCloud, so each save overwrites
            // whatever the other left there.
            string filePath = folderPath + "temp.xml";
            XmlSerializer mpro7SerializerInstance = new XmlSerializer(typeof(List<MonitorEntry>));
            // To write a file.
            StreamWriter myWriter = new StreamWriter(filePath);
            // Called after the writer has opened temp.xml and before _monitorEntrys is serialized.
            AddMonitor();
            mpro7SerializerInstance.Serialize(myWriter, _monitorEntrys);
            myWriter.Close();

            // Same choice as in SaveApartmentsToCloud: update matters only for Google Drive, and
            // Dropbox ignores it along with fileId.
            if (gDrive)
            {
                if (update) GDriveController.UpdateToGDrive(fileName, fileId, filePath);
                else GDriveController.UploadToGDrive(fileName, fileId, filePath);

            }
            else
            {
                DropboxController dropboxController = new DropboxController();
                dropboxController.GetDropboxClient();
                dropboxController.Upload(dropboxController.dbxClient, "", fileName, filePath);
            }

            // Uses the monitor-specific message instead of the apartment one.
            DialogManager.ShowMessageAsync(this, (String)Resources["msgTitleMonitorsSave"], (String)Resources["msgMessageMonitorsSave"], MessageDialogStyle.Affirmative);
        }

        // Loads
        public async void LoadMonitorsFromCloud()
        {
            bool overwriteConfirmed = true;

            // The prompt checks _monitorList, while the load below replaces _monitorEntrys.
            if (_monitorList.Count != 0)
            {
                MainWindow window = (MainWindow)System.Windows.Window.GetWindow(this);

                MetroDialogSettings signInSettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = (String)window.Resources["btnInputOk"],
                    NegativeButtonText = (String)window.Resources["btnInputCancel"],
                    AnimateShow = true,
                    AnimateHide = true,
                };
                // Uses the same monitor load message as LoadDevicesFromFile.
                var resultAccept = await DialogManager.ShowMessageAsync(window, (String)Resources["msgTitleMonitorsLoad"], (String)Resources["msgMessageMonitorsLoad"], MessageDialogStyle.AffirmativeAndNegative, signInSettings);

                if (resultAccept != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                // As in LoadApartmentsFromCloud, the temp file must already hold the downloaded
                // XML.
                string filePath = folderPath + "temp.xml";

                XmlSerializer mpro7SerializerInstance = new XmlSerializer(typeof(List<MonitorEntry>));

                try
                {
                    // To read a file
                    using (StreamReader myReader = new StreamReader(filePath))
                    {
                        // Replaced only after a successful parse. A failure leaves the previous
                        // entries and skips MonitorAdd.
                        _monitorEntrys = (List<MonitorEntry>)mpro7SerializerInstance.Deserialize(CreateSafeXmlReader(myReader));
                        myReader.Close();
                    }
                }
                catch { DialogManager.ShowMessageAsync(this, (String)Resources["msgTitle23"], (String)Resources["msgMessage23"], MessageDialogStyle.Affirmative); return; }

                // Runs after _monitorEntrys has been replaced and before the grid is rebound to
                // _monitorList.
                MonitorAdd();
                insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                // List<T> raises no change notifications, and assigning the same list again to
                // ItemsSource does not reset the view, so Refresh makes the grid read the items
                // again.
                insideUnits.dgdInsideUnits.Items.Refresh();
            } 
            return;
        }
        #endregion
    }
}
