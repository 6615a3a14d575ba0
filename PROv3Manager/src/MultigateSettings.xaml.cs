/*
 * Shows and edits a multigate's administrator password. SetMultigateData writes it as four
 * zero-padded digits. Typed non-digits are rejected, and a text of exactly four digits is written
 * back as a ushort to the device selected in MainWindow's multigate grid.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PROv3Libraries;

namespace PROv3Manager
{
    /// <summary>
    /// Lógica de interacción para MultigateSettings.xaml
    /// </summary>
    public partial class MultigateSettings : System.Windows.Controls.UserControl
    {
        public bool first = true;

        public MultigateSettings()
        {
            InitializeComponent();
        }

        private void TxtNewAdministratorPassword_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ushort password;
            // Setting the text in SetMultigateData also raises this event, so displaying "0042"
            // writes 42 back to the selected device; a text like "123" is ignored.
            if (txtNewAdministratorPassword.Text.Length == 4 && ushort.TryParse(txtNewAdministratorPassword.Text, out password))
            {
                ((ProV3DeviceClass)((MainWindow)Window.GetWindow(this)).multigate.dgdDevices.SelectedItem).Password = password;
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed input containing a non-digit.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        #region INTERFACE

        public void SetMultigateData(ProV3MultigateClass multigate)
        {
            // D4 pads 42 to "0042", so a displayed password always has the four characters the
            // check above requires.
            txtNewAdministratorPassword.Text = multigate.Password.ToString("D4");
        }

        #endregion
    }
}
