/*
 * Post-processes recognition responses by spotting keywords. The constructor reads the JSON
 * settings and then the keyword file, both from the plugin directory, into one WordSpotParam and
 * one KeyWordMatcher. Apply handles only final responses, and only while a matcher is loaded: it
 * runs every non-empty candidate of each context through the matcher and merges the hits into that
 * context's WordSpots, dropping repeated keywords and tags over the limit. SetParam changes
 * settings at runtime. The matcher holds the same WordSpotParam object, so threshold and
 * matching-method changes apply to its next search without a reload.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Matcher;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.Param;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    public class WordSpot : IResultPlugin
    {
        /// <summary>
        /// SetParam用のコマンドを解釈するには以下の文字を定義する
        /// </summary>
        private const string KeywordFileNameCommand = "keyword_file_name";
        /// <summary>
        /// These strings equal the DataMember names of WordSpotParam, so the settings file and
        /// SetParam use the same keys, e.g. "same_tag_limit=3".
        /// </summary>
        private const string MatchingMethodCommand = "matching_method";
        private const string ConfidenceThCommand = "confidence_threshold";
        private const string SameTagLimitCommand = "same_tag_limit";
        /// <summary>
        /// キーワードマッチャー
        /// </summary>
        /// 
        private KeyWordMatcher KeyWordMatcher { get; set; }

        /// <summary>
        /// キーワードファイルの拡張子
        /// SetKeywordFileNameコマンド対応用
        /// 拡張子有無に対応できるように入れ替え可能なように用意しておく
        /// </summary>
        private string KeywordFileExtension { get; set; } = ".txt";

        private string SettingFileName = "WordSpotConfig.json";

        /// <summary>
        /// Every KeyWordMatcher built here gets this same object by reference. Writes to
        /// MatchingMethod and ConfidenceTh therefore reach the active matcher, while SameTagLimit
        /// is read only here in AddWordSpots.
        /// </summary>
        private WordSpotParam Params { get; set; } = new WordSpotParam();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WordSpot()
        {
            RDLogger.Debug("WordSpot Plugin Started.");
            // 状態の初期化
            Params = LoadSettings();
            // Settings must be loaded first because LoadKeyWords passes Params to the matcher. The
            // configured name is joined as written, without the extension that SetKeywordFileName
            // adds.
            var KeyWordFilePath = System.IO.Path.Join(IResultPlugin.PluginDir, Params.KeywordFileName);
            // If the file is missing or invalid, KeyWordMatcher stays null and Apply passes
            // responses through unchanged until a keyword_file_name command succeeds.
            KeyWordMatcher = LoadKeyWords(KeyWordFilePath);
        }

        /// <summary>
        /// プラグインの結果加工処理
        /// </summary>
        /// <param name="responseJson">応答結果</param>
        /// <returns>加工された応答結果</returns>
        public string Apply(string responseJson)
        {
            try
            {
                // Starts as the input, so a non-final response, or one arriving while no matcher
                // is loaded, is returned exactly as received rather than re-serialized.
                var returnJson = responseJson;
                //取得した言語モデルから条件にあったJsonに加工
                KaldiDraviriaResponse response = JsonIO.JsonToObject<KaldiDraviriaResponse>(responseJson);
                if (response.Status == "final")
                {
                    RDLogger.Debug("WordSpot Plugin Apply Start");
                    if(KeyWordMatcher!=null)
                    {
                        returnJson = ApplyFinal(response);
                    }
                    else
                    {
                        RDLogger.Debug("WordSpot Plugin KeyWord Not Loaded");
                    }
                    RDLogger.Debug("WordSpot Plugin Apply End");
                }

                return returnJson;
            }
            catch(Exception ex)
            {
                // Any exception, from deserializing through matching, returns the original
                // response unchanged.
                RDLogger.Error("WordSpot Plugin Exception Error Occurred");
                RDLogger.Error(ex.StackTrace);
                return responseJson;
            }
        }

		/// <summary>
		/// パラメータ設定
		/// </summary>
		/// <param name="command">設定コマンド(command=value形式)</param>
		/// <returns>true：成功 false:失敗</returns>
		public bool SetParam(string command)
        {
            try
            {
                var result = false;
                // Splitting only at the first '=' keeps later ones in the value, e.g.
                // "keyword_file_name=a=b" gives the name "a=b". Text without '=' gives one element
                // and returns false.
                string[]? commandSplit = command.Split('=', 2);

                if (commandSplit.Length == 2)
                {
                    if (string.IsNullOrEmpty(commandSplit[1]))
                    {
                        return false;
                    };
                    // An empty value has already returned false, and an unknown command name
                    // matches no case, so result stays false.
                    switch (commandSplit[0])
                    {
                        case KeywordFileNameCommand:
                            result = SetKeywordFileName(commandSplit[1]);
                            break;
                        case MatchingMethodCommand:
                            result = SetMatchingMethod(commandSplit[1]);
                            break;
                        case ConfidenceThCommand:
                            result = SetConfidenceTh(commandSplit[1]);
                            break;
                        case SameTagLimitCommand:
                            result = SetSameTagLimit(commandSplit[1]);
                            break;
                    }
                }

                return result;
            }
            catch(Exception ex)
            {
                // The setters let parse errors escape, e.g. Double.Parse on "abc" or UInt32.Parse
                // on "-1". Those end here as false, with the settings unchanged.
                RDLogger.Error(ex, "SetParam failed.");
                RDLogger.Error(ex.StackTrace.ToString());
                RDLogger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// キーワードファイル名設定
        /// </summary>
        /// <param name="param">キーワードファイル名</param>
        /// <returns>true：成功 false:失敗</returns>
        private bool SetKeywordFileName(string param)
        {
            // A name without an extension gets KeywordFileExtension, e.g. "shop" loads "shop.txt",
            // while "shop.csv" is used as written; Params keeps the name as given.
            var keywordFileName = System.IO.Path.HasExtension(param) ? param : param + KeywordFileExtension;

            // The file is loaded into a separate matcher first, so a failed load keeps the current
            // matcher working.
            var newKeyWordMatcher = LoadKeyWords(System.IO.Path.Join(IResultPlugin.PluginDir, keywordFileName));

            //読み込めなかったら失敗にして排出
            if (newKeyWordMatcher == null)
            {
                return false;
            }

            Params.KeywordFileName = param;
            // キーワードファイルを読みこむ
            KeyWordMatcher = newKeyWordMatcher;

            return true;
        }

        /// <summary>
        /// マッチング方法設定
        /// </summary>
        /// <param name="param">ShortestMatch/LongestMatch</param>
        /// <returns>True：成功 False：失敗</returns>
        private bool SetMatchingMethod(string param)
        {
            if (param == MatchingMethod.ShortestMatch)
            {
                // マッチング方法を設定する
                Params.MatchingMethod = param;
            }
            else if (param == MatchingMethod.LongestMatch)
            {
                // マッチング方法を設定する
                Params.MatchingMethod = param;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 信頼度閾値の設定
        /// </summary>
        /// <param name="param">0.0～1.0</param>
        /// <returns>True：成功 False：失敗</returns>
        private bool SetConfidenceTh(string param)
        {
            // Double.Parse follows the current culture, and text it cannot parse throws to the
            // caller.
            double confidenceTh = Double.Parse(param);
            // Both ends are inclusive: 0 keeps every word, while 1 keeps only words whose
            // confidence is at least 1.
            if (confidenceTh <= 1 && confidenceTh >= 0)
            {
                // 信頼度閾値を設定する
                Params.ConfidenceTh = confidenceTh;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// タグの出力数制限
        /// </summary>
        /// <param name="param">1～20</param>
        /// <returns>True：成功 False：失敗</returns>
        private bool SetSameTagLimit(string param)
        {
            // UInt32.Parse throws on negative or non-numeric text, and the exception reaches the
            // caller; 0 and 21 parse but are rejected below.
            uint sameTagLimit = UInt32.Parse(param);
            if (sameTagLimit <= 20 && sameTagLimit >= 1)
            {
                // タグの出力数制限を設定する
                Params.SameTagLimit = sameTagLimit;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Falls back to a default WordSpotParam when the file cannot be read or any value fails
        /// CheckSettings, so the constructor always receives a non-null object.
        /// </summary>
        private WordSpotParam LoadSettings()
        {
            try
            {
                var jsonData = JsonIO.ReadFromFile<WordSpotParam>(System.IO.Path.Join(IResultPlugin.PluginDir, SettingFileName));
                RDLogger.Debug("WordSpot" + ":" + SettingFileName);
                RDLogger.Debug("WordSpot KeywordFileName" + ":" + jsonData.KeywordFileName);
                RDLogger.Debug("WordSpot MatchingMethod" + "  :" + jsonData.MatchingMethod);
                RDLogger.Debug("WordSpot ConfidenceTh" + "   :" + jsonData.ConfidenceTh.ToString());
                RDLogger.Debug("WordSpot SameTagLimit" + "   :" + jsonData.SameTagLimit.ToString());

                // CheckSettings validates by calling the setters, which write into the current
                // Params. Those writes are discarded because the constructor replaces Params with
                // the object returned here. One invalid value discards the whole file, including a
                // valid keyword file name.
                if (!CheckSettings(jsonData))
                {
                    return new WordSpotParam();
                }

                return jsonData;
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, SettingFileName + " load failed.");
                RDLogger.Error(ex.StackTrace.ToString());
                RDLogger.Error(ex.Message);
                return new WordSpotParam();
            }
        }

        /// <summary>
        /// Reuses the SetParam setters on the values converted back to strings. A null threshold or
        /// limit becomes an empty string, which makes the parse throw, so LoadSettings takes its
        /// catch path; a null matching method simply fails.
        /// </summary>
        private bool CheckSettings(WordSpotParam WordSpotParam)
        {
            if (!SetMatchingMethod(WordSpotParam.MatchingMethod))
            {
                RDLogger.Info("WordSpot MatchingMethod is must 0 or 1 : " + WordSpotParam.MatchingMethod);
                return false;
            }

            if (!SetConfidenceTh(WordSpotParam.ConfidenceTh.ToString()))
            {
                RDLogger.Info("WordSpot ConfidenceTh is must 0.0~1.0 : " + WordSpotParam.ConfidenceTh.ToString());
                return false;
            }

            if (!SetSameTagLimit(WordSpotParam.SameTagLimit.ToString()))
            {
                RDLogger.Info("WordSpot ConfidenceTh is must 1~20 : " + WordSpotParam.SameTagLimit.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// キーワードファイルを読み込む
        /// </summary>
        /// <param name="filePath">キーワードファイルのパス</param>
        /// <returns>キーワードマッチャー</returns>
        private KeyWordMatcher LoadKeyWords(string filePath)
        {
            try
            {
                // Every line of the file goes to the matcher. A line with an invalid regular
                // expression makes the constructor throw, so one bad line fails the whole file and
                // null is returned.
                return new KeyWordMatcher(File.ReadAllLines(filePath).ToList(), Params);
            }
            catch(Exception ex)
            {
                RDLogger.Error(ex, filePath + " load failed.");
                RDLogger.Error(ex.StackTrace.ToString());
                RDLogger.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Mutates the response in place: each context's WordSpots gathers hits from all of its
        /// candidates, and the whole response is then serialized again.
        /// </summary>
        private string ApplyFinal(KaldiDraviriaResponse response)
        {
            foreach(var context in response.Contexts)
            {
                // NBest毎のループ 
                int NbestIndex = 0;
                foreach (var nbest in context.NBest)
                {
                    if (!string.IsNullOrEmpty(nbest.Text))
                    {
                        // キーワードマッチング
                        var findwords = KeyWordMatcher.Find(nbest.Text, nbest.Words, NbestIndex);

                        if (findwords.Count > 0)
                        {
                            // Passing the accumulated list back in lets AddWordSpots drop keywords
                            // already found in an earlier candidate of the same context.
                            context.WordSpots = AddWordSpots(context.WordSpots, findwords);
                        }

                        // Only candidates with text are counted, e.g. candidates "", "a", "b" give
                        // "a" index 0 and "b" index 1.
                        NbestIndex++;
                    }
                }
            }

            return JsonIO.ObjectToJson(response);
        }

        /// <summary>
        /// 認識結果を生成する
        /// ・WordSpot結果を結果にリスナー毎に蓄積する
        /// ・Paramの設定に従う
        /// </summary>
        /// <param name="src">キーワード</param>
        /// <param name="words">キーワードテキスト</param>
        /// <returns>認識結果</returns>
        private List<WordRecogNBest> AddWordSpots(List<WordRecogNBest>? src, List<WordRecogNBest> words)
        {
            // These lists are seeded from the spots already in src, so the duplicate and tag
            // checks span every call made for one context.
            var existingKeywords = new List<WordRecogNBestWord>();
            var keywordList = new List<(string Word, string Output)>();
            var keywordDomainList = new List<string>();
            if(src != null)
            {
                foreach (var keyword in src)
                {
                    existingKeywords.AddRange(keyword.KeyWords);
                }
                keywordList.AddRange(existingKeywords.Select(x => (x.Word, x.Output)).ToList());
                keywordDomainList.AddRange(existingKeywords.Select(x => x.Domain).ToList());
            }
            else
            {
                src = new List<WordRecogNBest>();
            }

            // spot wordを結果に付与する
            foreach (var word in words)
            {
                if (word.KeyWords != null)
                {
                    var addSpotWords = new List<WordRecogNBestWord>();
                    foreach (var spotword in word.KeyWords)
                    {
                        // 同じ出力は加えない
                        if (!keywordList.Contains((spotword.Word, spotword.Output)))
                        {
                            // フィルタ対象の場合は加えない
                            if (Params.SameTagLimit != null && keywordDomainList.Count(x => x == spotword.Domain) >= Params.SameTagLimit) { continue; }

                            // Word and tag are recorded at once, so later hits in the same call
                            // count against them; a null SameTagLimit disables the tag check.
                            // Example with limit 1: hits A then B, both tagged "place", keep only
                            // A.
                            addSpotWords.Add(spotword);
                            // Word holds the keyword pattern from the file; the same pattern found
                            // again with the same output is dropped, while lines sharing a pattern
                            // keep their own outputs.
                            keywordList.Add((spotword.Word, spotword.Output));
                            keywordDomainList.Add(spotword.Domain);
                        }
                    }

                    // 文章の2回目以降はスキップ
                    if (addSpotWords.Count > 0)
                    {
                        // The hit's KeyWords are replaced by the filtered list, and a hit whose
                        // keywords were all filtered out is not added.
                        word.KeyWords = addSpotWords;
                        src.Add(word);
                    }
                }
            }

            return src;
        }
    }
}
