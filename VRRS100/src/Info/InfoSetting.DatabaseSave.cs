/*
 * Writes each group of server settings into the local SQLite database and checks single setting
 * values against their allowed ranges. Most Set methods build a key array and a value array in the
 * same order, write each pair into one settings section through UpdateSetting, and stop at the
 * first code that is not Success, which they return. Pairs written before that point are not
 * undone. The word-list methods empty a table and refill it, using each array position as the
 * stored order number. The security method compares the incoming user list with the rows from
 * SelectUser, then updates, deletes and inserts users before it writes the login options. The
 * private Check methods share a ref message that only the first failing check fills.
 */
using System;
using System.Collections.Generic;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;

namespace VRRS100.Info
{
    public partial class InfoSetting
    {
        /// <summary>
        /// Stores the recording options in SETTING_SECTION_RECORD, one UpdateSetting call per key,
        /// and returns Success or the first failing code.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetRecord(SQLiteDB sqlite, SettingSystemRecord record)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            // key[i] is written with data[i], so a new entry must go at the same index in both
            // arrays. If data is shorter than key, the loop throws IndexOutOfRangeException, and
            // any extra data entries are ignored.
            string[] key = new string[]{
                "RecordingMethod",
                SETTING_KEY_NAME_FILE_FORMAT,
                SETTING_KEY_NAME_STORAGE_CAPACITY,    
                SETTING_KEY_NAME_RECTIME_MIN,
                SETTING_KEY_NAME_RECTIME_MAX,
                SETTING_KEY_NAME_TIME_SHIFT,
                SETTING_KEY_NAME_REC_END_DETECT_TIME,
                SETTING_KEY_NAME_TAIL_CUT,
                SETTING_KEY_NAME_RECORD_IN_PLAYING,
                SETTING_KEY_NAME_TEXT_SEND_DELAY,
                SETTING_KEY_NAME_TEXT_SPLIT};
            // RecTime is split into two stored values, Min and Max, under separate keys.
            object[] data = new object[]{
                record.RecordingMethod,
                record.FileFormat,
                record.StorageCapacity,
                record.RecTime.Min,
                record.RecTime.Max,
                record.TimeShift,
                record.RecEndDetectTime,
                record.TailCut,
                record.RecordInPlaying,
                record.TextSendDelay,
                record.TextSplit};

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_RECORD, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // Leaving the loop here keeps the keys already updated, so a failure can leave
                    // the section partly written.
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the system options, including five call-reason texts, in SETTING_SECTION_SYSTEM,
        /// and stops at the first failing write.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSystem(SQLiteDB sqlite, SettingSystemSystem system)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_TERMINAL_NUMBER,
                SETTING_KEY_NAME_TERMINAL_NAME,
                SETTING_KEY_NAME_CALTEVEX_STORAGE_CAPACITY,
                SETTING_KEY_NAME_FILE_SAVE_PERIOD_USAGE,
                SETTING_KEY_NAME_TAIL_SAVE_PERIOD_PERIOD,
                SETTING_KEY_NAME_COMMUNICATION_LOG_USAGE,
                SETTING_KEY_NAME_REC_KEEP_TIME,
                SETTING_KEY_NAME_REC_STOP_TIME,
                SETTING_KEY_NAME_CALL_REASON_A,
                SETTING_KEY_NAME_CALL_REASON_B,
                SETTING_KEY_NAME_CALL_REASON_C,
                SETTING_KEY_NAME_CALL_REASON_D,
                SETTING_KEY_NAME_CALL_REASON_E,
                SETTING_KEY_NAME_CALL_CENTER_FUNCTION};
            // There are exactly five reason slots, matching keys A to E. A slot that no CallReason
            // entry fills is stored as an empty string, so a reason left out of the request clears
            // the stored one.
            string[] callReason = new string[]
            {
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty
            };
            // Each entry's Id picks its slot, so Id must be from 0 to 4 or the assignment throws.
            // When two entries share an Id, the later one wins. For example, [{Id 2, "X"}] gives
            // slots "", "", "X", "", "".
            for (int i = 0; i < system.CallReason.Length; i++)
            {
                callReason[system.CallReason[i].Id] = system.CallReason[i].Name;
            }
            // FileSavePeriod and RecWatch each give two values, so the order here must keep
            // matching the key list above, entry for entry.
            object[] data = new object[]{
                system.Terminal.Number,
                system.Terminal.Name,
                system.CaltevexStorageCapacity,
                system.FileSavePeriod.Usage,
                system.FileSavePeriod.Period,
                system.CommunicationLog,
                system.RecWatch.RecKeepTime,
                system.RecWatch.RecStopTime,
                callReason[0],
                callReason[1],
                callReason[2],
                callReason[3],
                callReason[4],
                system.CallCenterFunction};

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SYSTEM, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the network and cooperation options in SETTING_SECTION_NETWORK.
        /// CloudCooperation.EndPoint must hold at least two entries, because indexes 0 and 1 are
        /// read directly. Any further entries are not stored.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetNetwork(SQLiteDB sqlite, SettingSystemNetwork network)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_ALARM_WATCH_USAGE,
                SETTING_KEY_NAME_ALARM_WATCH_PORT,
                SETTING_KEY_NAME_DATA_TRANSFER_USAGE,
                SETTING_KEY_NAME_DATA_TRANSFER_PORT,
                SETTING_KEY_NAME_EXTERNAL_COOPERATION_USAGE,
                SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_PRIMARY,
                SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_SECONDARY,
                SETTING_KEY_NAME_EXTERNAL_COOPERATION_REC_LIMIT_TIME,
                SETTING_KEY_NAME_EXTENSION_NUMBER,
                SETTING_KEY_NAME_EXTENSION_NAME,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_USAGE,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_START_DATE,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_IPADDRESS,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PORT,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_USERNAME,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PASSWORD,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_ENDPOINT_KIND,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_0,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_1,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_1,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_1,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_1,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_1,
                SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_1};
            // The AralmWatch values are written under the ALARM_WATCH keys. The pairing relies
            // only on position in the two arrays.
            object[] data = new object[]{
                network.AralmWatch.Usage,
                network.AralmWatch.Port,
                network.DataTransfer.Usage,
                network.DataTransfer.Port,
                network.ExternalCooperation.Usage,
                network.ExternalCooperation.ApiKey.Primary,
                network.ExternalCooperation.ApiKey.Secondary,
                network.ExternalCooperation.RecLimitTime,
                network.ExtensionNumber,
                network.ExtensionName,
                network.NTTcooperation.Usage,
                network.NTTcooperation.StartDate,
                network.NTTcooperation.BusinessPhoneCooperation.IpAddress,
                network.NTTcooperation.BusinessPhoneCooperation.Port,
                network.NTTcooperation.BusinessPhoneCooperation.UserName,
                network.NTTcooperation.BusinessPhoneCooperation.Password,
                network.NTTcooperation.CloudCooperation.EndpointKind,
                network.NTTcooperation.CloudCooperation.EndPoint[0].Name,
                network.NTTcooperation.CloudCooperation.EndPoint[0].AuthenticationApi,
                network.NTTcooperation.CloudCooperation.EndPoint[0].FileforceApi,
                network.NTTcooperation.CloudCooperation.EndPoint[0].ClientId,
                network.NTTcooperation.CloudCooperation.EndPoint[0].OemId,
                network.NTTcooperation.CloudCooperation.EndPoint[0].Path,
                network.NTTcooperation.CloudCooperation.EndPoint[1].Name,
                network.NTTcooperation.CloudCooperation.EndPoint[1].AuthenticationApi,
                network.NTTcooperation.CloudCooperation.EndPoint[1].FileforceApi,
                network.NTTcooperation.CloudCooperation.EndPoint[1].ClientId,
                network.NTTcooperation.CloudCooperation.EndPoint[1].OemId,
                network.NTTcooperation.CloudCooperation.EndPoint[1].Path};

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_NETWORK, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the recognition mode, text display, text saving and automatic-saving options in
        /// SETTING_SECTION_SPEECH_RECOGNITION, stopping at the first failing write.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSpeechRecognition(SQLiteDB sqlite, SettingSpeechRecognition speechRecognition)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_SPEECH_RECOGNITION_MODE,
                SETTING_KEY_NAME_ARABIC_NUMERAL_CONVERSION,
                SETTING_KEY_NAME_ARABIC_NUMERAL_MASKING,
                SETTING_KEY_NAME_PERSONAL_NAME_KATAKANA_CONVERSION,
                SETTING_KEY_NAME_TEXT_DISPLAY_RENAME_FILLER,
                SETTING_KEY_NAME_TEXT_DISPLAY_ADD_PUNCTUATION,
                SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_QUOTATION_MARKS,
                SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_FORMAT,
                SETTING_KEY_NAME_TEXT_SAVING_RENAME_FILLER,
                SETTING_KEY_NAME_TEXT_SAVING_ADD_PUNCTUATION,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_USAGE,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_SELECT,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_LOCAL_PATH,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PATH,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_USER_NAME,
                SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PASSWORD
                };
            object[] data = new object[]{
                speechRecognition.SpeechRecognitionMode.Mode,
                speechRecognition.SpeechRecognitionMode.ArabicNumeralConversion,
                speechRecognition.SpeechRecognitionMode.ArabicNumeralMasking,
                speechRecognition.SpeechRecognitionMode.PersonalNameKatakanaConversion,
                speechRecognition.TextDisplay.RemoveFiller,
                speechRecognition.TextDisplay.AddPunctuation,
                speechRecognition.TextSaving.QuotationMarks,
                speechRecognition.TextSaving.Format,
                speechRecognition.TextSaving.RemoveFiller,
                speechRecognition.TextSaving.AddPunctuation,
                speechRecognition.TextSaving.AutomaticTextSaving.Usage,
                speechRecognition.TextSaving.AutomaticTextSaving.Select,
                speechRecognition.TextSaving.AutomaticTextSaving.Local.Path,
                speechRecognition.TextSaving.AutomaticTextSaving.Network.Path,
                speechRecognition.TextSaving.AutomaticTextSaving.Network.UserName,
                speechRecognition.TextSaving.AutomaticTextSaving.Network.Password
                };

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SPEECH_RECOGNITION, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the two summary options, SummaryUsage and QuickSummaryUrl, in
        /// SETTING_SECTION_SUMMARY.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSummary(SQLiteDB sqlite, SettingSummary summary)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_SUMMARY_USAGE,
                SETTING_KEY_NAME_QUICK_SUMMARY_URL
                };
            object[] data = new object[]{
                summary.SummaryUsage,
                summary.QuickSummaryUrl
                };

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SUMMARY, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the exact-match flags and the condition options. SetSearchResult and SetPlay
        /// write to the same SETTING_SECTION_SEARCH_PLAY section, so their key names must stay
        /// distinct from these or they would overwrite each other.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSearch(SQLiteDB sqlite, SettingSearch search)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_ID,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_NAME,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_LOGIN_NAME,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_ADDRESS,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NUMBER,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NAME,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_PARTY_ADDRESS,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NUMBER,
                SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NAME,
                SETTING_KEY_NAME_SEARCH_MESSAGE_NOTIFY_CLEAR_CONDITIONS,
                SETTING_KEY_NAME_SEARCH_SAVE_CONDITIONS
                };
            object[] data = new object[]{
                search.ExactMatch.UserId,
                search.ExactMatch.UserName,
                search.ExactMatch.LoginName,
                search.ExactMatch.Address,
                search.ExactMatch.ExtensionNumber,
                search.ExactMatch.ExtensionName,
                search.ExactMatch.PartyAddress,
                search.ExactMatch.CustomerNumber,
                search.ExactMatch.CustomerName,
                search.MessageNotify.ClearConditions,
                search.Save.Conditions
                };

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SEARCH_PLAY, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the fixed column and the export quotation and format options in the shared
        /// search/play section.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSearchResult(SQLiteDB sqlite, SettingSearchResult searchResult)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_SEARCH_RESULT_FIXED_COLUMN_COLUMN,
                SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_QUOTATION_MARKS,
                SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_FORMAT
                };
            object[] data = new object[]{
                searchResult.FixedColumn.Column,
                searchResult.SaveData.QuotationMarks,
                searchResult.SaveData.Format
                };

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SEARCH_PLAY, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes each display column through UpdateDispSearchResult, passing its array index as
        /// the final argument. Reordering the array therefore changes what is stored for each
        /// column. An empty array writes nothing and returns Success.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetDisplayItem(SQLiteDB sqlite, SettingDisplayItem[] displayItems)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            for (int i = 0; i < displayItems.Length; i++)
            {
                ret = sqlite.UpdateDispSearchResult(displayItems[i].Datafield, displayItems[i].Name, displayItems[i].Display, displayItems[i].Width, displayItems[i].Position, i);

                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the single play-flag update-timing value in the shared search/play section.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetPlay(SQLiteDB sqlite, SettingPlay play)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            string[] key = new string[]{
                SETTING_KEY_NAME_PLAY_PLAY_FLAG_UPDATE_TIMING
                };
            object[] data = new object[]{
                play.PlayFlag.update_timing};

            for (int i = 0; i < key.Length; i++)
            {
                ret = sqlite.UpdateSetting(SETTING_SECTION_SEARCH_PLAY, key[i], data[i]);
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reconciles the stored user accounts with the incoming list, then writes the login
        /// options. Entries with Id 0 are treated as one special account. All other incoming Ids
        /// are renumbered. Stored users missing from the list are deleted, and the rest are updated
        /// or inserted. The method changes the caller's secutiry.User entries in place: it rewrites
        /// their Id, Password and PasswordExpirationDate.ExpirationDate.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSecuritySettings(SQLiteDB sqlite, SettingSecuritySettings secutiry)
        {
            SQLiteDB.TypeSqliteErrorCode ret;

            string[] key = new string[]{
                SETTING_KEY_NAME_SECURITY_METHOD,
                SETTING_KEY_NAME_SECURITY_SESSION_TIME_OUT,
                SETTING_KEY_NAME_SECURITY_ALARM_REC_WITHOUT_LOGIN,
                SETTING_KEY_NAME_SECURITY_DUPLICATE_LOGIN
                };
            object[] data = new object[]{
                secutiry.LoginSetting.Method,
                secutiry.LoginSetting.SessionTimeOut,
                secutiry.LoginSetting.AlarmRecWithoutLogin,
                secutiry.LoginSetting.DuplicateLogin};

            // This value is replaced by SelectUser's result just below. It serves only as the
            // starting value.
            ret = SQLiteDB.TypeSqliteErrorCode.Success;

            //ユーザー情報取得
            List<SettingSecurityUser> securityUsers = new List<SettingSecurityUser>();
            // The Id-0 pass below runs whatever this returns. The delete, insert and login-setting
            // phases run only if ret is still Success when each is reached.
            ret = sqlite.SelectUser(ref securityUsers);

            //ユーザー情報が変更されていたら、DB内の該当データを更新
            bool find = false;
            // modify is never reset, but at most one stored row is ever updated, because both
            // loops stop after the first pairing.
            bool modify = false;
            for (int i = 0; i < secutiry.User.Length; i++)
            {
                // Only incoming entries with Id 0 take part in this pass. Every other user is
                // handled by the delete and insert phases.
                if (secutiry.User[i].Id != 0)
                {
                    continue;
                }

                for (int j = 0; j < securityUsers.Count; j++)
                {
                    if (securityUsers[j].Id != 0)
                    {
                        continue;
                    }

                    // For the Id-0 account, UserId is an editable field copied across. The later
                    // phases instead use UserId as the key that matches incoming users to stored
                    // rows.
                    if (secutiry.User[i].UserId != securityUsers[j].UserId)
                    {
                        securityUsers[j].UserId = secutiry.User[i].UserId;
                        modify = true;
                    }
                    if (secutiry.User[i].UserName != securityUsers[j].UserName)
                    {
                        securityUsers[j].UserName = secutiry.User[i].UserName;
                        modify = true;
                    }
                    // A null Password means the client left the password unchanged. Any non-null
                    // value, including an empty string, replaces the stored one.
                    if (secutiry.User[i].Password != null)
                    {
                        securityUsers[j].Password = secutiry.User[i].Password;
                        modify = true;
                    }

                    // When this update runs, its result replaces SelectUser's code in ret, and
                    // that value gates the later phases.
                    if (modify)
                    {
                        ret = sqlite.UpdateUser(securityUsers[j]);
                    }

                    find = true;
                    // Only the first stored row with Id 0 is paired with the incoming entry.
                    break;
                }

                if (find)
                {
                    // Stops after the first incoming Id-0 entry that found a stored partner. If no
                    // stored row has Id 0, nothing is updated and the outer loop just runs to the
                    // end.
                    break;
                }
            }

            //ユーザー情報Index再設定
            long userId = 1;
            // Gives non-zero entries consecutive Ids from 1 in array order. For example, Ids [0,
            // 7, 3, 9] become [0, 1, 2, 3]. This happens before the insert and update calls, which
            // receive these new Ids.
            for (int i = 0; i < secutiry.User.Length; i++)
            {
                if (secutiry.User[i].Id != 0)
                {
                    secutiry.User[i].Id = userId;
                    userId++;
                }
            }

            //削除されたユーザーがいたらそのユーザーの行を、DB内から削除
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // Delete phase: each stored non-Id-0 user is kept only if some incoming non-zero
                // entry has the same UserId.
                for (int i = 0; i < securityUsers.Count; i++)
                {
                    if (securityUsers[i].Id == 0)
                    {
                        continue;
                    }

                    find = false;
                    for (int j = 0; j < secutiry.User.Length; j++)
                    {
                        // For example, stored UserIds {a, b} and incoming {a, c} delete b. The row
                        // for c is inserted in the next phase.
                        if (securityUsers[i].UserId == secutiry.User[j].UserId && secutiry.User[j].Id != 0)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        // Deletion uses the stored row's own Id, not the renumbered incoming one,
                        // and it finishes before any insert.
                        ret = sqlite.DeleteUser(securityUsers[i].Id);
                    }

                    if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        break;
                    }
                }
            }

            //追加されたユーザーがいたら、DB内に追加
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // Insert-or-update phase: each non-zero incoming user whose UserId matches a
                // stored non-Id-0 row is updated. Any other such user is inserted.
                for (int i = 0; i < secutiry.User.Length; i++)
                {
                    if (secutiry.User[i].Id == 0)
                    {
                        continue;
                    }

                    find = false;

                    int j;
                    for (j = 0; j < securityUsers.Count; j++)
                    {
                        //ユーザーID一致
                        if (secutiry.User[i].UserId == securityUsers[j].UserId && securityUsers[j].Id != 0)
                        {
                            find = true;

                            //パスワード未変更の場合
                            if(secutiry.User[i].Password == null)
                            {
                                // The stored password is copied in so that the UpdateUser call
                                // below writes it back unchanged.
                                secutiry.User[i].Password = securityUsers[j].Password;
                            }

                            //失効日数未変更の場合
                            if (secutiry.User[i].PasswordExpirationDate.ValidDays == securityUsers[j].PasswordExpirationDate.ValidDays)
                            {
                                // With ValidDays the same as before, ExpirationDate is left as the
                                // client sent it.
                                break;
                            }

                            //失効日数が0日の場合
                            if (secutiry.User[i].PasswordExpirationDate.ValidDays == 0)
                            {
                                // For an existing user, ValidDays 0 stores ExpirationDate 0. Any
                                // other changed value gets a date computed from today, as in the
                                // line below.
                                secutiry.User[i].PasswordExpirationDate.ExpirationDate = 0;
                                break;
                            }

                            //失効日付計算
                            secutiry.User[i].PasswordExpirationDate.ExpirationDate = long.Parse(DateTime.Now.AddDays(secutiry.User[i].PasswordExpirationDate.ValidDays).ToString("yyyyMMdd"));

                            break;
                        }
                    }

                    // The expiration date is local DateTime.Now plus ValidDays, formatted as
                    // yyyyMMdd and parsed into an eight-digit long, so later dates compare as
                    // larger numbers. A new user always gets such a date, even with ValidDays 0,
                    // which yields today's date rather than 0.
                    if (!find)
                    {
                        //失効日付計算
                        secutiry.User[i].PasswordExpirationDate.ExpirationDate = long.Parse(DateTime.Now.AddDays(secutiry.User[i].PasswordExpirationDate.ValidDays).ToString("yyyyMMdd"));

                        // The insert uses the renumbered Id and the computed expiration date.
                        ret = sqlite.InsertUser(secutiry.User[i]);
                    }
                    else
                    {
                        // Reached for matched users, which now carry their resolved password and,
                        // where ValidDays changed, a new expiration date.
                        ret = sqlite.UpdateUser(secutiry.User[i]);
                    }

                    if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        break;
                    }
                }
            }

            // The login options are written only after every user change has succeeded.
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                for (int i = 0; i < key.Length; i++)
                {
                    ret = sqlite.UpdateSetting(SETTING_SECTION_SECURITY, key[i], data[i]);
                    if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Replaces the specific words, added dictionary, word replacements and fillers in that
        /// order, stopping at the first failure. When import is true, the language-model selection
        /// step is skipped.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSpeechRecognitionSettings(SQLiteDB sqlite, SettingSpeechRecognitionSettings settings, bool import)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            ret = SetSpecificWord(sqlite, settings.SpecificWord);
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                ret = SetDictionary(sqlite, settings.AdditionalDictionary);
            }
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                ret = SetWordReplace(sqlite, settings.WordReplace);
            }
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                ret = SetRemoveFiller(sqlite, settings.RemoveFiller);
            }
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success && import == false)
            {
                // Select is used as an index into Engine, so it must be within that array's range
                // or the call throws. Only that engine's LanguageModel.Select is passed on.
                long select = settings.SpeachRecognitionEngine.Select;
                ret = SetLanguageModel(sqlite, settings.SpeachRecognitionEngine.Engine[select].LanguageModel.Select);
            }

            return ret;
        }

        /// <summary>
        /// Deletes every specific word, then re-inserts the NgWord and RequiredWord lists. Each
        /// word is stored with its index within its own list.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetSpecificWord(SQLiteDB sqlite, SettingSpecificWord specific)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            ret = sqlite.DeleteSpecificWord();
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // Each count from 0 upward is cast to TypeSpecificWord. Every member is visited
                // only if the members are numbered from 0 without gaps. Any member without a case
                // gets a null list and is skipped.
                for (int i = 0; i < Enum.GetValues(typeof(TypeSpecificWord)).Length; i++)
                {
                    TypeSpecificWord type = (TypeSpecificWord)i;
                    string[] words;
                    switch (type)
                    {
                        case InfoSetting.TypeSpecificWord.NgWord:
                            words = specific.NgWord;
                            break;
                        case InfoSetting.TypeSpecificWord.RequiredWord:
                            words = specific.RequiredWord;
                            break;
                        default:
                            words = null;
                            break;
                    }

                    // A null word list inserts nothing for that type.
                    if (words != null)
                    {
                        for (int j = 0; j < words.Length; j++)
                        {
                            // The position j restarts at 0 for each type, so order numbers are
                            // unique only within one type.
                            ret = sqlite.InsertSpecificWord(j, type, words[j]);
                        }

                        if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes every language-model word, then inserts the five name domains. Each entry is
        /// stored with its domain, word, reading and index within that domain.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetDictionary(SQLiteDB sqlite, SettingAdditionalDictionary dictionary)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            ret = sqlite.DeleteLanguageModelWord();
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // As in SetSpecificWord, each count from 0 upward is cast to TypeWordDomain. This
                // covers every member only when they are numbered from 0 without gaps.
                for (int i = 0; i < Enum.GetValues(typeof(TypeWordDomain)).Length; i++)
                {
                    InfoSetting.TypeWordDomain type = (InfoSetting.TypeWordDomain)i;
                    SettingDictionaryItem[] words;
                    switch (type)
                    {
                        case InfoSetting.TypeWordDomain.FirstName:
                            words = dictionary.FirstName;
                            break;
                        case InfoSetting.TypeWordDomain.LastName:
                            words = dictionary.LastName;
                            break;
                        case InfoSetting.TypeWordDomain.PlaceName:
                            words = dictionary.PlaceName;
                            break;
                        case InfoSetting.TypeWordDomain.ProductName:
                            words = dictionary.ProductName;
                            break;
                        case InfoSetting.TypeWordDomain.CorporateName:
                            words = dictionary.CorporateName;
                            break;
                        default:
                            words = null;
                            break;
                    }

                    for (int j = 0; j < words.Length; j++)
                    {
                        // The order number j is passed last here, unlike InsertSpecificWord, which
                        // takes it first.
                        ret = sqlite.InsertLanguageModelWord(type, words[j].Word, words[j].Reading, j);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes every replacement rule, then inserts the new ones in array order, with the array
        /// index as the first argument. It stops at the first failing insert.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetWordReplace(SQLiteDB sqlite, SettingWordReplace[] wordReplace)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            ret = sqlite.DeleteWordReplace();
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                for (int i = 0; i < wordReplace.Length; i++)
                {
                    // ReplaceWord is passed before SearchWord. The trailing 10 is the same for
                    // every row.
                    ret = sqlite.InsertWordReplace(i, wordReplace[i].ReplaceWord, wordReplace[i].SearchWord, 10);

                    if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes every filler word, then inserts the given ones with their array index as order.
        /// An empty array leaves the table empty and returns Success.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetRemoveFiller(SQLiteDB sqlite, string[] removeFiller)
        {
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            ret = sqlite.DeleteRemoveFiller();
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                for (int i = 0; i < removeFiller.Length; i++)
                {
                    ret = sqlite.InsertRemoveFiller(i, removeFiller[i]);

                    if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Marks one user language model built on the base model select as selected, after clearing
        /// the selected mark from every model that had it. The returned code comes from the query
        /// or the final update. The results of the clearing updates are not checked.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SetLanguageModel(SQLiteDB sqlite, long select)
        {
            SQLiteDB.TypeSqliteErrorCode ret;

            int modelSelect = -1;
            List<TableUserLanguageModel> list = new List<TableUserLanguageModel>();
            ret = sqlite.SelectUserLanguageModel(ref list, false);
            if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // The list was read before this clearing, so its ModelSelect values still show the
                // old state. A model that was selected still counts as a candidate below.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].ModelSelect == (long)TypeLM_ModelSelect.Select)
                    {
                        sqlite.UpdateUserLanguageModel(list[i].ModelName, TypeLM_ModelSelect.None);
                    }
                }

                // A candidate has BaseModel equal to select and is not in a creating (None_Creating or Select_Creating)
                // state. The first candidate is taken, and a later one replaces it only when its
                // ModelType is 1.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].BaseModel == select && list[i].ModelSelect != (long)TypeLM_ModelSelect.None_Creating && list[i].ModelSelect != (long)TypeLM_ModelSelect.Select_Creating)
                    {
                        // For example, candidates at indexes 2 (type 0), 4 (type 1), 6 (type 0)
                        // and 7 (type 1) give 2, then 4, then stay at 4, then 7. The result is the
                        // last type-1 candidate, or the first candidate if none has type 1.
                        if (modelSelect >= 0)
                        {
                            if (list[i].ModelType == (long)TypeLM_ModelType.UserLM)
                            {
                                modelSelect = i;
                            }
                        }
                        else
                        {
                            modelSelect = i;
                        }
                    }
                }

                // With no candidate, no model is left selected, and ret still holds the query's
                // Success.
                if (modelSelect >= 0)
                {
                    ret = sqlite.UpdateUserLanguageModel(list[modelSelect].ModelName, TypeLM_ModelSelect.Select);
                }
            }

            return ret;
        }

        /// <summary>
        /// Records an error when data is outside the range from TypeEnabled.Disabled to
        /// TypeEnabled.Enabled.
        /// </summary>
        private void CheckSettingEnabled(string name, long data, ref string msg)
        {
            // Only the first failing check writes msg, so a chain of checks reports just the
            // earliest problem. The caller must start msg as null.
            if (msg == null)
            {
                if (data < (long)TypeEnabled.Disabled || data > (long)TypeEnabled.Enabled)
                {
                    // The message is three lines joined by CRLF: the range error naming the
                    // setting, the allowed range, and the given value. The unit slots are left
                    // empty because these are flags.
                    msg = string.Format("{0}\r\n{1}\r\n{2}", string.Format(CHECK_SETTING_NUM_RANGE_ERROR, name), string.Format(CHECK_SETTING_RANGE, (long)TypeEnabled.Disabled, string.Empty, (long)TypeEnabled.Enabled, string.Empty), string.Format(CHECK_SETTING_VALUE, data, string.Empty));
                }
            }
        }

        /// <summary>
        /// Records an error when data is outside the range min to max, inclusive. tanni is placed
        /// after each number in the range and value lines. For example, min 1, max 60 and data 0
        /// fail, and the message shows 1 to 60 and the value 0.
        /// </summary>
        private void CheckSettingNum(string name, long min, long max, string tanni, long data, ref string msg)
        {
            if (msg == null)
            {
                if (data < min || data > max)
                {
                    msg = string.Format("{0}\r\n{1}\r\n{2}", string.Format(CHECK_SETTING_NUM_RANGE_ERROR, name), string.Format(CHECK_SETTING_RANGE, min, tanni, max, tanni), string.Format(CHECK_SETTING_VALUE, data, tanni));
                }
            }
        }

        /// <summary>
        /// Parses data with Function.GetStringTimeToDateTime and records an error when parsing
        /// fails or the time falls outside min to max, inclusive.
        /// </summary>
        private void CheckSettingTime(string name, DateTime min, DateTime max, string data, ref string msg)
        {
            if (msg == null)
            {
                Function function = new Function();
                DateTime time = DateTime.MinValue;
                if (function.GetStringTimeToDateTime(data, ref time))
                {
                    if (time < min || time > max)
                    {
                        // All three dates in the message are shown as yyyy/MM/dd, so a value
                        // outside the range only by its time of day is reported with dates that
                        // can look equal.
                        msg = string.Format("{0}\r\n{1}\r\n{2}", string.Format(CHECK_SETTING_NUM_RANGE_ERROR, name), string.Format(CHECK_SETTING_RANGE, min.ToString("yyyy/MM/dd"), string.Empty, max.ToString("yyyy/MM/dd"), string.Empty), string.Format(CHECK_SETTING_VALUE, time.ToString("yyyy/MM/dd"), string.Empty));
                    }
                }
                else
                {
                    // An unparsable value gets the time-format message instead of the range
                    // message.
                    msg = string.Format(CHECK_SETTING_TIME_ERROR, name);
                }
            }
        }

        /// <summary>
        /// Records the range error when data is not a defined value of the enum type.
        /// Enum.IsDefined throws ArgumentException if data is neither of that enum type nor of its
        /// underlying type, for example a long passed for an int-based enum.
        /// </summary>
        private void CheckSettingType(string name, Type type, object data, ref string msg)
        {
            if (msg == null && Enum.IsDefined(type, data) == false)
            {
                msg = string.Format(CHECK_SETTING_NUM_RANGE_ERROR, name);
            }
        }
    }
}
