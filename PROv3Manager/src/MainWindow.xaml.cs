using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using HardwareCommunicator;
using PROv3Libraries;

using System.Xml.Serialization;

namespace PROv3Manager
{
	public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
	{
		#region Variables and measurements
		public enum eUpdateStatus
		{
			updated = 0,
			needUpdate = 1,
			errorUpdating = 2
		}

		private string proUsbStFrimwareVersion = "";

		// plik modułu sprzętowego
		HardwareCommunicatorClass hwSender = new HardwareCommunicatorClass();
		HardwareCommunicatorClass hwChecker = HardwareCommunicatorClass.CreateChecker();

		CommunicationClass communicator = new CommunicationClass();

		public bool _lastProUsbStatus = false;
		public bool _lastCdnUsbStatus = false;
		public bool _lastProUsbSTStatus = false;
		public bool _lastDirectUsbStatus = false;
		DispatcherTimer usbCheckingTimer = new DispatcherTimer();
		DispatcherTimer tmrRefreshConnectedDevice = new DispatcherTimer();

		DispatcherTimer tmrCheckProgramUpdate = new DispatcherTimer();

		MahApps.Metro.Controls.Dialogs.ProgressDialogController ProgressAlert;

		// lista modułów znalezionych na mieszkanie
		List<ApartmentEntry> _apartmentList = new List<ApartmentEntry>();

		// listy urządzeń znalezionych na mieszkaniu
		List<MonitorEntry> _monitorEntrys = new List<MonitorEntry>();
		List<VideoSW2Entry> _videoSw2Entrys = new List<VideoSW2Entry>();
		List<IO60Entry> _io60Entry = new List<IO60Entry>();
		List<PanelEntry> _panelEntrys = new List<PanelEntry>();
		List<umproEntry> _umproEntrys = new List<umproEntry>();
		List<XPro800Entry> _xpro800Entrys = new List<XPro800Entry>();
		List<PanelZSEntry> _panelZSEntrys = new List<PanelZSEntry>();
		List<ModuloEntry> _moduloEntrys = new List<ModuloEntry>();
		List<MultigateEntry> _multigateEntrys = new List<MultigateEntry>();

		// list uogólniona wszystkich urzadzrn do aktualizacji
		List<ProV3DeviceClass> _devicesForFirmwareUpdateList = new List<ProV3DeviceClass>();

		// poszczególne listy z urządzeniami
		List<ProV3Mpro7Class> _monitorList = new List<ProV3Mpro7Class>();
		List<ProV3VideoSw2Mini> _videoSw2List = new List<ProV3VideoSw2Mini>();
		List<ProV3IoMiniClass> _io60List = new List<ProV3IoMiniClass>();
		List<ProV3PanelClass> _panelList = new List<ProV3PanelClass>();
		List<ProV3UMpro4Class> _umproList = new List<ProV3UMpro4Class>();
		List<ProV3PanelZSClass> _panelZSList = new List<ProV3PanelZSClass>();
		List<ProV3xPro800Class> _xpro800List = new List<ProV3xPro800Class>();
		List<ProV3MultigateClass> _multigateList = new List<ProV3MultigateClass>();
		List<ProV3ModuloClass> _moduloList = new List<ProV3ModuloClass>();

		List<ProV3DeviceClass> _detectedDevices = new List<ProV3DeviceClass>();


		// listy wszystkich znalezionych urządzeń danego typu
		public List<ProV3Mpro7Class> readedMonitorList = new List<ProV3Mpro7Class>();
		public List<ProV3VideoSw2Mini> readedVideoSw2List = new List<ProV3VideoSw2Mini>();
		public List<ProV3IoMiniClass> readedIo60List = new List<ProV3IoMiniClass>();
		public List<ProV3PanelClass> readedPanelList = new List<ProV3PanelClass>();
		public List<ProV3UMpro4Class> readedUmproList = new List<ProV3UMpro4Class>();
		public List<ProV3PanelZSClass> readedPanelZSList = new List<ProV3PanelZSClass>();
		public List<ProV3xPro800Class> readedXpro800List = new List<ProV3xPro800Class>();
		public List<ProV3MultigateClass> readedMultigateList = new List<ProV3MultigateClass>();
		public List<ProV3ModuloClass> readedModuloList = new List<ProV3ModuloClass>();

		// zmienne urządzeni do edycji
		ApartmentEntry _apartmentToEdit = new ApartmentEntry();
		ProV3PanelClass _panelToEdit = new ProV3PanelClass();
		ProV3Mpro7Class _monitorToEdit = new ProV3Mpro7Class();
		ProV3IoMiniClass _ioMiniToEdit = new ProV3IoMiniClass();
		ProV3VideoSw2Mini _videoSw2MiniToEdit = new ProV3VideoSw2Mini();
		public ProV3UMpro4Class _umproToEdit = new ProV3UMpro4Class();
		ProV3PanelZSClass _panelZSToEdit = new ProV3PanelZSClass();
		ProV3xPro800Class _xpro800ToEdit = new ProV3xPro800Class();
		ProV3MultigateClass _multigateToEdit = new ProV3MultigateClass();
		ProV3ModuloClass _moduloToEdit = new ProV3ModuloClass();

		public bool timerBlock = false;

		public ushort pass = 0;

		bool _isXpro800Interface = false;
		bool acceptUpdate = false;
		bool foundNewFirmware = false;

		//firmwareClass
		FirmwareClass firmwareUpdater = new FirmwareClass();

		private string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SELVEDEX\\PRO3Manager\\";


		//do edytowania rozkazów
		public Devices devices = new Devices();
		public Panels panels = new Panels();
		public Software software = new Software();
		public Dashboard dashboard = new Dashboard();
		public Modules modules = new Modules();
		public InsideUnits insideUnits = new InsideUnits();
		public Multigate multigate = new Multigate();
		string insideUnitsTopBarContent = "";

		public bool isPanelConnected = false;
		public bool isMonitorConnected = false;
		public bool isIO60Connected = false;
		public bool isVideoSWConnected = false;
		public bool isUmproConnected = false;
		public bool isxpro800Connected = false;
		public bool isMultigateConnected = false;
		public bool isPanelZSConnected = false;
		public bool isModuloConnected = false;

		#endregion Variables and measurements

		public MainWindow()
		{
			//ResourceDictionary
			ResourceDictionary rd = new ResourceDictionary();
			rd.Source = new Uri(PROv3Manager.Properties.Settings.Default.Theme, UriKind.Absolute);
			this.Resources.MergedDictionaries.Add(rd);
			ResourceDictionary rd2 = new ResourceDictionary();
			rd2.Source = new Uri(PROv3Manager.Properties.Settings.Default.Colors, UriKind.Absolute);
			this.Resources.MergedDictionaries.Add(rd2);

			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(PROv3Manager.Properties.Settings.Default.Culture);

			SetLanguageDictionary();
			
			//binding listy mieszkań do kontrolek
			panels.panelApartments.dgdApartments.ItemsSource = _apartmentList;
			//binding list urządzeń do aktualizacji
			software.dgdDevicesForUpdate.ItemsSource = _devicesForFirmwareUpdateList;

			//sprawdzenie czy program nie jest przypadkiem już uruchomiony
			Process currentProcess = Process.GetCurrentProcess();
			Process[] runningProces = Process.GetProcessesByName(currentProcess.ProcessName);

			//jeśli za dużo procesów, to wyświetlana jest informacja
			if (runningProces.Length > 1)
			{
				if (MessageBox.Show((string)Resources["msgApplicationAlreadyOpen"], "SELVEDEX PRO 3 MANAGER", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					this.Close();
					Environment.Exit(0);
				}
				else
				{
					//zamykanie pozostałych procesów
					foreach (Process proces in runningProces)
					{
						// Проверить те же ли самые процессы
						if (proces.Id != currentProcess.Id)
						{
							//јeśli обработка еще запущена, то убить
							if (!proces.HasExited)
								proces.Kill();
						}
					}
				}

			}

			InitializeComponent();

			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			this.Title = ((string)Resources["Title"] + " " + version.Major + "." + version.Minor);

			hwChecker.EnableDeviceChecking();

			usbCheckingTimer.Tick += new EventHandler(usbCheckingTimer_Tick);
			usbCheckingTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
			usbCheckingTimer.Start();

			tmrRefreshConnectedDevice.Tick += new EventHandler(tmrRefreshConnectedDevice_Tick);
			tmrRefreshConnectedDevice.Interval = new TimeSpan(0, 0, 20);

			makeAppDirectory(folderPath);

			tmrCheckProgramUpdate.Tick += new EventHandler(tmrCheckProgramUpdate_Tick);
			tmrCheckProgramUpdate.Interval = new TimeSpan(0, 0, 0, 0, 300);
			tmrCheckProgramUpdate.Start();
			ChangePage("dashboard");
		}

		//utworzenie folderu w którym będzie przechowywany plik wersji instalacji programu
		private void makeAppDirectory(string folderPath)
		{
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
				
			}
		}

		//wykonanie sprawdzenia aktualizacji po uruchomieniu programu
		private void tmrCheckProgramUpdate_Tick(object sender, EventArgs e)
		{
			Task task = Task.Run(() => CheckIsUpdateAvailbleAsync(false));
			tmrCheckProgramUpdate.Stop();
		}

		//metoda sprawdzająca dostępność aktualizacji programu
		//parametrem about jest czy program został uruchomiony poprzez zakładkę about (czy był to automatyczny test)
		public void CheckIsUpdateAvailbleAsync(bool about)
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			//pobranie i rozpakowanie pliku z wersją instalacji
			eUpdateStatus status = DeserializeElement(version);

			this.Dispatcher.Invoke(new Action(() =>
			{
				if (about)
				{
					//zmiana widoczności zakładek w widoczności gdy następuje aktualizacja z poziomu about
					foreach (Window window in this.OwnedWindows)
					{
						if (window.GetType().Name == "About")
						{
							window.Close();
						}
						else
						{
							window.Visibility = System.Windows.Visibility.Collapsed;
						}

					}

					if (status == eUpdateStatus.updated)//wyświetlanie wiadomości UpToDate
					{
						DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleUpToDate"], (string)Resources["msgUpToDate"], MessageDialogStyle.Affirmative);
					}

				}
				//wyświetlanie wiadomości o błędzie
				if (status == eUpdateStatus.errorUpdating)
				{
					DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleUpdateError"], (string)Resources["msgUpdateError"], MessageDialogStyle.Affirmative);
				}



				if (about)
				{
					//przywrócenie widoczności na zakładkach
					foreach (Window window in this.OwnedWindows)
					{
						window.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}));
		}

		//downloading installer file for program update
		private async Task DownloadInstaller(Version v, string md5, string path)
		{
			//deklaracja do Metro Dialog
			MetroDialogSettings mySettings = new MetroDialogSettings()
			{
				AffirmativeButtonText = (string)Resources["btnInputOk"],
				NegativeButtonText = (string)Resources["btnCancel"],
				AnimateShow = true,
				AnimateHide = false
			};

			this.Dispatcher.Invoke(async () =>
			{
				//wyświetlanie wiadomości o dostępności aktualizacji i zapytanie czy chce zainstalować
				if (await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleProgramUpdate"], (string)Resources["msgProgramUpdate"], MessageDialogStyle.AffirmativeAndNegative, mySettings) == MessageDialogResult.Affirmative)
				{
					try
					{
						string filename = folderPath + "temp.msi";
						//pobranie pliku z wersją instalacji
						WebClient webclient = new WebClient();
						webclient.DownloadFile(path, filename);

						//obliczenie hash md5 pobranego pliku
						MD5CryptoServiceProvider md5test = new MD5CryptoServiceProvider();
						FileStream fileStream = new FileStream(filename, FileMode.Open);
						var calculatedMD5 = md5test.ComputeHash(fileStream);
						StringBuilder builder = new StringBuilder();

						for (int i = 0; i < calculatedMD5.Length; i++)
						{
							builder.Append(calculatedMD5[i].ToString("x2"));
						}
						fileStream.Close();

						//sprawdzenie czy hashe są zgodne
						if (builder.ToString().Equals(md5))
						{
							//rozpoczęcie instalacji programy
							InstallPackage(filename);
						}
					}
					catch
					{
						await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleUpdateError"], (string)Resources["msgUpdateError"], MessageDialogStyle.Affirmative);
					}
				}
			});

		}

		//metoda uruchamiająca instalator do aktualizacji programu
		private void InstallPackage(string filename)
		{
			acceptUpdate = true;
			try
			{
				using (var process = new System.Diagnostics.Process())
				{
					System.Diagnostics.ProcessStartInfo s_info = new ProcessStartInfo
					{
						CreateNoWindow = true,
						UseShellExecute = false,
						WindowStyle = ProcessWindowStyle.Hidden,
						FileName = "msiexec",
					};

					string targetDir = GetTargetDir();
					s_info.Arguments = " /i \"" + filename + "\" TARGETDIR=\"" + targetDir + "\"";

					//odpaleniu instalatora z parametrem TARGETDIR, który wskazuje gdzie jest folder z aktualną wersją, 
					//żeby instalator zaktualizował plik konfiguracji zamiast go nadpisywać - zmiany w skrypcie instalatora
					
					process.StartInfo = s_info;
					process.Start();
					this.Close();
				}
			}
			catch
			{
			}

		}

		//sprawdzenie w rejestrze lokalizacji folderu z plikami
		private string GetTargetDir()
		{
			string TargetDir = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\SELVEDEX\SELVEDEX PRO 3 Manager", "InstallationPath", null);
			if (TargetDir == "" || TargetDir == null)
			{
				TargetDir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SELVEDEX\SELVEDEX PRO 3 Manager", "InstallationPath", null);
			}
			return TargetDir;
		}

		//metoda pobierająca plik wersji instalacji i odpakowująca go
		private eUpdateStatus DeserializeElement(Version version)
		{
			try
			{
				string path = PROv3Manager.Properties.Settings.Default.UpdateDescriptionAddress;

				string pathToDownload = folderPath + "temp.xml";
				WebClient wC = new WebClient();
				wC.DownloadFile(path, pathToDownload);

				string newPath = "";
				string newversion = "";
				string hash = "";


				XmlSerializer forOld = new XmlSerializer(typeof(System.Xml.XmlElement));
				XmlSerializer forNew = new XmlSerializer(typeof(UpdateData));

				FileStream fs = new FileStream(pathToDownload, FileMode.Open);
				try
				{
					UpdateData data = (UpdateData)forNew.Deserialize(fs);

					newversion = data.Revision[0].Software.Version;
					newPath = data.Revision[0].Software.File;
					hash = data.Revision[0].Software.MD5;

				}
				catch
				{
					fs.Close();
					fs = new FileStream(pathToDownload, FileMode.Open);
					System.Xml.XmlElement xml = (System.Xml.XmlElement)forOld.Deserialize(fs);
					newversion = xml.ChildNodes[0].FirstChild.Value; ;
					newPath = xml.ChildNodes[1].FirstChild.Value; ;
					hash = xml.ChildNodes[2].FirstChild.Value;
				}
				
				
				
				Version versionToUpdate= new Version(newversion);

				//zamykanie strumienia 
				fs.Close();

				//sprawdzanie czy nowa wersja jest większa niż wersja aktualna
				if (version < versionToUpdate)
				{
					//pobranie instalatora z nową wersją programu
					DownloadInstaller(versionToUpdate, hash, newPath);
					//zwrócenie statusu aktualizacji programu
					return eUpdateStatus.needUpdate;
				}
				else if (version == versionToUpdate) //nie trzeba było aktualizować
				{
					return eUpdateStatus.updated;
				}


				return eUpdateStatus.updated;
			}

			catch // nie udało się znaleźć pliku z aktualizacjami
			{
				return eUpdateStatus.errorUpdating;
			}

		}

		//wyszukiwanie nowej wersji firmware dla urządzeń podłączonych i dostępnych do aktualizacji
		public void CheckFirmwareUpdate()
		{
			foundNewFirmware = false;

			//zawartość listy _devicesForFirmwareUpdateList zawiera tylko prototypy wszystkich urządzeń
			//w celu wyszukania nowych wersji firmware z serwera wystarczy sprawdzić raz dla danego typu urządzenia

			//dlatego stworzona jest lista devType, która zawiera unikalne wartości typów urządzeń
			List<ProV3DeviceClass.eDevType> devTypes = new List<ProV3DeviceClass.eDevType>();

			foreach (ProV3DeviceClass device in _devicesForFirmwareUpdateList)
			{
				if (!devTypes.Contains(device.DevType))
				{
					devTypes.Add(device.DevType);
				}
			}

			//dla każdego typu urządzenia pobierany jest plik xml
			foreach (ProV3DeviceClass.eDevType type in devTypes)
			{
				DeserializeFirmwareXml(type,true);
			}
			if (!foundNewFirmware) DialogManager.ShowMessageAsync(this, (string)Resources["msgDevicesAreUpdatedTitle"], (string)Resources["msgDevicesAreUpdated"], MessageDialogStyle.Affirmative);
		}

		//wyszukiwanie nowej wersji firmware dla urządzeń podłączonych
		public void CheckFoundedDeviceUpdate()
		{
			foundNewFirmware = false;

			//zawartość listy _devicesForFirmwareUpdateList zawiera tylko prototypy wszystkich urządzeń
			//w celu zaktualizowania wersji firmware urządzenia wystarczy sprawdzić dla prototypu

			//dlatego stworzona jest lista devType, która zawiera unikalne wartości typów urządzeń
			List<ProV3DeviceClass.eDevType> devTypes = new List<ProV3DeviceClass.eDevType>();

			if (_devicesForFirmwareUpdateList == null)
				return;

			foreach (ProV3DeviceClass device in _devicesForFirmwareUpdateList)
			{
				if (!devTypes.Contains(device.DevType))
				{
					devTypes.Add(device.DevType);
				}
			}

			//dla każdego typu urządzenia pobierany jest plik xml
			foreach (ProV3DeviceClass.eDevType type in devTypes)
			{
				DeserializeFirmwareXml(type,false);
			}

		}

		//wyszukiwanie nowej wersji firmware dla modułu przejściowego do komunikacji z Programataorem
		public void CheckFirmwareUpdateForPROUSB()
		{
			if(hwSender.tunnelOpened)
            {
				communicator.CloseTunnel(ref hwSender);
				hwSender.tunnelOpened = false;
			}
			foundNewFirmware = false;

			DeserializeFirmwareXmlForPROUSB(true);
			if (!foundNewFirmware) DialogManager.ShowMessageAsync(this, (string)Resources["msgDevicesAreUpdatedTitle"], (string)Resources["msgDevicesAreUpdated"], MessageDialogStyle.Affirmative);
		}

		//pobrnie pliku xml dotyczącego aktualizacji oprogramowania dla danego typu urządzenia
		private void DeserializeFirmwareXml(ProV3DeviceClass.eDevType devType,bool softwarePage)
		{

			//różne stałe dla danego typu urządzenia (odczytywane z klasy ProV3DeviceClass)
			string path = ProV3DeviceClass.GetLinkPath(devType);
			string filename = ProV3DeviceClass.GetFileName(devType);
			string devName = ProV3DeviceClass.GetDevName(devType);
			string extension = ".xml";

			//pobranie pliku XML z serwera do pliku lokalnego
			try
			{
				WebClient wc = new WebClient();
				wc.DownloadFile(path + filename + extension, folderPath + filename + extension);
			}
			catch
			{
				return;
			}

			//serializery do serializacji
			XmlSerializer forOld = new XmlSerializer(typeof(System.Xml.XmlElement));
			XmlSerializer forNew = new XmlSerializer(typeof(UpdateData));
			
			FileStream fs = new FileStream(folderPath + filename + extension, FileMode.Open);

			string newVersion = "";
			string fileName = "";

			try
			{
				UpdateData data = (UpdateData)forNew.Deserialize(fs);
				newVersion = data.Revision[0].Firmware.Version;
				fileName = data.Revision[0].Firmware.File;
				string hash = data.Revision[0].Firmware.MD5;
			}
			catch
			{
				fs.Close();
				fs = new FileStream(folderPath + filename + extension, FileMode.Open);
				System.Xml.XmlElement xml = (System.Xml.XmlElement)forOld.Deserialize(fs);
				newVersion = xml.ChildNodes[0].FirstChild.Value; ;
				fileName = xml.ChildNodes[1].FirstChild.Value; ;
				string hash = xml.ChildNodes[2].FirstChild.Value;

			}

			//zamykanie strumienia
			fs.Close();

			Version newVer = new Version(newVersion);
			bool update = false;

			//jeśli jest to wyszukiwanie nie ze strony aktualizacji
			if (!softwarePage)
			{
				foreach (ProV3DeviceClass dev in devices.dgdDevices.Items)
				{
					if (dev.DevType == devType)
					{
						if (new Version(dev.SoftVerString) < newVer)
						{
							try
							{
								dev.Picture = new Uri("Resources/exclamation.png", UriKind.Relative);
								dev.DescriptionOfUpdate = Resources["UpdateOfFirmware"].ToString();

								this.Dispatcher.Invoke(new Action(() =>
								{
									devices.dgdDevices.Items.Refresh();
								}));
							}
							catch
							{
								//każdy z wyjątków (gdy aplikacja nie była jeszcze uruchomiona) można zignorować
							}
						}
					}
				}
			}

			foreach (ProV3DeviceClass dev in _devicesForFirmwareUpdateList)
			{
				if (dev.DevType == devType)
				{
					if (new Version(dev.SoftVerString) < newVer)
					{
						update = true;
						foundNewFirmware = true;
						break;
					}
				}
			}

			if (update && softwarePage)
			{
				UpdateNewFirmware(newVersion, devName, fileName, folderPath + filename);
			}

		}

		//pobrnie pliku xml dotyczącego aktualizacji oprogramowania dla układu PRO_USB_ST
		private void DeserializeFirmwareXmlForPROUSB(bool update)
		{

			//różne stałe dla danego typu urządzenia (odczytywane z klasy ProV3DeviceClass)
			string path = ProV3DeviceClass.GetLinkPath(ProV3DeviceClass.eDevType.eDT_PRO_USB);
			string filename = ProV3DeviceClass.GetFileName(ProV3DeviceClass.eDevType.eDT_PRO_USB);
			string devName = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_PRO_USB);
			string extension = ".xml";


			if (!update)
			{
				//pobranie pliku XML z serwera do pliku lokalnego
				try
				{
					WebClient wc = new WebClient();
					wc.DownloadFile(path + filename + extension, folderPath + filename + extension);
				}
				catch
				{

					return;
				}
			}

			//serializery do serializacji danych z XML'a
			XmlSerializer forOld = new XmlSerializer(typeof(System.Xml.XmlElement));
			XmlSerializer forNew = new XmlSerializer(typeof(UpdateData));
			FileStream fs = new FileStream(folderPath + filename + extension, FileMode.Open);

			string newVersion = "";
			string fileName = "";
			
			try
			{
				UpdateData data = (UpdateData)forNew.Deserialize(fs);
				newVersion = data.Revision[0].Firmware.Version;
				fileName = data.Revision[0].Firmware.File;
				string hash = data.Revision[0].Firmware.MD5;
			}
			catch
			{
				fs.Close();
				fs = new FileStream(folderPath + filename + extension, FileMode.Open);
				System.Xml.XmlElement xml = (System.Xml.XmlElement)forOld.Deserialize(fs);
				newVersion = xml.ChildNodes[0].FirstChild.Value; ;
				fileName = xml.ChildNodes[1].FirstChild.Value; ;
				string hash = xml.ChildNodes[2].FirstChild.Value;

			}


			if (!update)
			{
				fs.Close();
			}
			else
			{
				fs.Close();
				//zatrzymanie timera odświeżania listy znalezionych urządzeń
				tmrRefreshConnectedDevice.Stop();
			}


			Version newVer = new Version(newVersion);
			bool upd = false;

			string ver = communicator.GetProUsbSTFirmwareVersion(ref hwSender);
			
			try
			{
				ver = ver.Substring(4, 5);
				if (new Version(ver) != newVer)
				{
					if (update)
					{
						upd = true;
					}
					foundNewFirmware = true;
				}
			}
			catch
			{
				//w przypadku gdy nie nastąpiło poprawne odczytanie wersji
				//nie wszystkie usb zwracają wymagane dane, aby odczytać wersję albo następuje rozłączene na dole
			}

			if (upd) UpdateNewFirmware(newVersion, devName, fileName, folderPath + filename);

		}

		//pobranie pliku firmware z serwera i wgranie go do urządzenia po potwierdzeniu przez użytkownika
		private async Task UpdateNewFirmware(string _version, string devName, string path, string filePath)
		{
			MetroDialogSettings mySettings = new MetroDialogSettings()
			{
				AffirmativeButtonText = (string)Resources["btnInputOk"],
				NegativeButtonText = (string)Resources["btnCancel"],
				AnimateShow = true,
				AnimateHide = false
			};

			var result = await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleDeviceUpdate"], (string)Resources["msgDeviceUpdate1"] + " " + devName + ". " + (string)Resources["msgDeviceUpdate2"] + " " + _version + "?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
			if (result == MessageDialogResult.Affirmative)
			{
				string extension = ".bin";
				string tempPath = filePath + extension;

				//pobranie pliku ".bin" z serwera do pliku lokalnego
				try
				{
					WebClient wc = new WebClient();
					wc.DownloadFile(path, tempPath);
				}
				catch
				{
					return;
				}

				firmwareUpdater.OpenFile(tempPath);			
				await this.SendFirmwareWithProgress();
			}



		}

		//metoda obługphólnego zamknięcia programu
		private async void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool close = false;
			e.Cancel = !close;

			if (acceptUpdate)
			{
				close = true;
			}
			else
			{
				MetroDialogSettings mySettings = new MetroDialogSettings()
				{
					AffirmativeButtonText = (string)Resources["btnQuit"],
					NegativeButtonText = (string)Resources["btnCancel"],
					AnimateShow = true,
					AnimateHide = false
				};

				close = (await DialogManager.ShowMessageAsync(this, (string)Resources["msgTitleExit"], (string)Resources["msgMessageExit"], MessageDialogStyle.AffirmativeAndNegative, mySettings) == MessageDialogResult.Affirmative);

			}

			if (close)
			{
				if (hwSender.tunnelOpened)
				{
					communicator.CloseTunnel(ref hwSender);
				}

				hwSender.Dispose();
				hwChecker.Dispose();
				communicator.Dispose();
				usbCheckingTimer.Stop();
				Application.Current.Shutdown();
			}
		}
	}
}
