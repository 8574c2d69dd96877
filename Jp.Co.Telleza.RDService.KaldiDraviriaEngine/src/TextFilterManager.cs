/*
 * Loads the text-filter plug-ins listed in TextFilterPluginDef.json (in the text-filter plug-in
 * folder), the way VadManager loads VAD plug-ins: each definition names the plug-in, its assembly
 * and its class, the assembly is loaded from "<assembly_name>.dll" in the application folder, and
 * every plug-in starts switched off. Apply runs a result through the switched-on plug-ins in the
 * order of the definition file.
 */
using System.Runtime.Serialization;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin;
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine
{
    public class TextFilterManager
    {
        private static string PluginDefFile { get; } = "TextFilterPluginDef.json";
        private List<TextFilterPluginDef> Plugins { get; } = new List<TextFilterPluginDef>();

        public TextFilterManager()
        {
            try
            {
                var text = File.ReadAllText(Path.Join(IResultPlugin.PluginDir, PluginDefFile));
                Plugins = JsonIO.JsonToObject<List<TextFilterPluginDef>>(text) ?? new List<TextFilterPluginDef>();
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "{0} load failed.", PluginDefFile);
                return;
            }

            foreach (var plugin in Plugins)
            {
                try
                {
                    plugin.Filter = AssemblyLoader.GetClass<IResultPlugin>(plugin.ClassPath, plugin.AssemblyName + ".dll");
                }
                catch (Exception ex)
                {
                    RDLogger.Error(ex, "Text filter load failed. [name={0}]", plugin.Name);
                }
            }
        }

        /// <summary>
        /// Switches one plug-in on or off; false for an unknown name or a plug-in that did not load.
        /// </summary>
        public bool SetEnable(string name, bool enable)
        {
            var plugin = Plugins.Find(x => x.Name == name && x.Filter != null);
            if (plugin == null)
            {
                return false;
            }
            plugin.Enabled = enable;
            return true;
        }

        public bool SetParam(string name, string param)
        {
            var plugin = Plugins.Find(x => x.Name == name && x.Filter != null);
            return plugin != null && plugin.Filter.SetParam(param);
        }

        public string Apply(string json)
        {
            foreach (var plugin in Plugins)
            {
                if (plugin.Enabled)
                {
                    json = plugin.Filter.Apply(json);
                }
            }
            return json;
        }
    }

    [DataContract]
    public class TextFilterPluginDef
    {
        [DataMember(Name = "name")]
        public string Name { get; set; } = string.Empty;
        [DataMember(Name = "assembly_name")]
        public string AssemblyName { get; set; } = string.Empty;
        [DataMember(Name = "class_path")]
        public string ClassPath { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public IResultPlugin Filter { get; set; }
    }
}
