namespace WpsGoWifi.Translate
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// TSTool.Net: .Net wrapper for TSTool
    /// </summary>
    internal class TsTool : IDisposable
    {
        /// <summary>
        /// Least capacity, in characters, of the output buffer handed to the native converter.
        /// </summary>
        private const int MaxPathX16 = 4160;

        #region Fields

        private static object _lock = new object();

        private static bool _initialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Each new instance retries native initialisation if it is not done yet. A failure is not
        /// reported here but makes Convert throw.
        /// </summary>
        public TsTool()
        {
            Initialize();
        }

        #endregion

        #region Methods

        [DllImport("TSTool.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool TST_Initial([MarshalAs(UnmanagedType.LPWStr)] string wszPath);

        [DllImport("TSTool.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TST_Unitial();

        [DllImport("TSTool.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool TST_Big5_GB_SentenceConvert([MarshalAs(UnmanagedType.LPWStr)] string wszSrc, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder wszDes, bool bWordToWord, bool bGB);

        /// <summary>
        /// GB to BIG5 or BIG5 to GB, sentence conversion.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="toGB">true: GB, false: BIG5.</param>
        /// <param name="wordToWord">true: GB_WordMapping, false: TST_SoftLogic.</param>
        /// <returns></returns>
        public string Convert(string input, bool toGB, bool wordToWord = false)
        {
            StringBuilder sb;
            // Held through the native call, so that a Dispose on another thread cannot end the
            // session in between.
            lock (_lock)
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("TSTool is not initialized or failed.");
                }
                // The native side writes without a size limit, so the buffer grows with the input.
                sb = new StringBuilder(Math.Max(MaxPathX16, (input?.Length ?? 0) * 2 + 1));
                if (!TST_Big5_GB_SentenceConvert(input, sb, wordToWord, toGB))
                {
                    // A native failure yields null, not the input, so callers must handle null.
                    return null;
                }
            }
            // The corrections below give traditional forms, so only a conversion to BIG5 gets them.
            return toGB ? sb.ToString() : TsToolResultManager.CorrectWord(sb.ToString());
        }

        /// <summary>
        /// Uninitialize is static, so disposing any instance ends the native session shared by all
        /// instances until another one is constructed.
        /// </summary>
        public void Dispose()
        {
            Uninitialize();
            GC.SuppressFinalize(this);
        }

        private static bool Initialize()
        {
            lock (_lock)
            {
                if (_initialized)
                {
                    return true;
                }
                // The native side gets this assembly's directory. The lock keeps two concurrent
                // first calls from initialising twice.
                _initialized = TST_Initial(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                return _initialized;
            }
        }

        public static void Uninitialize()
        {
            lock (_lock)
            {
                if (_initialized)
                {
                    TST_Unitial();
                    _initialized = false;
                }
            }
        }

        #endregion

        protected static class TsToolResultManager
        {
            private static readonly Dictionary<char, char> CorrectedWordDictionary = new Dictionary<char, char>
            {
                {'种', '種'}
            };

            private static readonly Dictionary<string, string> CorrectedWordsDictionary = new Dictionary<string, string>
            {
                {
                    "氣像", "氣象"
                }
            };

            public static string CorrectWord(string input)
            {
                // Null or empty input is returned unchanged.
                if (string.IsNullOrEmpty(input))
                {
                    return input;
                }
                try
                {
                    // Longest keys come first in the alternation, so a longer phrase wins over a
                    // key that is its prefix. For example, "氣像" becomes "氣象".
                    input = new Regex(
                            string.Join("|",
                            CorrectedWordsDictionary.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape)),
                            RegexOptions.Compiled | RegexOptions.CultureInvariant)
                        .Replace(input, m => CorrectedWordsDictionary[m.Value]);
                    // Single characters are mapped after the phrases, so "种" becomes "種".
                    StringBuilder sb = new StringBuilder(input.Length);
                    foreach (var item in input)
                    {
                        sb.Append(CorrectedWordDictionary.TryGetValue(item, out char tmp) ? tmp : item);
                    }
                    return sb.ToString();
                }
                catch (Exception)
                {
                    // Returns the text as far as it got; if the phrase pass already ran, its
                    // replacements are kept.
                    return input;
                }
            }
        }
    }
}
