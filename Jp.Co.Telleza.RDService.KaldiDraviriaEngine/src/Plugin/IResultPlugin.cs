/*
 * Contract for text-filter plug-ins: Apply takes one result JSON and returns it rewritten, and
 * SetParam takes a "key=value" setting (plug-ins without settings reject it). Their files sit in
 * the textfilter folder under the plug-in root.
 */
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    public interface IResultPlugin
    {
        public static string PluginDir => Path.Join(FilePath.PluginRootDir, "textfilter");

        string Apply(string json);
        bool SetParam(string command) => false;
    }
}
