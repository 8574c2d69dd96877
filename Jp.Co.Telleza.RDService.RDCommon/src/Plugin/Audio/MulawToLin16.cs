/*
 * Expands mu-law bytes to 16-bit little-endian linear PCM through NAudio's mu-law decoder.
 */
using NAudio.Codecs;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public static class MulawToLin16
    {
        public static byte[] Convert(byte[] mulaw)
        {
            var ret = new byte[mulaw.Length * 2];
            for (int i = 0; i < mulaw.Length; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(ret, i * 2, 2), MuLawDecoder.MuLawToLinearSample(mulaw[i]));
            }
            return ret;
        }
    }
}
