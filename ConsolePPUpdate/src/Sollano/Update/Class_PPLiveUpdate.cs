/*
 * Runs the external updater as a child process and relays its progress as integer codes. Start
 * hands the check to a background watcher thread. That thread takes a mutex named by the key,
 * starts the process and reads each numeric line of its standard output, raising
 * ProcessReturnEvent on that thread. It may then raise the exit code, and it closes the mutex
 * last. Start waits only until the process has been started or refused. Stop kills a running
 * process, reports DEFINE_RETCODE_OK_EXEKILLED itself and waits for the watcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ConsolePPUpdate;

namespace Sollano.Update
{
    /// <summary>
    /// The caller's side of the update check: starts ConsolePPUpdate.exe, raises each code it
    /// reports and reads back the result ini it writes in m_FilePath.
    /// </summary>
    public class Class_PPLiveUpdate
    {
        /// <summary>
        /// Negative codes are failures and codes from 10 up are outcomes; Start's own success
        /// value, 1, lies outside both ranges.
        /// </summary>
        public const int DEFINE_RETCODE_ERR_UNKNOW = -1;
        public const int DEFINE_RETCODE_ERR_MUTEX = -2;
        public const int DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR = -4;
        public const int DEFINE_RETCODE_ERR_APP_ABOUT = -5;
        public const int DEFINE_RETCODE_OK_NOUPDATE = 10;
        public const int DEFINE_RETCODE_OK_SVRBUSY = 11;
        public const int DEFINE_RETCODE_OK_DOWNLOADING = 12;
        public const int DEFINE_RETCODE_OK_DOWNLOAD_OK = 13;
        public const int DEFINE_RETCODE_OK_EXEKILLED = 14;

        public delegate void PPliveUpdateDelegate(object sender, int iRetCode);
        public event PPliveUpdateDelegate ProcessReturnEvent;

        public string m_ID = "";
        public string m_Version = "";
        public string m_ConsolePPUpdateExe = "";
        public string m_FilePath = "";

        /// <summary>
        /// Guards m_Process and m_Killed, which Stop and the watcher thread both touch.
        /// </summary>
        readonly object m_Lock = new object();
        Process m_Process;
        Thread m_Watcher;
        bool m_Killed;

        /// <summary>Starts the updater; 1 once started, DEFINE_RETCODE_ERR_MUTEX while a check with this key runs.</summary>
        public int Start(string mutexKey)
        {
            ProcessStartInfo info = new ProcessStartInfo(m_ConsolePPUpdateExe, "\"" + Class_Pojo_UpdateInfo.Encode(new Class_Pojo_UpdateInfo { MutexString = mutexKey, ID = m_ID, Version = m_Version, FilePath = m_FilePath }) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            // Start blocks on this until the watcher has set mutex and startError, so reading them
            // after Wait sees their final values.
            ManualResetEventSlim started = new ManualResetEventSlim();
            MutexCheck mutex = null;
            Exception startError = null;
            // A mutex belongs to the thread that takes it, so one thread holds it for the whole check.
            Thread watcher = new Thread(() =>
            {
                mutex = MutexCheck.Create(mutexKey);
                Process proc = null;
                try
                {
                    if (mutex != null)
                    {
                        // Resetting m_Killed and storing the process under the lock means Stop
                        // sees either no process or one whose kill will be flagged.
                        lock (m_Lock)
                        {
                            m_Killed = false;
                            m_Process = proc = Process.Start(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    startError = ex;
                }
                // Set before Watch runs, so Start returns while the updater keeps running.
                started.Set();
                if (proc != null)
                {
                    Watch(proc);
                }
                mutex?.Close();
            }) { IsBackground = true };
            m_Watcher = watcher;
            watcher.Start();
            started.Wait();
            if (startError != null)
            {
                throw startError;
            }
            return mutex == null ? DEFINE_RETCODE_ERR_MUTEX : 1;
        }

        /// <summary>Ends a running updater and releases the mutex.</summary>
        public void Stop()
        {
            bool killed = false;
            lock (m_Lock)
            {
                if (m_Process != null && !m_Process.HasExited)
                {
                    m_Killed = true;
                    m_Process.Kill();
                    killed = true;
                }
            }
            if (killed)
            {
                // Raised on the caller's thread, unlike the codes Watch raises on the watcher
                // thread.
                ProcessReturnEvent?.Invoke(this, DEFINE_RETCODE_OK_EXEKILLED);
            }
            // Skipped when Stop runs on the watcher itself, such as from a ProcessReturnEvent
            // handler, because a thread joining itself never returns.
            if (m_Watcher != null && m_Watcher != Thread.CurrentThread)
            {
                m_Watcher.Join();
            }
        }

        public string GetIniFileName()
        {
            // Plain concatenation, so m_FilePath needs its trailing separator: "C:\Upd\" with ID
            // "App" gives "C:\Upd\App_Update.ini".
            return m_FilePath + m_ID + "_Update.ini";
        }

        /// <summary>The result ini's values, with the memo list parsed; null when there is no ini.</summary>
        public Class_Update_Ini GetIniInfo(string iniFileName)
        {
            if (!File.Exists(iniFileName))
            {
                return null;
            }
            Class_Update_Ini ini = Class_Update_Ini.Get(iniFileName);
            ini.m_MessageLst = string.IsNullOrEmpty(ini.m_Message) ? null : Class_PoJo_PPMemo_List.ToObject(ini.m_Message);
            return ini;
        }

        /// <summary>The downloaded installer, named as Class_Update_Logic.DoTest names it.</summary>
        public string GetUpdateFileName()
        {
            // The version comes from the result ini, so with ID "App" and version "2.1" the name
            // is "App_2.1.exe".
            return m_FilePath + string.Format("{0}_{1}.exe", m_ID, Class_Update_Ini.Get(GetIniFileName()).m_Version);
        }

        void Watch(Process proc)
        {
            int last = 0;
            bool reported = false;
            string line;
            // ReadLine returns null once the process closes its output; lines that do not parse as
            // an integer are ignored.
            while ((line = proc.StandardOutput.ReadLine()) != null)
            {
                if (int.TryParse(line.Trim(), out int code))
                {
                    last = code;
                    reported = true;
                    ProcessReturnEvent?.Invoke(this, code);
                }
            }
            // The end of output does not mean the process has exited, so this waits until ExitCode
            // can be read.
            proc.WaitForExit();

            bool killed;
            lock (m_Lock)
            {
                killed = m_Killed;
            }
            // The exit code carries the last reported code; off Windows only its low byte survives.
            if (!killed && (!reported || (proc.ExitCode & 0xFF) != (last & 0xFF)))
            {
                // Reached when the process was not killed and either printed no code or has an
                // exit code whose low byte differs from the last printed one. With last 300 and
                // exit code 44 the code counts as already reported, since 300 & 0xFF is 44.
                ProcessReturnEvent?.Invoke(this, proc.ExitCode);
            }
        }
    }
}
