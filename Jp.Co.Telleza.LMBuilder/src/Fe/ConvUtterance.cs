/*
 * Copies an utterance file, keeping only lines whose first non-blank character is not '#', which
 * drops blank lines, whitespace-only lines and comment lines.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// 発話ファイルを変換する機能
    /// </summary>
    public static class ConvUtterance
    {
        /// <summary>
        /// 発話ファイルの変換を実行する
        /// </summary>
        /// <param name="infilePath">入力ファイルパス</param>
        /// <param name="outfilePath">出力ファイルパス</param>
        public static void Execute(string infilePath, string outfilePath)
        {
            var lines = RemoveInvalidLine(File.ReadLines(infilePath));
            File.WriteAllLines(outfilePath, lines);
        }

        /// <summary>
        /// 不正行を解析対象から外す
        /// </summary>
        /// <param name="lines">入力データの文字列</param>
        private static IEnumerable<string> RemoveInvalidLine(IEnumerable<string> lines)
        {
            var ptn = new Regex(@"^[\t 　]*[^#\t 　]", RegexOptions.Compiled);
            return lines.Where(line => ptn.IsMatch(line));
        }
    }
}
