/*
 * Finds keyword patterns in one recognition candidate by growing spans of consecutive recognized
 * words. Loading turns each keyword-file line into a pattern, an output and a tag, and compiles
 * two regexes per pattern: one without a leading ^ and trailing $ to pre-check the whole candidate
 * text, and the original to test word spans. Find keeps the patterns that pass the pre-check in
 * HitKeywordList, then walks the word list. FindText and FindWord call each other to extend a span
 * one word at a time, and GetWord turns the chosen span into a result. The matching method and
 * threshold are read from the shared WordSpotParam on every search.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Param;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Matcher
{
    /// <summary>
    /// キーワードマッチングクラス
    /// </summary>
    public class KeyWordMatcher
    {
        /// <summary>
        /// WordSpot用パラメータ
        /// </summary>
        private WordSpotParam Config { get; }
        /// <summary>
        /// コメントアウト用文字列
        /// </summary>
        private readonly string COMMENT_OUT_STR = "#";

        /// <summary>
        /// 文頭文字
        /// </summary>
        private readonly string HEADER_STR = "^";

        /// <summary>
        /// 文末記号
        /// </summary>
        private readonly string FOOTER_STR = "$";

        /// <summary>
        /// キーワード辞書
        /// キーワードとmatchingしたら この辞書を使用してoutputが決まる
        /// matching前の言語モデルとマッチングして出力するもの
        /// valuekeyとなるもの：word
        /// </summary>
        /// 
        private KeywordDictionary KeywordDictionaries = new KeywordDictionary();


        /// <summary>
        /// キーワードリスト
        /// 文頭・文末記号を削除した正規表現
        /// key キーワード value 正規表現
        /// </summary>
        private Dictionary<string, Regex> KeywordList = new Dictionary<string, Regex>();

        /// <summary>
        /// キーワード正規表現リスト
        /// 文頭・文末記号を含む正規表現
        /// key キーワード value 正規表現
        /// </summary>
        private Dictionary<string, Regex> KeywordRegexList = new Dictionary<string, Regex>();

		/// <summary>
		/// ヒットキーワードリスト
		/// 対象文章にヒットしたキーワードの正規表現
		/// key キーワード value 正規表現
		/// </summary>
		private Dictionary<string, Regex> HitKeywordList = new Dictionary<string, Regex>();

        /// <summary>
        /// コンストラクタ
        /// 取得したキーワードから辞書・正規表現リストを作成
        /// </summary>
        /// <param name="keywords">キーワードリスト</param>
        public KeyWordMatcher(List<string> keywords, WordSpotParam WordSpotParam)
        {
            //設定パラメータ
            Config = WordSpotParam;

			// キーワードごとに辞書・正規表現リストを登録
			foreach (var item in keywords)
            {
                try
                {
                    // 行単位に解析する
                    var keyword = Parse(item);

					if(keyword==null) continue;
					
					// キーワードをキー、Wordオブジェクトを値としている辞書に対し追加する
					KeywordDictionaries.Add(keyword.Word, keyword);

                    // Anchors are stripped because the pre-check runs on the whole candidate text,
                    // where ^ and $ would mean its start and end. The anchored form is kept for
                    // word spans, where ^ means the span's first word and $ its last.
                    var precheckPattern = keyword.Word;
                    // 文頭の場合、記号を除去したキーワードを登録する。
                    if (precheckPattern.StartsWith(HEADER_STR))
                    {
                        precheckPattern = precheckPattern.Substring(1);
                    }

                    //文末の場合、記号を除外したキーワードを登録する。
                    if (precheckPattern.EndsWith(FOOTER_STR) && !precheckPattern.EndsWith( "\\"+FOOTER_STR))
                    {
                        // A trailing $ escaped with a backslash is a literal dollar sign and
                        // stays, e.g. "^abc$" becomes "abc", while "abc\$" keeps its ending.
                        precheckPattern = precheckPattern.Substring(0, precheckPattern.Length - 1);
                    }

                    // 同じキーワードは登録しない
                    if (!KeywordList.ContainsKey(keyword.Word))
                    {
                        // 辞書に正規表現を登録
                        KeywordList.Add(keyword.Word, new Regex(precheckPattern));
                        // A pattern that is not valid .NET regex syntax throws here.
                        KeywordRegexList.Add(keyword.Word, new Regex(keyword.Word));
                    }

                    
                }
                catch (Exception ex)
                {
                    RDLogger.Error("Error Occured. " + "Invalid keyword: " + item);
                    // Rethrowing aborts the whole load, so one invalid line yields no matcher at
                    // all.
                    throw;
                }
            }
        }

        /// <summary>
        /// マッチング方法に従いキーワードリストから対応するキーワードを検索する
        /// </summary>
        /// <param name="targetText">対象文章</param>
        /// <param name="words">原文の単語リスト</param>
        /// <param name="nbestIndex">NBestの添え字番号</param>
        /// <returns>見つかれば座標情報</returns>
        public List<WordRecogNBest> Find(string targetText, List<AsrNBestWord> words, int nbestIndex)
        {
            var result = new List<WordRecogNBest>();

            //開始位置（範囲）
            int i = 0;
            // 対象文章にヒットするキーワードを抽出
            HitKeywordList = new Dictionary<string, Regex>();
            // HitKeywordList is instance state rebuilt on every call, because FindWord reads it
            // during the word scan that follows.
            foreach (string pattern in KeywordList.Keys)
            {
                MatchCollection mc = KeywordList[pattern].Matches(targetText);
                if (0 < mc.Count)
				{
					// Stores the anchored regex that FindWord applies to spans; patterns absent
					// from the whole text are never tried per span.
					HitKeywordList.Add(pattern, KeywordRegexList[pattern]);
				}
            }

            // With no pre-check hit the scan is skipped and the result is empty.
            if (HitKeywordList.Count > 0)
            {

				// 文章中の単語すべてに対してキーワードを検索する
				while (i < words.Count)
				{
					// 各単語毎に、キーワードが見つかるか判定し、見つかれば正規表現を返す
					var findWord = FindText(words, i);
					// (単語リストのすべての部分文字列数、単語リスト、出力パターン特殊文字をキーワード辞書で置換)
					int count = findWord.Item1;
					string findStr = findWord.Item2;
					List<WordRecogNBestWord>? newKeywords = findWord.Item3;

					// An empty string means no span starting at word i matched; count is then 1,
					// so the scan always advances.
					if (!String.IsNullOrEmpty(findStr))
					{
						// キーワードが見つかった単語リストを返す
						var newKeyword = GetWord(words, findStr, i, count, newKeywords, nbestIndex);
						// The scan then resumes after the matched span, so result spans never
						// overlap.
						result.Add(newKeyword);
					}                 
                      
					// 判定したs数分判定位置を後ろにずらす
					i += count;
				}                
            }
 
            return result;
        }

        /// <summary>
        /// キーワードファイルから、キーワードとOutput文字列にパースする。
        /// </summary>
        /// <param name="text">キーワードファイルから読み込んだデータ（一行分）</param>
        /// <returns>パースしたキーワード</returns>
        private WordRecogNBestWord? Parse(string text)
        {
            //前後の空白を除去
            var line = text.Trim();
            
            // コメントないしからの場合はノーカウント
            if (line.StartsWith(COMMENT_OUT_STR) || string.IsNullOrEmpty(line))
            {
                // The line is trimmed first, so an indented '#' still marks a comment.
                return null;
            }
            //タブ？スペース？で分割
            var fields = line.Split(new char[] { ' ', '\t' });
            
            // 3つでない場合は処理をスキップする
            if (fields.Length != 3)
            {
                // Each single space or tab separates a field, so two separators in a row create an
                // empty field and the line is skipped, and patterns cannot contain spaces.
                // Example: "cat Cat animal" gives pattern cat, output Cat and tag animal.
                return null;
            }
            //Word,Output,Domain

            return new WordRecogNBestWord()
            {
                Word = fields[0].Trim(),
                Output = fields[1].Trim(),
                Domain = fields[2].Trim(),
            };
        }

        /// <summary>
        /// 開始位置が範囲内かチェックし、単語を連結してキーワードを検索する
        /// </summary>
        /// <param name="words">原文の単語</param>
        /// <param name="startWordIndex">開始位置</param>
        /// <param name="wordOffset">検索範囲</param>
        /// <param name="baseText">連結済みの原文</param>
        /// <returns>単語数、見つかった文字列、キーワードリスト</returns>
        private (int, string, List<WordRecogNBestWord>?) FindText(List<AsrNBestWord> words, int startWordIndex, int wordOffset = 0, string baseText = "")
        {
            // Returns (1, empty, null) once the span would pass the last word. The text stays
            // empty, so the length test below only checks that FindWord found something.
            var WordCount = 1;
            var text = "";
            List<WordRecogNBestWord>? matchKeywords = null;

            // 開始位置が範囲内かチェックする
            if (startWordIndex + wordOffset < words.Count)
            {
                // 原文の単語を取得する
                string targetText = words[startWordIndex + wordOffset].Text;
                // 見つかるまでキーワードを探索する
                var findWord = FindWord(words, startWordIndex, wordOffset, baseText + targetText);
                var FindWordCount = findWord.Item1;
                var FoundWord = findWord.Item2;
                List<WordRecogNBestWord>? newKeywords = findWord.Item3;
                //より長い文字列を結果として使用する
                if (!string.IsNullOrEmpty(FoundWord) && text.Length < FoundWord.Length)
                {
                    WordCount = FindWordCount;
                    text = FoundWord;
                    matchKeywords = newKeywords;
                }
            }
            return (WordCount, text, matchKeywords);
        }

        /// <summary>
        /// キーワードを検索する
        /// </summary>
        /// <param name="words">原文の単語</param>
        /// <param name="startWordIndex">開始位置</param>
        /// <param name="wordOffset">検索範囲</param>
        /// <param name="text">原文</param>
        /// <returns>検索されたワードリスト</returns>
        private (int, string, List<WordRecogNBestWord>?) FindWord(List<AsrNBestWord> words, int startWordIndex, int wordOffset, string text)
        {
            // Tests the span from startWordIndex through startWordIndex + wordOffset, whose
            // concatenated text arrives as text. It then always tries the span one word longer
            // through FindText and keeps the longer success; ShortestMatch returns before that
            // step.
            var WordCount = 1;
            var result = "";
            List<WordRecogNBestWord>? resultKeywords = null;
			MatchCollection mc;

            //信頼度が閾値未満の単語は対象外とする
            if (words[startWordIndex + wordOffset].Confidence < Config.ConfidenceTh)
            {
                // A word below the threshold ends the span, and its empty text makes the caller
                // keep its own shorter match. A null confidence or threshold compares false and is
                // not filtered.
                return (1, string.Empty, resultKeywords);
            }

            // キーワードと原文と一致を検索してあったら・・・
			foreach( string pattern in HitKeywordList.Keys)
			{
				Regex r = HitKeywordList[pattern];
                mc = r.Matches(text);
                if (0 < mc.Count)
                {
                    for (int i = 0; i < mc.Count; i++)
                    {
                        RDLogger.Debug("Keyword Matches match[" + i.ToString() + "].Value:" + mc[i].Value + " Index:" + mc[i].Index.ToString() + " Length:" + mc[i].Length.ToString());
                    }
                    // The count of words in the span, e.g. wordOffset 2 means three words.
                    WordCount = wordOffset + 1;
                    result = text;

                    // Under LongestMatch, a later pattern that also matches this span replaces the
                    // keywords of an earlier one.
                    resultKeywords = new List<WordRecogNBestWord>();
                    foreach (var word in KeywordDictionaries.SpottingWords[pattern])
                    {
                        //言語モデルからバラバラにしてキーワード候補にする
                        var spotword = new WordRecogNBestWord();

                        RDLogger.Debug("Original Matched Text:" + text);
                        spotword.Word = word.Word;
                        spotword.Domain = word.Domain;
                        // Only the first match in the span text is replaced and the rest is kept;
                        // the output may use regex substitutions such as $1. Example: pattern cat,
                        // output Cat, span text catfood gives Catfood.
                        spotword.Output = r.Replace(text, word.Output, 1);
                        RDLogger.Debug("Keyword Output:" + spotword.Output);
						// 最短一致は見つかったら押し出す
						resultKeywords.Add(spotword);
					}
                    // ShortestMatch stops at the first pattern in HitKeywordList that matches the
                    // shortest matching span.
                    if (Config.MatchingMethod == Matcher.MatchingMethod.ShortestMatch)
					{
						return (WordCount, result, resultKeywords);
					}
                }
            }
			// 再帰的に検索する
			var findWord = FindText(words, startWordIndex, wordOffset + 1, text);
			// 再帰から戻ってきた結果、textが見つかったらよりながい文字列を返して終了
			var FindWordCount = findWord.Item1;
			// Recursion goes on even when this span matched nothing. Example with LongestMatch,
			// words cat, food, bowl and pattern cat: every longer text still contains cat, so the
			// three-word span wins; with cat$ only the one-word span matches.
			var FoundText = findWord.Item2;
			List<WordRecogNBestWord>? KeywordsReturnedFromFindFunc = findWord.Item3;

			// On a tie the current span wins, and an empty deeper result never replaces a match
			// found here.
			if (result.Length >= FoundText.Length)
            {
                return (WordCount, result, resultKeywords);
            }
            return (FindWordCount, FoundText, KeywordsReturnedFromFindFunc);
        }

        /// <summary>
        /// 見つかったキーワードの認識結果を生成する
        /// </summary>
        /// <param name="words">単語リスト</param>
        /// <param name="text">単語リストのすべての部分文字列</param>
        /// <param name="startWordIdx">引数textの開始位置</param>
        /// <param name="wordCount">引数text中の単語数</param>
        /// <param name="keywords">キーワード辞書で置換済みのテキスト</param>
        /// <param name="nbestIndex">KaldiDraviriaResponse内のNBestResult内のNBestの添え字番号</param>
        /// <returns>キーワード（MatchKeyword内で必要な分だけに絞られたAsrNBestWord）情報</returns>
        private static WordRecogNBest GetWord(List<AsrNBestWord> words, string text, int startWordIdx, int wordCount, List<WordRecogNBestWord>? keywords, int nbestIndex)
        {
            // Averages the confidence of the span's words, e.g. 0.9 and 0.7 give 0.8.
            // Confidence.Value throws on a word without a confidence, and Apply catches that.
            double totalConfidence = 0;
            string wordText = String.Empty;

            for (int i = 0; i < wordCount; i++)
            {
                var currentWord = words[startWordIdx + i].Text;
                totalConfidence += words[startWordIdx + i].Confidence.Value;
                // Word texts are joined with no separator, the same way FindText builds the text
                // it matches.
                wordText += currentWord;
            }
            // EndIndex is inclusive: a span starting at word 2 with three words ends at 4.
            return new WordRecogNBest()
            {
                KeyWords = keywords,
                Text = wordText,
                NbestIndex = nbestIndex,
                StartIndex = startWordIdx,
                EndIndex = startWordIdx + wordCount - 1,
                Confidence = totalConfidence / wordCount
            };
        }
    }

	// 文章内に複数個マッチがあるtargetTextをキーワードで置換するルール
	public static class MatchingMethod
	{
		/// <summary>
		/// 最短一致 
		/// </summary>
		public const string ShortestMatch = "ShortestMatch";
		/// <summary>
		/// 最長一致
		/// </summary>
		public const string LongestMatch = "LongestMatch";
	}

}
