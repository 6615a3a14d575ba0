/*
 * Code-behind for a WPF panel-settings control that shows or hides setting groups for the chosen
 * device type and passes user actions to methods on MainWindow. setPanelInterface also writes the
 * type into the main window's panels, selects the matching device entry and refreshes the keyboard
 * grid. Two collapsible sections each have an arrow polygon that switches between the two
 * triangles built in the constructor. Opening or closing one section always collapses the other,
 * and a flag per section tracks whether it is expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for PanelSettings.xaml
    /// </summary>
    public partial class PanelSettings : UserControl
    {
        /// <summary>
        /// Built once and shared by both arrow polygons: triangle1 points right and marks a
        /// collapsed section, triangle2 points down and marks an expanded one.
        /// </summary>
        private PointCollection triangle1;
        private PointCollection triangle2;
        /// <summary>
        /// True while the other-settings section is expanded; it starts false to match the collapse
        /// done in the constructor.
        /// </summary>
        private bool toggledOtherPanelSettings;
        /// <summary>
        /// Starts true, so the first click on the time-dependencies header collapses that section.
        /// </summary>
        private bool toggledTimeDependencies = true;

        public PanelSettings()
        {
            // The triangles must exist before ToggleOtherPanelSettings runs below, because it
            // assigns them to a polygon.
            triangle1 = MakeTriangle(true);
            triangle2 = MakeTriangle(false);
            this.InitializeComponent();
            // The flag is false, so this passes true and the other-settings section starts
            // collapsed with the right-pointing arrow.
            ToggleOtherPanelSettings(!toggledOtherPanelSettings);
            setPanelInterface(PROv3Libraries.ProV3DeviceClass.eDevType.eDT_PanelPro6NP);
        }

        private PointCollection MakeTriangle(bool first)
        {
            List<Point> li = new List<Point>();
            Point first_point = new Point(0, 0);
            // Right-pointing shape in a 10-unit-high box: the tip is at the middle of the height,
            // (8,5).
            Point second_point = new Point(8, 5);
            Point third_point = new Point(0, 10);
            if (!first)
            {
                // Down-pointing shape: a flat top edge at y=2 and the tip centred at (5,10).
                first_point = new Point(0, 2);
                second_point = new Point(10, 2);
                third_point = new Point(5, 10);
            }
            li.Add(first_point);
            li.Add(second_point);
            li.Add(third_point);
            return new PointCollection(li);
        }

        public void setPanelInterface(PROv3Libraries.ProV3DeviceClass.eDevType devType)
        {
            // Hidden keeps the buttons' layout space, while Collapsed removes the wrappers from
            // layout. Device types with no case here leave every visibility unchanged.
            switch (devType)
            {
                case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_PanelPro6NP:
                    wpLockCodeChange.Visibility = Visibility.Collapsed;
                    wpVoiceCommandsEnable.Visibility = Visibility.Collapsed;
                    wpExternalPowerEnable.Visibility = Visibility.Collapsed;
                    wpAudioSettings.Visibility = Visibility.Collapsed;
                    wpCallFromKeyboard.Visibility = Visibility.Collapsed;
                    btnNameList.Visibility = Visibility.Hidden;
                    btnSetNameListTest.Visibility = Visibility.Hidden;
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_PanelProZS:
                    wpLockCodeChange.Visibility = Visibility.Visible;
                    wpVoiceCommandsEnable.Visibility = Visibility.Collapsed;
                    wpExternalPowerEnable.Visibility = Visibility.Collapsed;
                    wpAudioSettings.Visibility = Visibility.Collapsed;
                    wpCallFromKeyboard.Visibility = Visibility.Visible;
                    btnNameList.Visibility = Visibility.Hidden;
                    btnSetNameListTest.Visibility = Visibility.Hidden;
                    break;
                case PROv3Libraries.ProV3DeviceClass.eDevType.eDT_MODULO:
                    wpLockCodeChange.Visibility = Visibility.Collapsed;
                    wpVoiceCommandsEnable.Visibility = Visibility.Visible;
                    wpExternalPowerEnable.Visibility = Visibility.Visible;
                    wpAudioSettings.Visibility = Visibility.Visible;
                    wpCallFromKeyboard.Visibility = Visibility.Collapsed;
                    btnNameList.Visibility = Visibility.Visible;
                    btnSetNameListTest.Visibility = Visibility.Visible;
                    break;
            }

            try
            {
                // Any failure in this block, including a main window that is not yet a MainWindow,
                // is swallowed and the method returns quietly.
                var window = ((MainWindow)Application.Current.MainWindow);
                if (window == null)
                    return;
                var items = window.btnDeviceSelect.Items;
                window.panels.devType = devType;

                // If several entries share the type, the last match stays selected; if none match,
                // the selection is unchanged.
                foreach (MainWindow.Device tmp in items)
                {
                    if (tmp.DevType == devType)
                        window.btnDeviceSelect.SelectedItem = tmp;
                }

                // Runs after devType is stored, so the grid is rebuilt for the new type.
                window.FillKeyboardGrid();

            }
            catch
            {
                return;
            }
        }

        private void optOutput_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves all output radio buttons and tells them apart by their XAML Name.
            RadioButton radSender = sender as RadioButton;

            MainWindow w = (MainWindow)Window.GetWindow(this);

            // GetWindow returns null while the control is not hosted in a window, and then no lock
            // type is set.
            if (w != null)
            {
                if (radSender.Name == "optOutputTypeElectrolock")
                {
                    w.SetElectrolockType(PROv3Libraries.ProV3PanelClass.eLockType.lt_electroLock);
                }
                else if (radSender.Name == "optOutputTypeReverse")
                {
                    w.SetElectrolockType(PROv3Libraries.ProV3PanelClass.eLockType.lt_reversed);
                }
                else
                {
                    // Any button name other than the two above selects the relay type.
                    w.SetElectrolockType(PROv3Libraries.ProV3PanelClass.eLockType.lt_relay);
                }
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Marking the event handled blocks the typed text whenever it contains a non-digit;
            // for example "7" is accepted and "7a" or "-" is rejected.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void InputType1_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow w = (MainWindow)Application.Current.MainWindow;
            w.SetInputType(false);
            // The ring address is editable only for input type 2, the type passed to SetInputType
            // as true.
            updInputRingAddress.IsEnabled = false;
        }

        private void InputType2_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow w = (MainWindow)Application.Current.MainWindow;
            w.SetInputType(true);
            updInputRingAddress.IsEnabled = true;
        }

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

        private void btnShowAllOtherSettings_Click(object sender, RoutedEventArgs e)
        {
            // The current flag is passed as toggleOff: true collapses the section, false expands
            // it; then the flag is flipped to match.
            ToggleOtherPanelSettings(toggledOtherPanelSettings);
            toggledOtherPanelSettings = !toggledOtherPanelSettings;

            // Clearing the flag and passing true collapses the time-dependencies section, so only
            // one section is open at a time.
            toggledTimeDependencies = false;
            ToggleTimeDependencies(!toggledTimeDependencies);
        }

        private void btnShowTimeDependencies_Click(object sender, RoutedEventArgs e)
        {
            ToggleTimeDependencies(toggledTimeDependencies);
            toggledTimeDependencies = !toggledTimeDependencies;

            // Same pattern in reverse: the other-settings section is collapsed whenever this
            // header is clicked.
            toggledOtherPanelSettings = false;
            ToggleOtherPanelSettings(!toggledOtherPanelSettings);
        }

        private void lblPanelSettings_MouseEnter(object sender, MouseEventArgs e)
        {
            // A default TextDecoration is drawn at the underline location, so hovering underlines
            // the label.
            TextDecoration myUnderline = new TextDecoration();
            ((TextBlock)sender).TextDecorations.Add(myUnderline);
        }

        /// <summary>
        /// Removes the entry at index 0, which is the one MouseEnter added only if the collection
        /// started empty.
        /// </summary>
        private void lblPanelSettings_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations.RemoveAt(0);
        }

        private void updTalkTimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            MainWindow w = (MainWindow)Application.Current.MainWindow;
        }

        /// <summary>
        /// The name-list buttons are only visible for eDT_MODULO.
        /// </summary>
        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            // Reading the list is done by MainWindow; this control only forwards the click.
            MainWindow w = (MainWindow)Application.Current.MainWindow;
            w.ReadNameList();
        }

        private void btnSetNameListTest_Click(object sender, RoutedEventArgs e)
        {
            MainWindow w = (MainWindow)Application.Current.MainWindow;
            // Writing the list is likewise done by MainWindow.
            w.SetNameList();
        }

    }
}
