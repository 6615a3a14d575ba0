/*
 * Code-behind for a page that shows and edits the output settings of a ProV3IoMiniClass unit and
 * reports each change to the hosting MainWindow. State lives in four flags (eLock, dipswitch,
 * bistable, modeIO) that both the loading path and the event handlers update. setData loads a unit
 * in a fixed order: seteLock must run before setModeOutputMode, because that method picks its
 * radio buttons from eLock. setData then calls setInterface, which enables or disables the editing
 * controls. The radio and toggle handlers change the flags and forward them to MainWindow methods.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Logica di interazione per Pro_IOSettings.xaml
    /// </summary>
    public partial class Pro_IOSettings
    {
        //Gestisce la selezione della modalità e-lock
        private bool eLock = false;
        //Indica la gestione manuale dei dip-switch
        private bool dipswitch = false;
        /// <summary>
        /// True when the bistable output radio is selected. It is passed to MainWindow as the last
        /// argument of setDpswProIO60 and to setModeOutputStableProIO60.
        /// </summary>
        private bool bistable = false;
        /// <summary>
        /// True for the plain I/O and plain e-lock output modes, false for the two CDNU variants.
        /// </summary>
        private bool modeIO = false;
        private bool first = true;
        /// <summary>
        /// Costruttore iniziale, inizializza la pagina
        /// </summary>
        public Pro_IOSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the matching radio button and mirrors the choice into bistable. An enum value
        /// other than the two handled leaves both the UI and the flag unchanged.
        /// </summary>
        public void setModeOutputStable(ProV3IoMiniClass.ModeOutputStable type)
        {
            switch (type)
            {
                case ProV3IoMiniClass.ModeOutputStable.Bistable:
                    rbOutputBistable.IsChecked = true;
                    bistable = true;
                    break;
                case ProV3IoMiniClass.ModeOutputStable.Monostable:
                    rbOutputMonostable.IsChecked = true;
                    bistable = false;
                    break;
            }
        }

        /// <summary>
        /// Reads the current eLock, so seteLock has to be called first. Without e-lock, only Normal
        /// and CDNO change anything. With e-lock, every value other than CDNO falls to the else
        /// branch and selects rbOutputModeElock with modeIO true.
        /// </summary>
        public void setModeOutputMode(ProV3IoMiniClass.ModeOutputMode type)
        {
            if (!eLock)
            {
                switch (type)
                {
                    case ProV3IoMiniClass.ModeOutputMode.Normal:
                        rbOutputModeIO.IsChecked = true;
                        modeIO = true;
                        break;
                    case ProV3IoMiniClass.ModeOutputMode.CDNO:
                        rbOutputModeCDNU.IsChecked = true;
                        modeIO = false;
                        break;
                }
            }
            else
            {
                if(type == ProV3IoMiniClass.ModeOutputMode.CDNO)
                {
                    rbOutputModeCDNUElock.IsChecked = true;
                    modeIO = false;
                }
                else
                {
                    rbOutputModeElock.IsChecked = true;
                    modeIO = true;
                }
            }
        }
        /// <summary>
        /// Only sets the flag. No control is touched, so the change becomes visible only through a
        /// later setModeOutputMode or setInterface.
        /// </summary>
        public void seteLock(ProV3IoMiniClass.ModeOutputWithElock type)
        {
            switch (type)
            {
                case ProV3IoMiniClass.ModeOutputWithElock.SELOCK:
                    eLock = true;
                    break;
                case ProV3IoMiniClass.ModeOutputWithElock.NOELOCK:
                    eLock = false;
                    break;
            }
        }
        /// <summary>
        /// Modifica la modalità di configurazione dell'unità
        /// </summary>
        /// <param name="config"></param>
        public void setModeConfigFromDpsw(ProV3IoMiniClass.ModeConfigFromDpsw config)
        {
            // The mapping is inverted: DPSW leaves the toggle unchecked and sets dipswitch true,
            // while SINGLE checks the toggle for free configuration. TsConfigDipswitch_Checked
            // keeps the same convention.
            switch (config)
            {
                case ProV3IoMiniClass.ModeConfigFromDpsw.DPSW:
                    tsConfigDipswitch.IsChecked = false;
                    dipswitch = true;
                    break;
                case ProV3IoMiniClass.ModeConfigFromDpsw.SINGLE:
                    tsConfigDipswitch.IsChecked = true;
                    dipswitch = false;
                    break;
            }
        }

        /// <summary>
        /// Modifica i parametri visualizzati
        /// </summary>
        /// <param name="ioMiniToEdit"></param>
        public void setData(ProV3IoMiniClass ioMiniToEdit)
        {
            // Order matters: seteLock runs before setModeOutputMode so that the right pair of
            // output-mode radios is selected.
            setModeConfigFromDpsw(ioMiniToEdit.ModeConfigFromDpsw1);
            setModeOutputStable(ioMiniToEdit.ModeOutputStable1);
            seteLock(ioMiniToEdit.ModeOutputWithElock1);
            setModeOutputMode(ioMiniToEdit.ModeOutputMode1);
            // The D4 format pads to four digits, so a password of 7 is shown as "0007".
            txtNewAdministratorPassword.Text = ioMiniToEdit.Password.ToString("D4");
            // Done last, so that MainWindow receives the flags after all four setters have updated
            // them.
            setInterface();
            first = false;
        }

        /// <summary>
        /// Configurazione libera da Dip-switch
        /// </summary>
        private void setInterface()
        {
            // In dip-switch mode, every output radio and the address control are locked. The
            // branch then ends by sending all four flags to MainWindow. That cast assumes the page
            // sits inside a MainWindow.
            if (dipswitch)
            {
                rbOutputBistable.IsEnabled = false;
                rbOutputModeCDNU.IsEnabled = false;
                rbOutputModeElock.IsEnabled = false;
                rbOutputModeIO.IsEnabled = false;
                rbOutputMonostable.IsEnabled = false;
                rbOutputModeCDNUElock.IsEnabled = false;
                updAddressGlobal.IsEnabled = false;
            }
            else
            {
                rbOutputBistable.IsEnabled = true;
                rbOutputModeCDNU.IsEnabled = true;
                rbOutputModeElock.IsEnabled = true;
                rbOutputModeIO.IsEnabled = true;
                rbOutputMonostable.IsEnabled = true;
                rbOutputModeCDNUElock.IsEnabled = true;
                updAddressGlobal.IsEnabled = true;
            }
            ((MainWindow)Window.GetWindow(this)).setDpswProIO60(dipswitch,eLock,modeIO,bistable);
        }

        /// <summary>
        /// Shared handler for the four output-mode radios, chosen by control name. It sets modeIO
        /// and eLock and relabels the bistable and monostable radios from the window resources. The
        /// plain I/O and e-lock cases use the same F2Elock texts. The two CDNU cases each use their
        /// own.
        /// </summary>
        private void rbOutputModeIO_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton) sender;
            var mono = ((StackPanel)rbOutputMonostable.ToolTip).Children;
            var bis = ((StackPanel)rbOutputBistable.ToolTip).Children;
            // Both tooltips are cleared before the switch. Each case then adds one fresh
            // TextBlock, so tooltips do not pile up over repeated selections. A sender name
            // matching no case leaves both tooltips empty.
            mono.Clear();
            bis.Clear();
            // The resources are looked up on the hosting MainWindow, not on this page.
            var win = (MainWindow) Window.GetWindow(this);
            switch (rb.Name)
            {
                case "rbOutputModeIO":
                    modeIO = true;
                    eLock = false;
                    rbOutputBistable.Content = (string) win.Resources["rbOutputBistable_F2Elock"];
                    rbOutputMonostable.Content = (string) win.Resources["rbOutputMonostable_F2Elock"];
                    var tb1 = new TextBlock();
                    tb1.Text = (string) win.Resources["rbOutputBistable_tooltip_F2Elock"];
                    bis.Add(tb1);
                    var tb2 = new TextBlock();
                    tb2.Text = (string) win.Resources["rbOutputMonostable_tooltip_F2Elock"];
                    mono.Add(tb2);
                    break;
                case "rbOutputModeCDNU":
                    modeIO = false;
                    eLock = false;
                    rbOutputBistable.Content = (string) win.Resources["rbOutputBistable_CDNU"];
                    rbOutputMonostable.Content = (string) win.Resources["rbOutputMonostable_CDNU"];
                    var tb3 = new TextBlock();
                    tb3.Text = (string) win.Resources["rbOutputBistable_tooltip_CDNU"];
                    bis.Add(tb3);
                    var tb4 = new TextBlock();
                    tb4.Text = (string) win.Resources["rbOutputMonostable_tooltip_CDNU"];
                    mono.Add(tb4);
                    break;
                case "rbOutputModeElock":
                    modeIO = true;
                    eLock = true;
                    rbOutputBistable.Content = (string) win.Resources["rbOutputBistable_F2Elock"];
                    rbOutputMonostable.Content = (string) win.Resources["rbOutputMonostable_F2Elock"];
                    var tb5 = new TextBlock();
                    tb5.Text = (string) win.Resources["rbOutputBistable_tooltip_F2Elock"];
                    bis.Add(tb5);
                    var tb6 = new TextBlock();
                    tb6.Text = (string) win.Resources["rbOutputMonostable_tooltip_F2Elock"];
                    mono.Add(tb6);
                    break;
                case "rbOutputModeCDNUElock":
                    modeIO = false;
                    eLock = true;
                    rbOutputBistable.Content = (string) win.Resources["rbOutputBistable_CDNUElock"];
                    rbOutputMonostable.Content = (string) win.Resources["rbOutputMonostable_CDNUElock"];
                    var tb7 = new TextBlock();
                    tb7.Text = (string) win.Resources["rbOutputBistable_tooltip_CDNUElock"];
                    bis.Add(tb7);
                    var tb8 = new TextBlock();
                    tb8.Text = (string) win.Resources["rbOutputMonostable_tooltip_CDNUElock"];
                    mono.Add(tb8);
                    break;
            }
            // Only the e-lock and mode flags are sent here. Bistable travels separately through
            // rbOutputBistable_Checked.
            win.setModeOutputProIO60(eLock, modeIO);
        }

        /// <summary>
        /// Shared by the bistable and monostable radios. It sets bistable from the sender's name
        /// and forwards only that flag.
        /// </summary>
        private void rbOutputBistable_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton) sender;
            switch (rb.Name)
            {
                case "rbOutputBistable":
                    bistable = true;
                    break;
                case "rbOutputMonostable":
                    bistable = false;
                    break;
            }
            ((MainWindow)Window.GetWindow(this)).setModeOutputStableProIO60(bistable);
        }

        private void TsConfigDipswitch_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. Only an explicit true selects free configuration, so
            // an unchecked or null state means dip-switch mode.
            if (tsConfigDipswitch.IsChecked == true)
            {
                dipswitch = false;
            }
            else
            {
                dipswitch = true;
            }
            // Re-applies the enabled state of the controls and sends the updated flags to
            // MainWindow.
            setInterface();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Setting Handled to true cancels
            // that input, so typing "a" is rejected while "5" is accepted.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
