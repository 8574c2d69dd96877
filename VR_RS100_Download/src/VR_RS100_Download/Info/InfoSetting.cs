/*
 * Loads the registered-settings file once, in the constructor, and exposes it as Data with a
 * Result flag. It follows the same steps as InfoConfig: an existence check, a UTF-8 read, then
 * deserialization through Function. It runs no content check afterwards, so Result only says
 * whether the file was found and parsed. Errors are logged and never thrown to the caller.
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
    public class InfoSetting
    {
        #region メンバー変数
        /// <summary>
        /// 登録値情報
        /// </summary>
        private readonly JsonSetting _rs100Setting;
        #endregion

        #region プロパティ
        /// <summary>
        /// 登録値情報
        /// </summary>
        public JsonSetting Data
        {
            get { return _rs100Setting; }
        }

        /// <summary>
        /// The constructor sets this from GetSetting. Nothing in this class checks field values, so
        /// a parsed file with empty values still yields true.
        /// </summary>
        public bool Result { get; private set; } = true;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">設定ファイルパス</param>
        public InfoSetting(string path)
        {
            // Created first so that Data is not null when the file is missing. The readonly field
            // can be passed by ref only because this runs in the constructor.
            _rs100Setting = new JsonSetting();
            //登録値情報取得
            bool ret = GetSetting(path, ref _rs100Setting);
            // Unlike InfoConfig, no check step follows the load.
            Result = ret;
        }
        #endregion

        #region メンバー関数
        /// <summary>
        /// 登録値情報取得
        /// </summary>
        /// <param name="path">設定ファイルパス</param>
        /// <param name="setting">登録値情報</param>
        /// <returns>処理結果（true=正常、false=異常）</returns>
        private bool GetSetting(string path, ref JsonSetting setting)
        {
            bool result = true;
            try
            {
                string text;
                Function fun = new Function();
                // A missing file gets its own Error log line instead of an exception from
                // StreamReader.
                if (File.Exists(path) == true)
                {
                    //登録値情報（JSON形式）読込
                    using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
                    {
                        text = sr.ReadToEnd();
                    }
                    //デシリアライズ（JsonからC#のクラスへ）
                    if (fun.JsonConvertDeserialize<JsonSetting>(text, ref setting) == false)
                    {
                        Log.WriteLog("登録値情報取得失敗。データ異常。", Log.TypeNLog.Error);
                        result = false;
                    }
                }
                else
                {
                    Log.WriteLog("登録値情報取得失敗。ファイルなし。", Log.TypeNLog.Error);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening, reading or converting the file is logged with its
                // message and becomes false.
                Log.WriteLog(string.Format("登録値情報取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
                result = false;
            }
            return result;
        }
        #endregion
    }
}
