/*
 * Saves and loads device settings as XML, both to local files and through a shared temp file at
 * folderPath + "temp.xml" that the cloud methods upload from or read back. Each save first
 * rebuilds an entry list from the selected grid row and the password text box, then serializes
 * that list. Each load fills the entry lists and passes grid rows to IO60Add, PanelAdd,
 * PanelZSAdd, ModuloAdd or UMPROAdd, then rebinds grids and settings panels to the result. Before
 * any existing list is replaced, the user is asked to confirm through a MahApps dialog. Cloud
 * loads only read the temp file, so it must already hold the downloaded content when they run.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using PROv3Libraries;
using HardwareCommunicator;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
namespace PROv3Manager
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Because this is async void, callers cannot await it and any exception after the first
        /// await goes to the dispatcher. The file holds one IO60Entry. That entry replaces the
        /// contents of _io60Entry, and then the selected rows in the IO grid are handed to IO60Add.
        /// </summary>
        public async void LoadIO60sFromFile()
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            // FindResource throws if the "filetypeXMLFilter" key is missing, so this resource has
            // to exist before the dialog can open.
            dlg.Filter = (string)FindResource("filetypeXMLFilter");

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                /*************************IF DATA EXIST***************************/
                bool overwriteConfirmed = true;
                // With an empty list the load goes ahead without any prompt.
                if (_io60List.Count != 0)
                {
                    // The window passed in is the MainWindow itself, so GetWindow returns this
                    // same instance and the dialog is hosted on it.
                    MainWindow window = (MainWindow)Window.GetWindow(this);
                    var sett = new MetroDialogSettings()
                    {

                        AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                        NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                        AnimateShow = true,
                        AnimateHide = true
                    };

                    // The await gives the UI thread back while the dialog is open. Negative, and
                    // any other result that is not Affirmative, both cancel the load.
                    var message = await DialogManager.ShowMessageAsync(
                        window,
                        Resources["msgTitleProIOsLoad"].ToString(),
                        Resources["msgMessageProIOsLoad"].ToString(),
                        MessageDialogStyle.AffirmativeAndNegative,
                        sett
                    );

                    if (message != MessageDialogResult.Affirmative) { overwriteConfirmed = false; }
                }

                /*************************PROCESS DATA*******************************/
                if (overwriteConfirmed)
                {

                    var file = dlg.FileName;
                    // The serializer expects a single IO60Entry as the root element. A document
                    // whose root is a List<IO60Entry>, as SaveIO60sToCloud writes, has a different
                    // root and ends up in the catch below.
                    XmlSerializer deserializer = new XmlSerializer(typeof(IO60Entry));

                    try
                    {
                        // The file is opened before Clear runs, so a missing or locked file leaves
                        // _io60Entry as it was. A parse failure after Clear leaves the list empty.
                        TextReader textReader = new StreamReader(file);
                        _io60Entry.Clear();
                        _io60Entry.Add((IO60Entry)deserializer.Deserialize(textReader));
                        textReader.Close();
                    }
                    catch
                    {
                        // Every failure in the try, from I/O or from XML, leads to the same
                        // generic message, and the method returns before the grid is touched.
                        await DialogManager.ShowMessageAsync(this, this.Resources["msgTitle23"].ToString(), this.Resources["msgMessage23"].ToString());
                        return;
                    }

                    // ToList copies the current selection, so IO60Add gets a fixed list even if
                    // the grid selection changes while it runs.
                    var tempList = modules.proIOSettings.dgdProIOs.SelectedItems.Cast<ProV3IoMiniClass>().ToList();

                    IO60Add(tempList);

                    // The same _io60List is assigned again and Refresh is called, so the grid
                    // shows changes made to the list in place.
                    modules.proIOSettings.dgdProIOs.ItemsSource = _io60List;
                    modules.proIOSettings.dgdProIOs.Items.Refresh();
                    // Clearing the DataContext first means the settings panel drops its old
                    // binding even when no row is selected and nothing new is bound.
                    modules.proIOSettings.DataContext = null;
                    // First() needs at least one selected row, so these lines run only when one
                    // is selected.
                    if (tempList.Count > 0)
                    {
                        // The first selected row is bound and also passed to setData, so the
                        // settings controls show that one device.
                        modules.proIOSettings.DataContext = tempList.First();
                        modules.proIOSettings.setData(tempList.First());
                    }
                }
            }
        }
        /// <summary>
        /// Only the single SelectedItem is saved, not a multi-selection. The gDrive flag chooses
        /// GDriveController or DropboxController. The update flag and fileId only matter on the
        /// GDriveController path.
        /// </summary>
        public void SaveIO60sToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // The path is plain string concatenation, so folderPath must end with a separator; for
            // example, "C:\cfg\" gives "C:\cfg\temp.xml". All cloud save and load methods share
            // this one path, so each save overwrites the previous temp file.
            string filenameTemp = folderPath + "temp.xml";

            XmlSerializer serializer = new XmlSerializer(typeof(List<IO60Entry>));
            // StreamWriter creates the file or truncates an existing one, and it does this before
            // AddIO60 runs.
            TextWriter textWriter = new StreamWriter(filenameTemp);
            var tempItem = (ProV3IoMiniClass)modules.proIOSettings.dgdProIOs.SelectedItem;
            // AddIO60 replaces _io60Entry with one entry built from this row and the typed
            // password, so the upload always holds exactly one item.
            AddIO60(tempItem);
            // The list type is serialized even though it holds one entry, so the root element
            // matches the List<IO60Entry> deserializer in LoadIO60sFromCloud.
            serializer.Serialize(textWriter, _io60Entry);
            // The writer has to be closed, which flushes it, before the upload reads filenameTemp;
            // otherwise the uploaded file could be incomplete.
            textWriter.Close();
            if (gDrive)
            {
                // When update is true, the file named by fileId is overwritten. When it is false,
                // a new upload is made under fileName.
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, filenameTemp);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, filenameTemp);
                }


            }
            else
            {
                // A new controller is made on every call. GetDropboxClient runs before dbxClient
                // is passed to Upload, and the update flag and fileId are not used on this path.
                var drop = new DropboxController();
                drop.GetDropboxClient();
                drop.Upload(drop.dbxClient, "", fileName, filenameTemp);
            }

            // The returned Task is not awaited, so the method returns while the confirmation is
            // still showing.
            DialogManager.ShowMessageAsync(this, this.Resources["msgTitleProIOsSave"].ToString(), this.Resources["msgMessageProIOsSave"].ToString());
        }
        /// <summary>
        /// Nothing is downloaded here; the method deserializes whatever List&lt;IO60Entry&gt; is
        /// already in the temp file. Unlike LoadIO60sFromFile, it leaves the settings panel's
        /// DataContext as it was.
        /// </summary>
        public async void LoadIO60sFromCloud()

        {
            /*************************IF DATA EXIST***************************/
            bool overwriteConfirmed = true;
            // The prompt shows only when IO modules are already listed.
            if (_io60List.Count != 0)
            {
                MainWindow window = (MainWindow)Window.GetWindow(this);
                var sett = new MetroDialogSettings()
                {

                    AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };

                var message = await DialogManager.ShowMessageAsync(
                    window,
                    Resources["msgTitleProIOsLoad"].ToString(),
                    Resources["msgMessageProIOsLoad"].ToString(),
                    MessageDialogStyle.AffirmativeAndNegative,
                    sett
                );

                if (message != MessageDialogResult.Affirmative) { overwriteConfirmed = false; }
            }

            /*************************PROCESS DATA*******************************/
            if (overwriteConfirmed)
            {

                // This is the same temp path the save methods write to, so it must already hold a
                // list of IO60Entry, not a single entry.
                var tempFilename = folderPath + "temp.xml";
                XmlSerializer deserializer = new XmlSerializer(typeof(List<IO60Entry>));

                try
                {
                    // The using block closes the reader even when Deserialize throws.
                    using (TextReader textReader = new StreamReader(tempFilename))
                    {
                        // A new list object replaces the field, so any code still holding the old
                        // _io60Entry reference keeps the old contents.
                        _io60Entry = (List<IO60Entry>)deserializer.Deserialize(textReader);
                    }
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this, this.Resources["msgTitle23"].ToString(), this.Resources["msgMessage23"].ToString());
                    return;
                }

                // The selected rows are copied after the new entries are in place, and IO60Add
                // receives both through the field and this list.
                var tempList = modules.proIOSettings.dgdProIOs.SelectedItems.Cast<ProV3IoMiniClass>().ToList();

                IO60Add(tempList);

                modules.proIOSettings.dgdProIOs.ItemsSource = _io60List;
                modules.proIOSettings.dgdProIOs.Items.Refresh();
            }
        }

        /// <summary>
        /// One save dialog opens for each selected device, so choosing three panels asks three
        /// times. The XML shape depends on DevType. The confirmation shows once, and only if at
        /// least one file was written.
        /// </summary>
        public void SavePanelToFile()
        {
            bool result1 = false;
            // result1 only records whether anything is selected; with no selection the method does
            // nothing and shows no message.
            if(panels.dgdPanelContent.SelectedItems.Count>0)
            {
                result1 = true;
            }
            if (result1)
            {
                bool flag = false;
                var tempList = panels.dgdPanelContent.SelectedItems.Cast<object>().ToList();
                
                foreach (var temp in tempList)
                {
                    // Every selected row must derive from ProV3DeviceClass, or this cast throws.
                    var temp1 = (ProV3DeviceClass)temp;
                  
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    // Colons are removed from the MAC text, so DevName "Hall" with MAC "0A:1B:2C"
                    // suggests the name "Hall_0A1B2C".
                    dlg.FileName = temp1.DevName + "_" + temp1.MacString.Replace(":", "");
                    dlg.DefaultExt = ".xml";
                    dlg.Filter = (string)FindResource("filetypeXMLFilter");
                    bool? result = dlg.ShowDialog();

                    if (result == true)
                    {
                        // The file is created before the type check. For a DevType other than the
                        // three below, it is left empty but still counts as saved through flag.
                        TextWriter textWriter = new StreamWriter(dlg.FileName);
                        if (temp1.DevType == ProV3DeviceClass.eDevType.eDT_PanelPro6NP)
                        {
                            // The DevType must agree with the runtime class, or the cast to
                            // ProV3PanelClass throws an InvalidCastException.
                            var panel = new PanelEntry((ProV3PanelClass)temp);
                            XmlSerializer serializer = new XmlSerializer(typeof(PanelEntry));
                            serializer.Serialize(textWriter, panel);
                        }
                        else if (temp1.DevType == ProV3DeviceClass.eDevType.eDT_PanelProZS)
                        {
                            var panel = new PanelZSEntry((ProV3PanelZSClass)temp);
                            XmlSerializer serializer = new XmlSerializer(typeof(PanelZSEntry));
                            serializer.Serialize(textWriter, panel);
                        }
                        else if (temp1.DevType == ProV3DeviceClass.eDevType.eDT_MODULO)
                        {
                            var panel = new ModuloEntry((ProV3ModuloClass)temp);
                            XmlSerializer serializer = new XmlSerializer(typeof(ModuloEntry));
                            serializer.Serialize(textWriter, panel);
                        }
                        textWriter.Close();
                        // flag is set only when a dialog was confirmed; a cancelled dialog skips
                        // that device and writes no file.
                        flag = true;
                    }
                }
                if(flag)
                {
                    // This is not awaited, so the method returns while the message is still open.
                    DialogManager.ShowMessageAsync(this, this.Resources["msgTitlePanelsSave"].ToString(), this.Resources["msgMessagePanelsSave"].ToString());
                }

            }
        }
        /// <summary>
        /// Unlike the other loads, this always asks for confirmation. The deserializer is chosen by
        /// the DevType of the grid's SelectedItem, not by what the file contains, so the file must
        /// match that device's type.
        /// </summary>
        public async void LoadPanelFromFile()
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = (string)FindResource("filetypeXMLFilter");

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                
                    /*************************IF DATA EXIST***************************/
                    bool overwriteConfirmed = true;
                    // As in the other loads, GetWindow returns this window, and its resources
                    // supply the button texts.
                    MainWindow window = (MainWindow)Window.GetWindow(this);
                    var sett = new MetroDialogSettings()
                    {

                        AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                        NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                        AnimateShow = true,
                        AnimateHide = true
                    };

                    var message = await DialogManager.ShowMessageAsync(
                        window,
                        Resources["msgTitlePanelsLoad"].ToString(),
                        Resources["msgMessagePanelsLoad"].ToString(),
                        MessageDialogStyle.AffirmativeAndNegative,
                        sett
                    );

                    // Any answer other than Affirmative ends the method and leaves every list and
                    // binding as it was.
                    if (message != MessageDialogResult.Affirmative) { overwriteConfirmed = false; }

                    /*************************PROCESS DATA*******************************/
                    if (overwriteConfirmed)
                    {
                        // panelDevice gets a real device only in one of the three branches, and
                        // whatever it holds is what GetPanelInterface and the bindings below
                        // receive.
                        object panelDevice = new object();
                        // SelectedItem sits outside the try, but its DevType is first read inside
                        // it, so with no selection the null access lands in the generic error
                        // message.
                        var nowItem = (ProV3DeviceClass)panels.dgdPanelContent.SelectedItem;
                        var file = dlg.FileName;


                        {
                            try
                            {
                                TextReader textReader = new StreamReader(file);
                                // PanelEntry is read only for eDT_PanelPro6NP. The ZS and Modulo
                                // branches below each use their own entry type and field.
                                if (nowItem.DevType == ProV3DeviceClass.eDevType.eDT_PanelPro6NP)
                                {
                                    XmlSerializer deserializer = new XmlSerializer(typeof(PanelEntry));
                                    // Clear runs before Deserialize, so a parse failure leaves
                                    // _panelEntrys empty when the catch returns.
                                    _panelEntrys.Clear();
                                    _panelEntrys.Add((PanelEntry)deserializer.Deserialize(textReader));
                                    // Cast throws if any selected row is not a ProV3PanelClass.
                                    // That happens inside the try, so it shows the generic error.
                                    var tempList = panels.dgdPanelContent.SelectedItems.Cast<ProV3PanelClass>().ToList();
                                    PanelAdd(tempList);
                                    // _panelToEdit is read after PanelAdd has run, so the device
                                    // used from here on is whatever that field holds at that
                                    // point.
                                    panelDevice = _panelToEdit;
                                    GetPanelInterface(panelDevice);

                                }
                                else if (nowItem.DevType == ProV3DeviceClass.eDevType.eDT_PanelProZS)
                                {
                                    XmlSerializer deserializer = new XmlSerializer(typeof(PanelZSEntry));
                                    _panelZSEntrys.Clear();
                                    _panelZSEntrys.Add((PanelZSEntry)deserializer.Deserialize(textReader));
                                    var tempList = panels.dgdPanelContent.SelectedItems.Cast<ProV3PanelZSClass>().ToList();
                                    PanelZSAdd(tempList);
                                    panelDevice = _panelZSToEdit;
                                    GetPanelInterface(panelDevice);
                                }
                                else if (nowItem.DevType == ProV3DeviceClass.eDevType.eDT_MODULO)
                                {
                                    XmlSerializer deserializer = new XmlSerializer(typeof(ModuloEntry));
                                    _moduloEntrys.Clear();
                                    _moduloEntrys.Add((ModuloEntry)deserializer.Deserialize(textReader));
                                    var tempList = panels.dgdPanelContent.SelectedItems.Cast<ProV3ModuloClass>().ToList();
                                    ModuloAdd(tempList);
                                    panelDevice = _moduloToEdit;
                                    GetPanelInterface(panelDevice);
                                }

                                // Close is reached only on success; it is skipped when the catch
                                // returns.
                                textReader.Close();

                            }
                            catch
                            {
                                await DialogManager.ShowMessageAsync(this, this.Resources["msgTitle23"].ToString(), this.Resources["msgMessage23"].ToString());
                                return;
                            }
                            // Setting a DataContext to the value it already has raises no change,
                            // so the contexts are set to null first to make the three panels
                            // rebind even when panelDevice is the same object.
                            panels.panelsettings.DataContext = null;
                            panels.panelkeyboard.DataContext = null;
                            panels.panelAdministration.DataContext = null;

                            panels.panelsettings.DataContext = panelDevice;
                            panels.panelkeyboard.DataContext = panelDevice;
                            panels.panelAdministration.DataContext = panelDevice;

                            // This cast requires panelDevice to be a ProV3PanelClass, or a type
                            // derived from it, for all three device types. A lock type not matched
                            // here leaves the radio buttons as they were.
                            if (((ProV3PanelClass)panelDevice).ElockType == ProV3PanelClass.eLockType.lt_electroLock)
                            {
                                panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
                            }
                            else if (ProV3PanelClass.eLockType.lt_relay == ((ProV3PanelClass)panelDevice).ElockType)
                            {
                                panels.panelsettings.optOutputTypeRelay.IsChecked = true;
                            }
                            else if (ProV3PanelClass.eLockType.lt_reversed == ((ProV3PanelClass)panelDevice).ElockType)
                            {
                                panels.panelsettings.optOutputTypeReverse.IsChecked = true;
                            }
                            
                            // "D4" pads to at least four digits: 42 becomes "0042", and 12345
                            // stays "12345".
                            panels.panelsettings.txtNewAdministratorPassword.Text = ((ProV3DeviceClass)(ProV3PanelClass)panelDevice).Password.ToString("D4");
                            // FillKeyboardGrid runs after the keyboard panel's DataContext has
                            // been set to the loaded device.
                            FillKeyboardGrid();
                           


                        }
                    }
            }
        }
        /// <summary>
        /// Only PanelEntry items are serialized. AddPanel runs after the temp file is opened and
        /// before serialization, so _panelEntrys as AddPanel leaves it is what gets uploaded.
        /// </summary>
        public void SavePanelToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            string filenameTemp = folderPath + "temp.xml";

            XmlSerializer serializer = new XmlSerializer(typeof(List<PanelEntry>));
            TextWriter textWriter = new StreamWriter(filenameTemp);
            // The writer already holds the truncated temp file, so if AddPanel throws, the temp
            // file is left empty.
            AddPanel();
            serializer.Serialize(textWriter, _panelEntrys);
            textWriter.Close();
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, filenameTemp);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, filenameTemp);
                }


            }
            else
            {
                // As in SaveIO60sToCloud, the client is obtained before dbxClient is used, and the
                // update flag and fileId go unused here.
                var drop = new DropboxController();
                drop.GetDropboxClient();
                drop.Upload(drop.dbxClient, "", fileName, filenameTemp);
            }

            // This is not awaited; the message shows after the upload calls have returned.
            DialogManager.ShowMessageAsync(this, this.Resources["msgTitlePanelsSave"].ToString(), this.Resources["msgMessagePanelsSave"].ToString());
        }
        /// <summary>
        /// The temp file is read as a List&lt;PanelEntry&gt;, so this path handles only PanelPro6NP
        /// panels. The result is bound through _panelToEdit rather than a per-type branch.
        /// </summary>
        public async void LoadPanelFromCloud()
        {
            /*************************IF DATA EXIST***************************/
            bool overwriteConfirmed = true;
            // The prompt shows only when panels are already listed.
            if (_panelList.Count != 0)
            {
                MainWindow window = (MainWindow)Window.GetWindow(this);
                var sett = new MetroDialogSettings()
                {

                    AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };

                var message = await DialogManager.ShowMessageAsync(
                    window,
                    Resources["msgTitlePanelsLoad"].ToString(),
                    Resources["msgMessagePanelsLoad"].ToString(),
                    MessageDialogStyle.AffirmativeAndNegative,
                    sett
                );

                if (message != MessageDialogResult.Affirmative) { overwriteConfirmed = false; }
            }

            /*************************PROCESS DATA*******************************/
            if (overwriteConfirmed)
            {

                var tempFilename = folderPath + "temp.xml";
                XmlSerializer deserializer = new XmlSerializer(typeof(List<PanelEntry>));

                try
                {
                    using (TextReader textReader = new StreamReader(tempFilename))
                    {
                        // A new list object replaces _panelEntrys. The using block closes the file
                        // even when parsing fails.
                        _panelEntrys = (List<PanelEntry>)deserializer.Deserialize(textReader);
                    }
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this, this.Resources["msgTitle23"].ToString(), this.Resources["msgMessage23"].ToString());
                    return;
                }
                // This cast is outside the try, so every selected row must be a ProV3PanelClass; a
                // row of another class is not caught by the error dialog above.
                var tempList = panels.dgdPanelContent.SelectedItems.Cast<ProV3PanelClass>().ToList();
                PanelAdd(tempList);
                // As in LoadPanelFromFile, the contexts are reset to null first to force a rebind
                // when _panelToEdit is the same object as before.
                panels.panelsettings.DataContext = null;
                panels.panelkeyboard.DataContext = null;
                panels.panelAdministration.DataContext = null;
                panels.panelsettings.DataContext = _panelToEdit;
                panels.panelkeyboard.DataContext = _panelToEdit;
                panels.panelAdministration.DataContext = _panelToEdit;


                // _panelToEdit must be non-null after PanelAdd. A lock type outside these three
                // leaves the radio buttons as they were.
                if (_panelToEdit.ElockType == ProV3PanelClass.eLockType.lt_electroLock)
                {
                    panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
                }
                else if (ProV3PanelClass.eLockType.lt_relay == _panelToEdit.ElockType)
                {
                   panels.panelsettings.optOutputTypeRelay.IsChecked = true;
                }
                else if (ProV3PanelClass.eLockType.lt_reversed == _panelToEdit.ElockType)
                {
                    panels.panelsettings.optOutputTypeReverse.IsChecked = true;
                }
                // The cast to ProV3DeviceClass reaches Password, and "D4" turns 7 into "0007".
                panels.panelsettings.txtNewAdministratorPassword.Text = ((ProV3DeviceClass)_panelToEdit).Password.ToString("D4");
                // This runs after the keyboard panel's DataContext points at _panelToEdit.
                FillKeyboardGrid();

            }
        }
        /// <summary>
        /// This returns a Task, so callers can await the whole confirmation and deletion. Nothing
        /// is deleted unless the user picks Affirmative.
        /// </summary>
        public async Task DeleteFileFromCloud(string fileId, bool gDrive)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            // The default is false, so closing the dialog or pressing Negative keeps the file.
            bool deleteConfirmed = false;

                var sett = new MetroDialogSettings()
                {

                    AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };

                // Its title and message use keys msgTitle24 and msgMessage25, which differ from
                // the load prompts.
                var message = await DialogManager.ShowMessageAsync(
                    window,
                    Resources["msgTitle24"].ToString(),
                    Resources["msgMessage25"].ToString(),
                    MessageDialogStyle.AffirmativeAndNegative,
                    sett
                );

                if (message == MessageDialogResult.Affirmative)
                {
                    deleteConfirmed = true;
               }

            if (deleteConfirmed)
            {
                if  (gDrive)
                {
                    // This call is not awaited, while the DropboxController deletion below is.
                    GDriveController.DeleteFromGDrive(fileId);

                }
                else
                {
                    // The controller and client are created fresh, and fileId is passed as the
                    // item to delete.
                    var drop = new DropboxController();
                    drop.GetDropboxClient();
                    await drop.Delete(drop.dbxClient, "", fileId);
                }
            }
        }

        /// <summary>
        /// Like SaveIO60sToCloud, this saves only the single selected inside unit and reads its
        /// password from the inside-units settings box through AddUMPRO.
        /// </summary>
        public void SaveUMPROsToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            string filenameTemp = folderPath + "temp.xml";

            XmlSerializer serializer = new XmlSerializer(typeof(List<umproEntry>));
            TextWriter textWriter = new StreamWriter(filenameTemp);
            // The selected row must be a ProV3UMpro4Class, or this cast throws.
            var tempItem = (ProV3UMpro4Class)insideUnits.dgdInsideUnits.SelectedItem;
            AddUMPRO(tempItem);
            // _umproEntrys is serialized as filled by AddUMPRO, as a List<umproEntry> that matches
            // the deserializer in LoadUMPROsFromCloud.
            serializer.Serialize(textWriter, _umproEntrys);
            textWriter.Close();
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, filenameTemp);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, filenameTemp);
                }


            }
            else
            {
                var drop = new DropboxController();
                drop.GetDropboxClient();
                drop.Upload(drop.dbxClient, "", fileName, filenameTemp);

            }


            // This is not awaited; the method returns while the message is still open.
            DialogManager.ShowMessageAsync(this, Resources["msgTitleUMPROsSave"].ToString(), Resources["msgMessageUMPROsSave"].ToString());
        }
        /// <summary>
        /// This reads the temp file as a List&lt;umproEntry&gt;. Unlike the IO and panel loads, it
        /// passes every row in the grid, not only the selected ones, to UMPROAdd.
        /// </summary>
        public async void LoadUMPROsFromCloud()

        {
            /*************************IF DATA EXIST***************************/
            bool overwriteConfirmed = true;
            // The prompt appears only when inside units are already listed.
            if (_umproList.Count != 0)
            {
                MainWindow window = (MainWindow)Window.GetWindow(this);
                var sett = new MetroDialogSettings()
                {

                    AffirmativeButtonText = window.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };

                var message = await DialogManager.ShowMessageAsync(
                    window,
                    Resources["msgTitleUMPROsLoad"].ToString(),
                    Resources["msgMessageUMPROsLoad"].ToString(),
                    MessageDialogStyle.AffirmativeAndNegative,
                    sett
                );

                if (message != MessageDialogResult.Affirmative) { overwriteConfirmed = false; }
            }

            /*************************PROCESS DATA*******************************/
            if (overwriteConfirmed)
            {

                var tempFilename = folderPath + "temp.xml";
                XmlSerializer deserializer = new XmlSerializer(typeof(List<umproEntry>));

                try
                {
                    using (TextReader textReader = new StreamReader(tempFilename))
                    {
                        // A new list object replaces _umproEntrys, and the reader is closed even
                        // when parsing fails.
                        _umproEntrys = (List<umproEntry>)deserializer.Deserialize(textReader);
                    }

                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this, this.Resources["msgTitle23"].ToString(), this.Resources["msgMessage23"].ToString());
                    return;
                }

                // Items takes all rows in display order, so each row must be a ProV3UMpro4Class or
                // Cast throws while the list is built.
                var tempList = insideUnits.dgdInsideUnits.Items.Cast<ProV3UMpro4Class>().ToList();


                // First() throws an InvalidOperationException if the file held an empty list, and
                // this line is outside the try. Only the first entry's DevType is passed on.
                UMPROAdd(_umproEntrys.First().DevType, tempList);



                // The same list is assigned again and Refresh is called, so changes UMPROAdd made
                // in place become visible.
                insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                insideUnits.dgdInsideUnits.Items.Refresh();
            }


        }

        /// <summary>
        /// Only MPRO7, UMPRO4 and UPRO (which fall through to the same call), xPRO800, xPRO800V and
        /// Multigate build entries. Every other type, the default included, returns without
        /// changes. The device object must match the class cast for its type.
        /// </summary>
        public void AddDevice(ProV3DeviceClass.eDevType devType, object device)
        {
            switch (devType)
            {
                case ProV3DeviceClass.eDevType.eDT_Transceiver:
                    break;
                case ProV3DeviceClass.eDevType.eDT_NotDeclared:
                    break;
                case ProV3DeviceClass.eDevType.eDT_MPRO7:
                    AddMonitor((ProV3Mpro7Class)device);
                    break;
                case ProV3DeviceClass.eDevType.eDT_PRO_IO60:
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                    break;
                case ProV3DeviceClass.eDevType.eDT_UMPRO4:
                case ProV3DeviceClass.eDevType.eDT_UPRO:
                    AddUMPRO((ProV3UMpro4Class)device);
                    break;
                case ProV3DeviceClass.eDevType.eDT_xPRO800:
                    AddXPro800((ProV3xPro800Class)device);
                    break;
                case ProV3DeviceClass.eDevType.eDT_xPRO800V:
                    AddXPro800((ProV3xPro800Class)device);
                    break;
                case ProV3DeviceClass.eDevType.eDT_PanelProZS:
                    break;
                case ProV3DeviceClass.eDevType.eDT_VideoSW2Mini:
                    break;
                case ProV3DeviceClass.eDevType.eDT_PrzystawkaIP:
                    break;
                case ProV3DeviceClass.eDevType.eDT_Multigate:
                    AddMultigate((ProV3MultigateClass)device);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The password comes from the inside-units settings box, not from the device, and the
        /// entry is built from the device before the password is applied.
        /// </summary>
        public void AddMonitor(ProV3Mpro7Class device)
        {
            _monitorEntrys.Clear(); //2021.05.04 One file represents one user
            var tempMonitorEntry = new MonitorEntry(device);

            var tempText = insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
            // Only a number from 0 to 65535 replaces the password; an empty or non-numeric box
            // keeps the device's own. Leading zeros are dropped, so "0042" is stored as 42.
            ushort newPassword;
            if (UInt16.TryParse(tempText, out newPassword))
                tempMonitorEntry.Password = newPassword;
            _monitorEntrys.Add(tempMonitorEntry);
        }
        /// <summary>
        /// This reads the same inside-units password box as AddMonitor, and it replaces
        /// _xpro800Entrys with a single entry.
        /// </summary>
        public void AddXPro800(ProV3xPro800Class device)
        {
            _xpro800Entrys.Clear();
            var tempXPro800Entry = new XPro800Entry(device);
            var tempText = insideUnits.insideUnitsSettings.txtNewAdministratorPassword.Text;
            // Same parsing rule as in AddMonitor: only 0 to 65535 is accepted, and other text
            // keeps the device's password.
            ushort newPassword;
            if (UInt16.TryParse(tempText, out newPassword))
                tempXPro800Entry.Password = newPassword;
            _xpro800Entrys.Add(tempXPro800Entry);
        }
        /// <summary>
        /// AddDevice never routes here, because its VideoSW2Mini case does nothing. The password is
        /// taken from the videoSW2MiniSettings box instead.
        /// </summary>
        public void AddVideoSW2(ProV3VideoSw2Mini device)
        {
            _videoSw2Entrys.Clear();
            var temp = new VideoSW2Entry(device);
            var tempText = modules.videoSW2MiniSettings.txtNewAdministratorPassword.Text;
            // Same parsing rule as in AddMonitor: only 0 to 65535 is accepted, and other text
            // keeps the device's password.
            ushort newPassword;
            if (UInt16.TryParse(tempText, out newPassword))
                temp.Password = newPassword;
            _videoSw2Entrys.Add(temp);
        }

        /// <summary>
        /// AddDevice's PRO_IO60 case does nothing, so IO60 entries are built only through direct
        /// calls such as the one in SaveIO60sToCloud. The password comes from the IO settings box.
        /// </summary>
        public void AddIO60(ProV3IoMiniClass device)
        {
            // Clearing first leaves _io60Entry holding only this one device after the method runs.
            _io60Entry.Clear();
            var temp = new IO60Entry(device);
            var tempText = modules.proIOSettings.txtNewAdministratorPassword.Text;
            // Same parsing rule as in AddMonitor: only 0 to 65535 is accepted, and other text
            // keeps the device's password.
            ushort newPassword;
            if (UInt16.TryParse(tempText, out newPassword))
                temp.Password = newPassword;
            _io60Entry.Add(temp);
        }
    }
}
