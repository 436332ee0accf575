/*
 * Shows the dictionary tip window: OK or an app-wide close request closes it, and closing saves
 * the "don't show" choice and drops the app-close subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// Interaction logic for dictionaytutorial.xaml
    /// </summary>
    public partial class DictionayTutorial : Window
    {
        public DictionayTutorial()
        {
            InitializeComponent();

            // Removed again in DictionayTutorial_OnClosing, so the static event does not keep a
            // closed window alive.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DictionayTutorial_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true saves the setting.
            if (chkDontShow.IsChecked == true)
            {
                Settings.Default.HideDictionaryTip = true;
                Settings.Default.Save();
            }
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
        }
    }
}
