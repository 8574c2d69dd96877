/*
 * Reads a whitespace-tokenised text file and writes each distinct token on its own line, leaving
 * out the sentence markers "<s>" and "</s>". If the output file already exists, it is overwritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// .mangledファイルから単語を抜き出す機能
    /// 引数に関して
    /// 1：入力ファイルパス（.mangled)
    /// 2：出力ファイルパス（.words, 出力ファイルが存在する場合は、上書きになる）
    /// </summary>
    public static class CollectWord
    {
        /// <summary>
        /// 単語を抜き出す
        /// </summary>
        /// <param name="infilePath">入力ファイルパス</param>
        /// <param name="outfilePath">出力ファイルパス</param>
        public static void Execute(string infilePath, string outfilePath)
        {
            var lines = File.ReadLines(infilePath);
            // The tokens are produced lazily while WriteAllLines enumerates them, so the input is
            // streamed rather than loaded all at once.
            File.WriteAllLines(outfilePath, ExtractUniqueWords(lines));
        }

        /// <summary>
        /// テキストデータの中から単語区切りを取り出す
        /// マーカ（"</s>", "<s>")を除いて単語を取り出す。
        /// 重複は排除する
        /// </summary>
        /// <param name="lines">テキストの行</param>
        /// <returns>重複を除いた単語</returns>
        private static IEnumerable<string> ExtractUniqueWords(IEnumerable<string> lines)
        {
            // Distinct removes repeats across the whole file, not only within one line, using
            // ordinal string equality.
            return lines
                .SelectMany(l => l.Split((string[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => IsMarker(f) == false)
                .Distinct();
        }
    
        /// <summary>
        /// マーカ("</s>", "<s>")かチェックする
        /// </summary>
        /// <param name="str">判定する文字列</param>
        /// <returns>true: マーカ, false: マーカ以外</returns>
        private static bool IsMarker(string str)
        {
            // Only exact matches count, so "<S>" or a marker joined to a word is kept as a word.
            if (str == "<s>") return true;
            if (str == "</s>") return true;
            return false;
        }
    }
}
