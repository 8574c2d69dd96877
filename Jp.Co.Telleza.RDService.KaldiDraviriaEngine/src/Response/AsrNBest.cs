/*
 * One hypothesis of a context: its text, confidence and words.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class AsrNBest
    {
        [DataMember(Name = "text")]
        public string Text { get; set; } = string.Empty;
        [DataMember(Name = "confidence")]
        public double Confidence { get; set; }
        [DataMember(Name = "words")]
        public List<AsrNBestWord> Words { get; set; } = new List<AsrNBestWord>();

        /// <summary>
        /// The data-contract serializer skips constructors and property initializers, so this
        /// callback sets the defaults again before members are read; JSON without "text" or "words"
        /// then gives an empty string and list instead of null.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            Text = string.Empty;
            Words = new List<AsrNBestWord>();
        }
    }
}
