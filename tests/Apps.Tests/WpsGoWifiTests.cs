/*
 * Tests the pen app's logic with no server: exact JSON for relay and hub request frames, mappings
 * between language codes and pen OCR ids, the language lists, LangModel sort order, and Logger
 * level filtering. AdbClientTests then runs the adb path against the PenServer process, with an
 * adb script copied beside the program. It covers finding the pen, forwarding its port and talking
 * over the TCP link, splitting of messages cut or joined on the socket, and AdbDevice's parsing of
 * adb's device lines. AdbClientTests changes the current directory, so it joins the
 * "WorkingDirectory" collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WpsGoWifi;
using WpsGoWifi.Translate;
using Xunit;

namespace Apps.Tests
{
    public class WpsGoWifiTests
    {
        /// <summary>
        /// Null properties are omitted, so a frame with no body, such as the heartbeat, has no body
        /// key at all.
        /// </summary>
        static readonly JsonSerializerSettings IgnoreNull = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        [Fact]
        public void RelayRequestFramesAreBuiltAsTheRelayReadsThem()
        {
            // serialised as WpsWifiClient.SendRequest does
            string Frame(Packet p) => JsonConvert.SerializeObject(p, IgnoreNull);
            // The expected strings pin property names and their order. cmd and msgType vary from
            // packet to packet, while sessionId is 0 in each frame here.
            Assert.Equal("{\"cmd\":30,\"sessionId\":0,\"body\":{\"uid\":\"U\",\"type\":1}}", Frame(Packet.CreateRegisterPacket("U")));
            Assert.Equal("{\"cmd\":32,\"sessionId\":0,\"body\":{\"uid\":\"U\",\"penid\":\"366361234567890\"}}", Frame(Packet.CreateBindPacket("U", "366361234567890")));
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":103,\"text\":\"\"}}", Frame(Packet.CreateBatteryPacket("U", "P")));
            // The language setting travels as a string literal in text, not as a JSON object.
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":104,\"text\":\"{ scanLang: 3 }\"}}", Frame(Packet.CreateScanLanguagePacket("U", "P", 3)));
            // The direction setting travels as a JSON object in text, unlike the language string
            // above.
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":105,\"text\":{\"direction\":true}}}", Frame(Packet.CreateDirectionPacket("U", "P", true)));
            // The heartbeat has only cmd and sessionId.
            Assert.Equal("{\"cmd\":1,\"sessionId\":0}", Frame(Packet.CreateHeartbeatPacket()));

            // over ADB the body travels as a JSON string
            Packet usb = Packet.CreateDirectionPacket("U", "P", false);
            // ToUsbPacket changes the packet in place rather than returning a new one.
            usb.ToUsbPacket();
            // The old body is serialised and placed as a string under content, hence the escaped
            // quotes.
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"content\":\"{\\\"fromUid\\\":\\\"U\\\",\\\"toUid\\\":\\\"P\\\",\\\"msgType\\\":105,\\\"text\\\":{\\\"direction\\\":false}}\"}}", Frame(usb));
        }

        [Fact]
        public void HubRequestFramesAreBuiltAsTheHubReadsThem()
        {
            string Frame(WpsGoPacket p) => JsonConvert.SerializeObject(p, IgnoreNull);
            // The connect packet is sent before any connection id exists, so ConnectionID is
            // empty.
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"CONNECT\",\"ConnectionID\":\"\",\"Data\":\"YOUR_HUB_AUTH_KEY\"}", Frame(WpsGoPacket.CreateConnectPacket()));
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"SENDDATA\",\"ConnectionID\":\"C1\",\"Data\":{\"Request\":\"APP_PAIR\",\"DeviceConnect\":{\"Id\":\"1234567890\",\"Data\":\"\"}}}",
                Frame(WpsGoPacket.CreatePairPacket("C1", "1234567890")));
            // The command for the pen is itself a JSON string inside Data. Unlike the outer frame,
            // it keeps the null Value.
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"SENDDATA\",\"ConnectionID\":\"C1\",\"Data\":{\"Request\":\"APP_SEND_TO_DEVICE\",\"DeviceConnect\":{\"Id\":\"1234567890\",\"Data\":\"{\\\"Type\\\":0,\\\"Value\\\":null}\"}}}",
                Frame(WpsGoPacket.CreateDeviceInfoPacket("C1", "1234567890")));
            // Contains checks only the Type/Value part, which carries the requested id 900.
            Assert.Contains("\\\"Type\\\":1,\\\"Value\\\":900", Frame(WpsGoPacket.CreateSetLanguagePacket("C1", "1234567890", 900)));
        }

        [Fact]
        public void ScanLanguagesMapToPenIdsAndBack()
        {
            // Wi-Fi and ADB pens
            foreach (var code in new[] { "zh-CN", "zh-HK", "zh-TW", "en", "ja", "ko", "fr", "de", "pt" })
                Assert.Equal(code, Languages.OcrIdToLanguageCode(Languages.LanguageCodeToOcrId(code, false).ToString()));
            // Without vertical, "en" maps to 3.
            Assert.Equal(3, Languages.LanguageCodeToOcrId("en", false));
            Assert.Equal(18, Languages.LanguageCodeToOcrId("ja", true));
            // An unknown code falls back to 3, the same id as "en".
            Assert.Equal(3, Languages.LanguageCodeToOcrId("xx", false));
            // Unknown ids behave differently per call: with true the result is null, and with no
            // second argument it is "en".
            Assert.Null(Languages.OcrIdToLanguageCode("999", true));
            Assert.Equal("en", Languages.OcrIdToLanguageCode("999"));

            // WPS Go pens: vertical ids for Chinese and Japanese
            foreach (var code in new[] { "zh-CN", "zh-HK", "zh-TW", "en", "ja", "ko", "es", "pt" })
            {
                // Each code must come back unchanged from both its horizontal and its vertical id.
                Assert.Equal(code, Languages.OcrIdToLanguageCodeWpsGo(Languages.LanguageCodeToOcrIdWpsGo(code, false).ToString()));
                Assert.Equal(code, Languages.OcrIdToLanguageCodeWpsGo(Languages.LanguageCodeToOcrIdWpsGo(code, true).ToString()));
            }
            // The vertical ids for the three Chinese codes and Japanese are 900, 901, 902 and 918.
            Assert.Equal(new[] { 900, 901, 902, 918 }, new[] { "zh-CN", "zh-HK", "zh-TW", "ja" }.Select(c => Languages.LanguageCodeToOcrIdWpsGo(c, true)));

            // the lists the splash screen builds, named from LangNames and coded through PPLangID
            Languages.InitOcrLanguages(false);
            // Both lists must be built before they are read; these are the same two calls the
            // splash screen makes.
            Languages.InitLanguages();
            // The OCR list keeps this order: English, Japanese, Korean, then traditional and
            // simplified Chinese.
            Assert.Equal(new[] { "en", "ja", "ko", "zh-TW", "zh-CN" }, Languages.OcrLangs.Select(l => l.LanguageCode));
            Assert.Equal(new[] { "English", "Japanese" }, Languages.OcrLangs.Take(2).Select(l => l.Name));
            Assert.Contains(Languages.GoogleTranslateTargetLangs, l => l.LanguageCode == "fr" && l.Name == "French");
            // The translation targets carry no orientation variants; every entry is Default.
            Assert.DoesNotContain(Languages.GoogleTranslateTargetLangs, l => l.Orientation != Orientation.Default);
        }

        [Fact]
        public void OfferedLanguagesAreKnownWhereTheyAreUsed()
        {
            // each code the Baidu list offers has an engine id, Classical Chinese ("wyw") too
            Assert.All(Baidu.BaiduLangList, code => Assert.True(Baidu.GetBaiduTranslateId(code) >= 0, code));
            // Hebrew as a WPS Go pen's OCR id names it is laid out right to left
            Assert.True(Languages.IsRTL(Languages.OcrIdToLanguageCodeWpsGo("70")));
            // A left-to-right language such as English is not reported as RTL.
            Assert.False(Languages.IsRTL("en"));
        }

        [Fact]
        public void LanguagesSortByPriorityThenCodeThenOrientation()
        {
            var list = new List<LangModel>
            {
                new LangModel { LanguageCode = "sv" },
                new LangModel { LanguageCode = "ja", Orientation = Orientation.Vertical },
                new LangModel { LanguageCode = "af" },
                new LangModel { LanguageCode = "en" },
                new LangModel { LanguageCode = "ja", Orientation = Orientation.Horizontal },
                new LangModel { LanguageCode = "pt" },
            };
            // LangModel's own ordering is used, through its comparison.
            list.Sort();
            // en, ja and pt come first in that order, ahead of the rest; af and sv then follow
            // alphabetically.
            Assert.Equal(new[] { "en", "ja", "ja", "pt", "af", "sv" }, list.Select(l => l.LanguageCode));
            // For two entries with the same code, Horizontal sorts before Vertical.
            Assert.Equal(Orientation.Horizontal, list[1].Orientation);
        }

        [Fact]
        public void LoggerWritesADatedFileAndDropsMoreDetailedLevels()
        {
            // Switching to LL_NORMAL_LOG returns true.
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_NORMAL_LOG));
            try
            {
                string module = "LoggerTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // At LL_NORMAL_LOG, the more detailed LL_SUB_FUNC line is dropped. LL_FORCE is
                // written whatever the level.
                Logger.WriteLog(module, LOG_LEVEL.LL_SUB_FUNC, "too detailed");
                Logger.WriteLog(module, LOG_LEVEL.LL_NORMAL_LOG, "written");
                Logger.WriteLog(module, LOG_LEVEL.LL_FORCE, "always");
                string file = Logger.GetLogPath() + module + DateTime.Now.ToString("yyyyMMdd") + ".log";
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                // Each line reads "[yyyy/MM/dd HH:mm:ss:fff] (LEVEL) text", with milliseconds
                // after a colon.
                Assert.Matches(@"^\[\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}:\d{3}\] \(LL_NORMAL_LOG\) written$", lines[0]);
                Assert.EndsWith("(LL_FORCE) always", lines[1]);
                File.Delete(file);
                // Asking for LL_TRACE_LOG returns false, and the level stays at LL_NORMAL_LOG.
                Assert.False(Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG));
                Assert.Equal(LOG_LEVEL.LL_NORMAL_LOG, Logger.GetLogLevelNow());
            }
            finally
            {
                // Sets the level back to LL_SUB_FUNC even after a failure, so LL_NORMAL_LOG does
                // not stay in effect for later tests.
                Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
            }
        }
    }

    [Collection("WorkingDirectory")]
    public class AdbClientTests
    {
        /// <summary>
        /// Runs body with platform-tools\adb.exe beside the program as the adb stand-in, and
        /// another working directory, as a shortcut sets. Mono looks the name up with the backslash
        /// as a folder and runs it as one file name, so both are laid down (by cp: MONO_IOMAP
        /// would map the backslash).
        /// </summary>
        static void WithAdbStandIn(Action body)
        {
            // A fresh temporary folder becomes the working directory while body runs.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AdbTest_" + Guid.NewGuid().ToString("N"))).FullName;
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The copies go into the program's folder, not the working directory. WaitForExit
            // makes sure they exist before body runs.
            Process.Start(new ProcessStartInfo("sh", $"-c \"mkdir -p platform-tools && cp stubs/adb platform-tools/adb.exe && cp stubs/adb 'platform-tools\\adb.exe' && chmod +x platform-tools/adb.exe 'platform-tools\\adb.exe'\"") { UseShellExecute = false, WorkingDirectory = bin }).WaitForExit();
            string old = Directory.GetCurrentDirectory();
            // With the working directory moved away, the code must find adb relative to the
            // program, not to the current directory.
            Directory.SetCurrentDirectory(dir);
            try
            {
                body();
            }
            finally
            {
                // The old working directory is restored before cleanup, so later tests in the
                // collection see it unchanged.
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
                // Both copies are removed again: the real folder and the file whose name holds the
                // backslash.
                Process.Start(new ProcessStartInfo("sh", "-c \"rm -rf platform-tools 'platform-tools\\adb.exe'\"") { UseShellExecute = false, WorkingDirectory = bin }).WaitForExit();
            }
        }

        [Fact]
        public void FindsThePenThroughAdbConnectsToItsPortAndReceivesItsScans()
        {
            using (var server = new PenServer())
            {
                // where the adb stand-in finds the pen's port
                Environment.SetEnvironmentVariable("FAKE_ADB_PEN_PORT", server.AdbPort.ToString());
                WithAdbStandIn(() =>
                {
                    // Returns the adb device recognised as the pen, or null if there is none.
                    AdbDevice pen = AdbClient.GetWpsWifiUsbDevice();
                    Assert.NotNull(pen);
                    Assert.Equal("366361234567890", pen.SerialNumber);
                    // For this serial the result is its last ten digits, with the first five
                    // characters dropped.
                    Assert.Equal("1234567890", pen.GetPenIdWithoutRegion());
                    // Forwarding succeeds for the serial that adb lists.
                    Assert.True(AdbClient.ForwardPort(pen.SerialNumber, 10071));
                    // adb refuses on stderr alone: a pen it does not list
                    Assert.False(AdbClient.ForwardPort("366369999999999", 10071));

                    var info = new TaskCompletionSource<DeviceInfoEventArgs>();
                    var hand = new TaskCompletionSource<DeviceInfoEventArgs>();
                    var scan = new TaskCompletionSource<string>();
                    // Direction replies go to hand; every other DeviceInfo reply goes to info.
                    EventHandler<DeviceInfoEventArgs> onInfo = (s, e) => (e.MsgType == Message.SetDirection ? hand : info).TrySetResult(e);
                    EventHandler<ScanEventArgs> onScan = (s, e) => scan.TrySetResult(e.Text);
                    UsbTcpClientManager.DeviceInfo += onInfo;
                    UsbTcpClientManager.PenScan += onScan;
                    try
                    {
                        // Uid must be set before requests are built.
                        UsbTcpClientManager.Uid = "U";
                        // the stand-in listens on a free port instead of the forwarded 10071
                        Assert.True(UsbTcpClientManager.ConnectAsync(pen, "127.0.0.1", server.AdbPort, 3000).Result);
                        Assert.True(UsbTcpClientManager.RequestDeviceInfo());
                        DeviceInfoEventArgs e = PenServer.Wait(info);
                        Assert.Equal(Message.DeviceInfo, e.MsgType);
                        // From marks the reply as coming over ADB rather than the websocket.
                        Assert.Equal(ConnectType.ADB, e.From);
                        Assert.Equal("MSE100", UsbTcpClientManager.LastModel);
                        // The USB link also records the serial number reported in the reply.
                        Assert.Equal("366361234567890", UsbTcpClientManager.LastSN);

                        Assert.True(UsbTcpClientManager.RequestSetDirection(false));
                        Assert.False(PenServer.Wait(hand).Info.direction);

                        server.Tell("scan Hello");
                        Assert.Equal("Hello ", PenServer.Wait(scan));
                    }
                    finally
                    {
                        UsbTcpClientManager.DeviceInfo -= onInfo;
                        UsbTcpClientManager.PenScan -= onScan;
                        UsbTcpClientManager.Close();
                    }
                });
            }
        }

        [Fact]
        public void ADroppedUsbLinkReportsThePenGone()
        {
            using (var server = new PenServer())
            {
                var gone = new TaskCompletionSource<PenErrorEventArgs>();
                EventHandler<PenErrorEventArgs> onGone = (s, e) => gone.TrySetResult(e);
                UsbTcpClientManager.PenDisconnected += onGone;
                try
                {
                    // A hand-built AdbDevice skips the adb lookup; only its serial is needed to
                    // connect.
                    Assert.True(UsbTcpClientManager.ConnectAsync(new AdbDevice { SerialNumber = "366361234567890" }, "127.0.0.1", server.AdbPort, 3000).Result);
                    server.Tell("unplug");
                    Assert.Equal(ConnectType.ADB, PenServer.Wait(gone).From);
                    // After the drop, the manager reports itself disconnected.
                    Assert.False(UsbTcpClientManager.IsConnected);
                }
                finally
                {
                    UsbTcpClientManager.PenDisconnected -= onGone;
                    UsbTcpClientManager.Close();
                }
            }
        }

        [Fact]
        public void PenMessagesCutOrJoinedOnTheLinkArriveOneByOne()
        {
            // A raw listener lets the test choose exactly where the bytes on the link are cut.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var client = new UsbTcpClient();
            var messages = new System.Collections.Concurrent.BlockingCollection<string>();
            // Each complete message the client splits out is queued in arrival order.
            client.ServerMessage += (s, m) => messages.Add(m);
            try
            {
                // Port 0 made the OS choose a port, which is read back from the listener.
                Assert.True(client.ConnectAsync("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, 3000).Result);
                using (var pen = listener.AcceptTcpClient())
                {
                    var stream = pen.GetStream();
                    void Send(IEnumerable<byte> bytes)
                    {
                        byte[] b = bytes.ToArray();
                        stream.Write(b, 0, b.Length);
                        // The 300 ms pause lets each write arrive apart from the next.
                        System.Threading.Thread.Sleep(300);
                    }
                    // Two objects in one write, the first with a "}" inside a string, so the split
                    // must follow strings and not just count braces.
                    Send(System.Text.Encoding.UTF8.GetBytes("{\"a\":\"}\"}{\"b\":1}"));
                    // cut inside the two bytes of the é
                    byte[] cut = System.Text.Encoding.UTF8.GetBytes("{\"c\":\"é\"}");
                    // {"c":" is 6 bytes, and é takes two bytes. Cutting at 7 therefore ends the
                    // first write on the first byte of é.
                    Send(cut.Take(7));
                    // The second write starts with the second byte of é, so decoding must wait
                    // until both halves are in.
                    Send(cut.Skip(7));
                }
                // The three messages must arrive whole, in the order sent.
                foreach (string expected in new[] { "{\"a\":\"}\"}", "{\"b\":1}", "{\"c\":\"é\"}" })
                {
                    // Each message gets up to 5 s.
                    Assert.True(messages.TryTake(out string message, 5000));
                    Assert.Equal(expected, message);
                }
            }
            finally
            {
                client.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void OnlyAPenModelWithAPenSerialIsThePen()
        {
            // A pen-style serial is not enough on its own: a Pixel model is rejected.
            Assert.False(AdbDevice.Parse("366361234567890 device product:x model:Pixel device:y").IsWpsUsb());
            // The MSE100 model with a serial starting 12345 is rejected too.
            Assert.False(AdbDevice.Parse("123451234567890 device product:x model:MSE100 device:y").IsWpsUsb());
            // A tab after the serial parses like a space, and 36836 serials with MSE100 are
            // accepted.
            Assert.True(AdbDevice.Parse("368361234567890\tdevice usb:1 product:p model:MSE100 device:d").IsWpsUsb());
            // adb's banner lines are not devices and give null.
            Assert.Null(AdbDevice.Parse("* daemon started successfully"));
            Assert.Null(AdbDevice.Parse("List of devices attached"));
            // The state word after the serial is parsed into AdbState.
            AdbDevice unauthorized = AdbDevice.Parse("366361234567890 unauthorized usb:1 model:MSE100");
            Assert.Equal(AdbState.unauthorized, unauthorized.State);
            // An unauthorized device is not counted as the pen, even with a matching serial and
            // model.
            Assert.False(unauthorized.IsWpsUsb());
            // A serial too short to hold a ten-digit id gives null.
            Assert.Null(AdbDevice.Parse("36636123 device").GetPenIdWithoutRegion());
        }
    }
}
