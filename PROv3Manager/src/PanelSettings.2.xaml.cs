/*
 * Drives a settings panel that adapts to the connected device family and forwards output and input
 * choices to the hosting MainWindow. Two collapsible sections, other panel settings and time
 * dependencies, act as an accordion: each header button opens its own section and closes the
 * other, and the two toggled flags record which one is open. The arrow polygon beside each header
 * is swapped between two precomputed triangles to show the collapsed or expanded state. The radio
 * and text handlers only validate input or call MainWindow setters; they keep no device state of
 * their own.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using PROv3Libraries;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static PROv3Libraries.ProV3DeviceClass;
using static PROv3Libraries.ProV3PanelClass;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for PanelSettings.xaml
    /// </summary>
    public partial class PanelSettings : UserControl
    {
        /// <summary>
        /// Arrow shown while a section is collapsed: the points (0,0), (8,5) and (0,10) form a
        /// triangle pointing right.
        /// </summary>
        PointCollection triangle1;
        /// <summary>
        /// Arrow shown while a section is expanded: the points (0,2), (10,2) and (5,10) form a
        /// triangle pointing down.
        /// </summary>
        PointCollection triangle2;
        /// <summary>
        /// True while the other-settings section is open; it starts false, so the section starts
        /// collapsed.
        /// </summary>
        bool toggledOtherPanelSettings = false;
        bool toggledTimeDependencies = false;

        public PanelSettings()
        {
            // The triangles must exist before the Toggle calls below assign them to the arrow
            // polygons.
            triangle1 = MakeTriangle(true);
            triangle2 = MakeTriangle(false);
            InitializeComponent();
            // The Toggle calls come after InitializeComponent because the named panels exist only
            // from then on. Both flags are false, so passing the negated flag gives toggleOff
            // true, and each section starts collapsed with the right-pointing arrow.
            ToggleTimeDependencies(!toggledTimeDependencies);
            ToggleOtherPanelSettings(!toggledOtherPanelSettings);
        }

        /// <summary>
        /// Returns the three points of an arrow polygon: first selects the right-pointing collapsed
        /// shape, otherwise the downward expanded shape.
        /// </summary>
        private PointCollection MakeTriangle(bool first)
        {
            List<System.Windows.Point> pPoint = new List<System.Windows.Point>();
            System.Windows.Point pF = new System.Windows.Point(0, 0);
            System.Windows.Point pS = new System.Windows.Point(8, 5);
            System.Windows.Point pT = new System.Windows.Point(0, 10);

            if (!first)
            {
                pF = new System.Windows.Point(0, 2);
                pS = new System.Windows.Point(10, 2);
                pT = new System.Windows.Point(5, 10);
            }

            pPoint.Add(pF);
            pPoint.Add(pS);
            pPoint.Add(pT);

            return new PointCollection(pPoint);
        }

        /// <summary>
        /// Shows only the option rows that apply to the given device family. For example, ProVox
        /// shows voice commands, external power and audio settings, while ProSense shows lock code
        /// change and calling from the keyboard. Types without a case leave every row as it was.
        /// </summary>
        public void setPanelInterface(eDevType devType)
        {
            switch(devType)
            {
                case eDevType.ProV3:
                    wpLockCodeChange.Visibility = Visibility.Collapsed;
                    wpVoiceCommandsEnable.Visibility = Visibility.Collapsed;
                    wpExternalPowerEnable.Visibility = Visibility.Collapsed;
                    wpAudioSettings.Visibility = Visibility.Collapsed;
                    wpCallFromKeyboard.Visibility = Visibility.Collapsed;
                    break;

                case eDevType.ProSense:
                    wpLockCodeChange.Visibility = Visibility.Visible;
                    wpVoiceCommandsEnable.Visibility = Visibility.Collapsed;
                    wpExternalPowerEnable.Visibility = Visibility.Collapsed;
                    wpAudioSettings.Visibility = Visibility.Collapsed;
                    wpCallFromKeyboard.Visibility = Visibility.Visible;
                    break;

                case eDevType.ProVox:
                    wpLockCodeChange.Visibility = Visibility.Collapsed;
                    wpVoiceCommandsEnable.Visibility = Visibility.Visible;
                    wpExternalPowerEnable.Visibility = Visibility.Visible;
                    wpAudioSettings.Visibility = Visibility.Visible;
                    wpCallFromKeyboard.Visibility = Visibility.Collapsed;
                    break;
            }
        }


        /// <summary>
        /// Maps the checked radio button's name to a lock type: the electrolock and reverse buttons
        /// are matched by name, and any other button raising this event selects DoorOpener.
        /// </summary>
        private void optOutput_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            MainWindow mw = (MainWindow)System.Windows.Window.GetWindow(this);

            // GetWindow returns null while the control is not hosted in a window, and then the
            // choice is not forwarded.
            if (mw != null)
            {
                if (rb.Name == "optOutputTypeElectrolock")
                    mw.SetElectrolockType(eLockType.Electrolock);
                else if (rb.Name == "optOutputTypeReverse")
                    mw.SetElectrolockType(eLockType.OneWorkingMode);
                else
                    mw.SetElectrolockType(eLockType.DoorOpener);
            }
        }

        /// <summary>
        /// Marks the typed text handled, so it is discarded, when it contains any character outside
        /// 0-9. For example, '7' passes, while '7a' or '-' is rejected.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

    

        /// <summary>
        /// Input type 1 passes false to SetInputType and disables the ring address box, which only
        /// input type 2 uses.
        /// </summary>
        private void InputType1_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)System.Windows.Window.GetWindow(this);
            mw.SetInputType(false);
            updInputRingAddress.IsEnabled = false;
        }

        private void InputType2_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)System.Windows.Window.GetWindow(this);
            mw.SetInputType(true);
            updInputRingAddress.IsEnabled = true;
        }

        /// <summary>
        /// toggleOff true collapses the section and shows the right-pointing arrow; false expands
        /// it and shows the downward arrow.
        /// </summary>
        private void ToggleOtherPanelSettings(bool toggleOff)
        {
            if (toggleOff)
            {
                wpOtherPanelSettings.Visibility = Visibility.Collapsed;
                pOtherSettings.Points = triangle1;
            }
            else
            {
                wpOtherPanelSettings.Visibility = Visibility.Visible;
                pOtherSettings.Points = triangle2;
            }
        }

        private void ToggleTimeDependencies(bool toggleOff)
        {
            if (toggleOff)
            {
                wpTimeDependencies.Visibility = Visibility.Collapsed;
                pTimeDependencies.Points = triangle1;
            }
            else
            {
                wpTimeDependencies.Visibility = Visibility.Visible;
                pTimeDependencies.Points = triangle2;
            }
        }

        /// <summary>
        /// The flag still holds the old state when it is passed. False (closed) gives toggleOff
        /// false, so the section opens, and then the flag flips to true. The time dependencies
        /// section is then forced closed, so only one section is open at a time.
        /// </summary>
        private void btnShowAllOtherSettings_Click(object sender, RoutedEventArgs e)
        {
            ToggleOtherPanelSettings(toggledOtherPanelSettings);
            toggledOtherPanelSettings = !toggledOtherPanelSettings;
            toggledTimeDependencies = false;
            ToggleTimeDependencies(!toggledTimeDependencies);
        }

        /// <summary>
        /// Mirrors the other-settings button: flips this section and forces the other one closed.
        /// </summary>
        private void btnShowTimeDependencies_Click(object sender, RoutedEventArgs e)
        {
            ToggleTimeDependencies(toggledTimeDependencies);
            toggledTimeDependencies = !toggledTimeDependencies;
            toggledOtherPanelSettings = false;
            ToggleOtherPanelSettings(!toggledOtherPanelSettings);
        }



    }
}
