/*
 * Audio plugin that leaves audio untouched: Apply returns the same array it was given, and the
 * other methods do nothing.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class ThroughFilter : IAudioPlugin
    {
        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            //処理なし
        }

        public byte[]? Apply(byte[]? srcPcm)
        {
            // Null passes through as null.
            return srcPcm;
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
