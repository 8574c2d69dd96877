/*
 * Buffers byte chunks and releases only whole sample frames, keeping any trailing partial frame
 * for the next Pop.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    internal class AudioAligner
    {
        private AudioFormat Format { get; }
        /// <summary>
        /// Bytes per frame across all channels: 16-bit stereo gives 16 * 2 / 8 = 4, and 8-bit mono
        /// gives 1.
        /// </summary>
        public int BlockSize => Format.BitsPerSample * Format.ChNum / 8;
        private List<byte> Data { get; } = new List<byte>();

        public AudioAligner(AudioFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException($"{nameof(AudioAligner)} : \"format\" variable is null");
            }
            this.Format = format;
        }

        public void Push(byte[]? data)
        {
            if (data == null)
            {
                return;
            }

            this.Data.AddRange(data);
        }

        public byte[] Pop()
        {
            // Rounds the buffered count down to whole frames. With BlockSize 4 and 10 bytes
            // buffered, 8 bytes are returned and 2 stay; an empty buffer returns an empty array.
            var pop = this.Data.Count / this.BlockSize * this.BlockSize;
            var ret = this.Data.Take(pop).ToArray();
            this.Data.RemoveRange(0, pop);
            return ret;
        }

        public void Clear()
        {
            this.Data.Clear();
        }
    }
}
