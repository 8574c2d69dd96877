/*
 * Checks KeyWordMatcher.Find on 東京駅前 given as three recognised words: the matching method picks
 * between two overlapping keyword hits, and words under the confidence threshold give no hit at
 * all.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Matcher;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Param;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Xunit;

namespace RDService.Tests
{
    public class KeyWordMatcherTests
    {
        /// <summary>
        /// A comment line and a two-field line sit beside the two patterns, yet each test still
        /// gets at most one hit.
        /// </summary>
        private static readonly List<string> Keywords = new() { "# comment", "^東京$ TOKYO place", "^東京駅$ TOKYO_ST place", "bad line" };

        private static List<AsrNBestWord> Words(double confidence) => new[] { "東京", "駅", "前" }
            .Select(t => new AsrNBestWord { Text = t, Confidence = confidence }).ToList();

        [Fact]
        public void Find_TakesTheLongestOrShortestSpanByTheMatchingMethod()
        {
            var longest = Assert.Single(new KeyWordMatcher(Keywords, new WordSpotParam()).Find("東京駅前", Words(0.9), 0));
            var shortest = Assert.Single(new KeyWordMatcher(Keywords, new WordSpotParam { MatchingMethod = MatchingMethod.ShortestMatch }).Find("東京駅前", Words(0.9), 0));

            // Indices count words and the end is inclusive: the default span 0 to 1 covers 東京 and
            // 駅, while shortest match stops at word 0.
            Assert.Equal((0, 1, "東京駅", "TOKYO_ST"), (longest.StartIndex, longest.EndIndex, longest.Text, longest.KeyWords[0].Output));
            Assert.Equal((0, 0, "東京", "TOKYO"), (shortest.StartIndex, shortest.EndIndex, shortest.Text, shortest.KeyWords[0].Output));
        }

        [Fact]
        public void Find_SkipsWordsBelowTheConfidenceThreshold()
        {
            Assert.Empty(new KeyWordMatcher(Keywords, new WordSpotParam { ConfidenceTh = 0.5 }).Find("東京駅前", Words(0.3), 0));
        }
    }
}
