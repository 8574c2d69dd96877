/*
 * One recognized context: the top text and confidence, the voiced span in seconds, the N-best
 * hypotheses and, when WordSpot has run, the keywords it spotted.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class AsrResponseContext
    {
        [DataMember(Name = "text")]
        public string Text { get; set; } = string.Empty;
        [DataMember(Name = "confidence")]
        public double Confidence { get; set; }
        [DataMember(Name = "voice_start_sec")]
        public double VoiceStartSec { get; set; }
        [DataMember(Name = "voice_end_sec")]
        public double VoiceEndSec { get; set; }
        [DataMember(Name = "n-best")]
        public List<AsrNBest> NBest { get; set; } = new List<AsrNBest>();
        [DataMember(Name = "word_spots", EmitDefaultValue = false)]
        public List<WordRecogNBest> WordSpots { get; set; }

        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            Text = string.Empty;
            NBest = new List<AsrNBest>();
        }
    }
}
