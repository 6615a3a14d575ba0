/*
 * Code-behind for a WPF settings panel that loads an inside-unit device into controls and writes
 * control changes back to it. setData keeps the device in currentDevice and fills controls along a
 * chain: the xPro800/xPro801 path runs the Mpro7 fill, which runs the UMpro4 fill, and then
 * firmware rules and model extras adjust the result. SetInterface separately shows or hides
 * control groups per device type, resetting everything to visible before each model's hiding.
 * Change handlers cast currentDevice to the model class they need and copy values back. Three
 * collapsible sections share arrow glyphs, and at most one section is open at a time.
 */
using PROv3Libraries;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for InsideUnitsSettings.xaml
    /// </summary>
    public partial class InsideUnitsSettings : UserControl
    {
        public bool first = true; // Variable para controlar la primera ejecución

        /// <summary>
        /// Mirrors the configuration mode: true means dipswitch mode (ONPU1), which locks the
        /// address and intercom-new controls; false means PC_or_N7, which unlocks them.
        /// </summary>
        bool dipswitch;
        bool intercomNew;
        /// <summary>
        /// Both ability fields hold the device value, which the toggles show inverted: a true
        /// ability leaves its toggle unchecked.
        /// </summary>
        bool abilityToAutoOpening;
        bool abilityToPreview;
        bool enableAutoOpening;
        bool enablePreview;
        bool enableAutoCallEnd;
        /// <summary>
        /// True while the matching section is expanded; all three start false, so the constructor
        /// opens with every section collapsed.
        /// </summary>
        bool toggledAudioSettingsInterface;
        bool toggledVideoSettingsInterface;
        bool toggledOtherSettingsInterface;

        /// <summary>
        /// Arrow glyphs shared by the three section headers: triangle1 (0,0),(8,5),(0,10) points
        /// right for a collapsed section, and triangle2 (0,2),(10,2),(5,10) points down for an
        /// expanded one.
        /// </summary>
        PointCollection triangle1;
        PointCollection triangle2;

        /// <summary>
        /// Device being edited, set by setData. The toggle handlers and setRadioButton cast it to a
        /// model class, so setData must have run with a device of that class before they fire.
        /// </summary>
        private object currentDevice = null;

        /// <summary>
        /// Model whose visibility layout is currently applied; SetInterface does nothing when asked
        /// for this same model again. It starts at the enum value 0.
        /// </summary>
        public ProV3DeviceClass.eDevType actualDevTypeInterface = 0;

        public InsideUnitsSettings()
        {
            // The glyphs must exist before the Toggle*View calls below assign them to the header
            // polygons.
            triangle1 = MakeTriangle(true); // True para el primer estado
            triangle2 = MakeTriangle(false); // False para el segundo estado

            InitializeComponent();

            // The section flags start false, so each call passes true and collapses its section
            // with the right arrow; these calls need InitializeComponent to have created the named
            // controls first.
            ToggleAudioSettingsView(!toggledAudioSettingsInterface);
            ToggleVideoSettingsView(!toggledVideoSettingsInterface);
            ToggleOtherSettingsView(!toggledOtherSettingsInterface);

        }

        /// <summary>
        /// Parameter first selects the right-pointing shape; false gives the down-pointing one.
        /// </summary>
        private PointCollection MakeTriangle(bool first)
        {
            List<Point> dotsTriangle = new List<Point>();

            Point dot1 = new Point(0, 0);
            Point dot2 = new Point(8, 5);
            Point dot3 = new Point(0, 10);

            if (!first)
            {
                dot1 = new Point(0, 2);
                dot2 = new Point(10, 2);
                dot3 = new Point(5, 10);
            }

            dotsTriangle.Add(dot1);
            dotsTriangle.Add(dot2);
            dotsTriangle.Add(dot3);

            return new PointCollection(dotsTriangle);
        }

        /// <summary>
        /// device must be a ProV3DeviceClass, or the cast throws. A DevType outside the listed
        /// cases still replaces currentDevice but fills no control. The ref parameter is only read
        /// here.
        /// </summary>
        public void setData(ref object device)
        {
            // Assigned before any control is filled, so any handler that runs while the setters
            // below change controls works on this device.
            currentDevice = device;

            switch (((ProV3DeviceClass)device).DevType)
            {
                case ProV3DeviceClass.eDevType.Mpro7:
                    setMpro7Data((ProV3Mpro7Class)device);
                    break;
                case ProV3DeviceClass.eDevType.UMpro4:
                    setUMpro4Data((ProV3UMpro4Class)device);
                    break;
                case ProV3DeviceClass.eDevType.xPro800:
                case ProV3DeviceClass.eDevType.xPro801:
                    setXPro800Data((ProV3xPro800Class)device);
                    break;
            }
        }

        /// <summary>
        /// Base fill reached by all three models. It re-enables controls first so a previous
        /// device's firmware limits do not carry over, then loads each flag and the password; the
        /// Mpro7 path may disable some again afterwards.
        /// </summary>
        private void setUMpro4Data(ProV3UMpro4Class umpro4)
        {
            tsConfigDipswitch.IsEnabled = true;
            txtNewAdministratorPassword.IsEnabled = true;
            tglAbilityToAutoOpening.IsEnabled = true;
            tglAbilityToPreview.IsEnabled = true;
            tglEnableAutoOpening.IsEnabled = true;
            tglEnablePreview.IsEnabled = true;
            tglEnableAutoCallEnd.IsEnabled = true;
            setIntercomNew(umpro4.IntercomNew);
            setAbilityOpening(umpro4.AbilityToAutoOpening);
            setAbilityPreview(umpro4.AbilityToPreview);
            setEnableOpening(umpro4.EnableAutoOpening);
            setEnablePreview(umpro4.EnablePreview);
            setEnableAutoCallEnd(umpro4.EnableAutoCallEnd);
            // Runs after the flag setters, so within this method the address and intercom-new
            // enable state is decided last, by the dipswitch mode.
            setModeConfigFromDpsw(umpro4.ModeConfigFromDpsw1);
            // D4 pads to four digits, so 42 shows as "0042". The TextChanged handler stores only
            // four-character text, so a value above 9999 shows five digits and is not stored by
            // that handler.
            txtNewAdministratorPassword.Text = umpro4.Password.ToString("D4"); // Mostrar la contraseña con 4 dígitos
        }

        /// <summary>
        /// Adds ring type and, for Mpro7 only, firmware limits on top of the UMpro4 fill; xPro800
        /// objects also pass through here.
        /// </summary>
        private void setMpro7Data(ProV3Mpro7Class mpro7)
        {
            setUMpro4Data(mpro7);
            // setRadioButton also writes the value back to currentDevice, which setData has
            // already set to this same object.
            setRadioButton(mpro7.RingGlobalType);

            // Si es un mpro7, verificar la versión de firmware
            if (mpro7.DevType == ProV3DeviceClass.eDevType.Mpro7)
            {
                // Version.Parse throws on a string that is not a dotted version, so a malformed
                // SoftVerString stops setData here after the UMpro4 fill and ring type are
                // applied.
                Version deviceVersion = System.Version.Parse(mpro7.SoftVerString);
                SetInterfaceToFirmware(deviceVersion);
            }
        }

        private void setXPro800Data(ProV3xPro800Class xpro800)
        {
            // xPro800 and xPro801 go through setMpro7Data, but the firmware check inside it runs
            // only for Mpro7, so these models keep the IsEnabled state set by setUMpro4Data.
            setMpro7Data(xpro800);

            // An ActiveF2Time of 0 stands for operating mode 1, and any nonzero time selects mode
            // 2. RadioButtonF2_Checked writes 0 when mode 1 is picked.
            if (xpro800.ActiveF2Time == 0)
            {
                rbF2OperatingMode1.IsChecked = true;
            }
            else
            {
                rbF2OperatingMode2.IsChecked = true;
            }
        }

        /// <summary>
        /// Configurar la interfaz en función de la versión del firmware
        /// </summary>
        /// <param name="firmwareVersion">Versión del firmware detectada</param>
        private void SetInterfaceToFirmware(Version firmwareVersion)
        {
            // Definir los límites de versión
            Version limit1 = System.Version.Parse("3.0.7");
            // This gives three bands. Below 3.0.7 both groups are disabled. From 3.0.7 to below
            // 3.0.9, e.g. 3.0.8, dipswitch and password are enabled but the auto-open, preview and
            // call-end toggles are disabled. At 3.0.9 and above both groups are enabled.
            Version limit2 = System.Version.Parse("3.0.9");

            // Primero: Deshabilitar controles basados en la versión limit1
            if (firmwareVersion < limit1)
            {
                // Also disables the address and intercom-new controls that
                // ToggleDipswitchMemoryInterface may have enabled during the UMpro4 fill.
                tsConfigDipswitch.IsEnabled = false;
                updAddressInsideUnit.IsEnabled = false;
                updAddressIntercome.IsEnabled = false;
                tglIntercomNew.IsEnabled = false;
                txtNewAdministratorPassword.IsEnabled = false;
            }
            else
            {
                // Si la versión es igual o superior a limit1, habilitar los controles
                tsConfigDipswitch.IsEnabled = true;
                // Address and intercom-new are not re-enabled here, so they keep the state set by
                // the dipswitch mode.
                txtNewAdministratorPassword.IsEnabled = true;
            }

            // Luego: Deshabilitar controles basados en la versión limit2
            if (firmwareVersion < limit2)
            {
                tglAbilityToAutoOpening.IsEnabled = false;
                tglAbilityToPreview.IsEnabled = false;
                tglEnableAutoOpening.IsEnabled = false;
                tglEnablePreview.IsEnabled = false;
                tglEnableAutoCallEnd.IsEnabled = false;
                // The else branch leaves updConversationTime alone, so at 3.0.9 and above it keeps
                // the state setEnableAutoCallEnd gave it.
                updConversationTime.IsEnabled = false;
            }
            else
            {
                tglAbilityToAutoOpening.IsEnabled = true;
                tglAbilityToPreview.IsEnabled = true;
                tglEnableAutoOpening.IsEnabled = true;
                tglEnablePreview.IsEnabled = true;
                tglEnableAutoCallEnd.IsEnabled = true;
            }
        }

        public void setIntercomNew(bool _new)
        {
            tglIntercomNew.IsChecked = _new;
            intercomNew = _new;
        }

        public void setAbilityOpening(bool _opening)
        {
            // Inverted display: an ability of true shows the toggle unchecked.
            // TglAbilityToAutoOpening_Checked inverts back when writing.
            tglAbilityToAutoOpening.IsChecked = !_opening;
            abilityToAutoOpening = _opening;
        }

        public void setAbilityPreview(bool _preview)
        {
            // Same inversion as the auto-opening ability.
            tglAbilityToPreview.IsChecked = !_preview;
            abilityToPreview = _preview;
        }

        public void setEnableOpening(bool _opening)
        {
            tglEnableAutoOpening.IsChecked = _opening;
            enableAutoOpening = _opening;
        }

        public void setEnablePreview(bool _preview)
        {
            tglEnablePreview.IsChecked = _preview;
            enablePreview = _preview;
        }

        public void setEnableAutoCallEnd(bool _callEnd)
        {
            tglEnableAutoCallEnd.IsChecked = _callEnd;
            enableAutoCallEnd = _callEnd;
            // Conversation time is editable only while auto call end is on.
            updConversationTime.IsEnabled = _callEnd;
        }

        /// <summary>
        /// Writes x back to currentDevice as a ProV3Mpro7Class, so an Mpro7 or xPro device must be
        /// loaded. Values 1 to 8 check the matching button; any other value is still written but
        /// checks none, leaving the previous selection shown.
        /// </summary>
        public void setRadioButton(byte x)
        {
            ((ProV3Mpro7Class)currentDevice).RingGlobalType = x;

            if (x == 1)
            {
                rb1.IsChecked = true;
            }

            if (x == 2)
            {
                rb2.IsChecked = true;
            }

            if (x == 3)
            {
                rb3.IsChecked = true;
            }

            if (x == 4)
            {
                rb4.IsChecked = true;
            }

            if (x == 5)
            {
                rb5.IsChecked = true;
            }

            if (x == 6)
            {
                rb6.IsChecked = true;
            }

            if (x == 7)
            {
                rb7.IsChecked = true;
            }

            if (x == 8)
            {
                rb8.IsChecked = true;
            }
        }

        public void setModeConfigFromDpsw(ProV3UMpro4Class.ModeConfigFromDpsw config)
        {
            // ONPU1 shows the switch off and locks addressing; PC_or_N7 shows it on and unlocks
            // it. Any other value changes neither the switch nor the dipswitch field, and the
            // previous field value is applied again below.
            if (config == ProV3UMpro4Class.ModeConfigFromDpsw.ONPU1)
            {
                tsConfigDipswitch.IsChecked = false;
                dipswitch = true;
            }
            else if (config == ProV3UMpro4Class.ModeConfigFromDpsw.PC_or_N7)
            {
                tsConfigDipswitch.IsChecked = true;
                dipswitch = false;
            }

            ToggleDipswitchMemoryInterface(dipswitch);
        }

        public void SetInterface(ProV3DeviceClass.eDevType devType)
        {
            // For an unchanged model the layout is left as it is.
            if (actualDevTypeInterface != devType)
            {
                // Resets everything to visible first, because each per-model method below only
                // hides; without this, items hidden for a previous model would stay hidden.
                ShowAllInterface();

                switch (devType)
                {
                    case ProV3DeviceClass.eDevType.xPro800:
                        XPro800InterfaceSet();
                        break;
                    case ProV3DeviceClass.eDevType.xPro801:
                        XPro800VideoInterfaceSet();
                        break;
                    case ProV3DeviceClass.eDevType.UMpro4:
                        UMPro4InterfaceSet();
                        break;
                    case ProV3DeviceClass.eDevType.Mpro7:
                        Mpro7InterfaceSet();
                        break;
                }

                // Recorded even for a type with no case, which leaves every item visible.
                actualDevTypeInterface = devType;
            }
        }

        /// <summary>
        /// Covers every item the per-model methods can hide; the collapsed state of the section
        /// panels is left to the toggle methods.
        /// </summary>
        private void ShowAllInterface()
        {
            // Show audio settings items
            lblInsideUnitAudioSettings.Visibility = Visibility.Visible;
            btnShowAllAudioSettings.Visibility = Visibility.Visible;
            lblRingVolume.Visibility = Visibility.Visible;
            lblRingVolumeValue.Visibility = Visibility.Visible;
            gdRingVolumeSlider.Visibility = Visibility.Visible;
            lblConversationVolume.Visibility = Visibility.Visible;
            lblConversationVolumeValue.Visibility = Visibility.Visible;
            gdConversationVolumeSlider.Visibility = Visibility.Visible;
            lblRingGlobalType.Visibility = Visibility.Visible;
            rb1.Visibility = Visibility.Visible;
            rb2.Visibility = Visibility.Visible;
            rb3.Visibility = Visibility.Visible;
            rb4.Visibility = Visibility.Visible;
            rb5.Visibility = Visibility.Visible;
            rb6.Visibility = Visibility.Visible;
            rb7.Visibility = Visibility.Visible;
            rb8.Visibility = Visibility.Visible;

            // Show video settings items
            lblInsideUnitVideoSettings.Visibility = Visibility.Visible;
            lblBrightness.Visibility = Visibility.Visible;
            lblBrightnessValue.Visibility = Visibility.Visible;
            gdBrightnesSlider.Visibility = Visibility.Visible;
            lblVideoColor.Visibility = Visibility.Visible;
            lblVideoColorValue.Visibility = Visibility.Visible;
            gdVideoColorSlider.Visibility = Visibility.Visible;
            lblEnablePreview.Visibility = Visibility.Visible;
            tglEnablePreview.Visibility = Visibility.Visible;
            lblAbilityToPreview.Visibility = Visibility.Visible;
            tglAbilityToPreview.Visibility = Visibility.Visible;

            // Show other settings items
            lblIntercomRingingAddress.Visibility = Visibility.Visible;
            updIntercomRingingAddress.Visibility = Visibility.Visible;
            lblF2OperatingMode.Visibility = Visibility.Visible;
            rbF2OperatingMode1.Visibility = Visibility.Visible;
            rbF2OperatingMode2.Visibility = Visibility.Visible;
            lblSecondsActiveF2Time.Visibility = Visibility.Visible;
            updActiveF2TimeActive.Visibility = Visibility.Visible;
        }

        private void ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType devType)
        {
            // UMpro4 collapses all eight ring types, freeing their layout space. xPro800 and
            // xPro801 use Hidden for types 5 to 8, which keeps their space so buttons 1 to 4 stay
            // in place. Mpro7 never calls this and shows all eight.
            if (devType == ProV3DeviceClass.eDevType.UMpro4)
            {
                rb1.Visibility = Visibility.Collapsed;
                rb2.Visibility = Visibility.Collapsed;
                rb3.Visibility = Visibility.Collapsed;
                rb4.Visibility = Visibility.Collapsed;
                rb5.Visibility = Visibility.Collapsed;
                rb6.Visibility = Visibility.Collapsed;
                rb7.Visibility = Visibility.Collapsed;
                rb8.Visibility = Visibility.Collapsed;
            }
            else if (devType == ProV3DeviceClass.eDevType.xPro800 || devType == ProV3DeviceClass.eDevType.xPro801)
            {
                rb5.Visibility = Visibility.Hidden;
                rb6.Visibility = Visibility.Hidden;
                rb7.Visibility = Visibility.Hidden;
                rb8.Visibility = Visibility.Hidden;
            }
        }

        private void HideXProSettings()
        {
            lblIntercomRingingAddress.Visibility = Visibility.Collapsed;
            updIntercomRingingAddress.Visibility = Visibility.Collapsed;
            lblF2OperatingMode.Visibility = Visibility.Collapsed;
            rbF2OperatingMode1.Visibility = Visibility.Collapsed;
            rbF2OperatingMode2.Visibility = Visibility.Collapsed;
            lblSecondsActiveF2Time.Visibility = Visibility.Collapsed;
            updActiveF2TimeActive.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Brightness and color are always collapsed; the preview toggles are collapsed only for
        /// xPro800, so UMpro4 keeps them.
        /// </summary>
        private void ShowLessVideoSettings(ProV3DeviceClass.eDevType devType)
        {
            lblBrightness.Visibility = Visibility.Collapsed;
            lblBrightnessValue.Visibility = Visibility.Collapsed;
            gdBrightnesSlider.Visibility = Visibility.Collapsed;
            lblVideoColor.Visibility = Visibility.Collapsed;
            lblVideoColorValue.Visibility = Visibility.Collapsed;
            gdVideoColorSlider.Visibility = Visibility.Collapsed;
            if (devType == ProV3DeviceClass.eDevType.xPro800)
            {
                lblEnablePreview.Visibility = Visibility.Collapsed;
                tglEnablePreview.Visibility = Visibility.Collapsed;
                lblAbilityToPreview.Visibility = Visibility.Collapsed;
                tglAbilityToPreview.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// UMpro4 loses the audio header and its items, all ring types, brightness and color, and
        /// the xPro items; the preview toggles remain.
        /// </summary>
        private void UMPro4InterfaceSet()
        {
            // Hide audio settings items
            lblInsideUnitAudioSettings.Visibility = Visibility.Collapsed;
            btnShowAllAudioSettings.Visibility = Visibility.Collapsed;
            lblRingVolume.Visibility = Visibility.Collapsed;
            lblRingVolumeValue.Visibility = Visibility.Collapsed;
            gdRingVolumeSlider.Visibility = Visibility.Collapsed;
            lblConversationVolume.Visibility = Visibility.Collapsed;
            lblConversationVolumeValue.Visibility = Visibility.Collapsed;
            gdConversationVolumeSlider.Visibility = Visibility.Collapsed;
            lblRingGlobalType.Visibility = Visibility.Collapsed;

            ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.UMpro4);
            ShowLessVideoSettings(ProV3DeviceClass.eDevType.UMpro4);
            HideXProSettings();
        }

        /// <summary>
        /// Mpro7 keeps every item except the xPro-only ones.
        /// </summary>
        private void Mpro7InterfaceSet()
        {
            HideXProSettings();
        }

        /// <summary>
        /// xPro800 keeps the xPro items but loses ring types 5 to 8, brightness, color and the
        /// preview toggles.
        /// </summary>
        private void XPro800InterfaceSet()
        {
            ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.xPro800);
            ShowLessVideoSettings(ProV3DeviceClass.eDevType.xPro800);
        }

        /// <summary>
        /// xPro801 differs from xPro800 only in keeping the video items.
        /// </summary>
        private void XPro800VideoInterfaceSet()
        {
            ShowLessGlobalRingTypes(ProV3DeviceClass.eDevType.xPro801);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The button's Content text is its ring type number, so "3" gives RingGlobalType 3.
            // Non-numeric content makes Int32.Parse throw, and a number above 255 makes
            // Convert.ToByte throw.
            int x = Int32.Parse(((RadioButton)sender).Content.ToString());

            setRadioButton(Convert.ToByte(x));
        }

        private void TxtNewAdministratorPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a full four-digit entry is stored; shorter text is ignored. Text that does not
            // parse, such as pasted non-digits, is ignored; "0042" converts to 42 and fits in a UInt16.
            ushort password;
            if (txtNewAdministratorPassword.Text.Length == 4 && UInt16.TryParse(txtNewAdministratorPassword.Text, out password))
            {
                // Writes to the item selected in MainWindow's inside-units grid rather than to
                // currentDevice. This needs the control to be hosted in MainWindow with a row
                // selected.
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                ((ProV3DeviceClass)mw.insideUnits.dgdInsideUnits.SelectedItem).Password = password;
            }
        }

        // TOGGLE ENABLE PREVIEW
        private void TglEnablePreview_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; comparing with true treats the indeterminate state as
            // off.
            bool isChecked = tglEnablePreview.IsChecked == true;
            enablePreview = isChecked;
            ((ProV3UMpro4Class)currentDevice).EnablePreview = enablePreview;
        }

        // TOGGLE ABILITY TO PREVIEW
        private void TglAbilityToPreview_Checked(object sender, RoutedEventArgs e)
        {
            bool isChecked = tglAbilityToPreview.IsChecked == true;
            // Checked means the ability is off, matching the inverted display set by
            // setAbilityPreview.
            abilityToPreview = !isChecked;
            ((ProV3UMpro4Class)currentDevice).AbilityToPreview = abilityToPreview;
        }

        // TOGGLE ENABLE AUTO OPENING
        private void TglEnableAutoOpening_Checked(object sender, RoutedEventArgs e)
        {
            bool isChecked = tglEnableAutoOpening.IsChecked == true;
            enableAutoOpening = isChecked;
            ((ProV3UMpro4Class)currentDevice).EnableAutoOpening = enableAutoOpening;
        }

        // TOGGLE ABILITY TO AUTO OPENING
        private void TglAbilityToAutoOpening_Checked(object sender, RoutedEventArgs e)
        {
            bool isChecked = tglAbilityToAutoOpening.IsChecked == true;
            // Same inversion as the preview ability.
            abilityToAutoOpening = !isChecked;
            ((ProV3UMpro4Class)currentDevice).AbilityToAutoOpening = abilityToAutoOpening;
        }

        // TOGGLE ENABLE AUTO CALL END
        private void TglEnableAutoCallEnd_Checked(object sender, RoutedEventArgs e)
        {
            bool isChecked = tglEnableAutoCallEnd.IsChecked == true;
            enableAutoCallEnd = isChecked;
            // Keeps the conversation time control in step, as setEnableAutoCallEnd does when
            // loading.
            updConversationTime.IsEnabled = isChecked;
            ((ProV3UMpro4Class)currentDevice).EnableAutoCallEnd = enableAutoCallEnd;
        }

        //TOGGLE VIEW DIPSWITCH / MEMORY
        private void ToggleDipswitchMemoryInterface(bool dipswitch)
        {
            if (dipswitch)
            { //Dipswitch set so disable Address and Intercom New
                updAddressInsideUnit.IsEnabled = false;
                updAddressIntercome.IsEnabled = false;
                tglIntercomNew.IsEnabled = false;
            }
            else
            { //Memory set so enable Address and Intercom New
                updAddressInsideUnit.IsEnabled = true;
                updAddressIntercome.IsEnabled = true;
                tglIntercomNew.IsEnabled = true;
            }
        }

        // TOGGLE CONFIG DIPSWITCH
        private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = tsConfigDipswitch.IsChecked == true;
            // A checked switch means memory (PC_or_N7) mode, so dipswitch is the inverse of the
            // switch, as in setModeConfigFromDpsw.
            dipswitch = !isChecked;

            // Actualiza el modo de configuración en el objeto currentDevice
            if (dipswitch)
            {
                ((ProV3UMpro4Class)currentDevice).ModeConfigFromDpsw1 = ProV3UMpro4Class.ModeConfigFromDpsw.ONPU1;
            }
            else
            {
                ((ProV3UMpro4Class)currentDevice).ModeConfigFromDpsw1 = ProV3UMpro4Class.ModeConfigFromDpsw.PC_or_N7;
            }
            // Runs after the device update, so the address controls lock or unlock with the new
            // mode.
            ToggleDipswitchMemoryInterface(dipswitch);
        }

        //TOGGLE INTERCOM NEW
        private void TglIntercomNew_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = tglIntercomNew.IsChecked == true;
            intercomNew = isChecked;
            // Actualiza el parámetro de intercomNew en el objeto currentDevice
            ((ProV3UMpro4Class)currentDevice).IntercomNew = intercomNew;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any composed text that contains a non-digit: "7" passes, while "a" or "-"
            // sets Handled and is dropped. A new Regex is built on every input event.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        //Radiobuttons of Active F2 Time Active
        private void RadioButtonF2_Checked(object sender, RoutedEventArgs e)
        {
            //MODE 2 of F2
            if (rbF2OperatingMode2.IsChecked == true)
            {
                // Mode 2 unlocks the time field and leaves ActiveF2Time unchanged here.
                updActiveF2TimeActive.IsEnabled = true;
            }
            else
            {
                // Mode 1 is stored as ActiveF2Time 0, the value setXPro800Data reads back as mode
                // 1. The cast needs an xPro800-class device loaded.
                updActiveF2TimeActive.IsEnabled = false;
                ((ProV3xPro800Class)currentDevice).ActiveF2Time = Convert.ToByte(0);
            }
        }

        // Audio Settings
        private void ToggleAudioSettingsView(bool toggleOff)
        {
            // toggleOff true collapses the panel and shows the right arrow; false expands it and
            // shows the down arrow.
            if (toggleOff)
            {
                wpAudioSettings.Visibility = Visibility.Collapsed;
                pAudioSettings.Points = triangle1; // Usa el estado inicial
            }
            else
            {
                wpAudioSettings.Visibility = Visibility.Visible;
                pAudioSettings.Points = triangle2; // Usa el estado alternativo
            }
        }

        private void ToggleAudioSettingsInterface()
        {
            // The flag holds the state before the click. When it is false (closed), the call
            // passes toggleOff false and opens the panel, and the flip then records it as open.
            // Starting from all closed, one click opens audio and a second click closes it.
            ToggleAudioSettingsView(toggledAudioSettingsInterface);
            toggledAudioSettingsInterface = !toggledAudioSettingsInterface;

            // Apagar las otras cajas al activar esta
            toggledOtherSettingsInterface = false;
            toggledVideoSettingsInterface = false;
            ToggleVideoSettingsView(!toggledVideoSettingsInterface);
            ToggleOtherSettingsView(!toggledOtherSettingsInterface);
        }

        private void btnShowAllAudioSettings_Click(object sender, RoutedEventArgs e)
        {
            // The header button and a double-click on the header label share this one path.
            ToggleAudioSettingsInterface();
        }

        private void lblInsideUnitAudioSettings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleAudioSettingsInterface();
        }

        // Video Settings
        private void ToggleVideoSettingsView(bool toggleOff)
        {
            if (toggleOff)
            {
                wpVideoSettings.Visibility = Visibility.Collapsed;
                pVideoSettings.Points = triangle1; // Usa el estado inicial
            }
            else
            {
                wpVideoSettings.Visibility = Visibility.Visible;
                pVideoSettings.Points = triangle2; // Usa el estado alternativo
            }
        }

        private void ToggleVideoSettingsInterface()
        {
            // Same pattern as the audio section: open or close this one, then collapse the other
            // two.
            ToggleVideoSettingsView(toggledVideoSettingsInterface);
            toggledVideoSettingsInterface = !toggledVideoSettingsInterface;

            // Apagar las otras cajas al activar esta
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
            ToggleVideoSettingsInterface();
        }

        // Other Settings
        private void ToggleOtherSettingsView(bool toggleOff)
        {
            if (toggleOff)
            {
                wpOtherSettings.Visibility = Visibility.Collapsed;
                pOtherSettings.Points = triangle1; // Usa el estado inicial
            }
            else
            {
                wpOtherSettings.Visibility = Visibility.Visible;
                pOtherSettings.Points = triangle2; // Usa el estado alternativo
            }
        }

        private void ToggleOtherSettingsInterface()
        {
            // Same pattern as the audio section, with audio and video collapsed afterwards.
            ToggleOtherSettingsView(toggledOtherSettingsInterface);
            toggledOtherSettingsInterface = !toggledOtherSettingsInterface;

            // Apagar las otras cajas al activar esta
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
            ToggleOtherSettingsInterface();
        }
    }
}
