/*
 * Loads the server's settings from the SQLite database into the shared _rs100Settings object and
 * saves edited system settings back. The system and speech-recognition loaders start from defaults
 * deserialized from the embedded settings resource, overlay the database values, and swap the
 * finished object into _rs100Settings under a lock, and only when every query succeeded. The
 * security loader builds its object from scratch out of the security rows and the user table. The
 * system loader also writes the settings file for the download module and notifies it, and the
 * speech loader refreshes the active transcription model and the search word-replace data.
 * SetSystemSettings writes each settings section in a fixed order and stops at the first failing
 * write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;

namespace VRRS100.Info
{
    public partial class InfoSetting
    {
        #region 設定値読込み(システム設定テーブル)
        /// <summary>
        /// 設定値読込み
        /// </summary>
        /// <param name="sqlite"></param>
        /// <returns></returns>
        public SQLiteDB.TypeSqliteErrorCode GetSystemSettings(SQLiteDB sqlite)
        {
            //戻り値
            SQLiteDB.TypeSqliteErrorCode sqlRet = SQLiteDB.TypeSqliteErrorCode.Success;

            //データベース格納先
            List<TableSettings> tableSettings = new List<TableSettings>();

            //検索結果表示項目取得用
            List<SettingDisplayItem> dispSettings = new List<SettingDisplayItem>();
            // Helper used only to load and deserialize the embedded settings resource, which
            // supplies the default values.
            Function cFunc = new Function();

            //設定値レスポンス
            SettingVRRS100 rsSettings = null;

            //リソースファイルから取得
            cFunc.JsonConvertDeserialize<SettingVRRS100>(cFunc.LoadResourceFile(RESOURCE_FILE_SETTINGS, System.Text.Encoding.UTF8), ref rsSettings);
            // Every field that no database row overrides keeps its value from the resource. This
            // also covers keys absent from the table. The fixed-index writes below assume the
            // resource already fills the CallReason array (five slots) and the EndPoint array (two
            // slots).
            SettingSystemSettings settings = rsSettings.SystemSettings;

            //設定値取得
            sqlRet = sqlite.SelectSetting(ref tableSettings);
            // When the settings query fails, no key is applied and the later steps are skipped.
            // The download-module file is still written.
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                //取得項目編集
                for (int i = 0; i < tableSettings.Count; i++)
                {
                    // Rows are dispatched first by section and then by key name. A row whose
                    // section or key matches no case is ignored. If the table holds the same
                    // section and key twice, the later row overwrites the earlier one.
                    switch (tableSettings[i].section)
                    {
                        case SETTING_SECTION_RECORD:
                            switch (tableSettings[i].keyName)
                            {
                                // This key is matched by a literal string, while the other record
                                // keys are matched by constants. Renaming the stored key means
                                // editing this literal.
                                case "RecordingMethod":
                                    // long.Parse throws on an empty, non-numeric or out-of-range
                                    // value. Nothing here catches it, so one bad numeric row
                                    // aborts the whole load and leaves _rs100Settings unchanged.
                                    settings.Record.RecordingMethod = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_FILE_FORMAT:
                                    settings.Record.FileFormat = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_STORAGE_CAPACITY:
                                    settings.Record.StorageCapacity = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_RECTIME_MIN:
                                    // The minimum and maximum recording times are separate rows,
                                    // and nothing here checks that the minimum is at most the
                                    // maximum.
                                    settings.Record.RecTime.Min = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_RECTIME_MAX:
                                    settings.Record.RecTime.Max = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TIME_SHIFT:
                                    settings.Record.TimeShift = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_REC_END_DETECT_TIME:
                                    settings.Record.RecEndDetectTime = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TAIL_CUT:
                                    settings.Record.TailCut = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_RECORD_IN_PLAYING:
                                    settings.Record.RecordInPlaying = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SEND_DELAY:
                                    settings.Record.TextSendDelay = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SPLIT:
                                    settings.Record.TextSplit = long.Parse(tableSettings[i].keyValue);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case SETTING_SECTION_SYSTEM:
                            switch (tableSettings[i].keyName)
                            {
                                case SETTING_KEY_NAME_TERMINAL_NUMBER:
                                    // The terminal number is kept as text, so leading zeros in the
                                    // stored value survive.
                                    settings.System.Terminal.Number = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_TERMINAL_NAME:
                                    settings.System.Terminal.Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_STORAGE_CAPACITY:
                                    settings.System.CaltevexStorageCapacity = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_FILE_SAVE_PERIOD_USAGE:
                                    settings.System.FileSavePeriod.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TAIL_SAVE_PERIOD_PERIOD:
                                    settings.System.FileSavePeriod.Period = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_COMMUNICATION_LOG_USAGE:
                                    settings.System.CommunicationLog = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_REC_KEEP_TIME:
                                    settings.System.RecWatch.RecKeepTime = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_REC_STOP_TIME:
                                    settings.System.RecWatch.RecStopTime = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // The five call-reason keys map to fixed slots 0 through 4. Each
                                // slot's Id is set to its index, so a slot whose key never appears
                                // keeps the resource's Id and name.
                                case SETTING_KEY_NAME_CALL_REASON_A:
                                    settings.System.CallReason[0].Id = 0;
                                    settings.System.CallReason[0].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALL_REASON_B:
                                    settings.System.CallReason[1].Id = 1;
                                    settings.System.CallReason[1].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALL_REASON_C:
                                    settings.System.CallReason[2].Id = 2;
                                    settings.System.CallReason[2].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALL_REASON_D:
                                    settings.System.CallReason[3].Id = 3;
                                    settings.System.CallReason[3].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALL_REASON_E:
                                    settings.System.CallReason[4].Id = 4;
                                    settings.System.CallReason[4].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALL_CENTER_FUNCTION:
                                    settings.System.CallCenterFunction = long.Parse(tableSettings[i].keyValue);
                                    break;
                            }
                            break;
                        case SETTING_SECTION_NETWORK:
                            switch (tableSettings[i].keyName)
                            {
                                case SETTING_KEY_NAME_ALARM_WATCH_USAGE:
                                    settings.Network.AralmWatch.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_ALARM_WATCH_PORT:
                                    settings.Network.AralmWatch.Port = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_DATA_TRANSFER_USAGE:
                                    settings.Network.DataTransfer.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_DATA_TRANSFER_PORT:
                                    settings.Network.DataTransfer.Port = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_EXTERNAL_COOPERATION_USAGE:
                                    settings.Network.ExternalCooperation.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // Both API keys are copied as the raw stored strings. Either one
                                // can be replaced independently.
                                case SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_PRIMARY:
                                    settings.Network.ExternalCooperation.ApiKey.Primary = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_SECONDARY:
                                    settings.Network.ExternalCooperation.ApiKey.Secondary = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_EXTERNAL_COOPERATION_REC_LIMIT_TIME:
                                    settings.Network.ExternalCooperation.RecLimitTime = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_EXTENSION_NUMBER:
                                    settings.Network.ExtensionNumber = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_EXTENSION_NAME:
                                    settings.Network.ExtensionName = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_USAGE:
                                    settings.Network.NTTcooperation.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // A stored value of 0 means no start date is set.
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_START_DATE:
                                    settings.Network.NTTcooperation.StartDate = long.Parse(tableSettings[i].keyValue);
                                    // The fallback is the current local date written as yyyyMMdd
                                    // and parsed into an eight-digit number. It lives only in
                                    // memory, because nothing in this method writes it back to the
                                    // table.
                                    if (settings.Network.NTTcooperation.StartDate == 0)
                                    {
                                        // 運用開始年月日が未設定の場合、日付を設定する
                                        settings.Network.NTTcooperation.StartDate = long.Parse(DateTime.Now.ToString("yyyyMMdd"));
                                    }
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_IPADDRESS:
                                    settings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PORT:
                                    settings.Network.NTTcooperation.BusinessPhoneCooperation.Port = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_USERNAME:
                                    settings.Network.NTTcooperation.BusinessPhoneCooperation.UserName = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PASSWORD:
                                    settings.Network.NTTcooperation.BusinessPhoneCooperation.Password = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_ENDPOINT_KIND:
                                    settings.Network.NTTcooperation.CloudCooperation.EndpointKind = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // Two cloud endpoint slots exist. Suffix _0 keys fill EndPoint[0]
                                // and suffix _1 keys fill EndPoint[1], each with a name, two API
                                // strings, client and OEM ids and a folder path.
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].AuthenticationApi = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].FileforceApi = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].ClientId = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].OemId = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_0:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[0].Path = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].Name = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].AuthenticationApi = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].FileforceApi = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].ClientId = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].OemId = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_1:
                                    settings.Network.NTTcooperation.CloudCooperation.EndPoint[1].Path = tableSettings[i].keyValue;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case SETTING_SECTION_SPEECH_RECOGNITION:
                            switch (tableSettings[i].keyName)
                            {
                                // The speech-recognition options are numeric flags. TextDisplay
                                // and TextSaving keep separate filler and punctuation switches, so
                                // the shown text and the saved text can be formatted differently.
                                case SETTING_KEY_NAME_SPEECH_RECOGNITION_MODE:
                                    settings.SpeechRecognition.SpeechRecognitionMode.Mode = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_ARABIC_NUMERAL_CONVERSION:
                                    settings.SpeechRecognition.SpeechRecognitionMode.ArabicNumeralConversion = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_ARABIC_NUMERAL_MASKING:
                                    settings.SpeechRecognition.SpeechRecognitionMode.ArabicNumeralMasking = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_PERSONAL_NAME_KATAKANA_CONVERSION:
                                    settings.SpeechRecognition.SpeechRecognitionMode.PersonalNameKatakanaConversion = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_DISPLAY_RENAME_FILLER:
                                    settings.SpeechRecognition.TextDisplay.RemoveFiller = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_DISPLAY_ADD_PUNCTUATION:
                                    settings.SpeechRecognition.TextDisplay.AddPunctuation = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_QUOTATION_MARKS:
                                    settings.SpeechRecognition.TextSaving.QuotationMarks = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_FORMAT:
                                    settings.SpeechRecognition.TextSaving.Format = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SAVING_RENAME_FILLER:
                                    settings.SpeechRecognition.TextSaving.RemoveFiller = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_TEXT_SAVING_ADD_PUNCTUATION:
                                    settings.SpeechRecognition.TextSaving.AddPunctuation = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_USAGE:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Usage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // Select chooses between the Local and Network targets configured
                                // by the following path keys. The network user name and password
                                // are held as plain strings from the table.
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_SELECT:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Select = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_LOCAL_PATH:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Local.Path = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PATH:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.Path = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_USER_NAME:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.UserName = tableSettings[i].keyValue;
                                    break;
                                case SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PASSWORD:
                                    settings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.Password = tableSettings[i].keyValue;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case SETTING_SECTION_SUMMARY:
                            switch (tableSettings[i].keyName)
                            {
                                // Only two summary keys are read. The quick-summary URL is taken
                                // as stored, without validation.
                                case SETTING_KEY_NAME_SUMMARY_USAGE:
                                    settings.Summary.SummaryUsage = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_QUICK_SUMMARY_URL:
                                    settings.Summary.QuickSummaryUrl = tableSettings[i].keyValue;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case SETTING_SECTION_SEARCH_PLAY:
                            switch (tableSettings[i].keyName)
                            {
                                // Each ExactMatch value is a numeric flag for one search field.
                                // Setting one field's flag changes only that field's matching.
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_ID:
                                    settings.SearchPlay.Search.ExactMatch.UserId = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_NAME:
                                    settings.SearchPlay.Search.ExactMatch.UserName = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_LOGIN_NAME:
                                    settings.SearchPlay.Search.ExactMatch.LoginName = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_ADDRESS:
                                    settings.SearchPlay.Search.ExactMatch.Address = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NUMBER:
                                    settings.SearchPlay.Search.ExactMatch.ExtensionNumber = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NAME:
                                    settings.SearchPlay.Search.ExactMatch.ExtensionName = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_PARTY_ADDRESS:
                                    settings.SearchPlay.Search.ExactMatch.PartyAddress = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NUMBER:
                                    settings.SearchPlay.Search.ExactMatch.CustomerNumber = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NAME:
                                    settings.SearchPlay.Search.ExactMatch.CustomerName = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_MESSAGE_NOTIFY_CLEAR_CONDITIONS:
                                    settings.SearchPlay.Search.MessageNotify.ClearConditions = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_SAVE_CONDITIONS:
                                    settings.SearchPlay.Search.Save.Conditions = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_RESULT_FIXED_COLUMN_COLUMN:
                                    settings.SearchPlay.SearchResult.FixedColumn.Column = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_QUOTATION_MARKS:
                                    settings.SearchPlay.SearchResult.SaveData.QuotationMarks = long.Parse(tableSettings[i].keyValue);
                                    break;
                                case SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_FORMAT:
                                    settings.SearchPlay.SearchResult.SaveData.Format = long.Parse(tableSettings[i].keyValue);
                                    break;
                                // The target property name uses snake case (update_timing) and
                                // differs from the key constant.
                                case SETTING_KEY_NAME_PLAY_PLAY_FLAG_UPDATE_TIMING:
                                    settings.SearchPlay.Play.PlayFlag.update_timing = long.Parse(tableSettings[i].keyValue);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            //検索結果表示項目
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // This query replaces sqlRet. DisplayItem is assigned from the list even if the
                // query failed, but a failure then blocks the swap into _rs100Settings below.
                sqlRet = sqlite.SelectDispSearchResult(ref dispSettings);
                settings.SearchPlay.DisplayItem = dispSettings.ToArray();

                //文字起こし固定
                for (int i = 0; i < dispSettings.Count; i++)
                {
                    // The item whose Datafield matches the transcription-result constant is forced
                    // to Fixed = 1, so that column stays pinned whatever the database says.
                    if (dispSettings[i].Datafield == DISP_SEARCH_RESULT_TRANSCRIBE_RESULT)
                    {
                        dispSettings[i].Fixed = 1;
                    }
                }
            }

            //更新
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // Only the SystemSettings reference is replaced, inside a lock on the shared
                // object. A reader that also locks sees either the complete old object or the
                // complete new one.
                lock (_rs100Settings)
                {
                    _rs100Settings.SystemSettings = settings;
                }
            }

            //ダウンロードモジュール用レスポンスファイル作成
            if (SetJsonFile($@"{VR_RS100.ConfigData.Data.VoicePath}\Setting\{FILE_DL_SETTING}") == 0)
            { 
                // The download module is notified only when SetJsonFile returns 0.
                VR_RS100._fileServer.UpdateSetting();              // ダウンロードモジュールに設定更新を通知する
            }
            else
            {
                // A failed file write is only logged. The download module keeps its previous
                // settings.
                Log.WriteLog("登録値作成失敗。ダウンロードモジュール用登録値ファイル。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
            }

            // Returns the code of the last query that ran. Success means the new settings were
            // published.
            return sqlRet;
        }
        #endregion

        #region 設定値読込み(セキュリティ設定テーブル)
        /// <summary>
        /// 設定値読込み
        /// </summary>
        /// <param name="sqlite"></param>
        /// <returns></returns>
        public SQLiteDB.TypeSqliteErrorCode GetSecuritySettings(SQLiteDB sqlite)
        {
            //戻り値
            SQLiteDB.TypeSqliteErrorCode sqlRet = SQLiteDB.TypeSqliteErrorCode.Success;

            //データベース格納先
            List<TableSettings> tableSettings = new List<TableSettings>();

            //設定値取得(セキュリティ)
            sqlRet = sqlite.SelectSetting(ref tableSettings);
            // SelectSetting returns the rows of every section. The loop below keeps only the
            // security rows.
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                //取得項目編集
                SettingSecuritySettings security = new SettingSecuritySettings();
                // LoginSetting must exist before the loop because every case writes into it.
                // Nothing comes from the resource here, so missing keys keep the type's own
                // defaults.
                security.LoginSetting = new SettingLoginSetting();
                for (int i = 0; i < tableSettings.Count; i++)
                {
                    if (tableSettings[i].section == SETTING_SECTION_SECURITY)
                    {
                        switch (tableSettings[i].keyName)
                        {
                            case SETTING_KEY_NAME_SECURITY_METHOD:
                                // Like the other numeric keys, these go through long.Parse, which
                                // throws on a malformed stored value before anything is published.
                                security.LoginSetting.Method = long.Parse(tableSettings[i].keyValue);
                                break;
                            case SETTING_KEY_NAME_SECURITY_SESSION_TIME_OUT:
                                security.LoginSetting.SessionTimeOut = long.Parse(tableSettings[i].keyValue);
                                break;
                            case SETTING_KEY_NAME_SECURITY_ALARM_REC_WITHOUT_LOGIN:
                                security.LoginSetting.AlarmRecWithoutLogin = long.Parse(tableSettings[i].keyValue);
                                break;
                            case SETTING_KEY_NAME_SECURITY_DUPLICATE_LOGIN:
                                security.LoginSetting.DuplicateLogin = long.Parse(tableSettings[i].keyValue);
                                break;
                            default:
                                break;
                        }
                    }
                }

                //利用者テーブル
                List<SettingSecurityUser> tableUser = new List<SettingSecurityUser>();
                // A failed settings query skips this user query entirely. A failed user query
                // stops the publish, even though the login settings were already built.
                sqlRet = sqlite.SelectUser(ref tableUser);
                if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    //取得項目編集
                    SettingSecurityUser[] user = tableUser.ToArray();
                    // The user list is stored as an array, in the order SelectUser returned it.
                    security.User = user;

                    //更新
                    lock (_rs100Settings)
                    {
                        // The login settings and users are replaced together, so readers under the
                        // lock never see one without the other.
                        _rs100Settings.SecuritySettings = security;
                    }
                }
            }

            // Returns the settings-query code, or the user-query code if the settings query
            // succeeded.
            return sqlRet;
        }
        #endregion

        #region 設定値読込み(音声認識設定テーブル)
        /// <summary>
        /// 設定値読込み
        /// </summary>
        /// <param name="sqlite"></param>
        /// <returns></returns>
        public SQLiteDB.TypeSqliteErrorCode GetSpeechRecognitionSettings(SQLiteDB sqlite)
        {
            //戻り値
            SQLiteDB.TypeSqliteErrorCode sqlRet = SQLiteDB.TypeSqliteErrorCode.Success;

            // Defaults again come from the embedded settings resource, here its speech-recognition
            // part.
            Function cFunc = new Function();

            //設定値レスポンス
            SettingVRRS100 rsSettings = null;

            //リソースファイルから取得
            cFunc.JsonConvertDeserialize<SettingVRRS100>(cFunc.LoadResourceFile(RESOURCE_FILE_SETTINGS, System.Text.Encoding.UTF8), ref rsSettings);
            // The spelling speachRecognitionSettings follows the property names it is assigned to.
            SettingSpeechRecognitionSettings speachRecognitionSettings = rsSettings.SpeechRecognitionSettings;

            //特定単語(専門用語)テーブル
            SettingSpecificWord specificWord = new SettingSpecificWord();
            // The queries that follow run in a chain. Each runs only if every earlier one
            // succeeded, and the first failure leaves all later parts at their resource defaults
            // and stops the publish.
            sqlRet = sqlite.SelectSpecificWord(ref specificWord);
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                //取得項目編集
                speachRecognitionSettings.SpecificWord = specificWord;
            }

            //追加辞書テーブル
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                SettingAdditionalDictionary additionalDictionary = new SettingAdditionalDictionary();
                // The additional-dictionary entries come from the language-model word table.
                sqlRet = sqlite.SelectLanguageModelWord(ref additionalDictionary);
                if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    speachRecognitionSettings.AdditionalDictionary = additionalDictionary;
                }
            }

            //単語置換テーブル
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Dictionary<long, SettingWordReplace> wordReplace = new Dictionary<long, SettingWordReplace>();
                // The result is keyed by a long id. Only the values are kept, turned into an
                // array.
                sqlRet = sqlite.SelectWordReplace(ref wordReplace, 10);
                if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    speachRecognitionSettings.WordReplace = wordReplace.Values.ToArray();
                }
            }

            //フィラーテーブル
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Dictionary<long, string> removeFiller = new Dictionary<long, string>();
                // The filler words are likewise collected in a dictionary, and only the strings
                // are kept.
                sqlRet = sqlite.SelectRemoveFiller(ref removeFiller);
                if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    speachRecognitionSettings.RemoveFiller = removeFiller.Values.ToArray();
                }
            }

            //音声認識エンジン(暫定)
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // A new engine entry with Id 0 and a fixed name is built. The method does not
                // query any engine table.
                SettingEngine engine = new SettingEngine();
                engine.LanguageModel = new SettingLanguageModel();
                engine.Id = 0;
                engine.Name = SPEECH_RECOGNITION_ENGINE_NAME;

                long select;
                string model;
                // GetSettingModel returns the model list and, through out parameters, the selected
                // index and the model name. When the list is null, Engine[0] keeps its resource
                // default.
                List<SettingModel> cur = VR_RS100._rdModel.GetSettingModel(out select, out model);
                if (cur != null)
                {
                    engine.LanguageModel.Select = select;
                    engine.LanguageModel.Model = cur.ToArray();
                    // Only slot 0 of the engine array is replaced, so the resource must provide at
                    // least one engine slot.
                    speachRecognitionSettings.SpeachRecognitionEngine.Engine[0] = engine;
                }

                // The active transcription model is changed only when MainStatus is Start or a
                // later state. Otherwise TaskTranscribe.UseModel keeps its current value.
                if (VR_RS100.MainStatus >= VR_RS100.TypeMainStatus.Start)
                {
                    // If the model named by GetSettingModel is not installed, UseModel is cleared
                    // to null rather than left pointing at it. This runs even when the model list
                    // was null.
                    if (VR_RS100._rdModel.CheckInstallModel(model))
                    {
                        VRRS100.Logic.Transcribe.TaskTranscribe.UseModel = model;
                    }
                    else
                    {
                        VRRS100.Logic.Transcribe.TaskTranscribe.UseModel = null;
                    }   
                }
            }

            //更新
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                lock (_rs100Settings)
                {
                    // All the sub-lists are swapped in at once under the lock.
                    _rs100Settings.SpeechRecognitionSettings = speachRecognitionSettings;
                }

                // This is called only on success and only after the swap, so it runs against the
                // newly published speech settings.
                UpdateSearchDataWordReplace();
            }

            // Returns the code of the last query run in the chain.
            return sqlRet;
        }
        #endregion

        #region 設定登録(システム設定関連)
        /// <summary>
        /// 設定登録
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public SQLiteDB.TypeSqliteErrorCode SetSystemSettings(SQLiteDB sqlite, SettingSystemSettings settings)
        {
            //戻り値
            SQLiteDB.TypeSqliteErrorCode sqlRet = SQLiteDB.TypeSqliteErrorCode.Success;

            //録音設定
            sqlRet = VR_RS100.SettingData.SetRecord(sqlite, settings.Record);

            //システム設定
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // Each section is saved only if every earlier section saved successfully. A
                // failure stops the sequence, and this method does not undo the sections already
                // written.
                sqlRet = VR_RS100.SettingData.SetSystem(sqlite, settings.System);
            }

            //ネットワーク設定
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                sqlRet = VR_RS100.SettingData.SetNetwork(sqlite, settings.Network);
            }

            //音声認識設定
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                sqlRet = VR_RS100.SettingData.SetSpeechRecognition(sqlite, settings.SpeechRecognition);
            }

            //要約設定
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                sqlRet = VR_RS100.SettingData.SetSummary(sqlite, settings.Summary);
            }

            //検索設定(検索条件)
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // The search settings are split across three calls: the search conditions, the
                // result options, and the display-item list.
                sqlRet = VR_RS100.SettingData.SetSearch(sqlite, settings.SearchPlay.Search);
            }

            //検索設定(検索結果表示条件)
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                sqlRet = VR_RS100.SettingData.SetSearchResult(sqlite, settings.SearchPlay.SearchResult);
            }

            //検索設定(検索結果表示項目)
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // The display items are passed as received. The Fixed = 1 rule for the
                // transcription column is applied only when the settings are loaded.
                sqlRet = VR_RS100.SettingData.SetDisplayItem(sqlite, settings.SearchPlay.DisplayItem);
            }

            //再生設定
            if (sqlRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                sqlRet = VR_RS100.SettingData.SetPlay(sqlite, settings.SearchPlay.Play);
            }

            // Only the database is written here, and _rs100Settings is left untouched. Returns the
            // first failing code, or Success after all eight writes.
            return sqlRet;
        }
        #endregion
    }
}
