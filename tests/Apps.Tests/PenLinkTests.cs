/*
 * Runs the relay link (WpsWifiClient) and the hub link (WpsGoClient) end to end against a
 * PenServer process, started per test on free loopback ports and steered through its standard
 * input. Each awaited event sets a TaskCompletionSource, and PenServer.Wait blocks on it for up to
 * 20 s. Both clients are static, so every test removes its handlers and closes the client in a
 * finally block. Both test classes join the "Pen" collection, so they never run in parallel with
 * each other over that shared client state and the AppSettings.Default URLs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WpsGoWifi;
using Xunit;
using AppSettings = WpsGoWifi.Properties.Settings;

namespace Apps.Tests
{
    /// <summary>
    /// The pen stand-in (stubs/PenServer, built by the solution) on free loopback ports, driven
    /// through its standard input.
    /// </summary>
    public sealed class PenServer : IDisposable
    {
        /// <summary>
        /// The PenServer process; its redirected stdin carries the commands sent by Tell.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Port for the websocket connections of the relay and the hub.
        /// </summary>
        public int Port { get; } = FreePort();
        /// <summary>
        /// Separate port for the plain TCP link used after adb.
        /// </summary>
        public int AdbPort { get; } = FreePort();

        public PenServer()
        {
            // Walks up from the output folder until it finds the folder that holds Scan2PC.sln, to
            // locate the built PenServer.dll.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Scan2PC.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // Expects the Debug build for net10.0 of the PenServer project.
            string dll = Path.Combine(root, "stubs", "PenServer", "bin", "Debug", "net10.0", "PenServer.dll");
            // Both ports go to the process on its command line. Standard input is redirected for
            // Tell and standard output for the readiness line.
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Port} --adb-port {AdbPort}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Blocks until the process prints "ready", so no client connects before it is
            // listening.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a free port. The listener is stopped at once so
        /// that PenServer can bind the same port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>scan TEXT, button N, unplug or plug.</summary>
        public void Tell(string line)
        {
            // Each call is one command line for the process, such as "scan Hello", "button 1",
            // "battery 15" or "unplug".
            process.StandardInput.WriteLine(line);
            // Flushing sends the line at once instead of leaving it in the writer's buffer.
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            // Closing stdin tells the process no more commands are coming. It gets 5 s to exit
            // before it is killed.
            process.StandardInput.Close();
            if (!process.WaitForExit(5000))
                process.Kill();
        }

        /// <summary>
        /// Once the wait succeeds, Result returns without blocking. If the task faulted, Wait
        /// throws an AggregateException.
        /// </summary>
        public static T Wait<T>(TaskCompletionSource<T> done)
        {
            // The wait is capped at 20 s so a missing event fails the test instead of hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "timed out");
            return done.Task.Result;
        }
    }

    /// <summary>
    /// Tests in this collection run one at a time.
    /// </summary>
    [CollectionDefinition("Pen", DisableParallelization = true)]
    public class PenCollection
    {
    }

    [Collection("Pen")]
    public class WifiRelayTests
    {
        /// <summary>
        /// The devId checked below ends with these ten digits.
        /// </summary>
        const string PenId = "1234567890";

        /// <summary>Connects and binds as WpsWifiConnectWindow does.</summary>
        static void ConnectAndBind(PenServer server)
        {
            // The relay address is read from the app settings, so it is pointed at the local
            // server's port before Connect.
            AppSettings.Default.RelayUrl = "wss://127.0.0.1:" + server.Port;
            WpsWifiClient.IsChina = false;
            WpsWifiClient.PenId = PenId;
            var binded = new TaskCompletionSource<BindContent>();
            // The Registered handler asks to bind, so the bind follows the register reply the same
            // way the window chains them.
            EventHandler<ServerResponseContent> registered = async (s, e) => await WpsWifiClient.RequestBind();
            EventHandler<BindContent> onBind = (s, e) => binded.TrySetResult(e);
            WpsWifiClient.Registered += registered;
            WpsWifiClient.Binded += onBind;
            try
            {
                // Connect must succeed and leave the socket up before anything is sent.
                Assert.True(WpsWifiClient.Connect());
                Assert.True(WpsWifiClient.IsConnected);
                // Uid is set before RequestRegister, which sends it.
                WpsWifiClient.Uid = "127.0.0.1:123456";
                // The request itself returns true; the bind's outcome arrives later through
                // Binded.
                Assert.True(WpsWifiClient.RequestRegister().Result);
                // Binding to PenId must come back with Success.
                Assert.Equal(ResponseCode.Success, PenServer.Wait(binded).code);
            }
            finally
            {
                // The handlers are removed so later events on the static client cannot touch this
                // call's completion sources.
                WpsWifiClient.Registered -= registered;
                WpsWifiClient.Binded -= onBind;
            }
        }

        [Fact]
        public void RegistersBindsReadsThePenAndReceivesItsScansAndKeys()
        {
            using (var server = new PenServer())
            {
                ConnectAndBind(server);
                var info = new TaskCompletionSource<DeviceInfoEventArgs>();
                var battery = new TaskCompletionSource<DeviceInfoEventArgs>();
                var language = new TaskCompletionSource<DeviceInfoEventArgs>();
                var hand = new TaskCompletionSource<DeviceInfoEventArgs>();
                var scan = new TaskCompletionSource<string>();
                var button = new TaskCompletionSource<int>();
                var low = new TaskCompletionSource<bool>();
                // One DeviceInfo handler serves four requests and routes each reply by its
                // MsgType.
                EventHandler<DeviceInfoEventArgs> onInfo = (s, e) =>
                {
                    if (e.MsgType == Message.DeviceInfo) info.TrySetResult(e);
                    else if (e.MsgType == Message.Battery) battery.TrySetResult(e);
                    else if (e.MsgType == Message.SetLanguage) language.TrySetResult(e);
                    else if (e.MsgType == Message.SetDirection) hand.TrySetResult(e);
                };
                EventHandler<ScanEventArgs> onScan = (s, e) => scan.TrySetResult(e.Text);
                EventHandler<ButtonEventArgs> onButton = (s, e) => button.TrySetResult(e.ButtonId);
                EventHandler onLow = (s, e) => low.TrySetResult(true);
                WpsWifiClient.DeviceInfo += onInfo;
                WpsWifiClient.PenScan += onScan;
                WpsWifiClient.ButtonPressed += onButton;
                WpsWifiClient.BatteryLow += onLow;
                try
                {
                    Assert.True(WpsWifiClient.RequestDeviceInfo().Result);
                    // The device info reply carries the pen's full devId.
                    Assert.Equal("366361234567890", PenServer.Wait(info).Info.devId);
                    Assert.Equal("MSE100", WpsWifiClient.LastModel);
                    // The client also keeps the model and firmware from the reply, in the relay's
                    // "FW-… SW-…" form.
                    Assert.Equal("FW-2.1.80 SW-1.0.5", WpsWifiClient.LastFwVersion);
                    // From records that the reply came over the websocket, not over ADB.
                    Assert.Equal(ConnectType.WebSocket, info.Task.Result.From);

                    Assert.True(WpsWifiClient.RequestBattery().Result);
                    PenServer.Wait(battery);
                    // The battery event carries nothing checked here; LastBattery keeps the
                    // reported 80.
                    Assert.Equal(80, WpsWifiClient.LastBattery);

                    Assert.True(WpsWifiClient.RequestSetLanguage("ja", false).Result);
                    // For the Japanese request, the pen reports scanLang 18.
                    Assert.Equal(18, PenServer.Wait(language).Info.scanLang);
                    Assert.True(WpsWifiClient.IsPenConnected);

                    // the stand-in's pen starts right-handed
                    Assert.True(WpsWifiClient.RequestSetDirection(false).Result);
                    // false sets left-handed, which the reply echoes back as direction false.
                    Assert.False(PenServer.Wait(hand).Info.direction);

                    server.Tell("scan Hello");
                    // Scanned text arrives with a trailing space added.
                    Assert.Equal("Hello ", PenServer.Wait(scan));
                    server.Tell("button 1");
                    // Button 1 on the pen arrives as ButtonId 101.
                    Assert.Equal(101, PenServer.Wait(button));
                    server.Tell("battery 15");
                    // Reporting 15 % battery raises BatteryLow.
                    PenServer.Wait(low);
                }
                finally
                {
                    WpsWifiClient.DeviceInfo -= onInfo;
                    WpsWifiClient.PenScan -= onScan;
                    WpsWifiClient.ButtonPressed -= onButton;
                    WpsWifiClient.BatteryLow -= onLow;
                    // Close runs even after a failure, so the next test starts with a closed
                    // static client.
                    WpsWifiClient.Close();
                }
            }
        }

        [Fact]
        public void AnUnbindAndARelayReplyWithCode9002ReportThePenGone()
        {
            using (var server = new PenServer())
            {
                ConnectAndBind(server);
                var unbound = new TaskCompletionSource<PenErrorEventArgs>();
                var gone = new TaskCompletionSource<PenErrorEventArgs>();
                // One handler serves both notices: the relay's UnBind goes to unbound, and any
                // other command goes to gone.
                EventHandler<PenErrorEventArgs> onGone = (s, e) => (e.Cmd == Command.UnBind ? unbound : gone).TrySetResult(e);
                WpsWifiClient.PenDisconnected += onGone;
                try
                {
                    // the relay unbinds the pen as it goes
                    server.Tell("unplug");
                    // The unbind arrives with ResponseCode.Disconnected.
                    Assert.Equal(ResponseCode.Disconnected, PenServer.Wait(unbound).Code);
                    // The request is still sent after the unbind. The relay's reply to it is what
                    // reports the pen gone a second time.
                    Assert.True(WpsWifiClient.RequestDeviceInfo().Result);
                    PenErrorEventArgs e = PenServer.Wait(gone);
                    // This time the notice is tied to the Message command rather than UnBind.
                    Assert.Equal(Command.Message, e.Cmd);
                    Assert.Equal(ResponseCode.Disconnected, e.Code);
                    Assert.Equal(ConnectType.WebSocket, e.From);
                    // After that reply the client no longer counts the pen as connected.
                    Assert.False(WpsWifiClient.IsPenConnected);
                }
                finally
                {
                    WpsWifiClient.PenDisconnected -= onGone;
                    WpsWifiClient.Close();
                }
            }
        }
    }

    [Collection("Pen")]
    public class WpsGoHubTests
    {
        /// <summary>Connects and asks to pair as WpsGoConnectWindow does; true when paired.</summary>
        static bool ConnectAndPair(PenServer server, string penId)
        {
            // The hub address is taken from the app settings and ends in the /ExchangeHub path.
            AppSettings.Default.HubUrl = "wss://127.0.0.1:" + server.Port + "/ExchangeHub";
            WpsGoClient.PenId = penId;
            var connected = new TaskCompletionSource<bool>();
            var paired = new TaskCompletionSource<bool>();
            EventHandler onConnected = (s, e) => connected.TrySetResult(true);
            EventHandler onPaired = (s, e) => paired.TrySetResult(true);
            // A PenDisconnected during pairing settles paired as false, so a refused pairing
            // returns false instead of timing out.
            EventHandler onGone = (s, e) => paired.TrySetResult(false);
            WpsGoClient.ServerConnected += onConnected;
            WpsGoClient.Paired += onPaired;
            WpsGoClient.PenDisconnected += onGone;
            try
            {
                // The order matters: open the socket, send CONNECT and wait for ServerConnected,
                // and only then ask to pair.
                Assert.True(WpsGoClient.Connect());
                Assert.True(WpsGoClient.RequestConnect().Result);
                PenServer.Wait(connected);
                Assert.True(WpsGoClient.RequestPair().Result);
                // Returns true only if Paired fired before any PenDisconnected.
                return PenServer.Wait(paired);
            }
            finally
            {
                // These handlers must be removed in finally, since the callers go on to use the
                // same static client.
                WpsGoClient.ServerConnected -= onConnected;
                WpsGoClient.Paired -= onPaired;
                WpsGoClient.PenDisconnected -= onGone;
            }
        }

        [Fact]
        public void PairsReadsThePenSetsItsLanguageAndReceivesItsScans()
        {
            using (var server = new PenServer())
            {
                var info = new TaskCompletionSource<WpsGoDeviceInfo>();
                var battery = new TaskCompletionSource<int>();
                var language = new TaskCompletionSource<int>();
                var rightHand = new TaskCompletionSource<bool>();
                var scan = new TaskCompletionSource<string>();
                var gone = new TaskCompletionSource<bool>();
                EventHandler<WpsGoDeviceInfo> onInfo = (s, e) => info.TrySetResult(e);
                EventHandler<BatteryEventArgs> onBattery = (s, e) => battery.TrySetResult(e.Battery);
                EventHandler<LanguageSetEventArgs> onLanguage = (s, e) => language.TrySetResult(e.LanguageId);
                EventHandler<BoolEventArgs> onHand = (s, e) => rightHand.TrySetResult(e.Value);
                EventHandler<ScanEventArgs> onScan = (s, e) => scan.TrySetResult(e.Text);
                WpsGoClient.DeviceInfo += onInfo;
                WpsGoClient.Battery += onBattery;
                WpsGoClient.LanguageSet += onLanguage;
                WpsGoClient.HandDirectionSet += onHand;
                WpsGoClient.PenScan += onScan;
                try
                {
                    // The handlers are subscribed before pairing, so no reply can be missed.
                    Assert.True(ConnectAndPair(server, "1234567890"));
                    Assert.True(WpsGoClient.IsPenConnected);

                    Assert.True(WpsGoClient.RequestDeviceInfo().Result);
                    Assert.Equal("MSE100", PenServer.Wait(info).DeviceModel);
                    // The hub path reports a bare firmware version, unlike the relay's "FW-… SW-…"
                    // string.
                    Assert.Equal("2.1.80", WpsGoClient.LastFwVersion);

                    Assert.True(WpsGoClient.RequestBattery().Result);
                    Assert.Equal(80, PenServer.Wait(battery));

                    Assert.True(WpsGoClient.RequestSetLanguage("ja", true).Result);
                    // "ja" with vertical true gives 918, the same id the mapping test expects from
                    // LanguageCodeToOcrIdWpsGo.
                    Assert.Equal(918, PenServer.Wait(language));

                    Assert.True(WpsGoClient.RequestSetDirection(false).Result);
                    Assert.False(PenServer.Wait(rightHand));

                    server.Tell("scan Hello");
                    Assert.Equal("Hello ", PenServer.Wait(scan));

                    // the hub's notice, well before the 20 s heartbeat would find the pen gone
                    EventHandler onGone = (s, e) => gone.TrySetResult(true);
                    WpsGoClient.PenDisconnected += onGone;
                    server.Tell("unplug");
                    // The 5 s limit is well below the heartbeat period, so only the hub's notice
                    // can pass in time.
                    Assert.True(gone.Task.Wait(TimeSpan.FromSeconds(5)), "unplug not seen");
                    WpsGoClient.PenDisconnected -= onGone;
                    Assert.False(WpsGoClient.IsPenConnected);
                    // the hub refuses a command for the absent pen, and the next one still goes
                    Assert.True(WpsGoClient.RequestDeviceInfo().Result);
                    // A limited Wait rather than Result: the battery request must finish within 5
                    // s even after the refused command.
                    Assert.True(WpsGoClient.RequestBattery().Wait(TimeSpan.FromSeconds(5)), "request held");
                }
                finally
                {
                    WpsGoClient.DeviceInfo -= onInfo;
                    WpsGoClient.Battery -= onBattery;
                    WpsGoClient.LanguageSet -= onLanguage;
                    WpsGoClient.HandDirectionSet -= onHand;
                    WpsGoClient.PenScan -= onScan;
                    WpsGoClient.Close();
                }
            }
        }

        [Fact]
        public void ARefusedPairingReportsThePenGone()
        {
            using (var server = new PenServer())
            {
                try
                {
                    // The server refuses this id, so ConnectAndPair returns false through
                    // PenDisconnected.
                    Assert.False(ConnectAndPair(server, "0000000000"));
                    // A refused pairing also leaves the client reporting no pen.
                    Assert.False(WpsGoClient.IsPenConnected);
                }
                finally
                {
                    // Close runs even though pairing failed, since the socket and the hub
                    // connection were still opened.
                    WpsGoClient.Close();
                }
            }
        }
    }
}
