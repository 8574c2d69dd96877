/*
 * One word of a hypothesis: surface text, pronunciation, part-of-speech tag, time span in seconds,
 * confidence and the phones it was decoded from.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class AsrNBestWord
    {
        [DataMember(Name = "text")]
        public string Text { get; set; } = string.Empty;
        [DataMember(Name = "pron")]
        public string Pron { get; set; } = string.Empty;
        [DataMember(Name = "pos")]
        public string Pos { get; set; } = string.Empty;
        [DataMember(Name = "start_sec")]
        public double StartSec { get; set; }
        [DataMember(Name = "end_sec")]
        public double EndSec { get; set; }
        [DataMember(Name = "confidence")]
        public double? Confidence { get; set; }
        [DataMember(Name = "phones")]
        public List<string> Phons { get; set; } = new List<string>();

        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            Text = string.Empty;
            Pron = string.Empty;
            Pos = string.Empty;
            Phons = new List<string>();
        }
    }
}
