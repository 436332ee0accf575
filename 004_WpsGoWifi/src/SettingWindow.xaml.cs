using System.Windows;
using WpsGoWifi.Properties;

namespace WpsGoWifi
{
    /// <summary>
    /// Edits the settings the app reads: speaking scans, auto update and the keys of the pen's two
    /// buttons. OK saves them.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            // The item index is the HardwareKeys value: None, Enter, Space, Tab, Undo, Redo.
            string[] keys = { Properties.Resources.KeyNone, Properties.Resources.KeyEnter, Properties.Resources.KeySpace,
                Properties.Resources.KeyTab, Properties.Resources.KeyUndo, Properties.Resources.KeyRedo };
            cbButton1.ItemsSource = keys;
            cbButton2.ItemsSource = keys;
            cbAutoSpeak.IsChecked = Settings.Default.AutoSpeak;
            cbAutoUpdate.IsChecked = Settings.Default.AutoUpdate;
            cbButton1.SelectedIndex = Settings.Default.Button1;
            cbButton2.SelectedIndex = Settings.Default.Button2;
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutoSpeak = cbAutoSpeak.IsChecked == true;
            Settings.Default.AutoUpdate = cbAutoUpdate.IsChecked == true;
            Settings.Default.Button1 = cbButton1.SelectedIndex;
            Settings.Default.Button2 = cbButton2.SelectedIndex;
            Settings.Default.Save();
            DialogResult = true;
        }
    }
}
