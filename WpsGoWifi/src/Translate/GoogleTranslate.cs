/*
 * Wraps a native translation library in the same shape as the dictionary wrapper. Init and UnInit
 * guard the session with a static flag, GetPPTranslateId and GetUiLangId map language codes to the
 * library's integer IDs, and TranslateContext performs one translation. TranslateContext rejects
 * over-long text. Then, under a static lock, it checks the pair, calls the library, copies the
 * returned wide strings and frees the native buffers, so only one thread is inside that sequence
 * at a time. Error codes are logged outside the lock and mapped to Result.
 */
using System;
using System.Runtime.InteropServices;

namespace WpsGoWifi.Translate
{
    static class GoogleTranslate
    {
        /// <summary>
        /// The library is loaded on the first call into any import below, so a missing DLL surfaces
        /// as an exception at that call rather than at startup.
        /// </summary>
        const string TRANSLATE_DLL = "PPWV/PPWV2Translation.dll";

        /// <summary> 翻譯結果最長字數限制 </summary>
        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 32778;

        #region DLL函數
        /// <summary> 【兩行語言】的初始化 </summary>
        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_Initialize(bool bDumpLog);

        /// <summary> 【兩行語言】的反初始化 </summary>
        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_UnInitialize();

        /// <summary> 【兩行語言】測試兩種語言的語言ID，判斷這兩種語言是否能夠翻譯 </summary>
        [DllImport(TRANSLATE_DLL, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPTranslation_IsValidTranslation(int srcLang, int dstLang);

        /// <summary> 【兩行語言】獲取指定兩種語言的翻譯結果 </summary>
        [DllImport(TRANSLATE_DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPTranslation_GetTranslateResult(int srcLang, int dstLang, int uiLang, [MarshalAs(UnmanagedType.LPWStr)] string pSrcText, ref IntPtr pResultText, ref IntPtr pCopyright);

        /// <summary> 【兩行語言】釋放翻譯結果 翻譯結果等字符串所占用的內存 </summary>
        [DllImport(TRANSLATE_DLL, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_FreeTranslateResult(ref IntPtr pResultText, ref IntPtr pCopyright);
        #endregion

        /// <summary> 取得PPTranslation的語言ID </summary>
        public static int GetPPTranslateId(string langCode)
        {
            // Null is handled first because ToLower would throw on it; unknown codes also give -1.
            if (langCode == null)
                return -1;
            // ToLower lets "ZH-TW" and "zh-tw" both give 8. These IDs are this library's own
            // numbering and differ from the dictionary's list positions: "zh-TW" is 8 here but 5
            // in GoogleDictList.
            switch (langCode.ToLower())
            {
                case "af": return 1;         //南非荷蘭語
                case "sq": return 2;         //阿爾巴尼亞語
                case "ar": return 3;         //阿拉伯
                case "be": return 4;         //白俄羅斯語
                case "bg": return 5;         //保加利亞語
                case "ca": return 6;         //加泰羅尼亞語
                case "zh-cn": return 7;      //簡體中文
                case "zh-tw": return 8;      //繁體中文
                case "hr": return 9;         //克羅地亞語
                case "cs": return 10;        //捷克語
                case "da": return 11;        //丹麥語
                case "nl": return 12;        //荷蘭語
                case "en": return 13;        //英語
                case "et": return 14;        //愛沙尼亞語
                // Older or alternate codes share an ID: "tl" with "fil" (15), and below "iw" with
                // "he" (21) and "jw" with "jv" (64).
                case "tl":                  // historical name
                case "fil": return 15;       //菲律賓語
                case "fi": return 16;        //芬蘭語
                case "fr": return 17;        //法語
                case "gl": return 18;        //加利西亞語
                case "de": return 19;        //德語
                case "el": return 20;        //希臘語
                case "he": case "iw": return 21;        //希伯來語
                case "hi": return 22;        //印地語
                case "hu": return 23;        //匈牙利語
                case "is": return 24;        //冰島語
                case "id": return 25;        //印尼語
                case "ga": return 26;        //愛爾蘭語
                case "it": return 27;        //意大利語
                case "ja": return 28;        //日語
                case "ko": return 29;        //韓語
                case "lv": return 30;        //拉脫維亞語
                case "lt": return 31;        //立陶宛語
                case "mk": return 32;        //馬其頓語
                case "ms": return 33;        //馬來半島的馬來語
                case "mt": return 34;        //馬耳他語
                case "no": return 35;        //挪威語
                case "fa": return 36;        //波斯語
                case "pl": return 37;        //波蘭語
                case "pt": return 38;        //葡萄牙語
                case "ro": return 39;        //羅馬尼亞語
                case "ru": return 40;        //俄語
                case "sr": return 41;        //塞爾維亞語
                case "sk": return 42;        //斯洛伐克語
                case "sl": return 43;        //斯洛維尼亞語
                case "es": return 44;        //西班牙語
                case "sw": return 45;        //斯瓦希裡語
                case "sv": return 46;        //瑞典語
                case "th": return 47;        //泰語
                case "tr": return 48;        //土耳其語
                case "uk": return 49;        //烏克蘭語
                case "vi": return 50;        //越南語
                case "cy": return 51;        //威爾士語
                case "yi": return 52;        //意第緒語
                case "hy": return 53;        //亞美尼亞語
                case "az": return 54;        //阿塞拜疆
                case "eu": return 55;        //巴斯克語
                case "bn": return 56;        //孟加拉語
                case "bs": return 57;        //波斯尼亞語
                case "ceb": return 58;       //宿務語
                case "eo": return 59;        //世界語
                case "ka": return 60;        //格魯吉亞語
                case "gu": return 61;        //古吉拉特語
                case "ht": return 62;        //海地克里奧爾語
                case "hmn": return 63;       //苗語
                case "jv": case "jw": return 64;        //爪哇語
                case "kn": return 65;        //卡納達語
                case "km": return 66;        //高棉語
                case "lo": return 67;        //老撾語
                case "la": return 68;        //拉丁語
                case "mr": return 69;        //馬拉地語
                case "ta": return 70;        //泰米爾語
                case "te": return 71;        //泰盧固語
                case "ur": return 72;        //烏爾都語
                case "ne": return 73;        //尼泊爾語
                case "uz": return 74;        //烏茲別克
                case "co": return 75;        //科西嘉語
                case "ps": return 76;        //普什圖語
                // zh-hk has its own ID here, unlike in the dictionary list.
                case "zh-hk": return 77;     //香港粵語
                case "my": return 78;        //緬甸語
                case "si": return 79;        //僧伽羅語
                case "su": return 80;        //印度尼西亞蘇丹文
                case "ml": return 81;        //馬拉雅拉姆文
                // IDs run from 1 to 81; -1 marks a code the library has no ID for.
                default: return -1;
            }
        }

        /// <summary> 取得 UI 的語言ID </summary>
        public static int GetUiLangId(string langCode)
        {
            // Exact, case-sensitive match with the same table as the dictionary wrapper; anything
            // unmatched, including null, returns 1.
            switch (langCode)
            {
                case "en-us": return 1;
                case "zh-cn": return 2;
                case "zh-tw": return 3;
                case "ja-jp": return 4;
                case "ko-kr": return 5;
                case "fr-fr": return 6;
                case "de-de": return 7;
                case "it-it": return 8;
                case "es-es": return 9;

                default: return 1; // default en-us
            }
        }

        /// <summary>
        /// Guards Init and UnInit so the native initialize and uninitialize run once per session.
        /// </summary>
        static bool isInited = false;

        /// <summary> 初始化【兩行語言】功能 </summary>
        public static void Init(bool bDumpLog)
        {
            // bDumpLog only takes effect on the first Init of a session; later calls with another
            // value are ignored until UnInit.
            if (!isInited)
                PPTranslation_Initialize(bDumpLog);
            isInited = true;
        }

        /// <summary> 終止化【兩行語言】功能 </summary>
        public static void UnInit()
        {
            if (isInited)
                PPTranslation_UnInitialize();
            isInited = false;
        }

        /// <summary>
        /// Serializes TranslateContext's native sequence across threads; Init and UnInit do not
        /// take it.
        /// </summary>
        static readonly object translate_lock = new object();

        /// <summary> 兩行語言的翻譯結果 </summary>
        /// <param name="srcLang">源語言</param>
        /// <param name="dstLang">目的語言</param>
        /// <param name="uiLang">需要返回的UI語言</param>
        /// <param name="pStrText">需要翻譯的文本</param>
        /// <param name="resultText">將返回的結果以JSON字符串的形式返回</param>
        /// <param name="copyright"> 將返回的版權以JSON字符串的形式返回</param>
        public static Result TranslateContext(int srcLang, int dstLang, int uiLang,string pStrText, out string resultText, out string copyright)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"DictionaryContext()... srcLang={srcLang}, dstLang={dstLang}, uiLang={uiLang}");
            // Outputs stay empty on every return except success.
            resultText = copyright = string.Empty;
            // Checked before the lock, so over-long text never waits on other translations; a null
            // pStrText throws here.
            if (pStrText.Length > PPTRANSLATION_MOST_CHARACTERS_SUPPORT)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "pStrText.Length too long.");
                return Result.PPTRANSLATION_ERROR_FAIL;
            }
            // Declared outside the lock so the error handling below can run after the lock is
            // released.
            int ret;
            lock (translate_lock)
            {
                // The validity check sits inside the lock, and the early return leaves the lock
                // through the lock statement's release.
                if (!PPTranslation_IsValidTranslation(srcLang, dstLang))
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"PPTranslation_IsValidTranslation() not valid. srcLang={srcLang}, dstLang={dstLang}");
                    return Result.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE;
                }
                // Filled by the library through the ref parameters.
                IntPtr pResultText = IntPtr.Zero;
                IntPtr pCopyright = IntPtr.Zero;
                ret = PPTranslation_GetTranslateResult(srcLang, dstLang, uiLang, pStrText, ref pResultText, ref pCopyright);
                // Copy into managed strings before the free call, since the pointers are invalid
                // once the library releases them.
                if (0 == ret)
                {
                    resultText = Marshal.PtrToStringUni(pResultText);
                    copyright = Marshal.PtrToStringUni(pCopyright);
                }
                // Runs whether or not the call succeeded, still inside the lock, so buffers go
                // back to the library before another thread calls it.
                PPTranslation_FreeTranslateResult(ref pResultText, ref pCopyright);
            }
            if (0 != ret)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PPTranslation_GetTranslateResult() failed, code=" + ret);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Failed pStrText=" + pStrText);
                // Defined Result codes pass through unchanged; unknown nonzero codes collapse to
                // PPTRANSLATION_ERROR_FAIL.
                return Enum.IsDefined(typeof(Result), ret) ? (Result)ret : Result.PPTRANSLATION_ERROR_FAIL;
            }
            return Result.PPTRANSLATION_ERROR_SUCCESS;
        }

        /// <summary> 【兩行語言】釋放翻譯結果 翻譯結果等字符串所占用的內存 </summary>
        public static void FreeDictionaryResult(ref IntPtr pResultText, ref IntPtr pCopyright)
        {
            // Public pass-through to the translation library's free routine, for pointers that
            // library returned; it does not take translate_lock.
            PPTranslation_FreeTranslateResult(ref pResultText, ref pCopyright);
        }

        /// <summary>
        /// Same helper as the dictionary wrapper but tagged with the translation library's name.
        /// </summary>
        static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("PPWV2Translation", level, log);
        }

    }
}
