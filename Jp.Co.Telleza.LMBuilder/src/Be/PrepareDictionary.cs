/*
 * Merges lexicons and gives every entry the same probability. The constructor copies the base
 * dictionary directory into dstDir at once, then queues two steps that run later. The first joins
 * the silence lexicon and the base lexicon into lexicon.txt. The second reads that file and writes
 * lexiconp.txt, so the two steps must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

public class PrepareDictionary : StepBuilder
{
    public PrepareDictionary(string baseDictDir, string baseLexiconPath, string dstDir)
    {
        FileUtil.CreateDirIfNotExists(dstDir);
        // default_sil_lexicon.txt is read from dstDir, so it has to arrive through this copy.
        FileUtil.CopyDirectory(baseDictDir, dstDir);

        var lexiconPath = Path.Join(dstDir, "lexicon.txt");

        Funcs.Add(new MergeLexicon(new[]
        {
            Path.Join(dstDir, "default_sil_lexicon.txt"),
            baseLexiconPath,
        }, lexiconPath));

        Funcs.Add(new CreateLexiconWithProb(
            lexiconPath,
            Path.Join(dstDir, "lexiconp.txt")
        ));
    }

    class MergeLexicon : IStepFunc
    {
        private string[] InLexiconFiles { get; }
        private string OutLexiconPath { get; }

        public MergeLexicon(string[] inLexiconFiles, string outLexiconPath)
        {
            InLexiconFiles = inLexiconFiles;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            var lines = new List<String>();
            foreach (var file in InLexiconFiles)
            {
                lines.AddRange(File.ReadAllLines(file));
            }
            // Only exactly equal lines are dropped, so entries that differ only in spacing both
            // survive. The ordinal sort gives the same order under every culture, so the order of
            // the input files has no effect.
            lines = new List<string>(lines.Distinct());
            lines.Sort(StringComparer.Ordinal);

            File.WriteAllLines(OutLexiconPath, lines);
        }
    }

    class CreateLexiconWithProb : IStepFunc
    {
        private string InLexiconPath { get; }
        private string OutLexiconPath { get; }

        public CreateLexiconWithProb(string inLexiconPath, string outLexiconPath)
        {
            InLexiconPath = inLexiconPath;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            LineProcessor.Run(
                new[] { InLexiconPath },
                OutLexiconPath,
                null,
                (string text, TextWriter writer) =>
                {
                    // Empty entries are removed, so runs of spaces collapse: "cat  k a t" becomes
                    // "cat 1.0 k a t". A line holding only a word is logged and left out.
                    var words = text.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    if (words.Length < 2)
                    {
                        BuildLMLogger.Warn($"Invalid word format, Ignored. : {text.Trim()}");
                        return true;
                    }

                    // 全ての単語の確率を1.0にする
                    writer.WriteLine($"{words[0]} 1.0 {string.Join(" ", words.Skip(1))}");
                    return true;
                }
            );
        }
    }
}
