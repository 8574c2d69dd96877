/*
 * One recognition result message as the engine sends it and the text-filter plug-ins read and
 * re-serialize it: ids, status (partial, final or complete), channel, type and the contexts, under
 * the JSON keys the client reads.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class KaldiDraviriaResponse
    {
        [DataMember(Name = "asr_id")]
        public long AsrId { get; set; }
        [DataMember(Name = "asr_segment_id")]
        public long AsrSegmentId { get; set; }
        [DataMember(Name = "asr_status")]
        public string Status { get; set; } = string.Empty;
        [DataMember(Name = "ch")]
        public int? Ch { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; } = string.Empty;
        [DataMember(Name = "contexts")]
        public List<AsrResponseContext> Contexts { get; set; } = new List<AsrResponseContext>();

        /// <summary>
        /// Deserialization runs no initializer, so members absent from the JSON get these values.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            Status = string.Empty;
            Type = string.Empty;
            Contexts = new List<AsrResponseContext>();
        }
    }
}
