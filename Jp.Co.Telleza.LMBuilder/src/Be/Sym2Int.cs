/*
 * Maps space-separated symbols in text lines to the values in a two-column symbol file, giving one
 * output line per input line. Only words whose position lies inside the optional inclusive column
 * range are converted.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jp.Co.Telleza.LMBuilder.Be
{
    public class Sym2Int
    {
        public static List<string> Convert(string srcPath, string symbolPath, int? startIndex, int? endIndex = null)
        {
            return Convert(File.ReadAllLines(srcPath), symbolPath, startIndex, endIndex);
        }

        public static List<string> Convert(string[] srcTexts, string symbolPath, int? startIndex, int? endIndex)
        {
            var symbolTable = new Dictionary<string, string>();
            using (TextReader reader = new StreamReader(new FileStream(symbolPath, FileMode.Open, FileAccess.Read)))
            {
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    var items = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // The first field of each symbol line is the key and the second is its value.
                    // If a key repeats, the value from its last line wins.
                    symbolTable[items[0]] = items[1];
                }
            }

            var dests = new List<string>();
            foreach (var src in srcTexts)
            {
                dests.Add(Convert(src, symbolTable, startIndex, endIndex));
            }

            return dests;
        }

        private static string Convert(string srcLine, Dictionary<string, string> symbolTable, int? startIndex, int? endIndex)
        {
            var words = srcLine.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            var newWords = new List<string>();

            for (var i = 0; i < words.Length; i++)
            {
                // 対象の変換範囲外だったら、単語を速攻で追加
                if (startIndex != null && i < startIndex || endIndex != null && endIndex < i)
                {
                    // Positions are zero-based and both bounds are inclusive. With start 1 and end
                    // 2, "a b c d" keeps a and d as they are and converts b and c.
                    newWords.Add(words[i]);
                    continue;
                }

                // An in-range word with no table entry is not added, so the output line can have
                // fewer words than the input.
                if (symbolTable.ContainsKey(words[i]))
                {
                    newWords.Add(symbolTable[words[i]]);
                    continue;
                }
            }

            return string.Join(" ", newWords);
        }
    }
}
