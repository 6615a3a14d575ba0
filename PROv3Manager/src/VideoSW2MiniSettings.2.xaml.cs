/*
 * A settings panel that shows one Video SW2 Mini device's configuration mode and administrator
 * password. setData maps the device's mode onto the toggle and the private dipswitch flag, then
 * setInterface enables or disables the address fields and reports the flag to MainWindow. The
 * toggle and the flag are inverse: toggle on means dipswitch is false. A text-input filter keeps
 * typed characters to digits.
 */
using PROv3Libraries;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para VideoSW2MiniSettings.xaml
    /// </summary>
    public partial class VideoSW2MiniSettings : UserControl
    {
        /// <summary>
        /// True when the address fields are locked; it is always the opposite of the toggle state.
        /// </summary>
        private bool dipswitch;

        public VideoSW2MiniSettings()
        {
            InitializeComponent();
        }

        private void setInterface()
        {
            if (dipswitch)
            {
                updAddressGlobal.IsEnabled = false;
                updAddressSwitch.IsEnabled = false;
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.setDpswVideoSW2Mini(true);
            }
            else
            {
                updAddressGlobal.IsEnabled = true;
                updAddressSwitch.IsEnabled = true;
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.setDpswVideoSW2Mini(false);
            }
        }

        public void setData(ProV3VideoSw2Mini videoSw2Edit)
        {
            setModeConfigFromDpsw(videoSw2Edit.ModeConfigFromDpsw1);

            // D4 pads to at least four digits, so a password of 42 shows as "0042".
            txtNewAdministratorPassword.Text = videoSw2Edit.Password.ToString("D4");

            setInterface();
        }

        /// <summary>
        /// OFF checks nothing and locks the addresses; any value other than OFF or ON leaves the
        /// toggle and the flag as they were.
        /// </summary>
        public void setModeConfigFromDpsw(ProV3VideoSw2Mini.ModeConfigFromDpsw config)
        {
            if (config == ProV3VideoSw2Mini.ModeConfigFromDpsw.OFF)
            {
                tsConfigDipswitch.IsChecked = false;
                dipswitch = true;
            }
            else if (config == ProV3VideoSw2Mini.ModeConfigFromDpsw.ON)
            {
                tsConfigDipswitch.IsChecked = true;
                dipswitch = false;
            }
        }

        private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
        {
            if (tsConfigDipswitch.IsChecked == true)
            {
                dipswitch = false;
            }
            else
            {
                dipswitch = true;
            }

            setInterface();
        }

        void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // The pattern matches any non-digit, so setting Handled rejects that input: "7" gets
            // through, "a" is dropped.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
