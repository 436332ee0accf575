using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace WpsGoWifi.Translate
{
    class GoogleDictionary
    {
        //https://stackoverflow.com/questions/3929396/can-dllimport-use-a-relative-or-local-path
        const string dllpath = @"PPWV/PPWV2Dictionary.dll";//dll路徑

        /// <summary> 字典結果最長字數限制 </summary>
        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 32778;

        #region DLL函數
        /// <summary> 初始化 </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPDictionary_Initialize();

        /// <summary> 反初始化 </summary>
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_UnInitialize();

        //通過指定的兩種語言的語言ID，判斷這兩種語言是否能夠轉換字典翻譯
        [DllImport(dllpath, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPDictionary_IsValidDictionary(int srcLang, int dstLang);

        /// <summary> 查詢字典中單詞的詞性id、釋義、語種名稱、版權信息 </summary> 
        [DllImport(dllpath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPDictionary_GetDictionaryResult(int srcLang, int dstLang, int uiLang
            , [MarshalAs(UnmanagedType.LPWStr)] string pSrcText, ref IntPtr pResultText, ref IntPtr pCopyright);

        /// <summary> 釋放字典結果  </summary>
        [DllImport(dllpath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_FreeDictionaryResult(ref IntPtr pResultText, ref IntPtr pCopyright);
        #endregion

        /// <summary>
        /// A code's ID for the library is its 1-based position in this list, so inserting or
        /// reordering entries changes the IDs sent to the native side; e.g. "ar" is 1 and "zh-CN"
        /// is 4.
        /// </summary>
        public static readonly List<string> GoogleDictList = new List<string>
        {
            "ar"      //阿拉伯文
           ,"bg"      //保加利亞文
           ,"ca"      //加泰隆尼亞文
           ,"zh-CN"      //簡體中文
           ,"zh-TW"      //繁體中文
           ,"cs"      //捷克文
           ,"da"      //丹麥語
           ,"nl"      //荷蘭語
           ,"en"      //英語
           ,"et"      //愛沙尼亞文
           ,"fi"      //芬蘭語
           ,"fr"      //法語
           ,"de"      //德語
           ,"el"      //希臘語
           ,"ht"      //海地克里奧爾語
           ,"he"      //希伯來語
           ,"hi"      //印地語
           ,"hu"      //匈牙利文
           ,"id"      //印尼語
           ,"it"      //意大利文
           ,"ja"      //日語
           ,"ko"      //韓語
           ,"lv"      //拉脫維亞語
           ,"lt"      //立陶宛語
           ,"no"      //挪威語
           ,"pl"      //波蘭語
           ,"pt"      //葡萄牙語
           ,"ro"      //羅馬尼亞語
           ,"ru"      //俄語
           ,"sk"      //斯洛伐克語
           ,"sl"      //斯洛文尼亞語
           ,"es"      //西班牙語
           ,"sv"      //瑞典語
           ,"th"      //泰語
           ,"tr"      //土耳其語
           ,"uk"      //烏克蘭語
           ,"vi"      //越南語
           ,"hr"      //克羅地亞語
           ,"af"      //南非荷蘭語
           ,"sq"      //阿爾巴尼亞語
           ,"be"      //白俄羅斯語
           ,"gl"      //加利西亞語
           ,"is"      //冰島語
           ,"ga"      //愛爾蘭語
           ,"mk"      //馬其頓語
           ,"ms"      //馬來語
           ,"mt"      //馬耳他語
           ,"sr"      //塞爾維亞語
           ,"sw"      //斯瓦希里語
           ,"cy"      //威爾士語
           ,"az"      //阿塞拜疆語
           ,"eu"      //巴斯克語
           ,"ceb"     //宿務語
           ,"co"      //科西嘉語
           ,"fil"     //菲律賓語
           ,"haw"     //夏威夷語
           ,"kk"      //哈薩克語
           ,"mi"      //毛利語
           ,"hmn"     //苗語
           ,"sm"      //薩摩亞語
           ,"gd"      //蘇格蘭蓋爾語
           ,"sn"      //修納語
           ,"so"      //索馬里語
           ,"tg"      //塔吉克語
           ,"uz"      //烏茲別克語
           ,"zu"      //祖魯語
           ,"la"      //拉丁語
        };

        /// <summary> 取得google辭典專用的id
        /// 從1開始
        /// </summary>
        public static int GetGoogleDictId(string langCode)
        {
            // Linear case-insensitive search: "ZH-tw" matches "zh-TW" at index 4 and returns 5; a
            // null or unlisted code falls through to -1.
            for (int i = 0; i < GoogleDictList.Count; i++)
            {
                if (string.Equals(langCode, GoogleDictList[i], StringComparison.InvariantCultureIgnoreCase))
                    return i + 1;
            }
            return -1;
        }

        /// <summary> 取得 UI 的語言ID </summary>
        public static int GetUiLangId(string langCode)
        {
            // Matches the code exactly, so only these lower-case forms hit a case; "en-US" or
            // "zh-TW" fall to the default 1 like any unknown code.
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
        /// Shared by Init and UnInit so repeated calls reach the native initialize or uninitialize
        /// only once per session.
        /// </summary>
        static bool isIninted = false;

        /// <summary> 初始化字典功能 </summary>
        public static void Init()
        {
            if (!isIninted)
            {
                int ret = PPDictionary_Initialize();
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"PPDictionary_Initialize() return={ret}");
            }
            isIninted = true;
        }

        /// <summary> 終止化字典功能 </summary>
        public static void UnInit()
        {
            // UnInit without a prior Init does nothing; after it, a new Init initializes the
            // library again.
            if (isIninted)
                PPDictionary_UnInitialize();
            isIninted = false;
        }

        /// <summary> 測試兩種語言的語言ID，判斷這兩種語言是否能夠轉換字典翻譯 </summary>
        /// <param name="sourceLangCode">origin language</param>
        /// <param name="targetLangCode">destination language</param>
        public static bool TestValid(string sourceLangCode, string targetLangCode)
        {
            // Both codes go through the list IDs; -1 for either short-circuits to false before the
            // native check is called.
            int sourceId = GetGoogleDictId(sourceLangCode);
            int targetId = GetGoogleDictId(targetLangCode);
            return sourceId > 0 && targetId > 0 && PPDictionary_IsValidDictionary(sourceId, targetId);
        }

        /// <summary> 查詢字典中單詞的詞性id、釋義、語種名稱、版權信息 </summary>
        /// <param name="uiLang">需要返回的UI語言</param>
        /// <param name="pStrText">需要查詢的文本</param>
        /// <param name="resultText">將返回的結果以JSON字符串的形式返回</param>
        /// <param name="copyright">將返回的詞典版權以JSON字符串的形式返回</param>
        public static Result DictionaryContext(int srcLang, int dstLang, int uiLang, string pStrText, out string resultText, out string copyright)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"DictionaryContext()... srcLang={srcLang}, dstLang={dstLang}, uiLang={uiLang}");
            // Outputs are empty strings on every early return and on native failure.
            resultText = copyright = string.Empty;
            // pStrText must not be null here; its length is counted in UTF-16 chars.
            if (pStrText.Length > PPTRANSLATION_MOST_CHARACTERS_SUPPORT)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "pStrText.Length too long.");
                return Result.PPTRANSLATION_ERROR_FAIL;
            }
            // srcLang and dstLang are passed as library IDs, not language codes; an invalid pair
            // returns before the lookup call.
            if (!PPDictionary_IsValidDictionary(srcLang, dstLang))
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"PPDictionary_IsValidDictionary() not valid. srcLang={srcLang}, dstLang={dstLang}");
                return Result.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE;
            }
            // Start as zero; the library fills them through the ref parameters.
            IntPtr pResultText = IntPtr.Zero;
            IntPtr pCopyright = IntPtr.Zero;
            int ret = PPDictionary_GetDictionaryResult(srcLang, dstLang, uiLang, pStrText, ref pResultText, ref pCopyright);
            // Strings are copied only on success and must be copied before the free below, which
            // releases the native memory they point to.
            if (0 == ret)
            {
                resultText = Marshal.PtrToStringUni(pResultText);
                copyright = Marshal.PtrToStringUni(pCopyright);
            }
            // Called on both success and failure so any buffers the library handed back are
            // released.
            PPDictionary_FreeDictionaryResult(ref pResultText, ref pCopyright);
            if (0 != ret)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PPDictionary_GetDictionaryResult() failed, code=" + ret);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Failed pStrText=" + pStrText);
                // A nonzero code that is a defined Result value is returned as that value; any
                // other code becomes PPTRANSLATION_ERROR_FAIL.
                return Enum.IsDefined(typeof(Result), ret) ? (Result)ret : Result.PPTRANSLATION_ERROR_FAIL;
            }
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"DictionaryContext()... done.");
            return Result.PPTRANSLATION_ERROR_SUCCESS;
        }

        /// <summary>
        /// Tags every entry with the native library's name so its log lines can be told apart from
        /// the translation wrapper's.
        /// </summary>
        static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("PPWV2Dictionary", level, log);
        }
    }

}
