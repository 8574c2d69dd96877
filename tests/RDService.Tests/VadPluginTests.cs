/*
 * Runs VadPlugin over synthetic 16 kHz tone and silence through one helper, which initialises the
 * plugin for each stream and collects every section it emits. The tests check three things: a tone
 * comes out with silence margins and its output time maps back to input time; a stream cut inside
 * a frame leaves nothing behind for the next stream; and pure silence yields a single placeholder
 * sample.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad;
using Xunit;

namespace RDService.Tests
{
    public class VadPluginTests
    {
        // Feeds 16 kHz 16-bit mono audio in 100 ms chunks, then the empty chunk that ends the stream.
        private static List<byte[]> Detect(VadPlugin vad, short[] samples)
        {
            var sections = new List<byte[]>();
            var bytes = samples.SelectMany(BitConverter.GetBytes).ToArray();
            vad.Init(AudioFormat.DefaultPcmFormat);
            // 3200 bytes is 1600 samples, so only the last chunk may be shorter.
            foreach (var chunk in bytes.Chunk(3200))
            {
                vad.Detect("t", chunk, (tag, audio) => sections.Add(audio));
            }
            vad.Detect("t", Array.Empty<byte>(), (tag, audio) => sections.Add(audio));
            return sections;
        }

        [Fact]
        public void Detect_PassesTheToneWithItsMarginsAndMapsTimesBackToTheInput()
        {
            // 1 s silence, 2 s of 440 Hz tone, 3 s silence.
            var samples = new short[16000].Concat(Enumerable.Range(0, 32000).Select(i => (short)(5000 * Math.Sin(2 * Math.PI * 440 * i / 16000))))
                .Concat(new short[48000]).ToArray();
            var vad = new VadPlugin();

            var voice = Detect(vad, samples).SelectMany(x => x).ToArray();

            // The output holds at least the 2 s tone (64000 bytes) and at most 5 s (160000 bytes),
            // which is less than the 6 s input.
            Assert.InRange(voice.Length, 32000 * 2, 80000 * 2);
            // Some tone samples round to zero, so the count of non-zero samples sits a little
            // under 32000.
            Assert.InRange(Enumerable.Range(0, voice.Length / 2).Count(i => BitConverter.ToInt16(voice, i * 2) != 0), 31000, 32000);
            // Output time zero must map to an input time no later than the tone's start at 1 s.
            Assert.InRange(vad.ToInputAudioTime("t", TimeSpan.Zero).Value.TotalSeconds, 0.1, 1.0);
            vad.ClearInputAudioTime("t");
            Assert.Null(vad.ToInputAudioTime("t", TimeSpan.Zero));
        }

        [Fact]
        public void Detect_StartsTheNextStreamWithoutTheLastStreamsPartialFrame()
        {
            // 1 s of 440 Hz tone and 100 samples more, so each stream ends inside a frame.
            var samples = Enumerable.Range(0, 16100).Select(i => (short)(5000 * Math.Sin(2 * Math.PI * 440 * i / 16000))).ToArray();
            var vad = new VadPlugin();

            var first = Detect(vad, samples).SelectMany(x => x).ToArray();

            Assert.Equal(first, Detect(vad, samples).SelectMany(x => x).ToArray());
        }

        [Fact]
        public void Detect_SendsOneEmptySampleWhenThereIsNoVoice()
        {
            var sections = Detect(new VadPlugin(), new short[48000]);

            Assert.Equal(new byte[2], Assert.Single(sections));
        }
    }
}
