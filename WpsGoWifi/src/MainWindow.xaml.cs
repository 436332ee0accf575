/*
 * Acts as the pen's floating main bar: it connects to the pen at startup over one of four routes
 * (WpsGO, WebSocket, ADB or UsbCom), attaches to that route's client events, and sends each scan
 * or button press either into the buffer window or into the last foreground application as typed
 * text or synthesized keys. A system foreground hook keeps ActiveWindow pointing at the last
 * window that is not this bar, so output lands where the user was working. Shared flags
 * (ttsInstalling, isAskingLock, disconnectWorker) gate pen events, reconnect prompts and connect
 * clicks. A TTS install hides the bar, saves buffer text to a recovery file and restores it on the
 * next load. Closing unhooks everything, saves language and location, and frees the process mutex
 * or frees it and restarts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Point = System.Drawing.Point;
using WpsGoWifi.Connect;
using WpsGoWifi.Properties;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Orientation = WpsGoWifi.Translate.Orientation;
using WpfPoint = System.Windows.Point;
using Rect = System.Windows.Rect;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using Utility = WpsGoWifi.Tools.Utility;
using WPFKey = System.Windows.Input.Key;

namespace WpsGoWifi
{
    public partial class MainWindow
    {
        /// <summary>
        /// Created on demand by ToggleBuffer_OnChecked and reused until the window closes; a
        /// faded-out buffer is only hidden, so most callers test it for null and IsClosed before
        /// use.
        /// </summary>
        private BufferWindow bufferWindow;
        /// <summary>
        /// Holds the connect dialog only while Connect is blocked in its ShowDialog; it is set back
        /// to null right after the result is read.
        /// </summary>
        private BaseConnectWindow connectWindow;
        /// <summary>
        /// Set when the tutorial opens in MainWindow_OnLoaded and cleared by TutorialWindow_Closed;
        /// AllowPenEvent counts it as an expected owned window while it is open.
        /// </summary>
        private TutorialWindow tutorialWindow;

        // buffer窗口与主窗口距离
        private const int BUFFER_TOP = 5;

        // buffer窗口动画数值
        private const int FADE_IN_MS = 250;

        // 当前程序窗口句柄
        private IntPtr myHandle;

        // buffer窗口句柄
        private IntPtr bufferHandle;

        // 钩子
        private IntPtr eventHook;

        // 钩子回调函数
        private Win32.WinEventDelegate hookCallback;

        // 当前语言
        private string currentLanguage;

        // 自动更新
        private SollanoUpdate sollanoUpdate;

        /// <summary>
        /// Five battery images, each frozen right after loading, which makes them immutable and
        /// usable from any thread.
        /// </summary>
        private readonly BitmapImage battery0;
        private readonly BitmapImage battery1;
        private readonly BitmapImage battery2;
        private readonly BitmapImage battery3;
        private readonly BitmapImage battery4;

        /// <summary>
        /// Target for text and keys outside buffer mode. Seeded in the constructor, then updated by
        /// the foreground hook callback and by ToggleBuffer_OnChecked, which both skip this bar's
        /// own handle.
        /// </summary>
        public static IntPtr ActiveWindow { get; private set; }
        /// <summary>
        /// HwndSource of this window; WndProc is added to it in MainWindow_OnLoaded so the close
        /// message and DPI changes reach this code.
        /// </summary>
        private HwndSource hSource;
        /// <summary>
        /// True from TTS_TtsHideWindow until a failed install is reported in TTS_TtsShowWindow;
        /// while it is set AllowPenEvent rejects every scan and button press.
        /// </summary>
        private bool ttsInstalling;
        /// <summary>
        /// Whether the buffer was showing when the TTS install hid the bar, so a failed install can
        /// bring it back.
        /// </summary>
        private bool isBufferModeBeforeInstall;
        /// <summary>
        /// Set only when the TTS install reports no error; MainWindow_OnClosing then calls
        /// FreeMutexAndRestart instead of FreeMutex.
        /// </summary>
        private bool ttsNeedRestart;
        /// <summary>
        /// Static, so at most one reconnect prompt is up at a time. It is set when the prompt
        /// opens, cleared on No, and after Yes stays set until BtnConnect_OnClick clears it before
        /// connecting.
        /// </summary>
        private static bool isAskingLock;

        /// <summary>
        /// Re-entrancy guard for AdjustWindowPosition: a nested call while one is running returns
        /// at once, and the finally block always clears it.
        /// </summary>
        private bool adjustingWindow;
        /// <summary>
        /// Win32 message sent to a window when its DPI changes, for example after moving to a
        /// monitor with another scale; WndProc answers it by repositioning.
        /// </summary>
        private const int WM_DPICHANGED = 0x02E0;
        /// <summary>
        /// Non-null while a background disconnect runs. Disconnect starts a new worker only when
        /// this is null, and BtnConnect_OnClick ignores clicks until RunWorkerCompleted clears it.
        /// </summary>
        private BackgroundWorker disconnectWorker;

        /// <summary>
        /// Reads the connected flag of the client for the current connect type; None or any other
        /// value gives false.
        /// </summary>
        internal static bool IsConnected
        {
            get
            {
                switch (GlobalEvent.CurrentConnectType)
                {
                    case ConnectType.WpsGO:
                        return WpsGoClient.IsPenConnected;
                    case ConnectType.WebSocket:
                        return WpsWifiClient.IsPenConnected;
                    case ConnectType.ADB:
                        return UsbTcpClientManager.IsConnected;
                    case ConnectType.UsbCom:
                        return UsbComClientManager.IsConnected;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Battery level from the current route's client; UsbCom and every other type give -1.
        /// </summary>
        private static int LastBattery
        {
            get
            {
                switch (GlobalEvent.CurrentConnectType)
                {
                    case ConnectType.WpsGO:
                        return WpsGoClient.LastBattery;
                    case ConnectType.WebSocket:
                        return WpsWifiClient.LastBattery;
                    case ConnectType.ADB:
                        return UsbTcpClientManager.LastBattery;
                    default:
                        return -1;
                }
            }
        }
        /// <summary>
        /// Set back to -1 when the server disconnects and on every Disconnect call.
        /// </summary>
        private int lastBattery = -1;

        /// <summary>
        /// Used by DoTextScan for zh-TW and zh-CN text on older firmware; disposed at the end of
        /// MainWindow_OnClosing.
        /// </summary>
        private TsTool tsTool = new TsTool();

        /// <summary>
        /// Static flag that becomes true as the last step of the constructor, after all the setup
        /// above.
        /// </summary>
        public static bool IsUILoaded;

        /// <summary>
        /// Created only on the UsbCom route, so it stays null otherwise and MainWindow_OnClosing
        /// unhooks it with a null check. The first callback closes the port and shows the
        /// disconnected look; the second reconnects.
        /// </summary>
        private readonly PowerModeChangedHelper PowerModeChangedHelper;

        /// <summary>
        /// The first Connect runs before InitializeComponent, so it may show the device chooser and
        /// connect dialogs before this bar exists; Connect checks btnFAQ for null to skip its UI
        /// updates in that case.
        /// </summary>
        public MainWindow()
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, nameof(MainWindow) + "()");

            // 初始化時進行連線。因為使用usb com的時候，會連到sollano penware app的狀態，導致之後一切異常
            bool connected = false;
            // A throwing Connect is logged and counted as not connected, so the window is still
            // built.
            try
            {
                connected = Connect();
                if (!connected)
                {
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Not connected on startup.");
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "MainWindow initial connect error: " + ex);
            }

            this.InitializeComponent();

            // 初始化時進行連線。因為使用usb com的時候，會連到sollano penware app的狀態，導致之後一切異常
            if (!connected)
            {
                // Disconnected look: language combo and battery icon hidden, FAQ button shown. The
                // disconnect handlers and the power suspend callback set the same four properties.
                cbSourceLang.Visibility = Visibility.Hidden;
                battery.ToolTip = "--%";
                battery.Visibility = Visibility.Hidden;
                this.btnFAQ.Visibility = Visibility.Visible;
            }
            // Seeds ActiveWindow with whatever is foreground now, because the foreground hook is
            // installed later in MainWindow_OnSourceInitialized.
            MainWindow.ActiveWindow = Win32.GetForegroundWindow();
            battery0 = new BitmapImage(new Uri("pack://application:,,,/Images/main/ic_bettery_05.png"));
            battery0.Freeze();
            battery1 = new BitmapImage(new Uri("pack://application:,,,/Images/main/ic_bettery_04.png"));
            battery1.Freeze();
            battery2 = new BitmapImage(new Uri("pack://application:,,,/Images/main/ic_bettery_03.png"));
            battery2.Freeze();
            battery3 = new BitmapImage(new Uri("pack://application:,,,/Images/main/ic_bettery_02.png"));
            battery3.Freeze();
            battery4 = new BitmapImage(new Uri("pack://application:,,,/Images/main/ic_bettery_01.png"));
            battery4.Freeze();
            // On the UsbCom route the battery icon and the clear-SN menu item stay hidden, even
            // after a later successful connect.
            if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                battery.Visibility = Visibility.Hidden;
                miClearSN.Visibility = Visibility.Hidden;

                // Also when the start did not connect: a pen plugged in later connects by itself.
                AddDeviceEvents();
                try
                {
                    // The callbacks run in whatever context the helper calls them, so UI changes
                    // inside them go through the application dispatcher.
                    PowerModeChangedHelper = new PowerModeChangedHelper(
                        ()
                        =>
                        {
                            // Closes the port only if it is open, then queues the disconnected
                            // look with BeginInvoke rather than running it on the calling thread.
                            try
                            {
                                if (UsbComClientManager.IsConnected)
                                {
                                    UsbComClientManager.Close();
                                }
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    cbSourceLang.Visibility = Visibility.Hidden;
                                    battery.ToolTip = "--%";
                                    battery.Visibility = Visibility.Hidden;
                                    this.btnFAQ.Visibility = Visibility.Visible;
                                }));
                            }
                            catch (Exception ex)
                            {
                                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "suspend ui/close error: " + ex);
                            }
                            // Returns true even when closing or queueing threw; the error is only
                            // logged.
                            return true;
                        },
                        async () =>
                        {
                            // Opens the port only when it is closed, then asks for device info.
                            // Port open with info: version requested and the connected look shown.
                            // Port open without info: the guide window shown non-modally. Port not
                            // open: nothing shown and false returned.
                            try
                            {
                                if (!UsbComClientManager.IsConnected)
                                {
                                    UsbComClientManager.Connect();
                                }

                                if (UsbComClientManager.IsConnected)
                                {
                                    await UsbComClientManager.RequestDeviceInfo();
                                    if (UsbComClientManager.IsConnected && UsbComClientManager.IsGetDeviceInfo)
                                    {
                                        UsbComClientManager.AskForVersionNumber();
                                        // Reuses the AppEntered handler for its UI change; null
                                        // arguments are fine because it reads neither.
                                        UsbComClientManager_DeviceAdded(null, null);
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            new TeachEnterAppWindow().Show();
                                        }));
                                    }
                                }
                                // The result reflects only whether the port is open, not whether
                                // device info arrived.
                                return UsbComClientManager.IsConnected;
                            }
                            catch (Exception ex)
                            {
                                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "connect error: " + ex);
                                return false;
                            }
                        });
                    // A failure to create or hook the helper is logged, and construction goes on
                    // without power handling.
                    PowerModeChangedHelper.HookPowerEvents();
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "MainWindow initial PowerModeChanged event error: " + ex);
                }
                // Connected at startup but no device info: the guide opens modally, so the
                // constructor waits here until the user closes it.
                if (connected && !UsbComClientManager.IsGetDeviceInfo)
                {
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "TeachEnterAppWindow ");
                    cbSourceLang.Visibility = Visibility.Hidden;
                    this.btnFAQ.Visibility = Visibility.Visible;
                    new TeachEnterAppWindow().ShowDialog();
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "TeachEnterAppWindow leave");
                }
            }

            // Removed again in OnClosed; SystemEvents is static and would otherwise keep a
            // reference to this window.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            IsUILoaded = true;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, nameof(MainWindow) + "() created.");
        }

        /// <summary>
        /// Attached to DeviceRemoved and AppLeft. Dispatcher.Invoke is synchronous, so the raising
        /// thread waits until the combo is hidden and the FAQ button shown.
        /// </summary>
        private void UsbComClientManager_DeviceRemoved(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                cbSourceLang.Visibility = Visibility.Hidden;
                this.btnFAQ.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Attached to AppEntered on both UsbComClientManager and TeachEnterAppWindow, and called
        /// directly by the power resume callback; it shows the combo and hides the FAQ button.
        /// </summary>
        private void UsbComClientManager_DeviceAdded(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                cbSourceLang.Visibility = Visibility.Visible;
                this.btnFAQ.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Runs once the Win32 handle exists and before Loaded. It records this bar's handle,
        /// repositions the bar, makes it non-activating and installs the foreground hook that keeps
        /// ActiveWindow current.
        /// </summary>
        private void MainWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, nameof(MainWindow_OnSourceInitialized) + "() ... enter");

            myHandle = new WindowInteropHelper(this).Handle;
            Console.WriteLine("My handle is " + myHandle);

            // 防止屏幕缩放发生变化后位置不对
            AdjustWindowPosition();

            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            // WS_EX_NOACTIVATE keeps clicks on the bar from activating it, so the application the
            // user was typing in stays in the foreground.
            Win32.SetWindowLong(interopHelper.Handle, Win32.GWL_EXSTYLE,
                (int)Win32.GetWindowLong(interopHelper.Handle, Win32.GWL_EXSTYLE) | Win32.WS_EX_NOACTIVATE);

            // The delegate is kept in a field so the garbage collector cannot reclaim it while
            // native code holds the callback; it is cleared only after UnhookWinEvent in
            // MainWindow_OnClosing.
            hookCallback = WinEventProcCallback;
            Win32.SetWinEventHookFlags flags = Win32.SetWinEventHookFlags.WINEVENT_SKIPOWNTHREAD;
            // Only EVENT_SYSTEM_FOREGROUND is watched, with process and thread both 0, meaning
            // every process and thread.
            eventHook = Win32.SetWinEventHook(Win32.EVENT_SYSTEM_FOREGROUND, Win32.EVENT_SYSTEM_FOREGROUND,
                IntPtr.Zero, hookCallback, 0, 0, flags);

            // A failed hook is only logged; ActiveWindow then changes only when the buffer opens.
            if (eventHook == IntPtr.Zero)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "SetWinEventHook failed.");
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "SetWinEventHook success.");
            }
        }

        /// <summary>
        /// The handler removes itself first, so this setup runs once even if Loaded is raised
        /// again.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(MainWindow_OnLoaded) + "()...");
            this.Loaded -= MainWindow_OnLoaded;

            // 监听Windows消息
            Win32.RegisterCloseMessage();
            // If the presentation source is not an HwndSource no hook is added, and the close
            // message and DPI changes are then not handled.
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // 监听TTS安装过程中窗口消失和显示
            TTS.TtsHideWindow += TTS_TtsHideWindow;
            // Only hide and close are subscribed here; TtsShowWindow is added inside
            // TTS_TtsHideWindow so it pairs with one hide.
            TTS.TtsCloseApp += TTS_TtsCloseApp;

            // Tracks the launch, then fills the language combo before the update check, the
            // tutorial and TTS recovery run.
            MatomoAnalytics.TrackLaunch(null);
            InitLanguages();

            // sollano覆盖更新
            if (Settings.Default.AutoUpdate)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(MainWindow_OnLoaded) + "()...AutoUpdate");
                // The updater gets the application folder and an Update folder under the user's
                // Documents, and reports back through UpdateReturn.
                string sourceBase = AppDomain.CurrentDomain.BaseDirectory;
                string migratedBase = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Scan2PC\Update\";
                sollanoUpdate = new SollanoUpdate();
                sollanoUpdate.RunUpdate(sourceBase, migratedBase, UpdateReturn);
            }

            // 显示提示框
            if (!Settings.Default.HideStartupTip && IsConnected)
            {
                // The tutorial opens only when the startup tip is not hidden and a pen is already
                // connected; it is owned by this bar.
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(MainWindow_OnLoaded) + "()...TutorialWindow");
                tutorialWindow = new TutorialWindow();
                tutorialWindow.Owner = this;
                tutorialWindow.Closed += TutorialWindow_Closed;
                tutorialWindow.Show();
            }

            // tts安装后
            RecoverFromTTS();

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(MainWindow_OnLoaded) + "()... done.");
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Repositioning is queued at Background priority on this window's dispatcher, so it runs
        /// on the UI thread after pending higher-priority work.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                AdjustWindowPosition();
            }));
        }

        /// <summary>
        /// 调整状态栏位置
        /// </summary>
        private void AdjustWindowPosition()
        {
            // Moves the bar to its saved location on the monitor that holds it, or centres it
            // there when nothing is saved or the saved spot leaves that monitor, then saves the
            // result.
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(AdjustWindowPosition)}() ... enter ... app ... top: {Top}, left: {Left}, width: {Width}, height: {Height}, Visibility: {Visibility}");

            if (adjustingWindow) return;
            adjustingWindow = true;

            try
            {
                var windowInterop = new WindowInteropHelper(this);
                // MONITOR_DEFAULTTONEAREST yields the nearest monitor even when the window is off
                // every screen; a zero handle still returns with no move, and finally still clears
                // the guard.
                var hMonitor = Win32.MonitorFromWindow(windowInterop.Handle, Win32.MONITOR_DEFAULTTONEAREST);
                if (hMonitor == IntPtr.Zero) return;

                Win32.NativeMonitorInfo monitorInfo = new Win32.NativeMonitorInfo();
                Win32.GetMonitorInfo(hMonitor, monitorInfo);
                Win32.NativeRectangle originScreen = monitorInfo.Monitor;

                var source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget == null) return;
                // TransformFromDevice converts device pixels to WPF units. At 150% scale a
                // 1920x1080 monitor at the origin becomes 0,0 to 1280,720.
                var transformMatrix = source.CompositionTarget.TransformFromDevice;

                var topLeft = transformMatrix.Transform(new WpfPoint(originScreen.Left, originScreen.Top));
                var bottomRight = transformMatrix.Transform(new WpfPoint(originScreen.Right, originScreen.Bottom));
                var transferScreen = new Rect(topLeft, bottomRight);

                var location = Settings.Default.BarLocation;
                // Point.Empty is (0,0) and means no saved location. Centring a 400x60 bar on the
                // 1280x720 rect gives (1280 - 400) / 2 = 440 and (720 - 60) / 2 = 330.
                WpfPoint newPosition = location != Point.Empty ? new WpfPoint(location.X, location.Y) : new WpfPoint((transferScreen.Left + transferScreen.Right - this.Width) / 2,
                    (transferScreen.Top + transferScreen.Bottom - this.Height) / 2);
                // Any edge outside the monitor sends the bar to the centre: a saved X of 1000 with
                // width 400 ends at 1400, past 1280, so X becomes 440.
                if (newPosition.X < transferScreen.Left || newPosition.X + this.Width > transferScreen.Right
                    || newPosition.Y < transferScreen.Top || newPosition.Y + this.Height > transferScreen.Bottom)
                {
                    newPosition.X = (transferScreen.Left + transferScreen.Right - this.Width) / 2;
                    newPosition.Y = (transferScreen.Top + transferScreen.Bottom - this.Height) / 2;
                }

                Left = newPosition.X;
                Top = newPosition.Y;
                // Saved after every adjustment, so BarLocation always holds the position actually
                // used.
                SaveWindowLocation();

                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(AdjustWindowPosition)}() ... app ... top: {Top}, left: {Left}, width: {Width}, height: {Height}, Visibility: {Visibility}");
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(AdjustWindowPosition)}() ... origin screen ... top: {originScreen.Top}, left: {originScreen.Left}, width: {originScreen.Bottom - originScreen.Top}, height: {originScreen.Right - originScreen.Left}");
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(AdjustWindowPosition)}() ... transfered screen ... top: {transferScreen.Top}, left: {transferScreen.Left}, width: {transferScreen.Bottom - transferScreen.Top}, height: {transferScreen.Right - transferScreen.Left}");
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, nameof(AdjustWindowPosition) + " exception: " + e.ToString());
            }
            finally
            {
                adjustingWindow = false;
            }
        }

        private void SaveWindowLocation()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(SaveWindowLocation) + "()... enter.");
            // Left and Top are truncated to int for the stored point, so fractional WPF positions
            // lose their fraction.
            Settings.Default.BarLocation = new Point((int)Left, (int)Top);
            Settings.Default.Save();
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(SaveWindowLocation) + "()... done.");
        }

        private void WpsGoClient_ButtonPressed(object sender, ButtonEventArgs e)
        {
            // ButtonId 1 maps to the Button2 setting and any other id to Button1. The UsbCom route
            // uses this handler too.
            HardwareKeys keyMap = e.ButtonId == 1 ? (HardwareKeys)Settings.Default.Button2 : (HardwareKeys)Settings.Default.Button1;
            // When AskToLeave returns true the press is queued at ApplicationIdle on this
            // dispatcher and runs after pending UI work; otherwise it runs at once on the raising
            // thread.
            if (TeachEnterAppWindow.AskToLeave())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    DoButtonPressed(keyMap);
                }));
            }
            else
            {
                DoButtonPressed(keyMap);
            }
        }

        private void WpsGoClient_Battery(object sender, BatteryEventArgs e)
        {
        }

        /// <summary>
        /// The device confirmed a language change; the combo disabled by
        /// CbSourceLang_OnSelectionChanged becomes usable again.
        /// </summary>
        private void WpsGoClient_LanguageSet(object sender, LanguageSetEventArgs e)
        {
            RunOnUi(EnableLangaugeCombo);
        }

        /// <summary>
        /// Shared by the WebSocket and ADB routes. Battery messages are ignored here; SetLanguage
        /// re-enables the combo just as WpsGoClient_LanguageSet does.
        /// </summary>
        private void WpsWifiClient_DeviceInfo(object sender, DeviceInfoEventArgs e)
        {
            switch (e.MsgType)
            {
                case Message.Battery:
                    break;
                case Message.SetLanguage:
                    RunOnUi(EnableLangaugeCombo);
                    break;
            }
        }

        /// <summary>
        /// Queued with BeginInvoke so the raising thread does not wait for the user to dismiss the
        /// box.
        /// </summary>
        private void WpsWifiClient_BatteryLow(object sender, EventArgs e)
        {
            ShowMessageNonBlocking(Properties.Resources.MsgLowBattery);
        }

        private void RecoverFromTTS()
        {
            // Runs once per launch from MainWindow_OnLoaded. It reads and deletes the text saved
            // by TTS_TtsHideWindow; a read or delete failure is logged and treated like empty
            // text.
            if (Settings.Default.RecoverTextFromTTS)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Recovering TTS text...");
                string text = null;
                string path = Path.Combine(Utility.RecoveryDirectory, "text.txt");
                try
                {
                    text = File.ReadAllText(path);
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Failed to recover TTS text. " + ex);
                }

                if (string.IsNullOrEmpty(text))
                {
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Recover TTS text, but text is empty!");
                }
                else
                {
                    // Checking the toggle creates and shows the buffer window through
                    // ToggleBuffer_OnChecked, which bufferWindow needs below. Without a pen the
                    // handler unchecks it again and opens no window.
                    toggleBuffer.IsChecked = true;
                    // The text is replayed as if scanned, so it goes through the buffer's own scan
                    // handling; translation mode is switched on first when it was on before the
                    // install.
                    if (bufferWindow != null && !bufferWindow.IsClosed)
                    {
                        if (Settings.Default.RecoverTranslateFromTTS)
                        {
                            bufferWindow.btnTranslate.IsChecked = true;
                        }
                        bufferWindow.ClientManager_TextScanned(text);
                    }
                }
                // Both flags are cleared after one attempt whatever the outcome, so a later launch
                // does not replay the same text.
                Settings.Default.RecoverTextFromTTS = false;
                Settings.Default.RecoverTranslateFromTTS = false;
            }

            // 恢复字典Buffer模式
            if (Settings.Default.RecoverDictFromTTS)
            {
                // Reopens the buffer when the dictionary flag is set, even if no text was
                // recovered.
                toggleBuffer.IsChecked = true;
            }
        }

        private void TTS_TtsCloseApp(object sender, EventArgs e)
        {
            // RunOnUi is synchronous and the message box is modal, so Close runs only after the
            // user dismisses the message.
            RunOnUi(() =>
            {
                ShowMessageOnOwner(Properties.Resources.MsgTtsCloseApp);
            });

            RunOnUi(Close);
        }

        /// <summary>
        /// Raised when the TTS install ends. It unsubscribes itself so each hide pairs with one
        /// show. An empty Error means success: ttsNeedRestart is set and the bar closes, and
        /// MainWindow_OnClosing restarts the process.
        /// </summary>
        private void TTS_TtsShowWindow(object sender, TTS.TtsInstallArgs e)
        {
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, nameof(TTS_TtsShowWindow));

            // 注销
            TTS.TtsShowWindow -= TTS_TtsShowWindow;

            // 判断TTS安装是否成功
            if (string.IsNullOrEmpty(e?.Error))
            {
                ttsNeedRestart = true;
                // 安装成功，重启程序
                RunOnUi(Close);
            }
            else
            {
                // Failed install: the recovery flags are dropped, TTS is initialised again and pen
                // events are accepted again.
                Settings.Default.RecoverTextFromTTS = false;
                Settings.Default.RecoverTranslateFromTTS = false;
                TTS.Init();
                ttsInstalling = false;

                // 安装失败，恢复运行
                RunOnUi(() =>
                {
                    Visibility = Visibility.Visible;

                    // 恢复Buffer模式
                    if (isBufferModeBeforeInstall)
                    {
                        // Restores the buffer only if it was showing when the install began;
                        // bufferWindow is the same object hidden by TTS_TtsHideWindow.
                        toggleBuffer.IsChecked = true;
                        bufferWindow.ShowDictWin(Visibility.Visible);
                    }

                    if (!string.IsNullOrEmpty(e?.Error))
                    {
                        MessageBox.Show(this, e?.Error, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });

                // 恢复断开连接事件
                WpsWifiClient.ServerDisconnected += WpsWifiClient_ServerDisconnected;
                WpsWifiClient.PenDisconnected += WpsWifiClient_PenDisconnected;
                UsbTcpClientManager.PenDisconnected += WpsWifiClient_PenDisconnected;

                // Disconnect events were detached during the install, so a pen lost in that time
                // is noticed only here and the reconnect prompt is raised now.
                if (!IsConnected)
                {
                    RunOnUi(() =>
                    {
                        GlobalEvent_OnAskReconnect(null, EventArgs.Empty);
                    });
                }
            }
        }

        private void TTS_TtsHideWindow(object sender, EventArgs e)
        {
            // Starts the install sequence: pairs with TTS_TtsShowWindow, detaches disconnect
            // handlers so the install does not trigger reconnect prompts, blocks pen events, saves
            // buffer state and hides the bar.
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, nameof(TTS_TtsHideWindow));

            // 注册
            TTS.TtsShowWindow += TTS_TtsShowWindow;

            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.PenDisconnected -= WpsWifiClient_PenDisconnected;
            UsbTcpClientManager.PenDisconnected -= WpsWifiClient_PenDisconnected;
            ttsInstalling = true;

            // 记录当前状态
            RunOnUi(() =>
            {
                // The two RunOnUi calls run in order, so the buffer text and translation flag are
                // saved before the buffer is hidden below.
                if (IsBufferMode)
                {
                    try
                    {
                        Directory.CreateDirectory(Utility.RecoveryDirectory);
                        File.WriteAllText(Path.Combine(Utility.RecoveryDirectory, "text.txt"), bufferWindow.tbSourceText.Text);
                        Settings.Default.RecoverTextFromTTS = true;
                        if (bufferWindow.btnTranslate.IsChecked.GetValueOrDefault())
                        {
                            Settings.Default.RecoverTranslateFromTTS = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Failed to save tts state. " + ex);
                    }
                }
            });

            // 关闭应用
            RunOnUi(() =>
            {
                // Read before the toggle is unchecked so the failure path in TTS_TtsShowWindow
                // knows whether to reopen the buffer.
                isBufferModeBeforeInstall = IsBufferMode;
                if (IsBufferMode)
                {
                    bufferWindow.ShowDictWin(Visibility.Hidden);
                    toggleBuffer.IsChecked = false;
                }
                ShowMessageOnOwner(Properties.Resources.MsgTtsCloseApp);
                Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Scan handler shared by all four routes; the same deferral rule as the button handler
        /// applies before DoTextScan.
        /// </summary>
        private void WpsWifiClient_PenScan(object sender, ScanEventArgs e)
        {
            if (TeachEnterAppWindow.AskToLeave())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    DoTextScan(e.Text);
                }));
            }
            else
            {
                DoTextScan(e.Text);
            }
        }

        /// <summary>
        /// The WebSocket and ADB routes always map their button to the Button1 setting, whatever
        /// button was pressed.
        /// </summary>
        private void WpsWifiClient_ButtonPressed(object sender, ButtonEventArgs e)
        {
            HardwareKeys keyMap = (HardwareKeys)Settings.Default.Button1;
            DoButtonPressed(keyMap);
        }

        private void DoButtonPressed(HardwareKeys hk)
        {
            // Ignored while a TTS install runs or an extra dialog is open; see AllowPenEvent.
            if (!AllowPenEvent()) return;

            // Values at or below zero or past Redo are dropped, so only the range up to Redo
            // reaches the buffer or SendKeyToWindow.
            if (hk <= 0 || hk > HardwareKeys.Redo) return;

            // With the buffer showing the key goes to the buffer; otherwise it is synthesized into
            // ActiveWindow.
            if (IsBufferMode)
            {
                bufferWindow.ClientManager_ButtonPressed(hk);
                MatomoAnalytics.TrackButtonToBuffer();
            }
            else
            {
                SendKeyToWindow(hk);
            }
        }

        private void DoTextScan(string text)
        {
            if (!AllowPenEvent()) return;

            if (string.IsNullOrEmpty(text)) return;
            // tsTool conversion runs only when the firmware is not the newer one: zh-TW passes
            // false as the first flag, zh-CN passes true, and any other language is left as is.
            if (!UsbComClientManager.IsNewerFwVersion)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "DoTextScan: old fw, do tst");
                try
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Before tst " + text);
                    if (currentLanguage == "zh-TW")
                    {
                        // The ?? keeps the original text when tsTool is null or Convert returns
                        // null.
                        text = tsTool?.Convert(text, false, false) ?? text;
                    }
                    else if (currentLanguage == "zh-CN")
                    {
                        text = tsTool?.Convert(text, true, false) ?? text;
                    }
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "After tst " + text);
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, ex.ToString());
                }
            }
            // 中間的任何转换异常都不应该阻止后续的处理流程
            if (IsBufferMode)
            {
                bufferWindow.ClientManager_TextScanned(text);
                MatomoAnalytics.TrackScanToBuffer(currentLanguage);
            }
            else
            {
                SendTextToWindow(text);
                MatomoAnalytics.TrackScanToApp(currentLanguage);
            }

            // AutoSpeak reads out the final, possibly converted text in the scan language, after
            // it was delivered.
            if (Settings.Default.AutoSpeak)
            {
                RunOnUi(() =>
                {
                    TTS.StartSpeak(currentLanguage, text);
                });
            }
        }

        /// <summary>
        /// Shared by the WebSocket and WpsGO routes. RunOnUi is synchronous, so the disconnected
        /// look is in place before the reconnect prompt is raised.
        /// </summary>
        private void WpsWifiClient_ServerDisconnected(object sender, MessageArgs e)
        {
            lastBattery = -1;

            RunOnUi(() =>
            {
                cbSourceLang.Visibility = Visibility.Hidden;
                battery.ToolTip = "--%";
                battery.Visibility = Visibility.Hidden;
                this.btnFAQ.Visibility = Visibility.Visible;
            });
            RunOnUi(GlobalEvent.AskReconnect);
        }

        /// <summary>
        /// The IsLoaded check skips the UI change while the bar is not loaded, but the reconnect
        /// request is still raised.
        /// </summary>
        private void WpsWifiClient_PenDisconnected(object sender, EventArgs e)
        {
            RunOnUi(() =>
            {
                if (!this.IsLoaded) return;
                cbSourceLang.Visibility = Visibility.Hidden;
                battery.ToolTip = "--%";
                battery.Visibility = Visibility.Hidden;
                this.btnFAQ.Visibility = Visibility.Visible;
            });
            RunOnUi(GlobalEvent.AskReconnect);
        }

        /// <summary>
        /// One-shot: the timer stops itself on its first tick and then runs the connect button
        /// logic.
        /// </summary>
        private void ReconnectTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer)?.Stop();
            BtnConnect_OnClick(null, null);
        }

        /// <summary>
        /// Prompts only when disconnected and no prompt is open. Clicks on the bar are blocked
        /// while the modal box is up. Yes schedules a reconnect and keeps the lock; No disconnects
        /// and releases it.
        /// </summary>
        private void GlobalEvent_OnAskReconnect(object sender, EventArgs e)
        {
            if (!IsConnected && !isAskingLock)
            {
                isAskingLock = true;
                this.IsHitTestVisible = false;
                MessageBoxResult messageBoxResult = ShowMessageOnOwner(Properties.Resources.MsgAskReconnect, MessageBoxButton.YesNo);
                this.IsHitTestVisible = true;
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "User request auto reconnect.");

                    // The connect runs from a 50 ms Background-priority timer tick instead of
                    // inside this handler, so this handler returns first.
                    var timer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher)
                    {
                        Interval = new TimeSpan(0, 0, 0, 0, 50)
                    };
                    timer.Tick += ReconnectTimer_Tick;
                    timer.Start();
                }
                else
                {
                    Disconnect();
                    isAskingLock = false;
                }
            }
        }

        /// <summary>
        /// True only when the buffer exists, is not closed and is visible; a buffer hidden after
        /// its fade-out counts as not buffer mode.
        /// </summary>
        private bool IsBufferMode => bufferWindow != null && !bufferWindow.IsClosed && bufferWindow.IsVisible;

        private void ToggleBuffer_OnChecked(object sender, RoutedEventArgs e)
        {
            // Without a pen the toggle is turned back off after the prompt, so no buffer window is
            // created.
            if (!IsConnected)
            {
                //未连笔点击buffer 弹窗
                GlobalEvent_OnAskReconnect(null, EventArgs.Empty);
                toggleBuffer.IsChecked = false;
                return;
            }

            // The current foreground window becomes the text target unless it is this bar or the
            // buffer, in which case ActiveWindow keeps its old value.
            var hWnd = Win32.GetForegroundWindow();
            if (hWnd == myHandle || hWnd == bufferHandle) hWnd = IntPtr.Zero;
            else MainWindow.ActiveWindow = hWnd;

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Show buffer window.");
            // A new buffer is created only when none exists or the last one closed. It is owned by
            // this bar, which puts it into OwnedWindows for AllowPenEvent and FindOwner.
            if (bufferWindow == null || bufferWindow.IsClosed)
            {
                this.Cursor = Cursors.Wait;
                bufferWindow = new BufferWindow(currentLanguage) { Owner = this };
                bufferWindow.Closed += BufferWindow_Closed;
                this.Cursor = Cursors.Arrow;
            }

            bufferWindow.Left = Left;
            // The buffer sits below the bar with a BUFFER_TOP gap: Top 100 and a rendered height
            // of 60 give a buffer Top of 165.
            bufferWindow.Top = Top + this.RenderSize.Height + BUFFER_TOP;

            // A 250 ms fade from 0 to 1. The toggle stays disabled until AnimFadeIn_Completed, so
            // a second click cannot start a competing animation.
            var anim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(FADE_IN_MS))
            };
            anim.Completed += AnimFadeIn_Completed;
            anim.Freeze();
            bufferWindow.BeginAnimation(OpacityProperty, anim);
            bufferWindow.Show();
            bufferWindow.tbSourceText.Focus();
            // Read after Show, when the buffer's Win32 handle exists.
            bufferHandle = bufferWindow.Handle;
            toggleBuffer.IsEnabled = false;

            MatomoAnalytics.TrackOP(WPS_OP.BufferMode);
        }

        private void ToggleBuffer_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Only a visible buffer is faded out; hit testing is turned off during the fade so the
            // fading window takes no input.
            if (bufferWindow != null && bufferWindow.Visibility == Visibility.Visible)
            {
                var anim = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(FADE_IN_MS))
                };
                anim.Completed += AnimFadeOut_Completed;
                anim.Freeze();
                bufferWindow.IsHitTestVisible = false;
                bufferWindow.BeginAnimation(OpacityProperty, anim);
                toggleBuffer.IsEnabled = false;
            }
        }

        private void BufferWindow_Closed(object sender, EventArgs e)
        {
            // Closed by its X, the buffer is shown closed, so one click opens it again. There is
            // no window left to fade out.
            toggleBuffer.Unchecked -= ToggleBuffer_OnUnchecked;
            toggleBuffer.IsChecked = false;
            toggleBuffer.Unchecked += ToggleBuffer_OnUnchecked;
        }

        private void AnimFadeIn_Completed(object sender, EventArgs e)
        {
            // Restores what the fade-out turned off and lets the toggle be clicked again.
            bufferWindow.IsHitTestVisible = true;
            toggleBuffer.IsEnabled = true;
        }

        private void AnimFadeOut_Completed(object sender, EventArgs e)
        {
            // Hide keeps the window object and its text, so the next check reuses it rather than
            // creating a new one.
            bufferWindow?.Hide();
            toggleBuffer.IsEnabled = true;
        }

        private void MainWindow_OnLocationChanged(object sender, EventArgs e)
        {
            // While the buffer shows, it follows the bar using the same offset as
            // ToggleBuffer_OnChecked.
            if (IsBufferMode)
            {
                bufferWindow.Left = Left;
                bufferWindow.Top = Top + this.RenderSize.Height + BUFFER_TOP;
            }
        }

        private void BtnSetting_OnClick(object sender, RoutedEventArgs e)
        {
            // Modal and owned by the bar, so it counts against AllowPenEvent while open.
            var dlg = new SettingWindow() { Owner = this };
            dlg.ShowDialog();
        }

        private void BtnAboutMenu_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the info menu directly below the About button.
            InfoContextMenu.PlacementTarget = btnAbout;
            InfoContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            InfoContextMenu.IsOpen = true;
        }

        private void MenuTutorial_Click(object sender, RoutedEventArgs e)
        {
            Utility.GoURL(SystemInfo.GetTutorialUrl(), this);
        }

        private void MenuFAQ_OnClick(object sender, RoutedEventArgs e)
        {
            Utility.GoURL(SystemInfo.GetFaqUrl(), this);
        }

        private void MenuClearSN_Click(object sender, RoutedEventArgs e)
        {
            // 清除已连接过的设备SN号，下次将扫描所有设备
            Settings.Default.LastPenId = null;
            // With the preferred type reset to None, the next Connect shows the device chooser
            // again.
            Settings.Default.LastConnectType = 0;
            Settings.Default.Save();
            GlobalEvent.PreferredConnectType = ConnectType.None;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Cleared connected device SN.");
            ShowMessageOnOwner(Properties.Resources.MsgClearedSN);
        }

        private void MenuSupport_OnClick(object sender, RoutedEventArgs e)
        {
            MailToUtility.SendSupportMail(false);
        }

        private void MenuAbout_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new AboutWindow() { Owner = this };
            dlg.ShowDialog();
        }

        /// <summary>
        /// With the USB COM port already open, the click only shows the guide. Otherwise it is
        /// ignored while a disconnect still runs, and it releases the reconnect lock before
        /// connecting with the current topmost window as owner.
        /// </summary>
        private void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, nameof(BtnConnect_OnClick) + " on mainwindow.");
            // 对于USB连接，提示需要用户进行必要操作才能继续
            if (UsbComClientManager.IsConnected)
            {
                var demoWindow = new TeachEnterAppWindow();
                demoWindow.ShowDialog();
            }
            else
            {
                if (disconnectWorker != null)
                {
                    return;
                }

                isAskingLock = false;
                Connect(FindOwner());
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Clicked close button.");

            try
            {
                // The buffer is closed before the bar; any exception is only written to the
                // console.
                if (bufferWindow != null && !bufferWindow.IsClosed) bufferWindow.Close();

                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{nameof(BtnClose_OnClick)} error: {ex}");
            }
        }

        #region private methods

        private static void SendTextToWindow(string text)
        {
            // ActiveWindow is brought forward only if it is non-zero and still a window; the text
            // is sent either way, so it goes to whatever has focus.
            if (string.IsNullOrEmpty(text)) return;

            if (ActiveWindow != IntPtr.Zero && Win32.IsWindow(ActiveWindow)) Win32.SetForegroundWindow(ActiveWindow);

            TextSender.SendWord(text);
        }

        private static void SendKeyToWindow(HardwareKeys hKey)
        {
            // Without a target window no key is sent.
            if (ActiveWindow == IntPtr.Zero) return;
            if (hKey == HardwareKeys.None) return;
            Win32.SetForegroundWindow(ActiveWindow);

            uint ret;
            // Each key is sent as a press (false) then a release (true). Undo and Redo press Ctrl,
            // then the letter, then release Ctrl before the letter.
            switch (hKey)
            {
                case HardwareKeys.Enter:
                    SendInputWin32.SendKeyInput(WPFKey.Return, false);
                    ret = SendInputWin32.SendKeyInput(WPFKey.Return, true);
                    break;
                case HardwareKeys.Space:
                    SendInputWin32.SendKeyInput(WPFKey.Space, false);
                    ret = SendInputWin32.SendKeyInput(WPFKey.Space, true);
                    break;
                case HardwareKeys.Tab:
                    SendInputWin32.SendKeyInput(WPFKey.Tab, false);
                    ret = SendInputWin32.SendKeyInput(WPFKey.Tab, true);
                    break;
                case HardwareKeys.Undo:
                    SendInputWin32.SendKeyInput(WPFKey.LeftCtrl, false);
                    SendInputWin32.SendKeyInput(WPFKey.Z, false);
                    SendInputWin32.SendKeyInput(WPFKey.LeftCtrl, true);
                    ret = SendInputWin32.SendKeyInput(WPFKey.Z, true);
                    break;
                case HardwareKeys.Redo:
                    SendInputWin32.SendKeyInput(WPFKey.LeftCtrl, false);
                    SendInputWin32.SendKeyInput(WPFKey.Y, false);
                    SendInputWin32.SendKeyInput(WPFKey.LeftCtrl, true);
                    ret = SendInputWin32.SendKeyInput(WPFKey.Y, true);
                    break;
                default:
                    return;
            }
            // Only the result of the last SendKeyInput call is checked: zero is logged as a
            // failure, anything else is tracked as a key sent to an application.
            if (ret == 0)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"SendInput to window {ActiveWindow} failed.");
            }
            else
            {
                MatomoAnalytics.TrackButtonToApp();
            }
        }

        private void WinEventProcCallback(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild,
            uint dwEventThread, uint dwmsEventTime)
        {
            // Zero handles and this bar's own handle are skipped, so ActiveWindow never points at
            // the bar; windows that no longer exist are skipped as well.
            if (eventType != Win32.EVENT_SYSTEM_FOREGROUND) return;
            if (hwnd == IntPtr.Zero || hwnd == myHandle) return;

            if (Win32.IsWindow(hwnd))
                MainWindow.ActiveWindow = hwnd;
        }

        /// <summary>
        /// window bus message, follow: https://docs.microsoft.com/en-us/windows/win32/winmsg/about-messages-and-message-queues#sending-messages
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The msg != 0 test keeps an unregistered close message, whose id would be 0, from
            // matching. Another instance asking this one to close triggers a full shutdown through
            // Close.
            if (msg != 0 && msg == (int)Win32.CloseMsg)
            {
                // 另一个应用通过消息尝试关闭当前APP
                GlobalEvent.CloseApp();
                this.Close();
            }
            else if (msg == WM_DPICHANGED)
            {
                AdjustWindowPosition();
                handled = false; // 设置为true会导致程序窗口的大小无法变大，所以这里设置为false
            }
            return IntPtr.Zero;
        }

        #endregion private methods

        private void Window_OnMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the bar moves the window; MainWindow_OnLocationChanged then moves the
            // buffer with it.
            DragMove();
        }

        private delegate void RunUpdateDelegate(string releaseNote, string setupFilePath, string version);
        /// <summary>
        /// Called by the updater; Dispatcher.Invoke marshals to the UI thread and blocks the caller
        /// until RunUpdate returns, which includes the modal update dialog.
        /// </summary>
        public void UpdateReturn(string releaseNote, string setupFilePath, string version)
        {
            this.Dispatcher.Invoke(new RunUpdateDelegate(RunUpdate), releaseNote, setupFilePath, version);
        }

        private void RunUpdate(string releaseNote, string setupFilePath, string version)
        {
            // The dialog opens only when both the release note and the setup path are present; the
            // version may be empty.
            if (!string.IsNullOrEmpty(releaseNote) && !string.IsNullOrEmpty(setupFilePath))
            {
                var dlg = new SollaNoUpdateDlg(releaseNote, setupFilePath, version) { Owner = this };
                dlg.ShowDialog();
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Auto update release note or setup path is null.");
            }
        }

        /// <summary>
        /// Shutdown in order: stop the updater and TTS, remove the hook, release the text sender
        /// and power hooks, close the buffer, detach device events, hide, start the background
        /// disconnect, save language and location, release the translation clients and tsTool, then
        /// free the mutex or free it and restart.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "OnClosing...");
            sollanoUpdate?.Abort();
            TTS.UnInit();

            if (eventHook != IntPtr.Zero)
            {
                Win32.UnhookWinEvent(eventHook);
            }
            hookCallback = null;
            TextSender.Uninit();

            PowerModeChangedHelper?.UnhookPowerEvents();

            if (bufferWindow != null && !bufferWindow.IsClosed) bufferWindow.Close();

            RemoveDeviceEvents();
            Visibility = Visibility.Hidden;
            // Runs on a background worker and is not awaited, so the steps below continue while
            // the clients close.
            Disconnect();

            // The language is saved only when an item is selected.
            if (cbSourceLang.SelectedItem is LangModel lang)
            {
                Settings.Default.LastScanLang = lang.LanguageCode;
                Settings.Default.LastScanLangOrientation = lang.Orientation == Orientation.Vertical;
            }

            Point point = new Point((int)Left, (int)Top);
            // (0,0) equals Point.Empty, which AdjustWindowPosition treats as no saved location and
            // centres; storing (1,1) keeps a bar placed at the top-left corner there.
            if (point == Point.Empty)
            {
                point.X = point.Y = 1;
            }

            Settings.Default.BarLocation = point;
            Settings.Default.Save();

            GoogleDictionary.UnInit();
            GoogleTranslate.UnInit();
            Baidu.UnInit();

            tsTool?.Dispose();
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "OnClosing... done.");

            if (ttsNeedRestart)
            {
                GlobalEvent.FreeMutexAndRestart();
            }
            else
            {
                GlobalEvent.FreeMutex();
            }
        }

        private void TutorialWindow_Closed(object sender, EventArgs e)
        {
            tutorialWindow = null;
        }

        private void EnableLangaugeCombo()
        {
            cbSourceLang.IsEnabled = true;
        }

        private void RunOnUi(Action action)
        {
            // A null action is ignored. On the UI thread the action runs inline, otherwise through
            // a synchronous Dispatcher.Invoke; exceptions are only written to the console, so
            // callers always continue.
            if (action == null) return;

            try
            {
                if (this.Dispatcher.CheckAccess())
                    action();
                else
                    this.Dispatcher.Invoke(action);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{nameof(RunOnUi)}() error: " + e);
            }
        }

        private void ShowMessageNonBlocking(string message)
        {
            // The box has no owner and is queued with BeginInvoke, so this method returns before
            // it is shown.
            Action messageAction = () =>
            {
                MessageBox.Show(message, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
            };

            this.Dispatcher.BeginInvoke(messageAction);
        }

        // 使当前窗口可以作为owner进行消息显示
        private MessageBoxResult ShowMessageOnOwner(string message, MessageBoxButton button = MessageBoxButton.OK)
        {
            // FindOwner gives null while the bar is not loaded, and the box then opens with no
            // owner.
            Window owner = FindOwner();

            if (owner == null)
            {
                return MessageBox.Show(message, Properties.Resources.TitleMessage, button, MessageBoxImage.Information);
            }

            return MessageBox.Show(owner, message, Properties.Resources.TitleMessage, button, MessageBoxImage.Information);
        }

        // 当前窗口可以作为owner
        private Window FindOwner()
        {
            // The owner is the newest window owned by the bar; if that is the buffer and the
            // buffer owns windows, its newest one. With the buffer owning a dialog, the dialog is
            // used. With no owned windows Window.GetWindow returns this bar.
            if (!this.IsLoaded) return null;

            Window owner;
            if (OwnedWindows.Count > 0)
            {
                // 第一优先：拥有的弹窗
                owner = OwnedWindows[OwnedWindows.Count - 1];
                BufferWindow bw = owner as BufferWindow;
                if (bw != null && bw.OwnedWindows.Count > 0)
                {
                    owner = bw.OwnedWindows[bw.OwnedWindows.Count - 1];
                }
            }
            else
            {
                owner = Window.GetWindow(this);
            }

            return owner;
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Main", level, log);
        }

        private bool AllowPenEvent()
        {
            // Scans and buttons are rejected during a TTS install and whenever the bar owns more
            // windows than expected.
            if (ttsInstalling)
            {
                return false;
            }

            bool isAllow = true;
            Action actionAllow = () =>
            {
                // Expected count is 1 while bufferWindow is not null, plus 1 while the tutorial is
                // open. With the buffer and the tutorial open 2 windows pass; a settings dialog
                // makes 3 and the event is dropped. The check runs on the UI thread.
                if (this.OwnedWindows.Count > (IsBufferMode ? 1 : (this.bufferWindow != null ? 1 : 0)) + (this.tutorialWindow == null ? 0 : 1)
                    ) isAllow = false;
            };

            if (this.Dispatcher.CheckAccess()) actionAllow();
            else this.Dispatcher.Invoke(actionAllow);

            return isAllow;
        }

        private void InitLanguages()
        {
            // InitOcrLanguages is told whether the route is WpsGO. An empty saved language falls
            // back to "en".
            if (cbSourceLang == null) return;
            Languages.InitOcrLanguages(GlobalEvent.CurrentConnectType == ConnectType.WpsGO);
            string langCode = Settings.Default.LastScanLang;
            if (string.IsNullOrEmpty(langCode)) langCode = "en";
            bool isVertical = Settings.Default.LastScanLangOrientation;

            // The handler is detached while the items and the saved selection are set, so
            // restoring the selection sends no language request to the pen.
            cbSourceLang.SelectionChanged -= CbSourceLang_OnSelectionChanged;
            cbSourceLang.ItemsSource = Languages.OcrLangs;
            SetSourceLangCombo(langCode, isVertical);
            cbSourceLang.SelectionChanged += CbSourceLang_OnSelectionChanged;
        }

        private async void CbSourceLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the language in settings. When connected it asks the current route to switch;
            // UsbCom and other types give false. On success the combo stays disabled until the
            // device confirms through LanguageSet or DeviceInfo.
            if (cbSourceLang.SelectedItem is LangModel lang)
            {
                currentLanguage = lang.LanguageCode;
                bool isVertical = lang.Orientation == Orientation.Vertical;
                Settings.Default.LastScanLang = currentLanguage;
                Settings.Default.LastScanLangOrientation = isVertical;

                if (IsConnected)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Change language to {currentLanguage}...");
                    bool isOk;
                    if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket) isOk = await WpsWifiClient.RequestSetLanguage(currentLanguage, isVertical);
                    else if (GlobalEvent.CurrentConnectType == ConnectType.WpsGO) isOk = await WpsGoClient.RequestSetLanguage(currentLanguage, isVertical);
                    else if (GlobalEvent.CurrentConnectType == ConnectType.ADB) isOk = UsbTcpClientManager.RequestSetLanguage(currentLanguage, isVertical);
                    else isOk = false;
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Change language to {currentLanguage}....done. result={isOk}");
                    if (isOk)
                    {
                        cbSourceLang.IsEnabled = false;
                    }
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"Attempted to change language to {currentLanguage} while disconnected!");
                }

                // The buffer switches language even when the pen is not connected.
                if (bufferWindow != null && !bufferWindow.IsClosed)
                {
                    bufferWindow.SwitchSourceLanguage(currentLanguage);
                }
            }
        }

        private void SetSourceLangCombo(string langCode, bool isVertical)
        {
            // Picks the first item with the language code; a vertical request also needs a
            // vertical item, while a horizontal request accepts either orientation. A vertical
            // "ja" request skips a horizontal "ja" item.
            for (int i = 0; i < cbSourceLang.Items.Count; i++)
            {
                if (cbSourceLang.Items[i] is LangModel lang &&
                    lang.LanguageCode == langCode)
                {
                    if (!isVertical || lang.Orientation == Orientation.Vertical)
                    {
                        cbSourceLang.SelectedIndex = i;
                        currentLanguage = langCode;
                        return;
                    }
                }
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"SetSourceLangCombo langCode={langCode} isVertical={isVertical} not found, set to 0.");
            cbSourceLang.SelectedIndex = 0;
            // The selection handler is detached here, so the language is taken from the item.
            currentLanguage = (cbSourceLang.SelectedItem as LangModel)?.LanguageCode;
        }

        private bool Connect(Window owner = null, bool onlyShowUI = false)
        {
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(Connect)}() ... enter");
            // The window follows the preferred way to reach the pen; with none yet, the user picks the
            // device first, and no choice keeps USB COM. ShowDialog blocks until the connection
            // window closes. Success is read after that.
            var connectType = GlobalEvent.PreferredConnectType;
            if (connectType == ConnectType.None)
            {
                var selectWindow = new DeviceSelectWindow { Owner = owner };
                selectWindow.ShowDialog();
                connectType = selectWindow.SelectedConnectType;
            }
            // WpsGO gets its own window, WebSocket and ADB share one, and every other type, None
            // included, gets the COM window.
            if (connectType == ConnectType.WpsGO) connectWindow = new WpsGoConnectWindow();
            else if (connectType == ConnectType.WebSocket || connectType == ConnectType.ADB) connectWindow = new WpsWifiConnectWindow();
            else connectWindow = new ComConnectWindow();

            // The owner is null when called from the constructor, and then the dialog has none.
            if (owner != null)
            {
                connectWindow.Owner = owner;
            }

            connectWindow.ShowDialog();
            var success = connectWindow.Success;
            connectWindow = null;
            // UsbComClientManager.Connect records USB COM as preferred even when no port opened;
            // after a chooser closed without a choice, the next connect asks again.
            if (!success && connectType == ConnectType.None)
            {
                GlobalEvent.PreferredConnectType = ConnectType.None;
            }
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"{nameof(Connect)}() ... success: {success}");

            if (success)
            {
                // The model name used for tracking comes from the client for the route actually
                // connected, which may differ from connectType.
                string model;
                if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
                {
                    model = WpsWifiClient.LastModel;
                }
                else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
                {
                    model = UsbTcpClientManager.LastModel;
                }
                else if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
                {
                    model = UsbComClientManager.LastModel;
                }
                else
                {
                    model = WpsGoClient.LastModel;
                }
                MatomoAnalytics.TrackConnect(model);
                // Events are attached for the connected route only; AddDeviceEvents detaches all
                // first, so repeated connects do not add handlers twice.
                AddDeviceEvents();

                // Undoes the disconnected look. The constructor connects before
                // InitializeComponent, when the bar's controls do not exist yet.
                if (btnFAQ != null)
                {
                    cbSourceLang.Visibility = Visibility.Visible;
                    battery.Visibility = GlobalEvent.CurrentConnectType == ConnectType.UsbCom ? Visibility.Hidden : Visibility.Visible;
                    this.btnFAQ.Visibility = Visibility.Hidden;
                }

                // usb com的时候，有些操作无法执行，例如查询语言
                if (GlobalEvent.CurrentConnectType != ConnectType.UsbCom)
                {
                    InitLanguages();
                }
            }

            return success;
        }

        private void Disconnect()
        {
            // Shows a wait cursor on the FAQ button and starts the worker only if none runs; a
            // call during a running disconnect just resets lastBattery and sets the cursor.
            lastBattery = -1;
            this.btnFAQ.Cursor = Cursors.Wait;
            if (disconnectWorker == null)
            {
                disconnectWorker = new BackgroundWorker();
                disconnectWorker.DoWork += DisconnectWorker_DoWork;
                disconnectWorker.RunWorkerCompleted += DisconnectWorker_RunWorkerCompleted;
                disconnectWorker.RunWorkerAsync();
            }
        }

        private void DisconnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork, on the thread that started the worker; clearing the field allows
            // the next Disconnect and connect click.
            this.btnFAQ.Cursor = Cursors.Arrow;
            disconnectWorker = null;
        }

        private void DisconnectWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Closes the WebSocket, ADB and WpsGO clients on the worker thread; the USB COM port
            // is not closed here.
            WpsWifiClient.Close(true);
            UsbTcpClientManager.Close();
            WpsGoClient.Close(true);
        }

        private void AddDeviceEvents()
        {
            // Detached first, so a later connect attaches every handler once. The route in use
            // chooses which client events are attached.
            RemoveDeviceEvents();
            // Handlers are shared across routes: WpsGO and UsbCom reuse the scan and disconnect
            // handlers named for WpsWifiClient, and UsbCom reuses WpsGoClient_ButtonPressed.
            if (GlobalEvent.CurrentConnectType == ConnectType.WpsGO)
            {
                WpsGoClient.ServerDisconnected += WpsWifiClient_ServerDisconnected;
                WpsGoClient.PenDisconnected += WpsWifiClient_PenDisconnected;
                WpsGoClient.PenScan += WpsWifiClient_PenScan;
                WpsGoClient.ButtonPressed += WpsGoClient_ButtonPressed;
                WpsGoClient.Battery += WpsGoClient_Battery;
                WpsGoClient.LanguageSet += WpsGoClient_LanguageSet;
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                WpsWifiClient.ServerDisconnected += WpsWifiClient_ServerDisconnected;
                WpsWifiClient.PenDisconnected += WpsWifiClient_PenDisconnected;
                WpsWifiClient.PenScan += WpsWifiClient_PenScan;
                WpsWifiClient.ButtonPressed += WpsWifiClient_ButtonPressed;
                WpsWifiClient.DeviceInfo += WpsWifiClient_DeviceInfo;
                WpsWifiClient.BatteryLow += WpsWifiClient_BatteryLow;
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                UsbTcpClientManager.PenDisconnected += WpsWifiClient_PenDisconnected;
                UsbTcpClientManager.PenScan += WpsWifiClient_PenScan;
                UsbTcpClientManager.ButtonPressed += WpsWifiClient_ButtonPressed;
                UsbTcpClientManager.DeviceInfo += WpsWifiClient_DeviceInfo;
                UsbTcpClientManager.BatteryLow += WpsWifiClient_BatteryLow;
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.UsbCom)
            {
                UsbComClientManager.DeviceRemoved += UsbComClientManager_DeviceRemoved;
                UsbComClientManager.AppEntered += UsbComClientManager_DeviceAdded;
                UsbComClientManager.AppLeft += UsbComClientManager_DeviceRemoved;
                UsbComClientManager.ButtonPressed += WpsGoClient_ButtonPressed;
                UsbComClientManager.PenScan += WpsWifiClient_PenScan;
                TeachEnterAppWindow.AppEntered += UsbComClientManager_DeviceAdded;
            }

            // The reconnect prompt is attached on every route, so GlobalEvent.AskReconnect reaches
            // GlobalEvent_OnAskReconnect after any connect.
            GlobalEvent.OnAskReconnect += GlobalEvent_OnAskReconnect;
        }

        private void RemoveDeviceEvents()
        {
            // Detaches from every client whatever the route; removing a handler that is not
            // attached leaves a C# event unchanged.
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.PenDisconnected -= WpsWifiClient_PenDisconnected;
            WpsWifiClient.PenScan -= WpsWifiClient_PenScan;
            WpsWifiClient.ButtonPressed -= WpsWifiClient_ButtonPressed;
            WpsWifiClient.DeviceInfo -= WpsWifiClient_DeviceInfo;
            WpsWifiClient.BatteryLow -= WpsWifiClient_BatteryLow;

            UsbTcpClientManager.PenDisconnected -= WpsWifiClient_PenDisconnected;
            UsbTcpClientManager.PenScan -= WpsWifiClient_PenScan;
            UsbTcpClientManager.ButtonPressed -= WpsWifiClient_ButtonPressed;
            UsbTcpClientManager.DeviceInfo -= WpsWifiClient_DeviceInfo;
            UsbTcpClientManager.BatteryLow -= WpsWifiClient_BatteryLow;

            WpsGoClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsGoClient.PenDisconnected -= WpsWifiClient_PenDisconnected;
            WpsGoClient.PenScan -= WpsWifiClient_PenScan;
            WpsGoClient.ButtonPressed -= WpsGoClient_ButtonPressed;
            WpsGoClient.Battery -= WpsGoClient_Battery;
            WpsGoClient.LanguageSet -= WpsGoClient_LanguageSet;

            UsbComClientManager.DeviceAdded -= UsbComClientManager_DeviceAdded;
            UsbComClientManager.DeviceRemoved -= UsbComClientManager_DeviceRemoved;
            UsbComClientManager.AppEntered -= UsbComClientManager_DeviceAdded;
            UsbComClientManager.AppLeft -= UsbComClientManager_DeviceRemoved;
            UsbComClientManager.ButtonPressed -= WpsGoClient_ButtonPressed;
            UsbComClientManager.PenScan -= WpsWifiClient_PenScan;
            TeachEnterAppWindow.AppEntered -= UsbComClientManager_DeviceAdded;

            GlobalEvent.OnAskReconnect -= GlobalEvent_OnAskReconnect;
        }
    }
}
