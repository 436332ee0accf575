/*
 * Runs the background update check through Class_PPLiveUpdate and reacts to the result codes it
 * raises. RunUpdate stores the paths and callback, then Update checks the AutoUpdate setting and
 * the saved next-check time before configuring and starting the updater; results arrive in
 * m_Update_ProcessReturnEvent. A finished download becomes a localized message, the setup file
 * path and a dotted version string, all passed to the caller's delegate. "No update" and "server
 * busy" push the next check one or two days out. Connection failures retry on a timer after one to
 * ten random minutes, up to five times per process.
 */
using System;
using System.Windows;
using Sollano.Update;
using System.Timers;
using Elapsed = System.Timers.ElapsedEventArgs;

namespace WpsGoWifi.Tools
{
    class SollanoUpdate
    {
        const int WCUI_CHARSET_ENG = 1033;
        const string PRODUCT_CODE = "WPSGOU";
        const int MAX_RETRY_COUNT = 5;

        /// <summary>
        /// Static, so the retry limit is shared by every instance and is never reset within the
        /// process.
        /// </summary>
        static int m_RetryCount = 0;

        string m_ExecutablePath;
        string m_UpdateFilePath;
        string m_mutexKey;
        System.Timers.Timer m_RetryTimer;
        Class_PPLiveUpdate m_Update;
        /// <summary>
        /// Receives the chosen release-note text, the downloaded setup file path and the version
        /// formatted by GetVersion.
        /// </summary>
        public delegate void UpdateReturnDelegate(string tmpMessage, string setupFilePath, string version);
        UpdateReturnDelegate m_UpdateReturn;

        public void RunUpdate(string executablePath, string updateFilePath, UpdateReturnDelegate updateReturn )
        {
            m_ExecutablePath = executablePath;
            m_UpdateFilePath = updateFilePath;
            m_UpdateReturn = updateReturn;
            Update();
        }

