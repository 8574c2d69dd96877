/*
 * A keyword hit of WordSpot: the span of words it covers in one hypothesis (inclusive indexes),
 * their joined text, average confidence and the keywords the span matched.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class WordRecogNBest
    {
        [DataMember(Name = "keywords")]
        public List<WordRecogNBestWord> KeyWords { get; set; }
        [DataMember(Name = "text")]
        public string Text { get; set; }
        [DataMember(Name = "nbest_index")]
        public int NbestIndex { get; set; }
        [DataMember(Name = "start_index")]
        public int StartIndex { get; set; }
        [DataMember(Name = "end_index")]
        public int EndIndex { get; set; }
        [DataMember(Name = "confidence")]
        public double Confidence { get; set; }
    }
}
