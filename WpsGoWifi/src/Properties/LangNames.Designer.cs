namespace WpsGoWifi.Properties
{
    /// <summary>
    /// Strongly typed access to LangNames.resx: the display names of the languages, by IDS_TRAN_* key.
    /// </summary>
    public class LangNames
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("WpsGoWifi.Properties.LangNames", typeof(LangNames).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string IDS_TRAN_AFRIKAANS => ResourceManager.GetString("IDS_TRAN_AFRIKAANS", resourceCulture);

        public static string IDS_TRAN_ALBANIAN => ResourceManager.GetString("IDS_TRAN_ALBANIAN", resourceCulture);

        public static string IDS_TRAN_AMHARIC => ResourceManager.GetString("IDS_TRAN_AMHARIC", resourceCulture);

        public static string IDS_TRAN_ARABIC => ResourceManager.GetString("IDS_TRAN_ARABIC", resourceCulture);

        public static string IDS_TRAN_ARMENIAN => ResourceManager.GetString("IDS_TRAN_ARMENIAN", resourceCulture);

        public static string IDS_TRAN_AZERBAIJANI => ResourceManager.GetString("IDS_TRAN_AZERBAIJANI", resourceCulture);

        public static string IDS_TRAN_BASQUE => ResourceManager.GetString("IDS_TRAN_BASQUE", resourceCulture);

        public static string IDS_TRAN_BELARUSIAN => ResourceManager.GetString("IDS_TRAN_BELARUSIAN", resourceCulture);

        public static string IDS_TRAN_BENGALI => ResourceManager.GetString("IDS_TRAN_BENGALI", resourceCulture);

        public static string IDS_TRAN_BOSNIAN => ResourceManager.GetString("IDS_TRAN_BOSNIAN", resourceCulture);

        public static string IDS_TRAN_BULGARIAN => ResourceManager.GetString("IDS_TRAN_BULGARIAN", resourceCulture);

        public static string IDS_TRAN_BURMESE => ResourceManager.GetString("IDS_TRAN_BURMESE", resourceCulture);

        public static string IDS_TRAN_CATALAN => ResourceManager.GetString("IDS_TRAN_CATALAN", resourceCulture);

        public static string IDS_TRAN_CEBUANO => ResourceManager.GetString("IDS_TRAN_CEBUANO", resourceCulture);

        public static string IDS_TRAN_CHINESE_HONGKONG => ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG", resourceCulture);

        public static string IDS_TRAN_CHINESE_SIMPLIFIED => ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED", resourceCulture);

        public static string IDS_TRAN_CHINESE_TRADITIONAL => ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL", resourceCulture);

        public static string IDS_TRAN_CORSICAN => ResourceManager.GetString("IDS_TRAN_CORSICAN", resourceCulture);

        public static string IDS_TRAN_CROATIAN => ResourceManager.GetString("IDS_TRAN_CROATIAN", resourceCulture);

        public static string IDS_TRAN_CZECH => ResourceManager.GetString("IDS_TRAN_CZECH", resourceCulture);

        public static string IDS_TRAN_DANISH => ResourceManager.GetString("IDS_TRAN_DANISH", resourceCulture);

        public static string IDS_TRAN_DUTCH => ResourceManager.GetString("IDS_TRAN_DUTCH", resourceCulture);

        public static string IDS_TRAN_ENGLISH => ResourceManager.GetString("IDS_TRAN_ENGLISH", resourceCulture);

        public static string IDS_TRAN_ESPERANTO => ResourceManager.GetString("IDS_TRAN_ESPERANTO", resourceCulture);

        public static string IDS_TRAN_ESTONIAN => ResourceManager.GetString("IDS_TRAN_ESTONIAN", resourceCulture);

        public static string IDS_TRAN_FILIPINO => ResourceManager.GetString("IDS_TRAN_FILIPINO", resourceCulture);

        public static string IDS_TRAN_FINNISH => ResourceManager.GetString("IDS_TRAN_FINNISH", resourceCulture);

        public static string IDS_TRAN_FRENCH => ResourceManager.GetString("IDS_TRAN_FRENCH", resourceCulture);

        public static string IDS_TRAN_FRISIAN => ResourceManager.GetString("IDS_TRAN_FRISIAN", resourceCulture);

        public static string IDS_TRAN_GALICIAN => ResourceManager.GetString("IDS_TRAN_GALICIAN", resourceCulture);

        public static string IDS_TRAN_GEORGIAN => ResourceManager.GetString("IDS_TRAN_GEORGIAN", resourceCulture);

        public static string IDS_TRAN_GERMAN => ResourceManager.GetString("IDS_TRAN_GERMAN", resourceCulture);

        public static string IDS_TRAN_GREEK => ResourceManager.GetString("IDS_TRAN_GREEK", resourceCulture);

        public static string IDS_TRAN_GUJARATI => ResourceManager.GetString("IDS_TRAN_GUJARATI", resourceCulture);

        public static string IDS_TRAN_HAITIANCREOLE => ResourceManager.GetString("IDS_TRAN_HAITIANCREOLE", resourceCulture);

        public static string IDS_TRAN_HEBREW => ResourceManager.GetString("IDS_TRAN_HEBREW", resourceCulture);

        public static string IDS_TRAN_HINDI => ResourceManager.GetString("IDS_TRAN_HINDI", resourceCulture);

        public static string IDS_TRAN_HMONG => ResourceManager.GetString("IDS_TRAN_HMONG", resourceCulture);

        public static string IDS_TRAN_HUNGARIAN => ResourceManager.GetString("IDS_TRAN_HUNGARIAN", resourceCulture);

        public static string IDS_TRAN_ICELANDIC => ResourceManager.GetString("IDS_TRAN_ICELANDIC", resourceCulture);

        public static string IDS_TRAN_INDONESIAN => ResourceManager.GetString("IDS_TRAN_INDONESIAN", resourceCulture);

        public static string IDS_TRAN_IRISH => ResourceManager.GetString("IDS_TRAN_IRISH", resourceCulture);

        public static string IDS_TRAN_ITALIAN => ResourceManager.GetString("IDS_TRAN_ITALIAN", resourceCulture);

        public static string IDS_TRAN_JAPANESE => ResourceManager.GetString("IDS_TRAN_JAPANESE", resourceCulture);

        public static string IDS_TRAN_JAVANESE => ResourceManager.GetString("IDS_TRAN_JAVANESE", resourceCulture);

        public static string IDS_TRAN_KANNADA => ResourceManager.GetString("IDS_TRAN_KANNADA", resourceCulture);

        public static string IDS_TRAN_KAZAKH => ResourceManager.GetString("IDS_TRAN_KAZAKH", resourceCulture);

        public static string IDS_TRAN_KHMER => ResourceManager.GetString("IDS_TRAN_KHMER", resourceCulture);

        public static string IDS_TRAN_KOREAN => ResourceManager.GetString("IDS_TRAN_KOREAN", resourceCulture);

        public static string IDS_TRAN_KYRGYZ => ResourceManager.GetString("IDS_TRAN_KYRGYZ", resourceCulture);

        public static string IDS_TRAN_LAO => ResourceManager.GetString("IDS_TRAN_LAO", resourceCulture);

        public static string IDS_TRAN_LATIN => ResourceManager.GetString("IDS_TRAN_LATIN", resourceCulture);

        public static string IDS_TRAN_LATVIAN => ResourceManager.GetString("IDS_TRAN_LATVIAN", resourceCulture);

        public static string IDS_TRAN_LITHUANIAN => ResourceManager.GetString("IDS_TRAN_LITHUANIAN", resourceCulture);

        public static string IDS_TRAN_MACEDONIAN => ResourceManager.GetString("IDS_TRAN_MACEDONIAN", resourceCulture);

        public static string IDS_TRAN_MALAY => ResourceManager.GetString("IDS_TRAN_MALAY", resourceCulture);

        public static string IDS_TRAN_MALAYALAM => ResourceManager.GetString("IDS_TRAN_MALAYALAM", resourceCulture);

        public static string IDS_TRAN_MALTESE => ResourceManager.GetString("IDS_TRAN_MALTESE", resourceCulture);

        public static string IDS_TRAN_MARATHI => ResourceManager.GetString("IDS_TRAN_MARATHI", resourceCulture);

        public static string IDS_TRAN_MONGOLIAN => ResourceManager.GetString("IDS_TRAN_MONGOLIAN", resourceCulture);

        public static string IDS_TRAN_NEPALI => ResourceManager.GetString("IDS_TRAN_NEPALI", resourceCulture);

        public static string IDS_TRAN_NORWEGIAN => ResourceManager.GetString("IDS_TRAN_NORWEGIAN", resourceCulture);

        public static string IDS_TRAN_PASHTO => ResourceManager.GetString("IDS_TRAN_PASHTO", resourceCulture);

        public static string IDS_TRAN_PERSIAN => ResourceManager.GetString("IDS_TRAN_PERSIAN", resourceCulture);

        public static string IDS_TRAN_POLISH => ResourceManager.GetString("IDS_TRAN_POLISH", resourceCulture);

        public static string IDS_TRAN_PORTUGUESE => ResourceManager.GetString("IDS_TRAN_PORTUGUESE", resourceCulture);

        public static string IDS_TRAN_ROMANIAN => ResourceManager.GetString("IDS_TRAN_ROMANIAN", resourceCulture);

        public static string IDS_TRAN_RUSSIAN => ResourceManager.GetString("IDS_TRAN_RUSSIAN", resourceCulture);

        public static string IDS_TRAN_SERBIAN => ResourceManager.GetString("IDS_TRAN_SERBIAN", resourceCulture);

        public static string IDS_TRAN_SINHALA => ResourceManager.GetString("IDS_TRAN_SINHALA", resourceCulture);

        public static string IDS_TRAN_SLOVAK => ResourceManager.GetString("IDS_TRAN_SLOVAK", resourceCulture);

        public static string IDS_TRAN_SLOVENIAN => ResourceManager.GetString("IDS_TRAN_SLOVENIAN", resourceCulture);

        public static string IDS_TRAN_SPANISH => ResourceManager.GetString("IDS_TRAN_SPANISH", resourceCulture);

        public static string IDS_TRAN_SUNDANESE => ResourceManager.GetString("IDS_TRAN_SUNDANESE", resourceCulture);

        public static string IDS_TRAN_SWAHILI => ResourceManager.GetString("IDS_TRAN_SWAHILI", resourceCulture);

        public static string IDS_TRAN_SWEDISH => ResourceManager.GetString("IDS_TRAN_SWEDISH", resourceCulture);

        public static string IDS_TRAN_TAMIL => ResourceManager.GetString("IDS_TRAN_TAMIL", resourceCulture);

        public static string IDS_TRAN_TELUGU => ResourceManager.GetString("IDS_TRAN_TELUGU", resourceCulture);

        public static string IDS_TRAN_THAI => ResourceManager.GetString("IDS_TRAN_THAI", resourceCulture);

        public static string IDS_TRAN_TIBETAN => ResourceManager.GetString("IDS_TRAN_TIBETAN", resourceCulture);

        public static string IDS_TRAN_TURKISH => ResourceManager.GetString("IDS_TRAN_TURKISH", resourceCulture);

        public static string IDS_TRAN_UKRAINIAN => ResourceManager.GetString("IDS_TRAN_UKRAINIAN", resourceCulture);

        public static string IDS_TRAN_URDU => ResourceManager.GetString("IDS_TRAN_URDU", resourceCulture);

        public static string IDS_TRAN_UYGHUR => ResourceManager.GetString("IDS_TRAN_UYGHUR", resourceCulture);

        public static string IDS_TRAN_UZBEK => ResourceManager.GetString("IDS_TRAN_UZBEK", resourceCulture);

        public static string IDS_TRAN_VIETNAMESE => ResourceManager.GetString("IDS_TRAN_VIETNAMESE", resourceCulture);

        public static string IDS_TRAN_WELSH => ResourceManager.GetString("IDS_TRAN_WELSH", resourceCulture);

        public static string IDS_TRAN_YIDDISH => ResourceManager.GetString("IDS_TRAN_YIDDISH", resourceCulture);

        public static string IDS_TRAN_ZULU => ResourceManager.GetString("IDS_TRAN_ZULU", resourceCulture);

        public static string IDS_TRAN_CHINESE_TRADITIONAL_H => ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL_H", resourceCulture);

        public static string IDS_TRAN_CHINESE_TRADITIONAL_V => ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL_V", resourceCulture);

        public static string IDS_TRAN_CHINESE_SIMPLIFIED_H => ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED_H", resourceCulture);

        public static string IDS_TRAN_CHINESE_SIMPLIFIED_V => ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED_V", resourceCulture);

        public static string IDS_TRAN_CHINESE_HONGKONG_H => ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG_H", resourceCulture);

        public static string IDS_TRAN_CHINESE_HONGKONG_V => ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG_V", resourceCulture);

        public static string IDS_TRAN_JAPANESE_H => ResourceManager.GetString("IDS_TRAN_JAPANESE_H", resourceCulture);

        public static string IDS_TRAN_JAPANESE_V => ResourceManager.GetString("IDS_TRAN_JAPANESE_V", resourceCulture);

        public static string IDS_TRAN_DUTCH_BELGIUM => ResourceManager.GetString("IDS_TRAN_DUTCH_BELGIUM", resourceCulture);

        public static string IDS_TRAN_DUTCH_Netherlands => ResourceManager.GetString("IDS_TRAN_DUTCH_Netherlands", resourceCulture);

        public static string IDS_TRAN_GERMAN_Luxembourg => ResourceManager.GetString("IDS_TRAN_GERMAN_Luxembourg", resourceCulture);

        public static string IDS_TRAN_GERMAN_new_spelling => ResourceManager.GetString("IDS_TRAN_GERMAN_new_spelling", resourceCulture);

        public static string IDS_TRAN_NORWEGIAN_Bokmal => ResourceManager.GetString("IDS_TRAN_NORWEGIAN_Bokmal", resourceCulture);

        public static string IDS_TRAN_NORWEGIAN_Nynorsk => ResourceManager.GetString("IDS_TRAN_NORWEGIAN_Nynorsk", resourceCulture);

        public static string IDS_TRAN_PORTUGUESE_Brazil => ResourceManager.GetString("IDS_TRAN_PORTUGUESE_Brazil", resourceCulture);

        public static string IDS_TRAN_PORTUGUESE_Portugal => ResourceManager.GetString("IDS_TRAN_PORTUGUESE_Portugal", resourceCulture);

        public static string IDS_TRAN_RUSSIAN_old_spelling => ResourceManager.GetString("IDS_TRAN_RUSSIAN_old_spelling", resourceCulture);
    }
}
