/*
 * Widens 8-bit PCM (unsigned, 128 as silence, as in WAV) to 16-bit signed little-endian PCM.
 */
namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public static class Lin8ToLin16
    {
        public static byte[] Convert(byte[] pcm8)
        {
            var ret = new byte[pcm8.Length * 2];
            for (int i = 0; i < pcm8.Length; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(ret, i * 2, 2), (short)((pcm8[i] - 128) << 8));
            }
            return ret;
        }
    }
}
