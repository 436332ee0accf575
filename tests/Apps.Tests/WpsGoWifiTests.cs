using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WpsGoWifi;
using WpsGoWifi.Translate;
using Xunit;

namespace Apps.Tests
{
    public class WpsGoWifiTests
    {
        static readonly JsonSerializerSettings IgnoreNull = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        [Fact]
        public void RelayRequestFramesAreBuiltAsTheRelayReadsThem()
        {
            // serialised as WpsWifiClient.SendRequest does
            string Frame(Packet p) => JsonConvert.SerializeObject(p, IgnoreNull);
            Assert.Equal("{\"cmd\":30,\"sessionId\":0,\"body\":{\"uid\":\"U\",\"type\":1}}", Frame(Packet.CreateRegisterPacket("U")));
            Assert.Equal("{\"cmd\":32,\"sessionId\":0,\"body\":{\"uid\":\"U\",\"penid\":\"366361234567890\"}}", Frame(Packet.CreateBindPacket("U", "366361234567890")));
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":103,\"text\":\"\"}}", Frame(Packet.CreateBatteryPacket("U", "P")));
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":104,\"text\":\"{ scanLang: 3 }\"}}", Frame(Packet.CreateScanLanguagePacket("U", "P", 3)));
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"fromUid\":\"U\",\"toUid\":\"P\",\"msgType\":105,\"text\":{\"direction\":true}}}", Frame(Packet.CreateDirectionPacket("U", "P", true)));
            Assert.Equal("{\"cmd\":1,\"sessionId\":0}", Frame(Packet.CreateHeartbeatPacket()));

            // over ADB the body travels as a JSON string
            Packet usb = Packet.CreateDirectionPacket("U", "P", false);
            usb.ToUsbPacket();
            Assert.Equal("{\"cmd\":31,\"sessionId\":0,\"body\":{\"content\":\"{\\\"fromUid\\\":\\\"U\\\",\\\"toUid\\\":\\\"P\\\",\\\"msgType\\\":105,\\\"text\\\":{\\\"direction\\\":false}}\"}}", Frame(usb));
        }

        [Fact]
        public void HubRequestFramesAreBuiltAsTheHubReadsThem()
        {
            string Frame(WpsGoPacket p) => JsonConvert.SerializeObject(p, IgnoreNull);
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"CONNECT\",\"ConnectionID\":\"\",\"Data\":\"YOUR_HUB_AUTH_KEY\"}", Frame(WpsGoPacket.CreateConnectPacket()));
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"SENDDATA\",\"ConnectionID\":\"C1\",\"Data\":{\"Request\":\"APP_PAIR\",\"DeviceConnect\":{\"Id\":\"1234567890\",\"Data\":\"\"}}}",
                Frame(WpsGoPacket.CreatePairPacket("C1", "1234567890")));
            Assert.Equal("{\"ClientType\":\"APP\",\"Command\":\"SENDDATA\",\"ConnectionID\":\"C1\",\"Data\":{\"Request\":\"APP_SEND_TO_DEVICE\",\"DeviceConnect\":{\"Id\":\"1234567890\",\"Data\":\"{\\\"Type\\\":0,\\\"Value\\\":null}\"}}}",
                Frame(WpsGoPacket.CreateDeviceInfoPacket("C1", "1234567890")));
            Assert.Contains("\\\"Type\\\":1,\\\"Value\\\":900", Frame(WpsGoPacket.CreateSetLanguagePacket("C1", "1234567890", 900)));
        }

        [Fact]
        public void ScanLanguagesMapToPenIdsAndBack()
        {
            // Wi-Fi and ADB pens
            foreach (var code in new[] { "zh-CN", "zh-HK", "zh-TW", "en", "ja", "ko", "fr", "de", "pt" })
                Assert.Equal(code, Languages.OcrIdToLanguageCode(Languages.LanguageCodeToOcrId(code, false).ToString()));
            Assert.Equal(3, Languages.LanguageCodeToOcrId("en", false));
            Assert.Equal(18, Languages.LanguageCodeToOcrId("ja", true));
            Assert.Equal(3, Languages.LanguageCodeToOcrId("xx", false));
            Assert.Null(Languages.OcrIdToLanguageCode("999", true));
            Assert.Equal("en", Languages.OcrIdToLanguageCode("999"));

            // WPS Go pens: vertical ids for Chinese and Japanese
            foreach (var code in new[] { "zh-CN", "zh-HK", "zh-TW", "en", "ja", "ko", "es", "pt" })
            {
                Assert.Equal(code, Languages.OcrIdToLanguageCodeWpsGo(Languages.LanguageCodeToOcrIdWpsGo(code, false).ToString()));
                Assert.Equal(code, Languages.OcrIdToLanguageCodeWpsGo(Languages.LanguageCodeToOcrIdWpsGo(code, true).ToString()));
            }
            Assert.Equal(new[] { 900, 901, 902, 918 }, new[] { "zh-CN", "zh-HK", "zh-TW", "ja" }.Select(c => Languages.LanguageCodeToOcrIdWpsGo(c, true)));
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
            list.Sort();
            Assert.Equal(new[] { "en", "ja", "ja", "pt", "af", "sv" }, list.Select(l => l.LanguageCode));
            Assert.Equal(Orientation.Horizontal, list[1].Orientation);
        }

        [Fact]
        public void LoggerWritesADatedFileAndDropsMoreDetailedLevels()
        {
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_NORMAL_LOG));
            try
            {
                string module = "LoggerTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Logger.WriteLog(module, LOG_LEVEL.LL_SUB_FUNC, "too detailed");
                Logger.WriteLog(module, LOG_LEVEL.LL_NORMAL_LOG, "written");
                Logger.WriteLog(module, LOG_LEVEL.LL_FORCE, "always");
                string file = Logger.GetLogPath() + module + DateTime.Now.ToString("yyyyMMdd") + ".log";
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^\[\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}:\d{3}\] \(LL_NORMAL_LOG\) written$", lines[0]);
                Assert.EndsWith("(LL_FORCE) always", lines[1]);
                File.Delete(file);
                Assert.False(Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG));
                Assert.Equal(LOG_LEVEL.LL_NORMAL_LOG, Logger.GetLogLevelNow());
            }
            finally
            {
                Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
            }
        }
    }

    [Collection("WorkingDirectory")]
    public class AdbClientTests
    {
        [Fact]
        public void FindsThePenThroughAdbAndForwardsItsPort()
        {
            // AdbClient starts platform-tools\adb.exe from the working folder, here the adb stand-in.
            // Mono looks the name up with the backslash as a folder and runs it as one file name, so
            // both are laid down (by cp: MONO_IOMAP would map the backslash).
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AdbTest_" + Guid.NewGuid().ToString("N"))).FullName;
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "adb");
            Process.Start(new ProcessStartInfo("sh", $"-c \"mkdir platform-tools && cp '{stub}' platform-tools/adb.exe && cp '{stub}' 'platform-tools\\adb.exe' && chmod +x platform-tools/adb.exe 'platform-tools\\adb.exe'\"") { UseShellExecute = false, WorkingDirectory = dir }).WaitForExit();
            string old = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                AdbDevice pen = AdbClient.GetWpsWifiUsbDevice();
                Assert.NotNull(pen);
                Assert.Equal("366361234567890", pen.SerialNumber);
                Assert.Equal(AdbState.device, pen.State);
                Assert.Equal("MSE100", pen.Model);
                Assert.Equal("1234567890", pen.GetPenIdWithoutRegion());
                Assert.True(AdbClient.ForwardPort(pen.SerialNumber, 10071));

                // a phone on the same bridge is not a pen
                Assert.False(AdbDevice.Parse("366361234567890 device product:x model:Pixel device:y").IsWpsUsb());
                Assert.Null(AdbDevice.Parse("* daemon started successfully"));
                Assert.Null(AdbDevice.Parse("ABC unauthorized usb:1").Model);
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
            }
        }
    }
}
