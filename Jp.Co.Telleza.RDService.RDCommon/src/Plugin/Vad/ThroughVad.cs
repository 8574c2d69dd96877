/*
 * Pass-through voice detector that VadManager returns when no plugin is enabled. Every non-empty
 * chunk is reported at once as a single voice section, so a time in its output equals the same
 * time in its input.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;


namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    public class ThroughVad : IVadPlugin
    {
        public void Init(AudioFormat format)
        {
            RDLogger.Debug("{0} [Format = {1}, {2}bit, {3}Hz]", RDLogger.CallerInfo(), format.Encoding, format.BitsPerSample, format.SampleRate);
        }

        public bool SetParam(string param)
        {
            return true;
        }

        public void Detect(string tag, byte[] audio, IVadPlugin.NotifyVoiceSection notifyVoice)
        {
            // Null or empty audio, or a missing callback, produces no notification.
            if (audio != null && audio.Length != 0 && notifyVoice != null)
            {
                notifyVoice.Invoke(tag, audio);
            }
        }

        public TimeSpan? ToInputAudioTime(string tag, TimeSpan vadAudioTime) => vadAudioTime;

        public void ClearInputAudioTime(string tag)
        {
        }
    }
}
