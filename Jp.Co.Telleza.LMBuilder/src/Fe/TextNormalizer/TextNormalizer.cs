/*
 * Turns utterance text into one line of word tokens per input line, "<s> token token ... </s>",
 * each token written "表記+読み+品詞_原形" (surface + reading + part of speech joined by '-' +
 * '_' + base form), e.g. "東京+トーキョー+名詞-固有名詞-地域-一般_東京". Numbers before a counter are
 * spelled out by ConvertNumber (counters from data/ja/common/josushi.txt), the text is made
 * full-width, and MeCab (with the IPA dictionary) splits it into words. Symbols other than letters
 * (punctuation, brackets, spaces) become "<sp>".
 * A user dictionary ("表記 読み" lines) is compiled into a MeCab user dictionary first, so its words
 * come out whole, as "表記+読み&読み+名詞-固有名詞-一般_表記" with all the readings of that surface.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer
{
    public static class TextNormalizer
    {
        internal static string MecabExecPath { get; set; } = "mecab";
        internal static string MecabDictIndexExecPath { get; set; } = "mecab-dict-index";
        /// <summary>Source folder of the system dictionary (its *.def files), used to build the user dictionary.</summary>
        internal static string MecabSystemDicDir { get; set; } = Path.Join("OSS", "mecab", "dic", "ipadic");
        internal static string JosushiDicPath { get; set; } = Path.Join("data", "ja", "common", "josushi.txt");

        /// <summary>Word cost of user dictionary words, low so that MeCab keeps them whole.</summary>
        private const int UserWordCost = -1000;

        public static void Execute(string inPath, string userDicPath, string outPath)
        {
            var runner = new ExtRunner();
            var numPath = outPath + ".num";
            ConvertNumber.Execute(inPath, new[] { JosushiDicPath }, numPath);

            var mecabArgs = new List<string>();
            var userDic = outPath + ".user.dic";
            if (userDicPath != null)
            {
                var csvPath = outPath + ".user.csv";
                File.WriteAllLines(csvPath, UserDictionaryCsv(userDicPath));
                runner.Run(MecabDictIndexExecPath, new[] {
                    "-d", FileUtil.EnclosePathStr(MecabSystemDicDir),
                    "-u", FileUtil.EnclosePathStr(userDic),
                    "-f", "utf-8", "-t", "utf-8",
                    FileUtil.EnclosePathStr(csvPath)
                }).Wait();
                mecabArgs.Add("-u " + FileUtil.EnclosePathStr(userDic));
                File.Delete(csvPath);
            }

            var mecabOut = new List<string>();
            runner.Run(MecabExecPath, mecabArgs.ToArray(), (_, e) => {
                if (e.Data != null) {
                    mecabOut.Add(e.Data);
                }
            }, input: File.ReadLines(numPath).ConvertToFullwidth().ToArray()).Wait();
            File.Delete(numPath);
            File.Delete(userDic);

            File.WriteAllLines(outPath, ToTokenLines(mecabOut));
        }

        /// <summary>
        /// MeCab prints "surface\tPOS,POS,POS,POS,conj,form,base,reading,pronunciation" per word and
        /// "EOS" after each line. The pronunciation is used as reading (the reading, then the surface,
        /// when it is missing, as for unknown words).
        /// </summary>
        private static IEnumerable<string> ToTokenLines(IEnumerable<string> mecabOut)
        {
            var tokens = new List<string> { "<s>" };
            foreach (var line in mecabOut)
            {
                if (line == "EOS")
                {
                    tokens.Add("</s>");
                    yield return string.Join(" ", tokens);
                    tokens = new List<string> { "<s>" };
                    continue;
                }

                var tab = line.Split('\t');
                if (tab.Length < 2)
                {
                    continue;
                }
                var surface = tab[0];
                var features = tab[1].Split(',');
                if (features[0] == "記号" && features[1] != "アルファベット")
                {
                    tokens.Add("<sp>");
                    continue;
                }

                var pos = string.Join("-", features.Take(4).Where(f => f != "*"));
                var baseForm = features.Length > 6 && features[6] != "*" ? features[6] : surface;
                var reading = features.Length > 8 && features[8] != "*" ? features[8]
                    : features.Length > 7 && features[7] != "*" ? features[7] : surface;
                tokens.Add($"{surface}+{reading}+{pos}_{baseForm}");
            }
        }

        /// <summary>
        /// One MeCab user dictionary entry per surface (made full-width), its readings joined with
        /// '&' in the order they first appear, as a proper noun.
        /// </summary>
        private static IEnumerable<string> UserDictionaryCsv(string userDicPath)
        {
            var readings = new Dictionary<string, List<string>>();
            foreach (var fields in File.ReadLines(userDicPath).ConvertToFullwidth()
                         .Select(l => l.Split((string[])null, System.StringSplitOptions.RemoveEmptyEntries))
                         .Where(f => f.Length >= 2 && !f[0].StartsWith("#") && !f[0].StartsWith("＃")))
            {
                if (!readings.ContainsKey(fields[0]))
                {
                    readings[fields[0]] = new List<string>();
                }
                if (!readings[fields[0]].Contains(fields[1]))
                {
                    readings[fields[0]].Add(fields[1]);
                }
            }

            return readings.Select(r =>
            {
                var yomi = string.Join("&", r.Value);
                return $"{r.Key},,,{UserWordCost},名詞,固有名詞,一般,*,*,*,{r.Key},{yomi},{yomi}";
            });
        }
    }
}
