/*
 * Builds the folder paths the service uses. Data, batch, log and model folders sit under a shared
 * data root in the machine-wide application data folder, while engine and plugin folders sit under
 * the current working directory.
 */
using Jp.Co.Telleza.RDService.RDCommon.Properties;
using System;
using System.IO;
using System.Linq;

namespace Jp.Co.Telleza.RDService.RDCommon
{
    public static class FilePath
    {
        /// <summary>
        /// Converts both slash kinds to the platform separator; null gives an empty string.
        /// </summary>
        public static string Normalize(string path) { return path == null ? string.Empty : path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar); }

        public static string RubyDictationDataRoot => Path.Join(Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "GalmeRel", "RubyDictation"));

        public static string DataContainerRoot(string containerName)
        {
            string name = containerName;
            // A null or empty name makes Path.Join return the data root itself.
            if (string.IsNullOrEmpty(name))
            {
                name = string.Empty;
            }

            return Path.Join(RubyDictationDataRoot, name);
        }
        public static string BatchDataRootDir => Path.Join(RubyDictationDataRoot, "batch");
        /// <summary>
        /// Resolved from the current working directory on each access, so this path moves if the
        /// process changes directory.
        /// </summary>
        public static string EngineRootDir => Path.Join(Directory.GetCurrentDirectory(), Resources.EngineDir);
        public static string PluginRootDir => Path.Join(Directory.GetCurrentDirectory(), Resources.PluginDir);

        public static string LogDir(string containerName) => Path.Join(DataContainerRoot(containerName), Resources.LogDir);
        public static string AsrModelRootDir(string containerName) => Path.Join(DataContainerRoot(containerName), Resources.ModelDir);
    }
}
