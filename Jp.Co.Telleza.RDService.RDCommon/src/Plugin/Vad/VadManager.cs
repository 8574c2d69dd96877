/*
 * Reads voice-detection plugin definitions from a JSON file in the VAD plugin folder and loads
 * each plugin's class from its assembly. Callers then switch one plugin on by name, pass it
 * settings, and fetch the active detector. After SetEnable at most one name is enabled, and all
 * plugins start disabled. A definition whose assembly or class fails to load keeps a null Vad, so
 * it can never be enabled, and GetVad falls back to a built-in pass-through detector.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad;
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    public class VadManager
    {
        /// <summary>
        /// Expected to hold a JSON array of objects with name, assembly_name and class_path.
        /// </summary>
        private static string PluginDefFile { get; } = "VadPluginDef.json";
        private List<VadPluginDef> VadPlugins { get; } = new List<VadPluginDef>();
        private IVadPlugin DefaultVad { get; } = new ThroughVad();

        /// <summary>
        /// A missing or unparsable definition file leaves the list empty, so GetVad can only ever
        /// return the default detector.
        /// </summary>
        public VadManager()
        {
            try
            {
                // プラグイン定義ファイルを読み込む
                var text = File.ReadAllText(Path.Join(IVadPlugin.PluginDir, PluginDefFile));
                VadPlugins = JsonIO.JsonToObject<List<VadPluginDef>>(text) ?? new List<VadPluginDef>();
            }
            catch
            {
                return;
            }

            foreach (var plugin in VadPlugins)
            {
                try
                {
                    // The assembly is loaded from "<assembly_name>.dll" in the VAD plugin folder.
                    // A failed load leaves Vad null, and a class name that is not found also gives
                    // null.
                    plugin.Vad = AssemblyLoader.GetClass<IVadPlugin>(plugin.ClassPath, Path.Join(IVadPlugin.PluginDir, plugin.AssemblyName + ".dll"));
                    // Loaded plugins start switched off and need an explicit SetEnable.
                    plugin.Enabled = false;
                }
                catch
                {
                    continue;
                }
            }
        }
        /// <summary>
        /// Enabling a name disables every other definition, and disabling it leaves all of them
        /// off. Returns false for an unknown name or for a name whose plugin did not load. With
        /// duplicate names, every match gets the same setting.
        /// </summary>
        public bool SetEnable(string name, bool enable)
        {
            if (VadPlugins.Find(x => x.Name == name) == null)
            {
                //指定したエンジンが存在しない場合
                return false;
            }

            foreach (var plugin in VadPlugins)
            {
                if (plugin.Name == name)
                {
                    if (plugin.Vad == null)
                    {
                        //Init に失敗しているため処理終了
                        return false;
                    }
                    plugin.Enabled = enable;
                }
                else
                {
                    //指定した以外のVADは無効にする
                    plugin.Enabled = false;
                }
            }
            return true;
        }

        public bool SetVadParam(string name, string param)
        {
            foreach (var plugin in VadPlugins)
            {
                if (plugin.Name == name)
                {
                    if (plugin.Vad == null)
                    {
                        //Init に失敗しているため処理終了
                        return false;
                    }
                    // Only the first definition with this name receives the parameters, and the
                    // plugin's own result is returned.
                    return plugin.Vad.SetParam(param);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the plugin of the first enabled definition. Vad is non-null there, because
        /// Enabled always reads false while Vad is null.
        /// </summary>
        public IVadPlugin GetVad()
        {
            var vadName = "ThroughVad";
            foreach (var plugin in VadPlugins)
            {
                if (plugin.Enabled)
                {
                    vadName = plugin.Name;
                    RDLogger.Info("{0} Initialized. [vad={1}]", RDLogger.CallerInfo(), vadName);
                    return plugin.Vad;
                }
            }
            RDLogger.Info("{0} Initialized. [vad={1}]", RDLogger.CallerInfo(), vadName);
            return DefaultVad;
        }
    }

    [DataContract]
    public class VadPluginDef
    {
        /// <summary>
        /// An empty name falls back to the assembly name, so a definition may leave out "name".
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get { return string.IsNullOrEmpty(name_) ? AssemblyName : name_; } set { name_ = value; } }
        [DataMember(Name = "assembly_name")]
        public string AssemblyName { get; set; } = string.Empty;
        [DataMember(Name = "class_path")]
        public string ClassPath { get; set; } = string.Empty;
        public bool Enabled { get { return Vad == null ? false : enabled_; } set { enabled_ = value; } }

        public IVadPlugin? Vad { get; set; }

        private string name_ = string.Empty;
        private bool enabled_ = true;
    }
}
