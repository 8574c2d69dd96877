/*
 * Contract for audio converters: Open fixes the input and output formats before Apply converts
 * chunks, and Reset and Close end a stream.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public interface IAudioPlugin
    {
        public static string PluginDir => Path.Join(FilePath.PluginRootDir, "audio");

        void Open(AudioFormat inputFormat, AudioFormat outputFormat);
        void Close();
        void Reset();
        byte[]? Apply(byte[] srcPcm);
    }
}
