/*
 * One keyword-file entry as spotted: the keyword pattern, the output text and its tag (domain).
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response
{
    [DataContract]
    public class WordRecogNBestWord
    {
        [DataMember(Name = "word")]
        public string Word { get; set; }
        [DataMember(Name = "output")]
        public string Output { get; set; }
        [DataMember(Name = "domain")]
        public string Domain { get; set; }
    }
}
