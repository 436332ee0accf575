using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace CommonLog
{
    /// <summary>
    /// Writes log lines as "[yyyy/MM/dd HH:mm:ss:fff] (LL_NAME) message", one file per module per
    /// day ("&lt;module&gt;&lt;yyyyMMdd&gt;.log"). Lines are queued and a background thread appends them.
    /// </summary>
    public static class WSLog
    {
        /// <summary>
        /// When set, the writer thread ends as soon as the queue is empty.
        /// </summary>
        public static bool stopAfterConsumed = false;

        private static readonly ConcurrentQueue<Tuple<string, string>> s_Queue = new ConcurrentQueue<Tuple<string, string>>();
        private static readonly AutoResetEvent s_Queued = new AutoResetEvent(false);
        private static readonly object s_Lock = new object();
        private static Thread s_Writer = null;

        /// <summary>
        /// LocalAppData\SollaNo\&lt;appName&gt;\Log\, writing every level up to LL_TRACE_LOG.
        /// </summary>
        public static EnviObj CreateEnvironmentObject(string appName)
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SollaNo", appName, "Log") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(logPath);
            return new EnviObj
            {
                LogPath = logPath,
                SystemLogLevel = LOG_LEVEL.LL_TRACE_LOG,
                ProgramPath = AppDomain.CurrentDomain.BaseDirectory
            };
        }

        /// <summary>
        /// Queues msg when its level is set and not above the environment's level.
        /// </summary>
        public static void WriteLog(EnviObj enviObj, string module, LOG_LEVEL level, string msg)
        {
            if (enviObj == null || level == LOG_LEVEL.LL_UNSPECIFIED || level > enviObj.SystemLogLevel)
            {
                return;
            }
            DateTime now = DateTime.Now;
            string file = Path.Combine(enviObj.LogPath, module + now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            string line = string.Format("[{0}] ({1}) {2}", now.ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture), level, msg);
            s_Queue.Enqueue(Tuple.Create(file, line));
            lock (s_Lock)
            {
                if (s_Writer == null)
                {
                    s_Writer = new Thread(Consume) { IsBackground = true, Name = "WSLog" };
                    s_Writer.Start();
                }
            }
            s_Queued.Set();
        }

        private static void Consume()
        {
            while (true)
            {
                Tuple<string, string> item;
                while (s_Queue.TryDequeue(out item))
                {
                    try
                    {
                        File.AppendAllText(item.Item1, item.Item2 + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        // A log that cannot be written is dropped; logging never stops the caller.
                    }
                }
                lock (s_Lock)
                {
                    if (stopAfterConsumed && s_Queue.IsEmpty)
                    {
                        s_Writer = null;
                        return;
                    }
                }
                s_Queued.WaitOne(200);
            }
        }
    }
}
