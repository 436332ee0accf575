using System.Windows;

namespace LogAnalyzer
{
    /// <summary>
    /// Edits the settings the Log Analysis window keeps; the caller copies them in and, on OK, out.
    /// </summary>
    public partial class ColorSettingDialog : Window
    {
        public bool SaveColorSettings { get; set; }
        public bool SaveImportedFiles { get; set; }
        public bool SaveSearchOptions { get; set; }
        public bool SaveSearchProjectPath { get; set; }
        public bool RemoveInvalidChars { get; set; }
        public string CustomEditorPath { get; set; }

        public ColorSettingDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
