/*
 * Keeps one WebSocket connection to a relay server, sends JSON requests for a pen through it and
 * turns the replies into static events. Connect builds the socket with TLS settings and handlers,
 * and opening it starts a dispatcher heartbeat. Every request goes through SendRequest, which
 * waits on the two pacing flags, numbers the packet from sessionId and sends it.
 * WsClient_OnMessage clears the server flag and dispatches by command, handing pen traffic to
 * DoMessageRespond and DoServerResponseContent. Close unhooks the socket and resets all state, so
 * Connect can start over.
 */
using System;
using WebSocketSharp;
using System.Threading.Tasks;
using System.Security.Authentication;
using Newtonsoft.Json;
using System.Net;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;

namespace WpsGoWifi
{
    /// <summary>
    /// Single shared relay connection. Two flags pace all traffic: isWaitForServer is set by every
    /// request and cleared by any incoming message, and isWaitForPen is set only for Message
    /// commands and cleared when the pen replies or reports an error, or has not answered within
    /// PEN_WAIT_S.
    /// </summary>
    static class WpsWifiClient
    {
        #region Fields and Properties
        /// <summary>
        /// Read from settings on each access, so Connect picks up the current value each time it
        /// builds a socket.
        /// </summary>
        private static string SERVER_URL => Properties.Settings.Default.RelayUrl;
        private const int HEARTBEAT_INTERVAL_S = 10;        // sec
        private const int WAIT_MS = 100;                    // ms
        private const int PEN_WAIT_S = 10;                  // sec: a pen reply not come by then is given up
        /// <summary>
        /// Null before the first Connect and after Close; SendRequest treats null as not connected.
        /// </summary>
        private static WebSocket wsClient;
        /// <summary>
        /// Set only in WsClient_OnOpen; cleared by OnError, OnClose, a failed Connect and Close.
        /// </summary>
        private static bool isConnected = false;
        /// <summary>
        /// Set by any pen reply in DoMessageRespond; cleared by UnBind, a Disconnected response
        /// code, OnError and Close. OnClose leaves it alone, which IsPenConnected covers by also
        /// requiring isConnected.
        /// </summary>
        private static bool isPenConnected = false;
        private static bool isWaitForServer = false;
        private static bool isWaitForPen = false;       // wait for respond to the last command
        /// <summary>
        /// Local time at which isWaitForPen was last set; ReleaseStalePenWait measures PEN_WAIT_S
        /// from here.
        /// </summary>
        private static DateTime waitForPenSince;
        /// <summary>
        /// Reset to 100 by Connect and incremented before each send, so the first request on a
        /// connection carries 101.
        /// </summary>
        private static int sessionId;
        /// <summary>
        /// Makes heartbeat ticks alternate between a plain heartbeat and a battery request while a
        /// pen is connected.
        /// </summary>
        private static bool isHeartbeatBattery = false;
        private static DispatcherTimer heartBeatTimer = null;
        /// <summary>
        /// Last Message packet sent. It is used only to log a failed command and to name the
        /// command in PenDisconnected, and it is nulled by Connect and Close.
        /// </summary>
        private static Packet lastCommand;
        #endregion
      
        #region Event Handlers        
        /// <summary>
        /// Raised with null arguments on socket error or close, and with the server's MessageArgs
        /// on a Disconnect command.
        /// </summary>
        public static event EventHandler<MessageArgs> ServerDisconnected = null;

        public static event EventHandler<ScanEventArgs> PenScan = null;
        public static event EventHandler<DeviceInfoEventArgs> DeviceInfo = null;

        public static event EventHandler<ServerResponseContent> Registered = null;
        public static event EventHandler<BindContent> Binded = null;
        public static event EventHandler BatteryLow = null;
        public static event EventHandler<ButtonEventArgs> ButtonPressed = null;

        public static event EventHandler<PenErrorEventArgs> PenDisconnected = null;
        #endregion

        #region Properties
        public static bool IsConnected
        {
            get { return isConnected; }
        }
        
        public static bool IsPenConnected
        {
            // OnClose clears only isConnected, so the AND keeps a stale pen flag from showing as
            // connected.
            get { return isPenConnected && isConnected; }
        }

