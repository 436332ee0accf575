/*
 * Finds an allowed USB serial device among the Windows COM ports, opens it at 115200 baud, and
 * turns the bytes it sends into events for scans, buttons, hand direction, app entry and exit,
 * serial number and firmware version. A USB watcher drives the flow. When an allowed device is
 * added, a background task waits briefly, opens the port through Connect, asks for the serial
 * number and version, then raises DeviceAdded and either AppEntered or a teaching dialog. When an
 * allowed device is removed, any pending connect is cancelled and the port is closed. Received
 * bytes collect in a shared buffer, TakeFrames cuts them into prefixed frames, and
 * ManageReceivedData handles one frame at a time under a lock. ComControlData builds a six-byte
 * control frame, and PortData pairs a port name with the IDs read from its device ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WpsGoWifi.Tools;
using WpsGoWifi.Connect;
using Sollano;
using WpsGoWifi.Properties;
using System.Windows;

namespace WpsGoWifi
{
    /// <summary>
    /// All state is static, so the process has one port, one watcher and one set of device info.
    /// </summary>
    internal static class UsbComClientManager
    {
        /// <summary>
        /// Created by Connect on the dispatcher thread and released by Close. IsWatchingConnection
        /// only tests whether it exists.
        /// </summary>
        static UsbDeviceWatcher watcher = null;

        #region COM

        /// <summary>
        /// Null until Connect finds an allowed port, and set back to null by
        /// UninitializeSerialPort. IsConnected needs it both non-null and open.
        /// </summary>
        private static SerialPort serialPort;

        /// <summary>
        /// A frame is the three prefix bytes and one command byte at index 3. Commands that carry
        /// data add a four-byte length at indexes 4 to 7, followed by the payload from index 8.
        /// </summary>
        private const int cmd_length = 1;
        private const int lc_length = 4;
        /// <summary>
        /// The model is the first five characters of the serial number. A shorter serial number is
        /// still stored, but it raises no SerialNumberInfo.
        /// </summary>
        private const int model_length = 5;
        /// <summary>
        /// All intervals are milliseconds. The plug-in flow waits 50 after the device event and 50
        /// after opening. RequestDeviceInfo waits 10 between commands and polls for at most 500.
        /// </summary>
        private const int intervalAfterComport = 50;
        private const int intervalAfterDeviceEvent = 50;
        private const int intervalBetweenCommand = 10;
        private const int intervalForCheckCommand = 500;

        private static readonly byte[] checkByte = new byte[] { 0x58, 0x5A, 0x59 }; // XZY in hex

        /// <summary>
        /// The ID pairs accepted by IsDeviceAllowed, which compares them with a port's PID and VID
        /// ignoring case.
        /// </summary>
        private static readonly HashSet<DeviceId> _allowedDevices = new HashSet<DeviceId>
        {
            new DeviceId("1005", "2207"),
            new DeviceId("200E", "0E8D")
        };

        /// <summary>
        /// Serializes Connect so that two callers cannot both dispose and recreate the port at the
        /// same moment.
        /// </summary>
        private static readonly object lockConnect = new object();

        /// <summary>
        /// デバイスの識別判定
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="vid"></param>
        /// <returns></returns>
        public static bool IsDeviceAllowed(string pid, string vid)
        {
            // Empty IDs come from a device ID with no VID_ or PID_ part in GetComPortNames, so
            // such ports are never accepted. Otherwise both sides are lowercased, so "0e8d" and
            // "0E8D" match alike.
            if (string.IsNullOrWhiteSpace(pid) || string.IsNullOrWhiteSpace(vid))
                return false;

            foreach (var device in _allowedDevices)
            {
                if (device.PID.ToLower().Equals(pid.ToLower()) && device.VID.ToLower().Equals(vid.ToLower()))
                    return true;
            }
            return false;
        }

        public static bool IsConnected { get { return serialPort != null && serialPort.IsOpen; } }

        /// <summary>
        /// True only once both a version and a serial number have arrived. RequestDeviceInfo and
        /// UninitializeSerialPort set both to empty, which makes it false again.
        /// </summary>
        public static bool IsGetDeviceInfo { get { return !string.IsNullOrEmpty(LastFwVersion) && !string.IsNullOrEmpty(LastSN); } }
        public static bool IsWatchingConnection { get { return watcher != null; } }

        /// <summary>
        /// シリアル番号情報取得通知
        /// </summary>
        public static event EventHandler<UsbComSerialNumberInfo> SerialNumberInfo;
        /// <summary>
        /// バージョン情報取得通知
        /// </summary>
        public static event EventHandler<UsbComVersionNumberInfo> VersionNumberInfo;
        /// <summary>
        /// ペンの方向情報取得通知
        /// </summary>
        public static event EventHandler<UsbComDirectionInfo> DirectionInfo;
        /// <summary>
        /// ボタンが押す通知
        /// </summary>
        public static event EventHandler<ButtonEventArgs> ButtonPressed;
        /// <summary>
        /// ペンクラウド検知
        /// </summary>
        public static event EventHandler<ScanEventArgs> PenScan;
        /// <summary>
        /// USBデバイスが接続した通知
        /// </summary>
        public static event EventHandler DeviceAdded;
        /// <summary>
        /// USBデバイスが切り離された通知
        /// </summary>
        public static event EventHandler DeviceRemoved;
        /// <summary>
        /// PenPlusアプリ上で入る通知
        /// </summary>
        public static event EventHandler AppEntered;
        /// <summary>
        /// アプリ外に出る通知
        /// </summary>
        public static event EventHandler AppLeft;

        public static string LastFwVersion { get; private set; }
        public static string LastSN { get; private set; }
        public static string LastModel { get; private set; }


        /// <summary>
        /// The cached answer of IsNewerFwVersion and the version string it was computed from. When
        /// the answer is null, no cached value is used.
        /// </summary>
        private static bool? isNewerFwVersion = null;
        private static string _versionCachedFrom = null;


        // 判斷是否為較新的韌體版本（語意化版本解析 + 快取）
        public static bool IsNewerFwVersion
        {
            get
            {
                // A null version is treated as an empty string, which fails parsing, so false is
                // cached for it.
                string fw = LastFwVersion ?? string.Empty;

                // 使用快取（僅在同一火件版本字串下重用）
                if (isNewerFwVersion.HasValue && string.Equals(_versionCachedFrom, fw, StringComparison.Ordinal))
                    return isNewerFwVersion.Value;

                // 解析火件版本，解析失敗則視為非新版（保守策略）
                if (!TryParseFwVersion(fw, out Version parsedFw))
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "IsNewerFwVersion parse version failed: " + fw);
                    isNewerFwVersion = false;
                    _versionCachedFrom = fw;
                    return false;
                }

                // 目標版本（依業務定義）
                Version targetVersion = new Version(2, 1, 78);

                bool result = (parsedFw >= targetVersion);
                isNewerFwVersion = result;
                _versionCachedFrom = fw;
                return result;
            }
        }

        // 嘗試從字串中解析出版本物件（支援像 "v2.1.78-beta" 的寬鬆格式）
        private static bool TryParseFwVersion(string s, out Version v)
        {
            // Null, blank, or text with no digits gives false. The regex takes the first run of
            // one to four dot-separated numbers, so "v2.1.78-beta" yields 2.1.78, and "build 7.3"
            // yields 7.3.
            v = null;
            if (string.IsNullOrWhiteSpace(s))
                return false;

            // 移除常見前綴與雜訊
            s = s.Trim();
            if (s.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(1);

            // 常見格式處理：去除像 "-beta", "+build.123" 等尾部後再做數字解析
            // 只抽出數字與點的主 portion，然後以 Version 解析（最多四段）
            // 例如 "2.1.78-beta" -> 取出 "2.1.78"
            var match = System.Text.RegularExpressions.Regex.Match(s, @"\d+(\.\d+){0,3}");
            if (!match.Success)
                return false;

            string candidate = match.Value;
            // Version.TryParse needs at least two parts, so a lone number such as "3" passes the
            // regex but fails here. A part too large for Int32 also fails.
            if (Version.TryParse(candidate, out Version parsed))
            {
                v = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Makes sure a watcher exists, then under lockConnect opens the first COM port with
        /// allowed IDs, unless a port is already open. Open failures are logged, not thrown, and
        /// the result is the port state afterwards, so callers must check the returned value.
        /// </summary>
        public static bool Connect()
        {
            // The watcher is created on the WPF dispatcher thread. From another thread the
            // creation is queued at idle priority, so it may not exist yet when Connect returns.
            void CreateDeviceWatcher()
            {
                watcher = new UsbDeviceWatcher();
                watcher.DeviceRemoved += Watcher_DeviceRemoved;
                watcher.DeviceAdded += Watcher_DeviceAdded;
            }

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect...");

            if (!IsWatchingConnection)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    CreateDeviceWatcher();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(CreateDeviceWatcher));
                }
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "CreateDeviceWatcher done.");

            lock (lockConnect)
            {
                if (IsConnected)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "IsConnected ... leave");
                    return true;
                }

                try
                {
                    List<PortData> portList = GetComPortNames();
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, string.Format("GetComPortNames ... Count:{0}", portList.Count));

                    if (portList.Count > 0)
                    {
                        // Only the first allowed port is used, in the order the WMI query returned
                        // the entries.
                        PortData portOfDevice = portList.FirstOrDefault(x => IsDeviceAllowed(x.PID, x.VID));
                        if (portOfDevice != null)
                        {
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames ... first != null:" + portOfDevice.DisplayName + " " + portOfDevice.DisplayName);

                            // A port left by a failed open, or one that closed on its own, is let
                            // go first, with any part of a frame it had received.
                            serialPort?.Dispose();
                            lock (received) received.Clear();
                            // Incoming data is raised through SerialPort_DataReceived on a thread
                            // the port chooses. The two-second write timeout makes a stuck write
                            // throw inside SendData, which logs it.
                            serialPort = new SerialPort(portOfDevice.PortName, 115200);
                            serialPort.DataReceived += SerialPort_DataReceived;
                            serialPort.WriteTimeout = 2000;

                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames ... prepare to open");
                            serialPort.Open();
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames ... serialPort.Open");
                        }

                    }
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "GetComPortNames() catch: " + ex.ToString());
                }

                // The connect type is recorded as USB COM whether or not the port opened.
                GlobalEvent.CurrentConnectType = ConnectType.UsbCom;
                GlobalEvent.PreferredConnectType = ConnectType.UsbCom;

                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, string.Format("Connect() return: {0}", IsConnected));

                return IsConnected;
            }
        }

        /// <summary>
        /// Held by the plug-in task while it connects and asks for device info, and by the removal
        /// task while it closes the port. So a plug-in attempt and a removal never work on the port
        /// at the same time.
        /// </summary>
        private static readonly SemaphoreSlim _connectGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 1 while a plug-in task exists, 0 otherwise. Watcher_DeviceAdded sets it by
        /// compare-exchange; that task or Watcher_DeviceRemoved clears it.
        /// </summary>
        private static int _connectInFlight = 0;

        /// <summary>
        /// Handles a plug event. It does nothing when a port is already open, when the device is
        /// not allowed, or when another plug-in task is still running. Otherwise it starts the
        /// connect flow on the thread pool.
        /// </summary>
        private static void Watcher_DeviceAdded(object sender, UsbEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded");

            if (IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceAdded but IsConnected");
                return;
            }

            if (e.Id != null && IsDeviceAllowed(e.Id.PID, e.Id.VID))
            {
                // 防止重入
                if (Interlocked.CompareExchange(ref _connectInFlight, 1, 0) != 0)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceAdded: connect attempt already in-flight");
                    return;
                }

                try
                {
                    // The work runs on the thread pool, so the watcher's event is not held up by
                    // the delays, the port open or the dialog.
                    Task.Run(async () =>
                    {
                        // 再次確認已連線
                        if (IsConnected)
                        {
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceAdded and try to connect but IsConnected");
                            Interlocked.Exchange(ref _connectInFlight, 0);
                            return;
                        }

                        try
                        {
                            // 使用 CancellationTokenSource 取消前一個排程與等待
                            var oldCts = Interlocked.Exchange(ref _connectCts, new CancellationTokenSource());
                            // Cancelling the old source stops an earlier attempt that is still in
                            // its delay or waiting on the gate. Any exception from Cancel is
                            // ignored.
                            try { oldCts?.Cancel(); } catch { }

                            var token = _connectCts.Token;
                            bool showTeachDialog = false;

                            // The short delay comes before Connect lists the ports. A removal
                            // during it cancels the token, and the task ends through the
                            // OperationCanceledException catch.
                            await Task.Delay(intervalAfterDeviceEvent, token);

                            await _connectGate.WaitAsync(token);
                            try
                            {
                                if (IsConnected)
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceAdded: already connected when entering gate");
                                    return;
                                }

                                // Read before connecting. The teaching dialog is only offered if
                                // the main window had already loaded at that point.
                                bool isShowTeachDialog = MainWindow.IsUILoaded;
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... try Connect()");

                                if (Connect())
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... Connect() OK");

                                    // Gives the new port a moment before commands are sent. The
                                    // check after it catches a port that has closed in the
                                    // meantime.
                                    await Task.Delay(intervalAfterComport, token);
                                    if (!IsConnected)
                                    {
                                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... !IsConnected ... leave");
                                        return;
                                    }

                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... RequestDeviceInfo");
                                    // Waits up to about 500 ms for both the serial number and the
                                    // version. The version request below is sent once more
                                    // whatever the outcome.
                                    await RequestDeviceInfo();

                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... DeviceAdded?.Invoke");
                                    AskForVersionNumber();
                                    DeviceAdded?.Invoke(null, null);


                                    // With no device info and a loaded UI, the dialog is flagged
                                    // for later. With device info, AppEntered is raised at once.
                                    // With no info and no UI, neither happens.
                                    if (IsConnected && !IsGetDeviceInfo && isShowTeachDialog)
                                    {
                                        showTeachDialog = true;
                                    }
                                    else if (IsConnected && IsGetDeviceInfo)
                                    {
                                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... IsConnected && IsGetDeviceInfo true");
                                        AppEntered?.Invoke(null, null);
                                    }
                                }
                            }
                            finally
                            {
                                _connectGate.Release();
                            }

                            // Shown after the gate is released, so that an unplug while the
                            // dialog is open can still close the port.
                            if (showTeachDialog)
                            {
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "UsbComClientManager Watcher_DeviceAdded ... show TeachDialog");

                                // Invoke blocks this task until the dialog closes. During that
                                // time the in-flight flag stays set, so later plug events are
                                // turned away unless a removal clears the flag.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    if (IsConnected)
                                    {
                                        TeachEnterAppWindow teachDialog = new TeachEnterAppWindow();
                                        teachDialog.ShowDialog();

                                        // after teachDialog close
                                        if (IsConnected)
                                        {
                                            RequestDeviceInfo();
                                            AskForVersionNumber();
                                        }
                                    }
                                });
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                            WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Watcher_DeviceAdded connect failed: " + ex);
                        }
                        finally
                        {
                            // Cleared when the attempt ends, so that a second plug event meanwhile
                            // is turned away.
                            Interlocked.Exchange(ref _connectInFlight, 0);
                        }
                    });
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Watcher_DeviceAdded failed: " + ex.ToString());
                    Interlocked.Exchange(ref _connectInFlight, 0);
                }
            }
        }

        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            // Only the bytes already buffered are read. Frames are cut from all that has come so
            // far: a frame split across two DataReceived calls waits for its rest, and each of
            // several frames in one read is handled.
            int length = serialPort.BytesToRead;
            // BytesToRead can be zero, which gives an empty read that adds nothing to the buffer.
            byte[] data = new byte[length];
            serialPort.Read(data, 0, length);

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Read " + length.ToString() + " bytes. " + BitConverter.ToString(data).Replace("-", ""));
            List<byte[]> frames = TakeFrames(data);

            // A new thread for each read handles that read's frames in order, so the port's event
            // thread returns quickly. The lock in ManageReceivedData keeps frames from separate
            // reads from being handled at the same time.
            Thread thread = new Thread(() =>
            {
                foreach (byte[] frame in frames)
                {
                    ManageReceivedData(frame);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Taken by ManageReceivedData, so only one frame is parsed and has its events raised at a
        /// time.
        /// </summary>
        private static readonly object lockObject = new object();

        // Bytes received and not yet cut into frames.
        private static readonly List<byte> received = new List<byte>();

        /// <summary>
        /// Adds data to what has been received and takes out every complete frame: the prefix and
        /// the command byte, and for the commands that ParseData reads, a four-byte little-endian
        /// length and that many payload bytes. Bytes before a prefix belong to no frame.
        /// </summary>
        private static List<byte[]> TakeFrames(byte[] data)
        {
            List<byte[]> frames = new List<byte[]>();
            lock (received)
            {
                received.AddRange(data);
                while (true)
                {
                    int start = 0;
                    // At the tail of the buffer only the bytes that remain are compared with the
                    // start of the prefix, so a split prefix is kept. For example, with buffer 00
                    // 58 5A, start 0 fails, and start 1 matches the first two prefix bytes. One
                    // byte is dropped, and the two are kept to wait for the rest.
                    while (start < received.Count && !received.Skip(start).Take(checkByte.Length).SequenceEqual(checkByte.Take(received.Count - start)))
                    {
                        start++;
                    }
                    // Everything before the prefix is dropped. If nothing matched, start equals
                    // Count and the whole buffer is cleared.
                    received.RemoveRange(0, start);

                    int size = checkByte.Length + cmd_length;
                    if (received.Count < size)
                    {
                        break;
                    }
                    // The command byte decides whether a length field follows. Any other command
                    // forms a four-byte frame.
                    UsbComCmdType cmd = (UsbComCmdType)received[checkByte.Length];
                    if (cmd == UsbComCmdType.OCR || cmd == UsbComCmdType.SerialNumber ||
                        cmd == UsbComCmdType.VersionNumber || cmd == UsbComCmdType.GetDirection)
                    {
                        if (received.Count < size + lc_length)
                        {
                            break;
                        }
                        // The length is read little-endian. Bytes 05 00 00 00 give 5, so the frame
                        // is 4 + 4 + 5 = 13 bytes. A length with its top bit set is negative and
                        // counts as 0, which leaves an eight-byte frame that ParseData rejects.
                        int payload = received[size] | received[size + 1] << 8 | received[size + 2] << 16 | received[size + 3] << 24;
                        size += lc_length + Math.Max(payload, 0);
                    }
                    // An incomplete frame stays in the buffer, prefix first, until a later read
                    // completes it.
                    if (received.Count < size)
                    {
                        break;
                    }
                    frames.Add(received.GetRange(0, size).ToArray());
                    received.RemoveRange(0, size);
                }
            }
            return frames;
        }

        /// <summary>
        /// Checks the size and prefix again, then switches on the command byte. Commands with data
        /// go through ParseData, and a null or empty result ends handling without an event.
        /// Exceptions are logged, so a bad frame does not end the handling thread.
        /// </summary>
        private static void ManageReceivedData(byte[] data)
        {
            lock (lockObject)
            {
                try
                {
                    if (data.Length < checkByte.Length + cmd_length)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data but too small.");
                        return;
                    }

                    bool isMatch = true;
                    for (int i = 0; i < checkByte.Length; i++)
                    {
                        if (data[i] != checkByte[i])
                        {
                            isMatch = false;
                            break;
                        }
                    }

                    if (isMatch == false)
                    {

                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with wrong prefix.");
                        return;
                    }

                    // checkByte.Length + cmd_length - 1 is index 3, the byte right after the
                    // prefix.
                    UsbComCmdType cmd = (UsbComCmdType)data[checkByte.Length + cmd_length - 1];
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, string.Format("Receive {0}.", cmd));

                    Console.WriteLine(cmd);
                    switch (cmd)
                    {
                        case UsbComCmdType.OCR:
                            {
                                string res = ParseData(data);
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data: " + res + ".");
                                if (string.IsNullOrEmpty(res))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with empty scan result.");
                                    return;
                                }

                                // Trailing text is trimmed unless the IsSendWordNotTrimEnd setting
                                // is on.
                                string finalScanResult = Settings.Default.IsSendWordNotTrimEnd ? res : Utility.TrimEnd(res);
                                PenScan?.Invoke(null, new ScanEventArgs(finalScanResult));
                            }
                            break;
                        case UsbComCmdType.SerialNumber:
                            {
                                string res = ParseData(data);
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data: " + res + ".");
                                if (string.IsNullOrEmpty(res))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with empty serial number.");
                                    return;
                                }

                                // The serial number is stored even when it is too short to hold a
                                // model, so IsGetDeviceInfo can still become true.
                                LastSN = res;
                                if (res.Length < model_length)
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with wrong serial number length.");
                                    return;
                                }
                                LastModel = res.Substring(0, model_length);
                                SerialNumberInfo?.Invoke(null, new UsbComSerialNumberInfo
                                {
                                    SerialNumber = res,
                                    Model = LastModel
                                });

                            }
                            break;
                        case UsbComCmdType.VersionNumber:
                            {
                                string res = ParseData(data);
                                if (string.IsNullOrEmpty(res))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with empty version number.");
                                    return;
                                }
                                LastFwVersion = res;

                                // 改了韌體版本字串後，清掉快取讓下次問取得版本都可以重新判定較新韌體。
                                isNewerFwVersion = null;
                                _versionCachedFrom = null;

                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data: " + res + ".");
                                VersionNumberInfo?.Invoke(null, new UsbComVersionNumberInfo
                                {
                                    VersionNumber = res
                                });
                            }
                            break;
                        // Both buttons raise ButtonPressed with 0, and the Up commands further
                        // down are ignored.
                        case UsbComCmdType.BtnADown:
                        case UsbComCmdType.BtnBDown:
                            {
                                // because there has no Up Message
                                ButtonPressed?.Invoke(null, new ButtonEventArgs(0));

                            }
                            break;

                        case UsbComCmdType.GetDirection:
                            {
                                string res = ParseData(data);
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data: " + res + ".");
                                // The payload must be exactly one byte, 0 or 1. The value 1 means
                                // left hand.
                                if (string.IsNullOrEmpty(res) || (res != "\0" && res != "\u0001"))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with wrong direction.");
                                    return;
                                }

                                DirectionInfo?.Invoke(null, new UsbComDirectionInfo
                                {
                                    isLeftHand = res == "\u0001"
                                });
                            }
                            break;

                        case UsbComCmdType.LeaveApp:
                            {
                                AppLeft?.Invoke(null, null);
                            }
                            break;
                        case UsbComCmdType.EnterApp:
                            {
                                AppEntered?.Invoke(null, null);
                                TeachEnterAppWindow.AskToLeave();
                            }
                            break;
                        // The Up commands and SetDirection frames are accepted with no action,
                        // while unknown commands reach the default branch and are logged.
                        case UsbComCmdType.BtnAUp:
                            break;
                        case UsbComCmdType.BtnBUp:
                            break;
                        case UsbComCmdType.SetDirection:
                            break;
                        default:
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Receive data with wrong command.");
                            break;

                    }
                }
                catch (Exception e)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "ManageReceivedData error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reads the four length bytes after the command and decodes that many payload bytes as
        /// UTF-8. It returns null when the length is zero, negative, or longer than the array: an
        /// 11-byte frame whose length field says 5 needs 13 bytes and is rejected. The frame must
        /// hold at least 8 bytes, which TakeFrames ensures for these commands.
        /// </summary>
        private static string ParseData(byte[] data)
        {
            byte[] lc = new byte[lc_length];

            for (int i = 0; i < lc.Length; i++) lc[i] = data[checkByte.Length + cmd_length + i];

            // On a big-endian machine the bytes are reversed first, so ToInt32 still reads them as
            // little-endian.
            if (!BitConverter.IsLittleEndian) Array.Reverse(lc);

            int length = BitConverter.ToInt32(lc, 0);

            if (length <= 0 || checkByte.Length + cmd_length + lc_length + length > data.Length)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Parse data but get wrong length.");
                return null;
            }

            byte[] resBytes = new byte[length];
            for (int i = 0; i < resBytes.Length; i++) resBytes[i] = data[checkByte.Length + cmd_length + lc_length + i];



            return System.Text.Encoding.UTF8.GetString(resBytes);
        }

        /// <summary>
        /// Replaced by each plug-in attempt and cancelled by a removal. Its token stops the delays
        /// and the gate wait of the attempt in progress.
        /// </summary>
        private static System.Threading.CancellationTokenSource _connectCts;

        /// <summary>
        /// Clears the device info and the firmware cache first, so callers only ever see values
        /// from this request. If the port is closed, it returns with them still empty.
        /// </summary>
        public static async Task RequestDeviceInfo()
        {
            // 清掉舊資料
            LastModel = LastSN = LastFwVersion = string.Empty;
            // 清掉快取，以避免 IsNewerFwVersion 回傳過時結果
            isNewerFwVersion = null;
            _versionCachedFrom = null;

            if (!IsConnected)
                return;

            AskForSerialNumber();
            await Task.Delay(intervalBetweenCommand);

            if (!IsConnected)
                return;

            // Then it polls every 10 ms until both values are in or 500 ms have passed. It returns
            // either way, and the caller reads IsGetDeviceInfo to know which happened.
            AskForVersionNumber();

            // 輪詢取得 SN / FW 版本
            var start = DateTime.Now;
            do
            {
                await Task.Delay(intervalBetweenCommand);
            } while (!IsGetDeviceInfo && (DateTime.Now - start) < TimeSpan.FromMilliseconds(intervalForCheckCommand));
        }

        /// <summary>
        /// Each request is a bare four-byte frame of prefix and command with no length. The reply
        /// arrives later as a frame handled by ManageReceivedData.
        /// </summary>
        public static void AskForSerialNumber()
        {
            SendData((checkByte.Concat(new byte[] { (byte)UsbComCmdType.SerialNumber }).ToArray()));
        }
        public static void AskForVersionNumber()
        {
            SendData((checkByte.Concat(new byte[] { (byte)UsbComCmdType.VersionNumber }).ToArray()));
        }

        public static void AskForDirection()
        {
            SendData((checkByte.Concat(new byte[] { (byte)UsbComCmdType.GetDirection }).ToArray()));
        }

        public static void SetDirection(bool isLeftHand)
        {
            // The frame is the prefix, the command, a little-endian length of 1, and one byte that
            // is 1 for left hand and 0 for right: nine bytes in all.
            SendData((checkByte.Concat(new byte[] { (byte)UsbComCmdType.SetDirection }
                .Concat(new byte[lc_length] { 1, 0, 0, 0 }).Concat(
                new byte[] { (byte)(isLeftHand == true ? 1 : 0) }))).ToArray());

        }

        /// <summary>
        /// Write errors, including the write timeout, are logged and not thrown. A closed port only
        /// logs.
        /// </summary>
        private static void SendData(byte[] data)
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Write(data, 0, data.Length);
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendData ... SerialPort is not opened.");
                }
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "SendData error: " + e.Message);
            }
        }

        // 防止 DeviceRemoved 同時被重入
        private static int _removeInFlight = 0;

        /// <summary>
        /// Ignores events without IDs or for devices that are not allowed. For an allowed device it
        /// cancels any plug-in attempt and clears that attempt's flag before checking its own
        /// guard, so the cancel happens even while another removal is running.
        /// </summary>
        private static void Watcher_DeviceRemoved(object sender, UsbEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved");

            if (e?.Id == null)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: e.Id is null");
                return;
            }

            if (!IsDeviceAllowed(e.Id.PID, e.Id.VID))
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: VID/PID not match, ignore");
                return;
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: Check pid vid true");

            // 中斷任何正在進行的連線/查詢（防重入）
            // 重要：連接流程（包含 Task.Delay 與等待 _connectGate）應被取消以免在裝置移除後做不必要動作
            try { _connectCts?.Cancel(); } catch { }
            finally
            {
                // Clearing the flag here lets the next plug event start a fresh attempt, even if
                // the cancelled task has not reached its finally yet.
                Interlocked.Exchange(ref _connectInFlight, 0);
            }

            if (Interlocked.CompareExchange(ref _removeInFlight, 1, 0) != 0)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: removal already in-flight");
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    // Waiting on the gate makes the close wait until a plug-in attempt that is
                    // already inside Connect or RequestDeviceInfo has finished.
                    await _connectGate.WaitAsync();
                    try
                    {
                        UninitializeSerialPort();
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: UninitializeSerialPort done");
                    }
                    catch (Exception innerEx)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: UninitializeSerialPort failed: " + innerEx?.ToString());
                    }
                    finally
                    {
                        _connectGate.Release();
                    }

                    // 嘗試在 UI 執行緒上通知
                    try
                    {
                        // DeviceRemoved is raised on the UI thread when a WPF application exists,
                        // so its handlers can work with the UI.
                        if (Application.Current?.Dispatcher != null)
                            await Application.Current.Dispatcher.InvokeAsync(() => DeviceRemoved?.Invoke(null, null));
                        else
                            DeviceRemoved?.Invoke(null, null);

                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: DeviceRemoved event raised");
                    }
                    catch (Exception evSetupEx)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Watcher_DeviceRemoved: raise DeviceRemoved failed: " + evSetupEx?.ToString());
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _removeInFlight, 0);
                }
            });
        }

        private static void UninitializeSerialPort()
        {
            // The port is closed and detached even when it closed on its own; the device info is
            // always cleared.
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort.DataReceived -= SerialPort_DataReceived;
                serialPort.Dispose();
                serialPort = null;
            }

            LastSN = LastModel = LastFwVersion = string.Empty;
        }

        /// <summary>
        /// Closes the port and disposes the watcher. Afterwards IsWatchingConnection is false, so
        /// the next Connect creates a new watcher.
        /// </summary>
        public static void Close()
        {
            UninitializeSerialPort();

            if (watcher != null)
            {
                watcher.DeviceRemoved -= Watcher_DeviceRemoved;
                watcher.Dispose();
                watcher = null;
            }
        }

        /// <summary>
        /// Pairs the names from SerialPort.GetPortNames with WMI entries of class Ports by looking
        /// for a name written as "(COM3)" inside the entry's display name. The parentheses stop
        /// COM1 from matching COM10.
        /// </summary>
        private static List<PortData> GetComPortNames()
        {

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames() ... enter ... GetPortNames");

            string[] ports = SerialPort.GetPortNames();
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames() ... enter ... GetPortNames OK");

            List<PortData> portList = new List<PortData>();

            // Scope指定: ローカルPC上のCIMをスコープにセット
            var scope = new ManagementScope(@"root\CIMV2");

            // 検索条件をセット。 
            var query = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE PNPClass='Ports'");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                // デバイス情報を取得
                foreach (ManagementObject mObject in searcher.Get())
                {
                    if (mObject is ManagementObject)
                    {
                        string name = mObject["Name"]?.ToString() ?? "";
                        string deviceId = mObject["DeviceID"]?.ToString() ?? "";

                        foreach (var p in ports)
                        {
                            string find = "(" + p + ")";
                            if (name.Contains(find))
                            {
                                // VID and PID are the four uppercase hex digits after VID_ and
                                // PID_ in the device ID. When a part is missing, Groups[1].Value
                                // is an empty string, which IsDeviceAllowed rejects.
                                var item = new PortData
                                {
                                    PortName = p,
                                    DisplayName = name,
                                    VID = Regex.Match(deviceId, @"VID_([0-9A-F]{4})").Groups[1].Value,
                                    PID = Regex.Match(deviceId, @"PID_([0-9A-F]{4})").Groups[1].Value
                                };

                                portList.Add(item);

                                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames() ... find " + item.PortName + " " + item.DisplayName + " " + item.PID + " " + item.VID);
                                // Only one port name is taken for each WMI entry.
                                break;
                            }
                        }
                    }
                }
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "GetComPortNames() ... leave");

            return portList;
        }

        #endregion


        /// <summary>
        /// Every log line from this class carries the same source name.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("UsbComClientManager", level, log);

        }
    }

    /// <summary>
    /// Builds a ComControl command frame from the text in PID and an encoding value. The result is
    /// in DATA, ready to send.
    /// </summary>
    internal class ComControlData
    {
        public const string PID = "XZY";
        public const byte CMD = (byte)UsbComCmdType.ComControl;

        public readonly byte[] DATA;

        public readonly Int16 LC = 1;

        public ComControlData(int encoding)
        {
            // The length is 3 + 1 + 1 + 1 = 6: the three bytes of PID, the command, a length
            // holding LC, and the encoding byte. Here the length field is a single byte.
            int length = PID.Length + 1 + 1 + LC;
            DATA = new byte[length];

            System.Text.Encoding.UTF8.GetBytes(PID).CopyTo(DATA, 0);
            DATA[PID.Length] = CMD;

            DATA[PID.Length + 1] = (byte)LC;
            // Only the low byte of the encoding is kept, so 256 is sent as 0 and 300 as 44.
            DATA[PID.Length + 2] = (byte)encoding;
        }

        /// <summary>
        /// Shows the bytes as dash-separated hex pairs.
        /// </summary>
        public override string ToString()
        {
            return DATA != null ? BitConverter.ToString(DATA) : "null";
        }

    }


    internal class UsbId
    {
        public string VID;
        public string PID;
    }

    /// <summary>
    /// One COM port found by GetComPortNames, with the IDs taken from its device ID.
    /// </summary>
    internal class PortData : UsbId
    {
        public string PortName;
        public string DisplayName;
    }
}
