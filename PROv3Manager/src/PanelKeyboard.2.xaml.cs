/*
 * Code-behind for a user control whose constructor does nothing but build the layout defined in
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for PanelKeyboard.xaml
    /// </summary>
    public partial class PanelKeyboard : UserControl, IComponentConnector
    {
        #region CONSTRUCTOR
        public PanelKeyboard()
        {
            // Named child elements from the markup exist only after this call, so any code
            // touching them must come after it.
            InitializeComponent();
        }
        #endregion CONSTRUCTOR
    }
}
