/*
 * Loads the configuration file once, in the constructor, and exposes it through Data and a Result
 * flag. The constructor reads the file as UTF-8 and deserializes it through Function into the
 * JsonConfig field. It then runs a check that only requires VoicePath to be non-empty, and skips
 * that check if loading failed. Every failure is logged and turned into Result = false rather than
 * an exception, so callers must test Result before relying on Data.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using VR_RS100_Download.Json;
using VR_RS100_Download.Sys;
using VRRS100.Logic.Sys;

namespace VR_RS100_Download.Info
{
    public class InfoConfig
    {
        #region メンバー変数
        /// <summary>
        /// config情報
        /// </summary>
        private readonly JsonConfig _rs100Config;
        #endregion

        #region プロパティ
        /// <summary>
        /// config情報
        /// </summary>
        public JsonConfig Data
        {
            get { return _rs100Config; }
        }

        /// <summary>
        /// The constructor always overwrites this. False means the file was missing, unreadable or
        /// unparsable, or had an empty VoicePath.
        /// </summary>
        public bool Result { get; private set; } = true;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">設定ファイルパス</param>
        public InfoConfig(string path)
        {
            // Created before loading so that Data is not null when the file is missing. The
            // readonly field can be passed by ref only because this code runs in the constructor.
            _rs100Config = new JsonConfig();
            //config情報取得
            bool ret = GetConfig(path, ref _rs100Config);
            //チェック
            if (ret) ret = CheckConfig(ref _rs100Config);
            Result = ret;
        }
        #endregion

        #region メンバー関数
        /// <summary>
        /// config情報取得
        /// </summary>
        /// <param name="path">設定ファイルパス</param>
        /// <param name="config">config情報</param>
        /// <returns>処理結果（true=正常、false=異常）</returns>
        private bool GetConfig(string path, ref JsonConfig config)
        {
            bool result = true;
            try
            {
                string text;
                Function fun = new Function();
                // A missing file gets its own log message instead of letting StreamReader throw.
                if (File.Exists(path) == true)
                {
                    //config情報（JSON形式）読込
                    using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
                    {
                        text = sr.ReadToEnd();
                    }
                    //デシリアライズ（JsonからC#のクラスへ）
                    if (fun.JsonConvertDeserialize<JsonConfig>(text, ref config) == false)
                    {
                        Log.WriteLog("config情報取得失敗。データ異常。", Log.TypeNLog.Error);
                        result = false;
                    }
                }
                else
                {
                    Log.WriteLog("config情報取得失敗。ファイルなし。", Log.TypeNLog.Error);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening, reading or converting the file is logged with its
                // message and becomes false instead of propagating to the constructor.
                Log.WriteLog(string.Format("config情報取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// config情報チェック
        /// </summary>
        /// <param name="config">config情報</param>
        /// <returns>処理結果（true=正常、false=異常）</returns>
        private bool CheckConfig(ref JsonConfig config)
        {
            bool result = true;
            // Both null and "" fail. A whitespace-only path such as " " has length 1 and passes.
            if (config.VoicePath == null || config.VoicePath.Length == 0)
            {
                result = false;
            }

            return result;
        }
        #endregion
    }
}
