/*
 * Resamples linear PCM from the input format to the output format. 8-bit input is widened to 16
 * bits before resampling, and the result is narrowed back to 8 bits when the output asks for it,
 * so for 8- and 16-bit formats the resampler works on 16-bit samples.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class PcmResampleFilter : IAudioPlugin
    {
        public AudioFormat InputFormat { get; private set; } = AudioFormat.DefaultPcmFormat;
        public AudioFormat OutputFormat { get; private set; } = AudioFormat.DefaultPcmFormat;
        /// <summary>
        /// Until Open runs, this converts 16 kHz 16-bit mono PCM to the same format.
        /// </summary>
        private WdlInputDrivenResampler Resampler { get; set; } = new WdlInputDrivenResampler(AudioFormat.DefaultPcmFormat, AudioFormat.DefaultPcmFormat);

        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            this.InputFormat = inputFormat;
            this.OutputFormat = outputFormat;

            // Each Open builds a new resampler for the given pair of formats.
            this.Resampler = new WdlInputDrivenResampler(inputFormat, outputFormat);
        }

        public byte[]? Apply(byte[]? srcPcm)
        {
            if (srcPcm == null)
            {
                return null;
            }
            var tmp = srcPcm;
            if (InputFormat.BitsPerSample == 8)
            {
                tmp = Lin8ToLin16.Convert(tmp);
            }

            var pcm = Resampler.Convert(tmp);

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
