/*
 * Checks the filters the factory builds for an input format. They convert 8 kHz PCM and μ-law to
 * 16 kHz 16-bit PCM, hold back an incomplete sample until the next call, and are refused for an
 * unsupported rate. Each filter is created from a format and then opened with input and output
 * formats before Apply is called. Sine makes test tones, ToBytes and ToSamples convert through
 * BitConverter in the machine's byte order, and the pitch of the output is estimated by counting
 * sign changes.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDEngine.Filter;
using NAudio.Codecs;
using Xunit;

namespace RDService.Tests
{
    public class AudioFilterTests
    {
        private static short[] Sine(int rate, double seconds, double hz, double amp) =>
            Enumerable.Range(0, (int)(rate * seconds)).Select(i => (short)(amp * Math.Sin(2 * Math.PI * hz * i / rate))).ToArray();

        private static byte[] ToBytes(short[] s) => s.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>
        /// The integer division drops an odd trailing byte.
        /// </summary>
        private static short[] ToSamples(byte[] b) => Enumerable.Range(0, b.Length / 2).Select(i => BitConverter.ToInt16(b, i * 2)).ToArray();

        // Frequency estimated from sign changes, in Hz.
        private static double Frequency(short[] s, int rate) =>
            Enumerable.Range(1, s.Length - 1).Count(i => (s[i - 1] < 0) != (s[i] < 0)) / 2.0 / (s.Length / (double)rate);

        [Fact]
        public void PcmFilter_Resamples8kTo16kKeepingPitch()
        {
            var filter = AudioFilterFactory.Create(new AudioFormat("pcm", 8000, 16, 1));
            filter.Open(new AudioFormat("pcm", 8000, 16, 1), AudioFormat.DefaultPcmFormat);

            var output = ToSamples(filter.Apply(ToBytes(Sine(8000, 1.0, 440, 8000))));

            // One second at 8 kHz doubled to 16 kHz gives 16000 samples. The range allows for a
            // few hundred samples more or fewer at the edges.
            Assert.InRange(output.Length, 15500, 16100);
            // Skipping the first 200 output samples keeps the start of the stream out of the pitch
            // estimate. A 440 Hz tone must stay within 10 Hz after the rate change.
            Assert.InRange(Frequency(output.Skip(200).ToArray(), 16000), 430, 450);
        }

        [Fact]
        public void MulawFilter_DecodesAndResamplesTo16kPcm()
        {
            var mulaw = Sine(8000, 1.0, 300, 8000).Select(MuLawEncoder.LinearToMuLawSample).ToArray();
            var filter = AudioFilterFactory.Create(AudioFormat.DefaultMulawFormat);
            filter.Open(AudioFormat.DefaultMulawFormat, AudioFormat.DefaultPcmFormat);

            var output = ToSamples(filter.Apply(mulaw));

            Assert.InRange(output.Length, 15500, 16100);
            Assert.InRange(Frequency(output.Skip(200).ToArray(), 16000), 290, 310);
            // A peak between 7000 and 9000 shows that decoding brings the amplitude back near the
            // 8000 that was encoded.
            Assert.InRange(output.Max(x => (int)x), 7000, 9000);
        }

        [Fact]
        public void PcmFilter_PassesOnlyWholeSamplesAndKeepsTheRest()
        {
            var filter = AudioFilterFactory.Create(AudioFormat.DefaultPcmFormat);
            filter.Open(AudioFormat.DefaultPcmFormat, AudioFormat.DefaultPcmFormat);

            // One byte is less than a 16-bit sample, so Apply returns null rather than an empty
            // array. The next call joins the held byte 1 with 2, 3, 4, 5, passes four bytes and
            // keeps 5. The last call joins 5 and 6 into one sample.
            Assert.Null(filter.Apply(new byte[] { 1 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, filter.Apply(new byte[] { 2, 3, 4, 5 }));
            Assert.Equal(new byte[] { 5, 6 }, filter.Apply(new byte[] { 6 }));
        }

        [Fact]
        public void Create_ThrowsForAnUnsupportedFormat()
        {
            // 44.1 kHz is refused when Create is called, before Open is ever reached.
            Assert.Throws<RDException>(() => AudioFilterFactory.Create(new AudioFormat("pcm", 44100, 16, 1)));
        }
    }
}
