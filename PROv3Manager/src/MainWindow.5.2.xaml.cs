/*
 * Saves and loads device entry lists as XML. Video switch, IO60 and panel entries can go to a file
 * the user picks or to Google Drive or Dropbox, and UMPRO entries can go to the cloud only. Every
 * save calls the matching Add method, serializes the entry field with XmlSerializer, closes the
 * writer and shows a completion message. Every load asks before replacing a non-empty bound list,
 * deserializes into the entry field, calls the matching ...Add method and rebinds the grid or the
 * panel views. Cloud saves and cloud loads all use one local path, folderPath plus temp.xml, and
 * AddDevice routes a device type to its Add method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Writes the video switch entries to an XML file the user chooses. If the dialog is
        /// cancelled, no file is created and AddVideoSW2 is not called.
        /// </summary>
        public void SaveVideoSW2ToFile()
        {
            var saveFileDialog1 = new SaveFileDialog();

            // Together with DefaultExt, this makes the dialog propose videoSW2.xml as the file
            // name.
            saveFileDialog1.FileName = "videoSW2";
            saveFileDialog1.DefaultExt = ".xml";
            // FindResource searches up the element tree and the application resources. The message
            // texts below use the Resources indexer, which reads only this window's own
            // dictionary.
            saveFileDialog1.Filter = FindResource("filetypeXMLFilter").ToString();

            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancel.
            if (saveFileDialog1.ShowDialog() == true)
            {
                var path = saveFileDialog1.FileName;

                //Erstellen des Serializers
                var mySerializer = new XmlSerializer(typeof(List<VideoSW2Entry>));

                //Datei erstellen
                TextWriter writer = new StreamWriter(path);

                // AddVideoSW2 runs after the file has been created and before serialization. The
                // list that gets written is _videoSw2Entrys as it stands after this call.
                AddVideoSW2();

                // The serializer was built for List<VideoSW2Entry>, which must match the runtime
                // list type. The XML root is the list, with one child element per entry.
                mySerializer.Serialize(writer, _videoSw2Entrys);
                // Close flushes the buffered text. Until it runs, the file on disk may be empty or
                // only partly written.
                writer.Close();

                // The message task is not awaited, so the method returns while the message is
                // still on screen.
                var x = DialogManager.ShowMessageAsync(this, Resources["msgTitleVideoSW2sSave"].ToString(), Resources["msgMessageVideoSW2sSave"].ToString(), MessageDialogStyle.Affirmative);
            }
        }

        //VideoSW2Mini laden
        public async void LoadVideoSW2FromFile()
        {
            // Loads video switch entries from an XML file the user picks and replaces the current
            // ones. Nothing changes if the file dialog is cancelled.
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = FindResource("filetypeXMLFilter").ToString();

            if (dlg.ShowDialog() == true)
            {


                //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
                var overwriteConfirmed = true;
                // The check uses the bound list _videoSw2List. When it is empty, the load goes
                // ahead without asking.
                if (_videoSw2List.Count != 0)
                {
                    // GetWindow gives the window that hosts this element, and its resources supply
                    // the OK and Cancel captions.
                    var window = (MainWindow)GetWindow(this);
                    MetroDialogSettings settings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                        NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                        AnimateShow = true,
                        AnimateHide = true
                    };
                    // Awaiting hands control back to the UI message loop while the dialog is open.
                    // The method continues only after the user answers.
                    var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitleVideoSW2sLoad"].ToString(), Resources["msgMessageVideoSW2sLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                    // Any answer other than Affirmative counts as a refusal and leaves the current
                    // entries untouched.
                    if (result != MessageDialogResult.Affirmative)
                    {
                        overwriteConfirmed = false;
                    }
                }

                if (overwriteConfirmed)
                {
                    var path = dlg.FileName;

                    var mySerializer = new XmlSerializer(typeof(List<VideoSW2Entry>));

                    // One try block covers opening, reading and casting. A missing file, malformed
                    // XML or a root of another entry type all end in the same error message.
                    try
                    {
                        TextReader reader = new StreamReader(path);
                        // If Deserialize throws, this assignment never happens, so _videoSw2Entrys
                        // keeps its earlier contents.
                        _videoSw2Entrys = (List<VideoSW2Entry>)mySerializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch
                    {
                        var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                        // Returning here skips VideoSW2Add and the grid refresh, so the display
                        // stays as it was.
                        return;
                    }


                    // VideoSW2Add runs after the new entries are stored and before the grid is
                    // bound to _videoSw2List. The grid therefore shows that list as this call
                    // leaves it.
                    VideoSW2Add();

                    // Assigning the same list object again does not make the grid re-read it, so
                    // Items.Refresh forces the rows to be rebuilt from the current contents.
                    videoSW2.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                    videoSW2.dgdVideoSW2Mini.Items.Refresh();
                }


            }

        }

        //Save file to GDrive or Dropbox
        public void SaveVideoSW2ToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // Plain concatenation adds no directory separator, so the file only lands inside the
            // folder if folderPath ends with one. Every cloud save overwrites this path, and every
            // cloud load reads it.
            var path = folderPath + "temp.xml";

            //Erstellen des Serializers
            var mySerializer = new XmlSerializer(typeof(List<VideoSW2Entry>));

            //Datei erstellen
            TextWriter writer = new StreamWriter(path);

            // As in the file save, AddVideoSW2 runs before serialization, so the uploaded file
            // reflects the list after this call.
            AddVideoSW2();

            mySerializer.Serialize(writer, _videoSw2Entrys);
            // The writer must be closed before the upload so that the provider reads the complete
            // file.
            writer.Close();

            // gDrive selects the provider. The update flag matters only for Google Drive, where it
            // chooses between updating the file identified by fileId and uploading a new one.
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else
            {
                // A new controller is created on each save. GetDropboxClient must run first,
                // because Upload is given controller.dbxClient, which is read when the call is
                // made.
                var controller = new DropboxController();
                controller.GetDropboxClient();
                // An empty string is passed before fileName, and fileId is not used on the Dropbox
                // branch.
                controller.Upload(controller.dbxClient, "", fileName, path);
            }

            // The same success message as the file save appears after either upload call returns.
            var x = DialogManager.ShowMessageAsync(this, Resources["msgTitleVideoSW2sSave"].ToString(), Resources["msgMessageVideoSW2sSave"].ToString(), MessageDialogStyle.Affirmative);
        }

        //Download files from GDrive or Dropbox
        public async void LoadVideoSW2FromCloud()
        {
            //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
            var overwriteConfirmed = true;
            // No download happens in this method; it reads whatever file sits at the shared temp
            // path. The overwrite prompt again appears only when _videoSw2List has entries.
            if (_videoSw2List.Count != 0)
            {
                var window = (MainWindow)GetWindow(this);
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };
                // The window's resources give the button captions, as in the file load.
                var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitleVideoSW2sLoad"].ToString(), Resources["msgMessageVideoSW2sLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                // Cancelling here leaves both the entry field and the grid unchanged.
                if (result != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                // Every cloud save writes this same path. If the last cloud save was of another
                // entry type and nothing replaced the file, deserialization fails and the error
                // message appears.
                var path = folderPath + "temp.xml";

                var mySerializer = new XmlSerializer(typeof(List<VideoSW2Entry>));

                try
                {
                    TextReader reader = new StreamReader(path);
                    // If reading fails, this assignment is skipped and the previous entries
                    // remain.
                    _videoSw2Entrys = (List<VideoSW2Entry>)mySerializer.Deserialize(reader);
                    reader.Close();
                }
                catch
                {
                    var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                    return;
                }


                // VideoSW2Add runs only after a successful read, and then the grid is rebound
                // exactly as in the file load.
                VideoSW2Add();

                videoSW2.dgdVideoSW2Mini.ItemsSource = _videoSw2List;
                // Refresh is needed because ItemsSource may be receiving the same list object it
                // already holds.
                videoSW2.dgdVideoSW2Mini.Items.Refresh();
            }
        }

        //*************************************************************************

        //ProIO60Mini speichern
        public void SaveIO60sToFile()
        {
            // Writes IO60 entries from _io60Entry to a chosen XML file, following the same steps
            // as the video switch file save, with io60.xml as the proposed name.
            var saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.FileName = "io60";
            saveFileDialog1.DefaultExt = ".xml";
            saveFileDialog1.Filter = FindResource("filetypeXMLFilter").ToString();

            if (saveFileDialog1.ShowDialog() == true)
            {
                var path = saveFileDialog1.FileName;

                //Erstellen des Serializers
                var mySerializer = new XmlSerializer(typeof(List<IO60Entry>));

                //Datei erstellen
                TextWriter writer = new StreamWriter(path);

                // AddIO60 runs between creating the file and serializing, so its effect on
                // _io60Entry is included in the output.
                AddIO60();

                mySerializer.Serialize(writer, _io60Entry);
                // Closing flushes the writer before the confirmation message is shown.
                writer.Close();

                var x = DialogManager.ShowMessageAsync(this, Resources["msgTitleProIOsSave"].ToString(), Resources["msgMessageProIOsSave"].ToString(), MessageDialogStyle.Affirmative);
            }
        }

        //ProIO60Mini laden
        public async void LoadIO60sFromFile()
        {
            // Loads IO60 entries from a chosen file into _io60Entry after an optional overwrite
            // prompt.
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = FindResource("filetypeXMLFilter").ToString();

            if (dlg.ShowDialog() == true)
            {
                //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
                var overwriteConfirmed = true;
                // The prompt checks the bound _io60List, not _io60Entry, which is what gets
                // replaced.
                if (_io60List.Count != 0)
                {
                    var window = (MainWindow)GetWindow(this);
                    MetroDialogSettings settings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                        NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                        AnimateShow = true,
                        AnimateHide = true
                    };
                    // It uses the ProIOs load title and message, with the same OK and Cancel
                    // captions as the other loads.
                    var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitleProIOsLoad"].ToString(), Resources["msgMessageProIOsLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                    if (result != MessageDialogResult.Affirmative)
                    {
                        overwriteConfirmed = false;
                    }
                }

                if (overwriteConfirmed)
                {
                    var path = dlg.FileName;

                    var mySerializer = new XmlSerializer(typeof(List<IO60Entry>));

                    try
                    {
                        TextReader reader = new StreamReader(path);
                        // A failed read leaves _io60Entry at its previous value, because the
                        // assignment is not reached.
                        _io60Entry = (List<IO60Entry>)mySerializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch
                    {
                        var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                        // The early return keeps the IO60 grid showing its previous rows.
                        return;
                    }

                    // IO60Add runs on the newly read entries before the grid is pointed at
                    // _io60List.
                    IO60Add();

                    // Reassigning the same list and then calling Refresh makes the grid rebuild
                    // its rows.
                    proIO.dgdProIOs.ItemsSource = _io60List;
                    proIO.dgdProIOs.Items.Refresh();
                }


            }
        }


        //Save file to GDrive or Dropbox
        public void SaveIO60sToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // The same shared temp path is used, so an IO60 cloud save replaces any other entry
            // type stored there.
            var path = folderPath + "temp.xml";

            //Erstellen des Serializers
            var mySerializer = new XmlSerializer(typeof(List<IO60Entry>));

            //Datei erstellen
            TextWriter writer = new StreamWriter(path);

            // AddIO60 runs before serialization, as in the file save.
            AddIO60();

            mySerializer.Serialize(writer, _io60Entry);
            writer.Close();

            // Provider choice and the update flag work as in the video switch cloud save.
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else
            {
                // GetDropboxClient must come before Upload so that dbxClient is set up when it is
                // passed.
                var controller = new DropboxController();
                controller.GetDropboxClient();
                controller.Upload(controller.dbxClient, "", fileName, path);
            }

            var x = DialogManager.ShowMessageAsync(this, Resources["msgTitleProIOsSave"].ToString(), Resources["msgMessageProIOsSave"].ToString(), MessageDialogStyle.Affirmative);
        }

        //Download files from GDrive or Dropbox
        public async void LoadIO60sFromCloud()
        {
            //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
            var overwriteConfirmed = true;
            // Reads IO60 entries from the shared temp path after the overwrite prompt, with no
            // download step.
            if (_io60List.Count != 0)
            {
                var window = (MainWindow)GetWindow(this);
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };
                var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitleProIOsLoad"].ToString(), Resources["msgMessageProIOsLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                if (result != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                // A temp file holding another entry type fails to cast or deserialize and leads to
                // the error message.
                var path = folderPath + "temp.xml";

                var mySerializer = new XmlSerializer(typeof(List<IO60Entry>));

                try
                {
                    TextReader reader = new StreamReader(path);
                    _io60Entry = (List<IO60Entry>)mySerializer.Deserialize(reader);
                    reader.Close();
                }
                catch
                {
                    var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                    return;
                }

                // IO60Add and the grid rebinding run only after a successful read.
                IO60Add();

                proIO.dgdProIOs.ItemsSource = _io60List;
                proIO.dgdProIOs.Items.Refresh();
            }
        }

        //*************************************************************************

        //Panel speichern
        public void SavePanelToFile()
        {
            // Saves panel entries from _panelEntrys to a chosen XML file, with panel.xml proposed.
            var saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.FileName = "panel";
            saveFileDialog1.DefaultExt = ".xml";
            saveFileDialog1.Filter = FindResource("filetypeXMLFilter").ToString();

            if (saveFileDialog1.ShowDialog() == true)
            {

                var path = saveFileDialog1.FileName;

                //Erstellen des Serializers
                var mySerializer = new XmlSerializer(typeof(List<PanelEntry>));

                //Datei erstellen
                TextWriter writer = new StreamWriter(path);

                // AddPanel runs after the file is created and before _panelEntrys is serialized.
                AddPanel();

                mySerializer.Serialize(writer, _panelEntrys);
                writer.Close();

                var x = DialogManager.ShowMessageAsync(this, Resources["msgTitlePanelsSave"].ToString(), Resources["msgMessagePanelsSave"].ToString(), MessageDialogStyle.Affirmative);
            }
        }

        //Panel laden
        public async void LoadPanelFromFile()
        {
            // Loads panel entries from a chosen file. Afterwards the settings, keyboard and
            // administration views are rebound and the controls that are set by hand are
            // refreshed.
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = FindResource("filetypeXMLFilter").ToString();

            if (dlg.ShowDialog() == true)
            {
                //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
                var overwriteConfirmed = true;
                // The prompt appears only when _panelList has entries.
                if (_panelList.Count != 0)
                {
                    var window = (MainWindow)GetWindow(this);
                    MetroDialogSettings settings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                        NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                        AnimateShow = true,
                        AnimateHide = true
                    };
                    var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitlePanelsLoad"].ToString(), Resources["msgMessagePanelsLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                    if (result != MessageDialogResult.Affirmative)
                    {
                        overwriteConfirmed = false;
                    }
                }

                if (overwriteConfirmed)
                {
                    var path = dlg.FileName;

                    var mySerializer = new XmlSerializer(typeof(List<PanelEntry>));

                    try
                    {
                        TextReader reader = new StreamReader(path);
                        // On failure this assignment is skipped, so the previous panel entries
                        // remain.
                        _panelEntrys = (List<PanelEntry>)mySerializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch
                    {
                        var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                        return;
                    }

                    // PanelAdd runs before the views are rebound, and the code below reads
                    // _panelToEdit after this call.
                    PanelAdd();

                    // Clearing DataContext first makes the bindings re-evaluate. Assigning the
                    // same _panelToEdit object again, without clearing it, would not notify the
                    // controls.
                    panels.panelsettings.DataContext = null;
                    panels.panelkeyboard.DataContext = null;
                    panels.panelAdministration.DataContext = null;                    

                    // All three views are given the same object, so edits in any of them change
                    // the same panel.
                    panels.panelsettings.DataContext = _panelToEdit;
                    panels.panelkeyboard.DataContext = _panelToEdit;
                    panels.panelAdministration.DataContext = _panelToEdit;
                    

                    // Only one of the three radio buttons is set. If ElockType holds any other
                    // value, none of them changes and the earlier selection remains.
                    if (_panelToEdit.ElockType == ProV3PanelClass.eLockType.eElockTypeElectro)
                    {
                        panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
                    }
                    else if (ProV3PanelClass.eLockType.eElockTypeRelay == _panelToEdit.ElockType)
                    {
                        panels.panelsettings.optOutputTypeRelay.IsChecked = true;
                    }
                    else if (ProV3PanelClass.eLockType.eElockTypeReverse == _panelToEdit.ElockType)
                    {
                        panels.panelsettings.optOutputTypeReverse.IsChecked = true;
                    }

                    // Format D4 pads to at least four digits: Password 42 becomes "0042", and
                    // 12345 stays "12345". The cast reaches Password through ProV3DeviceClass.
                    panels.panelsettings.txtNewAdministratorPassword.Text = ((ProV3DeviceClass)_panelToEdit).Password.ToString("D4");
                    // FillKeyboardGrid runs last, after _panelToEdit has been bound to the views.
                    FillKeyboardGrid();
                }
            }
        }



        //Save/Load file from GDrive or Dropbox
        //Save file to GDrive or Dropbox
        public void SavePanelToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // Panel cloud save: writes the shared temp path and then uploads it.
            var path = folderPath + "temp.xml";

            //Erstellen des Serializers
            var mySerializer = new XmlSerializer(typeof(List<PanelEntry>));

            //Datei erstellen
            TextWriter writer = new StreamWriter(path);

            // AddPanel runs before serialization, as in the file save.
            AddPanel();

            mySerializer.Serialize(writer, _panelEntrys);
            writer.Close();

            // gDrive and update choose between a Google Drive update, a Google Drive upload and a
            // Dropbox upload.
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else
            {
                // The Dropbox client is created before Upload reads controller.dbxClient.
                var controller = new DropboxController();
                controller.GetDropboxClient();
                controller.Upload(controller.dbxClient, "", fileName, path);
            }

            var x = DialogManager.ShowMessageAsync(this, Resources["msgTitlePanelsSave"].ToString(), Resources["msgMessagePanelsSave"].ToString(), MessageDialogStyle.Affirmative);
        }

        //Download files from GDrive or Dropbox
        public async void LoadPanelFromCloud()
        {
            //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
            var overwriteConfirmed = true;
            // Panel cloud load: reads the shared temp path after the overwrite prompt checks
            // _panelList.
            if (_panelList.Count != 0)
            {
                var window = (MainWindow)GetWindow(this);
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };
                var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitlePanelsLoad"].ToString(), Resources["msgMessagePanelsLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                if (result != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                var path = folderPath + "temp.xml";

                var mySerializer = new XmlSerializer(typeof(List<PanelEntry>));

                try
                {
                    TextReader reader = new StreamReader(path);
                    _panelEntrys = (List<PanelEntry>)mySerializer.Deserialize(reader);
                    reader.Close();
                }
                catch
                {
                    // After the error message, the method returns before PanelAdd, so the views
                    // keep their earlier DataContext.
                    var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                    return;
                }

                // From here on the steps match the panel file load: PanelAdd, rebinding, lock
                // type, password and keyboard grid.
                PanelAdd();

                // Setting DataContext to null forces the rebinding even when _panelToEdit is the
                // same object as before.
                panels.panelsettings.DataContext = null;
                panels.panelkeyboard.DataContext = null;
                panels.panelAdministration.DataContext = null;
                
                panels.panelsettings.DataContext = _panelToEdit;
                panels.panelkeyboard.DataContext = _panelToEdit;
                panels.panelAdministration.DataContext = _panelToEdit;
                

                // An ElockType outside the three checked values leaves the radio buttons
                // unchanged.
                if (_panelToEdit.ElockType == ProV3PanelClass.eLockType.eElockTypeElectro)
                {
                    panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
                }
                else if (ProV3PanelClass.eLockType.eElockTypeRelay == _panelToEdit.ElockType)
                {
                    panels.panelsettings.optOutputTypeRelay.IsChecked = true;
                }
                else if (ProV3PanelClass.eLockType.eElockTypeReverse == _panelToEdit.ElockType)
                {
                    panels.panelsettings.optOutputTypeReverse.IsChecked = true;
                }


                // The password is shown with D4, so 7 appears as "0007".
                panels.panelsettings.txtNewAdministratorPassword.Text = ((ProV3DeviceClass)_panelToEdit).Password.ToString("D4");
                FillKeyboardGrid();
            }
        }

        //delete files from GDrive or Dropbox
        public async System.Threading.Tasks.Task DeleteFileFromCloud(string fileId, bool gDrive)
        {
            // Returns a Task, unlike the async void loads, so callers can await both the
            // confirmation and the Dropbox deletion. deleteConfirmed starts false, so only an
            // Affirmative answer leads to a delete.
            var deleteConfirmed = false;
            var window = (MainWindow)GetWindow(this);
            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                AnimateShow = true,
                AnimateHide = true
            };
            // The title and message keys differ in number: msgTitle24 goes with msgMessage25.
            var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitle24"].ToString(), Resources["msgMessage25"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
            if (result == MessageDialogResult.Affirmative)
            {
                deleteConfirmed = true;
            }

            if (deleteConfirmed)
            {
                if (gDrive)
                {
                    // The Google Drive delete is called without await, while the Dropbox delete
                    // below is awaited.
                    GDriveController.DeleteFromGDrive(fileId);
                }
                else
                {
                    // GetDropboxClient has to set dbxClient before Delete is given it.
                    var controller = new DropboxController();
                    controller.GetDropboxClient();
                    // An empty string is passed before fileId, which serves as the file's
                    // identifier on the Dropbox side.
                    await controller.Delete(controller.dbxClient, "", fileId);
                }
            }
        }

        //*************************************************************************

        //UMPRO speichern
        public void SaveUMPROsToCloud(string fileName, string fileId, bool update, bool gDrive)
        {
            // UMPRO entries are saved only to the cloud, through the same shared temp path as the
            // other kinds.
            var path = folderPath + "temp.xml";

            //Erstellen des Serializers
            var mySerializer = new XmlSerializer(typeof(List<umproEntry>));

            //Datei erstellen
            TextWriter writer = new StreamWriter(path);

            // AddUMPRO runs before _umproEntrys is serialized, so its effect on that list is what
            // gets uploaded.
            AddUMPRO();

            mySerializer.Serialize(writer, _umproEntrys);
            writer.Close();

            // Provider and update handling match the other cloud saves.
            if (gDrive)
            {
                if (update)
                {
                    GDriveController.UpdateToGDrive(fileName, fileId, path);
                }
                else
                {
                    GDriveController.UploadToGDrive(fileName, fileId, path);
                }
            }
            else
            {
                var controller = new DropboxController();
                controller.GetDropboxClient();
                controller.Upload(controller.dbxClient, "", fileName, path);
            }

            // Uses the UMPRO save title and message once the upload call returns.
            var x = DialogManager.ShowMessageAsync(this, Resources["msgTitleUMPROsSave"].ToString(), Resources["msgMessageUMPROsSave"].ToString(), MessageDialogStyle.Affirmative);
        }

        //Download files from GDrive or Dropbox
        public async void LoadUMPROsFromCloud()
        {
            //Meldung nur anzeigen, wenn aktuell etwas bearbeitet wird
            var overwriteConfirmed = true;
            // The prompt checks _umproList, the list the grid is bound to, while the load replaces
            // _umproEntrys.
            if (_umproList.Count != 0)
            {
                var window = (MainWindow)GetWindow(this);
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = window?.Resources["btnInputOk"].ToString(),
                    NegativeButtonText = window?.Resources["btnInputCancel"].ToString(),
                    AnimateShow = true,
                    AnimateHide = true
                };
                // Any answer other than Affirmative cancels the load.
                var result = await DialogManager.ShowMessageAsync(window, Resources["msgTitleUMPROsLoad"].ToString(), Resources["msgMessageUMPROsLoad"].ToString(), MessageDialogStyle.AffirmativeAndNegative, settings);
                if (result != MessageDialogResult.Affirmative)
                {
                    overwriteConfirmed = false;
                }
            }

            if (overwriteConfirmed)
            {
                // If the temp file holds another entry type, the read fails and the error message
                // appears.
                var path = folderPath + "temp.xml";

                var mySerializer = new XmlSerializer(typeof(List<umproEntry>));

                try
                {
                    TextReader reader = new StreamReader(path);
                    // A failed read leaves _umproEntrys at its previous value.
                    _umproEntrys = (List<umproEntry>)mySerializer.Deserialize(reader);
                    reader.Close();
                }
                catch
                {
                    var output = DialogManager.ShowMessageAsync(this, Resources["msgTitle23"].ToString(), Resources["msgMessage23"].ToString(), MessageDialogStyle.Affirmative);
                    return;
                }

                // UMPROAdd runs on the new entries before the inside units grid is pointed at
                // _umproList.
                UMPROAdd();

                // Reassigning the same list and then calling Items.Refresh makes the grid rebuild
                // its rows.
                insideUnits.dgdInsideUnits.ItemsSource = _umproList;
                insideUnits.dgdInsideUnits.Items.Refresh();
            }
        }

        //*************************************************************************

        public void AddDevice(ProV3DeviceClass.eDevType devType)
        {
            // Routes a device type to its Add method. Types with no case, including any not listed
            // here, do nothing, because there is no default branch.
            switch (devType)
            {
                case ProV3DeviceClass.eDevType.eDevice_Monitor:
                    {
                        AddMonitor();
                        break;
                    }
                // Both video switch 2 types fall through to the same AddXPro800 call.
                case ProV3DeviceClass.eDevType.eDevice_Video_SW_2_Subset:
                case ProV3DeviceClass.eDevType.eDevice_Video_SW_2_Mini:
                    {
                        AddXPro800();
                        break;
                    }
                case ProV3DeviceClass.eDevType.eDevice_UMPRO4:
                    {
                        AddUMPRO();
                        break;
                    }
            }
        }

    }

   
}
