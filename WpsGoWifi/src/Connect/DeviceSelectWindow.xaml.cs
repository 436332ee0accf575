using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// Interaction logic for DeviceSelectWindow.xaml
    /// </summary>
    public partial class DeviceSelectWindow
    {
        /// <summary>
        /// Set by whichever radio button is checked; it stays None if the window closes without a
        /// choice.
        /// </summary>
        public ConnectType SelectedConnectType;

        public DeviceSelectWindow()
        {
            InitializeComponent();
        }

        private void BtnGo_OnChecked(object sender, RoutedEventArgs e)
        {
            // Checking a button records the choice and closes the window, so one click or Enter
            // ends the dialog.
            SelectedConnectType = ConnectType.WpsGO;
            Close();
        }

        private void BtnWifi_OnChecked(object sender, RoutedEventArgs e)
        {
            SelectedConnectType = ConnectType.WebSocket;
            Close();
        }

        private void DeviceSelectWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Any value other than the two offered types, such as ADB or UsbCom, is reported as
            // None.
            if (SelectedConnectType != ConnectType.WpsGO && SelectedConnectType != ConnectType.WebSocket)
            {
                SelectedConnectType = ConnectType.None;
            }
        }

        private void DeviceSelectWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Setting IsChecked raises the Checked handler, which closes the window.
                if (btnGo.IsFocused)
                    btnGo.IsChecked = true;
                else if (btnWifi.IsFocused)
                    btnWifi.IsChecked = true;
            }
            else if (e.Key == Key.Left)
            {
                btnGo.Focus();
            }
            else if (e.Key == Key.Right)
            {
                btnWifi.Focus();
            }
        }
    }
}
