/*
 * Runs a USB COM connection attempt when the window loads and closes the window once a device is
 * connected, either through its own attempt or when UsbComClientManager raises DeviceAdded. A
 * window message hook listens for a registered close message, which ends the attempt and shuts the
 * application down. The blockClosing flag ties the load handler to the closing handler: while a
 * connection attempt is running, every close request is cancelled.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// ComConnectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ComConnectWindow : BaseConnectWindow
    {
        private bool blockClosing = false;
        private uint closeMsg;
        private HwndSource hSource;
        public ComConnectWindow()
        {
            InitializeComponent();
            // Removing the handler before adding it keeps it from being attached twice to the
            // static event.
            UsbComClientManager.DeviceAdded -= NotifySuccess;
            UsbComClientManager.DeviceAdded += NotifySuccess;
        }

        private async void ComConnectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);
            if (UsbComClientManager.IsWatchingConnection)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Show ComConnectWindow without connect by UsbComClientManager.IsWatchingConnection");
                return;
            }
            // Closing stays blocked through the 1500 ms delay and the Connect call, so the window
            // cannot close in the middle of the attempt.
            blockClosing = true;
            await Task.Delay(1500);
            bool connected = false;
            try
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Try to UsbComClientManager.Connect");
                connected = UsbComClientManager.Connect();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager.Connect OK");
            }
            catch(Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "UsbComClientManager.Connect failed: " + ex.ToString());
            }
            // The flag is reset whether Connect returned false or threw. On failure the window
            // stays open and can then be closed.
            blockClosing = false;
            if (connected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "RequestDeviceInfo");
                await UsbComClientManager.RequestDeviceInfo();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "RequestDeviceInfo OK");
                this.Success = true;
                UsbComClientManager.AskForVersionNumber();
                this.Close();
            }
        }

        private void NotifySuccess(object sender, EventArgs e)
        {
            this.Success = true;
            // Close is queued on the application dispatcher at idle priority instead of being
            // called directly from the event handler.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                this.Close();
            }));
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // closeMsg is 0 until the load handler registers it, and the msg != 0 check stops
            // message 0 from matching it.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got Scan2PC_CLOSE message, will close.");
                // The flag is cleared first so that ComConnectWindow_OnClosing does not cancel
                // this Close.
                blockClosing = false;
                this.Success = false;
                UsbComClientManager.Close();
                this.Close();
                Application.Current.Shutdown();
            }
            return IntPtr.Zero;
        }
        private void ComConnectWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (blockClosing)
            {
                e.Cancel = true;
                return;
            }
            // Removing the hook and the static event subscription stops a closed window from
            // handling later messages or DeviceAdded events.
            hSource?.RemoveHook(WndProc);
            UsbComClientManager.DeviceAdded -= NotifySuccess;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType);
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Connect", level, log);
        }
    }
}
