/*
 * Batch recognition limits bound from configuration, defaulting to one worker and 100 queued jobs.
 */
namespace Jp.Co.Telleza.RDService
{
    public class BatchRecognitionAppSettings
    {
        public int WorkerNum { get; set; } = 1;
        public int MaxJobQueueNum { get; set; } = 100;
    }
}
