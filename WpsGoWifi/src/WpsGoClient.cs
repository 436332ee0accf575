/*
 * Keeps one WebSocket link to a hub server and turns it into static events about a pen. Connect
 * builds the socket, and WsClient_OnOpen marks it open and starts a heartbeat timer. The Request
 * methods build packets and pass them to SendRequest, which waits while isWaitForServer or
 * isWaitForPen is set, then sets them and sends. WsClient_OnMessage clears the server flag and
 * sends replies to SENDDATA on to DoServerResponse and server broadcasts on to DoDeviceResponse;
 * pen data goes on to ParseWpsGoReturnData and comes out as events. All state is static and shared
 * by these paths, and connectionId is known only after a CONNECT_RETURN reply, which every later
 * SENDDATA packet depends on.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Windows.Threading;
using WebSocketSharp;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;

namespace WpsGoWifi
{
    class WpsGoClient
    {
        /// <summary>
        /// Read from application settings on every access, so a changed HubUrl is used at the next
        /// Connect, which passes it to the WebSocket constructor.
        /// </summary>
        private static string SERVER_URL => Properties.Settings.Default.HubUrl;
        /// <summary>
        /// Seconds between heartbeat timer ticks; a tick that finds a reply still pending sends
        /// nothing, so the real gap between heartbeats can be longer.
        /// </summary>
        private const int HEARTBEAT_INTERVAL_S = 20;
        /// <summary>
        /// Step, in milliseconds, of SendRequest's polling loop while a reply is still pending.
        /// </summary>
        private const int WAIT_MS = 100;

        /// <summary>
        /// Set by SendRequest for every SENDDATA packet. Cleared by a reply in DoServerResponse
        /// (except a delivered APP_SEND_TO_DEVICE), by any broadcast, by Close, by RequestConnect
        /// and RequestPair, and by a failed send. While it is set, SendRequest waits and heartbeat
        /// ticks do nothing.
        /// </summary>
        private static bool isWaitForPen = false;

        private static WebSocket wsClient;
        /// <summary>
        /// Id from the server's CONNECT_RETURN reply; empty before that and again after Connect or
        /// a socket close. Every SENDDATA packet carries it, and broadcasts whose ConnectionID
        /// differs are dropped.
        /// </summary>
        private static string connectionId = "";
        private static bool isConnected = false;
        private static bool isPenConnected = false;
        /// <summary>
        /// Set by SendRequest for every packet and cleared by any incoming message, socket error,
        /// socket close or failed send, so a new request waits until the server has answered the
        /// previous one.
        /// </summary>
        private static bool isWaitForServer = false;

        private static DispatcherTimer heartBeatTimer;

        /// <summary>
        /// Alternates heartbeat content: after a long-polling heartbeat sent while the pen is
        /// connected, the next tick asks for the battery instead and then switches back.
        /// </summary>
        private static bool isHeartbeatBattery = false;

        private static WpsGoCommand lastCommand = WpsGoCommand.CONNECT;


        /// <summary>
        /// Every event is raised with a null sender; ServerDisconnected also passes null args, so
        /// its handlers must not read the args.
        /// </summary>
        public static event EventHandler<MessageArgs> ServerDisconnected;
        public static event EventHandler<ScanEventArgs> PenScan;
        public static event EventHandler<WpsGoDeviceInfo> DeviceInfo;
        public static event EventHandler ServerConnected;
        public static event EventHandler Paired;
        public static event EventHandler<BatteryEventArgs> Battery;
        public static event EventHandler<ButtonEventArgs> ButtonPressed;
        public static event EventHandler<BoolEventArgs> HandDirectionSet;
        public static event EventHandler<BoolEventArgs> PointerPressed;
        public static event EventHandler PenDisconnected;
        public static event EventHandler<LanguageSetEventArgs> LanguageSet;

        public static bool IsConnected => isConnected;
        /// <summary>
        /// Also checks isConnected because WsClient_OnClose clears only isConnected and leaves
        /// isPenConnected as it was.
        /// </summary>
        public static bool IsPenConnected => isPenConnected && isConnected;
        
        public static string LastModel { get; private set; } = null;
        public static string LastFwVersion { get; private set; } = null;
        /// <summary>
        /// Stays 0 until a battery value arrives, and is also set to 0 when the reported value does
        /// not parse as an integer.
        /// </summary>
        public static int LastBattery { get; private set; }

        public static string Uid { get; set; }
        public static string PenId { get; set; }

        /// <summary>
        /// Returns true once the library's Connect call returns without throwing. isConnected
        /// itself is set only by WsClient_OnOpen or a CONNECT_RETURN reply. A call while already
        /// connected returns true without building a new socket.
        /// </summary>
        public static bool Connect()
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()...");
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }

            // Resets per-session state so that flags from an earlier socket cannot keep
            // SendRequest waiting on the new one.
            connectionId = "";
            isWaitForServer = false;
            lastCommand = WpsGoCommand.CONNECT;
            try
            {
                // ORs TLS 1.0, 1.1 and 1.2 into the process-wide setting, keeping any protocols
                // that are already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                wsClient = new WebSocket(SERVER_URL);

                // Same protocols for this socket's own SSL configuration, which is used when the
                // hub URL is a wss address.
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls11;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls12;

                // Ten seconds for the library's wait time.
                wsClient.WaitTime = new TimeSpan(0, 0, 0, 10);
                // Handlers are attached before Connect so the open event is not missed; Close
                // detaches these same four before closing.
                wsClient.OnMessage += WsClient_OnMessage;
                wsClient.OnOpen += WsClient_OnOpen;
                wsClient.OnClose += WsClient_OnClose;
                wsClient.OnError += WsClient_OnError;
                wsClient.Connect();
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()... done.");
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Connect error: " + e);
                WriteLog(LOG_LEVEL.LL_FORCE, "Connect() error: " + e);
                isConnected = false;
                isPenConnected = false;
                isWaitForServer = false;
                return false;
            }
        }

        /// <summary>
        /// Treats any socket error as a lost link: clears all three flags so SendRequest stops
        /// waiting, then raises ServerDisconnected. Unlike WsClient_OnClose, it leaves connectionId
        /// as it is.
        /// </summary>
        private static void WsClient_OnError(object sender, ErrorEventArgs e)
        {
            System.Console.WriteLine("WsClient_OnError() " + e.Message);
            WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnError() error: " + e.Message);
            isWaitForServer = false;
            isConnected = false;
            isPenConnected = false;
            ServerDisconnected?.Invoke(null, null);
        }

        /// <summary>
        /// Clears the wait and connection flags and the id but not isPenConnected; IsPenConnected
        /// still reads false through its isConnected check. The heartbeat timer keeps running, and
        /// its ticks return early while isConnected is false.
        /// </summary>
        private static void WsClient_OnClose(object sender, CloseEventArgs e)
        {
            System.Console.WriteLine("Websocket closed");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket closed, code=" + e.Code + " reason=" + e.Reason);
            isWaitForServer = false;
            isConnected = false;
            connectionId = "";
            ServerDisconnected?.Invoke(null, null);
        }

        /// <summary>
        /// StartHeartbeat stops and replaces any earlier timer, so opening the socket again does
        /// not leave two timers ticking.
        /// </summary>
        private static void WsClient_OnOpen(object sender, EventArgs e)
        {
            System.Console.WriteLine("Websocket opened");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket opened");
            isConnected = true;
            StartHeartbeat();
        }

        /// <summary>
        /// Each message is first parsed as a WpsGoPacket only to read Command. For SENDDATA_RETURN
        /// and SVR_BOARDCAST the same raw text is parsed again as a DeviceResponse, which has the
        /// request, code, device id and data fields.
        /// </summary>
        private static void WsClient_OnMessage(object sender, MessageEventArgs e)
        {
            // Cleared before parsing, so a reply that fails to parse still lets the next request
            // go out.
            isWaitForServer = false;
            try
            {
                WpsGoPacket packet = JsonConvert.DeserializeObject<WpsGoPacket>(e.Data);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WsClient_OnMessage() got respond ClientType=" + packet.ClientType + " Command=" + packet.Command);
                switch(packet.Command)
                {
                    case WpsGoCommand.CONNECT_RETURN:

                        // The reply's Data holds the id, and ToString gives its text; later
                        // packets carry this id and broadcasts are matched against it.
                        connectionId = packet.Data.ToString();
                        isConnected = true;
                        ServerConnected?.Invoke(null, EventArgs.Empty);
                        break;
                    case WpsGoCommand.SENDDATA_RETURN:
                        DeviceResponse response = JsonConvert.DeserializeObject<DeviceResponse>(e.Data);
                        DoServerResponse(response);
                        break;
                    case WpsGoCommand.SVR_BOARDCAST:
                        DeviceResponse broadcast = JsonConvert.DeserializeObject<DeviceResponse>(e.Data);
                        DoDeviceResponse(broadcast);
                        break;
                    default:
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "OnMessage unhandled command=" + packet.Command);
                        break;
                }
            }
            catch (Exception exception)
            {
                WriteLog(LOG_LEVEL.LL_FORCE, "WsClient_OnMessage() error: " + exception);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnMessage() message: " + e.Data);
            }

        }
        /// <summary>
        /// Handles the server's reply to a SENDDATA. Only a delivered APP_SEND_TO_DEVICE keeps
        /// the pen slot that SendRequest took, because the pen answers later in a broadcast; a
        /// broadcast that came before this reply has freed it already. Every other reply frees
        /// the pen slot.
        /// </summary>
        private static void DoServerResponse(DeviceResponse response)
        {
            if (response.Request != RequestType.APP_SEND_TO_DEVICE || response.Code != DeviceReturnCode.OK)
                isWaitForPen = false;
            switch (response.Request)
            {
                case RequestType.APP_FIND:
                    if (response.Code == DeviceReturnCode.OK)
                    {
                        // A different device id is only logged; the pen is still marked connected
                        // and Paired is raised.
                        if (response.DeviceId != PenId)
                        {
                            WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_FIND with wrong pen id: " + response.DeviceId);
                        }
                        isPenConnected = true;
                        Paired?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_FIND failed, code=" + response.Code);
                        isPenConnected = false;
                        PenDisconnected?.Invoke(null, EventArgs.Empty);
                    }
                    break;
                case RequestType.APP_PAIR:
                    if (response.Code == DeviceReturnCode.OK)
                    {
                        isPenConnected = true;
                        Paired?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_PAIR failed, code=" + response.Code);
                        isPenConnected = false;
                        PenDisconnected?.Invoke(null, EventArgs.Empty);
                    }
                    break;
                case RequestType.APP_UNPAIR:
                case RequestType.DEVICE_UNPAIR:
                    // DEVICE_NOT_FOUND also counts as a finished unpair. Whatever the code, the
                    // pen is marked disconnected afterwards.
                    if (response.Code == DeviceReturnCode.OK || response.Code == DeviceReturnCode.DEVICE_NOT_FOUND)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "APP_UNPAIR code=" + response.Code);
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_PAIR failed, code=" + response.Code);
                    }
                    isPenConnected = false;
                    PenDisconnected?.Invoke(null, EventArgs.Empty);
                    break;
                // Reply to the heartbeat packet; a failed long poll is taken to mean the pen is
                // gone.
                case RequestType.APP_LONG_POOLING:
                    if (response.Code == DeviceReturnCode.OK)
                    {
                        System.Console.WriteLine("Heartbeat server message.");
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "APP_LONG_POOLING success.");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_LONG_POOLING failed, code=" + response.Code);
                        isPenConnected = false;
                        PenDisconnected?.Invoke(null, EventArgs.Empty);
                    }
                    break;
                case RequestType.APP_SEND_TO_DEVICE:
                    if (response.Code == DeviceReturnCode.OK)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "APP_SEND_TO_DEVICE success.");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "APP_SEND_TO_DEVICE failed, code=" + response.Code);
                        // This raises PenDisconnected but leaves isPenConnected set; the pen slot
                        // was freed above.
                        PenDisconnected?.Invoke(null, EventArgs.Empty);
                    }
                    break;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoServerResponse() unhandled request=" + response.Request + ", code =" + response.Code);
                    break;
            }

        }

        /// <summary>
        /// Handles a server broadcast about the pen. A broadcast for another connection id is
        /// dropped, but it still frees the pen slot, so it also lets the next request go out.
        /// </summary>
        private static void DoDeviceResponse(DeviceResponse response)
        {
            if (response.ConnectionID != connectionId)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoDeviceResponse connection id not match: " + response.ConnectionID);
                isWaitForPen = false;
                return;
            }

            isWaitForPen = false;
            // A matching broadcast first marks the pen connected; only the unpair and disconnect
            // codes below set it back to false, and an unhandled code leaves it true.
            isPenConnected = true;
            switch (response.Code)
            {
                case DeviceReturnCode.APP_UNPAIRED:
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Broadcast resopnse code=" + response.Code);
                    isPenConnected = false;
                    PenDisconnected?.Invoke(null, EventArgs.Empty);
                    break;
                case DeviceReturnCode.DEVICE_CONNECTED:
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Broadcast resopnse code=" + response.Code);
                    isPenConnected = true;
                    Paired?.Invoke(null, EventArgs.Empty);
                    break;
                case DeviceReturnCode.DEVICE_DISCONNECTED:
                case DeviceReturnCode.DEVICE_UNPAIRED:
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Broadcast resopnse code=" + response.Code);
                    isPenConnected = false;
                    PenDisconnected?.Invoke(null, EventArgs.Empty);
                    break;
                case DeviceReturnCode.APP_DATA_FROM_DEVICE:
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Broadcast resopnse code=" + response.Code);
                    // Data carries a second JSON document, a DeviceReturnData, that holds the
                    // pen's reply.
                    ParseWpsGoReturnData(response.Data);
                    break;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoDeviceResponse() unhandled request=" + response.Request + ", code =" + response.Code);
                    break;
            }
        }
        /// <summary>
        /// Dispatches on the pen's reply type. Value is turned back into text with ToString; device
        /// info text is parsed again as JSON, and the numeric types use TryParse, so text that is
        /// not an integer is taken as 0.
        /// </summary>
        private static void ParseWpsGoReturnData(string data)
        {
            DeviceReturnData rawData = JsonConvert.DeserializeObject<DeviceReturnData>(data);
            string strValue = rawData.Value.ToString();
            switch (rawData.Type)
            {
                case PenRequestType.GetDeviceInfo:
                    WpsGoDeviceInfo deviceInfo = JsonConvert.DeserializeObject<WpsGoDeviceInfo>(strValue);
                    LastModel = deviceInfo.DeviceModel;
                    LastFwVersion = deviceInfo.FirmwareVer;
                    DeviceInfo?.Invoke(null, deviceInfo);
                    break;
                case PenRequestType.Scan:
                    // append space when needed
                    string newStrValue = Utility.AppendLatinWhitespace(strValue);
                    PenScan?.Invoke(null, new ScanEventArgs(newStrValue));
                    break;
                case PenRequestType.GetBattery:
                    int batteryValue;
                    // The result of TryParse is ignored, so a value that does not parse is stored
                    // as 0 in LastBattery and sent out as 0.
                    Int32.TryParse(strValue, out batteryValue);
                    LastBattery = batteryValue;
                    System.Console.WriteLine("ParseWpsGoReturnData() battery=" + batteryValue);
                    Battery?.Invoke(null, new BatteryEventArgs(batteryValue));
                    break;
                case PenRequestType.SetLanguage:
                    int languageValue;
                    Int32.TryParse(strValue, out languageValue);
                    LanguageSet?.Invoke(null, new LanguageSetEventArgs(languageValue));
                    break;
                case PenRequestType.SetHandDirection:
                    int directionValue;
                    Int32.TryParse(strValue, out directionValue);
                    // 0 means right hand, the same mapping CreateSetHandPacket uses: 1 gives
                    // false, and text that does not parse becomes 0 and so reads as right hand.
                    bool isRight = directionValue == 0;
                    HandDirectionSet?.Invoke(null, new BoolEventArgs(isRight));
                    break;
                case PenRequestType.ButtonPressed:
                    int buttonValue;
                    Int32.TryParse(strValue, out buttonValue);
                    ButtonPressed?.Invoke(null, new ButtonEventArgs(buttonValue));
                    break;
                case PenRequestType.PointerPressed:
                    int pointerValue;
                    Int32.TryParse(strValue, out pointerValue);
                    // Only 1 counts as pressed; 0, any other number, or text that does not parse
                    // gives false.
                    bool isPressed = pointerValue == 1;
                    PointerPressed?.Invoke(null, new BoolEventArgs(isPressed));
                    break;
                default:
                    System.Console.WriteLine("Unhandled broadcast type=" + rawData.Type);
                    break;
            }
        }



        /// <summary>
        /// Returns false at once if there is no live socket. Otherwise it polls every WAIT_MS until
        /// neither a server reply nor a pen reply is pending, takes the server slot, and for
        /// SENDDATA also the pen slot, then sends the packet as JSON. The loop has no time limit.
        /// True means the text was handed to the socket; answers arrive later through the events.
        /// </summary>
        public static async Task<bool> SendRequest(WpsGoPacket packet)
        {
            if (wsClient == null || !wsClient.IsAlive)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendRequest tcpClient is disconnected!");
                return false;
            }

            while (isWaitForServer || isWaitForPen)
            {
                System.Console.WriteLine("wait... isWaitForServer=" + isWaitForServer + ", isWaitForPen=" + isWaitForPen);
                await Task.Delay(WAIT_MS);
            }

            isWaitForServer = true;
            if (packet.Command == WpsGoCommand.SENDDATA)
            {
                isWaitForPen = true;
                lastCommand = packet.Command;
            }
            // Leaves out null fields of the packet object. A nested ToPenRequest was already
            // turned into text in SendData with default settings, so a null Value still appears
            // inside that text.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            string packetString = JsonConvert.SerializeObject(packet, settings);
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, String.Format("Sending command {0}", packet.Command));
            try
            {
                wsClient.Send(packetString);

                return true;
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Websocket send error: " + e.Message);
                // Nothing was sent, so no reply will free the slots taken above.
                isWaitForServer = false;
                isWaitForPen = false;
                return false;
            }
        }

        /// <summary>
        /// Stops the previous timer before creating a new one, so only the newest timer's ticks
        /// reach HeartBeatTimer_Tick.
        /// </summary>
        private static void StartHeartbeat()
        {
            heartBeatTimer?.Stop();
            heartBeatTimer = new DispatcherTimer();
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);
            heartBeatTimer.Tick += HeartBeatTimer_Tick;
            heartBeatTimer.Start();
        }

        /// <summary>
        /// Sends at most one request per tick, and nothing while disconnected or while a reply is
        /// pending. With the pen connected, ticks alternate: for example, ticks at 20, 40 and 60
        /// seconds send a long poll, a battery request, then a long poll again. While the pen is
        /// not connected, only heartbeats go out.
        /// </summary>
        private static async void HeartBeatTimer_Tick(object sender, EventArgs e)
        {
            if (!isConnected)
            {
                return;
            }

            if (isWaitForServer || isWaitForPen)
            {
                return;
            }

            if (isHeartbeatBattery)
            {
                await SendRequest(WpsGoPacket.CreateBatteryPacket(connectionId, PenId));
                isHeartbeatBattery = false;
            }
            else
            {
                await SendRequest(WpsGoPacket.CreateHeartbeatPacket(connectionId, PenId));
                if (isPenConnected)
                {
                    isHeartbeatBattery = true;
                }
            }
        }

        public static void StopHeartbeat()
        {
            heartBeatTimer?.Stop();
        }
        /// <summary>
        /// Restarts the existing timer only while connected; heartBeatTimer exists only after
        /// StartHeartbeat has run once.
        /// </summary>
        public static void ResumeHeartBeat()
        {
            if (isConnected)
            {
                heartBeatTimer.Start();
            }
        }


        /// <summary>
        /// Detaches the handlers before closing, so this close does not run WsClient_OnClose or
        /// raise ServerDisconnected. It then resets every flag and stops the heartbeat. isAsync
        /// selects the library's non-blocking close. connectionId is cleared later, by the next
        /// Connect.
        /// </summary>
        public static void Close(bool isAsync = false)
        {
            try
            {
                if (wsClient != null)
                {
                    wsClient.OnMessage -= WsClient_OnMessage;
                    wsClient.OnOpen -= WsClient_OnOpen;
                    wsClient.OnClose -= WsClient_OnClose;
                    wsClient.OnError -= WsClient_OnError;
                    if (isAsync)
                    {
                        wsClient.CloseAsync(CloseStatusCode.Away);
                    }
                    else
                    {
                        wsClient.Close(CloseStatusCode.Away);
                    }

                    wsClient = null;
                }
                isConnected = false;
                isPenConnected = false;
                isWaitForPen = false;
                isWaitForServer = false;
                lastCommand = WpsGoCommand.CONNECT;
                StopHeartbeat();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }
        //Send Request
        public static async Task<bool> RequestConnect()
        {
            // Clears the pen slot first, so a pen reply still pending from earlier cannot hold
            // this packet in SendRequest's wait loop.
            isWaitForPen = false;
            return await SendRequest(WpsGoPacket.CreateConnectPacket());
        }
        public static async Task<bool> RequestPair()
        {
            // Same reset as in RequestConnect; the result arrives in DoServerResponse as an
            // APP_PAIR reply.
            isWaitForPen = false;
            return await SendRequest(WpsGoPacket.CreatePairPacket(connectionId, PenId));
        }

        public static async Task<bool> RequestDeviceInfo()
        {
            // Returns false without sending when the socket is not marked connected; the answer
            // comes later through the DeviceInfo event.
            if (!isConnected)
            {
                return false;
            }

            return await SendRequest(WpsGoPacket.CreateDeviceInfoPacket(connectionId, PenId));
        }
        public static async Task<bool> RequestBattery()
        {
            // The answer comes later through the Battery event and LastBattery, not through this
            // return value.
            if (!isConnected)
            {
                return false;
            }

            return await SendRequest(WpsGoPacket.CreateBatteryPacket(connectionId, PenId));
        }
        public static async Task<bool> RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            // Unlike RequestDeviceInfo and RequestBattery, this does not check isConnected;
            // SendRequest's live-socket check is the only gate.
            int languageId = Languages.LanguageCodeToOcrIdWpsGo(currentLanguage, isVertical);
            return await SendRequest(WpsGoPacket.CreateSetLanguagePacket(connectionId, PenId, languageId));
        }
        public static async Task<bool> RequestSetDirection(bool isRightHand)
        {
            return await SendRequest(WpsGoPacket.CreateSetHandPacket(connectionId, PenId, isRightHand));
        }

        public static async Task<bool> RequestUnpair()
        {
            // The reply comes back as APP_UNPAIR in DoServerResponse, which marks the pen
            // disconnected whatever the code.
            return await SendRequest(WpsGoPacket.CreateUnPairPacket(connectionId, PenId));
        }
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            // Tags every entry with the class name.
            Logger.WriteLog("WpsGoClient", level, log);
        }
    }
}
