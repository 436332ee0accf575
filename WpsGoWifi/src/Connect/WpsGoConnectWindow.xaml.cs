using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WpsGoWifi.Tools;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// Interaction logic for WpsGoConnectWindow.xaml
    /// </summary>
    public partial class WpsGoConnectWindow
    {
        /// <summary>
        /// Timeout in seconds.
        /// </summary>
        private const int STOP_TIMEOUT = 10;
        private const int CLEAR_TIMEOUT = 5;
        private uint closeMsg;
        private HwndSource hSource;
        private bool isClosed;
        private bool isRegistered;
        private readonly DispatcherTimer timeoutTimer;


        public WpsGoConnectWindow()
        {
            InitializeComponent();

            // Input methods are switched off so the ID boxes take plain typed characters.
            InputMethod.SetIsInputMethodEnabled(tbPenId1, false);
            InputMethod.SetIsInputMethodEnabled(tbPenId2, false);
            Loaded += ConnectWpsGo_Loaded;
            Closing += ConnectWpsGo_Closing;
            // The handlers are static events on WpsGoClient, so each one added here is removed
            // again in Closing.
            WpsGoClient.ServerConnected += WpsGoClient_ServerConnected;
            WpsGoClient.Paired += WpsGoClient_Paired;
            WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected += WpsGoClient_PenDisconnected;
            WpsGoClient.Battery += WpsGoClient_Battery;
            WpsGoClient.LanguageSet += WpsGoClient_LanguageSet;

            if (string.IsNullOrEmpty(WpsGoClient.Uid))
            {
                // A new connection in BtnConnect_OnClick replaces this Uid with a fresh one.
                WpsGoClient.Uid = Tools.Uid.GenerateUid();
            }

            // Stays None until a new connection opens in BtnConnect_OnClick.
            GlobalEvent.CurrentConnectType = ConnectType.None;

            timeoutTimer = new DispatcherTimer();
            timeoutTimer.Interval = TimeSpan.FromSeconds(STOP_TIMEOUT);
            timeoutTimer.Tick += TimeoutTimer_Tick;
        }

        private async void ConnectWpsGo_Loaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow load.");
            // Unsubscribed at once so the automatic connect runs only on the first load.
            Loaded -= ConnectWpsGo_Loaded;
            Title = Properties.Resources.TitleConnectWindow;
            // The registered message lets another process close this window and shut the
            // application down through WndProc.
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // A saved ID of 10 or more characters is split into two five-character halves and
            // connected at once. Substring needs the length check.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastPenId) && Properties.Settings.Default.LastPenId.Length >= 10)
            {
                WpsGoClient.Close(true);
                tbPenId1.Text = Properties.Settings.Default.LastPenId.Substring(0, 5);
                tbPenId2.Text = Properties.Settings.Default.LastPenId.Substring(5, 5);
                // Returns control to the dispatcher for 100 ms before the automatic connect.
                await Task.Delay(100);
                BtnConnect_OnClick(null, null);
            }
            else
            {
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                tbPenId1.Focus();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // closeMsg stays 0 until Loaded registers it; the msg != 0 test keeps message 0 from
            // matching.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got Scan2PC_CLOSE message, will close.");
                Success = false;
                Close();
                Application.Current.Shutdown();
            }

            return IntPtr.Zero;
        }

        private void ConnectWpsGo_Closing(object sender, CancelEventArgs e)
        {
            // WpsGoClient is static, so its events would keep calling into this window after it
            // closes unless they are removed here.
            timeoutTimer.Stop();
            WpsGoClient.ServerConnected -= WpsGoClient_ServerConnected;
            WpsGoClient.Paired -= WpsGoClient_Paired;
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected -= WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Battery -= WpsGoClient_Battery;
            WpsGoClient.LanguageSet -= WpsGoClient_LanguageSet;
            // A connected pen keeps its link after the window closes, with heartbeat resumed.
            // Otherwise the client is shut down.
            if (!WpsGoClient.IsPenConnected)
            {
                WpsGoClient.Close(false);
            }
            else
            {
                WpsGoClient.ResumeHeartBeat();
                Properties.Settings.Default.LastConnectType = (int)ConnectType.WpsGO;
            }

            isClosed = true;
            hSource?.RemoveHook(WndProc);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType.ToString());
        }

        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... sender=" + sender);
            // The two halves are joined. Fewer than 10 characters are rejected.
            WpsGoClient.PenId = tbPenId1.Text + tbPenId2.Text;
            if (WpsGoClient.PenId.Length < 10)
            {
                MessageBox.Show(this, Properties.Resources.MsgPenIdWrong, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }
            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;
            // If no LanguageSet arrives within 10 seconds, the tick closes the client unless the
            // pen is connected.
            timeoutTimer.Start();
            // Removing before adding leaves exactly one handler however often Connect is clicked.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.ServerDisconnected += WpsGoClient_ServerDisconnected;
            // Picks up at the furthest step reached: pair if registered, register if connected,
            // otherwise open a new connection.
            if (isRegistered)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already registered, requesting bind...");
                if (await WpsGoClient.RequestPair())
                {
                    return;
                }
            }
            else if (WpsGoClient.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already connected, requesting register...");
                if (await WpsGoClient.RequestConnect())
                {
                    return;
                }
            }
            else if (WpsGoClient.Connect())
            {
                // Each new connection registers under a freshly generated Uid.
                WpsGoClient.Uid = Tools.Uid.GenerateUid();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() connect success, requesting register with uid: " + WpsGoClient.Uid);
                GlobalEvent.CurrentConnectType = ConnectType.WpsGO;
                if (await WpsGoClient.RequestConnect())
                {
                    return;
                }
            }

            // Reached only when the first request fails. After a success the chain continues in
            // ServerConnected, Paired, DeviceInfo, Battery and LanguageSet.
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... failed.");
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            timeoutTimer.Stop();
            // Only a stalled attempt is closed. A connected pen or a closed window is left alone.
            if (!isClosed && !WpsGoClient.IsPenConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                WpsGoClient.Close(false);
            }
        }

        private async void WpsGoClient_ServerConnected(object sender, EventArgs e)
        {
            isRegistered = true;
            if (!await WpsGoClient.RequestPair())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private async void WpsGoClient_Paired(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Paired, getting device info.");
            if (!await WpsGoClient.RequestDeviceInfo())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private static async void WpsGoClient_DeviceInfo(object sender, WpsGoDeviceInfo e)
        {
            // The ID is saved only after the pen returns device info, so the next start
            // auto-connects only to a pen that answered.
            Properties.Settings.Default.LastPenId = WpsGoClient.PenId;
            Properties.Settings.Default.Save();
            await WpsGoClient.RequestBattery();
        }

        private static async void WpsGoClient_Battery(object sender, BatteryEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got battery info, setting language.");
            await WpsGoClient.RequestSetLanguage(Properties.Settings.Default.LastScanLang, false);
        }

        private void WpsGoClient_LanguageSet(object sender, LanguageSetEventArgs e)
        {
            Console.WriteLine(@"Language set: " + e.LanguageId);

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Language set to " + e.LanguageId + ", can close now.");
            // LanguageSet is the final step. Success and Close run on the UI thread because the
            // event may arrive on another thread.
            timeoutTimer.Stop();
            Dispatcher.Invoke(delegate
            {
                Success = true;
                Close();
            });
        }

        private void WpsGoClient_PenDisconnected(object sender, EventArgs e)
        {
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Close(false);
            // Registration is cleared, so the next click opens a new connection and registers
            // again.
            isRegistered = false;
            timeoutTimer.Stop();
            var errorMessage = Properties.Resources.MsgDisconnected;
            EnableConnectOnUi(errorMessage);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void WpsGoClient_ServerDisconnected(object sender, MessageArgs e)
        {
            var errorMessage = Properties.Resources.MsgDisconnected;
            EnableConnectOnUi(errorMessage);
            GlobalEvent.CurrentConnectType = ConnectType.None;
            isRegistered = false;
        }

        private void EnableConnectOnUi(string errorMessage)
        {
            timeoutTimer.Stop();
            // Client events may arrive off the UI thread, so the UI work is marshalled when
            // needed. A null or empty message only re-enables input.
            if (Dispatcher.CheckAccess())
                Do();
            else
                Dispatcher.Invoke(Do);

            void Do()
            {
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                if (!string.IsNullOrEmpty(errorMessage))
                    MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("WpsGoConnect", level, log);
        }

        private void TbPenId1_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Focus moves to the second box once the first holds five characters.
            if (tbPenId1.Text.Length >= 5)
                tbPenId2.Focus();
        }

        private void TbPenId2_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Left in an empty second box goes back to the first.
            if (e.Key == Key.Left && tbPenId2.Text.Length == 0)
                tbPenId1.Focus();
        }

        private void WpsGoConnectWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter connects only when both halves are exactly five characters and no attempt
                // is running.
                if (tbPenId1.Text.Length == 5 && tbPenId2.Text.Length == 5 && btnConnect.IsEnabled)
                {
                    BtnConnect_OnClick(null, null);
                }
            }
        }
    }
}
