/*
 * Holds one string constant per language, in alphabetical order of the English name, each the code
 * sent for that language. Most are two-letter ISO 639-1 codes; Cebuano and Hmong use three
 * letters, and the three Chinese entries carry a region subtag. Being const, each value is copied
 * into calling assemblies when they compile, so changing one needs those callers rebuilt.
 */
namespace WpsGoWifi.Translate
{
    /// <summary>
    /// The language code of each LangNames key; Languages looks the fields up by the key's name.
    /// Regional variants and the _H / _V keys have no field of their own.
    /// </summary>
    internal static class PPLangID
    {
        public const string IDS_TRAN_AFRIKAANS = "af";
        public const string IDS_TRAN_ALBANIAN = "sq";
        public const string IDS_TRAN_AMHARIC = "am";
        public const string IDS_TRAN_ARABIC = "ar";
        public const string IDS_TRAN_ARMENIAN = "hy";
        public const string IDS_TRAN_AZERBAIJANI = "az";
        public const string IDS_TRAN_BASQUE = "eu";
        public const string IDS_TRAN_BELARUSIAN = "be";
        public const string IDS_TRAN_BENGALI = "bn";
        public const string IDS_TRAN_BOSNIAN = "bs";
        public const string IDS_TRAN_BULGARIAN = "bg";
        public const string IDS_TRAN_BURMESE = "bu";
        public const string IDS_TRAN_CATALAN = "ca";
        /// <summary>
        /// Three letters, from ISO 639-2, because Cebuano has no two-letter code.
        /// </summary>
        public const string IDS_TRAN_CEBUANO = "ceb";
        /// <summary>
        /// The Chinese codes differ only in their region, so comparisons must use the whole string;
        /// cutting at the hyphen would make all three "zh".
        /// </summary>
        public const string IDS_TRAN_CHINESE_HONGKONG = "zh-HK";
        public const string IDS_TRAN_CHINESE_SIMPLIFIED = "zh-CN";
        public const string IDS_TRAN_CHINESE_TRADITIONAL = "zh-TW";
        public const string IDS_TRAN_CORSICAN = "co";
        public const string IDS_TRAN_CROATIAN = "hr";
        public const string IDS_TRAN_CZECH = "cs";
        public const string IDS_TRAN_DANISH = "da";
        public const string IDS_TRAN_DUTCH = "nl";
        /// <summary>
        /// English, like Portuguese and Spanish, is a bare language code with no region subtag.
        /// </summary>
        public const string IDS_TRAN_ENGLISH = "en";
        public const string IDS_TRAN_ESPERANTO = "eo";
        public const string IDS_TRAN_ESTONIAN = "et";
        /// <summary>
        /// Filipino is sent as "tl", the code of Tagalog, the language it is based on.
        /// </summary>
        public const string IDS_TRAN_FILIPINO = "tl";
        public const string IDS_TRAN_FINNISH = "fi";
        public const string IDS_TRAN_FRENCH = "fr";
        public const string IDS_TRAN_FRISIAN = "fy";
        public const string IDS_TRAN_GALICIAN = "gl";
        public const string IDS_TRAN_GEORGIAN = "ka";
        public const string IDS_TRAN_GERMAN = "de";
        public const string IDS_TRAN_GREEK = "el";
        public const string IDS_TRAN_GUJARATI = "gu";
        public const string IDS_TRAN_HAITIANCREOLE = "ht";
        /// <summary>
        /// Hebrew is "iw", the code ISO 639-1 gave it before "he"; a match against "he" does not
        /// find this field.
        /// </summary>
        public const string IDS_TRAN_HEBREW = "iw";
        public const string IDS_TRAN_HINDI = "hi";
        /// <summary>
        /// Hmong, like Cebuano, has no two-letter code, hence "hmn".
        /// </summary>
        public const string IDS_TRAN_HMONG = "hmn";
        public const string IDS_TRAN_HUNGARIAN = "hu";
        public const string IDS_TRAN_ICELANDIC = "is";
        public const string IDS_TRAN_INDONESIAN = "id";
        public const string IDS_TRAN_IRISH = "ga";
        public const string IDS_TRAN_ITALIAN = "it";
        public const string IDS_TRAN_JAPANESE = "ja";
        public const string IDS_TRAN_JAVANESE = "jw";
        public const string IDS_TRAN_KANNADA = "kn";
        public const string IDS_TRAN_KAZAKH = "kk";
        public const string IDS_TRAN_KHMER = "km";
        public const string IDS_TRAN_KOREAN = "ko";
        public const string IDS_TRAN_KYRGYZ = "ky";
        public const string IDS_TRAN_LAO = "lo";
        public const string IDS_TRAN_LATIN = "la";
        public const string IDS_TRAN_LATVIAN = "lv";
        public const string IDS_TRAN_LITHUANIAN = "lt";
        public const string IDS_TRAN_MACEDONIAN = "mk";
        public const string IDS_TRAN_MALAY = "ms";
        public const string IDS_TRAN_MALAYALAM = "ml";
        public const string IDS_TRAN_MALTESE = "mt";
        public const string IDS_TRAN_MARATHI = "mr";
        public const string IDS_TRAN_MONGOLIAN = "mn";
        public const string IDS_TRAN_NEPALI = "ne";
        /// <summary>
        /// Norwegian uses the macrolanguage code "no", not the written-form codes "nb" or "nn".
        /// </summary>
        public const string IDS_TRAN_NORWEGIAN = "no";
        public const string IDS_TRAN_PASHTO = "ps";
        public const string IDS_TRAN_PERSIAN = "fa";
        public const string IDS_TRAN_POLISH = "pl";
        public const string IDS_TRAN_PORTUGUESE = "pt";
        public const string IDS_TRAN_ROMANIAN = "ro";
        public const string IDS_TRAN_RUSSIAN = "ru";
        public const string IDS_TRAN_SERBIAN = "sr";
        public const string IDS_TRAN_SINHALA = "si";
        public const string IDS_TRAN_SLOVAK = "sk";
        public const string IDS_TRAN_SLOVENIAN = "sl";
        public const string IDS_TRAN_SPANISH = "es";
        public const string IDS_TRAN_SUNDANESE = "su";
        public const string IDS_TRAN_SWAHILI = "sw";
        public const string IDS_TRAN_SWEDISH = "sv";
        public const string IDS_TRAN_TAMIL = "ta";
        public const string IDS_TRAN_TELUGU = "te";
        public const string IDS_TRAN_THAI = "th";
        public const string IDS_TRAN_TIBETAN = "bo";
        public const string IDS_TRAN_TURKISH = "tr";
        public const string IDS_TRAN_UKRAINIAN = "uk";
        public const string IDS_TRAN_URDU = "ur";
        public const string IDS_TRAN_UYGHUR = "ug";
        public const string IDS_TRAN_UZBEK = "uz";
        public const string IDS_TRAN_VIETNAMESE = "vi";
        public const string IDS_TRAN_WELSH = "cy";
        public const string IDS_TRAN_YIDDISH = "yi";
        public const string IDS_TRAN_ZULU = "zu";
    }
}
