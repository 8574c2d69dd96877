/*
 * Multipart form for a build: base and new model names, plus dictionary and utterance uploads.
 */
using Microsoft.AspNetCore.Http;

namespace Jp.Co.Telleza.BuildLMService.Model
{
    public class BuildLMParam
    {
        public string? BaseLanguageModel {get; set; }
        public string? NewLanguageModel { get; set; }
        public IFormFile? Dictionary { get; set; }
        public IFormFile? Utterance { get; set; }
    }
}
