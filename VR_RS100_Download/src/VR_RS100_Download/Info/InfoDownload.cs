/*
 * Keeps the last-download record in memory and moves it to and from a JSON file. The constructor
 * starts with an empty record (date "", both numbers 0). GetJsonDownload fills the record from the
 * file; on any failure it resets the record to those same empty values and logs a warning.
 * SetJsonDownload writes a given record over the file and logs write failures at Error. It does
 * not change Data, so the in-memory record and the file are updated separately.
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
    public class InfoDownload
    {
        #region メンバー変数
        /// <summary>
        /// ダウンロード情報
        /// </summary>
        private JsonDownload _rs100Download;
        #endregion

        #region プロパティ
        /// <summary>
        /// ダウンロード情報
        /// </summary>
        public JsonDownload Data
        {
            get { return _rs100Download; }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InfoDownload()
        {
            // These are the same values GetJsonDownload restores after a failed read; an empty
            // DownloadCompleteDate means no download has been recorded.
            _rs100Download = new JsonDownload();
            _rs100Download.DownloadCompleteDate = "";
            _rs100Download.CooperationUsage = VR_RS100_Download.CALTEVEX_COOPERATION_NONE;
            _rs100Download.MainDeviceType = VR_RS100_Download.MAIN_DEVICE_TYPE_NONE;
        }
        #endregion

        #region メンバー関数
        /// <summary>
        /// ダウンロード情報取得
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns></returns>
        public bool GetJsonDownload(string path)
        {
            bool result = true;
            try
            {
                // Unlike InfoConfig, there is no File.Exists check here. A missing file raises an
                // exception, which is caught below and becomes a Warn log and false.
                string text;
                Function fun = new Function();
                //ファイル読込
                using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
                {
                    text = sr.ReadToEnd();
                }
                //デシリアライズ（JsonからC#のクラスへ）
                if (fun.JsonConvertDeserialize<JsonDownload>(text, ref _rs100Download) == false)
                {
                    // Read problems are logged at Warn rather than Error, since the caller falls
                    // back to the empty record.
                    Log.WriteLog("ダウンロード情報取得失敗。データ異常。", Log.TypeNLog.Warn);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("ダウンロード情報取得失敗。{0}", ex.Message), Log.TypeNLog.Warn);
                result = false;
            }
            //異常時はクリア
            if (result == false)
            {
                // Restores the constructor's empty values, so a failed read looks to callers the
                // same as a first run with no recorded download.
                _rs100Download.DownloadCompleteDate = "";           //新規の場合は、""
                _rs100Download.CooperationUsage = VR_RS100_Download.CALTEVEX_COOPERATION_NONE;                //携帯連携
                _rs100Download.MainDeviceType = VR_RS100_Download.MAIN_DEVICE_TYPE_NONE;                  //機器の種類
            }
            return result;
        }

        /// <summary>
        /// ダウンロード情報上書き
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="download">ダウンロード情報</param>
        /// <returns></returns>
        public bool SetJsonDownload(string path, JsonDownload download)
        {
            bool result = true;
            try
            {
                // The JSON text is built before the file is opened, so a serialization exception
                // is caught before the existing file is touched.
                Function fun = new Function();
                //シリアライズ（C#のクラスからJsonへ）
                string text = fun.JsonConvertSerialize(download, true);
                //ファイル書込
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
                {
                    // The writer is opened with append = false, so the file is created or fully
                    // overwritten. Encoding.UTF8 writes a byte-order mark, which the StreamReader
                    // in GetJsonDownload recognizes and skips.
                    sw.Write(text);
                }
            }
            catch (Exception ex)
            {
                // Write failures return false and leave Data unchanged.
                Log.WriteLog(string.Format("ダウンロード情報更新失敗。{0}", ex.Message), Log.TypeNLog.Error);
                result = false;
            }
            return result;
        }
        #endregion
    }
}
