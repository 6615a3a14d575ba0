/*
 * Code-behind for a WPF panel that shows and edits the settings of one intercom inside unit.
 * setData keeps the device object and loads its values into the controls, passing from the xPRO800
 * loader through the MPRO7 loader to the UMPRO4 loader, with firmware-based enabling for MPRO7
 * units. SetInterface separately chooses which controls are visible for a device type and sets the
 * main window height. Most event handlers write each change back to the stored device and mirror
 * it in private bool fields. Three collapsible sections act as an accordion, where opening one
 * closes the other two.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using PROv3Libraries;

namespace PROv3Manager
{
 /// <summary>
 /// Lógica de interacción para InsideUnitsSettings.xaml
 /// </summary>
 public partial class InsideUnitsSettings : UserControl
 {
  /// <summary>
  /// Mirror of the configuration mode: true means configuration comes from the dipswitch and the
  /// address controls are disabled, while the switch itself shows the opposite (on means memory).
  /// </summary>
  private bool dipswitch;
  private bool intercomNew;
  private bool abilityToAutoOpening;
  private bool abilityToPreview;
  private bool enableAutoOpening;
  private bool enablePreview;
  private bool enableAutoCallEnd;
  /// <summary>
  /// Each section flag is true while that section is expanded; each Toggle...Interface method flips
  /// its own flag and clears the other two.
  /// </summary>
  private Boolean toggledAudioSettingsInterface = false;
  private Boolean toggledVideoSettingsInterface = false;
  private Boolean toggledOtherSettingsInterface = true;
  /// <summary>
  /// Right-pointing arrow shown on a collapsed section header; triangle2 is the down-pointing arrow
  /// for an expanded one.
  /// </summary>
  private PointCollection triangle1;
  private PointCollection triangle2;
  /// <summary>
  /// Device last passed to setData. Handlers cast it to the model class they need and ignore the
  /// exception when it is null or not that class.
  /// </summary>
  private Object currentDevice;
  public bool first = true;

  /// <summary>
  /// Device type whose layout SetInterface last applied.
  /// </summary>
  public ProV3DeviceClass.eDevType actualDevTypeInterface;

  public InsideUnitsSettings()
  {
   // The arrows must exist before the view toggles below assign them to the header polygons.
   this.triangle1 = MakeTriangle(true);
   this.triangle2 = MakeTriangle(false);
   InitializeComponent();
   // Both flags start false, so the negation collapses the audio and video sections. The other
   // section's flag starts true, but its view is not changed here, so it keeps its state from the
   // XAML.
   ToggleAudioSettingsView(!toggledAudioSettingsInterface);
   ToggleVideoSettingsView(!toggledVideoSettingsInterface);
   // Starts with the UMPRO4 layout. SetInterface skips the window height and the device selector
   // when no main window is set.
   SetInterface(ProV3DeviceClass.eDevType.eDT_UMPRO4);
  }

  /// <summary>
  /// Returns three points in a 10-unit box: with first true, (0,0),(8,5),(0,10) form an arrow
  /// pointing right; otherwise (0,2),(10,2),(5,10) form an arrow pointing down.
  /// </summary>
  PointCollection MakeTriangle(bool first)
  {
   List<Point> points = new List<Point>();
   Point point1 = new Point(0, 0);
   Point point2 = new Point(8, 5);
   Point point3 = new Point(0, 10);
   if (!first)
   {
    point1 = new Point(0, 2);
    point2 = new Point(10, 2);
    point3 = new Point(5, 10);
   }
   points.Add(point1);
   points.Add(point2);
   points.Add(point3);
   PointCollection triangle = new PointCollection(points);

   return triangle;
  }

  public void setData(ref Object device)
  {
   // Stored before loading so that setRadioButton and any handler raised while the controls are
   // filled write to this device. Types outside the cases below are stored but load nothing.
   this.currentDevice = device;
   switch (((ProV3DeviceClass)device).DevType)
   {
    // The loaders chain: xPRO800 runs the MPRO7 loader, which runs the UMPRO4 loader, so each
    // device class must be usable as the next one down.
    case ProV3DeviceClass.eDevType.eDT_xPRO800:
    case ProV3DeviceClass.eDevType.eDT_xPRO800V:
     setXPro800Data((ProV3xPro800Class)device);
     break;
    case ProV3DeviceClass.eDevType.eDT_MPRO7:
     setMpro7Data((ProV3Mpro7Class)device);
     break;
    case ProV3DeviceClass.eDevType.eDT_UMPRO4:
    case ProV3DeviceClass.eDevType.eDT_UPRO:
     setUMpro4Data((ProV3UMpro4Class)device);
     break;
   }
  }

  private void setUMpro4Data(ProV3UMpro4Class umpro4)
  {
   // Re-enables every firmware-gated control first so that gating from a previous device does not
   // carry over; setMpro7Data may disable them again afterwards.
   this.tsConfigDipswitch.IsEnabled = true;
   this.txtNewAdministratorPassword.IsEnabled = true;
   this.tglAbilityToAutoOpening.IsEnabled = true;
   this.tglAbilityToPreview.IsEnabled = true;
   this.tglEnableAutoOpening.IsEnabled = true;
   this.tglEnablePreview.IsEnabled = true;
   this.tglEnableAutoCallEnd.IsEnabled = true;
   this.setIntercomNew(umpro4.IntercomNew);
   this.setAbilityOpening(umpro4.AbilityToAutoOpening);
   this.setAbilityPreview(umpro4.AbilityToPreview);
   this.setEnableOpening(umpro4.EnableAutoOpening);
   this.setEnablePreview(umpro4.EnablePreview);
   this.setEnableAutoCallEnd(umpro4.EnableAutoCallEnd);
   // Also enables or disables the address controls and the intercom toggle through
   // ToggleDipswitchMemoryInterface.
   this.setModeConfigFromDpsw(umpro4.ModeConfigFromDpsw1);
   // Pads to four digits, so 42 becomes "0042". Four characters is exactly the length at which the
   // text-changed handler writes the password back.
   this.txtNewAdministratorPassword.Text = umpro4.Password.ToString("D4");
  }

  private void setMpro7Data(ProV3Mpro7Class mpro7)
  {
   this.setUMpro4Data(mpro7);
   // setRadioButton also writes the value back to currentDevice before it checks the matching
   // button.
   this.setRadioButton(mpro7.RingGlobalType);
   // Only the MPRO7 type parses its version string; an xPRO800 passed down through here skips the
   // whole block.
   if (mpro7.DevType == ProV3DeviceClass.eDevType.eDT_MPRO7)
   {
    Version firmwareVersion = Version.Parse(mpro7.SoftVerString);
    if (mpro7.SoftVer != 0)
    {
     // Only eDT_MPRO7 with a non-zero SoftVer gets firmware gating. Other models keep the
     // IsEnabled state set by setUMpro4Data.
     SetInterfaceToFirmware(firmwareVersion);
    }
   }
  }

  private void setXPro800Data(ProV3xPro800Class xpro800)
  {
   this.setMpro7Data(xpro800);
   // An F2 time of 0 selects the first mode, and any other value selects the second. The F2
   // handler enables the time field only for the second mode.
   if (xpro800.ActiveF2Time == 0)
   {
    this.rbF2OperatingMode1.IsChecked = true;
   }
   else
   {
    this.rbF2OperatingMode2.IsChecked = true;
   }
  }

  private void SetInterfaceToFirmware(Version firmwareVersion)
  {
   //Firmware version 3.0.7
   Version firmwareVersionLess7 = Version.Parse("3.0.7");
   //Firmware version 3.0.9
   Version firmwareVersionLess9 = Version.Parse("3.0.9");
   // Example: firmware 3.0.8 passes the first check, so the dipswitch switch and the password are
   // enabled. It is below 3.0.9, so the other settings stay disabled.
   if (firmwareVersion < firmwareVersionLess7)
   {
    //Insides Units Settings
    this.tsConfigDipswitch.IsEnabled = false;
    this.updAddressInsideUnit.IsEnabled = false;
    this.updAddressIntercome.IsEnabled = false;
    this.tglIntercomNew.IsEnabled = false;
    this.txtNewAdministratorPassword.IsEnabled = false;
   }
   else
   {
    // The address controls and the intercom toggle are not re-enabled here; they keep the state
    // set by setModeConfigFromDpsw.
    this.tsConfigDipswitch.IsEnabled = true;
    this.txtNewAdministratorPassword.IsEnabled = true;
   }
   if (firmwareVersion < firmwareVersionLess9)
   {
    //Other Settings
    this.tglAbilityToAutoOpening.IsEnabled = false;
    this.tglAbilityToPreview.IsEnabled = false;
    this.tglEnableAutoOpening.IsEnabled = false;
    this.tglEnablePreview.IsEnabled = false;
    this.tglEnableAutoCallEnd.IsEnabled = false;
    this.updConversationTime.IsEnabled = false;
   }
   else
   {
    //Other Settings
    this.tglAbilityToAutoOpening.IsEnabled = true;
    this.tglAbilityToPreview.IsEnabled = true;
    this.tglEnableAutoOpening.IsEnabled = true;
    this.tglEnablePreview.IsEnabled = true;
    this.tglEnableAutoCallEnd.IsEnabled = true;
   }
  }

  //Audio Settings
  public void setIntercomNew(bool _new)
  {
   // Each setter below updates the switch and its mirror field together.
   this.tglIntercomNew.IsOn = _new;
   this.intercomNew = _new;
  }

  public void setAbilityOpening(bool _opening)
  {
   // Inverted: the switch shows on when the value is false, so AbilityToAutoOpening true appears
   // as off. TglAbilityToAutoOpening_Checked reverses it the same way.
   this.tglAbilityToAutoOpening.IsOn = !_opening;
   this.abilityToAutoOpening = _opening;
  }

  public void setAbilityPreview(bool _preview)
  {
   // Inverted in the same way as setAbilityOpening.
   this.tglAbilityToPreview.IsOn = !_preview;
   this.abilityToPreview = _preview;
  }

  public void setEnableOpening(bool _opening)
  {
   this.tglEnableAutoOpening.IsOn = _opening;
   this.enableAutoOpening = _opening;
  }

  public void setEnablePreview(bool _preview)
  {
   this.tglEnablePreview.IsOn = _preview;
   this.enablePreview = _preview;
  }

  public void setEnableAutoCallEnd(bool _callEnd)
  {
   this.tglEnableAutoCallEnd.IsOn = _callEnd;
   this.enableAutoCallEnd = _callEnd;
   // Conversation time can only be edited while automatic call end is on.
   this.updConversationTime.IsEnabled = _callEnd;
  }
  //Global Ring Type
  public void setRadioButton(byte x)
  {
   // Writes the ring type to the device. Any failure, such as currentDevice being null or not a
   // ProV3Mpro7Class, is ignored, and the buttons are still updated.
   try
   {
    ((ProV3Mpro7Class)currentDevice).RingGlobalType = x;
   }
   catch { };
   // Values 1 to 8 check the matching button; any other value leaves the buttons as they are.
   switch (x)
   {
    case 1:
     this.rb1.IsChecked = true;
     break;
    case 2:
     this.rb2.IsChecked = true;
     break;
    case 3:
     this.rb3.IsChecked = true;
     break;
    case 4:
     this.rb4.IsChecked = true;
     break;
    case 5:
     this.rb5.IsChecked = true;
     break;
    case 6:
     this.rb6.IsChecked = true;
     break;
    case 7:
     this.rb7.IsChecked = true;
     break;
    case 8:
     this.rb8.IsChecked = true;
     break;
   }
  }

  public void setModeConfigFromDpsw(ProV3UMpro4Class.ModeConfigFromDpsw config)
  {
   // A value other than Dipswitch or Memory keeps the previous dipswitch state, and the address controls
   // follow that.
   if (config == ProV3UMpro4Class.ModeConfigFromDpsw.Dipswitch)
   {
    this.tsConfigDipswitch.IsOn = false;
    this.dipswitch = true;
   }
   else if (config == ProV3UMpro4Class.ModeConfigFromDpsw.Memory)
   {
    this.tsConfigDipswitch.IsOn = true;
    this.dipswitch = false;
   }
   ToggleDipswitchMemoryInterface(dipswitch);
  }

  public void SetInterface(ProV3DeviceClass.eDevType devType)
  {
   // Resets every section to visible first, because each per-type method below only collapses or
   // hides. Without this, controls hidden for a previous type would stay hidden.
   ShowAllInterface();
   MainWindow main = ((MainWindow)Application.Current.MainWindow);
   // eDT_NotDeclared and eDT_PrzystawkaIP keep the full layout and leave the window height unchanged.
   switch (devType)
   {
    // The window height is set per type: 620 for xPRO800, 650 for xPRO800V, and 600 for UMPRO4,
    // UPRO and MPRO7.
    case ProV3DeviceClass.eDevType.eDT_xPRO800:
     XPro800InterfaceSet();
     if (main != null)
      main.Height = 620;
     break;
    case ProV3DeviceClass.eDevType.eDT_xPRO800V:
     XPro800VideoInterfaceSet();
     if (main != null)
      main.Height = 650;
     break;
    case ProV3DeviceClass.eDevType.eDT_UMPRO4:
     UMPro4InterfaceSet();
     if (main != null)
      main.Height = 600;
     break;
    case ProV3DeviceClass.eDevType.eDT_UPRO:
     UproInterfaceSet();
     if (main != null)
      main.Height = 600;
     break;
    case ProV3DeviceClass.eDevType.eDT_MPRO7:
     Mpro7InterfaceSet();
     if (main != null)
      main.Height = 600;
     break;
    case ProV3DeviceClass.eDevType.eDT_NotDeclared:
     break;
    case ProV3DeviceClass.eDevType.eDT_PrzystawkaIP:
     break;
   }
   actualDevTypeInterface = devType;
   // Selects the entry in the main window's device selector that has the same type. The items must
   // be MainWindow.Device, and any failure is ignored. If several entries match, the last one ends
   // up selected.
   try
   {
    if (main != null)
    {
     foreach (Object itm in main.btnDeviceSelect.Items)
     {
      if (((MainWindow.Device)itm).DevType == devType)
      {
       main.btnDeviceSelect.SelectedItem = itm;
      }
     }
    }
   }
   catch
   { }
  }

  private void ShowAllInterface()
  {
   lblInsideUnitAudioSettings.Visibility = System.Windows.Visibility.Visible;
   btnShowAllAudioSettings.Visibility = System.Windows.Visibility.Visible;
   lblRingVolume.Visibility = System.Windows.Visibility.Visible;
   lblRingVolumeValue.Visibility = System.Windows.Visibility.Visible;
   gdRingVolumeSlider.Visibility = System.Windows.Visibility.Visible;
   lblConversationVolume.Visibility = System.Windows.Visibility.Visible;
   lblConversationVolumeValue.Visibility = System.Windows.Visibility.Visible;
   gdConversationVolumeSlider.Visibility = System.Windows.Visibility.Visible;
   lblRingGlobalType.Visibility = System.Windows.Visibility.Visible;
   rb1.Visibility = System.Windows.Visibility.Visible;
   rb2.Visibility = System.Windows.Visibility.Visible;
   rb3.Visibility = System.Windows.Visibility.Visible;
   rb4.Visibility = System.Windows.Visibility.Visible;
   rb5.Visibility = System.Windows.Visibility.Visible;
   rb6.Visibility = System.Windows.Visibility.Visible;
   rb7.Visibility = System.Windows.Visibility.Visible;
   rb8.Visibility = System.Windows.Visibility.Visible;

   lblInsideUnitVideoSettings.Visibility = System.Windows.Visibility.Visible;
   btnShowAllVideoSettings.Visibility = System.Windows.Visibility.Visible;
   lblBrightness.Visibility = System.Windows.Visibility.Visible;
   lblBrightnessValue.Visibility = System.Windows.Visibility.Visible;
   gdBrightnesSlider.Visibility = System.Windows.Visibility.Visible;
   lblVideoColor.Visibility = System.Windows.Visibility.Visible;
   lblVideoColorValue.Visibility = System.Windows.Visibility.Visible;
   gdVideoColorSlider.Visibility = System.Windows.Visibility.Visible;
   lblEnablePreview.Visibility = System.Windows.Visibility.Visible;
   tglEnablePreview.Visibility = System.Windows.Visibility.Visible;
   lblAbilityToPreview.Visibility = System.Windows.Visibility.Visible;
   tglAbilityToPreview.Visibility = System.Windows.Visibility.Visible;

   lblIntercomRingingAddress.Visibility = System.Windows.Visibility.Visible;
   updIntercomRingingAddress.Visibility = System.Windows.Visibility.Visible;
   lblF2OperatingMode.Visibility = System.Windows.Visibility.Visible;
   rbF2OperatingMode1.Visibility = System.Windows.Visibility.Visible;
   rbF2OperatingMode2.Visibility = System.Windows.Visibility.Visible;
   lblSecondsActiveF2Time.Visibility = System.Windows.Visibility.Visible;
   updActiveF2TimeActive.Visibility = System.Windows.Visibility.Visible;
  }

  private void ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType devType)
  {
   // UMPRO4 collapses all eight ring types; types other than UMPRO4 and the two xPRO800 models
   // change nothing.
   if (devType == ProV3DeviceClass.eDevType.eDT_UMPRO4)
   {
    this.rb1.Visibility = System.Windows.Visibility.Collapsed;
    this.rb2.Visibility = System.Windows.Visibility.Collapsed;
    this.rb3.Visibility = System.Windows.Visibility.Collapsed;
    this.rb4.Visibility = System.Windows.Visibility.Collapsed;
    this.rb5.Visibility = System.Windows.Visibility.Collapsed;
    this.rb6.Visibility = System.Windows.Visibility.Collapsed;
    this.rb7.Visibility = System.Windows.Visibility.Collapsed;
    this.rb8.Visibility = System.Windows.Visibility.Collapsed;
   }
   else if (devType == ProV3DeviceClass.eDevType.eDT_xPRO800 || devType == ProV3DeviceClass.eDevType.eDT_xPRO800V)
   {
    // Hidden, unlike Collapsed, keeps the layout space of buttons 5 to 8, so buttons 1 to 4 stay
    // in place.
    this.rb5.Visibility = System.Windows.Visibility.Hidden;
    this.rb6.Visibility = System.Windows.Visibility.Hidden;
    this.rb7.Visibility = System.Windows.Visibility.Hidden;
    this.rb8.Visibility = System.Windows.Visibility.Hidden;
   }
  }

  private void HideXProSettings()
  {
   lblIntercomRingingAddress.Visibility = System.Windows.Visibility.Collapsed;
   updIntercomRingingAddress.Visibility = System.Windows.Visibility.Collapsed;
   lblF2OperatingMode.Visibility = System.Windows.Visibility.Collapsed;
   rbF2OperatingMode1.Visibility = System.Windows.Visibility.Collapsed;
   rbF2OperatingMode2.Visibility = System.Windows.Visibility.Collapsed;
   lblSecondsActiveF2Time.Visibility = System.Windows.Visibility.Collapsed;
   updActiveF2TimeActive.Visibility = System.Windows.Visibility.Collapsed;
  }

  private void ShowLessVideoSettings(ProV3DeviceClass.eDevType devType)
  {
   lblBrightness.Visibility = System.Windows.Visibility.Collapsed;
   lblBrightnessValue.Visibility = System.Windows.Visibility.Collapsed;
   gdBrightnesSlider.Visibility = System.Windows.Visibility.Collapsed;
   lblVideoColor.Visibility = System.Windows.Visibility.Collapsed;
   lblVideoColorValue.Visibility = System.Windows.Visibility.Collapsed;
   gdVideoColorSlider.Visibility = System.Windows.Visibility.Collapsed;
   // Brightness and colour are hidden for every caller. Passing eDT_xPRO800 also hides preview and the
   // whole video header, which is why UproInterfaceSet passes it.
   if (devType == ProV3DeviceClass.eDevType.eDT_xPRO800)
   {
    lblEnablePreview.Visibility = System.Windows.Visibility.Collapsed;
    tglEnablePreview.Visibility = System.Windows.Visibility.Collapsed;
    lblAbilityToPreview.Visibility = System.Windows.Visibility.Collapsed;
    tglAbilityToPreview.Visibility = System.Windows.Visibility.Collapsed;
    btnShowAllVideoSettings.Visibility = System.Windows.Visibility.Collapsed;
    lblInsideUnitVideoSettings.Visibility = System.Windows.Visibility.Collapsed;
   }
  }

  /// <summary>
  /// The UPRO layout is the UMPRO4 layout with the preview toggles and the video header also
  /// collapsed.
  /// </summary>
  private void UproInterfaceSet()
  {
   UMPro4InterfaceSet();
   ShowLessVideoSettings(ProV3DeviceClass.eDevType.eDT_xPRO800);
  }

  /// <summary>
  /// UMPRO4 hides the whole audio section, every ring type, brightness and colour, and the
  /// xPRO-only rows, keeping only the preview toggles and header of the video section.
  /// </summary>
  private void UMPro4InterfaceSet()
  {
   //Audio Setting
   lblInsideUnitAudioSettings.Visibility = System.Windows.Visibility.Collapsed;
   btnShowAllAudioSettings.Visibility = System.Windows.Visibility.Collapsed;
   lblRingVolume.Visibility = System.Windows.Visibility.Collapsed;
   lblRingVolumeValue.Visibility = System.Windows.Visibility.Collapsed;
   gdRingVolumeSlider.Visibility = System.Windows.Visibility.Collapsed;
   lblConversationVolume.Visibility = System.Windows.Visibility.Collapsed;
   lblConversationVolumeValue.Visibility = System.Windows.Visibility.Collapsed;
   gdConversationVolumeSlider.Visibility = System.Windows.Visibility.Collapsed;
   lblRingGlobalType.Visibility = System.Windows.Visibility.Collapsed;
   ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.eDT_UMPRO4);
   ShowLessVideoSettings(ProV3DeviceClass.eDevType.eDT_UMPRO4);
   HideXProSettings();
  }

  /// <summary>
  /// MPRO7 keeps everything except the xPRO-only rows.
  /// </summary>
  private void Mpro7InterfaceSet()
  {
   HideXProSettings();
  }

  /// <summary>
  /// xPRO800 keeps ring types 1 to 4 and drops the video section, while XPro800VideoInterfaceSet
  /// keeps the video section.
  /// </summary>
  private void XPro800InterfaceSet()
  {
   ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.eDT_xPRO800);
   ShowLessVideoSettings(ProV3DeviceClass.eDevType.eDT_xPRO800);
  }

  private void XPro800VideoInterfaceSet()
  {
   ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.eDT_xPRO800V);
  }

  private void RadioButton_Checked(object sender, RoutedEventArgs e)
  {
   // The button's content must be its ring type number as text, for example "3", or int.Parse
   // throws.
   int x = int.Parse(((RadioButton)sender).Content.ToString());
   this.setRadioButton(Convert.ToByte(x));
  }

  private void TxtNewAdministratorPassword_TextChanged(object sender, TextChangedEventArgs e)
  {
   // Only a full four-digit entry is written, and Convert.ToUInt16 turns "0042" into 42. The
   // password goes to the row selected in the main window's inside units grid, not to
   // currentDevice, and any failure is ignored.
   if (this.txtNewAdministratorPassword.Text.Length == 4)
   {
    try
    {
     MainWindow mainWindow = ((MainWindow)Window.GetWindow(this));
     ((ProV3DeviceClass)mainWindow.insideUnits.dgdInsideUnits.SelectedItem).Password = Convert.ToUInt16(this.txtNewAdministratorPassword.Text);
    }
    catch { };
   }
  }

  private void TglEnablePreview_Checked(object sender, RoutedEventArgs e)
  {
   // The switch state is copied to the mirror field and then to currentDevice. The write is
   // skipped when the device is not a ProV3UMpro4Class.
   if (this.tglEnablePreview.IsOn)
   {
    this.enablePreview = true;
   }
   else
   {
    this.enablePreview = false;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).EnablePreview = this.enablePreview;
   }
   catch { };
  }

  private void TglAbilityToPreview_Checked(object sender, RoutedEventArgs e)
  {
   // Inverted, matching setAbilityPreview: switch on stores false.
   if (this.tglAbilityToPreview.IsOn)
   {
    this.abilityToPreview = false;
   }
   else
   {
    this.abilityToPreview = true;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).AbilityToPreview = this.abilityToPreview;
   }
   catch { };
  }

  private void TglEnableAutoOpening_Checked(object sender, RoutedEventArgs e)
  {
   if (this.tglEnableAutoOpening.IsOn)
   {
    this.enableAutoOpening = true;
   }
   else
   {
    this.enableAutoOpening = false;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).EnableAutoOpening = this.enableAutoOpening;
   }
   catch { };
  }

  private void TglAbilityToAutoOpening_Checked(object sender, RoutedEventArgs e)
  {
   // Inverted, matching setAbilityOpening: switch on stores false.
   if (this.tglAbilityToAutoOpening.IsOn)
   {
    this.abilityToAutoOpening = false;
   }
   else
   {
    this.abilityToAutoOpening = true;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).AbilityToAutoOpening = this.abilityToAutoOpening;
   }
   catch { };
  }

  private void TglEnableAutoCallEnd_Checked(object sender, RoutedEventArgs e)
  {
   // Also turns the conversation time field on or off, as setEnableAutoCallEnd does.
   if (this.tglEnableAutoCallEnd.IsOn)
   {
    this.enableAutoCallEnd = true;
    this.updConversationTime.IsEnabled = true;
   }
   else
   {
    this.enableAutoCallEnd = false;
    this.updConversationTime.IsEnabled = false;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).EnableAutoCallEnd = this.enableAutoCallEnd;
   }
   catch { };
  }

  private void ToggleDipswitchMemoryInterface(Boolean dipswitch)
  {
   // Dipswitch mode (true) disables the two address fields and the intercom toggle; memory mode
   // enables them.
   if (dipswitch)
   {
    this.updAddressInsideUnit.IsEnabled = false;
    this.updAddressIntercome.IsEnabled = false;
    this.tglIntercomNew.IsEnabled = false;
   }
   else
   {
    this.updAddressInsideUnit.IsEnabled = true;
    this.updAddressIntercome.IsEnabled = true;
    this.tglIntercomNew.IsEnabled = true;
   }
  }

  private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
  {
   // Switch on means configuration from memory and the address controls are enabled; off
   // means configuration from the dipswitch and they are disabled.
   if (this.tsConfigDipswitch.IsOn)
   {
    this.dipswitch = false;
   }
   else
   {
    this.dipswitch = true;
   }
   try
   {
    // The mode is written to the device before the controls are refreshed. A failed write is
    // ignored, and the controls still follow the switch.
    if (this.dipswitch)
    {
     ((ProV3UMpro4Class)this.currentDevice).ModeConfigFromDpsw1 = ProV3UMpro4Class.ModeConfigFromDpsw.Dipswitch;
    }
    else
    {
     ((ProV3UMpro4Class)this.currentDevice).ModeConfigFromDpsw1 = ProV3UMpro4Class.ModeConfigFromDpsw.Memory;
    }
   }
   catch { };
   ToggleDipswitchMemoryInterface(dipswitch);
  }

  private void TglIntercomNew_Checked(object sender, RoutedEventArgs e)
  {
   if (this.tglIntercomNew.IsOn)
   {
    this.intercomNew = true;
   }
   else
   {
    this.intercomNew = false;
   }
   try
   {
    ((ProV3UMpro4Class)this.currentDevice).IntercomNew = this.intercomNew;
   }
   catch { };
  }

  private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
  {
   // Marks any typed text that contains a non-digit as handled, which stops it, so "7" goes
   // through and "a" is rejected.
   Regex regex = new Regex("[^0-9]+");
   e.Handled = regex.IsMatch(e.Text);
  }

  private void RadioButtonF2_Checked(object sender, RoutedEventArgs e)
  {
   // The second mode enables the F2 time field; the first disables it and writes a time of 0.
   if (this.rbF2OperatingMode2.IsChecked == true)
   {
    this.updActiveF2TimeActive.IsEnabled = true;
   }
   else
   {
    this.updActiveF2TimeActive.IsEnabled = false;
    // Pulse is a F2 time of 0. Relies on currentDevice being a ProV3xPro800Class. Only
    // setXPro800Data sets these buttons, and they are collapsed for other models.
    ((ProV3xPro800Class)this.currentDevice).ActiveF2Time = 0;
   }
  }

  /*Audio Settings*/
  private void ToggleAudioSettingsView(Boolean toggleOff)
  {
   // toggleOff collapses the panel and shows the right-pointing arrow; otherwise the panel is
   // visible with the down arrow.
   if (toggleOff)
   {
    this.wpAudioSettings.Visibility = System.Windows.Visibility.Collapsed;
    this.pAudioSettings.Points = triangle1;
   }
   else
   {
    this.wpAudioSettings.Visibility = System.Windows.Visibility.Visible;
    this.pAudioSettings.Points = triangle2;
   }
  }

  private void ToggleAudioSettingsInterface()
  {
   // The current flag is passed as toggleOff, so a closed section (false) opens and an open one
   // closes before the flag flips. The other two sections are then forced closed, so at most one
   // section is open after this call.
   this.ToggleAudioSettingsView(toggledAudioSettingsInterface);
   toggledAudioSettingsInterface = !toggledAudioSettingsInterface;
   //Toggle Off Video Settings && Other Settings
   toggledOtherSettingsInterface = false;
   toggledVideoSettingsInterface = false;
   ToggleVideoSettingsView(!toggledVideoSettingsInterface);
   ToggleOtherSettingsView(!toggledOtherSettingsInterface);
  }

  private void btnShowAllAudioSettings_Click(object sender, RoutedEventArgs e)
  {
   ToggleAudioSettingsInterface();
  }

  private void lblInsideUnitAudioSettings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
   this.ToggleAudioSettingsInterface();
  }

  /*Video Settings*/
  private void ToggleVideoSettingsView(Boolean toggleOff)
  {
   if (toggleOff)
   {
    this.wpVideoSettings.Visibility = System.Windows.Visibility.Collapsed;
    this.pVideoSettings.Points = triangle1;
   }
   else
   {
    this.wpVideoSettings.Visibility = System.Windows.Visibility.Visible;
    this.pVideoSettings.Points = triangle2;
   }
  }

  private void ToggleVideoSettingsInterface()
  {
   // Same accordion step as ToggleAudioSettingsInterface, for the video section.
   this.ToggleVideoSettingsView(toggledVideoSettingsInterface);
   toggledVideoSettingsInterface = !toggledVideoSettingsInterface;
   //Toggle Off Audio Settings && Other Settings
   toggledOtherSettingsInterface = false;
   toggledAudioSettingsInterface = false;
   ToggleOtherSettingsView(!toggledOtherSettingsInterface);
   ToggleAudioSettingsView(!toggledAudioSettingsInterface);
  }

  private void btnShowAllVideoSettings_Click(object sender, RoutedEventArgs e)
  {
   ToggleVideoSettingsInterface();
  }

  private void lblInsideUnitVideoSettings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
   this.ToggleVideoSettingsInterface();
  }

  /*Other Settings*/
  private void ToggleOtherSettingsView(Boolean toggleOff)
  {
   if (toggleOff)
   {
    this.wpOtherSettings.Visibility = System.Windows.Visibility.Collapsed;
    this.pOtherSettings.Points = triangle1;
   }
   else
   {
    this.wpOtherSettings.Visibility = System.Windows.Visibility.Visible;
    this.pOtherSettings.Points = triangle2;
   }
  }

  private void ToggleOtherSettingsInterface()
  {
   // Same accordion step as ToggleAudioSettingsInterface, for the other settings section.
   this.ToggleOtherSettingsView(toggledOtherSettingsInterface);
   toggledOtherSettingsInterface = !toggledOtherSettingsInterface;
   //Toggle Off Audio Settings && Video Settings
   toggledAudioSettingsInterface = false;
   toggledVideoSettingsInterface = false;
   ToggleVideoSettingsView(!toggledVideoSettingsInterface);
   ToggleAudioSettingsView(!toggledAudioSettingsInterface);
  }

  private void btnShowAllOtherSettings_Click(object sender, RoutedEventArgs e)
  {
   ToggleOtherSettingsInterface();
  }

  private void lblInsideUnitOtherSettings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
   this.ToggleOtherSettingsInterface();
  }

  /* All Setting */
  private void lblInsideUnitSettings_MouseEnter(object sender, MouseEventArgs e)
  {
   // A TextDecoration with default settings draws an underline. MouseLeave removes it again.
   TextDecoration underline = new TextDecoration();
   ((TextBlock)sender).TextDecorations.Add(underline);
  }

  /// <summary>
  /// Removes the first decoration, which is expected to be the one MouseEnter added.
  /// </summary>
  private void lblInsideUnitSettings_MouseLeave(object sender, MouseEventArgs e)
  {
   ((TextBlock)sender).TextDecorations.RemoveAt(0);
  }
 }
}
