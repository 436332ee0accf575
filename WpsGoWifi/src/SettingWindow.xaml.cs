using System;
using System.Windows;
using WpsGoWifi.Properties;

namespace WpsGoWifi
{
    /// <summary>
    /// Edits the settings the app reads: speaking scans, auto update and the keys of the pen's two
    /// buttons. OK saves them, and sends a changed hand to the connected pen.
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// The hand the pen reported, true for left; null while it has not said.
        /// </summary>
        private bool? reportedLeftHand;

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

            // Only a WPS Go pen (in its device info) and a USB COM pen report their hand.
            panelDirection.IsEnabled = MainWindow.IsConnected;
            if (panelDirection.IsEnabled && GlobalEvent.CurrentConnectType == ConnectType.WpsGO)
            {
                WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
                _ = WpsGoClient.RequestDeviceInfo();
            }
            else if (panelDirection.IsEnabled && GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                UsbComClientManager.DirectionInfo += UsbComClientManager_DirectionInfo;
                UsbComClientManager.AskForDirection();
            }
        }

        private void WpsGoClient_DeviceInfo(object sender, WpsGoDeviceInfo e)
        {
            // 0 means right hand.
            ShowReportedHand(e.RightHand != 0);
        }

        private void UsbComClientManager_DirectionInfo(object sender, UsbComDirectionInfo e)
        {
            ShowReportedHand(e.isLeftHand);
        }

        private void ShowReportedHand(bool isLeftHand)
        {
            // The reply comes on the client's thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                reportedLeftHand = isLeftHand;
                rbLeft.IsChecked = isLeftHand;
                rbRight.IsChecked = !isLeftHand;
            }));
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            UsbComClientManager.DirectionInfo -= UsbComClientManager_DirectionInfo;
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutoSpeak = cbAutoSpeak.IsChecked == true;
            Settings.Default.AutoUpdate = cbAutoUpdate.IsChecked == true;
            Settings.Default.Button1 = cbButton1.SelectedIndex;
            Settings.Default.Button2 = cbButton2.SelectedIndex;
            Settings.Default.Save();

            bool? leftHand = rbLeft.IsChecked == true ? true : rbRight.IsChecked == true ? false : (bool?)null;
            if (leftHand.HasValue && leftHand != reportedLeftHand)
            {
                switch (GlobalEvent.CurrentConnectType)
                {
                    case ConnectType.WpsGO:
                        _ = WpsGoClient.RequestSetDirection(!leftHand.Value);
                        break;
                    case ConnectType.WebSocket:
                        _ = WpsWifiClient.RequestSetDirection(!leftHand.Value);
                        break;
                    case ConnectType.ADB:
                        UsbTcpClientManager.RequestSetDirection(!leftHand.Value);
                        break;
                    case ConnectType.UsbCom:
                        UsbComClientManager.SetDirection(leftHand.Value);
                        break;
                }
            }
            DialogResult = true;
        }
    }
}
