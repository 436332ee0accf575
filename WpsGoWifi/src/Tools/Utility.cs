/*
 * Shared helpers for per-user data directories, opening a URL or file through the shell, MD5
 * hashing to hex, a firmware and software version label, and character classification. The
 * classification decides whether a trailing space should follow Latin text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace WpsGoWifi.Tools
{
    static class Utility
    {
        /// <summary>
        /// Both paths end with a backslash, so file names can be appended directly.
        /// </summary>
        public static readonly string RecoveryDirectory = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Scan2PC\\Recovery\\"; //%LocalAppData%\Scan2PC\Recovery\

        public static readonly string Webview2Directory = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Scan2PC\\WV2\\";

        public static void GoURL(string url, Window parent)
        {
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            try
            {
                // UseShellExecute lets Windows open the target with its registered handler; on
                // failure the error is logged and shown in a message box owned by parent.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SERIOUS_ERROR, "GoURL() error: " + ex?.ToString());

                var style = MessageBoxButton.OK;
                var icon = MessageBoxImage.Hand;
                MessageBox.Show(parent, ex.Message, Properties.Resources.TitleMessage, style, icon);
            }
        }

        public static byte[] GetHash(string inputString)
        {
            // MD5 over the UTF-8 bytes always gives 16 bytes.
            using (HashAlgorithm algorithm = MD5.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            // Null, empty or whitespace-only input yields null rather than a hash.
            if (string.IsNullOrWhiteSpace(inputString))
                return null;

            StringBuilder hash = new StringBuilder();

            // Each byte becomes two uppercase hex digits, so the result is 32 characters.
            foreach (byte b in GetHash(inputString))
                hash.Append(b.ToString("X2"));

            return hash.ToString();
        }

        // e.x : FW-1.6.22 SW-5.57
        public static string ComposeFwVersion(string fw, string app)
        {
            return "FW-" + fw + " SW-" + app;
        }

        /// <summary>
        /// Greek and Cyrillic letters also count as Latin here, while digits, spaces and
        /// punctuation return false.
        /// </summary>
        public static bool IsLatin(char c)
        {
            // Identify Basic Latin & Latin-1 Supplement & Latin Extended-A & Latin Extended-B.
            if (c >= 0x41 && c <= 0x5A)
                return true;
            if (c >= 0x61 && c <= 0x7A)
                return true;
            if (c >= 0xC0 && c <= 0x2B8)
            {
                // Ignore signs of Latin-1 Supplement.
                if (c == 0xF7 || c == 0xD7 || c == 0x1C3 || c == 0x1C0 || c == 0x1C1 || c == 0x1C2)
                    return false;
                return true;
            }

            // Identify Greek & Cyrillic.
            if (c >= 0x386 && c <= 0x52F)
                return true;

            return false;
        }

        public static bool IsKorean(char c)
        {
            // Identify Hangul Jamo.
            if (c >= 0x1100 && c <= 0x11FF)
                return true;

            // Identify Hangul Compatibility Jamo.
            if (c >= 0x3131 && c <= 0x318E)
                return true;

            return false;
        }

        /// <summary>
        /// True only for period, comma, semicolon and colon.
        /// </summary>
        public static bool IsSymbol(char c)
        {
            if (c == 0x2E || c == 0x2C || c == 0x3B || c == 0x3A)
                return true;

            return false;
        }

        public static string AppendLatinWhitespace(string value)
        {
            if (string.IsNullOrEmpty(value) == false)
            {
                // A space is added after a trailing Latin letter, or after a trailing symbol that
                // follows one: "ab" gives "ab ", "ab." gives "ab. ", while "ab1" and "." are
                // unchanged.
                if (IsLatin(value.Last()))
                    value += ' ';
                else if (value.Length > 1 && IsSymbol(value.Last()) && IsLatin(value[value.Length - 2]))
                    value += ' ';
            }

            return value;
        }

        public static string TrimEnd(string value)
        {
            // One-character strings are returned as they are, so " " stays " " while "a " becomes
            // "a".
            if (string.IsNullOrEmpty(value) == false && value.Length > 1)
                value = value.TrimEnd();

            return value;
        }
    }
}
