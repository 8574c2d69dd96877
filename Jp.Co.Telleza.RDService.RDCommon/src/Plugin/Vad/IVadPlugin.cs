/*
 * Contract for voice-detection plugins. A plugin is set up with the input format, receives audio
 * chunks under a caller tag, and hands each detected voice section back through the callback with
 * that same tag.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    public interface IVadPlugin
    {
        public static string PluginDir => Path.Join(FilePath.PluginRootDir, "vad");

        void Init(AudioFormat format);
        bool SetParam(string param);
        void Detect(string tag, byte[] audio, NotifyVoiceSection notifyVoice);
        TimeSpan? ToInputAudioTime(string tag, TimeSpan vadAudioTime);
        void ClearInputAudioTime(string tag);

        public delegate void NotifyVoiceSection(string tag, byte[] audio);
    }

}
