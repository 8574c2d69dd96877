/*
 * Builds the service's model paths. Base models sit under the build tool's data/ja folder, custom
 * models under the service root in common application data for each container, and installed
 * models under a separate tree there. Nothing is cached, so each read recomputes the path, and
 * BaseLMDir repeats the tool lookup.
 */
using System;
using System.IO;
using Jp.Co.Telleza.BuildLMService.Util;

namespace Jp.Co.Telleza.BuildLMService.Model
{    
    public static class LMPath
    {   
        public static string BaseLMDir => Path.Join(Path.Join(ExecPath.LMBuildToolDir, "data"), "ja");
        public static string ServiceRootDir => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalmeRel", "BuildLMService");

        public static string CustomModelDir(string containerName)
        {
            return Path.Join(ServiceRootDir, containerName, "asrmodel");
        }
        public static string InstallModelDir(string containerName)
        {
            return Path.Join(Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalmeRel", "RubyDictation"), containerName, "asrmodel");
        }
    }
}
