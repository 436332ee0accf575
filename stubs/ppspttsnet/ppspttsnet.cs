// Stand-in for the vendor's ppspttsnet speech engine (not served by a registry): the members that
// 004's TTS calls, handing on to System.Speech to write the .wav file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;

namespace ppspttsnet
{
    public class ppspttsnet_Class
    {
        /// <summary>The engine's language ids (TTS.PPONLINETTS_LANG_*) and their cultures.</summary>
        private static readonly string[] Cultures = new string[40];

        static ppspttsnet_Class()
        {
            Cultures[4] = "ca-ES"; Cultures[5] = "zh-CN"; Cultures[6] = "zh-TW"; Cultures[9] = "da-DK";
            Cultures[10] = "nl-NL"; Cultures[11] = "en-US"; Cultures[12] = "fi-FI"; Cultures[13] = "fr-FR";
            Cultures[14] = "de-DE"; Cultures[20] = "it-IT"; Cultures[21] = "ja-JP"; Cultures[22] = "ko-KR";
            Cultures[26] = "nb-NO"; Cultures[27] = "pl-PL"; Cultures[28] = "pt-PT"; Cultures[30] = "ru-RU";
            Cultures[33] = "es-ES"; Cultures[35] = "sv-SE"; Cultures[39] = "zh-HK";
        }

        private SpeechSynthesizer synthesizer;

        public void Initialize()
        {
            try
            {
                synthesizer = new SpeechSynthesizer();
            }
            catch (Exception)
            {
                synthesizer = null;
            }
        }

        public void Uninitialize()
        {
            synthesizer?.Dispose();
            synthesizer = null;
        }

        /// <summary>
        /// 0 written, -1 unknown language id, -2 no speech runtime, -3 no voice for the language,
        /// -4 empty text or path, -5 the file is in use, -6 any other failure.
        /// </summary>
        public int TTSToAudioFile(int langId, string text, string wavPath)
        {
            if (langId < 0 || langId >= Cultures.Length || Cultures[langId] == null)
                return -1;
            if (synthesizer == null)
                return -2;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(wavPath))
                return -4;
            try
            {
                CultureInfo culture = new CultureInfo(Cultures[langId]);
                InstalledVoice voice = synthesizer.GetInstalledVoices(culture).FirstOrDefault(v => v.Enabled);
                if (voice == null)
                    return -3;
                synthesizer.SelectVoice(voice.VoiceInfo.Name);
                synthesizer.SetOutputToWaveFile(wavPath);
                synthesizer.Speak(text);
                synthesizer.SetOutputToNull();
                return 0;
            }
            catch (IOException)
            {
                return -5;
            }
            catch (Exception)
            {
                return -6;
            }
        }
    }
}
