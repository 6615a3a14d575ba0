/*
 * Builds the main window's navigation and programmer status display, and the grid that maps panel
 * buttons to apartments. ChangePage swaps one of the page instances into cntMainContent and sets
 * the title, back-button visibility and, for some pages, the window height; the back button
 * compares that content by reference to pick where to go. The three _last*Status flags choose the
 * programmer label in UpdateComunicationTabstrip and the connection sequence in SearchConnected.
 * FillKeyboardGrid draws _panelToEdit.ButtonList against _apartmentList, and btnAssignButton_Click
 * edits one entry and redraws the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ARCL.Common.Hexfile;
using PROv3Libraries;
using STM32.Devices;
using HardwareCommunicator;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media;
using PRO_3_Manager.Classes;
using System.Windows.Media.Animation;
using PRO_3_Manager.Resources;
using Xceed.Wpf.Toolkit;
using System.Windows.Resources;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The three USB flags are read together: UpdateComunicationTabstrip and SearchConnected
        /// both treat the CDN and PRO flags as mutually exclusive choices and look at the ST flag
        /// only when neither of those two is set alone.
        /// </summary>
        public bool _lastProUsbStatus = false;
        public bool _lastCdnUsbStatus = false;
        public bool _lastProUsbSTStatus = false;
        /// <summary>
        /// Set true by the two xpro800 pages and false by umpro, so that returning to "insideUnits"
        /// restores the 700 height. The other pages leave it as it is.
        /// </summary>
        private bool _isXpro800Interface = false;

        #region Private Fields
        /// <summary>
        /// Both communicators are passed by ref to GetConnectedProV3Devices, so that call may
        /// replace these instances.
        /// </summary>
        private HardwareCommunicatorClass hwSender;
        private HardwareCommunicatorClass hwChecker;
        private CommunicationClass communicator;
        private List<ApartmentEntry> _apartmentList;
        /// <summary>
        /// Holds the most recent device scan and is returned by SearchConnected.
        /// </summary>
        private List<ProV3DeviceClass> _detectedDevices;
        /// <summary>
        /// Must be set before FillKeyboardGrid or btnAssignButton_Click runs; both index its
        /// ButtonList directly.
        /// </summary>
        private ProV3PanelClass _panelToEdit;
        #endregion

        #region Interface Pages
        /// <summary>
        /// Each page is a single kept instance, so its state survives navigation, and
        /// btnNavigationBack_Click can compare cntMainContent.Content against these references.
        /// </summary>
        public Dashboard dashboard;
        public Apartments apartments;
        public Panels panels;
        public Software software;
        public Devices devices;
        public VideoSW2Mini videoSW2;
        public Pro_IO proIO;
        public InsideUnits insideUnits;
        public Multigate multigate;
        #endregion

        #region Main Methods
        /// <summary>
        /// An unrecognised key matches no case and leaves the window unchanged. Height is set only
        /// for dashboard (600), panels (650), the two xpro800 pages (700) and insideUnits when
        /// _isXpro800Interface is true, so every other page keeps whatever height the previous page
        /// left.
        /// </summary>
        public void ChangePage(string page)
        {
            switch (page)
            {
                case "dashboard":
                    Height = 600;
                    btnNavigationBack.Visibility = System.Windows.Visibility.Hidden;
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Hidden;
                    cntMainContent.Content = dashboard;
                    break;
                case "apartments":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("btnApartments");
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;

                    cntMainContent.Content = apartments;
                    break;
                case "panels":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("btnPanelsTitle");
                    // SelectedItem may be null or not a ProV3DeviceClass. The resulting
                    // NullReferenceException or InvalidCastException is swallowed, and the generic
                    // panels title set just above stays in place.
                    try
                    {
                        if (((ProV3DeviceClass) panels.dgdPanelContent.SelectedItem).DevType == ProV3DeviceClass.eDevType.Zss_P)
                        {
                            lblTopBarTitle.Content = (string)FindResource("btnPanelZSsTitle");
                        }
                    }
                    catch (Exception)
                    {
                    }

                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    cntMainContent.Content = panels;
                    Height = 650;
                    break;
                case "monitors":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string) FindResource("btnMonitorsTitle");
                    // Stores the title so that a later "insideUnits" navigation, which does not
                    // know which device type was chosen, can show the same title.
                    insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    // The same insideUnits page serves monitors, UMPRO and both xpro800 variants.
                    // SetInterface switches it to the chosen device type before it is shown.
                    insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.Indoor_M);
                    cntMainContent.Content = insideUnits;
                    break;
                case "software":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("btnSoftware"); 
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;

                    cntMainContent.Content = software;
                    break;
                case "selectDevice":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("SelectDevice");
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;

                    cntMainContent.Content = devices;
                    break;
                case "videoSW2":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("VideoSW2Mini"); 
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;

                    cntMainContent.Content = videoSW2;
                    break;
                case "proIO":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("ProIO");
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;

                    cntMainContent.Content = proIO;
                    break;
                case "umpro":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("UMPRO");
                    insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.UMPRO_M);
                    cntMainContent.Content = insideUnits;
                    _isXpro800Interface = false;
                    break;
                case "xpro800":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("btnXPro800Title");
                    insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.xPro_M);
                    cntMainContent.Content = insideUnits;
                    Height = 700;
                    _isXpro800Interface = true;
                    break;
                case "xpro800video":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string)FindResource("btnXPro800VideoTitle");
                    insideUnitsTopBarContent = lblTopBarTitle.Content.ToString();
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    insideUnits.insideUnitsSettings.SetInterface(ProV3DeviceClass.eDevType.xPro_Vid_M);
                    cntMainContent.Content = insideUnits;
                    Height = 700;
                    _isXpro800Interface = true;
                    break;
                case "insideUnits":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    // The field is empty until one of the monitors, umpro or xpro800 pages has
                    // been opened, so btnMonitors is the fallback title.
                    if (insideUnitsTopBarContent == "")
                    {
                        lblTopBarTitle.Content = (string) FindResource("btnMonitors");
                    }
                    else
                    { 
                        lblTopBarTitle.Content = insideUnitsTopBarContent;
                    }
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    cntMainContent.Content = insideUnits;
                    if (_isXpro800Interface)
                    {
                        Height = 700;
                    }
                    break;
                case "multigate":
                    btnNavigationBack.Visibility = System.Windows.Visibility.Visible;
                    lblTopBarTitle.Content = (string) FindResource("btnMultigateTitle");
                    lblTopBarTitle.Visibility = System.Windows.Visibility.Visible;
                    cntMainContent.Content = multigate;
                    break;
            }
        }

        private string proUsbStFrimwareVersion = "";
        private string insideUnitsTopBarContent = "";

        /// <summary>
        /// Rebuilds the keyboard grid from scratch, so it can be called again after any ButtonList
        /// change. Row 0 holds headers in columns 1 and 2. Every button then gets one row with an
        /// assign button in column 0, its apartment number in column 1 and the apartment
        /// description in column 2.
        /// </summary>
        public void FillKeyboardGrid()
        {
            // Both children and row definitions are cleared; otherwise repeated calls would stack
            // rows and controls.
            panels.panelkeyboard.grdKeyboard.Children.Clear();
            panels.panelkeyboard.grdKeyboard.RowDefinitions.Clear();
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = GridLength.Auto;
            panels.panelkeyboard.grdKeyboard.RowDefinitions.Add(rowDef);
            var txtAparment = new TextBlock();
            // Uses this window's own Resources indexer, not FindResource, so the key must exist in
            // the window's dictionary.
            txtAparment.Text = (string) Resources["lblKeyboardTitleApartment"];
            txtAparment.FontSize = 20.0;
            txtAparment.TextWrapping = TextWrapping.WrapWithOverflow;
            txtAparment.VerticalAlignment = VerticalAlignment.Center;
            txtAparment.HorizontalAlignment = HorizontalAlignment.Stretch;
            txtAparment.TextAlignment = TextAlignment.Center;
            panels.panelkeyboard.grdKeyboard.Children.Add(txtAparment);
            Grid.SetColumn(txtAparment, 1);
            Grid.SetRow(txtAparment, 0);
            TextBlock txtName = new TextBlock();
            txtName.Text = (string)Resources["lblKeyboardTitleName"];
            txtName.FontSize = 20.0;
            txtName.TextWrapping = TextWrapping.WrapWithOverflow;
            txtName.VerticalAlignment = VerticalAlignment.Center;
            txtName.HorizontalAlignment = HorizontalAlignment.Stretch;
            txtName.TextAlignment = TextAlignment.Center;
            panels.panelkeyboard.grdKeyboard.Children.Add(txtName);
            Grid.SetColumn(txtName, 2);
            Grid.SetRow(txtName, 0);
            // Buttons are listed in reverse. Grid row i+1 shows entry Count-i-1, so with 3 buttons
            // row 1 shows ButtonList[2] and row 3 shows ButtonList[0].
            for (int i = 0; i < _panelToEdit.ButtonList.Count; i++)
            {
                rowDef = new RowDefinition();
                rowDef.Height = GridLength.Auto;
                panels.panelkeyboard.grdKeyboard.RowDefinitions.Add(rowDef);
                Button btnSetApartment = new Button();
                btnSetApartment.Width = 45;
                btnSetApartment.Height = 41;
                btnSetApartment.Margin = new Thickness(5, 5, 5, 5);
                Image btnPic = new Image();
                btnPic.Source = new BitmapImage(new Uri("Resources/Panel_Button.png", UriKind.Relative));
                btnSetApartment.Content = btnPic;
                btnSetApartment.Click += btnAssignButton_Click;
                // Stores the real list index, not the row, so the click handler can write back to
                // the right entry despite the reversed order.
                btnSetApartment.CommandParameter = _panelToEdit.ButtonList.Count - i - 1;
                Label txtKeyboard = new Label();
                txtKeyboard.Content = _panelToEdit.ButtonList[_panelToEdit.ButtonList.Count - i - 1];
                txtKeyboard.FontSize = 20.0;
                txtKeyboard.VerticalAlignment = VerticalAlignment.Center;
                txtKeyboard.HorizontalAlignment = HorizontalAlignment.Center;
    
                Label txtApartmentInfo = new Label();
                txtApartmentInfo.FontSize = 20.0;
                txtApartmentInfo.VerticalAlignment = VerticalAlignment.Center;
                // Matches the first apartment whose Number equals the button's value. With no
                // match, a centred "not found" text is shown instead of a left-aligned
                // description.
                var ap = _apartmentList.Find(e => e.Number == _panelToEdit.ButtonList[_panelToEdit.ButtonList.Count - i - 1]);
                if (ap != null)
                {
                    txtApartmentInfo.Content = ap.Description;
                    txtApartmentInfo.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    txtApartmentInfo.Content = Resources["lblApartmentNotFound"];
                    txtApartmentInfo.HorizontalAlignment = HorizontalAlignment.Center;
                }
                panels.panelkeyboard.grdKeyboard.Children.Add(btnSetApartment);
                Grid.SetColumn(btnSetApartment, 0);
                Grid.SetRow(btnSetApartment, i + 1);
                panels.panelkeyboard.grdKeyboard.Children.Add(txtKeyboard);
                Grid.SetColumn(txtKeyboard, 1);
                Grid.SetRow(txtKeyboard, i + 1);
                panels.panelkeyboard.grdKeyboard.Children.Add(txtApartmentInfo);
                Grid.SetColumn(txtApartmentInfo, 2);
                Grid.SetRow(txtApartmentInfo, i + 1);
            }
        }
        #endregion

        #region Events Methods
        #region Panel Page
        /// <summary>
        /// Reads the list index from CommandParameter, opens SelectApartment preset to the current
        /// value and stores the chosen apartment only when the dialog returns true. The grid labels
        /// are built once as copies, so FillKeyboardGrid must run again for the change to show.
        /// </summary>
        private void btnAssignButton_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter holds a boxed int from FillKeyboardGrid; Convert.ToInt16 limits it
            // to the Int16 range.
            int btnNumber = Convert.ToInt16(((System.Windows.Controls.Button)sender).CommandParameter);
            var window = new SelectApartment(_apartmentList, _panelToEdit.ButtonList[btnNumber]);
            if (window.ShowDialog() == true)
            {
                _panelToEdit.ButtonList[btnNumber] = window.Apartment;
                FillKeyboardGrid();
            }
        }
        #endregion
        #region Top Bar Buttons Events
        private void btnNavigationBack_Click(object sender, RoutedEventArgs e)
        {
            // The proIO and videoSW2 pages go back to the device selection page; every other page
            // returns to the dashboard.
            if (cntMainContent.Content == proIO || cntMainContent.Content == videoSW2)
            {
                ChangePage("selectDevice");
            }
            else
            {
                ChangePage("dashboard");
            }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings win = new Settings();
            win.ShowDialog();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            About win = new About();
            win.ShowDialog();
            
        }
        #endregion

        #endregion

        #region Monitors Page
        /// <summary>
        /// These label setters take a resource key rather than text. The key must exist in this
        /// window's Resources; a missing key gives null, and ToString then throws.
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
        #region Panels Page
        public void changePanelsProgramLabel(string name)
        {
           panels.lblProgramPanel.Text = Resources[name].ToString();
        }
        public void changeReadPanelLabel(string name)
        {
            panels.lblReadMonitor.Text = Resources[name].ToString();
        }
        #endregion
        #region ProIO Page
        public void changeProIOProgramLabel(string name)
        {
            proIO.lblProgramProIO.Text = Resources[name].ToString();
        }
        public void changeReadProIOLabel(string name)
        {
            proIO.lblReadProIO.Text = Resources[name].ToString();
        }
        #endregion
        #region VideoSW2 Page
        public void changeVideoSW2ProgramLabel(string name)
        {
            videoSW2.lblProgramVideoSW2.Text = Resources[name].ToString();
        }
        public void changeReadVideoSW2Label(string name)
        {
            videoSW2.lblReadVideoSW2.Text = Resources[name].ToString();
        }
        #endregion
        #region Dashboard
        /// <summary>
        /// Chooses the dashboard icon and text from the USB flags. Both CDN and PRO set shows the
        /// error cross, exactly one set shows a tick with that programmer's label, and otherwise
        /// the ST flag decides between a tick with the firmware version appended and the "none"
        /// state.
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
                // proUsbStFrimwareVersion is appended as-is, so an empty value shows the bare
                // label.
                dashboard.lblProgrammer.Content = ((string) FindResource("lblProgrammerProST")) + proUsbStFrimwareVersion;
            }
            else
            {
                dashboard.imgProgrammerStatus.Source = new BitmapImage(new Uri("Resources/if_Close_Icon_Circle_1398920.png", UriKind.Relative));
                dashboard.lblProgrammer.Content = (string)FindResource("lblProgrammerNone");
                // Only the no-programmer case clears the lists, so device data stays on screen
                // while any programmer remains detected.
                ClearAllLists();
            }
        }
        #endregion
        #region Communication Methods
        /// <summary>
        /// Runs the connection sequence that matches the detected programmer and returns the
        /// scanned devices, or null when no branch applies. With CDN and PRO both set, the first
        /// two branches are skipped and the result depends only on the ST flag. Exceptions are
        /// logged, not rethrown, and the method then returns whatever _detectedDevices already
        /// held, possibly a previous scan.
        /// </summary>
        private List<ProV3DeviceClass> SearchConnected()
        {
            if (_lastCdnUsbStatus && !_lastProUsbStatus)
            {
                try
                {
                    this.hwSender.InitializeDeviceSendingProcess("ACOCDN");
                    // RTS is raised before scanning in this branch; x records whether setting it
                    // succeeded.
                    bool x = this.hwSender.SetRTS(true);

                    int counter = 0;
                    // Retries after an FTDI reset with a 10 ms pause. The check comes before each
                    // retry, so counter runs 0 to 10: at most 11 retries, 12 attempts in all.
                    // After that the scan goes ahead even if RTS never came up.
                    while (!x)
                    {
                        if (counter > 10)
                        {
                            break;
                        }

                        this.hwSender.ResetFTDI();

                        x = this.hwSender.SetRTS(true);
                        Thread.Sleep(10);
                        ++counter;
                    }

                    // Short pause after raising RTS before the device query starts.
                    Thread.Sleep(25);

                    this._detectedDevices = this.communicator.GetConnectedProV3Devices(ref this.hwSender, ref this.hwChecker);

                    // RTS is dropped after the scan, and the 150 ms pause comes before the sending
                    // process is finalised.
                    x = this.hwSender.SetRTS(false);

                    Thread.Sleep(150);
                    this.hwSender.FinalizeDeviceSendingProcess();
                }
                catch (Exception ex)
                {
                    SaveToLog(ex);
                }
            }
            else if (!_lastCdnUsbStatus && _lastProUsbStatus) // Programming by PRO-USB
            {
                try
                {
                    this.hwSender.InitializeDeviceSendingProcess("PROUSB");
                    // In the PRO-USB branch RTS is driven low, the opposite of the CDN branch, and
                    // no finalise step follows the scan.
                    bool x = this.hwSender.SetRTS(false);
                    this._detectedDevices = this.communicator.GetConnectedProV3Devices(ref this.hwSender, ref this.hwChecker);
                }
                catch (Exception ex)
                {
                    SaveToLog(ex);
                }
            }
            else if (_lastProUsbSTStatus) 
            {
                try
                {
                    // The ST programmer branch skips initialisation and RTS and queries directly
                    // with the current communicators.
                    this._detectedDevices = this.communicator.GetConnectedProV3Devices(ref this.hwSender, ref this.hwChecker);
                }
                catch (Exception ex)
                {
                    SaveToLog(ex);
                }
            }
            else
            {
                // Callers must handle null, which means no usable programmer flag was set. An
                // empty list would instead come from a scan that found nothing.
                return null;
            }

            return this._detectedDevices;
        }
        #endregion 
    }
}
