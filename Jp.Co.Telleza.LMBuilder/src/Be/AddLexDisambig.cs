/*
 * Adds disambiguation symbols to a lexicon with pronunciation probabilities ("word prob phones"),
 * so that the lexicon FST can be determinized. A pronunciation that several words share, or that
 * is a proper prefix of another pronunciation, gets " #1", " #2", ... in the order its words
 * appear. Execute returns the lines and the highest symbol number used (0 when none was needed).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jp.Co.Telleza.LMBuilder.Be;

public static class AddLexDisambig
{
    public static (List<string>, int) Execute(string lexiconpPath)
    {
        var entries = File.ReadLines(lexiconpPath)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(fields => fields.Length > 2)
            .ToList();
        var prons = entries.Select(fields => string.Join(" ", fields.Skip(2))).ToList();

        var count = prons.GroupBy(p => p).ToDictionary(g => g.Key, g => g.Count());
        var prefixes = new HashSet<string>();
        foreach (var phones in count.Keys.Select(p => p.Split(' ')))
        {
            for (var i = 1; i < phones.Length; i++)
            {
                prefixes.Add(string.Join(" ", phones.Take(i)));
            }
        }

        var lastUsed = new Dictionary<string, int>();
        var maxDisambig = 0;
        var lines = new List<string>();
        for (var i = 0; i < entries.Count; i++)
        {
            var pron = prons[i];
            if (count[pron] > 1 || prefixes.Contains(pron))
            {
                var n = lastUsed.GetValueOrDefault(pron) + 1;
                lastUsed[pron] = n;
                maxDisambig = Math.Max(maxDisambig, n);
                pron += $" #{n}";
            }

            lines.Add($"{entries[i][0]} {entries[i][1]} {pron}");
        }

        return (lines, maxDisambig);
    }
}
