using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for PanelAdministration.xaml
    /// </summary>
    public partial class PanelAdministration : UserControl
    {
        private ApartmentEntry _apartmentToEdit = new ApartmentEntry();

        #region Constructor and conection state
        /// <summary>
        /// Constructor
        /// </summary>
        public PanelAdministration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connection state of devices
        /// </summary>
        /// <param name="state"></param>
        public void isPanelConected(bool state)
        {
        }
        #endregion 

        #region Control helpers

        /// <summary>
        /// NumericUpDown help to achieve only numeric values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Marking the event handled drops the typed text whenever it holds any character
            // outside 0 to 9. For example, "12a" is rejected as a whole and "123" is accepted.
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion 
    }
}
