/*
 * Integration tests that drive the real ConsolePPUpdate executable, through Class_PPLiveUpdate or
 * directly, against an UpdateServer serving a temporary folder. Each test instance builds its own
 * temp root whose server folder holds a random version 124 installer, its JSON message file and a
 * tiny version 122 installer, and Dispose deletes the whole root. The server listens on the port
 * read from ConsolePPUpdate.ini beside the test binaries, so client and server meet there. Run
 * waits on ProcessReturnEvent for a final code, while RunUpdater launches the executable and
 * parses its standard output as the code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ConsolePPUpdate;
using Sollano.Update;
using Xunit;

namespace Update.Tests
{
    /// <summary>
    /// Class_PPLiveUpdate starting the real ConsolePPUpdate against the update server stand-in on the
    /// port that the shipped ConsolePPUpdate.ini names (one class: the tests share that port).
    /// </summary>
    public sealed class UpdateTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives every test instance a separate root, so runs never see each
        /// other's server or client files.
        /// </summary>
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "UpdateTests_" + Guid.NewGuid().ToString("N"));
        readonly string m_ServerFolder;
        readonly string m_Installer;

        public UpdateTests()
        {
            m_ServerFolder = Directory.CreateDirectory(Path.Combine(m_Root, "server")).FullName;
            m_Installer = Path.Combine(m_ServerFolder, "WPSGOU_124.exe");
            // The fixed seed makes the installer bytes repeatable; the tests compare its MD5 and
            // length with what the client downloads and records.
            var bytes = new byte[1500000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(m_Installer, bytes);
            File.WriteAllText(Path.Combine(m_ServerFolder, "WPSGOU_124.json"),
                "{\"datas\":[{\"language\":\"English\",\"language_code\":\"1033\",\"memo\":\"Faster scans\"}]}");
            // An older installer sits beside 124, so a caller on 123 must be offered 124 and not
            // just any file.
            File.WriteAllBytes(Path.Combine(m_ServerFolder, "WPSGOU_122.exe"), new byte[10]);
        }

        public void Dispose() => Directory.Delete(m_Root, true);

        static int ServerPort()
        {
            // Only the port of the Main/URL value is used; the server is given the port and
            // folder, never the host.
            string url = new Class_Ini(Path.Combine(AppContext.BaseDirectory, "ConsolePPUpdate.ini")).IniReadValue("Main", "URL");
            return new Uri(url).Port;
        }

        UpdateServer.UpdateServer StartServer() => new UpdateServer.UpdateServer(ServerPort(), m_ServerFolder);

        Class_PPLiveUpdate NewUpdate(string id, string version) => new Class_PPLiveUpdate
        {
            m_ID = id,
            m_Version = version,
            m_ConsolePPUpdateExe = UpdaterExe(),
            m_FilePath = Path.Combine(m_Root, "client") + Path.DirectorySeparatorChar
        };

        /// <summary>Starts a check as SollanoUpdate does and collects its codes until a final one.</summary>
        static List<int> Run(Class_PPLiveUpdate update)
        {
            var codes = new List<int>();
            var done = new ManualResetEventSlim();
            update.ProcessReturnEvent += (sender, code) =>
            {
                Assert.Same(update, sender);
                lock (codes) codes.Add(code);
                // DOWNLOADING is the only non-final code; for a caller on 123 the expected
                // sequence is DOWNLOADING then DOWNLOAD_OK, and the second one releases the wait.
                if (code != Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING) done.Set();
            };
            // Start returns 1 when the check begins; the key passed is id_version, the same form
            // CheckOutcomes uses to provoke ERR_MUTEX.
            Assert.Equal(1, update.Start(update.m_ID + "_" + update.m_Version));
            // The timeout makes a missing final code fail the test instead of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            // The pause lets any code raised after the final one arrive, so the exact-sequence
            // asserts would catch it.
            Thread.Sleep(300);
            // A copy taken under the lock keeps later handler calls from changing the list the
            // caller asserts on.
            lock (codes) return new List<int>(codes);
        }

        [Fact]
        public void NewerVersionIsDownloadedCheckedAndDescribedInTheResultIni()
        {
            using (StartServer())
            {
                var update = NewUpdate("WPSGOU", "123");
                Assert.Equal(new[] { Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING, Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK }, Run(update));

                var ini = update.GetIniInfo(update.GetIniFileName());
                Assert.Equal("124", ini.m_Version);
                Assert.Equal("Faster scans", Assert.Single(ini.m_MessageLst.datas).memo);
                Assert.Equal("1033", ini.m_MessageLst.datas[0].language_code);
                string setup = update.GetUpdateFileName();
                Assert.Equal(update.m_FilePath + "WPSGOU_124.exe", setup);
                Assert.Equal(PPMisc.GetMD5(m_Installer), PPMisc.GetMD5(setup));
                Assert.Equal(PPMisc.GetMD5(m_Installer), ini.m_MD5);
                Assert.Equal(new FileInfo(m_Installer).Length, ini.m_FileSize);
            }
        }

        [Fact]
        public void CheckOutcomes()
        {
            using (StartServer())
            {
                // the newest version on the server is the one the caller has
                Assert.Equal(new[] { Class_PPLiveUpdate.DEFINE_RETCODE_OK_NOUPDATE }, Run(NewUpdate("WPSGOU", "124")));
                // A fresh instance with the same id and version yields the same result file name,
                // so this shows no result ini was written.
                Assert.False(File.Exists(NewUpdate("WPSGOU", "124").GetIniFileName()));
                // a product the server does not know: it answers ok "false"
                Assert.Equal(new[] { Class_PPLiveUpdate.DEFINE_RETCODE_OK_SVRBUSY }, Run(NewUpdate("OTHER", "100")));

                // a second start with a key in use
                var first = NewUpdate("WPSGOU", "123");
                first.ProcessReturnEvent += (s, c) => { };
                Assert.Equal(1, first.Start("WPSGOU_123"));
                // The refusal comes back from Start itself, while the first check still holds the
                // key.
                Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX, NewUpdate("WPSGOU", "123").Start("WPSGOU_123"));
                // Stopping the first check before the server is disposed releases the key before
                // the next step.
                first.Stop();
            }
            // nothing answers on the server's port
            Assert.Equal(new[] { Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR }, Run(NewUpdate("WPSGOU", "123")));
        }

        [Fact]
        public void UpdaterRefusesABadArgumentAndAMissingCaller()
        {
            Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW, RunUpdater("not-an-update-info"));
            // The info decodes correctly, but its mutex string is new, so no running caller holds
            // it.
            string noCaller = Class_Pojo_UpdateInfo.Encode(new Class_Pojo_UpdateInfo { MutexString = "NoCaller_" + Guid.NewGuid().ToString("N"), ID = "WPSGOU", Version = "123", FilePath = m_Root });
            Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT, RunUpdater(noCaller));
        }

        static int RunUpdater(string arg)
        {
            // Quoting keeps the argument as one argument; output is redirected because the
            // executable reports its code there.
            var info = new ProcessStartInfo(UpdaterExe(), "\"" + arg + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
            using (var proc = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the child
                // while the test waits on it.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return int.Parse(output.Trim());
            }
        }

        static string UpdaterExe() => Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "ConsolePPUpdate.exe" : "ConsolePPUpdate");
    }
}
