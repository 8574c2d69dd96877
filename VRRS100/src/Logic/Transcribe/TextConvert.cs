/*
 * Normalizes recognized speech text for phrase matching in up to three independent steps, each
 * returning a new string. CutPunctuation drops sentence punctuation, ConvertUnificationWords
 * unifies case, width and kana by the chosen level, and ConvertKatakana rebuilds the text from
 * per-word readings given by the morphological analyzer. The analyzer is created once per instance
 * in the constructor and released in the finalizer. Every step logs a warning on failure and
 * returns the input unchanged.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using MeCab;

namespace VRRS100.Logic.Transcribe
{
    /// <summary>
    /// 音声認識テキスト対応クラス
    /// </summary>
    public class TextConvert
    {
        /// <summary>文字種統一指定タイプ</summary>
        public enum TypeWordMatchType : long
        {
            /// <summary>無</summary>
            None = 1,
            /// <summary>小文字統一</summary>
            Lower = 2,
            /// <summary>小文字統一 | 全角統一</summary>
            Lower_Wide = 3,
            /// <summary>小文字統一 | 全角統一 | 片仮名統一</summary>
            Lower_Wide_Katakana = 4
        }

        /// <summary>形態素解析インスタンス</summary>
        MeCabTagger _tagger;

        /// <summary>オブジェクトロック用</summary>
        static object _lockObject = new object();

        /// <summary>変換用正規表現</summary>
        private static Regex _regex = new Regex($"[０-９Ａ-Ｚａ-ｚ！”＃＄％＆’（）＝～｜‘｛＋＊｝＜＞？＿－＾￥＠「；：」、。・]+");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TextConvert()
        {
            // If creation fails, _tagger stays null and ConvertKatakana skips analysis, so other
            // methods still work.
            try
            {
                // The static lock serializes analyzer creation across all instances.
                lock (_lockObject)
                {
                    _tagger = MeCabTagger.Create();
                }
            }
            catch
            {
                _tagger = null;
                Sys.Log.WriteLog($"形態素解析インスタンス初期化失敗。", Sys.Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~TextConvert()
        {
            try
            {
                // The null check covers a constructor that failed to create the analyzer.
                _tagger?.Dispose();
            }
            catch
            {
                Sys.Log.WriteLog($"形態素解析インスタンス解放失敗。", Sys.Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// 句読点除去
        /// </summary>
        /// <param name="words">音声認テキスト</param>
        /// <returns>句読点除去テキスト</returns>
        public string CutPunctuation(string words)
        {
            // Null input yields an empty string, never null.
            if (words == null) return string.Empty;
            try
            {
                // Only the ideographic comma and full stop are removed; other punctuation is kept.
                return words.Replace("、", "").Replace("。", "");
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog($@"句読点除去失敗。データ：{words}。{ex.Message}", Sys.Log.TypeNLog.Warn);
                return words;
            }
        }

        /// <summary>
        /// 文字種統一
        /// </summary>
        /// <param name="words">音声認テキスト</param>
        /// <param name="type">変換対象設定</param>
        /// <returns>文字種統一テキスト</returns>
        public string ConvertUnificationWords(string words, TypeWordMatchType type)
        {
            if (words == null) return string.Empty;
            try
            {
                // Each level builds on the one before it: lower case, then full width, then
                // katakana.
                switch (type)
                {
                    case TypeWordMatchType.Lower_Wide_Katakana:
                        // Full width is applied to everything, and then _regex narrows the runs of
                        // full-width digits, letters and symbols back. For example, "ABｶﾅ" becomes
                        // "abｶﾅ", then "ａｂカナ", and finally "abカナ". The net effect is that only the
                        // kana end up wide.
                        string value = Microsoft.VisualBasic.Strings.StrConv(words.ToLower(), Microsoft.VisualBasic.VbStrConv.Wide | Microsoft.VisualBasic.VbStrConv.Katakana, 0);
                        return _regex.Replace(value, new MatchEvaluator(RegexReplacer));
                    case TypeWordMatchType.Lower_Wide:
                        // Unlike the katakana level, the widened letters and digits here stay full
                        // width.
                        return Microsoft.VisualBasic.Strings.StrConv(words.ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
                    case TypeWordMatchType.Lower:
                        return words.ToLower();
                    // None, and any value outside the enum, returns the text unchanged.
                    default:
                        return words;
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog($@"文字種統一失敗。データ：{words}。{ex.Message}", Sys.Log.TypeNLog.Warn);
                return words;
            }
        }

        /// <summary>
        /// 正規表現用置換処理
        /// </summary>
        /// <param name="m">マッチ情報</param>
        /// <returns>置換情報</returns>
        private string RegexReplacer(Match m)
        {
            // Called once for each run matched by _regex and narrows that run only.
            return Microsoft.VisualBasic.Strings.StrConv(m.Value, Microsoft.VisualBasic.VbStrConv.Narrow, 0);
        }

        /// <summary>
        /// 単語のカタカナ化
        /// </summary>
        /// <param name="words">音声認テキスト</param>
        /// <returns>カタカナ化テキスト</returns>
        public string ConvertKatakana(string words)
        {
            StringBuilder curWords = new StringBuilder();
            if (words != null && _tagger != null)
            {
                try
                {
                    string part;
                    string[] kanas;

                    // Only nodes whose CharType is above zero are read. For each, the ninth
                    // comma-separated feature field is appended as the word's katakana form.
                    foreach (var p in _tagger.ParseToNodes(words))
                    {
                        if (p.CharType > 0)
                        {
                            kanas = p.Feature.Split(',');
                            // Nodes with fewer than nine fields add nothing, so those words are
                            // dropped from the output.
                            if (kanas.Length > 8)
                            {
                                part = kanas[8];
                                curWords.Append(part);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Sys.Log.WriteLog($@"片仮名変換失敗。データ：{words}。{ex.Message}", Sys.Log.TypeNLog.Warn);
                    // Any partial output is discarded and the original text is returned.
                    return words;
                }
            }
            return _tagger == null ? (words ?? string.Empty) : curWords.ToString();
        }

    }
}
