using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using PROv3Libraries;


namespace PROv3Manager
{
    public partial class MainWindow : MetroWindow
    {
        #region Language
        // Funkcja odpowiedzialna za zmianę języka
        public void SetLanguageDictionary()
        {
            // A new dictionary is built on each call and appended to MergedDictionaries; WPF
            // searches merged dictionaries from the last one added, so the most recently loaded
            // language takes precedence over any earlier one.
            ResourceDictionary dict = new ResourceDictionary();
            // The current thread's culture name picks the file. For example, "de-DE" loads the
            // German file and passes true to communicator.SetDeLanguage, while an unlisted culture
            // such as "fr-FR" falls to the default branch and gets the Polish file with false.
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
                case "en-US":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.en-US.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
                case "de-DE":
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.de-DE.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(true);
                    break;
                default:
                    dict.Source = new Uri("..\\Resources\\LanguageDictionary.pl-PL.xaml", UriKind.Relative);
                    communicator.SetDeLanguage(false);
                    break;
            }
            // The title key is obtained before the new dictionary is merged, while the label still
            // shows text in the previous language. After the merge, the same key is looked up
            // again so the title switches to the new language. When the label does not exist yet,
            // both steps are skipped.
            string key = "";
            if (lblTopBarTitle != null)
            {
                key = CheckTopBarTitle();
            }
            this.Resources.MergedDictionaries.Add(dict);

            if (lblTopBarTitle != null)
            {
                lblTopBarTitle.Content = this.Resources[key];
            }

            // These headers are assigned as values rather than bound to resources, so each one has
            // to be set again after every language change. Indices are positional: Columns[3] is
            // the fourth column, and a grid with fewer columns throws ArgumentOutOfRangeException.
            panels.panelApartments.dgdApartments.Columns[0].Header = this.Resources["dgdApartmentsColumnNumber"];
            panels.panelApartments.dgdApartments.Columns[1].Header = this.Resources["dgdApartmentsColumnDescription"];
            panels.panelApartments.dgdApartments.Columns[2].Header = this.Resources["dgdApartmentsColumnCode"];
            panels.panelApartments.dgdApartments.Columns[3].Header = this.Resources["dgdApartmentsColumnOpenNotification"];
            software.dgdDevicesForUpdate.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            software.dgdDevicesForUpdate.Columns[1].Header = this.Resources["dgdDevicesForUpdateColumnType"];
            software.dgdDevicesForUpdate.Columns[2].Header = this.Resources["dgdDevicesForUpdateColumnVersion"];

            // The device, inside-unit, panel and module grids reuse the update grid's address key,
            // so one resource string labels the address column in every grid.
            devices.dgdDevices.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            devices.dgdDevices.Columns[1].Header = this.Resources["dgdDevicesForUpdateColumnType"];

            insideUnits.dgdInsideUnits.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            insideUnits.dgdInsideUnits.Columns[1].Header = this.Resources["lblMonitorAddress"];
            insideUnits.dgdInsideUnits.Columns[2].Header = this.Resources["lblIntercomAddress"];
            insideUnits.dgdInsideUnits.Columns[3].Header = this.Resources["lblIntercomNew"];
            insideUnits.dgdInsideUnits.Columns[4].Header = this.Resources["dgdPanelUnlocked"];

            panels.dgdPanelContent.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            panels.dgdPanelContent.Columns[1].Header = this.Resources["dgdPanelUnlocked"];

            modules.proIOSettings.dgdProIOs.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            modules.proIOSettings.dgdProIOs.Columns[1].Header = this.Resources["lblMonitorAddress"];
            modules.proIOSettings.dgdProIOs.Columns[2].Header = this.Resources["lblIntercomAddress"];
            modules.proIOSettings.dgdProIOs.Columns[3].Header = this.Resources["dgdPanelUnlocked"];

            modules.videoSW2MiniSettings.dgdVideoSW2Mini.Columns[0].Header = this.Resources["dgdDevicesForUpdateColumnAddress"];
            modules.videoSW2MiniSettings.dgdVideoSW2Mini.Columns[1].Header = this.Resources["lblProIOGlobalAddr"];
            modules.videoSW2MiniSettings.dgdVideoSW2Mini.Columns[2].Header = this.Resources["lblVideoSW2SwitchAddr"];
            modules.videoSW2MiniSettings.dgdVideoSW2Mini.Columns[3].Header = this.Resources["dgdPanelUnlocked"];

