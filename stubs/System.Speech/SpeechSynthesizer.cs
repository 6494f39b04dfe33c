// Stand-in for System.Speech (not in Mono): SpeechSynthesizer with the members lanrilin calls,
// speaking through Debian's espeak-ng. Its voices are espeak-ng's; the Mandarin voice (cmn) is
// the zh-CN voice.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Speech.Synthesis
{
    /// <summary>
    /// Each voice listing or utterance runs espeak-ng once and waits for it to exit; SelectVoice
    /// keeps only the chosen voice's language code, which Speak passes with -v.
    /// </summary>
    public class SpeechSynthesizer : IDisposable
    {
        private Stream output;
        private string language;

        public int Volume { get; set; } = 100;

        public void SetOutputToDefaultAudioDevice()
        {
            // In this stub, Speak then discards the audio into Stream.Null, unlike System.Speech,
            // which plays it on the speakers.
            output = null;
        }

        public void SetOutputToWaveStream(Stream audioDestination)
        {
            output = audioDestination;
        }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            var voices = new List<InstalledVoice>();
            var lines = Run("--voices").Split('\n').Skip(1).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (var columns in lines.Where(c => c.Length >= 4))
            {
                CultureInfo culture;
                try { culture = new CultureInfo(columns[1] == "cmn" ? "zh-CN" : columns[1]); }
                catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
                voices.Add(new InstalledVoice { Enabled = true, VoiceInfo = new VoiceInfo { Name = columns[3], Culture = culture, Language = columns[1] } });
            }
            return voices.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            language = GetInstalledVoices().First(v => v.VoiceInfo.Name == name).VoiceInfo.Language;
        }

        /// <summary>Speaks the text as a WAV into the wave stream (this machine has no sound device).</summary>
        public void Speak(string textToSpeak)
        {
            string file = Path.GetTempFileName();
            try
            {
                Run($"{(language == null ? "" : "-v " + language)} -a {Volume} -w \"{file}\" \"{textToSpeak.Replace("\"", "\\\"")}\"");
                using (var wav = File.OpenRead(file))
                    wav.CopyTo(output ?? Stream.Null);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string Run(string arguments)
        {
            var info = new ProcessStartInfo("espeak-ng", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        public void Dispose()
        {
        }
    }

    public class InstalledVoice
    {
        public bool Enabled { get; set; }
        public VoiceInfo VoiceInfo { get; set; }
    }

    public class VoiceInfo
    {
        public string Name { get; set; }
        public CultureInfo Culture { get; set; }
        internal string Language { get; set; }
    }
}
