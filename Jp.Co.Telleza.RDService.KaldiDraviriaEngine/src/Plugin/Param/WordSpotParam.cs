/*
 * Settings for keyword spotting, read from the settings file and changed through SetParam, keyed
 * by the same names the commands use.
 */
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Param
{
    /// <summary>
    /// WordSpotのパラメータクラス
    /// </summary>
    [DataContract]
    public class WordSpotParam
    {
        [DataMember(
            Name = "keyword_file_name",
            EmitDefaultValue = false)]
        public string KeywordFileName { get; set; } = "keywords.txt";

        [DataMember(
            Name = "matching_method",
            EmitDefaultValue = false)]
        public string MatchingMethod = Matcher.MatchingMethod.LongestMatch;

        [DataMember(
            Name = "confidence_threshold",
            EmitDefaultValue = false)]
        public double? ConfidenceTh { get; set; } = 0.0;

        /// <summary>
        /// The defaults are used when the file is absent or invalid: LongestMatch, threshold 0.0 so
        /// no word is filtered, and each tag at most once per context.
        /// </summary>
        [DataMember(
            Name = "same_tag_limit",
            EmitDefaultValue = false)]
        public uint? SameTagLimit { get; set; } = 1;

    }
}
