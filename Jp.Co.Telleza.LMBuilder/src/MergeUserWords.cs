/*
 * Queues, as a StepBuilder, the three steps that fold user words into a base model. First the base
 * n-gram file is unzipped. Then the user word list is rewritten as domain-tagged dictionary.txt
 * lines. Finally AddNewWords gets the unzipped model, the base lexicon and that dictionary, and
 * writes the output lexicon and ARPA file. The constructor only creates the output directory and
 * queues the steps; nothing else runs until Execute is called. The steps pass files to each other
 * in the working directory, so the queued order is required.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Fe;
using Jp.Co.Telleza.LMBuilder.Util;
using static Jp.Co.Telleza.LMBuilder.Fe.AddNewWords;

namespace Jp.Co.Telleza.LMBuilder {
    public class MergeUserWords : StepBuilder {
        /// <summary>
        /// Fields of a user word line are split on any run of whitespace, so both tabs and multiple
        /// spaces are accepted.
        /// </summary>
        private const string WordDicSeparator = @"\s+";

        /// <summary>
        ///     出力先のファイルパス
        /// </summary>
        public string DstLexiconPath { get; }
        /// <summary>
        ///     出力先のファイルパス
        /// </summary>
        public string DstArpaPath { get; }

        public MergeUserWords(
            string workingDir,
            string baseNgramPath,
            string baseLexiconPath,
            string userWordPath,
            string domainDefPath,
            string outputDir) {
            Directory.CreateDirectory(outputDir);
            var baseNgramOrigPath = Path.Join(workingDir, "lm.arpa.gz_org_arpa.txt");
            var domainWordPath = Path.Join(workingDir, "dictionary.txt");

            // These paths are set before any step runs, so callers can read them right after
            // construction. The files appear only after Execute.
            DstLexiconPath = Path.Join(outputDir, "lexicon.txt");
            DstArpaPath = Path.Join(outputDir, "lm.arpa");

            Funcs.Add(new DecodeNGram(baseNgramPath, baseNgramOrigPath));
            Funcs.Add(new CreateDomainWord(userWordPath, domainDefPath, domainWordPath));
            Funcs.Add(new CreateMergedData(
                baseNgramOrigPath,
                baseLexiconPath,
                domainWordPath,
                DstLexiconPath,
                DstArpaPath));
        }

        /// <summary>
        /// Turns each usable user word line "display reading [domain] [priority]" into "entry
        /// priority display reading". The entry and the default priority come from the domain
        /// definitions.
        /// </summary>
        private class CreateDomainWord : IStepFunc {
            /// <summary>
            ///     ユーザ辞書ファイルのパス
            /// </summary>
            public string UserWordPath { get; }

            /// <summary>
            ///     ドメイン定義ファイルのパス
            /// </summary>
            public string DomainDefPath { get; }

            /// <summary>
            ///     出力ファイルのパス
            /// </summary>
            public string OutputDomainWordPath { get; }

            public CreateDomainWord(
                string userWordPath,
                string domainDefPath,
                string outputDomainWordPath) {
                UserWordPath = userWordPath;
                DomainDefPath = domainDefPath;
                OutputDomainWordPath = outputDomainWordPath;
            }

            public void Exec() {
                // The domain definition file is loaded once per Exec, before any line is read.
                var domains = new DomainWordMap(DomainDefPath);
                LineProcessor.Run(
                    new[] { UserWordPath },
                    OutputDomainWordPath,
                    null,
                    (line, writer) => {
                        var trimmedLine = line?.Trim();
                        // 見出し語が無い行はスキップ
                        if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith("#")) {
                            return true;
                        }

                        // 辞書に行を追加
                        var words = Regex.Split(trimmedLine, WordDicSeparator);
                        // ElementAtOrDefault yields null for missing fields, so a one-field line
                        // fails the next check, and fields past the fourth are ignored.
                        var display = words.ElementAtOrDefault(0);
                        var reading = words.ElementAtOrDefault(1);
                        var domainName = words.ElementAtOrDefault(2);
                        var priority = words.ElementAtOrDefault(3);
                        if (string.IsNullOrEmpty(display) || string.IsNullOrEmpty(reading)) {
                            BuildLMLogger.Warn($"Invalid word format, Ignored. : {trimmedLine}");
                            return true;
                        }

                        // ドメインが無い行はドメイン指定なし扱い
                        var domain = domains.Get(domainName);
                        // When Get finds nothing, the line is kept under DefaultItem, and the
                        // warning names both the requested domain and the fallback.
                        if (domain == null) {
                            domain = domains.DefaultItem;
                            BuildLMLogger.Warn(
                                $"Domain {domainName} not found, Use {domain.Domain} domain. : {trimmedLine}");
                        }

                        // 優先度指定なしなら、ドメインの初期値を割り当てる
                        if (string.IsNullOrWhiteSpace(priority)) {
                            priority = domain.Priority.ToString();
                        }

                        writer.WriteLine($"{domain.Entry} {priority} {display} {reading}");
                        return true;
                    },
                    null);
            }
        }

        /// <summary>
        /// Only forwards its paths to AddNewWords. The call passes the n-gram output before the
        /// lexicon output, the reverse of this constructor's parameter order.
        /// </summary>
        internal class CreateMergedData : IStepFunc {
            /// <summary>
            ///     言語モデル
            /// </summary>
            public string NgramPath { get; }

            /// <summary>
            ///     初期辞書
            /// </summary>
            public string LexiconPath { get; }

            /// <summary>
            ///     登録辞書
            /// </summary>
            public string WordsPath { get; }

            public string OutputLexicon { get; }
            public string OutputNGramPath { get; }

            public CreateMergedData(
                string ngramPath,
                string lexiconPath,
                string wordsPath,
                string outputLexicon,
                string outputNGramPath) {
                NgramPath = ngramPath;
                LexiconPath = lexiconPath;
                WordsPath = wordsPath;
                OutputLexicon = outputLexicon;
                OutputNGramPath = outputNGramPath;
            }

            public void Exec() {
                var cmd = new AddNewWords();
                cmd.Execute(NgramPath, LexiconPath, WordsPath, OutputNGramPath, OutputLexicon);
            }
        }
    }
}
