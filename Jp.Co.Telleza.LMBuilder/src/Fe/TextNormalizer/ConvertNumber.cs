/*
 * Rewrites a text file line by line so that digit runs followed by a known counter word become
 * Japanese numerals. Execute streams the input through Convert and writes the result. Convert
 * loads the counter dictionaries, maps full-width digits to half-width, and hands lines that
 * contain digits to NormalizeNumber. NormalizeNumber walks each line recursively, one digit run at
 * a time, and uses PickJosushi and IsKansuji to decide whether that run is converted. Any digits
 * left are turned back into full-width form.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer
{
    public static class ConvertNumber
    {
        public static void Execute(string infilePath, string[] josushiDicPath, string outfilePath)
        {
            if (josushiDicPath is null)
            {
                throw new ArgumentNullException(nameof(josushiDicPath), nameof(ConvertNumber) + "::" + nameof(Execute) + "()");
            }

            IEnumerable<string> lines = File.ReadLines(infilePath);

            File.WriteAllLines(outfilePath, Convert(lines, josushiDicPath));
        }

        private static IEnumerable<string> Convert(IEnumerable<string> lines, string[] josushiDicPath)
        {
            // 助数詞リストの取得して文字列長で降順ソート
            ImmutableList<string> josushiList
                = josushiDicPath.SelectMany(dicPath => File.ReadLines(dicPath)).Distinct().OrderByDescending(word => word.Length).ToImmutableList();

            // Full-width digits are made half-width first so that only the half-width pattern
            // matters from here on; the final Replace then makes any leftover digits full-width.
            foreach (string line in lines.Select(line => ZenkakuSuji.Replace(line, m => Full2halfTable[m.Value])))
            {
                // A line with no digits skips the recursive scan and is only passed through the
                // final Replace.
                string result = HankakuSuji.IsMatch(line) ? NormalizeNumber(line, josushiList) : line;

                yield return HankakuSuji.Replace(result, m => Half2fullTable[m.Value]);
            }
        }

        private static string NormalizeNumber(string input, IReadOnlyCollection<string> josushiList)
        {
            // The match needs at least one non-digit after the number, so a number at the very end
            // of the input never matches and stays as digits.
            Match m = CheckPattern.Match(input);
            if (m.Success)
            {
                string result;
                string preNum = m.Groups[1].Value;
                string num = m.Groups[2].Value;
                string post = m.Groups[3].Value;

                // Spaces are dropped and units such as "cm2" are spelled out only for the counter
                // lookup; the recursion below still receives the original post.
                string josushi = PickJosushi(UnitPattern.Replace(post, m => ChangeUnitTable[m.Value]), josushiList);
                if (IsKansuji(josushi, num))
                {
                    string kansuji = Numbers.Num2Ja(num);
                    result = preNum + kansuji;
                }
                else
                {
                    result = preNum + num;
                }

                // Recursing on post handles the next number in the line, for example the second
                // number in "3個と5本".
                return result + NormalizeNumber(post, josushiList);
            }
            else
            {
                return input ?? "";
            }
        }

        /// <summary>
        /// With no counter the limit is 0, so the number is never converted; "12番" is converted,
        /// but "1234番" has length 4, which is not below 4, so it stays as digits.
        /// </summary>
        private static bool IsKansuji(string josushi, string num) => num.Length
        <  josushi switch
        {
            ""    => 0
         ,  "番"  => KETAYOMI_TELNUM
                ,  "ばん"  => KETAYOMI_TELNUM
               ,  _   => KETAYOMI_NORMAL
        };

        private static string PickJosushi(string post, IReadOnlyCollection<string> josushiList)
        {
            // The list is sorted longest first, so the longest counter that prefixes post wins.
            return josushiList.FirstOrDefault(word => post.StartsWith(word, StringComparison.Ordinal)) ?? string.Empty;
        }

        /// <summary>
        /// Group 1 is the text before the first number, group 2 is the digit run and group 3 is the
        /// rest of the input.
        /// </summary>
        private static readonly Regex CheckPattern = new Regex("^([^0-9０-９]*)([0-9０-９]+)([^0-9０-９].*)$", RegexOptions.Compiled);
        private static readonly IDictionary<string, string> ChangeUnitTable = new Dictionary<string, string>()
        {
            [ " "] = "",
            ["mm2"] = "平方ミリメートル",
            ["dm2"] = "平方デシメートル",
            ["cm2"] = "平方センチメートル",
            ["km2"] = "平方キロメートル",
            ["m2"] = "平方メートル",
            ["mm3"] = "立方ミリメートル",
            ["dm3"] = "立方デシメートル",
            ["cm3"] = "立方センチメートル",
            ["km3"] = "立方キロメートル",
            ["m3"] = "立方メートル",
        };
        private static readonly IDictionary<string, string> Full2halfTable = new Dictionary<string, string>()
        {
            ["０"] = "0",
            ["１"] = "1",
            ["２"] = "2",
            ["３"] = "3",
            ["４"] = "4",
            ["５"] = "5",
            ["６"] = "6",
            ["７"] = "7",
            ["８"] = "8",
            ["９"] = "9",
        };
        /// <summary>
        /// Inverts Full2halfTable, mapping "0" to "０" and so on.
        /// </summary>
        private static readonly IDictionary<string, string> Half2fullTable = Full2halfTable.Keys.ToDictionary(k => Full2halfTable[k]);
        private static readonly Regex UnitPattern = new Regex(@"(?: |(?:m|d|c|k)?m(?:2|3))", RegexOptions.Compiled);
        private static readonly Regex ZenkakuSuji = new Regex("[０-９]", RegexOptions.Compiled);
        private static readonly Regex HankakuSuji = new Regex("[0-9]", RegexOptions.Compiled);
    /// <summary>
    /// These are the digit-length limits that IsKansuji uses for ordinary counters and for 番 or ばん.
    /// </summary>
    const int KETAYOMI_NORMAL = 99;
    const int KETAYOMI_TELNUM = 4;
    }
}
