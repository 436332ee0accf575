/*
 * A dialog that links the app to a pen, preferring an ADB USB connection and otherwise using a
 * ten-character pen ID over WiFi through WpsWifiClient. On load it auto-connects with a found USB
 * device or the last saved ID; otherwise the user types the ID into two five-character boxes.
 * After connecting, a chain of client events drives the handshake: register, bind, device info,
 * battery, set language. The final language reply sets Success and closes the window. The
 * DeviceInfo and PenDisconnected handlers are shared by both clients, and usbDevice decides which
 * client gets the next request. A 10-second DispatcherTimer and the disconnect handlers restore
 * the UI on failure or fall back from USB to WiFi.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WpsGoWifi.Tools;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// WpsWifiConnectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class WpsWifiConnectWindow : BaseConnectWindow
    {
        #region Private Variables

        /// <summary>
        /// Seconds the handshake may take before TimeoutTimer_Tick closes the clients.
        /// </summary>
        private const int STOP_TIMEOUT = 10;   // 10秒
        private const int CLEAR_TIMEOUT = 5;
        /// <summary>
        /// Window message id from Win32.RegisterCloseMessage; it stays 0 until Loaded runs.
        /// </summary>
        private uint closeMsg;
        private HwndSource hSource;
        private bool isClosed = false;
        /// <summary>
        /// True once the server reports registration, so a retry skips straight to RequestBind. A
        /// server disconnect, a pen disconnect, or finding a new USB device on click resets it.
        /// </summary>
        private bool isRegistered = false;
        /// <summary>
        /// Allows one region flip per connect attempt in WpsWifiClient_PenDisconnected; each
        /// attempt resets it.
        /// </summary>
        private bool alreadySwitchRegion = false;
        private readonly DispatcherTimer timeoutTimer;
        /// <summary>
        /// The ADB pen in use, or null for WiFi. Clearing it is how every path falls back to WiFi.
        /// </summary>
        private AdbDevice usbDevice;

        #endregion Private Variables

        #region Constructor, Load/Close

        public WpsWifiConnectWindow()
        {
            InitializeComponent();
            InputMethod.SetIsInputMethodEnabled(tbPenId1, false);
            InputMethod.SetIsInputMethodEnabled(tbPenId2, false);

            this.Loaded += ConnectWindow_Loaded;
            this.Closing += ConnectWindow_Closing;

            // Both clients stop their heartbeats while this dialog drives the connection; Closing
            // resumes them only for a client that is still connected.
            WpsWifiClient.InitRegionCode();
            WpsWifiClient.Registered += WpsWifiClient_Registered;
            WpsWifiClient.Binded += WpsWifiClient_Binded;
            WpsWifiClient.DeviceInfo += WpsWifiClient_DeviceInfo;
            WpsWifiClient.PenDisconnected += WpsWifiClient_PenDisconnected;
            WpsWifiClient.StopHeartbeat();

            // A Uid is generated only when none exists yet; a fresh WiFi connect in
            // BtnConnect_OnClick always replaces it.
            if (String.IsNullOrEmpty(WpsWifiClient.Uid))
            {
                WpsWifiClient.Uid = WpsGoWifi.Tools.Uid.GenerateUid();
            }

            if (WpsWifiClient.IsChina)
            {
                var img = new BitmapImage(new Uri("pack://application:,,,/Images/connect/引導精靈_SCH.bmp"));
                connectImage.Source = img;
            }

            UsbTcpClientManager.DeviceInfo += WpsWifiClient_DeviceInfo;
            UsbTcpClientManager.PenDisconnected += WpsWifiClient_PenDisconnected;
            UsbTcpClientManager.StopHeartbeat();

            // The type starts as None and becomes WebSocket or ADB only once a connection attempt
            // gets far enough.
            GlobalEvent.CurrentConnectType = ConnectType.None;

            timeoutTimer = new DispatcherTimer();
            timeoutTimer.Interval = TimeSpan.FromSeconds(STOP_TIMEOUT);
            timeoutTimer.Tick += TimeoutTimer_Tick;
        }

        private void ConnectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timeoutTimer.Stop();
            WpsWifiClient.Registered -= WpsWifiClient_Registered;
            WpsWifiClient.Binded -= WpsWifiClient_Binded;
            WpsWifiClient.DeviceInfo -= WpsWifiClient_DeviceInfo;
            WpsWifiClient.PenDisconnected -= WpsWifiClient_PenDisconnected;
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            // The connection that is still alive is kept with its heartbeat resumed and saved as
            // LastConnectType. USB is checked second, so ADB wins when both are connected.
            if (!WpsWifiClient.IsPenConnected)
            {
                WpsWifiClient.Close(false);
            }
            else
            {
                WpsWifiClient.ResumeHeartBeat();
                Properties.Settings.Default.LastConnectType = (int)ConnectType.WebSocket;
            }
            
            UsbTcpClientManager.DeviceInfo -= WpsWifiClient_DeviceInfo;
            UsbTcpClientManager.PenDisconnected -= WpsWifiClient_PenDisconnected;
            if (!UsbTcpClientManager.IsConnected)
            {
                UsbTcpClientManager.Close();
            }
            else
            {
                UsbTcpClientManager.ResumeHeartBeat();
                Properties.Settings.Default.LastConnectType = (int)ConnectType.ADB;
            }
            isClosed = true;
            hSource?.RemoveHook(WndProc);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType.ToString());
        }

        /// <summary>
        /// This runs once because it unsubscribes itself. It connects in priority order: a USB
        /// device, then a saved ID of at least ten characters, then manual entry.
        /// </summary>
        private async void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow load.");
            this.Loaded -= ConnectWindow_Loaded;

            this.Title = Properties.Resources.TitleConnectWindow;
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // Try to find an ADB device first.
            usbDevice = AdbClient.GetWpsWifiUsbDevice();
            if (usbDevice != null)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found ADB device " + usbDevice.SerialNumber + " on load.");
                // The ID must have at least ten characters for Substring(5, 5). For example,
                // "ABCDE12345" splits into "ABCDE" and "12345".
                var penId = usbDevice.GetPenIdWithoutRegion();
                tbPenId1.Text = penId.Substring(0, 5);
                tbPenId2.Text = penId.Substring(5, 5);
                await Task.Delay(50);
                // A null sender marks a call from code, so BtnConnect_OnClick does not probe ADB
                // again.
                BtnConnect_OnClick(null, null);
            }
            else if (!String.IsNullOrEmpty(Properties.Settings.Default.LastPenId)
                && Properties.Settings.Default.LastPenId.Length >= 10)
            {
                // Any existing WiFi session is closed first, so the following connect starts from
                // a fresh Connect and register.
                WpsWifiClient.Close(true);
                tbPenId1.Text = Properties.Settings.Default.LastPenId.Substring(0, 5);
                tbPenId2.Text = Properties.Settings.Default.LastPenId.Substring(5, 5);
                await Task.Delay(100);
                BtnConnect_OnClick(null, null);
            }
            else
            {
                connectTextPanel.Visibility = Visibility.Collapsed;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                tbPenId1.Focus();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The msg != 0 test keeps message 0 from matching while closeMsg is still
            // unregistered.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got Scan2PC_CLOSE message, will close.");
                this.Success = false;
                this.Close();
                // The registered close message ends the whole application, not just this dialog,
                // and reports Success as false.
                System.Windows.Application.Current.Shutdown();
            }
            return IntPtr.Zero;
        }

        #endregion Constructor, Load/Close

        #region Control event

        /// <summary>
        /// Only a real click (non-null sender) with no known device probes ADB again. Code paths
        /// pass null, so after a USB failure clears usbDevice they go straight to WiFi.
        /// </summary>
        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... sender=" + sender?.ToString());

            if (sender != null && usbDevice == null)
            {
                usbDevice = AdbClient.GetWpsWifiUsbDevice();
                if (usbDevice != null)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found ADB device " + usbDevice.SerialNumber + " on click.");
                    if (usbDevice != null)
                    {
                        var penId = usbDevice.GetPenIdWithoutRegion();
                        tbPenId1.Text = penId.Substring(0, 5);
                        tbPenId2.Text = penId.Substring(5, 5);
                        isRegistered = false;
                    }
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "No ADB device found on click. Will use wifi ID.");
                }
            }

            if (usbDevice != null)
            {
                await ConnectUsbTcp();
                return;
            }

            // WiFi
            WpsWifiClient.PenId = tbPenId1.Text + tbPenId2.Text;
            // A total shorter than ten characters means one of the boxes is incomplete. The dialog
            // re-enables input and stops here.
            if (WpsWifiClient.PenId.Length < 10)
            {
                MessageBox.Show(this, Properties.Resources.MsgPenIdWrong, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;
            alreadySwitchRegion = false;
            timeoutTimer.Start();
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.ServerDisconnected += WpsWifiClient_ServerDisconnected;
            // Retries resume at the furthest step reached: bind if registered, register if the
            // socket is connected, otherwise a full connect with a new Uid. A true result means
            // the next step continues in the client event handlers.
            if (isRegistered)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already registered, requesting bind...");
                if (await WpsWifiClient.RequestBind())
                {
                    return;
                }
            }
            else if (WpsWifiClient.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already connected, requesting register...");
                if (await WpsWifiClient.RequestRegister())
                {
                    return;
                }
            }
            else if (WpsWifiClient.Connect())
            {
                WpsWifiClient.Uid = WpsGoWifi.Tools.Uid.GenerateUid();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() connect success, requesting register with uid: " + WpsWifiClient.Uid);
                GlobalEvent.CurrentConnectType = ConnectType.WebSocket;
                if (await WpsWifiClient.RequestRegister())
                {
                    return;
                }
            }

            // Any refused request falls through to here, restoring the UI without a message box
            // because the argument is null.
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... failed.");
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private async Task ConnectUsbTcp()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()...");

            // A fixed local port is forwarded to the device by serial number, and the TCP client
            // then connects to it on loopback.
            int port = 10071;
            if (!AdbClient.ForwardPort(usbDevice.SerialNumber, port))
            {
                // Dropped, so the next click looks for the pen again or goes over WiFi.
                usbDevice = null;
                EnableConnectOnUi("Failed to forward ADP port.");
                return;
            }

            await Task.Delay(500);
            if (String.IsNullOrEmpty(UsbTcpClientManager.Uid))
            {
                UsbTcpClientManager.Uid = WpsGoWifi.Tools.Uid.GenerateUid();
            }
            
            // The third argument, 3000, is passed straight through to ConnectAsync.
            if (!await UsbTcpClientManager.ConnectAsync(usbDevice, "127.0.0.1", port, 3000))
            {
                usbDevice = null;
                EnableConnectOnUi("Failed to connect TCP.");
                return;
            }

            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;
            alreadySwitchRegion = false;
            timeoutTimer.Start();
            // ServerDisconnected doesn't apply to USB/TCP, we use PenDisconnected event

            await Task.Delay(300);
            // This only sends the request. The reply arrives through the shared DeviceInfo
            // handler, which continues the USB handshake.
            if (UsbTcpClientManager.RequestDeviceInfo())
            {
                GlobalEvent.CurrentConnectType = ConnectType.ADB;
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()... done.");
            }
            else
            {
                GlobalEvent.CurrentConnectType = ConnectType.None;
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()... fail.");
            }
        }

        /// <summary>
        /// The timer runs once per attempt because each tick stops it.
        /// </summary>
        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            timeoutTimer.Stop();

            if (!isClosed)
            {
                // The clients are torn down when the WiFi pen never connected or when the USB
                // client is still up. On a USB attempt, clearing usbDevice makes the retry below
                // go over WiFi.
                if (!WpsWifiClient.IsPenConnected || UsbTcpClientManager.IsConnected)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                    WpsWifiClient.Close(false);
                    UsbTcpClientManager.Close();

                    if (usbDevice != null)
                    {
                        usbDevice = null;
                        BtnConnect_OnClick(null, null);
                    }
                }
            }
        }

        #endregion Control event

        #region WebSocket Client event

        /// <summary>
        /// Registration moves straight on to binding; a refused bind request restores the UI with a
        /// disconnect message.
        /// </summary>
        private async void WpsWifiClient_Registered(object sender, ServerResponseContent e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Server registed, requesting bind.");
            isRegistered = true;
            if (!await WpsWifiClient.RequestBind())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        /// <summary>
        /// A successful bind asks for device info, which continues in WpsWifiClient_DeviceInfo.
        /// </summary>
        private async void WpsWifiClient_Binded(object sender, BindContent e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Binded, getting device info.");
            if (!await WpsWifiClient.RequestDeviceInfo())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        /// <summary>
        /// Each reply type triggers the next request on the same transport. Device info saves
        /// LastPenId and asks for battery; battery asks to set the scan language; the language
        /// reply ends the dialog.
        /// </summary>
        private async void WpsWifiClient_DeviceInfo(object sender, DeviceInfoEventArgs e)
        {
            if (e.MsgType == Message.DeviceInfo)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got device info, requesting battery.");
                if (usbDevice != null)
                {
                    Properties.Settings.Default.LastPenId = usbDevice.GetPenIdWithoutRegion();
                    Properties.Settings.Default.Save();
                    UsbTcpClientManager.RequestBattery();
                }
                else
                {
                    Properties.Settings.Default.LastPenId = WpsWifiClient.PenId;
                    Properties.Settings.Default.Save();
                    await WpsWifiClient.RequestBattery();
                }
            }
            else if (e.MsgType == Message.Battery)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got battery info, setting language.");
                if (usbDevice != null)
                {
                    UsbTcpClientManager.RequestSetLanguage(Properties.Settings.Default.LastScanLang, false);
                }
                else
                {
                    await WpsWifiClient.RequestSetLanguage(Properties.Settings.Default.LastScanLang, false);
                }
            }
            else if (e.MsgType == Message.SetLanguage)
            {
                Console.WriteLine("Language set: " + e.Info.scanLang);
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Language set to " + e.Info.scanLang + ", can close now.");
                timeoutTimer.Stop();
                // Invoke is used because the reply may come from a client thread, while Success
                // and Close must run on the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    this.Success = true;
                    this.Close();
                });
            }
        }

        private async void WpsWifiClient_PenDisconnected(object sender, PenErrorEventArgs e)
        {
            // A USB drop clears usbDevice and reruns the connect on the UI thread, so the attempt
            // falls back to WiFi with the IDs already in the boxes.
            if (e.From == ConnectType.ADB) // from usb
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Disconnect from USB, try WiFi instead...");
                usbDevice = null;
                this.Dispatcher.Invoke(() =>
                {
                    BtnConnect_OnClick(null, null);
                });
                return;
            }

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Pen disconnected, code=" + e.Code + " Cmd=" + e.Cmd + " alreadySwitchRegion=" + alreadySwitchRegion);
            // On the first failure of this kind in an attempt, the region flips and the bind is
            // retried. A second failure, or any other code, tears down the WiFi session.
            if (e.Code == ResponseCode.Disconnected && e.Cmd == Command.Message && !alreadySwitchRegion)
            {
                alreadySwitchRegion = true;
                WpsWifiClient.IsChina = !WpsWifiClient.IsChina;
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Fail to connect pen, try switching region to IsChina=" + WpsWifiClient.IsChina);
                if (await WpsWifiClient.RequestBind())
                {
                    return;
                }
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Fail to bind in different region.");
            }

            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.Close(false);
            isRegistered = false;
            var errMsg = Properties.Resources.MsgDisconnected;
            EnableConnectOnUi(errMsg);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void WpsWifiClient_ServerDisconnected(object sender, MessageArgs e)
        {
            var errMsg = Properties.Resources.MsgDisconnected;
            EnableConnectOnUi(errMsg);
            GlobalEvent.CurrentConnectType = ConnectType.None;
            isRegistered = false;
        }

        #endregion WebSocket Client event

        #region Utility

        /// <summary>
        /// This stops the timeout and re-enables ID entry, marshalling to the UI thread when called
        /// from a client thread. A null or empty message shows no box.
        /// </summary>
        private void EnableConnectOnUi(string errorMessage)
        {
            timeoutTimer.Stop();
            if (this.Dispatcher.CheckAccess())
            {
                connectTextPanel.Visibility = Visibility.Collapsed;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                if (!String.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    connectTextPanel.Visibility = Visibility.Collapsed;
                    btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                });
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Connect", level, log);
        }

        private void TbPenId1_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The focus moves to the second box once the first holds five characters.
            if (tbPenId1.Text.Length >= 5)
            {
                tbPenId2?.Focus();
            }
        }

        private void TbPenId2_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Left in an empty second box moves back to the first.
            if (e.Key == Key.Left && tbPenId2.Text.Length == 0)
            {
                tbPenId1.Focus();
            }
        }

        private void WpsWifiConnectWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter connects only with two complete boxes and an enabled button, so it cannot
            // start a second attempt while one is running.
            if (e.Key == Key.Return && tbPenId1.Text.Length == 5 && tbPenId2.Text.Length == 5 && btnConnect.IsEnabled)
            {
                BtnConnect_OnClick(null, null);
            }
        }

        #endregion Utility
    }
}