        public static string LastModel { get; private set; }
        public static string LastFwVersion { get; private set; }
        public static string LastSN { get; private set; }
        public static int LastBattery { get; private set; }
        public static string Uid { get; set; }
        public static string PenId { get; set; }
        public static string PenIdWithRegion
        {
            // The prefix is chosen by IsChina. For example, PenId "ABC" gives "36636ABC" when
            // IsChina is false and "36836ABC" when it is true.
            get
            {
                if (IsChina)
                {
                    return "368" + "36" + PenId;
                }
                else
                {
                    return "366" + "36" + PenId;
                }
            }
        }
        public static bool IsChina { get; set; }
        #endregion

        #region Function
        /// <summary>
        /// Reads the UI culture at call time and matches only the exact name zh-CN, so zh-TW gives
        /// false. A culture change made later has no effect until this is called again.
        /// </summary>
        public static void InitRegionCode()
        {
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN")
            {
                IsChina = true;
            }
            else
            {
                IsChina = false;
            }
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "InitRegionCode() IsChina=" + IsChina);
        }

        public static bool Connect()
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()...");
            // An existing connection is kept as is; none of the reset below happens.
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }

            // Clears what a previous connection left, so an old pending server wait cannot hold
            // the first request.
            sessionId = 100;
            isWaitForServer = false;
            lastCommand = null;

            try
            {
                // The ORs add TLS 1.0, 1.1 and 1.2 to the process-wide ServicePointManager setting
                // without removing anything already enabled. The socket's own SslConfiguration
                // below governs the wss handshake itself.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls;
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

                wsClient = new WebSocket(SERVER_URL);
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls11;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls12;
                wsClient.WaitTime = new TimeSpan(0, 0, 0, 10);

                // Handlers are attached before Connect so the open event is not missed.
                wsClient.OnMessage += WsClient_OnMessage;
                wsClient.OnOpen += WsClient_OnOpen;
                wsClient.OnClose += WsClient_OnClose;
                wsClient.OnError += WsClient_OnError;

                wsClient.Connect();

                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()... done.");
                // True only means the setup raised no exception; the connected state itself is set
                // by WsClient_OnOpen.
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Connect error: " + e);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Connect() error: " + e);
                isConnected = false;
                isPenConnected = false;
                isWaitForServer = false;
                return false;
            }
        }
        
        private static void WsClient_OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("WsClient_OnError() " + e.Message);
            WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnError() error: " + e.Message);
            // All three flags drop, so a blocked SendRequest loop can leave its wait, then fails
            // on its alive check.
            isWaitForServer = false;
            isConnected = false;
            isPenConnected = false;            
            ServerDisconnected?.Invoke(null, null);
        }

        private static void WsClient_OnClose(object sender, CloseEventArgs e)
        {
            Console.WriteLine("Websocket closed");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket closed, code=" + e.Code + " reason=" + e.Reason);
            isWaitForServer = false;
            isConnected = false;
            ServerDisconnected?.Invoke(null, null);
         }

        /// <summary>
        /// A reconnect comes through here again, and StartHeartbeat replaces the previous timer.
        /// </summary>
        private static void WsClient_OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Websocket opened");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket opened");
            isConnected = true;
            StartHeartbeat();
        }
        
        private static void WsClient_OnMessage(object sender, MessageEventArgs e)
        {
            // Cleared before parsing, so even a message that fails to parse frees the next
            // request.
            isWaitForServer = false;
            try
            {
                MessageArgs response = JsonConvert.DeserializeObject<MessageArgs>(e.Data);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WsClient_OnMessage() got respond #" + response.sessionId + " cmd=" + response.cmd);
                switch (response.cmd)
                {
                    case Command.Register:
                        // A mismatched session id is only printed; the reply is still parsed and
                        // delivered.
                        if (response.sessionId != sessionId)
                        {
                            Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                        }
                        // body.content is itself a JSON string, parsed a second time into the type
                        // for this command.
                        ServerResponseContent registerResponse = JsonConvert.DeserializeObject<ServerResponseContent>(response.body.content);
                        Registered?.Invoke(null, registerResponse);
                        break;
                    case Command.Bind:
                        if (response.sessionId != sessionId)
                        {
                            Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                        }
                        BindContent bindResponse = JsonConvert.DeserializeObject<BindContent>(response.body.content);
                        Binded?.Invoke(null, bindResponse);
                        break;
                    // Only the session id is checked; no event is raised for this reply.
                    case Command.GetConnectedClient:
                        if (response.sessionId != sessionId)
                        {
                            Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                        }
                        break;
                    case Command.Message:
                        DoMessageRespond(response);
                        break;
                    case Command.Heatbeat:
                        Console.WriteLine("Heartbeat server message.");
                        break;
                    case Command.UnBind:
                        {
                            BindContent content = JsonConvert.DeserializeObject<BindContent>(response.body.content);
                            isPenConnected = false;
                            // The relay reports the pen unbound, and its code is passed on to
                            // PenDisconnected.
                            PenDisconnected?.Invoke(null, new PenErrorEventArgs(Command.UnBind, content.code, ConnectType.WebSocket));
                        };
                        break;
                    case Command.Disconnect:
                        ServerDisconnected?.Invoke(null, response);
                        // The handlers are still attached here, so this close also reaches
                        // WsClient_OnClose, which raises ServerDisconnected again with null
                        // arguments.
                        wsClient.Close(CloseStatusCode.Normal);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                // Errors are logged together with the raw message and not rethrown, so the socket
                // keeps receiving.
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnMessage() error: " + exc);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnMessage() message: " + e.Data);
            }
        }
        
        /// <summary>
        /// Returns true only for Success. On any other code it prints the failed command and
        /// returns false, and on Disconnected it also clears both pen flags and raises
        /// PenDisconnected with the command of lastCommand.
        /// </summary>
        private static bool DoServerResponseContent(string content)
        {
            var serverResponseContent = JsonConvert.DeserializeObject<ServerResponseContent>(content);
            if (serverResponseContent.code == ResponseCode.Success)
            {
                return true;
            }
            // show error
            Console.WriteLine("Check last commend fail! code=" + serverResponseContent.code);
            string lastCommandCmd = JsonConvert.SerializeObject(lastCommand);
            Console.WriteLine("Last command= " + lastCommandCmd);
            // Printed as it came: a failure may carry no data, or data that is not an object.
            Console.WriteLine("Last data= " + serverResponseContent.data);
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoServerResponseContent() code=" + serverResponseContent.code);
            if (serverResponseContent.code == ResponseCode.Disconnected)
            {
                isPenConnected = false;
                isWaitForPen = false;
                PenDisconnected?.Invoke(null, new PenErrorEventArgs(lastCommand.cmd, serverResponseContent.code, ConnectType.WebSocket));
            }
            return false;
        }

        private static void DoMessageRespond(MessageArgs response)
        {
            // Parsed once only to read msgType; each case below parses the same string again into
            // its own type.
            Content messageContent = JsonConvert.DeserializeObject<Content>(response.body.content);
            // msgType None marks a relay status reply instead of pen data. On success the pen wait
            // stays set, because the pen's own answer is still to come; on failure no answer will
            // come, so the wait is dropped.
            if (messageContent.msgType == Message.None)
            {
                if (DoServerResponseContent(response.body.content))
                    return;
                isWaitForPen = false;
                return;
            }
            else
            {
                // Any other msgType is an answer from the pen itself, which also proves the pen is
                // connected.
                isWaitForPen = false;
                isPenConnected = true;
            }

            switch (messageContent.msgType)
            {
                case Message.ScanResult:
                    {
                        ScanContent content = JsonConvert.DeserializeObject<ScanContent>(response.body.content);
                        string scanResult = Utility.AppendLatinWhitespace(content.text.scanBody);
                        PenScan?.Invoke(null, new ScanEventArgs(scanResult));
                    }
                    break;
                case Message.DeviceInfo:
                    {
                        DeviceContent content = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        LastModel = content.text.devModel;
                        LastFwVersion = Utility.ComposeFwVersion(content.text.firmwareVer, content.text.appVer);
                        LastSN = content.text.devId;    // SN
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(content.text, messageContent.msgType, ConnectType.WebSocket));
                    }
                    break;
                case Message.Battery:
                    {
                        DeviceContent content = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        LastBattery = content.text.electric;
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(content.text, messageContent.msgType, ConnectType.WebSocket));
                    }
                    break;
                case Message.SetLanguage:               // sent by program
                case Message.SetDirection:              // sent by program
                case Message.SetAutoShutdown:
                case Message.SetAutoSleep:
                    {
                        DeviceContent content = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(content.text, messageContent.msgType, ConnectType.WebSocket));
                    }
                    break;
                // Parsed as a JObject first, because a missing, empty or JSON-null text field
                // arrives here instead of device data.
                case Message.SetUiLanguage:             // sent by pen
                    {
                        JObject o = JObject.Parse(response.body.content);
                        JToken textToken = o.GetValue("text");
                        if (textToken != null && !string.IsNullOrEmpty(textToken.ToString()))
                        {
                            // normal
                            DeviceContent content = o.ToObject<DeviceContent>();
                            DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(content.text, messageContent.msgType, ConnectType.WebSocket));
                        }
                        else
                        {
                            // low battery message, text=null
                            BatteryLow?.Invoke(null, EventArgs.Empty);
                        }
                    }
                    break;
                case Message.HomeKey:
                    ButtonPressed?.Invoke(null, new ButtonEventArgs(101));
                    break;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoMessageRespond() undefined message content! " + response.body.content);
                    break;
            }
        }
        
        public static async Task<bool> SendRequest(Packet packet)
        {
            if (wsClient == null || !wsClient.IsAlive)        // keep-alive prevent disconnected
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendRequest tcpClient is disconnected!");
                return false;
            }
            
            // Polls every WAIT_MS (100 ms). The flags are cleared by incoming messages, OnError,
            // OnClose (server flag only), Close, RequestRegister/RequestBind (pen flag) and a pen
            // that has not answered within PEN_WAIT_S.
            ReleaseStalePenWait();
            // Example: a Message packet sent at time t with no pen reply keeps the next caller
            // polling until the first check at t + 10 s or later.
            while (isWaitForServer || isWaitForPen)      // avoid too fast send continiously
            {
                Console.WriteLine("wait... isWaitForServer=" + isWaitForServer + ", isWaitForPen=" + isWaitForPen);
                await Task.Delay(WAIT_MS);
                ReleaseStalePenWait();
            }
            // No await lies between the loop's last check and these sets, so two callers on one
            // thread cannot both pass the loop.
            isWaitForServer = true;
            // Only packets with cmd Message wait for the pen and are remembered in lastCommand;
            // all others wait only for the server.
            if (packet.cmd == Command.Message)
            {
                isWaitForPen = true;
                waitForPenSince = DateTime.Now;
                lastCommand = packet;
            }
            
            // Keeps the increment from overflowing: at int.MaxValue the id goes to 0, and the next
            // line makes it 1.
            if (sessionId >= int.MaxValue)
            {
                sessionId = 0;
            }
            sessionId++;
            packet.sessionId = sessionId;
            
            // Null properties are left out of the JSON, so optional packet fields are not sent at
            // all.
            string command = JsonConvert.SerializeObject(packet, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, string.Format("Sending request #{0} {1}", sessionId, packet.cmd));

            try
            {
                wsClient.Send(command);
                return true;
            }
            catch (Exception exc)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Websocket send error: " + exc.Message);
                // Nothing was sent, so no reply will free the flags taken above.
                isWaitForServer = false;
                isWaitForPen = false;
                return false;
            }
        }

        /// <summary>
        /// A pen that got a message but never answers would otherwise hold every later request
        /// and the heartbeat.
        /// </summary>
        private static void ReleaseStalePenWait()
        {
            // Checked on each 100 ms poll in SendRequest and on each heartbeat tick, so the
            // release comes at the first check 10 s or more after the send.
            if (isWaitForPen && (DateTime.Now - waitForPenSince).TotalSeconds >= PEN_WAIT_S)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "No reply from the pen in " + PEN_WAIT_S + " s, sending on.");
                isWaitForPen = false;
            }
        }

        private static void StartHeartbeat()
        {
            // Stopping the old timer before replacing it keeps a reconnect from leaving two timers
            // ticking.
            heartBeatTimer?.Stop();
            heartBeatTimer = new DispatcherTimer();
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);
            heartBeatTimer.Tick += HeartBeatTimer_Tick;
            heartBeatTimer.Start();
        }

        /// <summary>
        /// With a pen connected, ticks ten seconds apart send heartbeat, battery, heartbeat,
        /// battery and so on, so the battery is asked every 20 s. Without a pen, only heartbeats go
        /// out.
        /// </summary>
        private static void HeartBeatTimer_Tick(object sender, EventArgs e)     // heart beat timer
        {
            if (!isConnected)                      // must connected
            {
                return;
            }
            ReleaseStalePenWait();
            // Because the flags were just checked, the SendRequest calls below do not sit in the
            // wait loop.
            if (isWaitForServer || isWaitForPen)   // must not waiting any respond from server/pen
            {
                return;
            }
            if (isHeartbeatBattery)
            {
                SendRequest(Packet.CreateBatteryPacket(Uid, PenIdWithRegion));
                isHeartbeatBattery = false;
            }
            else
            {
                SendRequest(Packet.CreateHeartbeatPacket());
                if (isPenConnected)
                {
                    isHeartbeatBattery = true;
                }
            }
        }

        public static void StopHeartbeat()
        {
            // The timer is kept, so ResumeHeartBeat can restart it.
            heartBeatTimer?.Stop();
        }

        public static void ResumeHeartBeat()
        {
            // isConnected is set only by WsClient_OnOpen, which also created the timer, so the
            // timer exists when this holds.
            if (isConnected)
            {
                heartBeatTimer.Start();
            }
        }

        public static void Close(bool isAsync = false)
        {
            try
            {
                if (wsClient != null)
                {
                    // Handlers are removed before closing, so a close started here raises no
                    // ServerDisconnected through WsClient_OnClose.
                    wsClient.OnMessage -= WsClient_OnMessage;
                    wsClient.OnOpen -= WsClient_OnOpen;
                    wsClient.OnClose -= WsClient_OnClose;
                    wsClient.OnError -= WsClient_OnError;
                    if (isAsync)
                    {
                        // CloseAsync returns without waiting for the close handshake; Close waits
                        // for it.
                        wsClient.CloseAsync(CloseStatusCode.Away);
                    }
                    else
                    {
                        wsClient.Close(CloseStatusCode.Away);
                    }
                    wsClient = null;
                }
                // All flags are reset even when no socket existed, leaving the class ready for a
                // new Connect.
                isConnected = false;
                isPenConnected = false;
                isWaitForPen = false;
                isWaitForServer = false;
                lastCommand = null;
                StopHeartbeat();                
            }
            catch (Exception e)
            {
                // Errors while closing are only printed, so callers can call Close without
                // handling them.
                Console.WriteLine(e);
            }
        }

        public static async Task<bool> RequestRegister()
        {
            // A pending pen wait is dropped first, so register is not held up by an unanswered
            // pen; the server wait still applies.
            isWaitForPen = false;
            return await WpsWifiClient.SendRequest(Packet.CreateRegisterPacket(Uid));
        }

        public static async Task<bool> RequestBind()
        {
            // As with register, an unanswered pen reply cannot hold up the bind request.
            isWaitForPen = false;
            return await WpsWifiClient.SendRequest(Packet.CreateBindPacket(Uid, PenIdWithRegion));
        }

        public static async Task<bool> RequestDeviceInfo()
        {
            // These two check isConnected first; the other requests rely only on the alive check
            // in SendRequest.
            if (!isConnected)
                return false;
            return await WpsWifiClient.SendRequest(Packet.CreateDeviceInfoPacket(Uid, PenIdWithRegion));
        }

        public static async Task<bool> RequestBattery()
        {
            if (!isConnected)
                return false;
            return await WpsWifiClient.SendRequest(Packet.CreateBatteryPacket(Uid, PenIdWithRegion));
        }
        
        public static async Task<bool> RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            // somehow vertical mode for LATIN has a bug related to big glyph "}"
            int ocrId = Languages.LanguageCodeToOcrId(currentLanguage, false);
            return await WpsWifiClient.SendRequest(Packet.CreateScanLanguagePacket(Uid, PenIdWithRegion, ocrId));
        }

        public static async Task<bool> RequestSetUiLanguage(int langId)
        {
            return await WpsWifiClient.SendRequest(Packet.CreateUiLanguagePacket(Uid, PenIdWithRegion, langId));
        }

        public static async Task<bool> RequestSetDirection(bool isRightHand)
        {
            return await WpsWifiClient.SendRequest(Packet.CreateDirectionPacket(Uid, PenIdWithRegion, isRightHand));
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            // Each line is tagged with the class name as its source.
            WpsGoWifi.Logger.WriteLog(nameof(WpsWifiClient), level, log);
        }
        #endregion
    }
}
