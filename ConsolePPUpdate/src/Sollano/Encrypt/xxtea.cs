/*
 * Implements XXTEA block encryption over 32-bit words, with string wrappers that output Base64 or
 * hex. Text is turned into UTF-8 bytes and packed little-endian into uint words. Keys shorter than
 * four words are zero-padded. On encryption, the original byte count is added as one extra word.
 * Decryption uses that word to drop the padding, and returns an empty result when the length
 * cannot fit.
 */
using System;

namespace Sollano.Encrypt
{
    public class xxtea
    {
        /* --------------- PRIVATE  --------------- */

        private static byte[] Encrypt(byte[] Data, byte[] Key)
        {
            // Empty input comes back unchanged, so an empty string encrypts to "".
            if (Data.Length == 0)
            {
                return Data;
            }
            // Only the data gets the trailing length word; the key is packed without one.
            return ToByteArray(Encrypt(ToUInt32Array(Data, true), ToUInt32Array(Key, false)), false);
        }

        private static byte[] Decrypt(byte[] Data, byte[] Key)
        {
            if (Data.Length == 0)
            {
                return Data;
            }
            return ToByteArray(Decrypt(ToUInt32Array(Data, false), ToUInt32Array(Key, false)), true);
        }

        private static uint[] Encrypt(uint[] v, uint[] k)
        {
            // Fewer than two words are returned unchanged. Non-empty data always has at least two,
            // because the length word is added.
            int n = v.Length - 1;
            if (n < 1)
            {
                return v;
            }
            uint y, z, delta, sum, e;
            int p, q;
            // Only key words 0 to 3 are ever indexed, because p & 3 ^ e stays in 0..3. A shorter
            // key is padded with zero words, and bytes past the sixteenth are ignored.
            if (k.Length < 4)
            {
                uint[] K = new uint[4];
                k.CopyTo(K, 0);
                k = K;
            }
            z = v[n];
            y = v[0];
            delta = 0x9e3779b9;
            sum = 0;
            // The round count falls as the data grows. Three bytes give one data word plus the
            // length word, so n = 1 and q = 6 + 52/2 = 32.
            q = 6 + 52 / (n + 1);
            while (q-- > 0)
            {
                sum = sum + delta; e = sum >> 2 & 3;
                for (p = 0; p < n; p++)
                {
                    y = v[p + 1]; z = v[p] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[p & 3 ^ e] ^ z));
                }
                // After the loop p equals n, so the last word uses the key index for position n.
                y = v[0]; z = v[n] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[p & 3 ^ e] ^ z));
            }
            return v;
        }

        private static uint[] Decrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            if (n < 1)
            {
                return v;
            }
            uint y, z, delta, sum, e;
            int p;
            if (k.Length < 4)
            {
                uint[] K = new uint[4];
                k.CopyTo(K, 0);
                k = K;
            }
            z = v[n];
            y = v[0];
            delta = 0x9e3779b9;
            // Sum starts at q times delta, with uint wraparound, and loses delta each round. It
            // reaches 0 after exactly the q rounds encryption used.
            sum = (uint)((6 + 52 / (n + 1)) * delta);
            while (sum != 0)
            {
                e = sum >> 2 & 3;
                for (p = n; p > 0; p--)
                {
                    z = v[p - 1]; y = v[p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[p & 3 ^ e] ^ z));
                }
                // After the loop p is 0, so word 0 is undone with its own key index.
                z = v[n]; y = v[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[p & 3 ^ e] ^ z));
                sum = sum - delta;
            }
            return v;
        }

        private static uint[] ToUInt32Array(byte[] Data, bool IncludeLength)
        {
            // Rounds up to whole words: 5 bytes give 2 words, or 3 with the length word.
            int n = ((Data.Length & 3) == 0) ? (Data.Length >> 2) : ((Data.Length >> 2) + 1);
            uint[] Result;
            if (IncludeLength)
            {
                Result = new uint[n + 1];
                Result[n] = (uint)Data.Length;
            }
            else
            {
                Result = new uint[n];
            }
            n = Data.Length;
            for (int i = 0; i < n; ++i)
            {
                // Byte i goes into word i/4 at bit 8*(i%4); byte 5 lands in bits 8..15 of word 1.
                Result[i >> 2] |= (uint)Data[i] << ((i & 3) << 3);
            }
            return Result;
        }

        private static byte[] ToByteArray(uint[] Data, bool IncludeLength)
        {
            int n;
            if (IncludeLength)
            {
                // The last word holds the original byte count, which can be at most 4 bytes per
                // remaining word. With 3 words the limit is 8. A stored value of 2^31 or more
                // becomes negative when cast to int.
                n = (int)Data[Data.Length - 1];
                if (n < 0 || n > (Data.Length - 1) << 2)
                {
                    // a wrong key or damaged data: no length word fits
                    return new byte[0];
                }
            }
            else
            {
                // Without a length word every byte of every word is kept, 4 per word.
                n = Data.Length << 2;
            }
            byte[] Result = new byte[n];
            for (int i = 0; i < n; ++i)
            {
                Result[i] = (byte)(Data[i >> 2] >> ((i & 3) << 3));
            }
            return Result;
        }

        /* --------------- PUBLIC --------------- */

        public static string Encrypt_Base64(string Target, string Key)
        {
            // An empty key returns "" without encrypting.
            if (Key.Length == 0)
            {
                return "";
            }
            System.Text.Encoding Enc = System.Text.Encoding.UTF8;
            return System.Convert.ToBase64String(
                Encrypt(Enc.GetBytes(Target), Enc.GetBytes(Key))
            );
        }

        /// <summary>
        /// FromBase64String throws on invalid Base64; only the empty-key case returns "".
        /// </summary>
        public static string Decrypt_Base64(string Target, string Key)
        {
            if (Key.Length == 0)
            {
                return "";
            }
            System.Text.Encoding Enc = System.Text.Encoding.UTF8;
            return Enc.GetString(
                Decrypt(System.Convert.FromBase64String(Target), Enc.GetBytes(Key))
            );
        }

        public static string Encrypt_Hex(string Target, string Key)
        {
            if (Key.Length == 0)
            {
                return "";
            }
            System.Text.Encoding Enc = System.Text.Encoding.UTF8;
            return ByteArrayToHex(
                Encrypt(Enc.GetBytes(Target), Enc.GetBytes(Key))
            );
        }

        /// <summary>
        /// Returns "" for an empty key, invalid hex, or a failed length check.
        /// </summary>
        public static string Decrypt_Hex(String Target, String Key)
        {
            string Result = "";
            if (Key.Length == 0)
            {
                return "";
            }
            System.Text.Encoding Enc = System.Text.Encoding.UTF8;
            byte[] data = StringToHexBytes(Target);
            if (data != null)
            {
                Result = Enc.GetString(Decrypt(data, Enc.GetBytes(Key)));
            }
            return Result;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so the output is twice the byte count.
        /// </summary>
        private static string ByteArrayToHex(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Decodes pairs of hex digits as UTF-8 text. An odd trailing digit is ignored, and any
        /// invalid pair returns "".
        /// </summary>
        public static string HexToString(string hexString)
        {
            try
            {
                byte[] bytes = new byte[hexString.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                }
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (Exception ex)
            {

            }
            return "";
        }

        /// <summary>
        /// Returns null when a pair is not valid hex. An odd trailing digit is ignored, since the
        /// byte count is the length divided by 2.
        /// </summary>
        public static byte[] StringToHexBytes(string hexString)
        {
            byte[] bytes = null;
            try
            {
                bytes = new byte[hexString.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                }
                return bytes;
            }
            catch (Exception ex)
            {
                bytes = null;
            }
            return null;
        }
    }
}
