/*
 * Finds the folders of two installed external tools through FileUtil.GetExtDir, repeating the
 * lookup on every read.
 */
using Jp.Co.Telleza.BuildLMService.Util;

namespace Jp.Co.Telleza.BuildLMService.Model
{
    public static class ExecPath
    {
        public static string RubyDictationDir => FileUtil.GetExtDir("RubyDictation", "RDService");
        public static string LMBuildToolDir => FileUtil.GetExtDir("LMBuildTool", "BuildLM");
    }
}
