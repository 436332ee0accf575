/*
 * Wraps a native Baidu engine DLL and a PPTranslation dictionary object behind one static class.
 * Init builds the PPTranslation object, registers its four callbacks and then calls PPBD_Initial,
 * which fills m_dwServiceId. Translate and Dictionary pass that id to direct native calls and hand
 * each returned text buffer back through FreeText. BaiduDictionaryWV2 and GoogleDictionaryWV2
 * start lookups on PPDictObj, which reports through the registered callbacks; only the link and
 * network-error callbacks are forwarded to the UrlCallback and ErrorCallback events. Init must run
 * before the WV2 methods and ForceStop, because they dereference PPDictObj without a null check.
 */
using PPTranslationCSharp;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WpsGoWifi.Translate
{
    static class Baidu
    {
        /// <summary>
        /// Status codes returned as plain ints by Translate, Dictionary and the WV2 methods.
        /// Translate produces SUCCESS on its own when no service id exists, and
        /// NEED_GOOGLE_TRANSLATION when either language id is negative.
        /// </summary>
        public enum BaiduResult
        {
            PPTRANSLATION_ERROR_SUCCESS = 0,
            PPTRANSLATION_DICT_TYPE_ERROR = 1,
            PPTRANSLATION_CALLBACK_UNASSIGN_ERROR = 2,
            PPTRANSLATION_ERROR_ISBUSY = 3,
            PPTRANSLATION_NEED_GOOGLE_TRANSLATION = 4,
            PPTRANSLATION_ERROR_FAIL = 5,
            PPTRANSLATION_ERROR_NETUNAVAILABLE = 6,
            PPTRANSLATION_ERROR_PARAMETER_INVALID = 7,
            PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY = 8,
            PPDICTIONARY_ERROR_PARSINGERROR = 9,
            PPTRANSLATION_PREV_CALL_CANCEL =10
        }
        /// <summary>
        /// Dictionary indices passed to PPTranslation. The constructor receives mStarDict, while
        /// each lookup passes its own index per call: mBaidu, mGoogle or mYahooAndGoogle.
        /// </summary>
        private enum PPDictList
        {
            mGoogleTranslation = 0,
            mGoogle = 1,
            mBaidu = 2,
            mYahoo = 3,
            mTranStar = 4,
            mStarDict = 5,
            mLingoes = 6,
            mYahooAndGoogle = 7
        };
        /// <summary>
        /// Raised from PPDict_Link with a null sender; the link travels in BaiduUrlArgs.URL.
        /// </summary>
        public static event EventHandler<BaiduUrlArgs> UrlCallback;
        /// <summary>
        /// Raised from PPDict_NetWorkError with a null sender; the error message travels in the URL
        /// field.
        /// </summary>
        public static event EventHandler<BaiduUrlArgs> ErrorCallback;
        /// <summary>
        /// Zero means PPBD_Initial has not supplied an id. Dictionary, Translate, FreeText and
        /// UnInit all test for zero before touching the native service.
        /// </summary>
        private static uint m_dwServiceId = 0;
        private const string dllpath = "PPWV/PPWV2BaiduEngine.dll";
        /// <summary>
        /// Held around PPBD_Translate, the string copy and the buffer free, so that concurrent
        /// Translate calls run one at a time.
        /// </summary>
        private static readonly object translate_lock = new object();
        /// <summary>
        /// Codes are in mixed case, such as "zh-TW". GetBaiduTranslateId lowercases its input, so
        /// every entry here, including "wyw", matches one of its cases.
        /// </summary>
        public static readonly List<string> BaiduLangList = new List<string> { "ar", "de", "ru", "fr", "ko", "pt", "ja", "th", "wyw",
                                                                                "es", "it", "en", "zh-TW", "zh-CN", "nl", "el"};
        /// <summary>
        /// Null until the first Init and re-created on every Init that runs its body.
        /// </summary>
        private static PPTranslation PPDictObj;

        /// <summary>
        /// 取得百度翻譯語言ID
        /// </summary>
        /// <param name="langCode">語言代碼</param>
        /// <returns>百度語言ID或-1</returns>
        public static int GetBaiduTranslateId(string langCode)
        {
            // Returning before ToLower avoids a NullReferenceException on null input.
            if (langCode == null)
                return -1;
            // Matching is case-insensitive because all case labels are lowercase. For example,
            // "ZH-TW" becomes "zh-tw" and yields PPTLANG_CHINESE_TAIWAN.
            switch (langCode.ToLower())
            {
                case "ar":      //  Arabic
                    return (int)PPTransLang.PPTLANG_ARABIC;
                case "de":      //  German
                    return (int)PPTransLang.PPTLANG_GERMAN;
                case "ru":      //  Russian
                    return (int)PPTransLang.PPTLANG_RUSSIAN;
                case "fr":      //  French
                    return (int)PPTransLang.PPTLANG_FRENCH;
                case "ko":      //  Korean
                    return (int)PPTransLang.PPTLANG_KOREAN;
                case "pt":      //  Portuguese
                    return (int)PPTransLang.PPTLANG_PORTUGUESE;
                case "ja":      //  Japanese
                    return (int)PPTransLang.PPTLANG_JAPANESE;
                case "th":      //  Thai
                    return (int)PPTransLang.PPTLANG_THAI;
                case "es":      //  Spanish
                    return(int)PPTransLang.PPTLANG_SPANISH;
                case "it":      // Italian
                    return (int)PPTransLang.PPTLANG_ITALIAN;
                case "en":      //  English
                    return (int)PPTransLang.PPTLANG_ENGLISH;
                case "zh-cn":    //  Chinese Mandarin/simplified
                    return (int)PPTransLang.PPTLANG_CHINESE_MAINLAND;
                case "zh-tw":    //  Chinese Taiwanese/Traditional
                    return (int)PPTransLang.PPTLANG_CHINESE_TAIWAN;
                // Classical Chinese comes as "wyw" from BaiduLangList and under the prefixed code.
                case "wyw":
                case "baidu_wyw":    //  Ancient Chinese/Wenyanwen
                    return (int)PPTransLang.PPTLANG_WENYANWEN;
                case "nl":      //  Dutch
                    return (int)PPTransLang.PPTLANG_DUTCH;
                case "el":      //  Greek
                    return (int)PPTransLang.PPTLANG_GREEK;
                case "et":     //  Estonian
                    return (int)PPTransLang.PPTLANG_ESTONIAN;
                case "bg":     //  Bulgarian
                    return (int)PPTransLang.PPTLANG_BULGARIAN;
                case "pl":     //  Polish
                    return (int)PPTransLang.PPTLANG_POLISH;
                case "da":     //  Danish
                    return (int)PPTransLang.PPTLANG_DANISH;
                case "fi":     //  Finnish
                    return (int)PPTransLang.PPTLANG_FINNISH;
                case "cs":     //  Czech
                    return (int)PPTransLang.PPTLANG_CZECH;
                case "ro":     //  Romanian
                    return (int)PPTransLang.PPTLANG_ROMANIAN;
                case "sv":     //  Swedish
                    return (int)PPTransLang.PPTLANG_SWEDISH;
                case "sl":     //  Slovene
                    return (int)PPTransLang.PPTLANG_SLOVENIAN;
                case "hu":     //  Hungarian
                    return (int)PPTransLang.PPTLANG_HUNGARIAN;
                case "vi":     //  Vietnamese
                    return (int)PPTransLang.PPTLANG_VIETNAMESE;
                case "zh-hk":           //  Cantonese      -> For simplicity and user friendly sake (referring to Google translate app representation), the old BaiduEngine PPTLANG_YUYEN replaced with ZH-HK
                case "baidu_yue"://  Cantonese      -> For simplicity and user friendly sake (referring to Google translate app representation), the old BaiduEngine PPTLANG_YUYEN replaced with ZH-HK
                    return (int)PPTransLang.PPTLANG_YUYEN;
                case "id":     //  Indonesian
                    return (int)PPTransLang.PPTLANG_INDONESIAN;
                case "ms":     //  Malay
                    return (int)PPTransLang.PPTLANG_MALAY;
                case "ca":     //  Catalan
                    return (int)PPTransLang.PPTLANG_CATELOGUE;
                case "eu":     //  Basque
                    return (int)PPTransLang.PPTLANG_BASQUE;
                case "tl":     //  Filipino
                    return (int)PPTransLang.PPTLANG_FILIPINO;
                case "gl":     //  Galician
                    return (int)PPTransLang.PPTLANG_GALICIAN;
                case "hr":     //  Croatian
                    return (int)PPTransLang.PPTLANG_CROATIAN;
                case "is":     //  Icelandic
                    return (int)PPTransLang.PPTLANG_ICELANDIC;
                case "lt":     //  Lithuanian
                    return (int)PPTransLang.PPTLANG_LITHUANIAN;
                case "no":     //  Norwegian
                    return (int)PPTransLang.PPTLANG_NORWEGIAN;
                case "sk":     //  Slovak
                    return (int)PPTransLang.PPTLANG_SLOVAK;
                case "tr":     //  Turkish
                    return (int)PPTransLang.PPTLANG_TURKISH;
                case "sr":     //  Serbian
                    return (int)PPTransLang.PPTLANG_SERBIAN;
                case "uk":     //  Ukrainian
                    return (int)PPTransLang.PPTLANG_UKRANIAN;
                case "ta":     //  Tamil
                    return (int)PPTransLang.PPTLANG_TAMIL;
                case "bs":     //  Bosnian
                    return (int)PPTransLang.PPTLANG_BOSNIAN;
                case "sq":     //  Albanian
                    return (int)PPTransLang.PPTLANG_ALBANIAN;
                case "az":     //  Azerbaijani
                    return (int)PPTransLang.PPTLANG_AZERBAIJANI;
                case "be":     //  Belarusian
                    return (int)PPTransLang.PPTLANG_BELARUSIAN;
                case "ceb":    // Cebuano
                    return (int)PPTransLang.PPTLANG_CEBUANO;
                case "co":     //  Corsican
                    return (int)PPTransLang.PPTLANG_CORSICAN;
                case "eo":     //  Esperanto
                    return (int)PPTransLang.PPTLANG_ESPERANTO;
                case "ht":     //  Haitian creole
                    return (int)PPTransLang.PPTLANG_HAITIAN_CREOLE;
                case "ne":     //  Nepali
                    return (int)PPTransLang.PPTLANG_NEPALI;
                case "jw":     //  Javanese
                    return (int)PPTransLang.PPTLANG_JAVANESE;
                case "lv":     //  Latvian
                    return (int)PPTransLang.PPTLANG_LATVIAN;
                case "sw":     //  Swahili
                    return (int)PPTransLang.PPTLANG_SWAHILI;
                case "mk":     //  Macedonian
                    return (int)PPTransLang.PPTLANG_MACEDONIAN;
                case "ps":     //  Pushto
                    return (int)PPTransLang.PPTLANG_PASHTO;
                case "hi":     //  Hindi
                    return (int)PPTransLang.PPTLANG_HINDI;
                // Any other code, for example "uz", yields -1. Translate turns a negative id into
                // PPTRANSLATION_NEED_GOOGLE_TRANSLATION.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// PPBD_Initial writes the service id through the ref parameter. Its bool return is
        /// marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPBD_Initial(ref uint dwServiceID, bool bDumpLog);
        /// <summary>
        /// True once Init has succeeded, or while an Init call is in progress. UnInit clears it so
        /// that a later Init rebuilds everything.
        /// </summary>
        private static bool isInited = false;
        /// <summary>
        /// After a success, later calls return true at once without touching the native side. A
        /// retry after a failure constructs a fresh PPTranslation and registers the callbacks on it
        /// again.
        /// </summary>
        public static bool Init(bool bDumpLog)
        {
            if (!isInited)
            {
                // The flag is set before the native call and cleared again if PPBD_Initial fails,
                // so that a later Init call tries again.
                isInited = true;

                // The index given to the constructor is mStarDict. Lookups choose their engine
                // through the index argument of PPTranslation_GetDictResult instead.
                PPDictObj = new PPTranslation((int)PPDictList.mStarDict);
                PPDictObj.Register_Result_Callback(PPDict_Result);
                PPDictObj.Register_NetWork_Callback(PPDict_NetWorkError);
                PPDictObj.Register_Copyright_Callback(PPDict_Copyright);
                PPDictObj.Register_Link_Callback(PPDict_Link);
                // The flag ends up equal to the native result, so a false return leaves Init open
                // for another attempt.
                isInited = PPBD_Initial(ref m_dwServiceId, bDumpLog);
                return isInited;
            }
            else
                return true;
        }

        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPBD_Uninitial(uint dwServiceID);
        /// <summary>
        /// Clears the flag first so that the next Init redoes the full setup. The null-conditional
        /// calls let UnInit run before any Init. With a zero service id it reports success without
        /// calling PPBD_Uninitial.
        /// </summary>
        public static bool UnInit()
        {
            isInited = false;
            PPDictObj?.StopAllDictionarySearch();
            PPDictObj?.PPDictionaryRelease();
            if (m_dwServiceId == 0)
                return true;

            return PPBD_Uninitial(m_dwServiceId);
        }

        /// <summary>
        /// CharSet.Unicode passes the source text as UTF-16. The result comes back as a native
        /// pointer, which is read with PtrToStringUni and must be released through PPBD_FreeMemory.
        /// </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int PPBD_Translate(uint dwServiceID, int srcLang, int dstLang, string pSrcText, ref IntPtr pwszResultText);

        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int PPBD_Dictionary(uint dwServiceID, int srcLang, int dstLang, string pSrcText, ref IntPtr pwszResultText);

        /// <summary>
        /// Baidu Dictionary
        /// </summary>
        /// <param name="iSrcLang">來源語言</param>
        /// <param name="iDestLang">目的語言</param>
        /// <param name="strSrcText">Search Word/Text</param>
        /// <param name="resultText">Dict string list result</param>
        /// <returns></returns>
        public static int Dictionary(int iSrcLang, int iDestLang, string strSrcText, out string resultText) // for Baidu Dictionary
        {
            int iRet = (int)BaiduResult.PPTRANSLATION_ERROR_SUCCESS;
            resultText = string.Empty;

            // With no service id, the method returns SUCCESS and an empty string, so a caller
            // cannot tell from the code alone that nothing was looked up.
            if (m_dwServiceId == 0)
                return iRet;

            IntPtr lpText = IntPtr.Zero;
            iRet = PPBD_Dictionary(m_dwServiceId, iSrcLang, iDestLang, strSrcText, ref lpText);
            if (iRet == (int)BaiduResult.PPTRANSLATION_ERROR_SUCCESS)
                resultText = Marshal.PtrToStringUni(lpText);
            FreeText(lpText);

            return iRet;
        }
        /// <summary>
        /// Baidu Translate
        /// </summary>
        /// <param name="iSrcLang">來源語言</param>
        /// <param name="iDestLang">目的語言</param>
        /// <param name="strSrcText">Search Word/Text</param>
        /// <param name="resultText">Dict string list result</param>
        /// <returns></returns>
        public static int Translate(int iSrcLang, int iDestLang, string strSrcText, out string resultText)
        {
            int iRet = (int)BaiduResult.PPTRANSLATION_ERROR_SUCCESS;
            resultText = string.Empty;

            if (m_dwServiceId == 0)
                return iRet;
            
            // Negative ids come from GetBaiduTranslateId for unsupported codes. For example, "uz"
            // gives -1, so this returns 4, and the native call is skipped.
            if (iSrcLang < 0 || iDestLang < 0)
                return (int)BaiduResult.PPTRANSLATION_NEED_GOOGLE_TRANSLATION;

            IntPtr lpText = IntPtr.Zero;
            // The copy and the free stay inside the lock, so the buffer is released before another
            // Translate call can start.
            lock (translate_lock)
            {
                iRet = PPBD_Translate(m_dwServiceId, iSrcLang, iDestLang, strSrcText, ref lpText);
                if (iRet == (int)BaiduResult.PPTRANSLATION_ERROR_SUCCESS)
                    resultText = Marshal.PtrToStringUni(lpText);
                FreeText(lpText);
            }

            return iRet;
        }

        /// <summary>
        /// Releases a buffer returned by PPBD_Translate or PPBD_Dictionary. Callers reach it only
        /// through FreeText, which supplies the current service id.
        /// </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void PPBD_FreeMemory(uint dwServiceID, IntPtr lpText);
        /// <summary>
        /// 使用百度(WV2 ver.)查詢字典
        /// </summary>
        /// <param name="srcLang">來源語言代號</param>
        /// <param name="destLang">目的語言代號</param>
        /// <param name="strSrcText">要查詢詞彙</param>
        /// <param name="uiLang">1:ZH-TW 2:ZH-CN 3:EN 4:JA</param>
        /// <returns>0:PPTRANSLATION_ERROR_SUCCESS  1:PPTRANSLATION_DICT_TYPE_ERROR  2:PPTRANSLATION_CALLBACK_UNASSIGN_ERROR  3:PPTRANSLATION_ERROR_ISBUSY  4:PPTRANSLATION_NEED_GOOGLE_TRANSLATION  5:PPTRANSLATION_ERROR_FAIL  6:PPTRANSLATION_ERROR_NETUNAVAILABLE  7:PPTRANSLATION_ERROR_PARAMETER_INVALID  8:PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY  9:PPDICTIONARY_ERROR_PARSINGERROR</returns>
        public static int BaiduDictionaryWV2(string srcLang, string destLang, string strSrcText, int uiLang) // using PPTranslationWrapperV2
        {
            // Any pending search on the shared object is stopped before a new one starts,
            // including in the "uz" case that returns early.
            PPDictObj.StopAllDictionarySearch();
            // The comparison is exact and case-sensitive, so only lowercase "uz" on either side is
            // sent back as needing Google.
            if (srcLang == "uz" || destLang == "uz")
                return (int)BaiduResult.PPTRANSLATION_NEED_GOOGLE_TRANSLATION;
            // The UI language is passed both as a string and as its number. For example, uiLang 2
            // sends "zh-CN" and 2. The long status from the wrapper is cast to int.
            return (int)PPDictObj.PPTranslation_GetDictResult((int)PPDictList.mBaidu, GetUILanguage2Baidu(uiLang), srcLang, destLang, uiLang, strSrcText, true);
        }

        /// <summary>
        /// 使用Google(WV2 ver.)查詢字典
        /// </summary>
        /// <param name="srcLang">來源語言代號</param>
        /// <param name="destLang">目的語言代號</param>
        /// <param name="strSrcText">要查詢詞彙</param>
        /// <param name="uiLang">UILang id 1:ZH-TW 2:ZH-CN 3:EN 4:JA</param>
        /// <returns>0:PPTRANSLATION_ERROR_SUCCESS  1:PPTRANSLATION_DICT_TYPE_ERROR  2:PPTRANSLATION_CALLBACK_UNASSIGN_ERROR  3:PPTRANSLATION_ERROR_ISBUSY  4:PPTRANSLATION_NEED_GOOGLE_TRANSLATION  5:PPTRANSLATION_ERROR_FAIL  6:PPTRANSLATION_ERROR_NETUNAVAILABLE  7:PPTRANSLATION_ERROR_PARAMETER_INVALID  8:PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY  9:PPDICTIONARY_ERROR_PARSINGERROR</returns>
        public static int GoogleDictionaryWV2(string srcLang, string destLang, string strSrcText, int uiLang)
        {
            PPDictObj.StopAllDictionarySearch();
            // When GoogleDictionary.TestValid rejects the language pair, the method reports
            // NETUNAVAILABLE (6) and starts no lookup.
            if (!GoogleDictionary.TestValid(srcLang, destLang))
            {
                return (int)BaiduResult.PPTRANSLATION_ERROR_NETUNAVAILABLE;
            }
            int dictIndex;
            // Only the exact, case-sensitive pair "en" to "zh-TW" uses the combined
            // Yahoo-and-Google index; every other pair uses mGoogle.
            if (srcLang == "en" && destLang == "zh-TW")
                dictIndex = (int)Baidu.PPDictList.mYahooAndGoogle;
            else
                dictIndex = (int)Baidu.PPDictList.mGoogle;      // Use Google Dictionary Engine

            string uiLanguage = GetUILanguage2Google(uiLang);
            long result = PPDictObj.PPTranslation_GetDictResult(dictIndex, uiLanguage, srcLang, destLang, uiLang, strSrcText, true);

            // if word not found, use Google
            if (dictIndex == (int)Baidu.PPDictList.mYahooAndGoogle && result == PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID)
                result = PPDictObj.PPTranslation_GetDictResult((int)Baidu.PPDictList.mGoogle, uiLanguage, srcLang, destLang, uiLang, strSrcText, true);
            return (int)result;
        }
        /// <summary>
        /// Stops every search on the shared object. It throws if Init has never created PPDictObj.
        /// </summary>
        public static void ForceStop()
        {
            PPDictObj.StopAllDictionarySearch();
        }

        /// <summary>
        /// Always returns true. Without a service id, nothing is freed, so a buffer cannot be
        /// passed to PPBD_FreeMemory before initialisation.
        /// </summary>
        public static bool FreeText(IntPtr pwszResultText)
        {
            if (m_dwServiceId != 0)
                PPBD_FreeMemory(m_dwServiceId, pwszResultText);
            return true;
        }

        /// <summary>
        /// Dictionary and translation results from the callback are discarded. Callers of the WV2
        /// methods see only the int status and the two events.
        /// </summary>
        private static void PPDict_Result(string DictResult, string TransResult, string Copyright)
        {
            return;
        }

        /// <summary>
        /// The network error message is passed to subscribers in the URL field of BaiduUrlArgs.
        /// </summary>
        private static void PPDict_NetWorkError(string msg)
        {
            ErrorCallback?.Invoke(null, new BaiduUrlArgs { URL = msg });
            return;
        }

        private static void PPDict_Copyright(string msg)
        {
            return;
        }

        /// <summary>
        /// Each link reported by the dictionary object goes to UrlCallback subscribers, if there
        /// are any.
        /// </summary>
        private static void PPDict_Link(string DictLink)
        {
            UrlCallback?.Invoke(null, new BaiduUrlArgs { URL = DictLink });
            return;
        }

        /// <summary>
        /// Maps 1 to "zh-TW", 2 to "zh-CN", 3 to "en" and 4 to "ja". Any other value, including 0,
        /// falls back to "en".
        /// </summary>
        private static string GetUILanguage2Baidu(int uILang) // accord to Enu of UILanguage
        {
            switch (uILang)
            {
                case 1:        // Traditional Chinese
                    return "zh-TW";
                case 2:        // Simple Chinese
                    return "zh-CN";
                case 3:        // English
                    return "en";
                case 4:        // Japanese
                    return "ja";
                default:
                    return "en";
            }
        }
        /// <summary>
        /// Gives the same mapping as GetUILanguage2Baidu, with "en" for any value outside 1 to 4.
        /// </summary>
        private static string GetUILanguage2Google(int uILang) // accord to Enu of UILanguage
        {
            switch (uILang)
            {
                case 1:        // Traditional Chinese
                    return "zh-TW";
                case 2:        // Simple Chinese
                    return "zh-CN";
                case 3:        // English
                    return "en";
                case 4:        // Japanese
                    return "ja";
                default:
                    return "en";
            }
        }
    }

    /// <summary>
    /// Its single public field carries either a dictionary link or a network error message,
    /// depending on which event raised it.
    /// </summary>
    public class BaiduUrlArgs : EventArgs
    {
        public string URL;

        public BaiduUrlArgs()
        {
        }
    }
}
