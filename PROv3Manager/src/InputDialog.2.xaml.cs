using System.Windows;
using System.Windows.Markup;

namespace PROv3Manager
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window, IComponentConnector
    {
        #region CONSTRUCTOR
        /// <summary>
        /// Theme, colours, culture and language are all set up before InitializeComponent, so the
        /// DynamicResource labels and buttons find their keys when the XAML loads.
        /// </summary>
        public InputDialog(string defaultAnswer = "")
        {
            #region RESOURCE/LAGUAGE DICTIONARY
            // Stwórzenie tymczasowego słownika tematów, stylu kontrolek
            ResourceDictionary resourceDictionaryTheme = new ResourceDictionary();
            // Odczytanie bieżącego źródła słownika z ustawień elementu Settings; Theme
            resourceDictionaryTheme.Source = new System.Uri(Properties.Settings.Default.Theme, System.UriKind.Absolute);
            // Domyślny dodadanie bieżącego #tematu kontrolek
            this.Resources.MergedDictionaries.Add(resourceDictionaryTheme);

            // Stwórzenie tymczasowego słownika kolorów
            ResourceDictionary resourceDictionaryColor = new ResourceDictionary();
            // Odczytanie bieżącego źródła słownika z ustawień elementu Settings; Colors
            resourceDictionaryColor.Source = new System.Uri(Properties.Settings.Default.Colors, System.UriKind.Absolute);
            // Domyślny dodadanie bieżących #kolorów
            this.Resources.MergedDictionaries.Add(resourceDictionaryColor);

            // Ustawienie bieżącej kultury z ustawień
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            // Ustawienie bieżącej kultury interfejsu z ustawień
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Culture);
            // Ustawienie bieżącego słownika językowego
            SetLanguageDictionary();
            #endregion RESOURCE/LAGUAGE DICTIONARY

            InitializeComponent();

            // Only the number button sets this to true. Closing with OK or Enter (IsDefault)
            // leaves it false.
            this.UseNumber = false;
            this.txtInputAnswer.Text = defaultAnswer;

            // Okna dialogowe powinny zależeć od okna macierzystego
            this.Owner = Application.Current.MainWindow;
        }
        #endregion CONSTRUCTOR

        #region [METHODS]
        /// <summary>
        /// Obsługuje zamykanie okna dialogowego i ustawianie wyniku dialogu, sukces.
        /// </summary>
        private void btnInputOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Obsługuje zamykanie okna dialogowego i ustawianie wyniku dialogu z użyciem numeru.
        /// </summary>
        private void btnInputUseNumber_Click(object sender, RoutedEventArgs e)
        {
            // Set before DialogResult, because setting DialogResult closes the dialog. The caller
            // reads UseNumber and Answer once ShowDialog has returned.
            this.UseNumber = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Ustawia sterowanie fokusem, jeśli okno jest renderowane.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Runs after the first render so the text box can take focus. The default answer is
            // selected, so typing replaces it instead of adding to it.
            this.txtInputAnswer.SelectAll();
            this.txtInputAnswer.Focus();
        }
        #endregion [METHODS]

        #region #PROPERTIES
        /// <summary>
        /// Pobiera odpowiedź.
        /// </summary>
        public string Answer
        {
            // Reads the text box directly, so it still gives the last typed text after the dialog
            // has closed.
            get { return this.txtInputAnswer.Text; }
        }

        /// <summary>
        /// Pobiera lub ustawia UseNumber.
        /// </summary>
        public bool UseNumber { get; set; }
        #endregion #PROPERTIES

        #region #SET LANGUAGE
        /// <summary>
        /// Ustawia słownik językowy
        /// </summary>
        public void SetLanguageDictionary()
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            // Keyed on the culture name taken from Settings.Culture. Any name other than the three
            // listed falls back to the Polish dictionary.
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "pl-PL":
                    resourceDictionary.Source = new System.Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", System.UriKind.Relative);
                    break;
                case "en-US":
                    resourceDictionary.Source = new System.Uri(@"..\Resources\LanguageDictionary.en-US.xaml", System.UriKind.Relative);
                    break;
                case "de-DE":
                    resourceDictionary.Source = new System.Uri(@"..\Resources\LanguageDictionary.de-DE.xaml", System.UriKind.Relative);
                    break;
                default:
                    resourceDictionary.Source = new System.Uri(@"..\Resources\LanguageDictionary.pl-PL.xaml", System.UriKind.Relative);
                    break;
            }
            // Added after the theme and colour dictionaries. For a key defined in more than one
            // merged dictionary, the later dictionary wins.
            this.Resources.MergedDictionaries.Add(resourceDictionary);
        }
        #endregion #SET LANGUAGE
    }
}
