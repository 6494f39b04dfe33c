/*
 * Checks PlayVoice by having the program write its speech to numbered WAV files in SOUND_OUT_DIR,
 * then measuring each file's length and loudest sample with NAudio. A second test points
 * ESPEAK_DATA_PATH at the temp folder, where no Chinese voice is found.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace lanrilin.Tests
{
    public class VoiceTests
    {
        private static (double seconds, float peak) Measure(string file)
        {
            using (var reader = new WaveFileReader(file))
            {
                // The buffer holds every channel's samples; Read can return fewer, so only the
                // part actually read is measured.
                var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
                int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
                return (reader.TotalTime.TotalSeconds, samples.Take(read).Max(Math.Abs));
            }
        }

        [Fact]
        public void PlayVoiceSpeaksEachTextAtItsVolume()
        {
            var sounds = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lanrilin-sound-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("SOUND_OUT_DIR", sounds);
            try
            {
                new PageConsole().Run("external.PlayVoice(\"收款12.50元\", 0.5)", "wait 5000", "external.PlayVoice(\"欢迎光临\", 1.0)", "wait 5000");
            }
            finally
            {
                // Cleared in finally so later tests are unaffected.
                Environment.SetEnvironmentVariable("SOUND_OUT_DIR", null);
            }
            // Files are numbered in call order.
            var half = Measure(Path.Combine(sounds, "1.wav"));
            var full = Measure(Path.Combine(sounds, "2.wav"));
            Assert.True(half.seconds > 1 && full.seconds > 1);
            // At volume 0.5, the peak must stay between 0.1 and 0.5.
            Assert.InRange(half.peak, 0.1f, 0.5f);
            // Volume 1.0 must be clearly louder, more than 1.5 times the peak at 0.5.
            Assert.True(full.peak > 1.5 * half.peak);
        }

        [Fact]
        public void PlayVoiceWithoutAChineseVoiceReachesOnfail()
        {
            Environment.SetEnvironmentVariable("ESPEAK_DATA_PATH", Path.GetTempPath());
            try
            {
                Assert.Contains("onfail: [", new PageConsole().Run("external.PlayVoice(\"欢迎光临\", 1.0)"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESPEAK_DATA_PATH", null);
            }
        }
    }
}
