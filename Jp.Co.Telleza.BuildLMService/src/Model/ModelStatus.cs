/*
 * Status of one model for clients: name, availability, status text and progress.
 */
namespace Jp.Co.Telleza.BuildLMService.Model
{
    public class ModelStatus
    {
        public string? Model {get; set; }
        public bool Available {get; set; }
        public string? Status {get; set; }
        public int Progress { get; set; }
    }
}
