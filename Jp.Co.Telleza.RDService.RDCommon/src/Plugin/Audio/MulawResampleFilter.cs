/*
 * Converts mu-law audio to linear PCM at the output rate. Each chunk is expanded to 16-bit
 * samples, resampled from the input rate, and narrowed to 8 bits when the output format asks for
 * that.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Properties;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class MulawResampleFilter : IAudioPlugin
    {
        /// <summary>
        /// Before Open runs, the formats and resampler default to 8 kHz 8-bit mono mu-law in and 16
        /// kHz 16-bit mono PCM out.
        /// </summary>
        public AudioFormat InputFormat { get; private set; } = AudioFormat.DefaultMulawFormat;
        public AudioFormat OutputFormat { get; private set; } = AudioFormat.DefaultPcmFormat;
        private WdlInputDrivenResampler Resampler { get; set; } = new WdlInputDrivenResampler(AudioFormat.DefaultMulawFormat, AudioFormat.DefaultPcmFormat);

        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            this.InputFormat = inputFormat;
            this.OutputFormat = outputFormat;

            // The intermediate format keeps the input's sample rate and channel count, so the
            // resampler's only rate step is from the input rate to the output rate.
            var midFormat = new AudioFormat(Resources.PcmFormatName, InputFormat.SampleRate, outputFormat.BitsPerSample, InputFormat.ChNum);
            this.Resampler = new WdlInputDrivenResampler(midFormat, outputFormat);
        }

        public byte[]? Apply(byte[]? srcPcm)
        {
            if (srcPcm == null)
            {
                return null;
            }
            var tmp = MulawToLin16.Convert(srcPcm);
            var pcm = Resampler.Convert(tmp);

            // Only an output depth of 8 triggers narrowing; any other depth returns the resampled
            // bytes unchanged.
            if (OutputFormat.BitsPerSample == 8)
            {
                pcm = Lin16toLin8.Convert(pcm);
            }

            return pcm;
        }

        public void Reset()
        {
            //処理なし
        }

        public void Close()
        {
            //処理なし
        }
    }
}
