/*
 * The download program's common helpers: JSON conversion for the config, settings and download
 * info files, and the alarm notifications handed to the VR-RS100 service through the shared
 * memory (one code at a time; the service clears the slot once it has read it).
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using VRRS100.Logic.Server;
using VRRS100.Logic.Sys;

namespace VR_RS100_Download.Sys
{
    /// <summary>
    /// クラス：Function（共通関数）
    /// </summary>
    public class Function
    {
        // 通知スロットが空くまでの待ち時間(ミリ秒)
        private const int TIME_NOTIFICATION_WAIT = 3000;
        private const int TIME_NOTIFICATION_POLL = 100;

        /// <summary>
        /// ClassをJson文字列化
        /// </summary>
        /// <param name="source">Json化したいクラス</param>
        /// <param name="Indented">読みやすくするか</param>
        /// <returns>Json文字列</returns>
        public string JsonConvertSerialize(object source, bool Indented)
        {
            string jsonString = null;

            if (source != null)
            {
                try
                {
                    jsonString = JsonConvert.SerializeObject(source, Indented ? Formatting.Indented : Formatting.None);
                }
                catch (Exception ex)
                {
                    Log.WriteLog(string.Format("Json文字列化失敗。{0}", ex.Message), Log.TypeNLog.Error);
                    return null;
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Json文字列をClassにシリアル化
        /// </summary>
        /// <param name="source">Json文字列</param>
        /// <param name="data">シリアル化するクラス</param>
        /// <returns>成功、失敗</returns>
        public bool JsonConvertDeserialize<T>(string source, ref T data)
        {
            if (source != null)
            {
                try
                {
                    data = JsonConvert.DeserializeObject<T>(source);
                }
                catch (Exception e)
                {
                    Log.WriteLog(string.Format("Jsonシリアル化失敗。{0}", e.Message), Log.TypeNLog.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 連携先への情報通知（共有メモリ経由でサービスへ機器警報コードを渡す）
        /// </summary>
        /// <param name="memoryMap">共有メモリ</param>
        /// <param name="code">機器警報通知コード</param>
        /// <returns>成否</returns>
        public bool AlarmNotifications(MemoryMap memoryMap, uint code)
        {
            if (memoryMap == null) { return false; }

            // 前の通知がサービスに読まれるまで待つ
            for (int wait = 0; wait < TIME_NOTIFICATION_WAIT && memoryMap.CheckNotificationRQ(); wait += TIME_NOTIFICATION_POLL)
            {
                Thread.Sleep(TIME_NOTIFICATION_POLL);
            }

            Log.WriteLog(string.Format("機器警報通知: 0x{0:X8}", code), Log.TypeNLog.Info);
            return memoryMap.WriteNotification(code);
        }
    }
}
