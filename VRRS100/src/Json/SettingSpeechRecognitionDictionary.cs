/*
 * The parts of speech_recognition_settings that SettingVRRS100.cs names but does not declare:
 * the additional dictionary (word and reading per domain), the word-replace rows and the speech
 * recognition engine with its language models. Filled from the service's tables
 * (t_LanguageModelWord, t_WordReplace, the language-model tables) and from the Web API's
 * settings JSON.
 */
using Newtonsoft.Json;

namespace VRRS100.Json
{
    /// <summary>
    /// Dictionary words by domain (InfoSetting.TypeWordDomain: first name, last name, place,
    /// product, corporate name).
    /// </summary>
    [JsonObject("additional_dictionary")]
    public class SettingAdditionalDictionary
    {
        [JsonProperty("first_name")]
        public SettingDictionaryItem[] FirstName { get; set; }
        [JsonProperty("last_name")]
        public SettingDictionaryItem[] LastName { get; set; }
        [JsonProperty("place_name")]
        public SettingDictionaryItem[] PlaceName { get; set; }
        [JsonProperty("product_name")]
        public SettingDictionaryItem[] ProductName { get; set; }
        [JsonProperty("corporate_name")]
        public SettingDictionaryItem[] CorporateName { get; set; }
    }
    [JsonObject("dictionary_item")]
    public class SettingDictionaryItem
    {
        [JsonProperty("word")]
        public string Word { get; set; }
        [JsonProperty("reading")]
        public string Reading { get; set; }
    }

    /// <summary>
    /// One replacement: the recognised SearchWord entries are replaced by ReplaceWord.
    /// </summary>
    [JsonObject("word_replace")]
    public class SettingWordReplace
    {
        [JsonProperty("replace_word")]
        public string ReplaceWord { get; set; }
        [JsonProperty("search_word")]
        public string[] SearchWord { get; set; }
    }

    [JsonObject("speach_recognition_engine")]
    public class SettingSpeachRecognitionEngine
    {
        /// <summary>
        /// Index into Engine.
        /// </summary>
        [JsonProperty("select")]
        public long Select { get; set; }
        [JsonProperty("engine")]
        public SettingEngine[] Engine { get; set; }
    }
    [JsonObject("engine")]
    public class SettingEngine
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("language_model")]
        public SettingLanguageModel LanguageModel { get; set; }
    }
    [JsonObject("language_model")]
    public class SettingLanguageModel
    {
        /// <summary>
        /// Base model id of the selected model (SettingModel.Id).
        /// </summary>
        [JsonProperty("select")]
        public long Select { get; set; }
        [JsonProperty("model")]
        public SettingModel[] Model { get; set; }
    }
    [JsonObject("model")]
    public class SettingModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }
    }
}
