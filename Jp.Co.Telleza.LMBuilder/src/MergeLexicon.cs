/*
 * Produces lexicon.txt in the working directory. Execute gathers words from normalized text, turns
 * them into lexicon entries with the given dictionary, and merges them with the base lexicon.
 * ExecuteUseOnlyBaseLm writes the base lexicon alone. Both outputs are deduplicated and sorted.
 */
using System.IO;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Fe;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder {
    public static class MergeLexicon {
        public static void Execute(string workingDir, string baseLexiconPath, string normalizedTextPath,
            string dictionaryFilePath) {
            var newWordsFilePath = Path.Join(workingDir, "new_additional_words.txt");
            CollectWord.Execute(normalizedTextPath, newWordsFilePath);

            var additionalLexiconPath = Path.Join(workingDir, "additional_lexicon.txt");
            Vocab2Ipa.Execute(newWordsFilePath, dictionaryFilePath, additionalLexiconPath);

            var lexiconPath = Path.Join(workingDir, "lexicon.txt");

            var baseLines = File.ReadLines(baseLexiconPath);
            var newLexiconLines = File.ReadLines(additionalLexiconPath);
            // Whitespace runs become one space before Distinct, so "a\tb" and "a  b" collapse into
            // the single line "a b". OrderBy uses the default culture-aware string comparison.
            var lines = baseLines.Concat(newLexiconLines).Select(lex =>
                Regex.Replace(lex, @"[ \t\n\f\r]+", " ")).Distinct().OrderBy(lex => lex);
            File.WriteAllLines(lexiconPath, lines);

            if (dictionaryFilePath != null) {
                var errCount = CheckUserWordRegistration.Execute(newWordsFilePath, dictionaryFilePath);
                BuildLMLogger.Info(errCount == 0
                    ? "All user words are registered successfully."
                    : $"{errCount} words are failed in user dic registration.");
            }
        }

        public static void ExecuteUseOnlyBaseLm(
            string workingDir,
            string baseLexiconPath
        ) {
            // Unlike Execute, lines are not whitespace-normalized, so only exact duplicates are
            // removed.
            var lines = File.ReadLines(baseLexiconPath).Distinct().OrderBy(lex => lex);
            File.WriteAllLines(Path.Join(workingDir, "lexicon.txt"), lines);
        }
    }
}
