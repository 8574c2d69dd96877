/*
 * Prepends a 44-byte WAV header to raw PCM bytes so they form a complete WAV file in memory.
 */
using System.Text;

namespace Jp.Co.Telleza.RDService.RDCommon.Audio
{
    public static class AudioConverter
    {
        /// <summary>
        /// The RIFF size is pcm.Length + 36, which is the header length minus the 8 bytes of the
        /// RIFF id and size field. The fmt chunk is 16 bytes long, with format tag 1 for PCM. For
        /// 16 kHz mono with 2-byte samples, the byte rate is 16000 * 1 * 2 = 32000, and 32000 PCM
        /// bytes give a RIFF size of 32036 and a file of 32044 bytes.
        /// </summary>
        public static byte[] PcmToWave(byte[] pcm, int samplingRate, int chNum, int bytePerSample)
        {
            return Encoding.UTF8.GetBytes("RIFF")
                .Concat(BitConverter.GetBytes(pcm.Length + 36))
                .Concat(Encoding.UTF8.GetBytes("WAVE"))
                .Concat(Encoding.UTF8.GetBytes("fmt "))
                .Concat(BitConverter.GetBytes(16))
                .Concat(BitConverter.GetBytes((System.Int16)1))
                .Concat(BitConverter.GetBytes((System.Int16)chNum))
                .Concat(BitConverter.GetBytes(samplingRate))
                .Concat(BitConverter.GetBytes(samplingRate * chNum * bytePerSample))
                .Concat(BitConverter.GetBytes((System.Int16)(chNum * bytePerSample)))
                .Concat(BitConverter.GetBytes((System.Int16)(bytePerSample * 8)))
                .Concat(Encoding.UTF8.GetBytes("data"))
                .Concat(BitConverter.GetBytes(pcm.Length))
                .Concat(pcm)
                .ToArray();
        }
    }
}
