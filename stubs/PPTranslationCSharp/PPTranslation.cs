// Stand-in for the vendor's PPTranslationCSharp dictionary library (not served by a registry): the
// members 004's Baidu wrapper calls. No engine is behind it: every lookup answers that the network
// is unavailable, through the return code and the network callback.
namespace PPTranslationCSharp
{
    public delegate void ResultCallback(string dictResult, string transResult, string copyright);
    public delegate void MessageCallback(string message);

    public static class PPDefine
    {
        public const long PPTRANSLATION_ERROR_NETUNAVAILABLE = 6;
        public const long PPTRANSLATION_ERROR_PARAMETER_INVALID = 7;
    }

    public enum PPTransLang
    {
        PPTLANG_ARABIC,
        PPTLANG_GERMAN,
        PPTLANG_RUSSIAN,
        PPTLANG_FRENCH,
        PPTLANG_KOREAN,
        PPTLANG_PORTUGUESE,
        PPTLANG_JAPANESE,
        PPTLANG_THAI,
        PPTLANG_SPANISH,
        PPTLANG_ITALIAN,
        PPTLANG_ENGLISH,
        PPTLANG_CHINESE_MAINLAND,
        PPTLANG_CHINESE_TAIWAN,
        PPTLANG_WENYANWEN,
        PPTLANG_DUTCH,
        PPTLANG_GREEK,
        PPTLANG_ESTONIAN,
        PPTLANG_BULGARIAN,
        PPTLANG_POLISH,
        PPTLANG_DANISH,
        PPTLANG_FINNISH,
        PPTLANG_CZECH,
        PPTLANG_ROMANIAN,
        PPTLANG_SWEDISH,
        PPTLANG_SLOVENIAN,
        PPTLANG_HUNGARIAN,
        PPTLANG_VIETNAMESE,
        PPTLANG_YUYEN,
        PPTLANG_INDONESIAN,
        PPTLANG_MALAY,
        PPTLANG_CATELOGUE,
        PPTLANG_BASQUE,
        PPTLANG_FILIPINO,
        PPTLANG_GALICIAN,
        PPTLANG_CROATIAN,
        PPTLANG_ICELANDIC,
        PPTLANG_LITHUANIAN,
        PPTLANG_NORWEGIAN,
        PPTLANG_SLOVAK,
        PPTLANG_TURKISH,
        PPTLANG_SERBIAN,
        PPTLANG_UKRANIAN,
        PPTLANG_TAMIL,
        PPTLANG_BOSNIAN,
        PPTLANG_ALBANIAN,
        PPTLANG_AZERBAIJANI,
        PPTLANG_BELARUSIAN,
        PPTLANG_CEBUANO,
        PPTLANG_CORSICAN,
        PPTLANG_ESPERANTO,
        PPTLANG_HAITIAN_CREOLE,
        PPTLANG_NEPALI,
        PPTLANG_JAVANESE,
        PPTLANG_LATVIAN,
        PPTLANG_SWAHILI,
        PPTLANG_MACEDONIAN,
        PPTLANG_PASHTO,
        PPTLANG_HINDI
    }

    public class PPTranslation
    {
        private MessageCallback networkCallback;

        public PPTranslation(int dictIndex)
        {
        }

        /// <summary>
        /// The result callback is never stored, so no result ever arrives. Only the network
        /// callback registered below is ever called.
        /// </summary>
        public void Register_Result_Callback(ResultCallback callback)
        {
        }

        public void Register_NetWork_Callback(MessageCallback callback)
        {
            networkCallback = callback;
        }

        public void Register_Copyright_Callback(MessageCallback callback)
        {
        }

        public void Register_Link_Callback(MessageCallback callback)
        {
        }

        public void StopAllDictionarySearch()
        {
        }

        public void PPDictionaryRelease()
        {
        }

        /// <summary>
        /// All arguments are ignored, so invalid parameters also get the network-unavailable code.
        /// </summary>
        public long PPTranslation_GetDictResult(int dictIndex, string uiLanguage, string srcLang, string destLang, int uiLang, string text, bool async)
        {
            networkCallback?.Invoke("No dictionary engine in this build.");
            return PPDefine.PPTRANSLATION_ERROR_NETUNAVAILABLE;
        }
    }
}
