/*
 * Narrows 16-bit signed little-endian PCM to 8-bit PCM, unsigned with 128 as silence as in WAV.
 */
namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public static class Lin16toLin8
    {
        public static byte[] Convert(byte[] pcm16)
        {
            var ret = new byte[pcm16.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (byte)((BitConverter.ToInt16(pcm16, i * 2) >> 8) + 128);
            }
            return ret;
        }
    }
}
