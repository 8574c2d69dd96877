/*
 * Tests the result-text plug-ins ToArabicNumber, ReplaceString and WordSpot. Each test builds a
 * recognition result message with Result, passes it through the plug-in's Apply or SetParam, and
 * reads the output back with Parse. PluginFile writes each test's configuration into
 * IResultPlugin.PluginDir before the plug-in is built or applied. When the test ends, it puts back
 * whatever file stood there before.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using Xunit;

namespace RDService.Tests
{
    public class TextFilterTests
    {
        // A result message on channel 0 with one context and one hypothesis of (text, pron, pos) words.
        internal static string Result(string status, params (string text, string pron, string pos)[] words)
        {
            // The hypothesis text is the words' texts joined with nothing between them. For
            // example, 東京 + 駅 + 前 gives 東京駅前, which lets a pattern match across word borders.
            // Every word gets the same confidence of 0.9.
            var nbest = new AsrNBest
            {
                Text = string.Concat(words.Select(w => w.text)),
                Words = words.Select(w => new AsrNBestWord { Text = w.text, Pron = w.pron, Pos = w.pos, Confidence = 0.9 }).ToList(),
            };
            // The context text is the same as its single hypothesis text, so a plug-in that
            // rewrites both must keep them equal.
            var context = new AsrResponseContext { Text = nbest.Text, NBest = new List<AsrNBest> { nbest } };
            return JsonIO.ObjectToJson(new KaldiDraviriaResponse { Status = status, Ch = 0, Contexts = new List<AsrResponseContext> { context } });
        }

        internal static KaldiDraviriaResponse Parse(string json) => JsonIO.JsonToObject<KaldiDraviriaResponse>(json);

        // Puts a test file in the plug-in folder for the test's span and gives back what stood there.
        private sealed class PluginFile : IDisposable
        {
            /// <summary>
            /// The full path in the plug-in folder where the test file is written.
            /// </summary>
            private readonly string path;
            /// <summary>
            /// Holds the text of the file that stood there before, or null when there was none.
            /// Dispose uses it to decide between deleting the file and restoring it.
            /// </summary>
            private readonly string saved;

            public PluginFile(string name, string text)
            {
                path = Path.Join(IResultPlugin.PluginDir, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The old text is read before it is overwritten, so a real configuration in the
                // plug-in folder survives the test.
                saved = File.Exists(path) ? File.ReadAllText(path) : null;
                File.WriteAllText(path, text);
            }

            public void Dispose()
            {
                if (saved == null) File.Delete(path); else File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void TextFilters_ReturnInputThatIsNotAResultUnchanged()
        {
            // Input that does not parse as a result message comes back unchanged rather than
            // throwing.
            Assert.Equal("not json", new ToArabicNumber().Apply("not json"));
        }

        [Fact]
        public void ReplaceString_ReplacesTextAndMergesTheCoveredWords()
        {
            // Source 東京駅 spans the first two words, 東京 and 駅, and DeletedText is empty.
            using var config = new PluginFile("ReplaceStringConfig.json",
                "[{\"Name\":\"r\",\"Source\":\"東京駅\",\"Destination\":\"トウキョウエキ\",\"ReplacedPartOfSpeech\":\"original\",\"ReplacedConfidence\":\"original\",\"DeletedText\":\"\",\"DeletedPartOfSpeech\":\"original\",\"DeletedConfidence\":\"original\"}]");

            var result = Parse(new ReplaceString().Apply(Result("final", ("東京", "トウキョウ", "名詞"), ("駅", "エキ", "名詞"), ("前", "マエ", "名詞"))));

            var words = result.Contexts[0].NBest[0].Words;
            Assert.Equal("トウキョウエキ前", result.Contexts[0].Text);
            Assert.Equal("トウキョウエキ前", result.Contexts[0].NBest[0].Text);
            // The first covered word takes the whole replacement. The second covered word is kept
            // but emptied, so the word count stays at three. The uncovered 前 is left as it was.
            Assert.Equal(new[] { "トウキョウエキ", "", "前" }, words.Select(w => w.Text));
            Assert.Equal("トウキョウエキ", words[0].Pron);
            // The merged word's part of speech joins both covered words' values with a colon,
            // giving 名詞:名詞.
            Assert.Equal("名詞:名詞", words[0].Pos);
        }

        [Fact]
        public void ReplaceString_ReplacesEachMatchOnceAndOnItsOwnWord()
        {
            using var config = new PluginFile("ReplaceStringConfig.json",
                "[{\"Name\":\"r\",\"Source\":\"あ\",\"Destination\":\"ああ\",\"ReplacedPartOfSpeech\":\"original\",\"ReplacedConfidence\":\"original\",\"DeletedText\":\"\",\"DeletedPartOfSpeech\":\"original\",\"DeletedConfidence\":\"original\"}]");

            // The Destination ああ contains the Source あ again. Each of the two matches must be
            // replaced once, without rescanning the inserted text. If the text were rescanned, the
            // output would grow beyond ああいああ.
            var result = Parse(new ReplaceString().Apply(Result("final", ("あ", "ア", "感動詞"), ("い", "イ", "名詞"), ("あ", "ア", "感動詞"))));

            Assert.Equal("ああいああ", result.Contexts[0].Text);
            Assert.Equal("ああいああ", result.Contexts[0].NBest[0].Text);
            Assert.Equal(new[] { "ああ", "い", "ああ" }, result.Contexts[0].NBest[0].Words.Select(w => w.Text));
        }

        [Theory]
        [InlineData("^晴れ$ 晴天 weather\n", new[] { "晴天" })]
        [InlineData("^晴れ$ 晴天 weather\n^晴れ$ 快晴 sky\n", new[] { "晴天", "快晴" })] // lines sharing a pattern
        public void WordSpot_AddsTheSpottedKeywordsToTheContext(string lines, string[] outputs)
        {
            // The first line starts with # and is written ahead of the keyword lines.
            using var keywords = new PluginFile("rdservice_tests_keywords.txt", "# pattern output tag\n" + lines);
            var plugin = new WordSpot();
            // The parameter names the keyword file without its .txt extension, and SetParam
            // returns true when it is accepted.
            Assert.True(plugin.SetParam("keyword_file_name=rdservice_tests_keywords"));

            // The sentence is 今日 は 晴れ, so the keyword 晴れ is word index 2.
            var result = Parse(plugin.Apply(Result("final", ("今日", "キョウ", "名詞"), ("は", "ハ", "助詞"), ("晴れ", "ハレ", "名詞"))));

            // Two lines with the same pattern still give a single spot, listing both outputs in
            // file order.
            var spot = Assert.Single(result.Contexts[0].WordSpots);
            Assert.Equal(2, spot.StartIndex);
            Assert.Equal(outputs, spot.KeyWords.Select(k => k.Output));
            // SetParam returns false for a same_tag_limit of 21.
            Assert.False(plugin.SetParam("same_tag_limit=21"));
        }
    }
}
