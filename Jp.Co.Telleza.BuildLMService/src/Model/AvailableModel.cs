/*
 * A model's name and directory; CreateModel matches Name and builds from Path.
 */
namespace Jp.Co.Telleza.BuildLMService.Model
{
    public class AvailableModel
    {
        public string? Name {get; set; }
        public string? Path { get; set; }
    }
}
