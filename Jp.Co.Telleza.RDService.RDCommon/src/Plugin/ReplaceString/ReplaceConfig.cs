/*
 * Holds one replacement rule as read from the JSON config. It carries a regex Source and
 * Destination, an optional confidence threshold, and values to write into the first matched word
 * (Replaced) and into further matched words (Deleted). String settings take "original" to keep a
 * word's existing value.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.ReplaceString
{
    [DataContract]
    public class ReplaceConfig
    {
        [DataMember] public string Name { get; set; } = "";
        [DataMember] public string Source { get; set; } = "";
        [DataMember] public string Destination { get; set; } = "";
        [DataMember] public string SourceConfidence { get; private set; } = "0.0";
        [DataMember] public string ReplacedPartOfSpeech { get; set; } = "";
        [DataMember] public string ReplacedPronounce { get; set; } = "";
        [DataMember] public string ReplacedConfidence { get; set; } = "0.0";
        [DataMember] public string DeletedText { get; set; } = "";
        [DataMember] public string DeletedPartOfSpeech { get; set; } = "";
        [DataMember] public string DeletedPronounce { get; set; } = "";
        [DataMember] public string DeletedConfidence { get; set; } = "0.0";
        [DataMember] public bool EarlyStopping { get; set; }
        /// <summary>
        /// Restores the initializer defaults before members are read, because a serializer that
        /// honors this callback may create the object without running initializers. Settings
        /// missing from the JSON keep these values.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            Name = "";
            Source = "";
            Destination = "";
            SourceConfidence = "0.0";
            ReplacedPartOfSpeech = "";
            ReplacedPronounce = "";
            ReplacedConfidence = "0.0";
            DeletedText = "";
            DeletedPartOfSpeech = "";
            DeletedPronounce = "";
            DeletedConfidence = "0.0";
            EarlyStopping = false;
        }
    }
}
