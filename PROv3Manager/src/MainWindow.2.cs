/*
 * Main application window that loads theme, colour and language resources, checks for a newer
 * installer of itself, offers firmware updates for detected devices, binds a selected panel to its
 * editing pages, and confirms before closing. A one-shot timer starts the installer check on a
 * worker thread; the result flows from the downloaded description file through a version
 * comparison to an optional download, checksum match and msiexec launch. Firmware checks run per
 * distinct device type and share the foundNewFirmware flag and the firmwareMd5 map with the
 * download step. The acceptUpdate flag links the installer launch to the closing handler so it
 * skips the exit prompt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

using HardwareCommunicator;
using PROv3Libraries;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace PROv3Manager
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        # region variables

        /// <summary>
        /// Communicator used for sending to devices; on exit its tunnel is closed through the
        /// communicator if still open, then it is disposed.
        /// </summary>
        private HardwareCommunicatorClass hwSender = new HardwareCommunicatorClass();
        /// <summary>
        /// Separate communicator built by CreateChecker; the constructor calls EnableDeviceChecking
        /// on it, and it is disposed on exit alongside hwSender.
        /// </summary>
        private HardwareCommunicatorClass hwChecker = HardwareCommunicatorClass.CreateChecker();
        /// <summary>
        /// Shared communication object; its UsbType and programmer-inserted flags drive
        /// CheckProgrammerName, and SetLanguageDictionary tells it whether German is active.
        /// </summary>
        private CommunicationClass communicator = new PROv3Libraries.CommunicationClass();


        private MahApps.Metro.Controls.Dialogs.ProgressDialogController ProgressAlert;
        /// <summary>
        /// Started in the constructor with a 300 ms interval.
        /// </summary>
        private DispatcherTimer usbCheckingTimer = new DispatcherTimer();
        /// <summary>
        /// Given a 20 second interval in the constructor but not started there.
        /// </summary>
        private DispatcherTimer tmrRefreshConnectedDevice = new DispatcherTimer();
        /// <summary>
        /// One-shot: its tick handler stops it after the first tick, so the installer check runs
        /// once, shortly after startup.
        /// </summary>
        private DispatcherTimer tmrCheckProgramUpdate = new DispatcherTimer();
        public ushort pass;

        /// <summary>
        /// Backing list bound as ItemsSource of the apartments grid in the constructor.
        /// </summary>
        private List<ApartmentEntry> _apartmentList = new List<ApartmentEntry>();
        private List<MonitorEntry> _monitorEntrys = new List<MonitorEntry>();
        private List<VideoSW2Entry> _videoSw2Entrys = new List<VideoSW2Entry>();
        private List<IO60Entry> _io60Entry = new List<IO60Entry>();

        private List<PROv3Libraries.PanelEntry> _panelEntrys = new List<PROv3Libraries.PanelEntry>();
        private List<PROv3Libraries.umproEntry> _umproEntrys = new List<PROv3Libraries.umproEntry>();
        private List<PROv3Libraries.XPro800Entry> _xpro800Entrys = new List<PROv3Libraries.XPro800Entry>(); 

        /// <summary>
        /// Devices offered for firmware updates; bound to the software page grid, and its distinct
        /// device types decide which firmware descriptions CheckFirmwareUpdate downloads.
        /// </summary>
        private List<ProV3DeviceClass> _devicesForFirmwareUpdateList = new List<ProV3DeviceClass>();
        private List<ProV3Mpro7Class> _monitorList = new List<ProV3Mpro7Class>();
        private List<ProV3VideoSw2Mini> _videoSw2List = new List<ProV3VideoSw2Mini>();
        private List<ProV3IoMiniClass> _io60List = new List<ProV3IoMiniClass>();
        private List<ProV3PanelClass> _panelList = new List<ProV3PanelClass>();
        private List<ProV3UMpro4Class> _umproList = new List<ProV3UMpro4Class>();
        private List<ProV3PanelZSClass> _panelZSList = new List<ProV3PanelZSClass>();
        private List<ProV3xPro800Class> _xpro800List = new List<ProV3xPro800Class>();
        private List<ProV3MultigateClass> _multigateList = new List<ProV3MultigateClass>();
        private List<ProV3ModuloClass> _moduloList = new List<ProV3ModuloClass>();
        private List<ProV3DeviceClass> _detectedDevices = new List<ProV3DeviceClass>();

        /// <summary>
        /// Objects currently being edited; _panelToEdit is the DataContext of the three panel pages
        /// and is replaced by GetPanelInterface.
        /// </summary>
        private ApartmentEntry _apartmentToEdit = new ApartmentEntry();
        private ProV3PanelClass _panelToEdit = new ProV3PanelClass();
        private ProV3Mpro7Class _monitorToEdit = new ProV3Mpro7Class();
        private ProV3IoMiniClass _ioMiniToEdit = new ProV3IoMiniClass();
        private ProV3VideoSw2Mini _videoSw2MiniToEdit = new ProV3VideoSw2Mini();
        private ProV3UMpro4Class _umproToEdit = new ProV3UMpro4Class();
        private ProV3PanelZSClass _panelZSToEdit = new ProV3PanelZSClass();
        private ProV3xPro800Class _xpro800ToEdit = new ProV3xPro800Class();
        private ProV3MultigateClass _multigateToEdit = new ProV3MultigateClass();
        private ProV3ModuloClass _moduloToEdit = new ProV3ModuloClass();

        public bool _lastProUsbStatus = false;
        public bool _lastCdnUsbStatus = false;

        public bool _lastProUsbSTStatus = false;
        /// <summary>
        /// Firmware version text of the ST programmer, starting empty.
        /// </summary>
        private string proUsbStFrimwareVersion = "";

        /// <summary>
        /// Receives the downloaded and checksum-matched firmware image through OpenFile before it
        /// is sent.
        /// </summary>
        private FirmwareClass firmwareUpdater = new FirmwareClass();

        /// <summary>
        /// Per-user application data folder ending in a backslash, so file names are appended
        /// directly; the constructor creates it and downloads are stored in it.
        /// </summary>
        private string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SELVEDEX\\PRO3Manager\\";

        /// <summary>
        /// Set by InstallPackage just before the window closes, so the closing handler quits
        /// without asking.
        /// </summary>
        private bool acceptUpdate = false;

        /// <summary>
        /// Expected firmware checksum keyed by the local download path without extension, e.g.
        /// folderPath + "X" for a device file named X; written by DeserializeFirmwareXml and read
        /// by UpdateNewFirmware with the same key.
        /// </summary>
        private Dictionary<string, string> firmwareMd5 = new Dictionary<string, string>();

        /// <summary>
        /// Result of the installer check: needUpdate when the published version is higher, updated
        /// when equal or lower, errorUpdating when the download or parse throws.
        /// </summary>
        enum eUpdateStatus { updated, needUpdate, errorUpdating }

        /// <summary>
        /// Resource key of the text describing which programmer is attached, looked up in Resources
        /// by SetLanguageDictionary. With a PRO USB link the ST status wins over the plain PRO
        /// flag; otherwise only the CDN flag is checked, and both branches fall back to
        /// "NoProgrammer".
        /// </summary>
        private string CheckProgrammerName
        {
            get
            {
                if (communicator.UsbType == CommunicationClass.eUsbType.ProUsb)
                {

                    if (_lastProUsbSTStatus)
                    {
                        return "progProUsbSTInstalled";
                    }
                    else if (communicator.proProgrammerInserted)
                    {
                        return "progProUsbInstalled";
                    }
                    else
                    {
                        return "NoProgrammer";
                    }
                }
                else
                {
                    if (communicator.cdnProgrammerInserted)
                    {
                        return "progCdnInserted";
                    }
                    else
                    {
                        return "NoProgrammer";
                    }
                }
            }
        }

        public Boolean isPanelConnected = false;
        public Boolean isMonitorConnected = false;
        public Boolean isIO60Connected = false;
        public Boolean isVideoSWConnected = false;
        public Boolean isUmproConnected = false;
        public Boolean isxpro800Connected = false;
        public Boolean isMultigateConnected = false;
        public Boolean isPanelZSConnected = false;
        public Boolean isModuloConnected = false;

        public Boolean timerBlock = false;
        /// <summary>
        /// Interface flag held only as private state here.
        /// </summary>
        private Boolean _isXpro800Interface = false;

        /// <summary>
        /// Cleared at the start of CheckFirmwareUpdate and set by DeserializeFirmwareXml when any
        /// device of a checked type has an older version than the published one.
        /// </summary>
        private bool foundNewFirmware = false;
        private string insideUnitsTopBarContent = "";
        #endregion

        #region Interfaces

        /// <summary>
        /// Page controls created once with the window; the constructor and SetLanguageDictionary
        /// reach into their grids and labels, so they must exist before either runs.
        /// </summary>
        public Dashboard dashboard = new Dashboard();
        public Apartments apartments = new Apartments();
        public Panels panels = new Panels();
        public Software software = new Software();
        public Devices devices = new Devices();
        public VideoSW2Mini videoSW2 = new VideoSW2Mini();
        public Pro_IO proIO = new Pro_IO();
        public InsideUnits insideUnits = new InsideUnits();
        public Multigate multigate = new Multigate();
        #endregion

        #region -=[Startup]=-
        /// <summary>
        /// Builds the window in a set order: theme and colours are merged, then the thread culture
        /// is set and the language dictionary merged, all before InitializeComponent. Because
        /// SetLanguageDictionary runs before InitializeComponent, lblTopBarTitle is still null
        /// there, which its null checks allow for. Afterwards the title gets the assembly version,
        /// device checking and timers start, the data folder is made, and the dashboard page is
        /// shown.
        /// </summary>
        public MainWindow()
        {
            ResourceDictionary themeDictionary = new ResourceDictionary();
            // Theme and colour sources come from user settings as absolute pack URIs; an invalid
            // string throws here and stops the window from being built.
            themeDictionary.Source = new Uri(Properties.Settings.Default.Theme, UriKind.Absolute);
            Resources.MergedDictionaries.Add(themeDictionary);

            ResourceDictionary colorsDictionary = new ResourceDictionary();
            colorsDictionary.Source = new Uri(Properties.Settings.Default.Colors, UriKind.Absolute);
            Resources.MergedDictionaries.Add(colorsDictionary);

            // Both cultures are set from the saved setting so SetLanguageDictionary picks the
            // matching dictionary by CurrentCulture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(Properties.Settings.Default.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.Culture);
            SetLanguageDictionary();

            // The three panel pages share one DataContext, the default empty panel, until
            // GetPanelInterface replaces it.
            panels.panelsettings.DataContext = _panelToEdit;
            panels.panelkeyboard.DataContext = _panelToEdit;
            panels.panelAdministration.DataContext = _panelToEdit;

            apartments.apartmentslist.dgdApartments.ItemsSource = _apartmentList;
            software.dgdDevicesForUpdate.ItemsSource = _devicesForFirmwareUpdateList;

            InitializeComponent();

            Version programVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Title = (string)Resources["Title"] + " " + programVersion.Major.ToString() + "." + programVersion.Minor.ToString();

            hwChecker.EnableDeviceChecking();

            usbCheckingTimer.Tick += new EventHandler(usbCheckingTimer_Tick);
            usbCheckingTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            usbCheckingTimer.Start();

            tmrRefreshConnectedDevice.Tick += new EventHandler(tmrRefreshConnectedDevice_Tick);
            // Interval only; this timer is not started in the constructor.
            tmrRefreshConnectedDevice.Interval = new TimeSpan(0, 0, 20);

            // Created before any download, since all temporary and firmware files are written into
            // this folder.
            makeAppDirectory(folderPath);

            tmrCheckProgramUpdate.Tick += new EventHandler(tmrCheckProgramUpdate_Tick);
            tmrCheckProgramUpdate.Interval = new TimeSpan(0, 0, 0, 0, 300);
            tmrCheckProgramUpdate.Start();

            ChangePage("dashboard");
        }

        /// <summary>
        /// Creates the folder, including missing parents, when it does not exist yet.
        /// </summary>
        private void makeAppDirectory(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Runs the installer check on a thread-pool thread so the network download does not block
        /// the UI, then stops the timer so the check happens once.
        /// </summary>
        private void tmrCheckProgramUpdate_Tick(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                CheckIsUpdateAvailbleAsync(false);
            });
            tmrCheckProgramUpdate.Stop();
        }
        #endregion

        #region -=[Update]=-

        /// <summary>
        /// Despite its name this runs synchronously on the calling thread: it downloads and
        /// compares the version through DeserializeElement, then marshals to the UI thread for
        /// dialogs. With about set, owned windows are hidden (the About window closed) while
        /// messages show, then made visible again. The up-to-date message appears only when about
        /// is true; the error message appears in both modes.
        /// </summary>
        public void CheckIsUpdateAvailbleAsync(bool about)
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            eUpdateStatus updateStatus = DeserializeElement(v);

            // Invoke is needed because the method is normally entered from a Task.Run worker and
            // dialogs and owned windows belong to the UI thread.
            Dispatcher.Invoke(() =>
            {
                if(about)
                {
                    foreach (Window window in this.OwnedWindows)
                    {
                        // Compares the runtime type name, so only a window whose class is named
                        // exactly About is closed; every other owned window is only hidden.
                        if(window.GetType().Name == "About")
                        {
                            window.Close();
                        }
                        else
                        {
                            window.Visibility = Visibility.Hidden;
                        }                        
                    }
                }

                if(updateStatus == eUpdateStatus.updated)
                {
                    if (about) DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleUpToDate"], (string)Resources["msgUpToDate"]);
                }
                if(updateStatus == eUpdateStatus.errorUpdating)
                {
                    DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleUpdateError"], (string)Resources["msgUpdateError"]);
                }

                if (about)
                {
                    foreach (Window window in this.OwnedWindows)
                    {
                        window.Visibility = Visibility.Visible;
                    }
                }
            });
        }

        /// <summary>
        /// Asks the user on the UI thread whether to install the newer program version; on
        /// confirmation downloads the installer to temp.msi in the data folder, hashes it, and runs
        /// it only when the hash matches the published value. The v argument is not used in the
        /// body.
        /// </summary>
        private async Task DownloadInstaller(Version v, String md5, String path)
        {
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (string)Resources["btnInputOk"],
                NegativeButtonText = (string)Resources["btnCancel"],
                AnimateShow = true,
                AnimateHide = false
            };

            // Called from DeserializeElement on a worker thread, so the dialog and download are
            // dispatched to the UI thread.
            Dispatcher.Invoke(async () =>
            {
                MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleProgramUpdate"], (string)Resources["msgProgramUpdate"], MessageDialogStyle.AffirmativeAndNegative, mySettings);

                if (result == MessageDialogResult.Affirmative)
                {
                    string filename = this.folderPath + "temp.msi";
                    WebClient client = new WebClient();

                    client.DownloadFile(path, filename);

                    MD5 md5Hash = new MD5CryptoServiceProvider();
                    FileStream file = new FileStream(filename, FileMode.Open);
                    byte[] retval = md5Hash.ComputeHash(file);
                    StringBuilder sb = new StringBuilder();

                    // Builds a lowercase hex string, two digits per byte, e.g. bytes 0x0A 0xFF
                    // give "0aff".
                    for (int i = 0; i < retval.Length; i++)
                    {
                        sb.Append(retval[i].ToString("x2"));
                    }

                    file.Close();

                    // Ordinal, case-sensitive comparison with the published checksum; on a
                    // mismatch nothing is installed and no message is shown.
                    if (sb.ToString().Equals(md5))
                    {
                        InstallPackage(filename);
                    }
                }
            });
        }

        /// <summary>
        /// Sets acceptUpdate first so the Close call at the end triggers no exit prompt, then
        /// starts msiexec with /i on the downloaded file and TARGETDIR from GetTargetDir, e.g. /i
        /// "C:\...\temp.msi" TARGETDIR="C:\Program Files\...". Any exception while starting the
        /// process is swallowed and the window stays open.
        /// </summary>
        private void InstallPackage(string filename)
        {
            acceptUpdate = true;

            try
            {
                Process msi = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.WindowStyle = ProcessWindowStyle.Hidden;

                info.FileName = @"msiexec";
                string target = GetTargetDir();

                // The target is quoted; if GetTargetDir returned null it concatenates as an empty
                // string, giving TARGETDIR="".
                info.Arguments = " /i \"" + filename +  "\" TARGETDIR=\"" + target + "\"";

                msi.StartInfo = info;                
                msi.Start();

                // The installer runs as a separate process, so closing the window does not stop
                // it.
                Close();
            }
            catch { }
        }

        /// <summary>
        /// Reads InstallationPath from the current user's hive first and falls back to the local
        /// machine hive when that is missing or empty; the result can still be null when neither
        /// holds it.
        /// </summary>
        private string GetTargetDir()
        {
            string installationPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\SELVEDEX\SELVEDEX PRO 3 Manager", "InstallationPath", null);
            if (installationPath == "" || installationPath == null)
            {
                installationPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SELVEDEX\SELVEDEX PRO 3 Manager", "InstallationPath", null);
            }
            return installationPath;
        }

        /// <summary>
        /// Downloads the program description file to temp.xml, reads version, installer link and
        /// checksum, and compares the version with the running assembly. Two layouts are accepted:
        /// the UpdateData schema, taking the first Revision's Software entry, and a fallback plain
        /// element whose first three child nodes hold version, link and checksum in that order. Any
        /// exception in download, parsing or version conversion yields errorUpdating.
        /// </summary>
        private eUpdateStatus DeserializeElement(Version version)
        {
            try
            {
                string filePath = "https://update.vendor.example/Install_files/PRO3Manager/description.xml";
                string localFilePath = this.folderPath + "temp.xml";
                WebClient client = new WebClient();

                client.DownloadFile(filePath, localFilePath);

                string path = "";
                string v = "";
                string md5 = "";

                // The fallback serializer is built up front so the catch branch can reuse it on a
                // fresh stream.
                XmlSerializer oldSerializer = new XmlSerializer(typeof(XmlElement));
                XmlSerializer serializer = new XmlSerializer(typeof(UpdateData));

                FileStream reader = new FileStream(localFilePath, FileMode.Open);
                try
                {
                    UpdateData firmware = (UpdateData)serializer.Deserialize(reader);
                    v = firmware.Revision[0].Software.Version;
                    path = firmware.Revision[0].Software.File;
                    md5 = firmware.Revision[0].Software.MD5;
                }
                catch
                {
                    // The first Deserialize call consumed the stream, so it is closed and reopened
                    // from the start before the fallback parse.
                    reader.Close();
                    reader = new FileStream(localFilePath, FileMode.Open);
                    XmlElement description = (XmlElement)oldSerializer.Deserialize(reader);
                    
                    v = description.ChildNodes[0].FirstChild.Value;
                    path = description.ChildNodes[1].FirstChild.Value;
                    md5 = description.ChildNodes[2].FirstChild.Value;
                }                
                
                // Throws on a malformed version string, which the outer catch turns into
                // errorUpdating.
                Version v2 = new Version(v);

                reader.Close();

                if (version < v2)
                {
                    DownloadInstaller(v2, md5, path);
                    return eUpdateStatus.needUpdate;
                }
                else if (version == v2)
                {
                    return eUpdateStatus.updated;
                }
                else
                {
                    return eUpdateStatus.updated;
                }
            }
            catch
            {
                return eUpdateStatus.errorUpdating;
            }
        }
        #endregion

        #region -=[FirmwareCheckFunction]=-
        /// <summary>
        /// Collects the distinct device types in the update list, runs one description check per
        /// type, and shows the "devices are updated" message when none of them found an older
        /// device. A type whose description cannot be downloaded just contributes nothing, so it
        /// also ends in that message.
        /// </summary>
        public void CheckFirmwareUpdate()
        {
            foundNewFirmware = false;
            // De-duplicating by type means each description file is downloaded once even when many
            // devices share a type.
            List<ProV3DeviceClass.eDevType> deviceType = new List<ProV3DeviceClass.eDevType>();
            foreach (ProV3DeviceClass devices in _devicesForFirmwareUpdateList)
            {
                if (!deviceType.Contains(devices.DevType))
                    deviceType.Add(devices.DevType);
            }

            foreach (var type in deviceType)
            {
                DeserializeFirmwareXml(type);
            }

            if (!foundNewFirmware)
            {
                DialogManager.ShowMessageAsync(this, (string)Resources["msgDevicesAreUpdatedTitle"], (string)Resources["msgDevicesAreUpdated"]);
            }
        }

        #region -=[Check Firmwares]=-
        /// <summary>
        /// Builds the description link from GetLinkPath plus GetFileName plus ".xml" and saves it
        /// under the same file name in the data folder. It parses the first Revision's Firmware
        /// entry, or the three-child fallback layout, and compares the published version with every
        /// device of this type. The first older device sets both flags and stops the scan; then the
        /// checksum is stored and the user is prompted through UpdateNewFirmware.
        /// </summary>
        private void DeserializeFirmwareXml(ProV3DeviceClass.eDevType devType)
        {
            string filePath = ProV3DeviceClass.GetLinkPath(devType);
            string devFileName = ProV3DeviceClass.GetFileName(devType);
            string devName = ProV3DeviceClass.GetDevName(devType);

            string devType2 = ".xml";

            try
            {
                WebClient client = new WebClient();
                client.DownloadFile(filePath + devFileName + devType2, this.folderPath + devFileName + devType2);
            }
            catch
            {
                // A failed download ends the check for this type silently, leaving
                // foundNewFirmware unchanged.
                return;
            }

            XmlSerializer oldSerializer = new XmlSerializer(typeof(XmlElement));
            XmlSerializer serializer = new XmlSerializer(typeof(UpdateData));

            FileStream reader = new FileStream(folderPath + devFileName + devType2, FileMode.Open);
            string newVersion = "";
            string newPath = "";
            string md5 = "";
            try
            {
                UpdateData firmware = (UpdateData)serializer.Deserialize(reader);
                newVersion = firmware.Revision[0].Firmware.Version;
                newPath = firmware.Revision[0].Firmware.File;
                md5 = firmware.Revision[0].Firmware.MD5;
            }
            catch
            {
                // Same reopen-and-fallback sequence as in DeserializeElement; here a failure in
                // the fallback parse is not caught inside this method.
                reader.Close();
                reader = new FileStream(folderPath + devFileName + devType2, FileMode.Open);
                XmlElement description = (XmlElement)oldSerializer.Deserialize(reader);
                newVersion = description.ChildNodes[0].FirstChild.Value;
                newPath = description.ChildNodes[1].FirstChild.Value;
                md5 = description.ChildNodes[2].FirstChild.Value;
            }

            reader.Close();

            Version newVersionAsVersion = new Version(newVersion);
            Boolean versionChanged = false;

            foreach (ProV3DeviceClass dev in _devicesForFirmwareUpdateList)
            {
                // Each device's SoftVerString is parsed for the comparison, e.g. "3.0.5" < "3.0.8"
                // marks an update; a device string that is not a valid version throws here.
                if ((dev.DevType == devType) && new Version(dev.SoftVerString) < newVersionAsVersion)
                {
                    versionChanged = true;
                    foundNewFirmware = true;
                    break;
                }
            }
            

            if (versionChanged)
            {
                // Keyed by the path without extension; UpdateNewFirmware adds ".bin" for the file
                // itself but looks the checksum up with this same key.
                firmwareMd5[folderPath + devFileName] = md5;
                // Not awaited, so this method returns while the confirmation dialog is still open.
                UpdateNewFirmware(newVersion, devName, newPath, folderPath + devFileName);
            }
        }

        /// <summary>
        /// Returns the file's MD5 as lowercase hex, two digits per byte; the file is opened
        /// read-only and closed when hashing ends.
        /// </summary>
        private static string ComputeFileMd5(string fileName)
        {
            using (MD5 md5Hash = MD5.Create())
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] hash = md5Hash.ComputeHash(file);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prompts with the device name and new version; on confirmation downloads the image to
        /// filePath + ".bin" and checks it against the checksum stored for filePath. Only a
        /// matching image is opened in firmwareUpdater and sent with progress; a download error, a
        /// missing or null checksum, or a mismatch ends the method without a message.
        /// </summary>
        private async Task UpdateNewFirmware(string _version, string devName, string path, string filePath)
        {
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (string)Resources["btnInputOk"],
                NegativeButtonText = (string)Resources["btnCancel"],
                AnimateShow = true,
                AnimateHide = false
            };

            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, (string)this.Resources["msgTitleDeviceUpdate"], (string)this.Resources["msgDeviceUpdate1"] + " " + devName + ". " + (string)this.Resources["msgDeviceUpdate2"] + " " + _version + "?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
            if (result == MessageDialogResult.Affirmative)
            {
                string type = ".bin";
                string wholename = filePath + type;

                try
                {
                    WebClient client = new WebClient();
                    client.DownloadFile(path, wholename);

                    string expectedMd5;
                    // The stored checksum is trimmed and compared case-insensitively, so
                    // surrounding whitespace or uppercase hex in the description still matches.
                    if (!firmwareMd5.TryGetValue(filePath, out expectedMd5) || expectedMd5 == null ||
                        !ComputeFileMd5(wholename).Equals(expectedMd5.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                catch
                {
                    return;
                }

                firmwareUpdater.OpenFile(wholename);

                // Sending starts only after OpenFile has loaded the verified image.
                await SendFirmwareWithProgress();
            }

        }

        #endregion
        #endregion    

        #region -=[Exit from Program]=-
        /// <summary>
        /// Cancels the close up front because the handler is async: after an await, setting
        /// e.Cancel has no effect, so the window would already be gone. Closing is then finished
        /// explicitly with Application.Current.Shutdown once quit is true, either from acceptUpdate
        /// or from the user confirming the dialog.
        /// </summary>
        private async void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Boolean quit = false;

            // quit is still false here, so e.Cancel is always set to true.
            e.Cancel = !quit;
            if (acceptUpdate)
            {
                quit = true;
            }
            else
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = (string)Resources["btnQuit"],
                    NegativeButtonText = (string)Resources["btnCancel"],
                    AnimateShow = true,
                    AnimateHide = false
                };
                quit = await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleExit"], (string)Resources["msgMessageExit"], MessageDialogStyle.AffirmativeAndNegative, mySettings) == MessageDialogResult.Affirmative;
            }
            

            if (quit)
            {
                // The tunnel is closed before the communicators are disposed, since CloseTunnel
                // uses hwSender.
                if (hwSender.tunnelOpened) communicator.CloseTunnel(ref hwSender);

                hwSender.Dispose();
                hwChecker.Dispose();

                communicator.Dispose();
                Application.Current.Shutdown();
            }
        }
        #endregion

        #region -=[Localization]=-
        /// <summary>
        /// Chooses the language dictionary from the thread's current culture (pl-PL, en-US, de-DE;
        /// any other culture falls back to Polish) and tells the communicator whether German is
        /// active. The new dictionary is added after earlier ones, and WPF looks up merged
        /// dictionaries last-added first, so its strings override previous ones. Grid headers and
        /// some labels are assigned by value, so each one is re-assigned here after the switch.
        /// </summary>
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();

            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                //!pl-PL
                case "pl-PL":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
                //!en-US
                case "en-US":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
                //!de-DE
                case "de-DE":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(true);
                    break;
                //!default
                default:
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
            }

            string topBarTitle = "";
            // Only resource keys are taken before the dictionary is added; their texts are looked
            // up afterwards so they come from the new language.
            if(lblTopBarTitle != null) topBarTitle = CheckTopBarTitle();
            string programmerName = "";
            programmerName = CheckProgrammerName;


            this.Resources.MergedDictionaries.Add(dict);

            if(lblTopBarTitle != null) lblTopBarTitle.Content = Resources[topBarTitle];

            // dashboard is a field initializer, so this works even when called from the
            // constructor before InitializeComponent.
            dashboard.lblProgrammer.Content = Resources[programmerName];
           
            // Column indexes follow the column order defined for each grid; changing a grid's
            // columns requires changing these indexes.
            apartments.apartmentslist.dgdApartments.Columns[0].Header = this.Resources["dgdApartmentsColumnNumber"];
            apartments.apartmentslist.dgdApartments.Columns[1].Header = this.Resources["dgdApartmentsColumnDescription"];
            apartments.apartmentslist.dgdApartments.Columns[2].Header = this.Resources["dgdApartmentsColumnCode"];
            apartments.apartmentslist.dgdApartments.Columns[3].Header = this.Resources["dgdApartmentsColumnOpenNotification"];

            software.dgdDevicesForUpdate.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            software.dgdDevicesForUpdate.Columns[1].Header = this.Resources["dgdDevicesForUpdateColumnType"];
            software.dgdDevicesForUpdate.Columns[2].Header = this.Resources["dgdDevicesForUpdateColumnVersion"];

            devices.dgdDevices.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            devices.dgdDevices.Columns[1].Header = this.Resources["dgdDevicesForUpdateColumnType"];

            insideUnits.dgdInsideUnits.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            insideUnits.dgdInsideUnits.Columns[1].Header = this.Resources["lblMonitorAddress"];
            insideUnits.dgdInsideUnits.Columns[2].Header = this.Resources["lblIntercomAddress"];
            insideUnits.dgdInsideUnits.Columns[3].Header = this.Resources["lblIntercomNew"];
            insideUnits.dgdInsideUnits.Columns[4].Header = this.Resources["dgdPanelUnlocked"];

            panels.dgdPanelContent.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            panels.dgdPanelContent.Columns[1].Header = this.Resources["dgdPanelUnlocked"];

            apartments.apartmentslist.dgdPanelContent.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            apartments.apartmentslist.dgdPanelContent.Columns[1].Header = this.Resources["dgdDevicesForUpdateColumnType"];
            apartments.apartmentslist.dgdPanelContent.Columns[2].Header = this.Resources["dgdPanelUnlocked"];

            proIO.dgdProIOs.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            proIO.dgdProIOs.Columns[1].Header = this.Resources["lblMonitorAddress"];
            proIO.dgdProIOs.Columns[2].Header = this.Resources["lblIntercomAddress"];
            proIO.dgdProIOs.Columns[3].Header = this.Resources["dgdPanelUnlocked"];

            videoSW2.dgdVideoSW2Mini.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            videoSW2.dgdVideoSW2Mini.Columns[1].Header = this.Resources["lblProIOGlobalAddr"];
            videoSW2.dgdVideoSW2Mini.Columns[2].Header = this.Resources["lblVideoSW2SwitchAddr"];
            videoSW2.dgdVideoSW2Mini.Columns[3].Header = this.Resources["dgdPanelUnlocked"];

            // The content's ToString includes its type name, so "Edit" detects the apartment
            // editing page; the save label then follows whether it is adding or updating.
            object temp = apartments.cntApartmentsContent.Content;
            if (temp.ToString().Contains("Edit"))
            {
                ApartmentsEdit apartEdit = (ApartmentsEdit)temp;

                if (apartEdit.isAddApartment) apartEdit.lblSaveApartment.Text = this.Resources["lblSaveApartmentAdd"].ToString();
                else apartEdit.lblSaveApartment.Text = this.Resources["lblSaveApartmentUpdate"].ToString();
            }

            // Refilled so keyboard grid texts also switch language.
            FillKeyboardGrid();
        }

        /// <summary>
        /// Makes the given panel the editing target, rebinding the three panel pages and setting
        /// the output type, password text, buttons and input controls from it. ZS panels are
        /// detected by exact type before the as cast; if the object is not a ProV3PanelClass,
        /// _panelToEdit becomes null and the property reads below throw.
        /// </summary>
        public void GetPanelInterface(object panel)
        {
            bool zsPanel = false;
            if (panel.GetType() == typeof(ProV3PanelZSClass)) zsPanel = true;
            _panelToEdit = panel as ProV3PanelClass;

            // Clearing the DataContext first forces the bindings to refresh even when the same
            // object is assigned again.
            panels.panelsettings.DataContext = null;
            panels.panelkeyboard.DataContext = null;
            panels.panelAdministration.DataContext = null;

            panels.panelsettings.DataContext = _panelToEdit;
            panels.panelkeyboard.DataContext = _panelToEdit;
            panels.panelAdministration.DataContext = _panelToEdit;

            // Exactly one output-type radio is checked: electrolock, relay, and any other lock
            // type maps to reverse.
            if (_panelToEdit.ElockType == ProV3PanelClass.eLockType._Electrolock)
                panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
            else if (ProV3PanelClass.eLockType._Relay == _panelToEdit.ElockType)
                panels.panelsettings.optOutputTypeRelay.IsChecked = true;
            else 
                panels.panelsettings.optOutputTypeReverse.IsChecked = true;

            // Formatted to four digits, e.g. 42 shows as "0042".
            panels.panelsettings.txtNewAdministratorPassword.Text = ((ProV3DeviceClass)_panelToEdit).Password.ToString("D4");

            // With the CDN programmer only panels stay reachable from the dashboard, so the
            // monitors button is switched off.
            if (_lastCdnUsbStatus)
            {
                dashboard.btnMonitors.IsEnabled = false;
                dashboard.btnPanels.IsEnabled = true;
            }

            apartments.btnReadCards.IsEnabled = true;
            apartments.btnReadAllCards.IsEnabled = true;
            panels.btnProgramPanel.IsEnabled = true;
            isPanelConnected = true;

            FillKeyboardGrid();

            dashboard.prgSettingsReaded.IsActive = false;
            dashboard.imgSettingsReaded.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
            dashboard.imgSettingsReaded.Visibility = Visibility.Visible;

            // Parse throws when SoftVerString is not a valid version string.
            Version readedFirmware = System.Version.Parse(((ProV3DeviceClass)_panelToEdit).SoftVerString);
            Version newFirmware = System.Version.Parse("3.0.8");

            // Panels below firmware 3.0.8 have the input type and ring address controls disabled;
            // ZS panels and multigate-type panels skip this check and always get them enabled.
            if (readedFirmware < newFirmware && !zsPanel && ((ProV3DeviceClass)_panelToEdit).DevType != ProV3DeviceClass.eDevType.Panel_MULTIGATE)
            {
                panels.panelsettings.InputType1.IsEnabled = false;
                panels.panelsettings.InputType2.IsEnabled = false;
                panels.panelsettings.updInputRingAddress.IsEnabled = false;
            }
            else
            {
                panels.panelsettings.InputType1.IsEnabled = true;
                panels.panelsettings.InputType2.IsEnabled = true;

                // InputType false selects the first input option and locks the ring address; true
                // selects the second and unlocks it.
                if (!_panelToEdit.InputType)
                {
                    panels.panelsettings.updInputRingAddress.IsEnabled = false;
                    panels.panelsettings.InputType1.IsChecked = true;
                }
                else
                {
                    panels.panelsettings.updInputRingAddress.IsEnabled = true;
                    panels.panelsettings.InputType2.IsChecked = true;
                }
            }
        }
        #endregion
    }

}
