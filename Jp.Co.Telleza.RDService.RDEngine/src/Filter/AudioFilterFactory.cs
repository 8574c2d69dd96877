/*
 * Chooses and loads an audio filter plugin for a given input format. Create reads plugin
 * definitions from a JSON file in the plugin directory and appends the built-in PcmFilter and
 * MulawFilter definitions. It then loads the class of the first definition that supports the
 * format's encoding, bits per sample and sample rate, and throws RDException if none match.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDEngine.Filter
{
    /// <summary>
    /// File filter factry
    /// </summary>
    public static class AudioFilterFactory
    {
        /// <summary>
        /// Plugin def file
        /// </summary>
        private static string PluginDefFile { get; } = "AudioPluginDef.json";

        /// <summary>
        /// Create file filter
        /// </summary>
        /// <param name="inputFormat"></param>
        /// <returns></returns>
        public static IAudioPlugin Create(AudioFormat inputFormat)
        {
            var plugins = new List<AudioPluginDef>();
            // Any failure reading or parsing the definition file is ignored and leaves the list
            // empty, so only the built-in filters remain.
            try
            {
                plugins = JsonIO.JsonToObject<List<AudioPluginDef>>(File.ReadAllText(System.IO.Path.Join(IAudioPlugin.PluginDir, PluginDefFile), Encoding.UTF8));
            }
            catch { }
            finally
            {
                // Built-ins are appended in finally, after the external definitions, so an
                // external plugin that supports the same format wins.
                plugins.AddRange(GetBuildInFormat());
            }

            foreach (var plugin in plugins)
            {
                if (!plugin.Supported(inputFormat.Encoding, inputFormat.BitsPerSample, inputFormat.SampleRate))
                {
                    continue;
                }
                
                // Built-in assemblies are loaded by bare file name; only external ones are joined
                // to the plugin directory.
                string assemblyPath = plugin.AssemblyName + ".dll";
                if (!plugin.IsBuildIn)
                {
                    assemblyPath = System.IO.Path.Join(IAudioPlugin.PluginDir, assemblyPath);
                }

                return AssemblyLoader.GetClass<IAudioPlugin>(plugin.ClassPath, assemblyPath);
            }

            throw new RDException(string.Format("Audio filter not found. [inputFormat = {0}]", inputFormat.ToString()));
        }

        /// <summary>
        /// Get Build_In Format List
        /// </summary>
        /// <returns></returns>
        private static List<AudioPluginDef> GetBuildInFormat()
        {
            return new List<AudioPluginDef>
            {
                PcmFilter.GetPluginInfo(),
                MulawFilter.GetPluginInfo()
            };
        }
    }
}
