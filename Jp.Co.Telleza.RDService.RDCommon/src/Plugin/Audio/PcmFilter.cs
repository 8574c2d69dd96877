/*
 * Built-in linear PCM input plugin. Open chooses a pass-through when the input and output already
 * agree on encoding, bit depth and sample rate, and a resampler otherwise; either one is wrapped
 * so that only whole frames reach it. Apply, Reset and Close forward to that chain.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Properties;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class PcmFilter : IAudioPlugin
    {
        private IAudioPlugin? Filter { get; set; }
        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            // Compared through the input format's Equals, so a -1 rate or depth in the input
            // matches any output value, and channel counts are ignored. For example, 16 kHz 16-bit
            // in and out selects the pass-through, while 8 kHz in with 16 kHz out selects the
            // resampler.
            if (inputFormat.Equals(outputFormat.Encoding, outputFormat.BitsPerSample, outputFormat.SampleRate))
            {
                this.Filter = new AudioAlignFilter(new ThroughFilter());
            }
            else
            {
                this.Filter = new AudioAlignFilter(new PcmResampleFilter());
            }

            this.Filter.Open(inputFormat, outputFormat);
        }

        /// <summary>
        /// Returns null until Open has run, and while less than one frame is buffered.
        /// </summary>
        public byte[]? Apply(byte[]? srcPcm)
        {
            return this.Filter?.Apply(srcPcm);
        }

        public void Reset()
        {
            this.Filter?.Reset();
        }

        public void Close()
        {
            this.Filter?.Close();
        }

        public static AudioPluginDef GetPluginInfo()
        {
            // Accepts mono PCM at 8 or 16 kHz with 8 or 16 bits per sample.
            return new AudioPluginDef(true)
            {
                AssemblyName = Path.GetFileNameWithoutExtension(typeof(PcmFilter).Assembly.Location),
                ClassPath = typeof(PcmFilter).FullName ?? string.Empty,
                Formats = new List<AudioFormat>
                    {
                        new AudioFormat(Resources.PcmFormatName, 16000, bitsPerSample: 16, chNum: 1),
                        new AudioFormat(Resources.PcmFormatName, 16000, bitsPerSample: 8, chNum: 1),
                        new AudioFormat(Resources.PcmFormatName, 8000, bitsPerSample: 16, chNum: 1),
                        new AudioFormat(Resources.PcmFormatName, 8000, 8, 1),
                    }
            };
        }
    }
}
