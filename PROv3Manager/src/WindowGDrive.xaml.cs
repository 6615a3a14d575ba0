/*
 * A WPF dialog for browsing, saving, loading and deleting XML files in Google Drive or Dropbox on
 * behalf of one section of the main window. The constructor picks the backend from a flag. For
 * Google Drive, a folder id remembered in gdrive.ini decides whether the grid lists that folder's
 * files or the drive's folders; for Dropbox, the controller lists its root folder. The save, load
 * and delete handlers branch first on the backend and then on the section enum, and hand the
 * actual work to MainWindow methods; downloads go to a shared temp.xml. The fields folderId and
 * foundFolderId are shared between folder listing, saving, deleting and the folder-management
 * button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for WindowGDrive.xaml
    /// </summary>
    public partial class GDrive : System.Windows.Window
    {
        /// <summary>
        /// Selects which MainWindow save or load method a handler calls. The Dropbox save and load
        /// switches have no Umpro case, so for Umpro they call nothing; the Google Drive switches
        /// handle every member.
        /// </summary>
        public enum eWindow
        {
            Apartment,
            Monitor,
            VideoSW2,
            IO_60,
            Panel,
            Umpro,            
        }

        /// <summary>
        /// Ends with a backslash, so file names such as gdrive.ini and temp.xml are appended to it
        /// directly.
        /// </summary>
        private string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SELVEDEX\PRO3Manager\";

        /// <summary>
        /// Fixed by the constructor; every switch in the save and load paths branches on it.
        /// </summary>
        eWindow window;
        /// <summary>
        /// True selects the Google Drive paths and false the Dropbox paths. It never changes after
        /// construction, so one window instance uses only one backend.
        /// </summary>
        bool gDrive;
        /// <summary>
        /// Created only in the Dropbox branch of the constructor, so it stays null when gDrive is
        /// true; Window_Closing relies on that.
        /// </summary>
        DropboxController dbxController;

        /// <summary>
        /// Set once a folder id has been read from gdrive.ini or picked by double-click, and
        /// cleared by btnFolderManage_Click. It selects the folder button's label and which action
        /// that button performs.
        /// </summary>
        bool foundFolderId = false;
        /// <summary>
        /// Empty until a folder is known. On Google Drive it is passed as the parent id when a new
        /// file is saved and as the folder to relist after saving or deleting.
        /// </summary>
        string folderId = "";

        /// <summary>
        /// Localized column header texts, read by SetLanguageDictionary before the grid exists and
        /// applied by the constructor after InitializeComponent.
        /// </summary>
        object fileName;
        object fileDate;

        /// <summary>
        /// The order matters here. The culture must be set before SetLanguageDictionary, because
        /// that method switches on CurrentCulture. All dictionaries are merged before
        /// InitializeComponent so the XAML and FindResource can resolve their keys.
        /// </summary>
        public GDrive(eWindow type, bool gdrv)
        {
            ResourceDictionary theme = new ResourceDictionary();
            theme.Source = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            Resources.MergedDictionaries.Add(theme);

            ResourceDictionary colors = new ResourceDictionary();
            colors.Source = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            Resources.MergedDictionaries.Add(colors);

            // This affects only the thread running the constructor, which is the UI thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.Culture);

            SetLanguageDictionary();

            InitializeComponent();

            gDrive = gdrv;
            window = type;

            // The Google Drive listing runs on a thread-pool thread through Task.Run, so the
            // methods it reaches update controls through Dispatcher.Invoke.
            if (gDrive)
            {
                Title = this.FindResource("titleGDrive").ToString();

                Task.Run(() => CheckFolderGDrive());
            }
            else
            {
                Title = this.FindResource("titleDropbox").ToString();

                dbxController = new DropboxController();

                // Not awaited. The call runs on the UI thread up to its first pending await, and
                // the constructor then continues.
                CheckFolderDropboxAsync();
            }

            Owner = System.Windows.Application.Current.MainWindow;

            // The columns exist only after InitializeComponent, so the headers read earlier are
            // applied here.
            dgdCloudFiles.Columns[0].Header = fileName;
            dgdCloudFiles.Columns[1].Header = fileDate;
        }

        /// <summary>
        /// Maps the current culture name to a language dictionary. Any culture other than the three
        /// listed falls back to the Polish one; for example, "fr-FR" loads
        /// LanguageDictionary.pl-PL.xaml. It then reads the column header texts through the
        /// window's Resources indexer, which also searches the merged dictionaries.
        /// </summary>
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    break;
                default:
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    break;
            }

            this.Resources.MergedDictionaries.Add(dict);

            fileName = Resources["dgdCloudFileName"];
            fileDate = Resources["dgdCloudFileDate"];
        }

        #region Dropbox

        /// <summary>
        /// Disables the grid while it asks the controller to authorize and list the root folder,
        /// sorts the result by name, and refills the grid. Authorization runs again on every
        /// refresh, including the refreshes after save and delete.
        /// </summary>
        private async Task CheckFolderDropboxAsync()
        {
            // Called from the UI thread, so Invoke runs the lambda synchronously.
            Dispatcher.Invoke(() =>
            {
                dgdCloudFiles.IsEnabled = false;
            });

            await dbxController.Authorize();

            await dbxController.ListRootFolder();

            // Sorting by name is ordered by the current culture; the controller's own list is
            // replaced with the sorted one.
            dbxController.files = dbxController.files.OrderBy(o => o.name).ToList();

            // The Dropbox path fills Items directly and never sets ItemsSource, so Clear is
            // allowed here. The Google Drive methods use ItemsSource instead, and the two never
            // mix in one instance because gDrive is fixed.
            if (dgdCloudFiles.Items != null)
            {
                dgdCloudFiles.Items.Clear();
            }

            Dispatcher.Invoke(() =>
            {
                foreach (var item in dbxController.files)
                {
                    dgdCloudFiles.Items.Add(item);
                }

                dgdCloudFiles.Items.Refresh();
                dgdCloudFiles.IsEnabled = true;
            });
        }

        #region GDrive

        /// <summary>
        /// Runs on a thread-pool thread. gdrive.ini holds "FolderID=&lt;id&gt;", as written by the
        /// double-click handler; splitting "FolderID=abc" on '=' gives ["FolderID", "abc"], so
        /// content[1] is the id. If the file is missing or the key is absent, the folder list is
        /// shown instead.
        /// </summary>
        private void CheckFolderGDrive()
        {
            if (File.Exists(folderPath + "gdrive.ini"))
            {
                string[] content = File.ReadAllText(folderPath + "gdrive.ini").Split('=');
                if (content[0].Contains("FolderID"))
                {
                    folderId = content[1];
                    ListFilesViewGDrive(folderId);
                    // Set only after listing, so the button label chosen below reflects whether a
                    // folder was found.
                    foundFolderId = true;
                }
                else
                {
                    ListFoldersViewGDrive();
                }
            }
            else
            {
                ListFoldersViewGDrive();
            }

            // Shows the folder button: "Choose" when a folder is remembered, meaning its click
            // returns to the folder list, and "Add" otherwise, meaning its click creates a folder.
            Dispatcher.Invoke(() =>
            {
                btnFolderManage.Visibility = Visibility.Visible;
                if (foundFolderId)
                {
                    btnFolderManage.Content = this.Resources["btnFolderManageChoose"].ToString();
                }
                else
                {
                    btnFolderManage.Content = this.Resources["btnFolderManageAdd"].ToString();
                }
            });
        }

        /// <summary>
        /// Fetches and sorts the folder's files on the calling thread, which may be a worker or the
        /// UI thread, then swaps the grid's ItemsSource on the UI thread. Every item in the old
        /// list is replaced.
        /// </summary>
        private void ListFilesViewGDrive(string folderId)
        {
            List<CloudItem> files = GDriveController.ListFilesFromFolder(folderId);
            files = files.OrderBy(o => o.name).ToList();
            Dispatcher.Invoke(() =>
            {
                dgdCloudFiles.ItemsSource = files;
                dgdCloudFiles.Items.Refresh();
            });
        }

        /// <summary>
        /// Switches the grid into folder-picking mode. Save, load and delete are disabled because
        /// the rows are folders, not files. They are re-enabled by the selection and double-click
        /// handlers.
        /// </summary>
        private void ListFoldersViewGDrive()
        {
            List<CloudItem> folders = GDriveController.ListFoldersFromDrive();
            folders = folders.OrderBy(o => o.name).ToList();

            Dispatcher.Invoke(() =>
            {
                btnSaveToCloud.IsEnabled = false;
                btnLoadFromCloud.IsEnabled = false;
                btnDeleteFromCloud.IsEnabled = false;
                lblFolderId.Visibility = Visibility.Visible;
                dgdCloudFiles.ItemsSource = folders;
                dgdCloudFiles.Items.Refresh();
            });
        }

        #endregion GDrive

        #endregion Dropbox

        private void btnCancelCloud_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The backend flag alone decides the path; both save methods are async void and are not
        /// awaited.
        /// </summary>
        private void btnSaveToCloud_Click(object sender, RoutedEventArgs e)
        {
            if (gDrive)
            {
                SaveToGDrive();
            }
            else
            {
                SaveToDropboxAsync();
            }
        }

        #region Dropbox

        /// <summary>
        /// Needs either a selected row or typed text. A selected row wins: after the user confirms,
        /// it is overwritten by passing its id with the replace flag true. Otherwise the typed name
        /// gets ".xml" appended, for example "flat1" becomes "flat1.xml". A name not shown in the
        /// grid is saved as new with folderId; an existing name is saved, after confirmation, with
        /// an empty id and replace true. The last argument false marks Dropbox.
        /// </summary>
        private async void SaveToDropboxAsync()
        {
            MainWindow win = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            if (txtFilter.Text == "" && dgdCloudFiles.SelectedItem == null)
            {
                return;
            }

            // Stays true when a new file is written without a prompt. It becomes false only when
            // the user declines to replace, which skips the refresh at the end.
            bool saved = true;
            string fileName;

            if (dgdCloudFiles.SelectedItem != null)
            {
                string fileId = ((CloudItem)dgdCloudFiles.SelectedItem).id;
                // The display text from ToString is used as the file name, while the id is taken
                // from the CloudItem.
                fileName = dgdCloudFiles.SelectedItem.ToString();

                switch (window)
                {
                    case eWindow.Apartment:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveApartmentsToCloud(fileName, fileId, true, false);                            
                        }
                        break;
                    case eWindow.Monitor:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveMonitorsToCloud(fileName, fileId, true, false);                            
                        }
                        break;
                    case eWindow.VideoSW2:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveVideoSW2ToCloud(fileName, fileId, true, false);                            
                        }
                        break;
                    case eWindow.IO_60:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveIO60sToCloud(fileName, fileId, true, false);                            
                        }
                        break;
                    case eWindow.Panel:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SavePanelToCloud(fileName, fileId, true, false);                            
                        }
                        break;                    
                }
            }
            else
            {
                // The typed text is used exactly as entered, apart from the ".xml" suffix;
                // EndsWith here uses a culture-sensitive comparison.
                fileName = "";
                switch (window)
                {
                    case eWindow.Apartment:                        
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveApartmentsToCloud(fileName, folderId, false, false);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);

                            if (saved)
                            {
                                win.SaveApartmentsToCloud(fileName, "", true, false);                                
                            }
                        }
                        break;
                    case eWindow.Monitor:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveMonitorsToCloud(fileName, folderId, false, false);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);

                            if (saved)
                            {
                                win.SaveMonitorsToCloud(fileName, "", true, false);                                
                            }
                        }
                        break;
                    case eWindow.VideoSW2:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveVideoSW2ToCloud(fileName, folderId, false, false);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);

                            if (saved)
                            {
                                win.SaveVideoSW2ToCloud(fileName, "", true, false);                                
                            }
                        }
                        break;
                    case eWindow.IO_60:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveIO60sToCloud(fileName, folderId, false, false);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);

                            if (saved)
                            {
                                win.SaveIO60sToCloud(fileName, "", true, false);                                
                            }
                        }
                        break;
                    case eWindow.Panel:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SavePanelToCloud(fileName, folderId, false, false);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);

                            if (saved)
                            {
                                win.SavePanelToCloud(fileName, "", true, false);                                
                            }
                        }
                        break;                    
                }
            }

            // Relisting restarts authorization and repopulates the grid so the new or replaced
            // file appears.
            if (saved)
            {
                CheckFolderDropboxAsync();
            }
        }

        #region GDrive

        /// <summary>
        /// Mirrors the Dropbox save but passes true as the last argument and also handles Umpro.
        /// The id argument means the target: the selected file's id when overwriting a chosen row,
        /// folderId as the parent when creating a new file, and, when a typed name already exists,
        /// the id that FindFileInFolder finds for that name inside folderId.
        /// </summary>
        private async void SaveToGDrive()
        {
            MainWindow win = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            if (txtFilter.Text == "" && dgdCloudFiles.SelectedItem == null)
            {
                return;
            }

            bool saved = true;
            string fileName;

            if (dgdCloudFiles.SelectedItem != null)
            {
                // Casting assumes the grid holds CloudItem rows, which both listing methods
                // supply.
                string fileId = ((CloudItem)dgdCloudFiles.SelectedItem).id;
                fileName = dgdCloudFiles.SelectedItem.ToString();

                switch (window)
                {
                    case eWindow.Apartment:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveApartmentsToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                    case eWindow.Monitor:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveMonitorsToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                    case eWindow.VideoSW2:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveVideoSW2ToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                    case eWindow.IO_60:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveIO60sToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                    case eWindow.Panel:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SavePanelToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                    case eWindow.Umpro:
                        saved = await win.AskUserToReplace(fileName);
                        if (saved)
                        {
                            win.SaveUMPROsToCloud(fileName, fileId, true, true);                            
                        }
                        break;
                }
            }
            else
            {
                fileName = "";
                switch (window)
                {
                    case eWindow.Apartment:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveApartmentsToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                // Looks up the existing file by name in the current folder so its
                                // content is replaced rather than a second file with the same name
                                // being added.
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SaveApartmentsToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                    case eWindow.Monitor:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveMonitorsToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SaveMonitorsToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                    case eWindow.VideoSW2:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveVideoSW2ToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SaveVideoSW2ToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                    case eWindow.IO_60:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveIO60sToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SaveIO60sToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                    case eWindow.Panel:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SavePanelToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SavePanelToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                    case eWindow.Umpro:
                        fileName = txtFilter.Text;
                        if (!fileName.EndsWith(".xml"))
                        {
                            fileName += ".xml";
                        }

                        if (CheckFileName(fileName))
                        {
                            win.SaveUMPROsToCloud(fileName, folderId, false, true);                            
                        }
                        else
                        {
                            saved = await win.AskUserToReplace(fileName);
                            if (saved)
                            {
                                string fileNameId = GDriveController.FindFileInFolder(fileName, folderId);

                                win.SaveUMPROsToCloud(fileName, fileNameId, true, true);                                
                            }
                        }
                        break;
                }
            }

            // Runs on the UI thread, so the relist blocks it until the file list is returned.
            if (saved)
            {
                ListFilesViewGDrive(folderId);
            }
        }

        #endregion GDrive

        #endregion Dropbox

        /// <summary>
        /// Returns true when no grid row's text equals the name, meaning the name is free. Equals
        /// is ordinal and case-sensitive, so "Flat.xml" and "flat.xml" count as different.
        /// Enumerating Items walks the grid's view, so rows hidden by the current filter are not
        /// checked.
        /// </summary>
        private bool CheckFileName(string fileName)
        {
            foreach (var item in dgdCloudFiles.Items)
            {
                if (item.ToString().Equals(fileName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The Google Drive load runs synchronously and finishes before Close. LoadFromDropboxAsync
        /// is async void, so Close runs as soon as that method reaches its first pending await.
        /// </summary>
        private void btnLoadFromCloud_Click(object sender, RoutedEventArgs e)
        {
            if (gDrive)
            {
                LoadFromGDrive();
            }
            else
            {
                LoadFromDropboxAsync();
            }

            Close();
        }

        #region Dropbox

        /// <summary>
        /// Downloads the selected row by its display name into the shared temp.xml, then calls the
        /// main window's load method for the section. The Dropbox client is fetched from the
        /// controller before the download.
        /// </summary>
        private async void LoadFromDropboxAsync()
        {
            string fileName = dgdCloudFiles.SelectedItem.ToString();

            dbxController.GetDropboxClient();

            string localPath = folderPath + "temp.xml";

            await dbxController.Download(dbxController.dbxClient, "", fileName, localPath);

            MainWindow win = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            switch (window)
            {
                case eWindow.Apartment:
                    win.LoadApartmentsFromCloud();
                    break;
                case eWindow.Monitor:
                    win.LoadMonitorsFromCloud();
                    break;
                case eWindow.VideoSW2:
                    win.LoadVideoSW2FromCloud();
                    break;
                case eWindow.IO_60:
                    win.LoadIO60sFromCloud();
                    break;
                case eWindow.Panel:
                    win.LoadPanelFromCloud();
                    break;                    
            }
        }

        #region GDrive

        /// <summary>
        /// Downloads by file id rather than by name into the same temp.xml, then calls the
        /// section's load method on the main window.
        /// </summary>
        private void LoadFromGDrive()
        {
            string fileId = ((CloudItem)dgdCloudFiles.SelectedItem).id;
            string localPath = folderPath + "temp.xml";

            GDriveController.DownloadFromGDrive(fileId, localPath);

            MainWindow win = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            switch (window)
            {
                case eWindow.Apartment:
                    win.LoadApartmentsFromCloud();
                    break;
                case eWindow.Monitor:
                    win.LoadMonitorsFromCloud();
                    break;
                case eWindow.VideoSW2:
                    win.LoadVideoSW2FromCloud();
                    break;
                case eWindow.IO_60:
                    win.LoadIO60sFromCloud();
                    break;
                case eWindow.Panel:
                    win.LoadPanelFromCloud();
                    break;
                case eWindow.Umpro:
                    win.LoadUMPROsFromCloud();
                    break;
            }
        }

        #endregion GDrive

        #endregion Dropbox

        /// <summary>
        /// Shows only rows whose name contains the current text, using an ordinal, case-sensitive
        /// Contains. Empty text matches every row because every string contains "". The lambda
        /// captures the text at the moment of the change, and each change replaces the previous
        /// filter.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = txtFilter.Text;

            dgdCloudFiles.Items.Filter = o =>
            {                
                if (((CloudItem)o).name.Contains(text))
                {
                    return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Only the Dropbox path creates a controller, so Kill is skipped on Google Drive, where
        /// the field is null.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!gDrive)
            {
                dbxController.Kill();
            }
        }

        /// <summary>
        /// Google Drive deletes by file id and Dropbox by name, matching how each backend addresses
        /// files. The grid is relisted afterwards; the Dropbox refresh is not awaited.
        /// </summary>
        private async void btnDeleteFromCloud_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (dgdCloudFiles.SelectedItem != null)
            {
                CloudItem item = (CloudItem)dgdCloudFiles.SelectedItem;
                MainWindow win = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (gDrive)
                {
                    await win.DeleteFileFromCloud(item.id, true);
                    ListFilesViewGDrive(folderId);
                }
                else
                {
                    await win.DeleteFileFromCloud(item.name, false);
                    CheckFolderDropboxAsync();
                }
            }
        }

        /// <summary>
        /// A double-click on a folder remembers it in gdrive.ini in the "FolderID=&lt;id&gt;" form
        /// that CheckFolderGDrive parses on the next open, shows its name, lists its files and
        /// enables saving. A double-click on an XML file loads it without closing the window.
        /// </summary>
        private void dgdCloudFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CloudItem item = (CloudItem)dgdCloudFiles.SelectedItem;
            if (item == null)
            {
                return;
            }

            if (item.type == "application/vnd.google-apps.folder")
            {
                // Overwrites the whole ini file, so only one folder is ever remembered.
                folderId = item.id;
                string newFolderId = "FolderID=" + folderId;
                File.WriteAllText(folderPath + "gdrive.ini", newFolderId);

                lblFolderId.Content = item.name;
                ListFilesViewGDrive(folderId);
                foundFolderId = true;
                btnSaveToCloud.IsEnabled = true;

                // foundFolderId was set to true just above, so this block always chooses the
                // "Choose" label. Invoke runs synchronously because this handler is already on the
                // UI thread.
                Dispatcher.Invoke(() =>
                {
                    btnFolderManage.Visibility = Visibility.Visible;
                    if (foundFolderId)
                    {
                        btnFolderManage.Content = this.Resources["btnFolderManageChoose"].ToString();
                    }
                    else
                    {
                        btnFolderManage.Content = this.Resources["btnFolderManageAdd"].ToString();
                    }
                });
            }
            else if (item.type == "text/xml")
            {
                LoadFromGDrive();
            }
        }

        /// <summary>
        /// Folder rows disable only saving. XML rows enable all three actions, and on Dropbox any
        /// other type enables them too, while on Google Drive other types change nothing. With no
        /// selection, load and delete are disabled but save keeps its state, so saving under a
        /// typed name stays possible.
        /// </summary>
        private void dgdCloudFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CloudItem item = (CloudItem)dgdCloudFiles.SelectedItem;

            if (item != null)
            {
                if (item.type == "application/vnd.google-apps.folder")
                {
                    btnSaveToCloud.IsEnabled = false;
                }
                else if (item.type == "text/xml")
                {
                    btnSaveToCloud.IsEnabled = true;
                    btnLoadFromCloud.IsEnabled = true;
                    btnDeleteFromCloud.IsEnabled = true;
                }
                else if (!gDrive)
                {
                    btnSaveToCloud.IsEnabled = true;
                    btnLoadFromCloud.IsEnabled = true;
                    btnDeleteFromCloud.IsEnabled = true;
                }
            }
            else
            {
                btnLoadFromCloud.IsEnabled = false;
                btnDeleteFromCloud.IsEnabled = false;
            }
        }

        /// <summary>
        /// When a folder is chosen, the click returns to the folder list and relabels the button
        /// "Add", because foundFolderId has just been cleared. gdrive.ini is left as it is, so the
        /// old folder is still remembered on the next open. Otherwise the click creates a folder
        /// named after the filter text and relists; empty text does nothing.
        /// </summary>
        private void btnFolderManage_Click(object sender, RoutedEventArgs e)
        {
            if (foundFolderId)
            {
                ListFoldersViewGDrive();
                foundFolderId = false;

                Dispatcher.Invoke(() =>
                {
                    btnFolderManage.Visibility = Visibility.Visible;
                    if (foundFolderId)
                    {
                        btnFolderManage.Content = this.Resources["btnFolderManageChoose"].ToString();
                    }
                    else
                    {
                        btnFolderManage.Content = this.Resources["btnFolderManageAdd"].ToString();
                    }
                });
            }
            else
            {
                if (txtFilter.Text != "")
                {
                    GDriveController.CreateFolderInGDrive(txtFilter.Text);
                    ListFoldersViewGDrive();
                }
            }
        }
    }
}
