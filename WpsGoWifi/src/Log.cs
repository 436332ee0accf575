using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace WpsGoWifi
{
    /// <summary>
    /// 錯誤等級enum
    /// </summary>
    public enum LOG_LEVEL
    {
        /// <summary>
        /// Levels rise with verbosity: a message is written only when its level is at or below the
        /// configured level, so 1 writes the least and 5 the most.
        /// </summary>
        LL_SERIOUS_ERROR = 1,                           //嚴重錯誤(例戶端已無法工作執行)
        LL_ERROR_LOG     = 2,                           //一般錯誤(例傳送錯誤訊息給用戶端)
        LL_NORMAL_LOG    = 3,                           //記錄動作(例用戶端丟了一個結束訊息)
        LL_SUB_FUNC      = 4,                           //子功能內部程式記錄
        LL_TRACE_LOG     = 5,                           //子功能內部程式追蹤記錄
        LL_FORCE         = 0                            //always written, whatever the level
    };

    /// <summary>
    /// Manage the log.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One lock for every log file, so concurrent writers from the read loop and the UI never
        /// interleave lines within a file.
        /// </summary>
        static readonly object m_sLockFlag = new object();

        private const string LOGPATH = "\\ExampleVendor\\Scan2PC\\Log\\";
        internal const string SUB_KEY_PATH = @"SOFTWARE\ExampleVendor\Scan2PC";

        /// <summary>
        /// Zero means not yet read; the first IsNeedWritelog call loads the level from the
        /// registry, and WriteLevel overwrites it afterwards.
        /// </summary>
        private static int _log_level = 0;      // Will always set another value after init.

        /// <summary>
        /// 取得Log處理路徑
        /// </summary>
        /// <returns>路徑</returns>
        public static string GetLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + LOGPATH;
        }

        /// <summary>
        /// Write a log to a file.
        /// </summary>
        /// <param name="FileName">Save log path.</param>
        /// <param name="level">Log level.</param>
        /// <param name="log">Log message.</param>
        public static void WriteLog(string FileName, LOG_LEVEL level, string log)
        {
            if (IsNeedWritelog(level))                  // 判斷是否寫log
            {
                string logPath = GetLogPath();
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                string sExt = Path.GetExtension(FileName);
                string sFileName = Path.GetFileNameWithoutExtension(FileName);
                // A date suffix gives a new file each day, e.g. "ADB" on 2024-03-05 becomes
                // "ADB20240305.log".
                string sDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                if(String.IsNullOrEmpty(sExt))
                {
                    sExt = ".log";
                }
                // The date goes between the base name and the extension, so "Tcp.txt" becomes
                // "Tcp20240305.txt".
                string fnFileName = logPath + sFileName + sDate + sExt;

                lock (m_sLockFlag)
                {
                    // Logging failures such as a locked or read-only file are swallowed so the
                    // caller is never interrupted by a log write.
                    try
                    {
                        using (StreamWriter w = File.AppendText(fnFileName))
                        {
                            w.WriteLine("[{0}] ({1}) {2}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture), level, log);
                            w.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Check whether to write the log.
        /// </summary>
        /// <param name="iLevel">Log level.</param>
        /// <returns>If true write log, otherwise is false.</returns>
        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            // The registry is read once; later registry edits are not seen until WriteLevel runs
            // or the process restarts.
            if(_log_level == 0)
            {
                _log_level = (int)GetLogLevel();
            }
            // A larger enum value means more detail, so a message above the configured level is
            // dropped.
            if (iLevel > (LOG_LEVEL)_log_level)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the log level that application is using.
        /// </summary>
        /// <returns></returns>
        public static LOG_LEVEL GetLogLevelNow()
        {
            // Clamps to 1..5 so callers get a defined enum even before the level has been loaded,
            // when it is still 0.
            if (_log_level > 4)
                return LOG_LEVEL.LL_TRACE_LOG;
            else if (_log_level < 1)
                return LOG_LEVEL.LL_SERIOUS_ERROR;
            else
                return (LOG_LEVEL)_log_level;
        }

        /// <summary>
        /// Get log level from the registry.
        /// </summary>
        public static LOG_LEVEL GetLogLevel()
        {
            int level = 0;
            {
                try
                {
                    RegistryKey bkrgKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                    if (bkrgKey != null)
                    {
                        object val = bkrgKey.GetValue("LogLevel");      // Try to get log level from registry.

                        // It use RegistryValueKind.DWORD to write to the registry, so it must to read as DWORD.
                        if (val != null)
                        {
                            // A value of any other kind, for example a string "3", is treated as
                            // absent and falls back to the default below.
                            if (bkrgKey.GetValueKind("LogLevel") != Microsoft.Win32.RegistryValueKind.DWord)
                            {
                                level = 0;
                            }
                            else
                            {
                                level = Convert.ToInt32(val);               // Get the value.
                            }
                        }
                        else
                        {
                            // Cannot get value from registry.
                            level = 0;
                        }

                        bkrgKey.Close();
                        bkrgKey.Dispose();
                        bkrgKey = null;
                    }
                }
                catch
                {
                }
            }
            // Missing, unreadable or out-of-range values all become LL_ERROR_LOG; 5 is also
            // rejected here, so trace logging cannot be enabled from the registry.
            level = (level == 0) ? (int)LOG_LEVEL.LL_ERROR_LOG : level;
            level = (level > 4 || level < 1) ? (int)LOG_LEVEL.LL_ERROR_LOG : level;
            return (LOG_LEVEL)level;
        }

        /// <summary>
        /// Writes the log level to the registry.
        /// </summary>
        /// <param name="level">
        /// The log level. If you insert a value that is invalid, the write operation will fail.
        /// The default level value is 4.
        /// </param>
        /// <returns>
        /// true if success. false if fail.
        /// </returns>
        public static bool WriteLevel(LOG_LEVEL level = LOG_LEVEL.LL_SUB_FUNC)
        {
            int intLevel = (int)level;

            // Only 1..4 are accepted, matching what GetLogLevel will read back; LL_TRACE_LOG is
            // refused.
            if (intLevel > 4 || intLevel < 1)
            {
                // Insert invalid value.
                return false;
            }

            try
            {
                // Open the key. If not exist then create it.
                RegistryKey bkrgKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH, true);
                if (bkrgKey != null)
                {
                    bkrgKey.SetValue("LogLevel", intLevel);
                    bkrgKey.Close();
                    bkrgKey.Dispose();
                    bkrgKey = null;
                }
                else
                {
                    // The key does not exist yet, so it is created with write access before the
                    // value is set.
                    bkrgKey = Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (bkrgKey != null)
                    {
                        bkrgKey.SetValue("LogLevel", intLevel);
                        bkrgKey.Close();
                        bkrgKey.Dispose();
                        bkrgKey = null;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            // The cached level changes only after the registry write succeeds, so the file and the
            // process stay in agreement.
            _log_level = intLevel;
            return true;
        }

        /// <summary>
        /// Tries to set default log level registry value. Will write the default value if
        /// the original is invalid.
        /// </summary>
        public static bool TrySetDefaultLogLevel()
        {
            bool isOriginValueValid = false;

            try
            {
                RegistryKey bkrgKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (bkrgKey != null)
                {
                    object val = bkrgKey.GetValue("LogLevel");
                    if (val != null && bkrgKey.GetValueKind("LogLevel") == RegistryValueKind.DWord)
                    {
                        int logLevel = Convert.ToInt32(val);
                        // Uses the same 1..4 range as GetLogLevel, so any value kept here is one
                        // that GetLogLevel will honour.
                        if (logLevel > 0 && logLevel <= 4)
                        {
                            isOriginValueValid = true;
                        }
                    }

                    bkrgKey.Close();
                    bkrgKey.Dispose();
                }
            }
            catch
            {
            }

            // Write the default value if needed.
            if (isOriginValueValid)
            {
                return true;        // There is already a valid value.
            }

            // Overwrites a missing, wrong-kind or out-of-range value with 4.
            return WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
        }
    }

}
