/*
 * Describes one engine model as read from a JSON file: the plugin class to load, its language,
 * model and type, the audio format and free-form engine options. EngineManager looks up a
 * configuration by Name and overwrites NBestNum with the user's value before opening the engine.
 * NBestNum has no DataMember attribute, so it is never read from the file.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    [DataContract]
    public class EngineConfig
    {
        private string name_ = string.Empty;
        [DataMember(Name = "name")]
        public string Name
        {
            get
            {
                // 定義なしの場合はデフォルトの名前を返す。
                if (string.IsNullOrEmpty(name_))
                {
                    // Without an explicit name, a file with lang "ja", model_id "m1" and
                    // engine_type "t" is named "ja_m1_t".
                    return $"{Language}_{ModelId}_{EngineType}";
                }
                return name_;
            }
            set { name_ = value; }
        }
        [DataMember(Name = "class_path")]
        public string ClassPath { get; set; }
        [DataMember(Name = "lang")]
        public string Language { get; set; }
        [DataMember(Name = "model_id")]
        public string ModelId { get; set; }
        [DataMember(Name = "engine_type")]
        public string EngineType { get; set; }
        /// <summary>
        /// N-Bestの要求数
        /// </summary>
        public int NBestNum { get; set; } = 1;

        private AudioFormat format_;
        [DataMember(Name = "format")]
        public AudioFormat Format
        {
            // When the file has no format, the getter falls back to AudioFormat.DefaultPcmFormat,
            // so it never returns null.
            get { return format_ == null ? AudioFormat.DefaultPcmFormat : format_; }
            set { format_ = value; }
        }

        [DataMember(Name = "engine_options")]
        public Dictionary<string, object> EngineOptions { get; set; }

        public EngineConfig() { }
    }
}