            // Each TextBlock receives a string copy of the resource, which is why it is reassigned
            // here. A missing key makes the indexer return null, and ToString then throws
            // NullReferenceException.
            modules.lblReadDevice.Text = Resources["lblReadDevice"].ToString();
            panels.lblReadDevice.Text = Resources["lblReadDevice"].ToString();
            insideUnits.lblReadDevice.Text = Resources["lblReadDevice"].ToString();

            // The output-mode label is relabelled only when _ioMiniToEdit has a nonzero MAC. The
            // four branches cover every combination of modeIO and eLock, so exactly one runs. For
            // example, modeIO false with eLock true selects rbOutputModeCDNUElock.
            if (_ioMiniToEdit.MAC != 0)
            {
                if (modules.proIOSettings.modeIO && !modules.proIOSettings.eLock)
                {
                    modules.proIOSettings.setRbOutputContent("rbOutputModeIO");
                }
                else if (!modules.proIOSettings.modeIO && !modules.proIOSettings.eLock)
                {
                    modules.proIOSettings.setRbOutputContent("rbOutputModeCDNU");
                }
                else if (modules.proIOSettings.modeIO && modules.proIOSettings.eLock)
                {
                    modules.proIOSettings.setRbOutputContent("rbOutputModeElock");
                }
                else if (!modules.proIOSettings.modeIO && modules.proIOSettings.eLock) { modules.proIOSettings.setRbOutputContent("rbOutputModeCDNUElock"); }
            }
            // If the string form of the current panels content contains "Edit", the content is
            // treated as ApartmentsEdit. Its save label then shows the add text or the update
            // text, depending on isAddApartment.
            object item = panels.cntPanelsContent.Content;
            if (item.ToString().Contains("Edit"))
            {
                ApartmentsEdit control = (ApartmentsEdit)item;
                if (control.isAddApartment)
                {
                    control.lblSaveApartment.Text = Resources["lblSaveApartmentAdd"].ToString();
                }
                else
                {
                    control.lblSaveApartment.Text = Resources["lblSaveApartmentUpdate"].ToString();
                }
            }

            // The keyboard title is also a string copy of a resource, so the whole keyboard grid
            // is rebuilt to pick up the new language.
            FillKeyboardGrid();
        }
      
