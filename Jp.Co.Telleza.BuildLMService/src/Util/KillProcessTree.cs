using System.Diagnostics;

namespace Jp.Co.Telleza.BuildLMService.Util
{
    // Ends a started process together with every child it started (BuildLM.sh and the tools under it).
    public static class KillProcessTree
    {
        public static void KillTree(Process process)
        {
            process.Kill(entireProcessTree: true);
        }
    }
}
