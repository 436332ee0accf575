/*
 * Keeps one pen link at a time in static fields. ConnectAsync replaces any earlier client, stores
 * the new one and, only after the connect succeeds, marks the link up and starts a timer that
 * alternates heartbeat and battery requests. Each Request method builds a Packet for SendRequest,
 * which refuses while not connected, numbers it and sends it as JSON; the pen's answer comes later
 * as an event, not as the return value. Incoming text is split into messages, filtered to
 * Command.Message and dispatched by message type to the public events. A dropped link or Close
 * clears IsConnected and stops the heartbeat.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;

namespace WpsGoWifi
{
    /// <summary>
    /// The pen over USB: ADB forwards its port to this machine and the relay's Packet protocol runs
    /// over UsbTcpClient, each request's body wrapped by Packet.ToUsbPacket. The pen's replies
    /// arrive as UsbMessageArgs and raise the same events as the Wi-Fi relay, with From = ADB.
    /// </summary>
    static class UsbTcpClientManager
    {
        /// <summary>
        /// Since the ticks alternate, each kind of request goes out every 20 s; the first tick
        /// comes 10 s after connecting.
        /// </summary>
        private const int HEARTBEAT_INTERVAL_MS = 10000;
        /// <summary>
        /// Null members of a Packet are left out of the JSON instead of being written as null.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        /// <summary>
        /// Guards the swap of tcpClient, device and sessionId; SendRequest reads tcpClient without
        /// it into a local, so one send uses one client even if Close runs meanwhile.
        /// </summary>
        private static readonly object lockClient = new object();
        private static UsbTcpClient tcpClient;
        private static AdbDevice device;
        private static Timer heartBeatTimer;
        /// <summary>
        /// Which request the next tick sends; ConnectAsync does not reset it, so after a reconnect
        /// the first tick may be a battery query.
        /// </summary>
        private static bool isHeartbeatBattery = false;
        /// <summary>
        /// Reset to 0 on connect, so the first request is #1; Interlocked.Increment wraps past
        /// int.MaxValue to int.MinValue.
        /// </summary>
        private static int sessionId;

        /// <summary>
        /// All events are raised with a null sender.
        /// </summary>
        public static event EventHandler<DeviceInfoEventArgs> DeviceInfo = null;
        public static event EventHandler<PenErrorEventArgs> PenDisconnected = null;
        public static event EventHandler<ScanEventArgs> PenScan = null;
        public static event EventHandler<ButtonEventArgs> ButtonPressed = null;
        public static event EventHandler BatteryLow = null;

        public static bool IsConnected { get; private set; }
        public static string Uid { get; set; }
        /// <summary>
        /// Set only from DeviceInfo and Battery replies; Close leaves them, so they keep the last
        /// pen's values.
        /// </summary>
        public static string LastModel { get; private set; }
        public static string LastFwVersion { get; private set; }
        public static string LastSN { get; private set; }
        public static int LastBattery { get; private set; }

        /// <summary>
        /// Returns false when the connect fails or times out, after Close has detached and disposed
        /// the new client.
        /// </summary>
        public static async Task<bool> ConnectAsync(AdbDevice adbDevice, string address, int port, int timeoutMs)
        {
            Close();
            var client = new UsbTcpClient();
            // Handlers are attached before connecting, so messages or a drop during the connect
            // are not missed.
            client.ServerMessage += TcpClient_ServerMessage;
            client.ServerDisconnected += TcpClient_ServerDisconnected;
            // Stored before the await, so a Close during the connect disposes this client.
            lock (lockClient)
            {
                tcpClient = client;
                device = adbDevice;
                sessionId = 0;
            }
            if (!await client.ConnectAsync(address, port, timeoutMs))
            {
                Close();
                return false;
            }
            IsConnected = true;
            heartBeatTimer = new Timer(HeartBeatTimer_Tick, null, HEARTBEAT_INTERVAL_MS, HEARTBEAT_INTERVAL_MS);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connected to the pen " + adbDevice?.SerialNumber);
            return true;
        }

        /// <summary>
        /// Like the other Request methods: false if not connected, otherwise the client's send
        /// result; the answer arrives as DeviceInfo with Message.DeviceInfo.
        /// </summary>
        public static bool RequestDeviceInfo()
        {
            return SendRequest(Packet.CreateDeviceInfoPacket(Uid, device?.SerialNumber));
        }

        public static bool RequestBattery()
        {
            return SendRequest(Packet.CreateBatteryPacket(Uid, device?.SerialNumber));
        }

        public static bool RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            // As over Wi-Fi, the horizontal id is sent whatever isVertical says.
            int ocrId = Languages.LanguageCodeToOcrId(currentLanguage, false);
            return SendRequest(Packet.CreateScanLanguagePacket(Uid, device?.SerialNumber, ocrId));
        }

        /// <summary>
        /// The answer arrives as DeviceInfo with Message.SetDirection; SettingWindow passes the
        /// opposite of its left-hand choice.
        /// </summary>
        public static bool RequestSetDirection(bool isRightHand)
        {
            return SendRequest(Packet.CreateDirectionPacket(Uid, device?.SerialNumber, isRightHand));
        }

        /// <summary>
        /// Pauses the timer without disposing it, so ResumeHeartBeat can restart it.
        /// </summary>
        public static void StopHeartbeat()
        {
            heartBeatTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Does nothing after a drop or Close, since both clear IsConnected; the next tick comes a
        /// full interval later.
        /// </summary>
        public static void ResumeHeartBeat()
        {
            if (IsConnected)
            {
                heartBeatTimer?.Change(HEARTBEAT_INTERVAL_MS, HEARTBEAT_INTERVAL_MS);
            }
        }

        public static void Close()
        {
            UsbTcpClient client;
            lock (lockClient)
            {
                client = tcpClient;
                tcpClient = null;
            }
            // The timer is not under lockClient; it is disposed even when no client was open.
            heartBeatTimer?.Dispose();
            heartBeatTimer = null;
            IsConnected = false;
            if (client != null)
            {
                // Detached first, so a deliberate close is not reported as a lost pen.
                client.ServerMessage -= TcpClient_ServerMessage;
                client.ServerDisconnected -= TcpClient_ServerDisconnected;
                client.Dispose();
            }
        }

        private static bool SendRequest(Packet packet)
        {
            UsbTcpClient client = tcpClient;
            if (client == null || !IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendRequest: the pen is not connected.");
                return false;
            }
            packet.sessionId = Interlocked.Increment(ref sessionId);
            // A packet without a body, such as the heartbeat, is sent unwrapped; ToUsbPacket
            // changes the packet in place.
            if (packet.body != null)
            {
                packet.ToUsbPacket();
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, string.Format("Sending request #{0} {1}", packet.sessionId, packet.cmd));
            return client.SendRequest(JsonConvert.SerializeObject(packet, settings));
        }

        /// <summary>
        /// Runs on a thread-pool thread. Example: ticks at 10, 20, 30 and 40 s send heartbeat,
        /// battery, heartbeat, battery.
        /// </summary>
        private static void HeartBeatTimer_Tick(object state)
        {
            // Like the relay: heartbeat and battery query take turns.
            if (isHeartbeatBattery)
            {
                RequestBattery();
            }
            else
            {
                SendRequest(Packet.CreateHeartbeatPacket());
            }
            // Flips whether or not the send succeeded.
            isHeartbeatBattery = !isHeartbeatBattery;
        }

        /// <summary>
        /// Only flags the link down; the client stays stored until Close or the next ConnectAsync,
        /// and SendRequest refuses meanwhile.
        /// </summary>
        private static void TcpClient_ServerDisconnected(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, "The pen's TCP link dropped.");
            IsConnected = false;
            StopHeartbeat();
            // Command.Disconnect marks a lost link, unlike Command.Message, which DoMessage uses
            // when the pen itself reports Disconnected.
            PenDisconnected?.Invoke(null, new PenErrorEventArgs(Command.Disconnect, ResponseCode.Disconnected, ConnectType.ADB));
        }

        /// <summary>
        /// One read may hold several messages back to back; each is handled in turn.
        /// </summary>
        private static void TcpClient_ServerMessage(object sender, string data)
        {
            // An exception ends the loop, so messages after a bad one in the same read are not
            // handled.
            try
            {
                // SupportMultipleContent lets the reader step through concatenated JSON objects;
                // each Deserialize consumes one.
                using (var reader = new JsonTextReader(new StringReader(data)) { SupportMultipleContent = true })
                {
                    var serializer = new JsonSerializer();
                    while (reader.Read())
                    {
                        DoMessage(serializer.Deserialize<UsbMessageArgs>(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "ServerMessage error: " + ex + " message: " + data);
            }
        }

        private static void DoMessage(UsbMessageArgs response)
        {
            // Other commands, and a JSON null, are dropped without logging.
            if (response?.cmd != Command.Message)
            {
                return;
            }
            // The body's content is a JSON document inside a string: parsed once into Content for
            // msgType, then again into the type that msgType selects.
            string content = response.body?.Value<string>("content");
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            response.ParsedContent = JsonConvert.DeserializeObject<Content>(content);

            switch (response.ParsedContent.msgType)
            {
                case Message.None:
                    {
                        // A status reply: only a failure says anything.
                        var status = JsonConvert.DeserializeObject<ServerResponseContent>(content);
                        // Other status codes are ignored.
                        if (status.code == ResponseCode.Disconnected)
                        {
                            PenDisconnected?.Invoke(null, new PenErrorEventArgs(Command.Message, status.code, ConnectType.ADB));
                        }
                    }
                    break;
                case Message.ScanResult:
                    {
                        ScanContent scan = JsonConvert.DeserializeObject<ScanContent>(content);
                        PenScan?.Invoke(null, new ScanEventArgs(Utility.AppendLatinWhitespace(scan.text.scanBody)));
                    }
                    break;
                case Message.DeviceInfo:
                    {
                        DeviceContent info = JsonConvert.DeserializeObject<DeviceContent>(content);
                        LastModel = info.text.devModel;
                        LastFwVersion = Utility.ComposeFwVersion(info.text.firmwareVer, info.text.appVer);
                        LastSN = info.text.devId;
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(info.text, Message.DeviceInfo, ConnectType.ADB));
                    }
                    break;
                case Message.Battery:
                    {
                        DeviceContent info = JsonConvert.DeserializeObject<DeviceContent>(content);
                        LastBattery = info.text.electric;
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(info.text, Message.Battery, ConnectType.ADB));
                    }
                    break;
                // Four set replies share one path; the event carries their own msgType so
                // listeners can tell them apart.
                case Message.SetLanguage:
                case Message.SetDirection:
                case Message.SetAutoShutdown:
                case Message.SetAutoSleep:
                    {
                        DeviceContent info = JsonConvert.DeserializeObject<DeviceContent>(content);
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(info.text, response.ParsedContent.msgType, ConnectType.ADB));
                    }
                    break;
                case Message.SetUiLanguage:
                    {
                        // The same type with no text is the pen's low battery warning.
                        JToken text = JObject.Parse(content).GetValue("text");
                        // A missing text, an empty string or a JSON null all count as the low
                        // battery warning.
                        if (text != null && !string.IsNullOrEmpty(text.ToString()))
                        {
                            DeviceContent info = JsonConvert.DeserializeObject<DeviceContent>(content);
                            DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(info.text, Message.SetUiLanguage, ConnectType.ADB));
                        }
                        else
                        {
                            BatteryLow?.Invoke(null, EventArgs.Empty);
                        }
                    }
                    break;
                case Message.HomeKey:
                    // The code 101 is fixed, whatever the body holds.
                    ButtonPressed?.Invoke(null, new ButtonEventArgs(101));
                    break;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Undefined message content: " + content);
                    break;
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog(nameof(UsbTcpClientManager), level, log);
        }
    }
}
