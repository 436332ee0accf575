/*
 * Four enums: the operations counted, where spoken text came from, the dictionary engine and the
 * search site. No member has an explicit value, so each is its position from 0, and inserting one
 * renumbers the rest.
 */
namespace WpsGoWifi.Tools
{
    /// <summary>
    /// The operations MatomoAnalytics counts.
    /// </summary>
    public enum WPS_OP
    {
        None,
        Launch,
        LaunchDaily,
        AD,
        Speak,
        OCR,
        SendButton,
        DownloadFile,
        InsertFile,
        Search,
        Translate,
        Dictionary,
        TranslateMode,
        BufferMode,
        SendTextToApp
    }

    public enum SPEAK_AREA
    {
        Buffer,
        TranslationTarget,
        Dictionary
    }

    public enum WPS_DICT_TYPE
    {
        Google,
        Baidu
    }

    public enum SEARCH_TARGET
    {
        Google,
        Wiki,
        YouTube,
        Baidu,
        Youku,
        BaiduBaike
    }
}
