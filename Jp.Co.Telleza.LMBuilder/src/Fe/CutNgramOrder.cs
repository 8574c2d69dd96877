/*
 * Streams a gzip-compressed ARPA model and writes a plain-text copy that holds only n-gram orders
 * up to the given limit. Count lines in the header that are above the limit are dropped. At the
 * first section header above the limit, it writes "\end\" and stops reading. In the highest kept
 * section, the trailing back-off weights are removed. The code depends on the sections appearing
 * in ascending order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// N-gramの指定された次数までを残し、それ以上は削除する機能
    /// 
    /// 引数に関して
    /// 1：n-gramの処理上限位数（2以上）
    /// 2：入力ファイルパス（arpa.gz)
    /// 3：出力ファイルパス（arpa)
    /// </summary>
    public static class CutNgramOrder
    {
        /// <summary>
        /// 指示した位数以下のn-gramだけを残して削除する
        /// </summary>
        /// <param name="ngramOrder">残す次数</param>
        /// <param name="infilePath">入力ファイルパス</param>
        /// <param name="outfilePath">出力ファイルパス</param>
        public static void Execute(uint ngramOrder, string infilePath, string outfilePath)
        {
            using (var reader = new StreamReader(new GZipStream(File.Open(infilePath, FileMode.Open), CompressionMode.Decompress)))
            {
                // WriteAllLines fully enumerates the iterator inside the using block, so the
                // reader is still open for every ReadLine call.
                File.WriteAllLines(outfilePath, ReduceNgram(ngramOrder, reader));
            }
        }

        /// <summary>
        /// 指定されたn-gramだけを残す
        /// </summary>
        /// <param name="ngramOrder">残したいn-gram</param>
        /// <param name="reader">ARPAファイルの内容</param>
        /// <returns>指示した位数以下のn-gramだけを残したもの</returns>
        private static IEnumerable<string> ReduceNgram(uint ngramOrder, StreamReader reader)
        {
            var ngramCountPtn = new Regex(@"^ngram (\d+)=(\d+)", RegexOptions.Compiled);
            var ngramSectionHeaderPtn = new Regex(@"^\\(\d+)-grams:", RegexOptions.Compiled);

            // 現在解析しているセクションのn-gram (0:\data\内)
            uint currentNgram = 0;

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // For example, with a limit of 3, "ngram 4=1200" is left out and "ngram 3=…" is
                // kept.
                if (ngramCountPtn.Match(line) is var count && count.Success)
                {
                    //\dataセクション内にngramが書いてあり、先頭のプレフィクス以下の場合は再度出力する。
                    if (uint.Parse(count.Groups[1].Captures[0].Value, CultureInfo.InvariantCulture) <= ngramOrder)
                    {
                        yield return line;
                    }
                }
                else if (ngramSectionHeaderPtn.Match(line) is var sectionHeader && sectionHeader.Success)
                {
                    currentNgram = uint.Parse(sectionHeader.Groups[1].Captures[0].Value, CultureInfo.InvariantCulture);
                    // If the model has no order above the limit, this branch never fires, and the
                    // input's own "\end\" line passes through the else branch unchanged.
                    if (currentNgram > ngramOrder)
                    {
                        // 出力を打ち切る
                        yield return "\\end\\";
                        yield break;
                    }
                    yield return line;
                }
                else
                {
                    string returnStr = line;

                    //最後のカウント次数と一致するなら最後のbowも出力しない
                    if (currentNgram == ngramOrder)
                    {
                        var fields = line.Split((string[])null, System.StringSplitOptions.RemoveEmptyEntries);
                        // An entry holds a probability, ngramOrder words and an optional back-off.
                        // For example, with a limit of 2, "-1.2 a b -0.3" has 4 fields and becomes
                        // "-1.2 a b", while "-1.2 a b" has 3 fields and stays as it is.
                        if (fields.Length == (ngramOrder + 2))
                        {
                            returnStr = string.Join(" ", fields.SkipLast(1));
                        }
                    }
                    yield return returnStr;
                }
            }
        }
    }
}
