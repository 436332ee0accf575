namespace WpsGoWifi.Translate
{
    /// <summary>
    /// Text direction of a scan language; Default for languages that have only one.
    /// </summary>
    public enum Orientation
    {
        Default = 0,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Codes of the translation engines. 6 is a language pair with no dictionary page; 100 to 102
    /// mean the WebView2 runtime is missing and 103 or more that it is too old.
    /// </summary>
    public enum Result
    {
        PPTRANSLATION_ERROR_SUCCESS = 0,
        PPTRANSLATION_ERROR_FAIL = 5,
        PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE = 6,
        PPTRANSLATION_ERROR_NETUNAVAILABLE = 8,
        VW2ERROR_WEB_ERROR_STATUS_DISCONNECTED = 9,
        VW2ERROR_FAILED_TO_CREATE_WW_CONTROLLER = 100,
        VW2ERROR_FAILED_TO_CREATE_WW_ENVIRONMENT = 101,
        VW2ERROR_NOT_FOUND_MSEDGE_BROWSER = 102,
        VW2ERROR_VERSION_ERROR = 103
    }
}
