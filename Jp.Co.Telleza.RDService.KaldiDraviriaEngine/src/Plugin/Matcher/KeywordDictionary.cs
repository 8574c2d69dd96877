/*
 * Maps each keyword pattern to the entries parsed for it. KeyWordMatcher fills it while loading
 * and reads it when a pattern matches, to build outputs and tags.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Matcher
{
    public class KeywordDictionary
    {
        /// <summary>
        /// キーワードとマッチング前の言語モデルのkey:keyword value:言語モデル：マッチングしたキーワードがkeyとなるから
        /// Findで同名キーが出てきたら これにAddWordを使って 対応関係の追加
        /// </summary>
        /// 

        public Dictionary<string, List<WordRecogNBestWord>> SpottingWords { get; set; } = new Dictionary<string, List<WordRecogNBestWord>>();

        public void Add(string key, WordRecogNBestWord word)
        {
            // Each line with the same pattern adds its entry to that pattern's list.
            if (!SpottingWords.ContainsKey(key))
            {
                SpottingWords[key] = new List<WordRecogNBestWord>();
            }
            SpottingWords[key].Add(word);
        }
    }
}
