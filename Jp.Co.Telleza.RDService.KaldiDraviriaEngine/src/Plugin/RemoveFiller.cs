/*
 * Turns each recognition result JSON into a response object and handles it by status. For a
 * "final" result, it drops filler words, rebuilds the texts, and appends the first context's text
 * to a per-channel buffer that persists across calls. For a "complete" result, it replaces the
 * first context's text with that buffer and then empties it, so a channel's finals must arrive
 * before its complete. Any exception returns the input JSON unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    /// <summary>
    /// iリザルトプラグインインターフェースを実装
    /// </summary>
    public class RemoveFiller : IResultPlugin
    {
        /// <summary>フィラー品詞</summary>
        static string FillerPos { get; } = "感動詞-フィラー";

        /// <summary>エンジン出力結果のテキスト情報</summary>
        Dictionary<int, string> Text { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RemoveFiller()
        {
            // 認識画面１行目
            Text[0] = string.Empty;

            // 認識画面２行目
            Text[1] = string.Empty;
        }

        /// <summary>
        /// プラグインの起動パラメータ取得
        /// </summary>
        ///
        /// <param name="command">起動パラメータの文字列</param>
        ///
        /// <returns>取得結果</returns>
        public bool SetParam(string command)
        {
            // Never reads the command and always reports false.
            return false;
        }

        /// <summary>
        /// 認識結果文字列を受け取り、プラグイン処理しその結果を返す
        /// </summary>
        /// 
        /// <param name="json">認識結果文字列</param>
        /// 
        /// <returns>プラグイン後の認識結果文字列</returns>
        public string Apply(string json)
        {
            // Parse errors, a null Ch or an empty Contexts list all throw here and fall through to
            // returning the original string.
            try
            {
                // オブジェクトに変換
                KaldiDraviriaResponse response = JsonIO.JsonToObject<KaldiDraviriaResponse>(json);

                // Statuses other than "final" and "complete" are re-serialized without changes.
                if (response.Status == "final")
                {
                    // The overload edits the same object in place and returns it.
                    response = Apply(response);

                    // 値の格納
                    Text[response.Ch.Value] += response.Contexts[0].Text;
                }
                else if (response.Status == "complete")
                {
                    // リザルトデータの入替
                    response.Contexts[0].Text = Text[response.Ch.Value];

                    // リザルトデータの初期化
                    Text[response.Ch.Value] = string.Empty;
                }

                // Jsonに変換して返す
                return JsonIO.ObjectToJson(response);
            }
            catch
            {
                return json;
            }
        }

        /// <summary>
        /// 音声認識結果JSONを受け取り、プラグイン処理しその結果を返す
        /// </summary>
        /// 
        /// <param name="response">音声認識結果JSON</param>
        /// 
        /// <returns>プラグイン後の認識結果JSON</returns>
        private KaldiDraviriaResponse Apply(KaldiDraviriaResponse response)
        {
            foreach (var context in response.Contexts)
            {
                foreach (var nbest in context.NBest)
                {
                    // フィラー品詞のデータを削除
                    nbest.Words.RemoveAll((item) => item.Pos.Contains(FillerPos));

                    // テキストの初期化
                    nbest.Text = string.Empty;

                    // テキストの修正
                    foreach (var word in nbest.Words)
                    {
                        // Words are joined with no separator: if "えー" is a filler before "今日",
                        // only "今日" remains.
                        nbest.Text += word.Text;
                    }
                }

                // contextメンバのテキスト変更
                if (0 < context.NBest.Count)
                {
                    // Only the top-ranked NBest decides the context text.
                    context.Text = context.NBest[0].Text;
                }
                else
                {
                    // The context keeps its parsed text in this case.
                    RDLogger.Warn("{0}: The number of NBest is 0.", RDLogger.CallerInfo());
                }
            }

            return response;
        }
    }
}
