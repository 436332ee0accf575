/*
 * Turns text into speech: a native engine wrapper writes a .wav file into a temp folder, and a WPF
 * MediaPlayer plays that file. When the engine reports a missing speech runtime or language, an
 * elevated helper installer is started. Init must run before StartSpeak, since it creates the
 * player on the dispatcher thread, initialises the engine and sets the output folder; UnInit
 * releases engine and player again. StartSpeak maps a language code to an engine id, synthesises,
 * then replaces whatever is playing and deletes the previous file. Results reach the UI only
 * through static events: SpeakCompleted when playback ends, and TtsHideWindow and TtsShowWindow
 * around an install, the latter carrying an error text or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Translate
{
    class TTS
    {
        /// <summary>
        /// The embedded quotes make the name one quoted first argument on the helper's command
        /// line.
        /// </summary>
        private const string PRODUCT_NAME = "\"WPS_WiFi\"";
        public const string Arg_Check2010AndRuntime = "6666";
        /// <summary>
        /// Action selectors passed, quoted, as the helper's third argument. InstallFullLanguages
        /// sends Arg_DownLoadAndInstallTTS; InstallMissingLanguages sends Arg_InstallSingleLang
        /// followed by the engine id.
        /// </summary>
        public const string Arg_DownLoadAndInstallTTS = "6667";
        public const string Arg_InstallSingleLang = "6668";

        /// <summary>
        /// Installer exit code for success.
        /// </summary>
        public const int RESULT_SUCCEED = 1000;
        /// <summary>
        /// Helper exit codes that P_Exited turns into messages; RESULT_SUCCEED and any code not
        /// listed among these give a null message.
        /// </summary>
        public const int RESULT_FAILED = 0;

        public const int error_Terminate_FAILED = 1;
        public const int error_AbortInstall = -100;
        public const int error_AbortDownload = -101;
        public const int error_DownloadFailed = -102;
        public const int error_Unknown = -103;
        
        /// <summary>
        /// Engine language ids. A value of -1 marks a language without an engine voice:
        /// IsLangSupport returns -1 for it and StartSpeak refuses it.
        /// </summary>
        public const int PPONLINETTS_LANG_AFRIKAANS = -1;
        public const int PPONLINETTS_LANG_ALBANIAN = -1;
        public const int PPONLINETTS_LANG_ARABIC = -1;
        public const int PPONLINETTS_LANG_CATALAN = 4;
        public const int PPONLINETTS_LANG_CHINESE_SIMPLIFIED = 5;
        public const int PPONLINETTS_LANG_CHINESE_TRADITIONAL = 6;
        public const int PPONLINETTS_LANG_CROATIAN = -1;
        public const int PPONLINETTS_LANG_CZECH = -1;
        public const int PPONLINETTS_LANG_DANISH = 9;
        public const int PPONLINETTS_LANG_DUTCH = 10;
        public const int PPONLINETTS_LANG_ENGLISH = 11;
        public const int PPONLINETTS_LANG_FINNISH = 12;
        public const int PPONLINETTS_LANG_FRENCH = 13;
        public const int PPONLINETTS_LANG_GERMAN = 14;
        public const int PPONLINETTS_LANG_GREEK = -1;
        public const int PPONLINETTS_LANG_HINDI = -1;
        public const int PPONLINETTS_LANG_HUNGARIAN = -1;
        public const int PPONLINETTS_LANG_ICELANDIC = -1;
        public const int PPONLINETTS_LANG_INDONESIAN = -1;
        public const int PPONLINETTS_LANG_ITALIAN = 20;
        public const int PPONLINETTS_LANG_JAPANESE = 21;
        public const int PPONLINETTS_LANG_KOREAN = 22;
        public const int PPONLINETTS_LANG_LATVIAN = -1;
        public const int PPONLINETTS_LANG_MACEDONIAN = -1;
        public const int PPONLINETTS_LANG_MALAY = -1;
        public const int PPONLINETTS_LANG_NORWEGIAN = 26;
        public const int PPONLINETTS_LANG_POLISH = 27;
        public const int PPONLINETTS_LANG_PORTUGUESE = 28;
        public const int PPONLINETTS_LANG_ROMANIAN = -1;
        public const int PPONLINETTS_LANG_RUSSIAN = 30;
        public const int PPONLINETTS_LANG_SERBIAN = -1;
        public const int PPONLINETTS_LANG_SLOVAK = -1;
        public const int PPONLINETTS_LANG_SPANISH = 33;
        public const int PPONLINETTS_LANG_SWAHILI = -1;
        public const int PPONLINETTS_LANG_SWEDISH = 35;
        public const int PPONLINETTS_LANG_TURKISH = -1;
        public const int PPONLINETTS_LANG_VIETNAMESE = -1;
        public const int PPONLINETTS_LANG_WELSH = -1;

        public const int PPONLINETTS_LANG_CHINESE_HK = 39;

        public const int PPONLINETTS_ERROR_SUCCESS = 0;
        public const int PPONLINETTS_ERROR_FAIL = 1;
        public const int PPONLINETTS_ERROR_NETUNAVAILABLE = 2;
        public const int PPONLINETTS_ERROR_PARAMETER_INVALID = 3;

        public const int SOLLANO_ONLINETTS_MAXSTRINGLENGTH = 300;
        /// <summary>
        /// Joined by plain concatenation rather than Path.Combine, so the path relies on
        /// BaseDirectory ending with a separator.
        /// </summary>
        private static readonly string helperPath = AppDomain.CurrentDomain.BaseDirectory + @"TTS\ppmsttsautorun.exe";

        /// <summary>
        /// Created and initialised once by Init, uninitialised and cleared by UnInit. StartSpeak
        /// uses it without a null check, so speaking before Init throws inside StartSpeak's try and
        /// returns false.
        /// </summary>
        private static ppspttsnet.ppspttsnet_Class g_ppspttsnetClass = null;
        /// <summary>
        /// Ends with a backslash so StartSpeak can append the file name directly; it is set even
        /// when the folder could not be created.
        /// </summary>
        private static string g_strAudioFilePath = null;
        // The file playing now; it is deleted once the next speech has closed it.
        private static string g_strPlayingAudioFile = null;

        /// <summary>
        /// MediaPlayer is a WPF dispatcher object tied to its creating thread, which is why Init
        /// and UnInit touch it through the UI dispatcher. StartSpeak and StopSpeak call it
        /// directly.
        /// </summary>
        private static MediaPlayer mediaPlayer = null;

        /// <summary>
        /// Raised with a null sender and null args, so handlers must not rely on either.
        /// </summary>
        public static event EventHandler SpeakCompleted;

        /// <summary>
        /// Raised just before an installer is launched.
        /// </summary>
        public static event EventHandler TtsHideWindow;

        /// <summary>
        /// Return codes of TTSToAudioFile as StartSpeak reads them. Only -2 and -3 start an
        /// installer; every other nonzero code is just logged and makes StartSpeak return false.
        /// </summary>
        private enum TTS_Status : int
        {
            Err_Succeed = 0,
            Err_OutOfRange_LangId = -1,
            Err_MSSpeechPlatformRuntimeNotInstalled = -2,
            Err_MSSpeechPlatformRuntimLanguageNotInstalled = -3,
            Err_NullOrEmptyParameter = -4,
            Err_SomeAppUsingCannotAccessTheWaveFile = -5,
            Err_Unknown = -6,
        }

        public List<string> SpeakList = new List<string>();
        public TTS()
        {
        }

        public static void Init()
        {
            void initAction()
            {
                // UnInit closes the player but keeps the object, so a later Init reuses it and
                // does not attach MediaEnded a second time.
                if (mediaPlayer == null)
                {
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
                }
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Init...");
            // Runs the player setup directly when already on the UI thread, otherwise through a
            // blocking Invoke; both paths need a running WPF Application.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                initAction();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(initAction);
            }
            // Unlike the player, the engine is created and initialised on the calling thread.
            if (g_ppspttsnetClass == null)
            {
                g_ppspttsnetClass = new ppspttsnet.ppspttsnet_Class();
                g_ppspttsnetClass.Initialize();
            }

            // Recomputed on every Init. A failure to create the folder is only logged, which
            // leaves StartSpeak to fail later when it writes there.
            g_strAudioFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\PPTTS\";
            if (!System.IO.Directory.Exists(g_strAudioFilePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(g_strAudioFilePath);
                }
                catch (Exception e)
                {
                    WriteLog(LOG_LEVEL.LL_ERROR_LOG, "Cannot create temp direcroty: " + e);
                }
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Init... done.");
        }

        public static void UnInit()
        {
            // The engine reference is cleared so the next Init builds a fresh engine; the player
            // is stopped and closed but kept.
            void uninitAction()
            {
                g_ppspttsnetClass?.Uninitialize();
                g_ppspttsnetClass = null;
                mediaPlayer?.Stop();
                mediaPlayer?.Close();
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Uninit...");
            if (Application.Current.Dispatcher.CheckAccess())
            {
                uninitAction();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(uninitAction);
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Uninit... done.");
        }

        /// <summary>
        /// Compares codes exactly, since string.Equals is ordinal and case-sensitive. Example: "de"
        /// gives 14, while "de-DE" or "DE" fall through to -1. "ar" matches, but its constant is
        /// -1, so it counts as unsupported as well.
        /// </summary>
        public static int IsLangSupport(string langCode)
        {
            if (string.IsNullOrEmpty(langCode))
                return -1;

            int iLang;	
            if (langCode.Equals("af"))
                iLang = PPONLINETTS_LANG_AFRIKAANS;
            else if (langCode.Equals("sq"))
                iLang = PPONLINETTS_LANG_ALBANIAN;
            else if (langCode.Equals("ar"))
                iLang = PPONLINETTS_LANG_ARABIC;
            else if (langCode.Equals("ca"))
                iLang = PPONLINETTS_LANG_CATALAN;
            else if (langCode.Equals("zh-CN"))
                iLang = PPONLINETTS_LANG_CHINESE_SIMPLIFIED;
            else if (langCode.Equals("zh-TW"))
                iLang = PPONLINETTS_LANG_CHINESE_TRADITIONAL;
            else if (langCode.Equals("zh-HK"))
                iLang = PPONLINETTS_LANG_CHINESE_HK;
            else if (langCode.Equals("hr"))
                iLang = PPONLINETTS_LANG_CROATIAN;
            else if (langCode.Equals("cs"))
                iLang = PPONLINETTS_LANG_CZECH;
            else if (langCode.Equals("da"))
                iLang = PPONLINETTS_LANG_DANISH;
            else if (langCode.Equals("nl"))
                iLang = PPONLINETTS_LANG_DUTCH;
            else if (langCode.Equals("en"))
                iLang = PPONLINETTS_LANG_ENGLISH;
            else if (langCode.Equals("fi"))
                iLang = PPONLINETTS_LANG_FINNISH;
            else if (langCode.Equals("fr"))
                iLang = PPONLINETTS_LANG_FRENCH;
            else if (langCode.Equals("de"))
                iLang = PPONLINETTS_LANG_GERMAN;
            else if (langCode.Equals("el"))
                iLang = PPONLINETTS_LANG_GREEK;
            else if (langCode.Equals("hi"))
                iLang = PPONLINETTS_LANG_HINDI;
            else if (langCode.Equals("hu"))
                iLang = PPONLINETTS_LANG_HUNGARIAN;
            else if (langCode.Equals("is"))
                iLang = PPONLINETTS_LANG_ICELANDIC;
            else if (langCode.Equals("id"))
                iLang = PPONLINETTS_LANG_INDONESIAN;
            else if (langCode.Equals("it"))
                iLang = PPONLINETTS_LANG_ITALIAN;
            else if (langCode.Equals("ja"))
                iLang = PPONLINETTS_LANG_JAPANESE;
            else if (langCode.Equals("ko"))
                iLang = PPONLINETTS_LANG_KOREAN;
            else if (langCode.Equals("lv"))
                iLang = PPONLINETTS_LANG_LATVIAN;
            else if (langCode.Equals("mk"))
                iLang = PPONLINETTS_LANG_MACEDONIAN;
            else if (langCode.Equals("ms"))
                iLang = PPONLINETTS_LANG_MALAY;
            else if (langCode.Equals("no"))
                iLang = PPONLINETTS_LANG_NORWEGIAN;
            else if (langCode.Equals("pl"))
                iLang = PPONLINETTS_LANG_POLISH;
            else if (langCode.Equals("pt"))
                iLang = PPONLINETTS_LANG_PORTUGUESE;
            else if (langCode.Equals("ro"))
                iLang = PPONLINETTS_LANG_ROMANIAN;
            else if (langCode.Equals("ru"))
                iLang = PPONLINETTS_LANG_RUSSIAN;
            else if (langCode.Equals("sr"))
                iLang = PPONLINETTS_LANG_SERBIAN;
            else if (langCode.Equals("sk"))
                iLang = PPONLINETTS_LANG_SLOVAK;
            else if (langCode.Equals("es"))
                iLang = PPONLINETTS_LANG_SPANISH;
            else if (langCode.Equals("sw"))
                iLang = PPONLINETTS_LANG_SWAHILI;
            else if (langCode.Equals("sv"))
                iLang = PPONLINETTS_LANG_SWEDISH;
            else if (langCode.Equals("tr"))
                iLang = PPONLINETTS_LANG_TURKISH;
            else if (langCode.Equals("vi"))
                iLang = PPONLINETTS_LANG_VIETNAMESE;
            else if (langCode.Equals("cy"))
                iLang = PPONLINETTS_LANG_WELSH;
            else
                iLang = -1;

            return iLang;
        }

        /// <summary>
        /// Picks the helper's UI language index from the current UI culture name. Unlike
        /// IsLangSupport, most cases here include a region ("ja-JP"). Any name not listed, such as
        /// plain "ja" or "en-US", falls to default and gives 2, the same as "en".
        /// </summary>
        private static int LangCodeToUiLang(string langCode)
        {
            switch (langCode)
            {
                case "zh-TW":
                    return 0;

                case "zh-CN":
                    return 1;

                case "en":
                default:
                    return 2;

                case "ja-JP":
                    return 3;

                case "ko-KR":
                    return 4;

                case "fr-FR":
                    return 5;

                case "de-DE":
                    return 6;

                case "it-IT":
                    return 7;

                case "es-ES":
                    return 8;
            }
        }
        /// <summary>
        /// Returns a display name for 19 of the languages that have a non-negative engine id, or
        /// null for any other code.
        /// </summary>
        public static string TryGetSupportLanguageName(string langCode)
        {
            // The codes here are exactly those IsLangSupport maps to a non-negative id, so a
            // language added to one method needs adding to the other.
            if (langCode == "nl")	return LangNames.IDS_TRAN_DUTCH_Netherlands;
            else if (langCode == "no")	return LangNames.IDS_TRAN_NORWEGIAN_Bokmal;
            else if (langCode == "pt")	return LangNames.IDS_TRAN_PORTUGUESE_Portugal;
            else if (langCode == "ca")	return LangNames.IDS_TRAN_CATALAN;
            else if (langCode == "zh-CN")	return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
            else if (langCode == "zh-TW")	return LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
            else if (langCode == "zh-HK")	return LangNames.IDS_TRAN_CHINESE_HONGKONG;
            else if (langCode == "da")	return LangNames.IDS_TRAN_DANISH;
            else if (langCode == "en")	return LangNames.IDS_TRAN_ENGLISH;
            else if (langCode == "fi")	return LangNames.IDS_TRAN_FINNISH;
            else if (langCode == "fr")	return LangNames.IDS_TRAN_FRENCH;
            else if (langCode == "de")	return LangNames.IDS_TRAN_GERMAN;
            else if (langCode == "it")	return LangNames.IDS_TRAN_ITALIAN;
            else if (langCode == "ja")	return LangNames.IDS_TRAN_JAPANESE;
            else if (langCode == "ko")	return LangNames.IDS_TRAN_KOREAN;
            else if (langCode == "pl")	return LangNames.IDS_TRAN_POLISH;
            else if (langCode == "ru")	return LangNames.IDS_TRAN_RUSSIAN;
            else if (langCode == "es")	return LangNames.IDS_TRAN_SPANISH;
            else if (langCode == "sv")	return LangNames.IDS_TRAN_SWEDISH;

            return null;
        }
        public static bool StartSpeak(string langCode, string text)
        {
            // Empty text and unsupported codes are rejected before the engine is touched, and
            // without any log entry.
            if (string.IsNullOrEmpty(text))
                return false;
            int iLang = IsLangSupport(langCode);
            if (iLang < 0)
                return false;

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() iLang=" + iLang);
            try
            {
                // A 24-hour clock to the millisecond, so that a second call never writes to the
                // file that the player still holds (the engine's file-in-use error).
                string strAudioFilePath = g_strAudioFilePath + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + ".wav";
                // Runs synchronously on the caller's thread. A null engine, before Init or after
                // an install's UnInit, throws here and ends in the outer catch.
                int nResult = g_ppspttsnetClass.TTSToAudioFile(iLang, text, strAudioFilePath);
                switch (nResult)
                {
                    case (int)TTS_Status.Err_Succeed:
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Succeed."); break;
                    case (int)TTS_Status.Err_OutOfRange_LangId:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Lang Id is out of range !"); break;
                    case (int)TTS_Status.Err_MSSpeechPlatformRuntimeNotInstalled:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : MS Speech Platform Runtime Not Installed !");
                        // Starting the installer also calls UnInit, so the engine stays gone until
                        // Init runs again, and this call still returns false below.
                        InstallFullLanguages();
                        break;
                    case (int)TTS_Status.Err_MSSpeechPlatformRuntimLanguageNotInstalled:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : MS Speech Platform Runtime Language Not Installed !");
                        // Passes the engine id, not the code; for example, "fr" sends 13 as the
                        // helper's fourth argument.
                        InstallMissingLanguages(iLang);
                        break;
                    case (int)TTS_Status.Err_NullOrEmptyParameter:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Null or empty parameter !"); break;
                    case (int)TTS_Status.Err_SomeAppUsingCannotAccessTheWaveFile:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Some App is using the .wav file, cannot access it !"); break;
                    default:
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, string.Format("Error : Unknown ! nResult={0}, lang id={1}, path={2}, text={3}.", nResult, iLang, strAudioFilePath, text)); break;
                }

                // Every failure code ends here with false, including the two that launched an
                // installer.
                if (nResult != (int)TTS_Status.Err_Succeed)
                {
                    return false;
                }

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() playing: " + strAudioFilePath);
                var fileUri = new Uri(strAudioFilePath);
                // Stopping and closing releases the previous file before the delete below tries to
                // remove it.
                mediaPlayer.Stop();
                mediaPlayer.Close();
                try
                {
                    // A failed delete is only logged. That file then stays in the temp folder,
                    // because the field is overwritten next.
                    if (g_strPlayingAudioFile != null) System.IO.File.Delete(g_strPlayingAudioFile);
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "StartSpeak() could not delete " + g_strPlayingAudioFile + ": " + ex.Message);
                }
                // The new file is remembered so the next StartSpeak deletes it; after the last
                // call of a session it is left in place.
                g_strPlayingAudioFile = strAudioFilePath;
                // Open and Play return at once. True therefore means playback started, and its end
                // is reported later through MediaEnded.
                mediaPlayer.Open(fileUri);
                mediaPlayer.Play();

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() playing done.");
                return true;
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "StartSpeak() exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// MediaEnded fires only when playback reaches the end. StopSpeak and a replacing
        /// StartSpeak stop the player without it, so SpeakCompleted is not raised for them.
        /// </summary>
        private static void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "MediaPlayer_MediaEnded()");
            SpeakCompleted?.Invoke(null, null);
        }

        /// <summary>
        /// The last played file stays on disk and in g_strPlayingAudioFile; the next StartSpeak
        /// deletes it.
        /// </summary>
        public static void StopSpeak()
        {
            mediaPlayer?.Stop();
            mediaPlayer?.Close();
        }

        /// <summary>
        /// Error is null on success or for an exit code P_Exited does not map. Otherwise it holds a
        /// localised message with the code in brackets, or the exception message when the helper
        /// could not be started.
        /// </summary>
        internal class TtsInstallArgs : EventArgs
        {
            public string Error { get; }
            public TtsInstallArgs(string error)
            {
                Error = error;
            }
        }

        public static event EventHandler<TtsInstallArgs> TtsShowWindow;
        public static event EventHandler TtsCloseApp;

        private static void InstallFullLanguages()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InstallFullLanguages()...");

            try
            {
                // Hiding the window and calling UnInit happen before launch. If the launch then
                // fails, the engine stays uninitialised and the catch raises TtsShowWindow with
                // the error text.
                TtsHideWindow?.Invoke(null, null);

                UnInit();

                int uiLang = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);
                // Example: with UI culture "fr-FR", the arguments are the quoted product name,
                // then "5" and "6667", each in quotes.
                string arguments = PRODUCT_NAME + " " + "\"" + uiLang + "\"" + " " + "\"" + Arg_DownLoadAndInstallTTS + "\"";
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "args=" + arguments);
                ProcessStartInfo startInfo = new ProcessStartInfo(helperPath, arguments);

                Process p = new Process();
                p.StartInfo = startInfo;
                // "runas" asks for elevation through the shell. If the user declines the prompt,
                // Start throws and the catch reports the message.
                p.StartInfo.Verb = "runas";
                // Must be set before Start for Exited to fire. P_Exited then runs on a thread-pool
                // thread, not the UI thread.
                p.EnableRaisingEvents = true;
                p.Exited += P_Exited;
                p.Start();
            }
            catch (Exception err)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "InstallFullLanguages error " + err.ToString());
                TtsShowWindow?.Invoke(null, new TtsInstallArgs(err.Message));
            }
        }

        private static void InstallMissingLanguages(int iLangId)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InstallMissingLanguages()...");

            try
            {
                TtsHideWindow?.Invoke(null, null);

                UnInit();

                int uiLang = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);
                // Example: speaking "fr" under UI culture "en-US" gives the quoted product name,
                // "2", "6668" and "13".
                string arguments = PRODUCT_NAME + " " + "\"" + uiLang + "\"" + " " + "\"" + Arg_InstallSingleLang + "\"" + " " + "\"" + iLangId + "\"";
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "args=" + arguments);
                ProcessStartInfo startInfo = new ProcessStartInfo(helperPath, arguments);

                Process p = new Process();
                p.StartInfo = startInfo;
                p.StartInfo.Verb = "runas";
                p.EnableRaisingEvents = true;
                p.Exited += P_Exited;
                p.Start();
            }
            catch (Exception err)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, string.Format("InstallMissingLanguages iLangId {0}, error {1}", iLangId, err.ToString()));
                TtsShowWindow?.Invoke(null, new TtsInstallArgs(err.Message));
            }
        }

        private static void P_Exited(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() ...");

            try
            {
                Process p = (Process)sender;
                // Read before Close, since Close releases the process handle the exit code comes
                // from.
                int nResult = p.ExitCode;

                if (nResult != RESULT_SUCCEED)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "P_Exited() install error code=" + nResult);
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() install success.");
                }

                p.Close();

                string strError = null;
                // Example: exit code -101 gives the aborted message followed by " (-101)". An exit
                // of 1000, or an unlisted code such as 5, leaves strError null.
                switch (nResult)
                {
                    case RESULT_FAILED:
                    case error_Terminate_FAILED:
                        strError = Resources.TTS_Install_Error + " (" + nResult + ")";
                        break;

                    case error_DownloadFailed:
                        strError = Resources.TTS_Download_Failed + " (" + nResult + ")";
                        break;

                    case error_AbortInstall:
                    case error_AbortDownload:
                        strError = Resources.TTS_Install_Aborted + " (" + nResult + ")";
                        break;

                    case error_Unknown:
                        strError = Resources.TTS_Install_Error + " (" + nResult + ")";
                        break;
                }

                // Sleeps on the thread that raised Exited, which delays TtsShowWindow by a second.
                // Handlers of that event run on this thread as well, not the dispatcher. P_Exited
                // does not call Init again.
                System.Threading.Thread.Sleep(1000);

                TtsShowWindow?.Invoke(null, new TtsInstallArgs(strError));
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() ... done.");
            }
            catch (Exception err)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "P_Exited() exception: " + err.Message);
            }
        }

        /// <summary>
        /// Every message from this class is written under the "OnlineTTS" category.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("OnlineTTS", level, log);
        }
    }
}