        private void Update()
        {
            if (!Properties.Settings.Default.AutoUpdate)
                return;

            // Skips the check while the current time is earlier than the NextUpdateTime saved by
            // SetNextUpdateDay.
            if (DateTime.Compare(DateTime.Now, Properties.Settings.Default.NextUpdateTime) < 0)
                return;
            WriteLog("Update...", LOG_LEVEL.LL_TRACE_LOG);

            // do update here
            m_Update = new Class_PPLiveUpdate();

            if (m_Update != null)
            {
                var tmpAppPath = m_ExecutablePath + @"AutoUpdate\ConsolePPUpdate.exe";
                WriteLog("m_ConsolePPUpdateExe = " + tmpAppPath, LOG_LEVEL.LL_TRACE_LOG);
                m_Update.m_ID = PRODUCT_CODE;
                WriteLog("m_ID = " + m_Update.m_ID, LOG_LEVEL.LL_TRACE_LOG);
                m_Update.m_Version = SystemInfo.GetUpdateVersionInfo();
                WriteLog("m_Version = " + m_Update.m_Version, LOG_LEVEL.LL_TRACE_LOG);
                m_Update.m_ConsolePPUpdateExe = tmpAppPath;
                m_Update.m_FilePath = m_UpdateFilePath; // download and install here
                WriteLog("m_FilePath = " + m_UpdateFilePath, LOG_LEVEL.LL_TRACE_LOG);
                m_Update.ProcessReturnEvent += new Class_PPLiveUpdate.PPliveUpdateDelegate(m_Update_ProcessReturnEvent);
                m_mutexKey = m_Update.m_ID + "_" + m_Update.m_Version;
                WriteLog("mutexKey = " + m_mutexKey, LOG_LEVEL.LL_TRACE_LOG);

                try
                {
                    // Start's return value is only logged: any value other than 1 is recorded as a
                    // serious error, and the update flow itself continues only through
                    // ProcessReturnEvent.
                    int rc = m_Update.Start(m_mutexKey);
                    if (rc != 1)
                    {
                        WriteLog("m_Update.Start(m_mutexKey) code=" + rc.ToString(), LOG_LEVEL.LL_SERIOUS_ERROR);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Class_PPLiveUpdate start error: " + ex?.ToString(), LOG_LEVEL.LL_SERIOUS_ERROR);
                }
            }
            WriteLog("Update...done.", LOG_LEVEL.LL_TRACE_LOG);
        }

        void m_Update_ProcessReturnEvent(object sender, int iRetCode)
        {
            // Ignores every result once AutoUpdate is off, so no dialog callback, retry or
            // rescheduling happens.
            if (!Properties.Settings.Default.AutoUpdate)
                return;

            if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW)
            {
                WriteLog("DEFINE_RETCODE_ERR_UNKNOW", LOG_LEVEL.LL_SERIOUS_ERROR);
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX)
            {
                WriteLog("DEFINE_RETCODE_ERR_MUTEX", LOG_LEVEL.LL_SERIOUS_ERROR);
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT)
            {
                WriteLog("DEFINE_RETCODE_ERR_APP_ABOUT", LOG_LEVEL.LL_SERIOUS_ERROR);
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_NOUPDATE)
            {
                WriteLog("DEFINE_RETCODE_OK_NOUPDATE", LOG_LEVEL.LL_SUB_FUNC);
                // No update: the next check moves one or two days ahead and the update directory
                // is deleted.
                SetNextUpdateDay();
                DelFile();
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_SVRBUSY)
            {
                WriteLog("DEFINE_RETCODE_OK_SVRBUSY", LOG_LEVEL.LL_SUB_FUNC);
                // Server busy only reschedules; the update directory is kept.
                SetNextUpdateDay();
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING)
            {
                WriteLog("DEFINE_RETCODE_OK_DOWNLOADING", LOG_LEVEL.LL_SUB_FUNC);
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK)
            {
                // Without a caller callback, a finished download is ignored without any log entry.
                if (m_UpdateReturn != null)
                {
                    var tUpdate = (Class_PPLiveUpdate)sender;
                    var iniFileName = tUpdate.GetIniFileName();
                    var iniInfo = tUpdate.GetIniInfo(iniFileName);

                    if (iniInfo != null)
                    {
                        var setupFilePath = tUpdate.GetUpdateFileName();

                        if (System.IO.File.Exists(setupFilePath))
                        {
                            if (iniInfo.m_MessageLst?.datas != null)
                            {
                                int nCnt = iniInfo.m_MessageLst.datas.Count;
                                if (nCnt > 0)
                                {
                                    // The first message is the default. The loop below overwrites
                                    // it with each entry whose parsed language code matches the UI
                                    // language, so among duplicates the last match wins.
                                    string tmpMessage = iniInfo.m_MessageLst.datas[0].memo;
                                    int uiLang = SystemInfo.GetUiLanguage();

                                    bool foundLangMsg = false;
                                    int langInt;
                                    for (int i = 0; i < nCnt; i++)
                                    {
                                        langInt = (int)new System.ComponentModel.Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);

                                        if (uiLang == langInt)
                                        {
                                            tmpMessage = iniInfo.m_MessageLst.datas[i].memo;

                                            foundLangMsg = true;
                                        }
                                    }

                                    // With no UI-language entry, the entry whose code equals
                                    // WCUI_CHARSET_ENG is used, again the last one; if none
                                    // matches, tmpMessage still holds the first entry's memo.
                                    if (!foundLangMsg)
                                    {
                                        // set eng message
                                        for (int i = 0; i < nCnt; i++)
                                        {
                                            langInt = (int)new System.ComponentModel.Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);

                                            if (WCUI_CHARSET_ENG == langInt)
                                                tmpMessage = iniInfo.m_MessageLst.datas[i].memo;
                                        }

                                        // set first language message
                                        if (tmpMessage.Length == 0)
                                            tmpMessage = iniInfo.m_MessageLst.datas[0].memo;
                                    }

                                    var version = GetVersion(iniInfo.m_Version);

                                    // Returning here skips the failure log below; a null ini
                                    // result, a missing setup file or an empty message list falls
                                    // through to it instead.
                                    m_UpdateReturn(tmpMessage, setupFilePath, version);
                                    return;
                                }
                            }
                        }
                    }

                    WriteLog("DEFINE_RETCODE_OK_DOWNLOAD_OK, read file fail!", LOG_LEVEL.LL_SERIOUS_ERROR);
                }
            }
            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR)
            {
                WriteLog("DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR", LOG_LEVEL.LL_SERIOUS_ERROR);
                // Only the cannot-connect code schedules a retry; the other error codes are just
                // logged.
                Retry();
            }

            else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_EXEKILLED)
            {
                WriteLog("DEFINE_RETCODE_OK_EXEKILLED", LOG_LEVEL.LL_SUB_FUNC);
            }
            else
            {
                WriteLog("ProcessReturnEvent unhandled code:" + iRetCode.ToString(), LOG_LEVEL.LL_SUB_FUNC);
            }
        }

        private void Retry()
        {
            // Up to MAX_RETRY_COUNT timed retries are made; once the shared counter reaches it,
            // the next check is pushed one or two days out instead.
            if (m_RetryCount < MAX_RETRY_COUNT)
            {
                // The timer is created and its Elapsed handler attached only once, so repeated
                // retries reuse it without stacking handlers.
                if (m_RetryTimer == null)
                {
                    m_RetryTimer = new System.Timers.Timer();
                    m_RetryTimer.Elapsed += new ElapsedEventHandler(OnRetryTimedEvent);
                }

                // Random waiting for one to ten min.
                var random = new Random();
                // Random.Next's upper bound is exclusive, giving 1 to 10; for 3 the interval below
                // is 60000 * 3 = 180000 ms.
                var retryMinute = random.Next(1, 11);

                m_RetryTimer.Interval = 60000 * retryMinute;
                m_RetryTimer.Enabled = true;
                m_RetryTimer.Start();
                m_RetryCount++;
            }
            else
                SetNextUpdateDay();
        }

        private void OnRetryTimedEvent(Object source, Elapsed e)
        {
            // System.Timers.Timer repeats by default, so it is stopped first to make each retry
            // fire once; this handler runs on a thread-pool thread.
            m_RetryTimer.Enabled = false;
            m_RetryTimer.Stop();

            // AutoUpdate is read again because it may have been switched off during the wait, for
            // example from the update dialog's checkbox.
            if (!Properties.Settings.Default.AutoUpdate)
                return;

            // Goes through RunUpdate and Update again, so the AutoUpdate and NextUpdateTime checks
            // apply and a new Class_PPLiveUpdate is created and subscribed.
            RunUpdate(m_ExecutablePath, m_UpdateFilePath, m_UpdateReturn);
        }

        private static void SetNextUpdateDay()
        {
            var random = new Random();
            // Next(1, 3) yields 1 or 2, so the saved time is one or two days from now, and it is
            // saved at once so it persists.
            var dayCount = random.Next(1, 3);

            var nextCheckDay = DateTime.Now.AddDays(dayCount);

            Properties.Settings.Default.NextUpdateTime = nextCheckDay;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stops a pending retry and the running updater; any exception is logged, not rethrown.
        /// </summary>
        public void Abort()
        {
            try
            {
                if (m_RetryTimer != null)
                {
                    m_RetryTimer.Enabled = false;
                    m_RetryTimer.Stop();
                }

                m_Update?.Stop();
            }
            catch (Exception ex)
            {
                WriteLog("Abort() error: " + ex?.Message, LOG_LEVEL.LL_SERIOUS_ERROR);
            }
        }

        private void DelFile()
        {
            try
            {
                // Deletes the whole update directory given to RunUpdate, including its contents; a
                // missing directory is skipped and errors are only logged.
                if (System.IO.Directory.Exists(m_UpdateFilePath))
                {
                    System.IO.Directory.Delete(m_UpdateFilePath, recursive: true);
                }
            }
            catch (Exception ex)
            {
                WriteLog("DelFile() error: " + ex?.Message, LOG_LEVEL.LL_SERIOUS_ERROR);
            }
        }

        private static string GetVersion(string rawVersion)
        {
            var ret = "v";
            // to format like "v4.7.24.16"
            for (int i = 0; i < rawVersion.Length; i++)
            {
                ret += rawVersion[i];
                if( i < (rawVersion.Length - 1))
                {
                    ret += '.';
                }
            }

            return ret;
        }
        private static void WriteLog(string log, LOG_LEVEL level)
        {
            Logger.WriteLog("AutoUpdate", level, log);
        }
    }
}
