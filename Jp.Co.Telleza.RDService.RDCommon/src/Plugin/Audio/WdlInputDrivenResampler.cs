/*
 * Resamples 16-bit linear PCM chunk by chunk from the input rate to the output rate through NAudio's
 * WDL resampler in input-driven mode: each Convert feeds all the samples it is given and returns
 * what the resampler yields for them. Samples stay interleaved with the input's channel count; the
 * bit depths of the formats are not read, because callers widen and narrow around it.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using NAudio.Dsp;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class WdlInputDrivenResampler
    {
        private WdlResampler Resampler { get; } = new WdlResampler();
        private int ChNum { get; }
        private double Ratio { get; }

        public WdlInputDrivenResampler(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            ChNum = inputFormat.ChNum;
            Ratio = (double)outputFormat.SampleRate / inputFormat.SampleRate;
            Resampler.SetMode(true, 2, false);
            Resampler.SetFilterParms();
            Resampler.SetFeedMode(true);
            Resampler.SetRates(inputFormat.SampleRate, outputFormat.SampleRate);
        }

        public byte[] Convert(byte[] pcm16)
        {
            int frames = pcm16.Length / 2 / ChNum;
            int inFrames = Resampler.ResamplePrepare(frames, ChNum, out Span<float> inBuffer);
            for (int i = 0; i < inFrames * ChNum; i++)
            {
                inBuffer[i] = BitConverter.ToInt16(pcm16, i * 2) / 32768f;
            }

            var outBuffer = new float[((int)Math.Ceiling(frames * Ratio) + 16) * ChNum];
            int outFrames = Resampler.ResampleOut(outBuffer, inFrames, outBuffer.Length / ChNum, ChNum);

            var ret = new byte[outFrames * ChNum * 2];
            for (int i = 0; i < outFrames * ChNum; i++)
            {
                var sample = (short)Math.Clamp(Math.Round(outBuffer[i] * 32768f), short.MinValue, short.MaxValue);
                BitConverter.TryWriteBytes(new Span<byte>(ret, i * 2, 2), sample);
            }
            return ret;
        }
    }
}
