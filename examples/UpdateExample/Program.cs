// Does the caller's part of the auto update as 004's SollanoUpdate does: sets the four fields,
// starts the check with "<ID>_<Version>" and prints every code; at DOWNLOAD_OK it prints the memo,
// the version and the downloaded file. Usage: UpdateExample [version] (default 123).
using System;
using System.IO;
using System.Threading;
using Sollano.Update;

class Program
{
    static int Main(string[] args)
    {
        var done = new ManualResetEvent(false);
        var update = new Class_PPLiveUpdate
        {
            m_ID = "WPSGOU",
            m_Version = args.Length > 0 ? args[0] : "123",
            m_ConsolePPUpdateExe = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "ConsolePPUpdate.exe" : "ConsolePPUpdate"),
            m_FilePath = Path.Combine(Path.GetTempPath(), "Scan2PC", "Update") + Path.DirectorySeparatorChar
        };
        update.ProcessReturnEvent += (sender, code) =>
        {
            Console.WriteLine("ProcessReturnEvent " + code);
            if (code == Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK)
            {
                var tUpdate = (Class_PPLiveUpdate)sender;
                var iniInfo = tUpdate.GetIniInfo(tUpdate.GetIniFileName());
                foreach (var memo in iniInfo.m_MessageLst.datas)
                {
                    Console.WriteLine("memo (" + memo.language_code + "): " + memo.memo);
                }
                Console.WriteLine("version: " + iniInfo.m_Version);
                Console.WriteLine("file: " + tUpdate.GetUpdateFileName());
            }
            if (code != Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING)
            {
                done.Set();
            }
        };
        int rc = update.Start(update.m_ID + "_" + update.m_Version);
        Console.WriteLine("Start returned " + rc);
        // A final code is the updater's last word: it ends by itself, and is stopped only when
        // none comes in time.
        if (rc == 1 && !done.WaitOne(TimeSpan.FromMinutes(2)))
        {
            update.Stop();
        }
        return 0;
    }
}
