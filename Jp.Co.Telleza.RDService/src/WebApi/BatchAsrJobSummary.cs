/*
 * Data contracts for a job summary: status is the job state name, job the identifier, and progress
 * the counts of total, done and failed files.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.WebApi
{
    [DataContract]
    public class BatchAsrJobSummary
    {
        [DataMember(Name = "status")]
        public string State { get; set; }
        [DataMember(Name = "job", EmitDefaultValue = false)]
        public BatchAsrJobId JobId { get; set; }
        [DataMember(Name = "progress")]
        public BatchAsrJobProgress Progress { get; set; }
    }

    [DataContract]
    public class BatchAsrJobProgress
    {
        [DataMember(Name = "total")]
        public int Total { get; set; }
        [DataMember(Name = "done")]
        public int Done { get; set; }
        [DataMember(Name = "failed")]
        public int Failed { get; set; }
    }
}
