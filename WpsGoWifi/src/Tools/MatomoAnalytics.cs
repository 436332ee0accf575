/*
 * Sends usage, launch, ad-view and error reports to a remote analytics tracker on a background
 * worker, unless tracking is switched off. Init reads an opt-out flag from the current user's
 * registry, forces it on when a debugger is attached, and otherwise builds the shared Tracker from
 * a device fingerprint, the primary screen size and the OS version, then wires up the workers.
 * Each public Track or Report method checks the flag, builds an operation name or an argument
 * array, and hands it to sendWorker. SendWorker_DoWork tells the request kinds apart by array
 * length and element type and calls the matching Tracker method. Init must run before any tracking
 * call, because the tracker and workers are created only there.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Matomo analytics helper wrapper class
    /// </summary>
    internal static class MatomoAnalytics
    {
        #region - Const Variables -

        /// <summary>
        /// The server address, application name and site number go to the Tracker constructor in
        /// Init; the registry path also holds the opt-out flag and the stored device id.
        /// </summary>
        private const string SERVER_URL = @"https://analytics.vendor.example";
        private const string APP_NAME = @"Scan2PC";
        private const string REGISTRY_PATH = @"SOFTWARE\SollaNo\Scan2PC";
        private const int SITE_ID = 16;

        #endregion

        #region - Variables-

        /// <summary>
        /// Assigned only in Init when tracking is on; otherwise it stays null, and only the
        /// doNotTrack early returns in the public methods keep the worker code from reaching it.
        /// </summary>
        static Tracker tracker;
        /// <summary>
        /// Carries every request made by the public methods. A BackgroundWorker runs one job at a
        /// time, so a request made while it is busy is lost.
        /// </summary>
        static BackgroundWorker sendWorker;
        /// <summary>
        /// Its DoWork handler expects three elements: two strings and a boxed int, passed to
        /// Tracker.SendEvent.
        /// </summary>
        static BackgroundWorker eventWorker;
        /// <summary>
        /// Opt-out switch read from the registry in ReadTrackKey; when true, every public tracking
        /// method returns at once.
        /// </summary>
        static bool doNotTrack = false;

        private const bool completeLog = false;

        #endregion - Variables -

        #region - Methods -

        #region 1. Public

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Init()
        {
            // ReadTrackKey resets the flag to false before reading, so the registry value decides
            // unless the debugger check below overrides it.
            ReadTrackKey();
            if (Debugger.IsAttached)
            {
                doNotTrack = true;
            }

            // Returning here leaves the tracker and both workers null.
            if (doNotTrack)
            {
                return;
            }
            

            // Tries the stored registry id first, then a newly stored GUID, then the machine UUID;
            // see GetFingerprint.
            var fingerprint = GetFingerprint();
            // Metric indices 0 and 1 return the primary display's width and height in pixels.
            int screenWidth = GetSystemMetrics(SystemMetric.SM_CXSCREEN);
            int screenHeight = GetSystemMetrics(SystemMetric.SM_CYSCREEN);
            // GetOSVersion asks an external tool and falls back to the runtime's OS version; only
            // Major and Minor reach the tracker.
            var version = SystemInfo.GetOSVersion();
            tracker = new Tracker(SERVER_URL, SystemInfo.GetVersionInfo(), fingerprint, null, SITE_ID, APP_NAME, screenWidth, screenHeight, false, version.Major, version.Minor);

            // Cancellation is off, so a started request always runs to the end.
            sendWorker = new BackgroundWorker();
            sendWorker.WorkerSupportsCancellation = false;
            sendWorker.DoWork += SendWorker_DoWork;
            // Both workers report to the same completion handler.
            sendWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            eventWorker = new BackgroundWorker();
            eventWorker.WorkerSupportsCancellation = false;
            eventWorker.DoWork += EventWorker_DoWork;
            eventWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        #endregion

        #region 2. Private

        #region 1. Threads

        /// <summary>
        /// Tries the do work.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="op">The op.</param>
        static bool TryDoWork<T>(T op)
        where T : Enum
        {
            // The enum is wrapped in a one-element array. SendWorker_DoWork recognises it by that
            // length and by its element type. A busy worker makes this return false, and the
            // request is dropped rather than queued.
            if (!sendWorker.IsBusy)
            {
                object[] arg = { op };
                sendWorker.RunWorkerAsync(arg);
                return true;
            }

            Console.WriteLine(@"sendWorker is busy!");

            return false;
        }

        /// <summary>
        /// The list is also sent as a one-element array; the worker sends its strings in order as
        /// custom operations.
        /// </summary>
        static bool TryDoWork(List<string> customOps)
        {
            if (!sendWorker.IsBusy)
            {
                object[] arg = { customOps };
                sendWorker.RunWorkerAsync(arg);
                return true;
            }

            Console.WriteLine(@"sendWorker is busy!");

            return false;
        }

        /// <summary>
        /// A two-element array whose first element is WPS_OP.AD marks an ad view for the worker.
        /// </summary>
        static bool TrySendAdView(string adLocation)
        {
            if (!sendWorker.IsBusy)
            {
                object[] arg = { WPS_OP.AD, adLocation };
                sendWorker.RunWorkerAsync(arg);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Three strings in the order module, message, title mark an error report; the worker reads
        /// each one with an as-cast.
        /// </summary>
        static bool TrySendError(string moduleName, string errorMessage, string title)
        {
            if (!sendWorker.IsBusy)
            {
                object[] arg = { moduleName, errorMessage, title };
                sendWorker.RunWorkerAsync(arg);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on a thread-pool thread and dispatches on array length: one element means an
        /// operation or a custom-op list, two means an ad view, three means an error log. Any other
        /// length, or an argument that is not an object array, leaves the default TrackerResult
        /// unsent.
        /// </summary>
        private static void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackerResult result = new TrackerResult();
            // The connectivity check comes first, so nothing is attempted offline; the result is
            // marked OtherException with a message.
            if (!Win32.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.Message = "No internet";
                e.Result = result;
                return;
            }

            var arr = e.Argument as object[];

            if (arr != null && arr.Length == 1)
            {
                var o = arr[0];
                if (o is WPS_OP)
                {
                    WPS_OP op = (WPS_OP)o;

                    // For LaunchDaily, a Normal result is followed by a Launch send, so the first
                    // launch of a day produces two operations. The second result replaces the
                    // first.
                    result = tracker.SendOperation(op);

                    if(result.ExcptionType == TrackerExcptionType.Normal)
                    {
                        //Daily Launch app successfully
                        if(op == WPS_OP.LaunchDaily)
                        {
                            result = tracker.SendOperation(WPS_OP.Launch);
                        }
                    }
                }
                else
                {
                    var customOps = o as List<string>;
                    if (customOps != null)
                    {
                        // Stops at the first non-Normal result; later entries stay unsent, and the
                        // result is the failing one.
                        foreach (var customOp in customOps)
                        {
                            result = tracker.SendCustomOperation(customOp);
                            if (result.ExcptionType != TrackerExcptionType.Normal)
                                break;
                        }
                    }
                }
            }
            else if (arr != null && arr.Length == 2)
            {
                // Both elements must be non-null before the type test; otherwise the request ends
                // with no send.
                if (arr[0] == null || arr[1] == null)
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }

                var o = arr[0];
                // A two-element array whose first element is not WPS_OP.AD sends nothing.
                if (o is WPS_OP && (WPS_OP)o == WPS_OP.AD)
                {
                    result = tracker.SendAdView((string)arr[1]);
                }
            }
            else if (arr != null && arr.Length == 3)
            {
                var moduleName = arr[0] as string;
                var errorMessage = arr[1] as string;
                var title = arr[2] as string;
                // An as-cast gives null for a non-string, so a wrong type and a missing value both
                // end the request here without a send.
                if (moduleName == null || errorMessage == null || title == null)
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }

                result = tracker.SendErrorLog(moduleName, errorMessage, title);
            }

            e.Result = result;
        }

        /// <summary>
        /// The casts here are direct. If an element has the wrong type, the exception is thrown
        /// inside DoWork, and BackgroundWorker hands it to the completion handler's Error.
        /// </summary>
        private static void EventWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackerResult result = new TrackerResult();
            if (!Win32.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.Message = "No internet";
                e.Result = result;
                return;
            }

            var arr = e.Argument as object[];

            if (arr != null && arr.Length == 3)
            {
                if (arr[0] == null || arr[1] == null || arr[2] == null)
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    return;
                }

                result = tracker.SendEvent((string)arr[0], (string)arr[1], (int)arr[2]);
            }

            e.Result = result;
        }

        /// <summary>
        /// The as-cast yields null when DoWork stored no TrackerResult.
        /// </summary>
        static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = e.Result as TrackerResult;
        }

        #endregion

        #region 2. Tracking

        /// <summary>
        /// 追蹤功能使用率
        /// Tracks the p op.
        /// </summary>
        /// <param name="op">The op.</param>
        public static void TrackOP(WPS_OP op)
        {
            // None and LaunchDaily both go to DaliyUse, which picks LaunchDaily or Launch from the
            // stored last-launch date. Other operations are sent directly.
            if (doNotTrack)
            {
                return;
            }

            if (op == WPS_OP.None || op == WPS_OP.LaunchDaily)
            {
                DaliyUse();
                return;
            }

            TryDoWork(op);
        }

        /// <summary>
        /// 追蹤功能錯誤原因
        /// Tracks the error.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="title">The title.</param>
        public static void ReportError(string moduleName, LOG_LEVEL logLevel, string errorMessage, string title = null)
        {
            if (doNotTrack)
            {
                return;
            }

            // A report without a module name or a message is silently ignored.
            if (string.IsNullOrEmpty(moduleName) || string.IsNullOrEmpty(errorMessage))
            {
                return;
            }
            
            // The level is prefixed to the message, for example LL_ERROR_LOG with "Timeout" gives
            // "LL_ERROR_LOG/Timeout". A null title becomes empty so that the worker's three-string null
            // check passes.
            TrySendError(moduleName, logLevel.ToString() + '/' + errorMessage, string.IsNullOrEmpty(title) ? string.Empty : title);
        }

        /// <summary>
        /// 追蹤廣告觸發位置參數
        /// Tracks the view ad.
        /// </summary>
        /// <param name="adLocation">The ad location.</param>
        public static void TrackViewAd(string adLocation)
        {
            if (doNotTrack)
            {
                return;
            }

            // An empty ad location is ignored.
            if (string.IsNullOrEmpty(adLocation))
            {
                return;
            }

            TrySendAdView(adLocation);
        }

        /// <summary>
        /// 追蹤每日使用App
        /// Tracks the launch.
        /// </summary>
        /// <param name="callerName">The caller name.</param>
        public static void TrackLaunch(string callerName = null)
        {
            if (doNotTrack)
            {
                return;
            }

            // Uses the string overload, which sends the launch names as custom operations with an
            // optional caller suffix. TrackOP instead uses the parameterless overload, which sends
            // enum operations.
            DaliyUse(callerName);
        }

        /// <summary>
        /// 追蹤功能T0S
        /// Tracks the TTS.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="sourceLang">The source language.</param>
        public static void TrackTTS(SPEAK_AREA area, string sourceLang)
        {
            if (doNotTrack)
            {
                return;
            }

            // For sourceLang "en" this yields "Speak/" plus the area member name plus "/en".
            var customOp = WPS_OP.Speak.ToString()  + '/' + area.ToString() + '/' + sourceLang;
            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the connect.
        /// </summary>
        /// <param name="model">The model.</param>
        public static void TrackConnect(string model)
        {
            if (doNotTrack)
            {
                return;
            }

            // Unlike most methods here, a whitespace-only model is also ignored.
            if (string.IsNullOrWhiteSpace(model))
            {
                return;
            }

            var customOp = @"Connect" + '/' + model;
            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the ocr.
        /// </summary>
        /// <param name="sourceLang">The source language.</param>
        [Obsolete]
        public static void TrackOCR(string sourceLang)
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.OCR.ToString() + '/' + sourceLang;
            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Dict.
        /// </summary>
        /// <param name="op">The op type.</param>
        /// <param name="dict">The dictionary type.</param>
        /// <param name="sourceLang">The source language.</param>
        /// <param name="destLang">The destination language.</param>
        public static void TrackDict(WPS_OP op, WPS_DICT_TYPE dict, string sourceLang, string destLang)
        {
            if (doNotTrack)
            {
                return;
            }

            // For sourceLang "en" and destLang "ja" this yields the op and dict names followed by
            // "/From_en/To_ja".
            var customOp = op.ToString() + '/' +  dict.ToString() + "/From_" + sourceLang + "/To_" + destLang;
            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Button to Buffer.
        /// </summary>
        public static void TrackButtonToBuffer()
        {
            if (doNotTrack)
            {
                return;
            }

            // The button and file methods below send fixed strings, for example
            // "SendButton/To_Buffer" here.
            var customOp = WPS_OP.SendButton.ToString() + "/To_Buffer";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Button to App.
        /// </summary>
        public static void TrackButtonToApp()
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.SendButton.ToString() + "/To_App";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Scan to Buffer.
        /// </summary>
        public static void TrackScanToBuffer(string sourceLang)
        {
            if (doNotTrack)
            {
                return;
            }

            // For sourceLang "en" this yields "OCR/en/To_Buffer".
            var customOp = WPS_OP.OCR.ToString() + '/' + sourceLang + "/To_Buffer";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Scan to App.
        /// </summary>
        public static void TrackScanToApp(string sourceLang)
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.OCR.ToString() + '/' + sourceLang + "/To_App";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the download excerpt file.
        /// </summary>
        public static void TrackDownloadExcerpt()
        {
            if (doNotTrack)
            {
                return;
            }

            // The file operations pair an operation name with the content kind, here
            // "DownloadFile/Excerpt".
            var customOp = WPS_OP.DownloadFile.ToString() + "/Excerpt";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the inset excerppt.
        /// </summary>
        public static void TrackInsetExcerppt()
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.InsertFile.ToString() + "/Excerpt";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the download record file.
        /// </summary>
        public static void TrackDownloadRecord()
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.DownloadFile.ToString() + "/Record";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the inset record.
        /// </summary>
        public static void TrackInsetRecord()
        {
            if (doNotTrack)
            {
                return;
            }

            var customOp = WPS_OP.InsertFile.ToString() + "/Record";

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// Tracks the Search.
        /// </summary>
        public static void TrackSearch(SEARCH_TARGET target)
        {
            if (doNotTrack)
            {
                return;
            }

            // The target's enum member name follows the slash, as in "Search/" plus that name.
            var customOp = WPS_OP.Search.ToString() + "/" + target.ToString();

            TryDoWork(new List<string> { customOp });
        }

        /// <summary>
        /// 每日首次使用
        /// Dailies the use.
        /// </summary>
        static void DaliyUse()
        {
            // The last launch is cut to midnight, so the difference counts calendar days. For
            // example, a last launch at 23:50 yesterday and a current time of 00:10 gives a span
            // of 1 day and 10 minutes, so Days is 1 and LaunchDaily is sent. A stored time of
            // MinValue means no launch was ever saved. A stored time in the future gives negative
            // Days, and nothing is sent.
            try
            {
                DateTime lastLaunch = Settings.Default.LastLaunchTime;
                if (lastLaunch == DateTime.MinValue)
                {
                    TryDoWork(WPS_OP.LaunchDaily);
                }
                else
                {
                    DateTime lastLaunchTime = new DateTime(lastLaunch.Year, lastLaunch.Month, lastLaunch.Day);
                    TimeSpan timeSpan = DateTime.Now - lastLaunchTime;
                    if (timeSpan.Days >= 1 )
                    {
                        TryDoWork(WPS_OP.LaunchDaily);
                    }
                    else if(timeSpan.Days == 0)
                    {
                        TryDoWork(WPS_OP.Launch);
                    }
                }
                // The time is stored even when the worker was busy and the request was dropped.
                Settings.Default.LastLaunchTime = DateTime.Now;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                // Failures, including a failed settings save, are logged instead of reaching the
                // caller.
                Logger.WriteLog(@"Matomo", LOG_LEVEL.LL_ERROR_LOG, @"DaliyUse fail: " + ex);
            }
        }

        /// <summary>
        /// Dailies the use.
        /// </summary>
        /// <param name="callerName">The caller name.</param>
        static void DaliyUse(string callerName)
        {
            // With callerName "Main" the names become "LaunchDaily/Main" and "Launch/Main"; a null
            // or empty name leaves the bare names, because concatenating null adds nothing.
            if (!string.IsNullOrEmpty(callerName))
            {
                callerName = @"/" + callerName;
            }

            List<string> customOps = new List<string>();
            DateTime lastLaunch = Settings.Default.LastLaunchTime;
            if (lastLaunch == DateTime.MinValue)
            {
                // Both names go into one list. The worker sends them in order and skips Launch if
                // LaunchDaily fails. This overload has no try/catch, so settings errors reach the
                // caller.
                customOps.Add(WPS_OP.LaunchDaily.ToString() + callerName);
                customOps.Add(WPS_OP.Launch.ToString() + callerName);
            }
            else
            {
                DateTime lastLaunchTime = new DateTime(lastLaunch.Year, lastLaunch.Month, lastLaunch.Day);
                TimeSpan timeSpan = DateTime.Now - lastLaunchTime;
                if (timeSpan.Days >= 1)
                {
                    customOps.Add(WPS_OP.LaunchDaily.ToString() + callerName);
                    customOps.Add(WPS_OP.Launch.ToString() + callerName);
                }
                else if (timeSpan.Days == 0)
                {
                    customOps.Add(WPS_OP.Launch.ToString() + callerName);
                }
            }

            // The time is saved even when the worker is busy, and also when the list is empty
            // because Days was negative.
            TryDoWork(customOps);
            Settings.Default.LastLaunchTime = DateTime.Now;
            Settings.Default.Save();
        }
        #endregion

        /// <summary>
        /// 讀取關閉追蹤選項註冊碼
        /// Reads the track key.
        /// </summary>
        static void ReadTrackKey()
        {
            // A missing key leaves key null and o null, so tracking stays on. bool.TryParse
            // accepts "True" or "true"; any other text, such as "1", sets the out value to false.
            // Registry errors are swallowed, which also leaves tracking on.
            doNotTrack = false;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH))
                {
                    object o = key?.GetValue(@"DoNotTrack", null);
                    if (o != null)
                    {
                        Boolean.TryParse(o.ToString(), out doNotTrack);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 取得此設備的指紋碼
        /// Gets the fingerprint.
        /// </summary>
        /// <returns></returns>
        internal static string GetFingerprint()
        {
            // Reading the registry first keeps the id stable across runs. SetNewID stores a fresh
            // GUID so that later calls find it. The machine UUID is used only when both registry
            // steps give an empty string.
            string id = ReadID();
            if (string.IsNullOrEmpty(id)) id = SetNewID();
            if (string.IsNullOrEmpty(id)) id = GetWindowsUUID();

            return id;
        }

        /// <summary>
        /// Sets the new identifier.
        /// </summary>
        /// <returns></returns>
        static string SetNewID()
        {
            // The key is opened writable and created if absent. The GUID text uses the default
            // hyphenated format. Any error returns an empty string, so the caller moves on to its
            // next fallback.
            Guid guid = Guid.NewGuid();
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                using (key)
                {
                    key.SetValue(@"Uuid", guid.ToString()); //REG_SZ
                    return guid.ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the identifier.
        /// </summary>
        /// <returns></returns>
        static string ReadID()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH))
                {
                    // A missing value gives the empty default; a non-string value becomes text
                    // through ToString.
                    object o = key?.GetValue(@"Uuid", string.Empty);
                    if (o != null)
                    {
                        return o.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the uuid.
        /// </summary>
        /// <returns></returns>
        static string GetWindowsUUID()
        {
            // Runs wmic through cmd and reads all of its output. The "UUID" header is removed, and
            // the text is trimmed and upper-cased so only the value remains. Errors are not
            // caught, so a failed start reaches the caller.
            var psi = new ProcessStartInfo(@"cmd", @"/c wmic csproduct get UUID")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var proc = new Process { StartInfo = psi })
            {
                proc.Start();
                return proc.StandardOutput.ReadToEnd().Replace(@"UUID", String.Empty).Trim().ToUpper();
            }
        }

        /// <summary>
        /// Gets the frieldly identifier information.
        /// </summary>
        /// <returns></returns>
        public static string GetFrieldlyIDInfo()
        {
            // Returns a labelled block for the diagnostic text. It calls GetFingerprint, which may
            // write a new id to the registry.
            return @"[User ID]" + Environment.NewLine + GetFingerprint();
        }

        #endregion

        #region import dll
        /// <summary>
        /// Indices passed to GetSystemMetrics for the primary screen's width and height.
        /// </summary>
        internal enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1
        }

        /// <summary>
        /// GetSystemMetrics returns 0 when it fails.
        /// </summary>
        [DllImport(@"user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric smIndex);
        #endregion
        #endregion - Methods -
    }
}
