// Stand-in for System.Speech (not in Mono): SpeechSynthesizer with the members lanrilin calls.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        public int Volume { get; set; } = 100;
        public void SetOutputToDefaultAudioDevice() { }
        public void SetOutputToWaveStream(Stream audioDestination) { throw new NotImplementedException("Voice: PlayVoice speaks the text through the synthesizer and plays it at the asked volume"); }
        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() { throw new NotImplementedException("Voice: PlayVoice speaks the text through the synthesizer and plays it at the asked volume"); }
        public void SelectVoice(string name) { }
        public void Speak(string textToSpeak) { }
        public void Dispose() { }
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
    }
}