        /// <summary>
        /// Takes a panel object, stores it as _panelToEdit and binds it to the settings, keyboard
        /// and administration views. It then reflects the lock type and password in the settings,
        /// enables the read and program buttons, rebuilds the keyboard grid, and enables the
        /// input-type controls according to the panel's firmware version.
        /// </summary>
        public void GetPanelInterface(Object panel)
        {
            // GetType compares exact runtime types, so only an object whose type is exactly
            // ProV3PanelZSClass sets this flag; a type derived from it would not.
            bool isZsPanel = false;
            if (panel.GetType() == typeof(ProV3PanelZSClass)) {
                isZsPanel = true;
            }
            _panelToEdit = panel as ProV3PanelClass;
            if (_panelToEdit.FlagUnlock)
            {
                // The DataContexts are cleared before being set because assigning the same
                // instance that is already set raises no change, and the bindings would keep their
                // old values. The refresh happens only when FlagUnlock is true.
                panels.panelsettings.DataContext = null;
                panels.panelkeyboard.DataContext = null;
                panels.panelAdministration.DataContext = null;

                    panels.panelsettings.DataContext = _panelToEdit;
                panels.panelkeyboard.DataContext = _panelToEdit;
                panels.panelAdministration.DataContext = _panelToEdit;
            }
            // lt_electroLock maps to the electrolock option and lt_relay to the relay option. Every
            // other lock type falls to the reverse option.
            if (_panelToEdit.ElockType == ProV3PanelClass.eLockType.lt_electroLock)
            {
                panels.panelsettings.optOutputTypeElectrolock.IsChecked = true;
            }else if (ProV3PanelClass.eLockType.lt_relay == _panelToEdit.ElockType)
            {
                panels.panelsettings.optOutputTypeRelay.IsChecked = true;
            }
            else
            {
                panels.panelsettings.optOutputTypeReverse.IsChecked = true;
            }

            // "D4" pads the value to at least four digits; for example, a password of 42 is shown
            // as "0042".
            panels.panelsettings.txtNewAdministratorPassword.Text = _panelToEdit.Password.ToString("D4");

            // While the CDN USB status flag is set, the dashboard allows the panels page and
            // disables the monitors page.
            if (_lastCdnUsbStatus)
            {
                dashboard.btnMonitors.IsEnabled = false;
                dashboard.btnPanels.IsEnabled = true;
            }

            panels.btnReadAllCards.IsEnabled = true;
            panels.btnProgramPanel.IsEnabled = true;
            isPanelConnected = true;
          

            // The keyboard grid is rebuilt here because _panelToEdit has just changed, and its
            // ButtonList decides how many rows the grid has.
            FillKeyboardGrid();
            // Version.Parse throws on a string it cannot parse. As an example of the comparison,
            // "3.0.7" is below 3.0.8, so a non-ZS panel on that firmware gets both input-type
            // options and the ring address disabled, while "3.0.8" or "3.1" enables them.
            Version softVer = Version.Parse(_panelToEdit.SoftVerString);
            Version firmVersion = Version.Parse("3.0.8");
            //add only to new created panels
            if ((softVer < firmVersion) && (!isZsPanel) && ((_panelToEdit.DevType != ProV3DeviceClass.eDevType.eDT_PanelProZS)))
            {
                panels.panelsettings.InputType1.IsEnabled = false;
                panels.panelsettings.InputType2.IsEnabled = false;
                panels.panelsettings.updInputRingAddress.IsEnabled = false;
            }
            else
            {
                panels.panelsettings.InputType1.IsEnabled = true;
                panels.panelsettings.InputType2.IsEnabled = true;
                // When InputType is false, the first option is checked and the ring address is
                // locked. When it is true, the second option is checked and the ring address can
                // be edited.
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

        /// <summary>
        /// Selects which device list GetDevicesName builds; the member names are used as they
        /// stand.
        /// </summary>
        public enum DevTypes
        {
            insideUnits,
            outsideUints,
            modules
        }

        /// <summary>
        /// Pairs a display name with a device type. Instances become the items of btnDeviceSelect,
        /// and ChangePage restores the selection by comparing DevType, not by comparing object
        /// references.
        /// </summary>
        public class Device
        {
            public string Name { get; set; }
            public ProV3DeviceClass.eDevType DevType { get; set; }
        }

        /// <summary>
        /// Builds a new list on each call, and the version only matters for insideUnits. That case
        /// with 3.0.7 yields five entries: MPRO7, UPRO, the resource-labelled UMPRO4, xPRO800 and
        /// xPRO800V. outsideUints and modules each yield two entries, and any value outside the
        /// three enum members returns an empty list.
        /// </summary>
        public List<Device> GetDevicesName(DevTypes devTypes, Version version)
        {
            List<Device> dev = new List<Device>();
            Device camera;
            // The threshold is created once per call and is compared only in the insideUnits
            // branch.
            Version monitorColorChange = new Version("3.0.7");
            switch (devTypes)
            {
                case DevTypes.outsideUints:
                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_PanelPro6NP),
                        DevType = ProV3DeviceClass.eDevType.eDT_PanelPro6NP
                    };
                    dev.Add(camera);

                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_MODULO),
                        DevType = ProV3DeviceClass.eDevType.eDT_MODULO
                    };
                    dev.Add(camera);
                    break;
                case DevTypes.insideUnits:
                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_MPRO7),
                        DevType = ProV3DeviceClass.eDevType.eDT_MPRO7
                    };
                    dev.Add(camera);

                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_UPRO),
                        DevType = ProV3DeviceClass.eDevType.eDT_UPRO
                    };
                    dev.Add(camera);

                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_UMPRO4),
                        DevType = ProV3DeviceClass.eDevType.eDT_UMPRO4
                    };
                    // Exactly one of the two eDT_UMPRO4 entries is listed. Below 3.0.7 it carries the
                    // library name, from 3.0.7 on the resource label: 3.0.6 gets the first, 3.0.7
                    // the second.
                    if (version < monitorColorChange)
                    {
                        dev.Add(camera);
                    }
                    

                    camera = new Device
                    {
                        Name = Resources["lblDevLabelMPRO"].ToString(),
                        DevType = ProV3DeviceClass.eDevType.eDT_UMPRO4
                    };
                    if (version >= monitorColorChange)
                    {
                        dev.Add(camera);
                    }

                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_xPRO800),
                        DevType = ProV3DeviceClass.eDevType.eDT_xPRO800
                    };
                    dev.Add(camera);

                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_xPRO800V),
                        DevType = ProV3DeviceClass.eDevType.eDT_xPRO800V
                    };
                    dev.Add(camera);
                    break;

                case DevTypes.modules:
                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_PRO_IO60),
                        DevType = ProV3DeviceClass.eDevType.eDT_PRO_IO60
                    };
                    dev.Add(camera);
                    camera = new Device
                    {
                        Name = ProV3DeviceClass.GetDevName(ProV3DeviceClass.eDevType.eDT_VideoSW2Mini),
                        DevType = ProV3DeviceClass.eDevType.eDT_VideoSW2Mini
                    };
                    dev.Add(camera);
                    break;
            }
            return dev;
        }

        // Change window page
        // Used to change between access control, panel, outdoor display, indoor display, vidieo etc. 
        public void ChangePage(string page)
        {
            // Each branch places one of the window's page objects into cntMainContent, so a page
            // keeps its own state between visits. Page names are compared exactly and are case
            // sensitive; a name that matches no branch leaves the window unchanged.
            if (page == "dashboard")
            {

                // Height is set only by the dashboard (600), panels (650) and insideUnits
                // branches, the last one setting 700 when an xPRO800 interface is active. Every
                // other branch keeps whatever height the previous page left.
                Height = 600;
                btnNavigationBack.Visibility = Visibility.Hidden;
                lblTopBarTitle.Visibility = Visibility.Hidden;
                cntMainContent.Content = dashboard;
                btnDeviceSelect.Visibility = Visibility.Hidden;
            }
            else if (page == "panels")
            {   
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnPanels");
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = panels;
                Height = 650;
                btnDeviceSelect.Visibility = Visibility.Visible;
                // Replacing ItemsSource drops the previous selection. The loop below selects the
                // entry whose DevType equals panels.devType; the outside list holds two different
                // types, so at most one entry matches.
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.outsideUints, new Version());
                // If a panel is already listed in dgdPanelContent, the type of its first row
                // configures the settings interface.
                if (panels.dgdPanelContent.Items.Count > 0)
                {
                    ProV3DeviceClass temp = (ProV3DeviceClass)panels.dgdPanelContent.Items[0];
                    panels.panelsettings.setPanelInterface(temp.DevType);
                }

                foreach (var devicesName in btnDeviceSelect.Items)
                {
                    if (((Device)devicesName).DevType == panels.devType)
                    {
                        btnDeviceSelect.SelectedItem = devicesName;
                    }
                }
            }
            else if (page == "monitors")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMonitors");
                // The title text is kept so that the insideUnits branch can show it again when the
                // user returns to that page.
                insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                // Passing 3.0.7 lists the resource-labelled eDT_UMPRO4 entry rather than the
                // library-named one.
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version("3.0.7"));
                // Opening the monitors page always starts on the MPRO7 interface, whatever was
                // shown before.
                insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_MPRO7);
                cntMainContent.Content = insideUnits;
            }
            else if (page == "software")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnSoftware");
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = software;
            }
            else if (page == "selectDevice")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("SelectDevice");
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = devices;
            }
            else if (page == "videoSW2")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnModules");
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.modules, new Version());
                cntMainContent.Content = modules;
                // videoSW2 and proIO share the modules page and the module list; only the
                // interface type passed to SetInterface differs.
                modules.SetInterface(ProV3DeviceClass.eDevType.eDT_VideoSW2Mini);
            }
            else if (page == "proIO")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnModules");
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.modules, new Version());
                cntMainContent.Content = modules;
                modules.SetInterface(ProV3DeviceClass.eDevType.eDT_PRO_IO60);
            }
            else if (page == "umpro")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMonitors");
                insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                // This uses the device's own firmware version, so below 3.0.7 the selector shows
                // the library-named eDT_UMPRO4 entry. SoftVerString must parse or the Version
                // constructor throws.
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version(_umproToEdit.SoftVerString));
                insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_UMPRO4);
                cntMainContent.Content = insideUnits;
                // _isXpro800Interface is false after the umpro and upro branches and true after
                // the two xpro800 branches. The insideUnits branch reads it to decide whether to
                // set the 700 height.
                _isXpro800Interface = false;
            }
            else if (page == "upro")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMonitors");
                insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version("3.0.7"));
                insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_UPRO);
                cntMainContent.Content = insideUnits;
                _isXpro800Interface = false;
            }
            else if (page == "xpro800")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMonitors");
                insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version("3.0.7"));
                insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_xPRO800);
                cntMainContent.Content = insideUnits;
                _isXpro800Interface = true;
            }
            else if (page == "xpro800video")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMonitors");
                insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                lblTopBarTitle.Visibility = Visibility.Visible;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version("3.0.7"));
                insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_xPRO800V);
                cntMainContent.Content = insideUnits;
                _isXpro800Interface = true;
            }
            else if (page == "insideUnits")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                // When no title has been stored, the default monitors resource is shown instead of
                // the stored text.
                if (insideUnitsTopBarContent == "")
                {
                    lblTopBarTitle.Content = FindResource("btnMonitors");
                }
                else
                {
                    lblTopBarTitle.Content = insideUnitsTopBarContent;
                }
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = insideUnits;
                if (_isXpro800Interface)
                {
                    Height = 700;
                }
                btnDeviceSelect.Visibility = Visibility.Visible;
                // This list is always built with 3.0.7, so returning here shows the
                // resource-labelled UMPRO4 entry even when the umpro branch listed the
                // library-named one for older firmware. On a match, the selection is restored and
                // the interface is applied again.
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.insideUnits, new Version("3.0.7"));
                bool findDevice = false;
                foreach (var devicesName in btnDeviceSelect.Items)
                {
                    if (((Device)devicesName).DevType == insideUnits.insideUnitsSettings.actualDevTypeInterface)
                    {
                        btnDeviceSelect.SelectedItem = devicesName;
                        insideUnits.insideUnitsSettings.SetInterface(((Device)devicesName).DevType);
                        findDevice = true;
                    }
                }
                // When the current interface type is not in the list, the page falls back to the
                // eDT_UMPRO4 interface.
                if (findDevice == false) { insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.eDT_UMPRO4); }
            }
            else if (page == "multigate")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnMultigateTitle");
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = multigate;
            }
            else if (page == "modules")
            {
                btnNavigationBack.Visibility = Visibility.Visible;
                lblTopBarTitle.Content = FindResource("btnModules");
                lblTopBarTitle.Visibility = Visibility.Visible;
                cntMainContent.Content = modules;
                btnDeviceSelect.Visibility = Visibility.Visible;
                btnDeviceSelect.ItemsSource = GetDevicesName(DevTypes.modules, new Version());
                // Applies the modules page's current device type again, so the page reopens on the
                // last module interface it showed.
                modules.SetInterface(modules.eDevType);
            }



        }

        #endregion

        #region Drawing Keyboard

        /// <summary>
        /// Rebuilds the keyboard editor from scratch. Row 0 of grdKeyboard always gets the title;
        /// when a panel is loaded, row 1 gets a fixed-height wrap panel holding a two-column grid
        /// with one row per entry in ButtonList. Each row has a button image in column 0 and an
        /// apartment number box in column 1.
        /// </summary>
        public void FillKeyboardGrid()
        {
            // Children and row definitions are cleared first because this method runs after a
            // language change, a panel load and a button assignment, and without the clear each
            // call would stack another set of rows.
            panels.panelkeyboard.grdKeyboard.Children.Clear();
            panels.panelkeyboard.grdKeyboard.RowDefinitions.Clear();

            // Adding first top row for apartments description
            RowDefinition rowDefaultButtons = new RowDefinition();
            rowDefaultButtons.Height = GridLength.Auto;
            panels.panelkeyboard.grdKeyboard.RowDefinitions.Add(rowDefaultButtons);
            TextBlock lblDefaultButtonsPressed = new TextBlock();
            lblDefaultButtonsPressed.Text = (string)Resources["lblKeyboardTitleApartment"];
            lblDefaultButtonsPressed.FontSize = 20;
            lblDefaultButtonsPressed.TextWrapping = TextWrapping.WrapWithOverflow;
            lblDefaultButtonsPressed.VerticalAlignment = VerticalAlignment.Center;
            lblDefaultButtonsPressed.HorizontalAlignment = HorizontalAlignment.Stretch;
            lblDefaultButtonsPressed.TextAlignment = TextAlignment.Center;
            panels.panelkeyboard.grdKeyboard.Children.Add(lblDefaultButtonsPressed);
            // The title sits in column 1 of grdKeyboard, while the wrap panel below spans two
            // columns starting at column 0.
            Grid.SetColumn(lblDefaultButtonsPressed, 1);
            Grid.SetRow(lblDefaultButtonsPressed, 0);

            // ignore if panel not created
            if (_panelToEdit == null) { return; }

            RowDefinition row = new RowDefinition();
            // Converting 350 gives a fixed row of 350 device-independent units, the same as new
            // GridLength(350).
            row.Height = (GridLength)new GridLengthConverter().ConvertFrom(350);

            panels.panelkeyboard.grdKeyboard.RowDefinitions.Add(row);

            WrapPanel wrapPanel = new WrapPanel();
            wrapPanel.VerticalAlignment = VerticalAlignment.Bottom;
            panels.panelkeyboard.grdKeyboard.Children.Add(wrapPanel);
            Grid.SetColumnSpan(wrapPanel, 2);
            Grid.SetRow(wrapPanel, 1);

            Grid grid = new Grid();
            wrapPanel.Children.Add(grid);

            ColumnDefinition c0 = new ColumnDefinition();
            // Column widths are 100 for the button image and 170 for the number box, which is
            // itself 100 wide.
            c0.Width = new GridLength(100);

            ColumnDefinition c1 = new ColumnDefinition();
            c1.Width = new GridLength(170);

            grid.ColumnDefinitions.Add(c0);
            grid.ColumnDefinitions.Add(c1);
            // Here we add default buttons so there will be possiblity to read from left to right instead of from right to left
    
            for (int i = 0; i < _panelToEdit.ButtonList.Count; i++)
            {
                #region Apartment settings

                RowDefinition rowContact = new RowDefinition();
                rowContact.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rowContact);

                Button btnDefaultButton = new Button();
                btnDefaultButton.Width = 45;
                btnDefaultButton.Height = 41;
                btnDefaultButton.Margin = new Thickness(5, 5, 5, 5);
                Image image = new Image();
                // Each row gets its own BitmapImage, and no click handler is attached to these
                // buttons here.
                image.Source = new BitmapImage(new Uri("Resources/Panel_Button.png", UriKind.Relative));
                btnDefaultButton.Content = image;
                NumericUpDown updApartment = new NumericUpDown();
                // Row i shows ButtonList[Count - i - 1]. For example, with 4 buttons, row 0 shows
                // index 3 and row 3 shows index 0, so the list appears bottom to top.
                updApartment.Value = Convert.ToDouble(_panelToEdit.ButtonList[_panelToEdit.ButtonList.Count - i - 1]);
                updApartment.Margin = new Thickness(0, 5, 0, 2);
                updApartment.Width = 100;
                updApartment.Height = 36;
                // Entries are limited to 0 through 1023, and every value in that range fits the
                // UInt16 written back by the change handler.
                updApartment.Minimum = 0;
                updApartment.Maximum = 1023;
                // DataContext holds the row index, not the list index; updApartment_ValueChanged
                // turns it back into the list index.
                updApartment.DataContext = i;
                // The handler is attached after Value is set, so filling in the initial value does
                // not write back into ButtonList.
                updApartment.ValueChanged += updApartment_ValueChanged;
                
                grid.Children.Add(btnDefaultButton);
                Grid.SetColumn(btnDefaultButton, 0);
                Grid.SetRow(btnDefaultButton, i);
               
                grid.Children.Add(updApartment);
                Grid.SetColumn(updApartment, 1);
                Grid.SetRow(updApartment, i);

                #endregion

            }

            // Show keyboard picture
            panels.panelkeyboard.SetPanelImages(panels.devType);
        }

        #endregion

        #region Clicking functions
        //***************************       MENU        *****************************
        #region Clicking top bar buttons

        private void btnNavigationBack_Click(object sender, RoutedEventArgs e)
        {
            // Back always leads to the dashboard, whatever page was open before.
            ChangePage("dashboard");
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the settings window closes, and its result is not used.
            Settings settings = new Settings();
            settings.ShowDialog();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        

        #endregion

        #region Clicking panel buttons

        
        // Button for adding apartment to keyboard
        private void btnAssignButton_Click(object sender, RoutedEventArgs e)
        {
            // The command parameter is used directly as the ButtonList index, without the reversal
            // applied to the grid rows. A parameter that is not numeric throws FormatException.
            int position = Convert.ToInt16(((Button)sender).CommandParameter);
            SelectApartment selectApartment = new SelectApartment(_apartmentList, _panelToEdit.ButtonList[position]);
            // ShowDialog returns bool?, so a false or null result leaves the button unchanged.
            // Only on true is the apartment stored and the grid rebuilt.
            if (selectApartment.ShowDialog() == true)
            {
                _panelToEdit.ButtonList[position] = selectApartment.Apartment;
                FillKeyboardGrid();
            }

        }

        
        
        #endregion

        #endregion

        #region updValue

        /// <summary>
        /// Reverses the row index to find the list entry; with 4 buttons, row 1 maps to index 2. A
        /// cleared box gives a null NewValue, which Convert turns into 0. A fractional value rounds
        /// to the nearest whole number, with halves going to the even one, so 12.5 becomes 12.
        /// </summary>
        public void updApartment_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            int position = Convert.ToInt32(((NumericUpDown)sender).DataContext);
            int position1 = _panelToEdit.ButtonList.Count - position - 1;
            _panelToEdit.ButtonList[position1] = Convert.ToUInt16(e.NewValue);
        }

        /// <summary>
        /// The checks run in priority order. CDN and PRO together give the error icon, either one
        /// alone gives its own label, and the ST and direct USB flags are checked only when neither
        /// CDN nor PRO is set. For example, with ST and direct both set, the ST label wins.
        /// </summary>
        private void UpdateComunicationTabstrip()
        {
            if (_lastCdnUsbStatus && _lastProUsbStatus)
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerError");
            }
            else if (_lastCdnUsbStatus && !_lastProUsbStatus)
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerCdn");
            }
            else if (!_lastCdnUsbStatus && _lastProUsbStatus)
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerPro");
            }
            else if (_lastProUsbSTStatus)
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                // The firmware version text is appended directly after the resource text; no
                // separator is added here.
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerProST") + proUsbStFrimwareVersion;
            }
            else if (_lastDirectUsbStatus)
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Tick_Mark_Circle_1398913.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblDirectUsb");
            }
            else
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerNone");
                // The lists are cleared only in this branch, where no programmer is reported.
                ClearAllLists();
            }
        }  

        /// <summary>
        /// The argument is a resource key. A key that is not found makes the indexer return null,
        /// and ToString then throws NullReferenceException.
        /// </summary>
        public void changeMonitorsProgramLabel(string name)
        {
            insideUnits.lblProgramPanel.Text = Resources[name].ToString();
        }

        public void changeReadMonitorLabel(string name)
        {
            insideUnits.lblReadDevice.Text = Resources[name].ToString();
        }

        #endregion
    }

}
