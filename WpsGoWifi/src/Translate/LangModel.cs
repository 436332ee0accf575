/*
 * Describes one selectable language for lists: a display name, a code, an orientation and a
 * selectable flag that raises PropertyChanged when it changes. Sorting puts a fixed set of common
 * languages first, then orders by code and orientation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace WpsGoWifi.Translate
{
    [DebuggerDisplay("{Name} {LanguageCode}")]
    public class LangModel : IComparable, IComparer<LangModel>, INotifyPropertyChanged, ICloneable
    {
        /// <summary> 語言顯示名稱 </summary>
        public string Name { get; set; }
        /// <summary> 語言代碼 </summary>
        public string LanguageCode { get; set; } = string.Empty;
        bool isSelectable = true;
        public bool IsSelectable
        {
            get => isSelectable;
            set
            {
                if (isSelectable != value)
                {
                    isSelectable = value;
                    Notify();
                }
            }
        }
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Earlier entries rank higher. Lookups are case-sensitive, so "zh-tw" gets no priority
        /// while "zh-TW" does.
        /// </summary>
        static readonly List<string> priorityLanguages = new List<string>
        {
            "en", "ja", "ko", "zh-TW", "zh-CN", "zh-HK", "fr", "de", "it", "es", "nl", "pt"
        };

        public int Priority => GetPriority(LanguageCode);

        /// <summary>
        /// Null sorts before any model; two nulls are equal.
        /// </summary>
        public int Compare(LangModel xModel, LangModel yModel)
        {
            if (xModel == null && yModel == null)
                return 0;
            if (xModel == null)
                return -1;
            if (yModel == null)
                return 1;
            return xModel.CompareTo(yModel);
        }

        public int CompareTo(object obj)
        {
            LangModel model = obj as LangModel;
            // Anything that is not a LangModel, including null, sorts after this one.
            if (model == null)
                return -1;
            // Higher priority comes first: "en" (12) before "pt" (1) before unlisted codes (0);
            // equal priorities fall back to case-insensitive code order, then Orientation.
            if (this.Priority == model.Priority)
            {
                int ret = string.Compare(LanguageCode, model?.LanguageCode, StringComparison.InvariantCultureIgnoreCase);
                if (ret == 0)
                    return this.Orientation.CompareTo(model.Orientation);
                return ret;
            }
            else
                return this.Priority > model.Priority ? -1 : 1;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return this.LanguageCode;
            return Name;
        }

        public static int GetPriority(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
                return 0;
            int priority = priorityLanguages.IndexOf(languageCode);
            if (priority < 0)
                return 0;
            // Inverts the index so the first entry scores highest: "en" at 0 gives 12, "pt" at 11
            // gives 1.
            priority = priorityLanguages.Count - priority;
            return priority;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so IsSelectable raises with
        /// "IsSelectable".
        /// </summary>
        void Notify([System.Runtime.CompilerServices.CallerMemberName] string name = null) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }

        public object Clone()
        {
            // Shallow copy: the clone also shares any PropertyChanged subscribers held at the
            // time.
            return MemberwiseClone() as LangModel;
        }
    }
}
