/*
 * Saves and loads device configuration entries as XML, either to files the user picks or through a
 * fixed temp.xml under folderPath that is handed to the Google Drive or Dropbox controllers.
 * Saving turns a device into an entry with an Add* helper, then serializes either the first entry
 * of the matching list (file saves) or the whole list (cloud saves). Loading fills those same
 * entry lists, with one entry from a file or a whole list from temp.xml, then calls a DevicesAdd,
 * MonitorAdd or VideoSW2Add helper and rebinds a grid or settings panel. The entry lists
 * (_xpro800Entrys, _monitorEntrys, _umproEntrys, _multigateEntrys, _videoSw2Entrys, _io60Entry)
 * are state shared by the save and load paths. Results are reported through MahApps message
 * dialogs whose texts are looked up in the window's resources.
 */
namespace PROv3Manager {
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Offers one save dialog per device, writes each confirmed device to its own XML file, and
        /// then shows one notice for the whole batch. Every element of devices must be a
        /// ProV3DeviceClass, or the cast below throws InvalidCastException.
        /// </summary>
        public void SaveDevicesToFile(PROv3Libraries.ProV3DeviceClass.eDevType devType, System.Collections.Generic.List<object> devices) {
            // Set once any file has been written, so the summary notice appears only if at least
            // one dialog was confirmed.
            bool flag = false;
            // Nothing is saved without a device to save.
            if (devices.Count == 0) {
                return;
            }
            foreach (object obj in devices) {
                PROv3Libraries.ProV3DeviceClass proV3DeviceClass = (PROv3Libraries.ProV3DeviceClass)obj;
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // Suggested file name: slashes in DevName become underscores and the MAC loses its
                // colons, so DevName "Hall/1" with MAC "0A:1B:2C:3D:4E:5F" gives
                // "Hall_1_0A1B2C3D4E5F".
                string text = proV3DeviceClass.DevName.Replace('/', '_') + "_" + proV3DeviceClass.MacString.Replace(":", "");
                saveFileDialog.FileName = text;
                saveFileDialog.DefaultExt = ".xml";
                saveFileDialog.Filter = (string)base.FindResource("filetypeXMLFilter");
                bool? flag2 = saveFileDialog.ShowDialog();
                bool flag3 = true;
                // ShowDialog returns a nullable bool; only an explicit true passes, so a cancelled
                // or closed dialog (false or null) skips this device and no file is created.
                if (flag2.GetValueOrDefault() == flag3 & flag2 != null) {
                    // The file is opened before the entry is built, so the target file exists even
                    // if AddDevice or serialization throws.
                    System.IO.TextWriter textWriter = new System.IO.StreamWriter(saveFileDialog.FileName);
                    // The file receives whatever is first in the list matching devType after
                    // AddDevice has run for this device.
                    AddDevice(devType, obj);
                    // For a devType with no case here, the file is left empty but the device still
                    // counts as saved.
                    switch (devType) {
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800:
                            new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.XPro800Entry)).Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.XPro800Entry>(_xpro800Entrys));
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800V:
                            new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.XPro800Entry)).Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.XPro800Entry>(_xpro800Entrys));
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MPRO7:
                            new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.MonitorEntry)).Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.MonitorEntry>(_monitorEntrys));
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UMPRO4:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UPRO:
                            new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.umproEntry)).Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.umproEntry>(_umproEntrys));
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_Multigate:
                            new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.MultigateEntry)).Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.MultigateEntry>(_multigateEntrys));
                            break;
                    }
                    flag = true;
                    textWriter.Close();
                }
            }
            // The notice text is picked by devType; a type with no case falls through without any
            // notice.
            if (flag) {
                switch (devType) {
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800:
                        // The dialog task is not awaited, so the method returns while the message
                        // is still on screen.
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleXPRO800sSave"], (string)base.Resources["msgMessageXPRO800sSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800V:
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleXPRO800VideosSave"], (string)base.Resources["msgMessageXPRO800VideosSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MPRO7:
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleMonitorsSave"], (string)base.Resources["msgMessageMonitorsSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UMPRO4:
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UPRO:
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleUMPROsSave"], (string)base.Resources["msgMessageUMPROsSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                    case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_Multigate:
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleMultigatesSave"], (string)base.Resources["msgMessageMultigatesSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                }
            }
        }

        /// <summary>
        /// Reads one entry from a user-chosen XML file into the list matching the type of the first
        /// device, registers it, shows a type-specific notice and rebinds the settings panel. Any
        /// exception in the try block, including an empty devices list, ends in the generic error
        /// dialog.
        /// </summary>
        public async void LoadDevicesFromFile(System.Collections.Generic.List<object> devices) {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".xml";
            openFileDialog.Filter = (string)base.FindResource("filetypeXMLFilter");
            bool? flag = openFileDialog.ShowDialog();
            bool flag2 = true;
            // Only an explicit true from the open dialog continues; cancelling does nothing.
            if (flag.GetValueOrDefault() == flag2 & flag != null) {
                string fileName = openFileDialog.FileName;
                try {
                    System.IO.TextReader textReader = new System.IO.StreamReader(fileName);
                    // First throws on an empty list, which the catch below turns into the error
                    // dialog.
                    PROv3Libraries.ProV3DeviceClass.eDevType devType = ((PROv3Libraries.ProV3DeviceClass)System.Linq.Enumerable.First<object>(devices)).DevType;
                    System.Xml.Serialization.XmlSerializer xmlSerializer;
                    switch (((PROv3Libraries.ProV3DeviceClass)System.Linq.Enumerable.First<object>(devices)).DevType) {
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800V:
                            xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.XPro800Entry));
                            // Each case clears its list before adding, so after a successful load
                            // the list holds exactly the one deserialized entry; if Deserialize
                            // throws, the list has already been cleared and stays empty.
                            _xpro800Entrys.Clear();
                            _xpro800Entrys.Add((PROv3Libraries.XPro800Entry)xmlSerializer.Deserialize(textReader));
                            // Both XPRO800 variants are read as XPro800Entry and registered as
                            // eDT_xPRO800, whatever the first device's type.
                            DevicesAdd(PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MPRO7:
                            xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.MonitorEntry));
                            _monitorEntrys.Clear();
                            _monitorEntrys.Add((PROv3Libraries.MonitorEntry)xmlSerializer.Deserialize(textReader));
                            DevicesAdd(PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MPRO7);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UMPRO4:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UPRO:
                            xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.umproEntry));
                            _umproEntrys.Clear();
                            _umproEntrys.Add((PROv3Libraries.umproEntry)xmlSerializer.Deserialize(textReader));
                            // Unlike the other cases, the device's own type is passed on, so
                            // UMPRO4 and UPRO stay distinct.
                            DevicesAdd(devType);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_Multigate:
                            xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.MultigateEntry));
                            _multigateEntrys.Clear();
                            _multigateEntrys.Add((PROv3Libraries.MultigateEntry)xmlSerializer.Deserialize(textReader));
                            DevicesAdd(PROv3Libraries.ProV3DeviceClass.eDevType.eDT_Multigate);
                            break;
                    }
                    // The reader is closed only on success; the notice waits until all reading is
                    // done.
                    textReader.Close();
                    // The enclosing window hosts the dialogs and supplies the button captions.
                    MainWindow parentWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                        AffirmativeButtonText = (string)parentWindow.Resources["btnInputOk"],
                        NegativeButtonText = (string)parentWindow.Resources["btnInputCancel"],
                        AnimateShow = true,
                        AnimateHide = true
                    };
                    // eDT_Multigate has no case here, so a Multigate file loads without a notice.
                    switch (devType) {
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800:
                            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleXPRO800sLoad"], (string)base.Resources["msgMessageXPRO800sLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, settings);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_xPRO800V:
                            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleXPRO800VideosLoad"], (string)base.Resources["msgMessageXPRO800VideosLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, settings);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MPRO7:
                            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleMonitorsLoad"], (string)base.Resources["msgMessageMonitorsLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, settings);
                            break;
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UMPRO4:
                        case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_UPRO:
                            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleUMPROsLoad"], (string)base.Resources["msgMessageUMPROsLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, settings);
                            break;
                    }
                    // Setting null first forces every binding to re-read, even when the same
                    // device object is assigned again.
                    insideUnits.insideUnitsSettings.DataContext = null;
                    insideUnits.insideUnitsSettings.DataContext = System.Linq.Enumerable.First<object>(devices);
                }
                catch (System.Exception) {
                    // Awaited so the error dialog completes before the method returns.
                    await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitle23"], (string)base.Resources["msgMessage23"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Serializes the whole monitor entry list to temp.xml and sends that file to Google Drive
        /// or Dropbox, then shows the monitor save notice.
        /// </summary>
        public void SaveMonitorsToCloud(string fileName, string fileId, bool update, bool gDrive) {
            // The same fixed temp.xml path is reused by the VideoSW2 cloud methods and read back
            // by both cloud loaders, so each save overwrites the last.
            string path = folderPath + "temp.xml";
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<PROv3Libraries.MonitorEntry>));
            System.IO.TextWriter textWriter = new System.IO.StreamWriter(path);
            // The grid's selected row is turned into an entry before the list is written.
            PROv3Libraries.ProV3Mpro7Class selectedMonitor = (PROv3Libraries.ProV3Mpro7Class)insideUnits.dgdInsideUnits.SelectedItem;
            AddMonitor(selectedMonitor);
            // Unlike the file saves, the full list is written, not just its first entry.
            xmlSerializer.Serialize(textWriter, _monitorEntrys);
            textWriter.Close();
            // With gDrive true, update chooses between updating the file identified by fileId and
            // uploading a new one; with gDrive false, fileId is not used.
            if (gDrive) {
                if (update) {
                    PROv3Libraries.GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else {
                    PROv3Libraries.GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else {
                PROv3Libraries.DropboxController dropboxController = new PROv3Libraries.DropboxController();
                // A client must be obtained before dbxClient is passed to Upload.
                dropboxController.GetDropboxClient();
                dropboxController.Upload(dropboxController.dbxClient, "", fileName, path);
            }
            // Shown without awaiting and without checking the upload outcome.
            MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleMonitorsSave"], (string)base.Resources["msgMessageMonitorsSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
        }

        /// <summary>
        /// Replaces the monitor entry list with the list stored in the local temp.xml, after
        /// confirmation when monitors already exist, then rebuilds the monitor grid.
        /// </summary>
        public async void LoadMonitorsFromCloud() {
            bool isOverwriteConfirmed = true;
            // The question is asked only when monitors are already listed; with an empty list the
            // load goes ahead directly.
            if (_monitorList.Count != 0) {
                MainWindow parentWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                    AffirmativeButtonText = (string)parentWindow.Resources["btnInputOk"],
                    NegativeButtonText = (string)parentWindow.Resources["btnInputCancel"],
                    AnimateShow = true,
                    AnimateHide = true
                };
                // Any answer other than the affirmative button, including closing the dialog,
                // cancels the load.
                if (await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleMonitorsLoad"], (string)base.Resources["msgMessageMonitorsLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, settings) != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative) {
                    isOverwriteConfirmed = false;
                }
            }
            if (isOverwriteConfirmed) {
                // The file is read from the local folder, not fetched here, so temp.xml must
                // already hold the data when this method runs.
                string path = folderPath + "temp.xml";
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<PROv3Libraries.MonitorEntry>));
                try {
                    using (System.IO.TextReader textReader = new System.IO.StreamReader(path)) {
                        // The whole list is replaced by assignment; on failure this line never
                        // completes and the old list is kept.
                        _monitorEntrys = (System.Collections.Generic.List<PROv3Libraries.MonitorEntry>)xmlSerializer.Deserialize(textReader);
                    }
                }
                catch {
                    // The error dialog is not awaited; the method returns at once and the grid is
                    // left unchanged.
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitle23"], (string)base.Resources["msgMessage23"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                    return;
                }
                // Every row of the grid, not only the selection, is cast to ProV3Mpro7Class and
                // passed on; a row of any other type throws InvalidCastException.
                System.Collections.Generic.List<PROv3Libraries.ProV3Mpro7Class> monitors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<PROv3Libraries.ProV3Mpro7Class>(insideUnits.dgdInsideUnits.Items));
                MonitorAdd(monitors);
                // Rebinding to _monitorList and refreshing makes the grid show the rebuilt list.
                insideUnits.dgdInsideUnits.ItemsSource = _monitorList;
                insideUnits.dgdInsideUnits.Items.Refresh();
            }
        }

        /// <summary>
        /// Saves each selected VideoSW2 Mini row to its own XML file, one save dialog per row, and
        /// shows one notice if any file was written. With nothing selected, nothing happens.
        /// </summary>
        public void SaveVideoSW2ToFile() {
            bool flag = false;
            if (modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems.Count > 0) {
                flag = true;
            }
            bool flag2 = false;
            if (flag) {
                // The loop runs over a copied list, so changes to the selection while dialogs are
                // open do not disturb it.
                foreach (object obj in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems))) {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    // The name part comes from a blank ProV3DeviceClass typed eDT_VideoSW2Mini, so
                    // only the MAC part differs between the suggested names.
                    PROv3Libraries.ProV3DeviceClass proV3DeviceClass = new PROv3Libraries.ProV3DeviceClass();
                    proV3DeviceClass.DevType = PROv3Libraries.ProV3DeviceClass.eDevType.eDT_VideoSW2Mini;
                    saveFileDialog.FileName = proV3DeviceClass.DevName + "_" + ((PROv3Libraries.ProV3DeviceClass)obj).MacString.Replace(":", "");
                    saveFileDialog.DefaultExt = ".xml";
                    saveFileDialog.Filter = (string)base.FindResource("filetypeXMLFilter");
                    bool? flag3 = saveFileDialog.ShowDialog();
                    bool flag4 = true;
                    // Only a confirmed dialog writes a file; cancelled rows are skipped without
                    // stopping the loop.
                    if (flag3.GetValueOrDefault() == flag4 & flag3 != null) {
                        string fileName = saveFileDialog.FileName;
                        System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.VideoSW2Entry));
                        System.IO.TextWriter textWriter = new System.IO.StreamWriter(fileName);
                        // The row must be a ProV3VideoSw2Mini; its entry is built first, and the
                        // first entry of _videoSw2Entrys is what the file receives.
                        AddVideoSW2((PROv3Libraries.ProV3VideoSw2Mini)obj);
                        xmlSerializer.Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.VideoSW2Entry>(_videoSw2Entrys));
                        textWriter.Close();
                        flag2 = true;
                    }
                }
                // One notice covers the whole batch and is not awaited.
                if (flag2) {
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleVideoSW2sSave"], (string)base.Resources["msgMessageVideoSW2sSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                }
            }
        }

        /// <summary>
        /// Loads one VideoSW2 entry from a user-chosen XML file, asking first if VideoSW2 units are
        /// already listed, then rebuilds the grid and refreshes the settings panel for the first
        /// selected row.
        /// </summary>
        public async void LoadVideoSW2FromFile() {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = (string)base.FindResource("filetypeXMLFilter");
            bool? flag = dlg.ShowDialog();
            bool flag2 = true;
            if (flag.GetValueOrDefault() == flag2 & flag != null) {
                bool isOverwriteConfirmed = true;
                // The overwrite question comes after the file is picked and only when the list is
                // not empty.
                if (_videoSw2List.Count != 0) {
                    MainWindow parentWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                        AffirmativeButtonText = (string)parentWindow.Resources["btnInputOk"],
                        NegativeButtonText = (string)parentWindow.Resources["btnInputCancel"],
                        AnimateShow = true,
                        AnimateHide = true
                    };
                    if (await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleVideoSW2sLoad"], (string)base.Resources["msgMessageVideoSW2sLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, settings) != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative) {
                        isOverwriteConfirmed = false;
                    }
                }
                if (isOverwriteConfirmed) {
                    // Cancelling the question leaves the entry list and grid untouched.
                    string filePath = dlg.FileName;
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.VideoSW2Entry));
                    try {
                        System.IO.TextReader textReader = new System.IO.StreamReader(filePath);
                        // Cleared before adding, so the list ends with the single loaded entry; a
                        // failed read leaves it empty.
                        _videoSw2Entrys.Clear();
                        _videoSw2Entrys.Add((PROv3Libraries.VideoSW2Entry)xmlSerializer.Deserialize(textReader));
                        textReader.Close();
                    }
                    catch {
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitle23"], (string)base.Resources["msgMessage23"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                        return;
                    }
                    // The settings panel is updated below only when at least one row is selected.
                    System.Collections.Generic.List<PROv3Libraries.ProV3VideoSw2Mini> videoSW2s = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<PROv3Libraries.ProV3VideoSw2Mini>(modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems));
                    VideoSW2Add(videoSW2s);
                    // Rebinding to _videoSw2List and refreshing shows the rebuilt list even when
                    // no row was selected.
                    modules.videoSW2MiniSettings.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                    modules.videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
                    if (videoSW2s.Count > 0) {
                        modules.videoSW2MiniSettings.DataContext = null;
                        modules.videoSW2MiniSettings.DataContext = System.Linq.Enumerable.First<PROv3Libraries.ProV3VideoSw2Mini>(videoSW2s);
                        modules.videoSW2MiniSettings.setData(System.Linq.Enumerable.First<PROv3Libraries.ProV3VideoSw2Mini>(videoSW2s));
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole VideoSW2 entry list to the shared temp.xml and sends it to Google
        /// Drive or Dropbox, with the same update and gDrive branching as the monitor cloud save.
        /// </summary>
        public void SaveVideoSW2ToCloud(string fileName, string fileId, bool update, bool gDrive) {
            string path = folderPath + "temp.xml";
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<PROv3Libraries.VideoSW2Entry>));
            System.IO.TextWriter textWriter = new System.IO.StreamWriter(path);
            // The selected row is cast and turned into an entry before the list is written.
            PROv3Libraries.ProV3VideoSw2Mini selectedVideoSW2 = (PROv3Libraries.ProV3VideoSw2Mini)modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItem;
            AddVideoSW2(selectedVideoSW2);
            xmlSerializer.Serialize(textWriter, _videoSw2Entrys);
            textWriter.Close();
            if (gDrive) {
                if (update) {
                    PROv3Libraries.GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else {
                    PROv3Libraries.GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else {
                PROv3Libraries.DropboxController dropboxController = new PROv3Libraries.DropboxController();
                dropboxController.GetDropboxClient();
                dropboxController.Upload(dropboxController.dbxClient, "", fileName, path);
            }
            MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleVideoSW2sSave"], (string)base.Resources["msgMessageVideoSW2sSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
        }

        /// <summary>
        /// Replaces the VideoSW2 entry list from the local temp.xml after optional confirmation,
        /// then rebuilds the grid from the selected rows; unlike the file load, the settings panel
        /// is not refreshed.
        /// </summary>
        public async void LoadVideoSW2FromCloud() {
            bool isOverwriteConfirmed = true;
            if (_videoSw2List.Count != 0) {
                MainWindow parentWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                    AffirmativeButtonText = (string)parentWindow.Resources["btnInputOk"],
                    NegativeButtonText = (string)parentWindow.Resources["btnInputCancel"],
                    AnimateShow = true,
                    AnimateHide = true
                };
                if (await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(parentWindow, (string)base.Resources["msgTitleVideoSW2sLoad"], (string)base.Resources["msgMessageVideoSW2sLoad"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, settings) != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative) {
                    isOverwriteConfirmed = false;
                }
            }
            if (isOverwriteConfirmed) {
                string path = folderPath + "temp.xml";
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<PROv3Libraries.VideoSW2Entry>));
                try {
                    using (System.IO.TextReader textReader = new System.IO.StreamReader(path)) {
                        _videoSw2Entrys = (System.Collections.Generic.List<PROv3Libraries.VideoSW2Entry>)xmlSerializer.Deserialize(textReader);
                    }
                }
                catch {
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitle23"], (string)base.Resources["msgMessage23"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                    return;
                }
                // Only the selected rows are passed on, so with no selection an empty list is
                // handed to VideoSW2Add.
                System.Collections.Generic.List<PROv3Libraries.ProV3VideoSw2Mini> videoSW2s = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<PROv3Libraries.ProV3VideoSw2Mini>(modules.videoSW2MiniSettings.dgdVideoSW2Mini.SelectedItems));
                VideoSW2Add(videoSW2s);
                modules.videoSW2MiniSettings.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                modules.videoSW2MiniSettings.dgdVideoSW2Mini.Items.Refresh();
            }
        }

        /// <summary>
        /// Saves each selected IO60 row to its own XML file, one save dialog per row, and shows one
        /// notice if any file was written. With nothing selected, nothing happens.
        /// </summary>
        public void SaveIO60sToFile() {
            bool flag = false;
            if (modules.proIOSettings.dgdProIOs.SelectedItems.Count > 0) {
                flag = true;
            }
            bool flag2 = false;
            if (flag) {
                // Iterates a copy of the selection, so changes to it during the dialogs do not
                // disturb the loop.
                foreach (object obj in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(modules.proIOSettings.dgdProIOs.SelectedItems))) {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    PROv3Libraries.ProV3DeviceClass proV3DeviceClass = new PROv3Libraries.ProV3DeviceClass();
                    proV3DeviceClass.DevType = PROv3Libraries.ProV3DeviceClass.eDevType.eDT_PRO_IO60;
                    // The name part comes from a blank ProV3DeviceClass typed eDT_PRO_IO60, not from
                    // the selected unit, so only the MAC part tells the files apart.
                    saveFileDialog.FileName = proV3DeviceClass.DevName.Replace('/', '_') + "_" + ((PROv3Libraries.ProV3DeviceClass)obj).MacString.Replace(":", "");
                    saveFileDialog.DefaultExt = ".xml";
                    saveFileDialog.Filter = (string)base.FindResource("filetypeXMLFilter");
                    bool? flag3 = saveFileDialog.ShowDialog();
                    bool flag4 = true;
                    if (flag3.GetValueOrDefault() == flag4 & flag3 != null) {
                        string fileName = saveFileDialog.FileName;
                        System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PROv3Libraries.IO60Entry));
                        System.IO.TextWriter textWriter = new System.IO.StreamWriter(fileName);
                        // The row must be a ProV3IoMiniClass; after AddIO60 the first entry of
                        // _io60Entry is serialized.
                        AddIO60((PROv3Libraries.ProV3IoMiniClass)obj);
                        xmlSerializer.Serialize(textWriter, System.Linq.Enumerable.First<PROv3Libraries.IO60Entry>(_io60Entry));
                        textWriter.Close();
                        flag2 = true;
                    }
                }
                // The notice appears once for the batch and only if at least one file was written.
                if (flag2) {
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (string)base.Resources["msgTitleProIOsSave"], (string)base.Resources["msgMessageProIOsSave"], MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                }
            }
        }
    }
}
