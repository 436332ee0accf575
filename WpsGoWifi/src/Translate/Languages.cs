/*
 * Maps between language codes, localized display names and numeric OCR ids, and builds the static
 * language lists the rest of the program reads. Display names come from the LangNames resources.
 * StringToLanguageCode turns a name back into a code by finding its resource key and reading a
 * constant of the same name on PPLangID, and GetAllLanguages applies it to every resource entry.
 * InitLanguages filters that list through three providers' id lookups. InitOcrLanguages builds the
 * OCR and target lists from one of two OCR id tables, chosen by its flag. The public lists are
 * null until the matching Init method has run, and a later call refills or replaces them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using WpsGoWifi;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// All state is static and shared across the process, and the lists are handed out directly
    /// rather than copied, so readers see whatever the last Init call left.
    /// </summary>
    internal class Languages
    {

        /// <summary>
        /// Languages whose code GoogleDictionary.GetGoogleDictId maps to 0 or more. InitLanguages
        /// fills it and clears it in place on a rerun, so references taken earlier see the new
        /// contents.
        /// </summary>
        public static List<LangModel> GoogleDictTargetLangs { get; private set; }
        /// <summary>
        /// Languages whose code GoogleTranslate.GetPPTranslateId maps to 0 or more. It is filled
        /// and cleared the same way as GoogleDictTargetLangs.
        /// </summary>
        public static List<LangModel> GoogleTranslateTargetLangs { get; private set; }
        /// <summary>
        /// Languages whose code Baidu.GetBaiduTranslateId maps to 0 or more. It is filled and
        /// cleared the same way as the two lists above.
        /// </summary>
        public static List<LangModel> BaiduTargetLangs { get; private set; }
        /// <summary>
        /// InitOcrLanguages fills it with only its five fixed languages and sorts it.
        /// AddVerticalToOcrNow can append vertical entries after that.
        /// </summary>
        public static List<LangModel> OcrLangs { get; private set; }
        /// <summary>
        /// Holds every distinct code the chosen OCR table yields for ids 0 to 157, named with
        /// LanguageCodeToString. Each InitOcrLanguages call assigns a new list, so an older
        /// reference keeps the earlier contents.
        /// </summary>
        public static List<LangModel> TargetTranslateLangs { get; private set; }
        /// <summary>
        /// Holds the same entries as TargetTranslateLangs, each from a further Clone call, and is
        /// replaced the same way on each call.
        /// </summary>
        public static List<LangModel> TargetDictLangs { get; private set; }

        /// <summary>
        /// Rebuilds the three provider lists from the resource-driven language list. A language can
        /// land in any number of the three lists, including none.
        /// </summary>
        public static void InitLanguages()
        {
            if (GoogleDictTargetLangs == null)
                GoogleDictTargetLangs = new List<LangModel>();
            else
                GoogleDictTargetLangs.Clear();

            if (GoogleTranslateTargetLangs == null)
                GoogleTranslateTargetLangs = new List<LangModel>();
            else
                GoogleTranslateTargetLangs.Clear();

            if (BaiduTargetLangs == null)
                BaiduTargetLangs = new List<LangModel>();
            else
                BaiduTargetLangs.Clear();

            // Returns one entry per LangNames resource in the current UI culture, with the
            // regional variants already dropped by GetAllLanguages.
            var langs = GetAllLanguages();
            // Sort uses LangModel's own comparison. The provider lists are filled in one pass over
            // the sorted list, so they keep this order.
            langs.Sort();

            // Entries from _H or _V resources carry Horizontal or Vertical orientation. Only
            // Default ones become provider targets, so the vertical Japanese name, for example,
            // never appears here.
            langs.RemoveAll(x => x.Orientation != Orientation.Default);

            foreach (var kvp in langs)
            {
                // A negative id means the provider has no mapping for the code; zero counts as
                // supported.
                if (GoogleDictionary.GetGoogleDictId(kvp.LanguageCode) >= 0)
                    GoogleDictTargetLangs.Add(kvp);

                if (GoogleTranslate.GetPPTranslateId(kvp.LanguageCode) >= 0)
                    GoogleTranslateTargetLangs.Add(kvp);

                if (Baidu.GetBaiduTranslateId(kvp.LanguageCode) >= 0)
                    BaiduTargetLangs.Add(kvp);
            }
        }

        /// <summary>
        /// Builds the OCR list and the translate and dictionary target lists. isWpsGo picks which
        /// OCR id table feeds the target lists; OcrLangs gets the same five languages either way.
        /// </summary>
        public static void InitOcrLanguages(bool isWpsGo)
        {
            if (OcrLangs == null)
                OcrLangs = new List<LangModel>();
            else
                OcrLangs.Clear();

            // Fixed head of OcrLangs. The list is sorted at the end, so the HashSet's enumeration
            // order has no effect on the result.
            var commonlangs = new HashSet<string>() { "en", "zh-TW", "zh-CN", "ja", "ko" };
            foreach (var l in commonlangs)
            {
                // These names use the Default orientation, so OcrLangs starts with plain names.
                OcrLangs.Add(new LangModel()
                {
                    Name = LanguageCodeToString(l),
                    LanguageCode = l
                });
            }

            // others collects one entry per distinct code, and hs records the codes seen so far.
            // Ids that share a code, such as WpsGo ids 71 to 84 all giving "ar", add it once, at
            // the first such id.
            List<LangModel> others = new List<LangModel>();
            HashSet<string> hs = new HashSet<string>();
            // The fixed range 0 to 157 covers the numbered entries below the vertical 900 range.
            // WpsGo id 158 and the 900s are never visited here.
            for (int lang = 0; lang <= 157; lang++)
            {
                string sid;
                // Passing defaultNull as true makes unknown ids, and WpsGo ids such as 26 or 85,
                // return null, so the check below skips them.
                if (isWpsGo)
                {
                    sid = OcrIdToLanguageCodeWpsGo(lang.ToString(), true);
                }
                else
                {
                    sid = OcrIdToLanguageCode(lang.ToString(), true);
                }
                // Null and empty results are skipped, as are codes already in hs.
                if (!string.IsNullOrEmpty(sid) && !hs.Contains(sid))
                {
                    hs.Add(sid);
                    others.Add(new LangModel()
                    {
                        Name = LanguageCodeToString(sid),
                        LanguageCode = sid
                    });
                }
            }

            TargetTranslateLangs = new List<LangModel>();
            TargetDictLangs = new List<LangModel>();
            foreach (var a in others)
            {
                // The renaming below is applied to the Clone result rather than to the entry held
                // in others.
                var translateLang = (LangModel)a.Clone();
                // For these four codes Name is set to the plain resource string, the same one
                // LanguageCodeToString returns for the Default orientation.
                if (translateLang.LanguageCode == "zh-TW")
                {
                    translateLang.Name = LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
                }
                else if (translateLang.LanguageCode == "zh-CN")
                {
                    translateLang.Name = LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
                }
                else if (translateLang.LanguageCode == "zh-HK")
                {
                    translateLang.Name = LangNames.IDS_TRAN_CHINESE_HONGKONG;
                }
                else if (translateLang.LanguageCode == "ja")
                {
                    translateLang.Name = LangNames.IDS_TRAN_JAPANESE;
                }

                TargetTranslateLangs.Add(translateLang);
                var dictLang = (LangModel)translateLang.Clone();
                TargetDictLangs.Add(dictLang);
            }
            // Sorting runs after all adds, so the final order depends only on LangModel's
            // comparison, not on OCR id order.
            TargetTranslateLangs.Sort();
            TargetDictLangs.Sort();
            OcrLangs.Sort();
        }

        /// <summary>
        /// Appends vertical entries for OCR ids 0, 1, 2 and 18, which the plain table maps to
        /// zh-CN, zh-HK, zh-TW and ja, named with their _V resources. OcrLangs must already exist,
        /// so InitOcrLanguages has to run first. Entries are appended unsorted, and each call adds
        /// another four.
        /// </summary>
        private static void AddVerticalToOcrNow()
        {
            var commonlangs = new int[] { 0, 1, 2, 18 };
            foreach (var l in commonlangs)
            {
                var lan = OcrIdToLanguageCode(l.ToString(), true);
                OcrLangs.Add(new LangModel()
                {
                    Name = LanguageCodeToString(lan, Orientation.Vertical),
                    LanguageCode = lan,
                    Orientation = Orientation.Vertical
                });
            }
        }

        /// <summary>
        /// Turns a code into a localized display name. Codes zh-tw, zh-cn, zh-hk and ja honour
        /// orientation, a fixed set of codes maps straight to a resource, and every other code goes
        /// through CultureInfo. Empty input, or any exception, is logged and yields an empty
        /// string.
        /// </summary>
        public static string LanguageCodeToString(string languageCode, Orientation orientation = Orientation.Default)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Language code is empty!");
                return string.Empty;
            }

            try
            {
                // Lowercased so that "ZH-TW" and "zh-TW" both reach the traditional Chinese
                // branch; all comparisons below use lowercase literals.
                languageCode = languageCode.ToLower();
                if (languageCode == "zh-tw")
                {
                    // Horizontal and Vertical pick the _H or _V resource; Default and any other
                    // value fall through to the plain name.
                    if (orientation == Orientation.Horizontal)
                        return LangNames.IDS_TRAN_CHINESE_TRADITIONAL_H;
                    else if (orientation == Orientation.Vertical)
                        return LangNames.IDS_TRAN_CHINESE_TRADITIONAL_V;
                    else return LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
                }
                else if (languageCode == "zh-cn")
                {
                    if (orientation == Orientation.Horizontal)
                        return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED_H;
                    else if (orientation == Orientation.Vertical)
                        return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED_V;
                    else return LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
                }
                else if (languageCode == "zh-hk")
                {
                    if (orientation == Orientation.Horizontal)
                        return LangNames.IDS_TRAN_CHINESE_HONGKONG_H;
                    else if (orientation == Orientation.Vertical)
                        return LangNames.IDS_TRAN_CHINESE_HONGKONG_V;
                    else return LangNames.IDS_TRAN_CHINESE_HONGKONG;
                }
                else if (languageCode == "ja")
                {
                    if (orientation == Orientation.Horizontal)
                        return LangNames.IDS_TRAN_JAPANESE_H;
                    else if (orientation == Orientation.Vertical)
                        return LangNames.IDS_TRAN_JAPANESE_V;
                    else return LangNames.IDS_TRAN_JAPANESE;
                }
                else if (languageCode == "bn")
                {
                    // These codes skip CultureInfo and map straight to a fixed resource, whatever
                    // the orientation.
                    return LangNames.IDS_TRAN_BENGALI;
                }
                else if (languageCode == "ceb")
                {
                    return LangNames.IDS_TRAN_CEBUANO;
                }
                else if (languageCode == "hmn")
                {
                    return LangNames.IDS_TRAN_HMONG;
                }
                else if (languageCode == "ht")
                {
                    return LangNames.IDS_TRAN_HAITIANCREOLE;
                }
                else if (languageCode == "jw")
                {
                    return LangNames.IDS_TRAN_JAVANESE;
                }
                else if (languageCode == "iw")
                {
                    return LangNames.IDS_TRAN_HEBREW;
                }
                else if (languageCode == "sw")
                {
                    return LangNames.IDS_TRAN_SWAHILI;
                }
                else if (languageCode == "tl")
                {
                    return LangNames.IDS_TRAN_FILIPINO;
                }
                else if (languageCode == "zu")
                {
                    return LangNames.IDS_TRAN_ZULU;
                }
                else if (languageCode == "fy")
                {
                    return LangNames.IDS_TRAN_FRISIAN;
                }
                else if (languageCode == "su")
                {
                    return LangNames.IDS_TRAN_SUNDANESE;
                }
                else if (languageCode == "bu")
                {
                    return LangNames.IDS_TRAN_BURMESE;
                }
                else if (languageCode == "yi")
                {
                    return LangNames.IDS_TRAN_YIDDISH;
                }
                else if (languageCode == "eo")
                {
                    return LangNames.IDS_TRAN_ESPERANTO;
                }
                else if (languageCode == "la")
                {
                    return LangNames.IDS_TRAN_LATIN;
                }
                else if (languageCode == "mk")
                {
                    return LangNames.IDS_TRAN_MACEDONIAN;
                }
                else if (languageCode == "az")
                {
                    return LangNames.IDS_TRAN_AZERBAIJANI;
                }
                else
                {
                    // The resource key is built from the English culture name: "fr" gives
                    // EnglishName "French" and key "IDS_TRAN_FRENCH". If the resource set has no
                    // such key, the culture's canonical name, such as "fr", is returned instead of
                    // a display name.
                    var ci = new CultureInfo(languageCode);
                    string resourceKey = ci.EnglishName;
                    resourceKey = "IDS_TRAN_" + resourceKey.ToUpper();
                    return LangNames.ResourceManager.GetString(resourceKey) ?? ci.Name;
                }
            }
            catch (System.Exception ex)
            {
                // Catches exceptions from the CultureInfo constructor or from the resource lookup,
                // so a code the platform rejects gives an empty name rather than a thrown error.
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Get language name error: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of LanguageCodeToString: finds the resource key whose text equals langInput in
        /// cliCulture, or in the current UI culture when that is null. It then reads the code from
        /// a PPLangID constant of the same name. orientation is set to Default before any lookup,
        /// so it is always assigned, and it keeps an _H or _V result even when null is returned.
        /// </summary>
        public static string StringToLanguageCode(string langInput, out Orientation orientation, CultureInfo cliCulture = null)
        {
            if (cliCulture == null)
                cliCulture = CultureInfo.CurrentUICulture;

            orientation = Orientation.Default;
            // The comparison with resource text is exact and case-sensitive, so the input must
            // match that culture's display name.
            string resourceName = FindResourceName(langInput, cliCulture);
            if (!string.IsNullOrEmpty(resourceName))
            {
                try
                {
                    // Key "IDS_TRAN_JAPANESE_V" becomes "IDS_TRAN_JAPANESE" with Vertical
                    // orientation, and the PPLangID lookup below uses the shortened name.
                    if (resourceName.EndsWith("_H"))
                    {
                        resourceName = resourceName.Substring(0, resourceName.Length - 2);
                        orientation = Orientation.Horizontal;
                    }
                    else if (resourceName.EndsWith("_V"))
                    {
                        resourceName = resourceName.Substring(0, resourceName.Length - 2);
                        orientation = Orientation.Vertical;
                    }

                    // Reflection finds a public field of exactly this name. A key with no such
                    // field falls through to the prefix table below.
                    var field = typeof(PPLangID).GetField(resourceName);
                    if (field == null)
                    {
                        // Prefix matches cover keys with regional suffixes, such as
                        // IDS_TRAN_GERMAN_Luxembourg giving "de", and a few keys without a
                        // PPLangID field. The first matching prefix wins.
                        if (resourceName.StartsWith("IDS_TRAN_DUTCH")) return "nl";
                        else if (resourceName.StartsWith("IDS_TRAN_GERMAN")) return "de";
                        else if (resourceName.StartsWith("IDS_TRAN_NORWEGIAN")) return "no";
                        else if (resourceName.StartsWith("IDS_TRAN_PORTUGUESE")) return "pt";
                        else if (resourceName.StartsWith("IDS_TRAN_RUSSIAN")) return "ru";
                        else if (resourceName.StartsWith("IDS_TRAN_UZBEK")) return "uz";
                        else if (resourceName.StartsWith("IDS_TRAN_NEPALI")) return "ne";
                        else if (resourceName.StartsWith("IDS_TRAN_MONGOLIAN")) return "mn";
                        else if (resourceName.StartsWith("IDS_TRAN_SINHALA")) return "si";
                        else if (resourceName.StartsWith("IDS_TRAN_CORSICAN")) return "co";
                        else if (resourceName.StartsWith("IDS_TRAN_PASHTO")) return "ps";
                        else if (resourceName.StartsWith("IDS_TRAN_BURMESE")) return "bu";
                        else if (resourceName.StartsWith("IDS_TRAN_FRISIAN")) return "fy";
                        else if (resourceName.StartsWith("IDS_TRAN_KYRGYZ")) return "ky";
                        else if (resourceName.StartsWith("IDS_TRAN_KAZAKH")) return "kk";
                        else if (resourceName.StartsWith("IDS_TRAN_SUNDANESE")) return "su";
                        else if (resourceName.StartsWith("IDS_TRAN_AMHARIC")) return "am";
                        else if (resourceName.StartsWith("IDS_TRAN_ZULU")) return "zu";

                        // A key that matches nothing is written both to the console and to the
                        // log, then yields null.
                        System.Console.WriteLine("Cannot find lang code for id: " + resourceName);
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Cannot find lang code for id: " + resourceName);
                        return null;
                    }

                    // GetRawConstantValue reads a const field's literal. If the field is not a
                    // constant it throws, and the catch below turns that into null.
                    return field.GetRawConstantValue().ToString();
                }
                catch
                {
                    return null;
                }
            }

            // Reached when no resource text equals langInput.
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Cannot find lang code for: " + langInput);

            return null;
        }

        /// <summary>
        /// Maps an OCR id, given as text, to a language code using the plain table. Text that isn't
        /// an integer returns "en" whatever defaultNull says. An unlisted id, such as 13, is logged
        /// and returns null when defaultNull is set, otherwise "en". Each code in this table maps
        /// back to the same id through LanguageCodeToOcrId.
        /// </summary>
        public static string OcrIdToLanguageCode(string sid, bool defaultNull = false)
        {
            if (!int.TryParse(sid, out int id))
                return "en";

            switch (id)
            {
                case 0:
                    return "zh-CN";
                case 1:
                    return "zh-HK";
                case 2:
                    return "zh-TW";
                case 3:
                    return "en";
                case 9:
                    return "ar";
                case 10:
                    return "da";
                case 11:
                    return "de";
                case 12:
                    return "es";
                case 14:
                    return "fi";
                case 16:
                    return "fr";
                case 17:
                    return "it";
                case 18:
                    return "ja";
                case 19:
                    return "ko";
                case 20:
                    return "nl";
                case 21:
                    return "pl";
                case 23:
                    return "pt";
                case 24:
                    return "ru";
                case 25:
                    return "sv";
                case 27:
                    return "id";
                case 28:
                    return "ms";
                case 29:
                    return "ca";
                case 30:
                    return "cs";
                case 53:
                    return "tl";
                case 55:
                    return "hr";
                case 57:
                    return "is";
                case 58:
                    return "lt";
                case 59:
                    return "hu";
                case 60:
                    return "no";
                case 61:
                    return "ro";
                case 62:
                    return "sk";
                case 63:
                    return "sl";
                case 64:
                    return "vi";
                case 65:
                    return "tr";
                case 67:
                    return "bg";
                case 68:
                    return "sr";
                case 69:
                    return "uk";
                case 86:
                    return "hi";
                case 87:
                    return "th";
                case 111:
                    return "ne";
                case 120:
                    return "jw";
                case 122:
                    return "lv";
                default:
                    // Logged at normal level here; the WpsGo table logs the same case at
                    // sub-function level.
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, string.Format("Unknown ocr id {0}, using English(en).", id));
                    if(defaultNull)
                        return null;
                    return "en";
            }
        }

        /// <summary>
        /// WpsGo counterpart of OcrIdToLanguageCode with a denser table. Many ids collapse onto one
        /// code: 4 to 8 and 31 to 33 give "en", 34 to 51 give "es", and 71 to 84 give "ar". Ids
        /// 900, 901, 902 and 918 are the vertical forms of 0, 1, 2 and 18. Text that isn't an
        /// integer again returns "en" regardless of defaultNull.
        /// </summary>
        public static string OcrIdToLanguageCodeWpsGo(string sid, bool defaultNull = false)
        {
            if (!int.TryParse(sid, out int id))
                return "en";

            switch (id)
            {
                case 0:
                    return "zh-CN";
                case 1:
                    return "zh-HK";
                case 2:
                    return "zh-TW";
                case 3:
                    return "en";
                case 4:
                    return "en";
                case 5:
                    return "en";
                case 6:
                    return "en";
                case 7:
                    return "en";
                case 8:
                    return "en";
                case 9:
                    return "ar";
                case 10:
                    return "da";
                case 11:
                    return "de";
                case 12:
                    return "es";
                case 13:
                    return "es";
                case 14:
                    return "fi";
                case 15:
                    return "fr";
                case 16:
                    return "fr";
                case 17:
                    return "it";
                case 18:
                    return "ja";
                case 19:
                    return "ko";
                case 20:
                    return "nl";
                case 21:
                    return "pl";
                case 22:
                    return "pt";
                case 23:
                    return "pt";
                case 24:
                    return "ru";
                case 25:
                    return "sv";
                case 26:
                    // Ids that check defaultNull, like this one, have a code but withhold it when
                    // defaultNull is true. InitOcrLanguages therefore leaves such codes out unless
                    // another id returns them without the check.
                    if(defaultNull)
                        return null;
                    return "af";
                case 27:
                    return "id";
                case 28:
                    return "ms";
                case 29:
                    return "ca";
                case 30:
                    return "cs";
                case 31:
                case 32:
                case 33:
                    return "en";
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 47:
                case 48:
                case 49:
                case 50:
                case 51:
                    return "es";
                case 52:
                    return "eu";
                case 53:
                    return "tl";
                case 54:
                    return "gl";
                case 55:
                    return "hr";
                case 56:
                    if(defaultNull)
                        return null;
                    return "zu";
                case 57:
                    return "is";
                case 58:
                    return "lt";
                case 59:
                    return "hu";
                case 60:
                    return "no";
                case 61:
                    return "ro";
                case 62:
                    return "sk";
                case 63:
                    return "sl";
                case 64:
                    return "vi";
                case 65:
                    return "tr";
                case 66:
                    if(defaultNull)
                        return null;
                    return "el";
                case 67:
                    return "bg";
                case 68:
                    return "sr";
                case 69:
                    return "uk";
                case 70:
                    if(defaultNull)
                        return null;
                    return "iw";
                case 71:
                case 72:
                case 73:
                case 74:
                case 75:
                case 76:
                case 77:
                case 78:
                case 79:
                case 80:
                case 81:
                case 82:
                case 83:
                case 84:
                    return "ar";
                case 85:
                    if(defaultNull)
                        return null;
                    return "fa";
                case 86:
                    return "hi";
                case 87:
                    return "th";
                case 89:
                    return "fr";
                case 90:
                case 91:
                    return "de";
                case 92:
                    return "ta";
                case 93:
                    return "bs";
                case 94:
                    return "et";
                case 95:
                    return "sq";
                case 96:
                    if(defaultNull)
                        return null;
                    return "am";
                case 98:
                    return "az";
                case 99:
                    return "be";
                case 100:
                    if(defaultNull)
                        return null;
                    return "bn";
                case 101:
                    return "ceb";
                case 102:
                    return "co";
                case 103:
                    return "eo";
                case 104:
                    if(defaultNull)
                        return null;
                    return "fy";
                case 105:
                    if(defaultNull)
                        return null;
                    return "ka";
                case 106:
                    if(defaultNull)
                        return null;
                    return "gu";
                case 107:
                    return "ht";
                case 108:
                    if(defaultNull)
                        return null;
                    return "ug";
                case 110:
                    if(defaultNull)
                        return null;
                    return "lo";
                case 111:
                    return "ne";
                case 112:
                    if(defaultNull)
                        return null;
                    return "si";
                case 113:
                    if (defaultNull)
                        return null;
                    return "hy";
                case 114:
                case 115:
                    if(defaultNull)
                        return null;
                    return "bn";
                case 116:
                case 117:
                case 118:
                case 119:
                    return "en";
                case 120:
                    return "jw";
                case 121:
                    if(defaultNull)
                        return null;
                    return "km";
                case 122:
                    return "lv";
                case 123:
                    if(defaultNull)
                        return null;
                    return "su";
                case 124:
                case 125:
                    return "sw";
                case 126:
                case 127:
                case 128:
                    return "ta";
                case 130:
                    if(defaultNull)
                        return null;
                    return "bo";
                case 131:
                    if(defaultNull)
                        return null;
                    return "mn";
                case 132:
                    if(defaultNull)
                        return null;
                    return "ur";
                case 133:
                    if(defaultNull)
                        return null;
                    return "bu";
                case 134:
                case 135:
                case 136:
                case 137:
                    return "en";
                case 138:
                case 139:
                case 140:
                    return "ar";
                case 141:
                case 142:
                case 143:
                    return "en";
                case 144:
                case 145:
                    return "pl";
                case 146:
                    return "en";
                case 147:
                    if(defaultNull)
                        return null;
                    return "el";
                case 148:
                    return "en";
                case 149:
                    return "ru";
                case 150:
                    return "ms";
                case 151:
                    return "fr";
                case 152:
                    return "uz";
                case 153:
                    if(defaultNull)
                        return null;
                    return "kk";
                case 154:
                    if(defaultNull)
                        return null;
                    return "ky";
                case 155:
                    return "mk";
                case 156:
                    if(defaultNull)
                        return null;
                    return "mr";
                case 157:
                    return "ps";
                case 158:
                    return "sr";
                // Vertical ids, produced by LanguageCodeToOcrIdWpsGo when isVertical is true.
                case 900:
                    return "zh-CN";
                case 901:
                    return "zh-HK";
                case 902:
                    return "zh-TW";
                case 918:
                    return "ja";
                default:
                    // Unlisted ids, such as 88, 97, 109 or 129, end here.
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, string.Format("Unknown ocr id {0}, using English(en).", id));
                    if (defaultNull)
                        return null;
                    return "en";
            }
        }

        /// <summary>
        /// Reverse of OcrIdToLanguageCode: each code that table returns maps back to its id.
        /// Matching is exact and case-sensitive, and isVertical is not read. Any other code, null
        /// included, is logged and returns 3, the id both tables map to "en".
        /// </summary>
        public static int LanguageCodeToOcrId(string langCode, bool isVertical)
        {
            switch (langCode)
            {
                case "zh-CN":
                    return 0;
                case "zh-HK":
                    return 1;
                case "zh-TW":
                    return 2;
                case "en":
                    return 3;
                case "ar":
                    return 9;
                case "da":
                    return 10;
                case "de":
                    return 11;
                case "es":
                    return 12;
                case "fi":
                    return 14;
                case "fr":
                    return 16;
                case "it":
                    return 17;
                case "ja":
                    return 18;
                case "ko":
                    return 19;
                case "nl":
                    return 20;
                case "pl":
                    return 21;
                case "pt":
                    return 23;
                case "ru":
                    return 24;
                case "sv":
                    return 25;
                case "id":
                    return 27;
                case "ms":
                    return 28;
                case "ca":
                    return 29;
                case "cs":
                    return 30;
                case "tl":
                    return 53;
                case "hr":
                    return 55;
                case "is":
                    return 57;
                case "lt":
                    return 58;
                case "hu":
                    return 59;
                case "no":
                    return 60;
                case "ro":
                    return 61;
                case "sk":
                    return 62;
                case "sl":
                    return 63;
                case "vi":
                    return 64;
                case "tr":
                    return 65;
                case "bg":
                    return 67;
                case "sr":
                    return 68;
                case "uk":
                    return 69;
                case "hi":
                    return 86;
                case "th":
                    return 87;
                case "ne":
                    return 111;
                case "jw":
                    return 120;
                case "lv":
                    return 122;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Unknown language code " + langCode + ", using English(3).");
                    return 3;
            }
        }

        /// <summary>
        /// Reverse of OcrIdToLanguageCodeWpsGo. isVertical changes the result only for zh-CN,
        /// zh-HK, zh-TW and ja, giving 900, 901, 902 and 918. Where several ids share a code, one
        /// is chosen: "ar" gives 73, "es" 12, "fr" 16, "pt" 23 and "sw" 125, and each of these ids
        /// maps back to the same code. Codes the table only returns when defaultNull is false, such
        /// as "af" or "el", are not listed and fall to 3.
        /// </summary>
        public static int LanguageCodeToOcrIdWpsGo(string langCode, bool isVertical)
        {
            switch (langCode)
            {
                case "zh-CN":
                    if (isVertical)
                    {
                        return 900;
                    }
                    else
                    {
                        return 0;
                    }
                case "zh-HK":
                    if (isVertical)
                    {
                        return 901;
                    }
                    else
                    {
                        return 1;
                    }
                case "zh-TW":
                    if (isVertical)
                    {
                        return 902;
                    }
                    else
                    {
                        return 2;
                    }
                case "en":
                    return 3;
                case "da":
                    return 10;
                case "de":
                    return 11;
                case "es":
                    return 12;
                case "fi":
                    return 14;
                case "fr":
                    return 16;
                case "it":
                    return 17;
                case "ja":
                    if (isVertical)
                    {
                        return 918;
                    }
                    else
                    {
                        return 18;
                    }
                case "ko":
                    return 19;
                case "nl":
                    return 20;
                case "pl":
                    return 21;
                case "pt":
                    return 23;
                case "ru":
                    return 24;
                case "sv":
                    return 25;
                case "id":
                    return 27;
                case "ms":
                    return 28;
                case "ca":
                    return 29;
                case "cs":
                    return 30;
                case "eu":
                    return 52;
                case "tl":
                    return 53;
                case "gl":
                    return 54;
                case "hr":
                    return 55;
                case "is":
                    return 57;
                case "lt":
                    return 58;
                case "hu":
                    return 59;
                case "no":
                    return 60;
                case "ro":
                    return 61;
                case "sk":
                    return 62;
                case "sl":
                    return 63;
                case "vi":
                    return 64;
                case "tr":
                    return 65;
                case "bg":
                    return 67;
                case "sr":
                    return 68;
                case "uk":
                    return 69;
                case "ar":
                    return 73;
                case "hi":
                    return 86;
                case "th":
                    return 87;
                case "ta":
                    return 92;
                case "bs":
                    return 93;
                case "et":
                    return 94;
                case "sq":
                    return 95;
                case "az":
                    return 98;
                case "be":
                    return 99;
                case "ceb":
                    return 101;
                case "co":
                    return 102;
                case "eo":
                    return 103;
                case "ht":
                    return 107;
                case "ne":
                    return 111;
                case "jw":
                    return 120;
                case "lv":
                    return 122;
                case "sw":
                    return 125;
                case "uz":
                    return 152;
                case "mk":
                    return 155;
                case "ps":
                    return 157;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Unknown language code " + langCode + ", using English(3).");
                    return 3;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so "AR" or a regional form such as "ar-SA" returns false.
        /// Hebrew comes as "iw" from the OCR and name lookups and as "he" from the dictionary list.
        /// </summary>
        public static bool IsRTL(string langCode)
        {
            return (langCode == "ar" || langCode == "fa" || langCode == "ur" || langCode == "ps" || langCode == "iw" || langCode == "he");
        }

        /// <summary>
        /// Builds one LangModel per entry in the LangNames resource set for the current UI culture,
        /// falling back to a parent culture when that culture has no resources. Name is the
        /// localized text, and the code and orientation come from StringToLanguageCode, which
        /// searches the same set by that text. If two keys share a text, both entries get the first
        /// key's result. An unresolved name leaves LanguageCode null.
        /// </summary>
        private static List<LangModel> GetAllLanguages()
        {
            List<LangModel> langsList = new List<LangModel>();
            foreach (System.Collections.DictionaryEntry item in LangNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                Orientation orientation;
                langsList.Add(new LangModel()
                {
                    Name = item.Value.ToString(),
                    LanguageCode = StringToLanguageCode(item.Value.ToString(), out orientation),
                    Orientation = orientation,
                });
            }

            // Removal is by Name, so any entry whose text equals one of these variant strings is
            // dropped as well.
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_DUTCH_BELGIUM);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_DUTCH_Netherlands);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_GERMAN_Luxembourg);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_GERMAN_new_spelling);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_NORWEGIAN_Bokmal);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_NORWEGIAN_Nynorsk);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_PORTUGUESE_Brazil);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_PORTUGUESE_Portugal);
            langsList.RemoveAll(x => x.Name == LangNames.IDS_TRAN_RUSSIAN_old_spelling);
            return langsList;
        }

        /// <summary>
        /// Returns the key of the first resource entry whose text equals langName exactly, or null
        /// when none does. The default DictionaryEntry that FirstOrDefault yields has a null Key,
        /// which the ?. passes on as null. If two keys share a text, the resource set's enumeration
        /// order decides which key is returned.
        /// </summary>
        private static string FindResourceName(string langName, CultureInfo info)
        {
            return LangNames.ResourceManager.GetResourceSet(info, true, true).OfType<System.Collections.DictionaryEntry>()
                                    .FirstOrDefault(x => (x.Value.ToString() == langName)).Key?.ToString();
        }

        /// <summary>
        /// Tags every entry from this class with the class name before passing it to Logger.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog(nameof(Languages), level, log);
        }
    }
}
