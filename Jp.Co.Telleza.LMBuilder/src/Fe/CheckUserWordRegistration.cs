/*
 * Reads a user dictionary of whitespace-separated surface and reading pairs, turns each surface
 * form into one string of the form "surface+readings+名詞-固有名詞-一般_surface", and compares those
 * strings against the lines of the words file. Each string with no exactly equal line in the words
 * file is logged as a warning. The return value is the number of such strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// 単語リストに含まれていない単語がユーザー辞書にないかチェックする機能
    /// </summary>
    public static class CheckUserWordRegistration
    {
        /// <summary>
        /// 処理を行う
        /// </summary>
        /// <param name="wordsfilePath">file.wordsファイル</param>
        /// <param name="dictionaryPath">辞書ファイル</param>
        /// <returns>単語リストに見つからなかったユーザー辞書の単語数</returns>
        public static int Execute(string wordsfilePath, string dictionaryPath)
        {
            var userDicList = GetWordListFromUserDictionary(dictionaryPath);
            var wordsList = File.ReadLines(wordsfilePath);
            // Except compares whole lines exactly and drops duplicates, so a words-file line with
            // the readings in another order or with extra spaces counts as missing.
            List<string> resultList = userDicList.Except(wordsList).ToList();
            foreach (var item in resultList)
            {
                BuildLMLogger.Warn("Warning : can not find " + item + " in new word list");
            }
            return resultList.Count();
        }

        /// <exception cref="System.FormatException"></exception>
        private static IEnumerable<string> GetWordListFromUserDictionary(string dictionaryPath)
        {
            var entryList = File.ReadLines(dictionaryPath)
                .ConvertToFullwidth()
                .Select(entry => entry.Split((string[])null, StringSplitOptions.RemoveEmptyEntries))
                .ToList();

            // Any line without exactly two fields stops the whole check before anything is
            // compared, and that includes a blank line, which has zero fields.
            var wordLine = entryList.FirstOrDefault(entry => entry.Length != 2);
            if (wordLine != null)
            {
                throw new FormatException("error : wrong line(" + string.Join(" ", wordLine) + ")");
            }

            var userDic = new Dictionary<string, IList<string>>();
            foreach (var entry in entryList)
            {
                PushUserWord(entry[0], entry[1], userDic);
            }
            // For example, the lines "東京 とうきょう" and "東京 とーきょー" (after fullwidth conversion) give
            // "東京+とうきょう&とーきょー+名詞-固有名詞-一般_東京".
            return userDic.Select(item => item.Key + "+" + string.Join("&", item.Value) + "+名詞-固有名詞-一般_" + item.Key);
        }

        private static void PushUserWord(string hyoki, string yomi, IDictionary<string, IList<string>> userDic)
        {
            if (!userDic.ContainsKey(hyoki))
            {
                userDic[hyoki] = new List<string>();
            }
            // Each surface keeps its readings unique and in first-seen order, so a repeated line
            // adds nothing.
            if (!userDic[hyoki].Contains(yomi))
            {
                userDic[hyoki].Add(yomi);
            }
        }
    }
}
