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
            var nbest = new AsrNBest
            {
                Text = string.Concat(words.Select(w => w.text)),
                Words = words.Select(w => new AsrNBestWord { Text = w.text, Pron = w.pron, Pos = w.pos, Confidence = 0.9 }).ToList(),
            };
            var context = new AsrResponseContext { Text = nbest.Text, NBest = new List<AsrNBest> { nbest } };
            return JsonIO.ObjectToJson(new KaldiDraviriaResponse { Status = status, Ch = 0, Contexts = new List<AsrResponseContext> { context } });
        }

        internal static KaldiDraviriaResponse Parse(string json) => JsonIO.JsonToObject<KaldiDraviriaResponse>(json);

        // Puts a test file in the plug-in folder for the test's span and gives back what stood there.
        private sealed class PluginFile : IDisposable
        {
            private readonly string path;
            private readonly string saved;

            public PluginFile(string name, string text)
            {
                path = Path.Join(IResultPlugin.PluginDir, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                saved = File.Exists(path) ? File.ReadAllText(path) : null;
                File.WriteAllText(path, text);
            }

            public void Dispose()
            {
                if (saved == null) File.Delete(path); else File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void ToArabicNumber_TurnsKanjiNumeralsIntoDigitsAndCollectsThemOnComplete()
        {
            var plugin = new ToArabicNumber();

            var final = Parse(plugin.Apply(Result("final", ("三", "サン", "名詞-数詞_三"), ("百", "ヒャク", "名詞-数詞_百"), ("円", "エン", "名詞-接尾"))));
            var complete = Parse(plugin.Apply(Result("complete")));

            Assert.Equal("300円", final.Contexts[0].Text);
            Assert.Equal("サンヒャク", final.Contexts[0].NBest[0].Words[0].Pron);
            Assert.Equal("300円", complete.Contexts[0].Text);
        }

        [Fact]
        public void RemoveFiller_DropsFillerWords()
        {
            var result = Parse(new RemoveFiller().Apply(Result("final", ("えー", "エー", "感動詞-フィラー"), ("今日", "キョウ", "名詞-副詞可能"))));

            Assert.Equal("今日", result.Contexts[0].Text);
            Assert.Single(result.Contexts[0].NBest[0].Words);
        }

        [Fact]
        public void ToKanaName_WritesPersonalNamesInKana()
        {
            var result = Parse(new ToKanaName().Apply(Result("final", ("田中", "タナカ", "名詞-固有名詞-人名-姓"), ("さん", "サン", "名詞-接尾-人名"))));

            Assert.Equal("タナカさん", result.Contexts[0].Text);
        }

        [Fact]
        public void TextFilters_ReturnInputThatIsNotAResultUnchanged()
        {
            Assert.Equal("not json", new ToArabicNumber().Apply("not json"));
        }

        [Fact]
        public void ReplaceString_ReplacesTextAndMergesTheCoveredWords()
        {
            using var config = new PluginFile("ReplaceStringConfig.json",
                "[{\"Name\":\"r\",\"Source\":\"東京駅\",\"Destination\":\"トウキョウエキ\",\"ReplacedPartOfSpeech\":\"original\",\"ReplacedConfidence\":\"original\",\"DeletedText\":\"\",\"DeletedPartOfSpeech\":\"original\",\"DeletedConfidence\":\"original\"}]");

            var result = Parse(new ReplaceString().Apply(Result("final", ("東京", "トウキョウ", "名詞"), ("駅", "エキ", "名詞"), ("前", "マエ", "名詞"))));

            var words = result.Contexts[0].NBest[0].Words;
            Assert.Equal("トウキョウエキ前", result.Contexts[0].Text);
            Assert.Equal("トウキョウエキ前", result.Contexts[0].NBest[0].Text);
            Assert.Equal(new[] { "トウキョウエキ", "", "前" }, words.Select(w => w.Text));
            Assert.Equal("トウキョウエキ", words[0].Pron);
            Assert.Equal("名詞:名詞", words[0].Pos);
        }

        [Fact]
        public void WordSpot_AddsTheSpottedKeywordsToTheContext()
        {
            using var keywords = new PluginFile("rdservice_tests_keywords.txt", "# pattern output tag\n^晴れ$ 晴天 weather\n");
            var plugin = new WordSpot();
            Assert.True(plugin.SetParam("keyword_file_name=rdservice_tests_keywords"));

            var result = Parse(plugin.Apply(Result("final", ("今日", "キョウ", "名詞"), ("は", "ハ", "助詞"), ("晴れ", "ハレ", "名詞"))));

            var spot = Assert.Single(result.Contexts[0].WordSpots);
            Assert.Equal(2, spot.StartIndex);
            Assert.Equal("晴天", Assert.Single(spot.KeyWords).Output);
            Assert.False(plugin.SetParam("same_tag_limit=21"));
        }

        [Fact]
        public void AddPunctuation_TakesTheWordsTheModelReturns()
        {
            // Test model: prints each "text+pron+pos" token's text, with 。 after the last one.
            using var model = new PluginFile(Path.Join("ext", "punct", "punctuation.py"),
                "import sys\nt = [w.split('+')[0] for w in sys.stdin.readline().split()]\nt[-1] += '。'\nprint(' '.join(t))\n");

            var result = Parse(new AddPunctuation().Apply(Result("final", ("今日", "キョウ", "名詞"), ("晴れ", "ハレ", "名詞"))));

            Assert.Equal("今日晴れ。", result.Contexts[0].Text);
            Assert.Equal("晴れ。", result.Contexts[0].NBest[0].Words[1].Text);
        }
    }
}
