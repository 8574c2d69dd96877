/*
 * Fixed names the library uses: the audio format names the clients send and the folder names
 * under the data root and the working directory.
 */
namespace Jp.Co.Telleza.RDService.RDCommon.Properties
{
    public static class Resources
    {
        public static string PcmFormatName => "pcm";
        public static string MulawFormatName => "mulaw";
        public static string EngineDir => "engine";
        public static string PluginDir => "plugin";
        public static string LogDir => "log";
        public static string ModelDir => "asrmodel";
    }
}
