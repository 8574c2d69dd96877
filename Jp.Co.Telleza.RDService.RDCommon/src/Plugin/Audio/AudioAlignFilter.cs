/*
 * Wraps another audio plugin so that it only ever receives whole sample frames, by passing each
 * chunk through an aligner sized from the input format.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    internal class AudioAlignFilter : IAudioPlugin
    {
        private IAudioPlugin Plugin { get; }
        private AudioAligner? Aligner { get; set; }

        public AudioAlignFilter(IAudioPlugin basePlugin)
        {
            this.Plugin = basePlugin;
        }

        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            this.Plugin.Open(inputFormat, outputFormat);
            // The aligner is created only here, so Apply before Open always returns null.
            this.Aligner = new AudioAligner(inputFormat);
        }

        public void Close()
        {
            this.Plugin.Close();
        }

        public void Reset()
        {
            // Cleared first so that leftover partial-frame bytes are not joined to audio that
            // arrives after the reset.
            this.Aligner?.Clear();
            this.Plugin.Reset();
        }

        public byte[]? Apply(byte[]? srcPcm)
        {
            this.Aligner?.Push(srcPcm);
            var align = this.Aligner?.Pop() ?? new byte[0];
            // Returns null without calling the wrapped plugin when less than one frame is
            // buffered.
            if (align.Length == 0)
            {
                // サンプルが不足している場合
                return null;
            }
            return this.Plugin.Apply(align);
        }
    }
}
