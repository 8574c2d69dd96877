/*
 * Checks the administrator's system settings section by section and returns a formatted message
 * for the first problem found, or null when everything passes. All checks share one message string
 * passed by reference, and the private helpers shown here do nothing once it is set, so the first
 * failure is the one reported. CheckSystemSettings runs the section checks in a fixed order and
 * calls no further section after one returns a message. Each section method first rejects a
 * missing object or sub-object with a generic data error. It then validates fields with the
 * string, half-width, full-width, key-range and address helpers, along with the numeric, enabled
 * and type checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Data.SQLite;
using System.Data;
using System.Text.RegularExpressions;

using VRRS100.Logic;
using VRRS100.Json;

using VRRS100.Logic.Transcribe;

namespace VRRS100.Info
{
    // 設定情報
    public partial class InfoSetting
    {
        #region 入力チェック
        // 文字設定チェック
        private void CheckSettingStr(string name, int max, Boolean blank, string[] notAllowed, string data, ref string msg)
        {
            // notmsg holds the disallowed entry found in data, already converted to its readable
            // label; it stays null when none of the entries occurs.
            string notmsg = null;

            // When an earlier check has already set msg, nothing here runs, so the first error
            // reported is kept.
            if (msg == null)
            {
                // NULLはNG
                if (data == null)
                {
                    // A null value fails before any other branch, so the later branches never read
                    // Length of a null string.
                    msg = string.Format(CHECK_SETTING_STR_NULL_ERROR, name);
                }
                // 未入力チェック
                else if ((msg == null) && (blank == false) && (data.Length == 0))
                {
                    // Blank only fails when blank is false; with blank true an empty string goes
                    // on to the length, encoding and symbol checks.
                    msg = string.Format(CHECK_SETTING_STR_BLANK_ERROR, name);
                }
                // 文字数チェック
                else if ((msg == null) && (data.Length > max))
                {
                    // Length is counted in UTF-16 characters, not bytes. The echoed value is cut
                    // at 64 characters: for max 20 and a 70-character input, the message states
                    // the limit 20 and shows the first 64 characters followed by "...".
                    if (data.Length > 64)
                    {
                        msg = string.Format(CHECK_SETTING_STR_LEN_MAX_ERROR, name, max) + "\r\n" + string.Format(CHECK_SETTING_VALUE, data.Substring(0, 64) + "...", string.Empty);
                    }
                    else
                    {
                        msg = string.Format(CHECK_SETTING_STR_LEN_MAX_ERROR, name, max) + "\r\n" + string.Format(CHECK_SETTING_VALUE, data, string.Empty);
                    }
                }
                // SJISコードチェック
                else if ((msg == null) && (_sjisEnc.GetString(_sjisEnc.GetBytes(data)) != data))
                {
                    // The value is round-tripped through _sjisEnc. A character the encoding cannot
                    // represent comes back changed, so the comparison fails and this error is
                    // reported.
                    msg = string.Format(CHECK_SETTING_STR_CODE_ERROR, name, data);
                }
                // 許可外の記号チェック
                else if ((msg == null) && (notAllowed != null))
                {
                    // notstr collects every disallowed entry for the message, so the user sees the
                    // whole forbidden list and not only the offending entry.
                    StringBuilder notstr = new StringBuilder();
                    for (int i = 0; i < notAllowed.Length; i++)
                    {
                        // Entries that are invisible or easy to confuse (tab, comma, half-width
                        // space, full-width space) are shown with a label instead of the raw
                        // character.
                        if (notAllowed[i] == "\t")
                        {
                            notstr.Append("\r\n" + "(タブ文字)");
                        }
                        else if (notAllowed[i] == ",")
                        {
                            notstr.Append("\r\n" + ",(半角カンマ)");
                        }
                        else if (notAllowed[i] == " ")
                        {
                            notstr.Append("\r\n" + "(半角スペース)");
                        }
                        else if (notAllowed[i] == "　")
                        {
                            notstr.Append("\r\n" + "(全角スペース)");
                        }
                        else
                        {
                            notstr.Append(notAllowed[i]);
                        }
                        // The loop does not stop on a hit, so notstr is always complete. When
                        // several disallowed entries appear in data, notmsg ends up holding the
                        // last of them in notAllowed order.
                        if (data.IndexOf(notAllowed[i]) >= 0)
                        {
                            notmsg = notAllowed[i];
                            if (notmsg == "\t")
                            {
                                notmsg = "(タブ文字)";
                            }
                            else if (notmsg == ",")
                            {
                                notmsg = ",(半角カンマ)";
                            }
                            else if (notmsg == " ")
                            {
                                notmsg = "(半角スペース)";
                            }
                            else if (notmsg == "　")
                            {
                                notmsg = "(全角スペース)";
                            }
                        }
                    }

                    if (notmsg != null)
                    {
                        // The message names the field, the offending entry and the full list of
                        // disallowed entries.
                        msg = string.Format(CHECK_SETTING_STR_NOT_ALLOWED, name, notmsg, notstr);
                    }
                }
            }
        }
        // 文字設定チェック（正規表現）
        private void CheckSettingStr(string name, string pattern, string patternText, string data, ref string msg)
        {
            // Null or empty input is not matched here; null and required checks belong to the
            // length-based overload. Any exception thrown during matching is caught and leaves msg
            // as it was.
            if ((msg == null) && (data != null) && (data.Length > 0))
            {
                try
                {
                    // patternText is the readable description put in the message in place of the
                    // raw pattern. An unanchored pattern is satisfied by a match anywhere in data.
                    if (!Regex.IsMatch(data, pattern))
                    {
                        msg = string.Format(CHECK_SETTING_STR_NOT_PATTERN, name, patternText);
                    }
                }
                catch
                {
                }
            }
        }
        // 文字設定チェック（半角）
        private void CheckSettingHankaku(string name, string data, string item, int row, ref string msg)
        {
            if ((msg == null) && (data != null) && (data.Length > 0))
            {
                // A value is half-width only when every character takes one byte in _sjisEnc.
                // "abc" gives 3 bytes for 3 characters and passes, while "aあ" gives 3 bytes for 2
                // characters and fails.
                if (data.Length != _sjisEnc.GetByteCount(data))
                {
                    // With an item name and a positive row, the message names the row and the
                    // value; row 0, which the network checks pass, gives the short form.
                    if ((item != null) && (row > 0))
                    {
                        msg = string.Format(CHECK_SETTING_STR_HANKAKU_ROW_ERROR, name, item, data, row);
                    }
                    else
                    {
                        msg = string.Format(CHECK_SETTING_STR_HANKAKU_ERROR, name);
                    }
                }
            }
        }
        // 文字設定チェック（全角）
        private void CheckSettingZenkaku(string name, string data, string item, int row, ref string msg)
        {
            if ((msg == null) && (data != null) && (data.Length > 0))
            {
                // Full-width requires exactly two bytes per character. "あい" gives 4 bytes for 2
                // characters and passes; any single-byte character makes the totals differ.
                if (data.Length * 2 != _sjisEnc.GetByteCount(data))
                {
                    if ((item != null) && (row > 0))
                    {
                        msg = string.Format(CHECK_SETTING_STR_ZENKAKU_ROW_ERROR, name, item, data, row);
                    }
                    else
                    {
                        msg = string.Format(CHECK_SETTING_STR_ZENKAKU_ERROR, name);
                    }
                }
            }
        }

        // 全角記号設定チェック
        private void CheckSettingZenkakuSign(string name, string data, string item, int row, string[] notAllowed, ref string msg)
        {
            if ((msg == null) && (notAllowed != null))
            {
                for (int i = 0; i < notAllowed.Length; i++)
                {
                    // Only the first character of each notAllowed entry is searched for, and the
                    // first entry found ends the loop.
                    if (data.IndexOf(notAllowed[i][0]) >= 0)
                    {
                        // Unlike the half-width and full-width helpers, the row form is chosen on
                        // row alone, without testing item.
                        if (row > 0)
                        {
                            msg = string.Format(CHECK_SETTING_STR_ZENKAKU_SIGN_ROW_ERROR, name, item, data, row);
                        }
                        else
                        {
                            msg = string.Format(CHECK_SETTING_STR_ZENKAKU_SIGN_ERROR, name);
                        }

                        break;
                    }
                }
            }
        }

        // 設定チェック（キー系）
        private void CheckSettingKey(string name, string keyName, List<int> list, int min, int count, Boolean equal, ref string msg)
        {
            int wk;
            int max;

            // A null list is treated as nothing to check and leaves msg unchanged.
            if (list == null)
            {
                return;
            }

            // max is the highest allowed key. With min 0 and count 5, keys must lie in 0 to 4.
            max = min + count - 1;
            if (msg == null)
            {
                // 最小値
                if ((min >= 0) && (list.Count() > 0))
                {
                    wk = list.Min();
                    if (wk < min)
                    {
                        // The message gives the allowed range and the smallest key, which is the
                        // one below it.
                        msg = string.Format(CHECK_SETTING_ID_RANGE_ERROR, name, keyName) + "\r\n" + string.Format(CHECK_SETTING_RANGE, min, string.Empty, max, string.Empty) + "\r\n" + string.Format(CHECK_SETTING_VALUE, wk, string.Empty);
                    }
                }
                // 最大値
                if ((msg == null) && (max >= 0) && (list.Count() > 0))
                {
                    wk = list.Max();
                    if (wk > max)
                    {
                        // Here the reported value is the largest key, the one above the range.
                        msg = string.Format(CHECK_SETTING_ID_RANGE_ERROR, name, keyName) + "\r\n" + string.Format(CHECK_SETTING_RANGE, min, string.Empty, max, string.Empty) + "\r\n" + string.Format(CHECK_SETTING_VALUE, wk, string.Empty);
                    }
                }
                // 必要数
                if ((msg == null) && (count >= 0))
                {
                    // With equal set, there must be exactly count keys; otherwise count is only an
                    // upper limit. An empty list with equal and count 5 fails here with 0
                    // reported.
                    if (equal == true)
                    {
                        if (list.Count() != count)
                        {
                            msg = string.Format(CHECK_SETTING_ID_EQUAL_ERROR, name, count, list.Count());
                        }
                    }
                    else
                    {
                        if (list.Count() > count)
                        {
                            msg = string.Format(CHECK_SETTING_ID_MAX_ERROR, name, count, list.Count());
                        }
                    }
                }
            }
        }

        // IPアドレスチェック
        private void CheckSettingIPAddress(string name, string data, ref string msg)
        {
            if (msg == null)
            {
                // The text must split into exactly four dot-separated parts, each parsing as an
                // integer; "10.0.0" or "a.b.c.d" gets the format error.
                string[] unit = data.Split('.');
                if (unit.Length == 4)
                {
                    int[] val = new int[4];
                    if (int.TryParse(unit[0], out val[0]) && int.TryParse(unit[1], out val[1]) && int.TryParse(unit[2], out val[2]) && int.TryParse(unit[3], out val[3]))
                    {
                        // The first part must be 1 to 223, which rejects 0.x.x.x and 224.x.x.x;
                        // the other three parts must be non-negative and within their upper bound.
                        if ((val[0] < 1) || (val[0] > 223) || (val[1] < 0) || (val[1] > SETTING_DATA_SUMMARY_URL_MAX_LEN) || (val[2] < 0) || (val[2] > SETTING_DATA_SUMMARY_URL_MAX_LEN) || (val[3] < 0) || (val[3] > SETTING_DATA_SUMMARY_URL_MAX_LEN))
                        {
                            msg = string.Format(CHECK_SETTING_IP_ADDRESS_RANGE_ERROR, name);
                        }
                    }
                    else
                    {
                        msg = string.Format(CHECK_SETTING_IP_ADDRESS_ERROR, name);
                    }
                }
                else
                {
                    msg = string.Format(CHECK_SETTING_IP_ADDRESS_ERROR, name);
                }
            }
        }
        #endregion

        #region 設定データチェック
        // システム設定チェック
        public string CheckSystemSettings(SettingSystemSettings settings)
        {
            string msg = null;

            // 引数チェック
            if (settings == null)
            {
                // With null settings every later section is skipped because msg is already set, so
                // no property of settings is read.
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
            }

            // 録音と保存チェック
            if (msg == null)
            {
                // Each section runs only while no error exists, so the message returned always
                // comes from the earliest failing section in this order.
                msg = CheckRecord(settings.Record);
            }

            // システムチェック
            if (msg == null)
            {
                msg = CheckSystem(settings.System);
            }

            // NW設定チェック
            if (msg == null)
            {
                msg = CheckNetwork(settings.Network);
            }

            // 音声認識チェック
            if (msg == null)
            {
                msg = CheckSpeechRecognition(settings.SpeechRecognition);
            }

            // 要約チェック
            if (msg == null)
            {
                msg = CheckSummary(settings.Summary);
            }

            // 検索画面チェック
            if (msg == null)
            {
                // The last four sections all read from settings.SearchPlay.
                msg = CheckSearch(settings.SearchPlay.Search);
            }

            // 検索結果一覧チェック
            if (msg == null)
            {
                msg = CheckSearchResult(settings.SearchPlay.SearchResult);
            }

            // 画面表示項目チェック
            if (msg == null)
            {
                msg = CheckDisplayItem(settings.SearchPlay.DisplayItem);
            }

            // 再生設定チェック
            if (msg == null)
            {
                msg = CheckPlay(settings.SearchPlay.Play);
            }

            return msg;
        }

        // 録音と保存
        public string CheckRecord(SettingSystemRecord record)
        {
            string msg = null;
            // RecTime is read for both bounds and their comparison, so a missing one is reported
            // as a data error before any field is checked.
            if ((record == null) || (record.RecTime == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 録音方式
            CheckSettingNum(SETTING_DATA_RECORDING_METHOD_NAME, SETTING_DATA_RECORDING_METHOD_MIN, SETTING_DATA_RECORDING_METHOD_MAX, string.Empty, record.RecordingMethod, ref msg);
            // ファイル形式
            CheckSettingNum(SETTING_DATA_FILE_FORMAT_NAME, SETTING_DATA_FILE_FORMAT_MIN, SETTING_DATA_FILE_FORMAT_MAX, string.Empty, record.FileFormat, ref msg);
            // 保存容量
            CheckSettingNum(SETTING_DATA_STORAGE_CAPACITY_NAME, SETTING_DATA_STORAGE_CAPACITY_MIN, SETTING_DATA_STORAGE_CAPACITY_MAX, ITEM_GB, record.StorageCapacity, ref msg);
            // 録音時間（最小）
            CheckSettingNum(SETTING_DATA_REC_TIME_MIN_NAME, SETTING_DATA_REC_TIME_MIN_MIN, SETTING_DATA_REC_TIME_MIN_MAX, "秒", record.RecTime.Min, ref msg);
            // 録音時間（最大）
            CheckSettingNum(SETTING_DATA_REC_TIME_MAX_NAME, SETTING_DATA_REC_TIME_MAX_MIN, SETTING_DATA_REC_TIME_MAX_MAX, "秒", record.RecTime.Max, ref msg);
            // 録音時間（下限、上限）
            if (record.RecTime.Min >= record.RecTime.Max)
            {
                // The minimum recording time must be strictly less than the maximum: Min 10 with
                // Max 10 is rejected.
                msg = string.Format(CHECK_SETTING_NUM_UPPER_ERROR, SETTING_DATA_REC_TIME_MAX_NAME, SETTING_DATA_REC_TIME_MIN_NAME, ITEM_HOUR);
            }
            // 時刻ずれ補正
            CheckSettingNum(SETTING_DATA_TIME_SHIFT_NAME, SETTING_DATA_TIME_SHIFT_MIN, SETTING_DATA_TIME_SHIFT_MAX, "秒", record.TimeShift, ref msg);
            // 切電検知時間
            CheckSettingNum(SETTING_DATA_REC_END_DETECT_TIME_NAME, SETTING_DATA_REC_END_DETECT_TIME_MIN, SETTING_DATA_REC_END_DETECT_TIME_MAX, "秒", record.RecEndDetectTime, ref msg);
            // 切れ目検出
            CheckSettingEnabled(SETTING_DATA_TAIL_CUT_NAME, record.TailCut, ref msg);
            // 再生終了後に録音
            CheckSettingEnabled(SETTING_DATA_RECORD_IN_PLAYING_NAME, record.RecordInPlaying, ref msg);
            // テキスト送信時の音声送信遅延
            CheckSettingNum(SETTING_DATA_TEXT_SEND_DELAY, SETTING_DATA_TEXT_SEND_DELAY_MIN, SETTING_DATA_TEXT_SEND_DELAY_MAX, "秒", record.TextSendDelay, ref msg);
            // テキスト送信時に長い音声を分割
            CheckSettingEnabled(SETTING_DATA_TEXT_SPLIT, record.TextSplit, ref msg);

            // Null when every recording field passed, otherwise the first message set.
            return msg;
        }

        // システムチェック
        public string CheckSystem(SettingSystemSystem system)
        {
            string msg = null;
            // Terminal, FileSavePeriod and RecWatch are read for their fields below, so a missing
            // one ends the check with the data error.
            if ((system == null) || (system.Terminal == null) || (system.FileSavePeriod == null) || (system.RecWatch == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 端末情報（着信者番号）
            CheckSettingStr(SETTING_DATA_TERMINAL_NUMBER_NAME, SETTING_DATA_TERMINAL_NUMBER_MAX_LEN, true, RESTRICTION_STR_NORMAL, system.Terminal.Number, ref msg);
            // 端末情報（着信者名）
            CheckSettingStr(SETTING_DATA_TERMINAL_NAME_NAME, SETTING_DATA_TERMINAL_NAME_MAX_LEN, true, RESTRICTION_STR_NORMAL, system.Terminal.Name, ref msg);
            // 番号案内連携の録音保存容量
            CheckSettingNum(SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_NAME, SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_MIN, SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_MAX, ITEM_GB, system.CaltevexStorageCapacity, ref msg);
            // ファイル保存期間
            CheckSettingEnabled(SETTING_DATA_FILE_SAVE_PERIOD_USAGE_NAME, system.FileSavePeriod.Usage, ref msg);

            // ファイル保存期間（期間）
            CheckSettingNum(SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_NAME, SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_MIN, SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_MAX, "日", system.FileSavePeriod.Period, ref msg);
            // 通信ログ記録
            CheckSettingEnabled(SETTING_DATA_COMMUNICATION_LOG_NAME, system.CommunicationLog, ref msg);
            // 前回録音終了からの保持時間
            CheckSettingNum(SETTING_DATA_REC_KEEP_TIME_NAME, SETTING_DATA_REC_KEEP_TIME_MIN, SETTING_DATA_REC_KEEP_TIME_MAX, "分", system.RecWatch.RecKeepTime, ref msg);
            // 録音待ち受け停止時間
            CheckSettingNum(SETTING_DATA_REC_STOP_TIME_NAME, SETTING_DATA_REC_STOP_TIME_MIN, SETTING_DATA_REC_STOP_TIME_MAX, ITEM_HOUR, system.RecWatch.RecStopTime, ref msg);

            // 着信事由
            if (msg == null)
            {
                // A missing CallReason list is an error. An empty list passes the loop but fails
                // the key check, which demands exactly five entries.
                if (system.CallReason != null)
                {
                    // id and name hold the values of earlier rows, so each row is compared only
                    // with the rows before it.
                    List<int> id = new List<int>();
                    List<string> name = new List<string>();
                    int wk;
                    for (int i = 0; i < system.CallReason.Length; i++)
                    {
                        if (msg == null)
                        {
                            // ID重複チェック
                            wk = id.IndexOf((int)system.CallReason[i].Id);
                            // wk is the 0-based index of the earlier row with the same ID, and
                            // messages report rows 1-based: IDs 0, 1, 1 are reported as a
                            // duplicate of row 2 found at row 3.
                            if (wk >= 0)
                            {
                                msg = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_CALL_REASON_NAME, ITEM_ID, (int)system.CallReason[i].Id, wk + 1, i + 1);
                                break;
                            }
                        }
                        // Each name must be present and non-empty, at most 10 characters,
                        // encodable, and free of the normal restricted symbols.
                        CheckSettingStr(SETTING_DATA_CALL_REASON_NAME, SETTING_DATA_CALL_REASON_MAX_LEN, false, RESTRICTION_STR_NORMAL, system.CallReason[i].Name, ref msg);
                        if (msg == null)
                        {
                            // 着信事由重複チェック
                            wk = name.IndexOf(system.CallReason[i].Name);
                            // Names must be unique as exact strings, compared the same way as the
                            // IDs.
                            if (wk >= 0)
                            {
                                msg = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_CALL_REASON_NAME, ITEM_NAME, system.CallReason[i].Name, wk + 1, i + 1);
                                break;
                            }
                        }

                        // The row is recorded even when its name check failed; the break below
                        // then ends the loop.
                        id.Add((int)system.CallReason[i].Id);
                        name.Add(system.CallReason[i].Name);
                        if (msg != null)
                        {
                            break;
                        }
                    }

                    // After the loop, IDs must lie in 0 to 4 and number exactly five, which
                    // together with the duplicate check means each of 0 to 4 exactly once. Nothing
                    // happens here when a row has already failed.
                    CheckSettingKey(SETTING_DATA_CALL_REASON_NAME, ITEM_ID, id, 0, MAX_SYSTEM_CALL_REASON, true, ref msg);
                }
                else
                {
                    msg = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_CALL_REASON_NAME);
                }
            }

            return msg;
        }

        // NW設定チェック
        public string CheckNetwork(SettingSystemNetwork network)
        {
            string msg = null;
            // These three sub-objects are tested together; any missing one returns the data error
            // at once.
            if ((network == null) || (network.AralmWatch == null) || (network.DataTransfer == null) || (network.ExternalCooperation == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // With Usage 0 nothing else is checked and null is returned. Usage 1 checks the
            // connection fields, Usage 2 the folder of EndPoint[0] and Usage 3 that of
            // EndPoint[1]; any other non-zero value gets only the common checks.
            if (network.NTTcooperation.Usage != (long)TypeCALTEVEXCooperation.Off)
            {
                // NTT科様連携または録音システム連携を行う場合
                // 内線情報（内線番号）
                CheckSettingStr(SETTING_DATA_EXTENSION_NUMBER, SETTING_DATA_EXTENSION_NUMBER_MAX_LEN, false, RESTRICTION_STR_NORMAL, network.ExtensionNumber, ref msg);
                // The extension number is required, while the extension name may be blank; both
                // are limited to 20 characters.
                CheckSettingStr(SETTING_DATA_EXTENSION_NAME, SETTING_DATA_EXTENSION_NAME_MAX_LEN, true, RESTRICTION_STR_NORMAL, network.ExtensionName, ref msg);
                // NTT科様連携
                CheckSettingType(SETTING_DATA_CALTEVEX_COOPERATION, typeof(TypeCALTEVEXCooperation), network.NTTcooperation.Usage, ref msg);
                // 科様BOXの場合
                if (network.NTTcooperation.Usage == (long)TypeCALTEVEXCooperation.BizPhone)
                {
                    // IPアドレス
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_IP_ADDRESS, SETTING_DATA_CALTEVEX_COOPERATION_IP_ADDRESS_MAX_LEN, false, null, network.NTTcooperation.BusinessPhoneCooperation.IpAddress, ref msg);
                    // Once the length check has passed, the text must also parse as a dotted
                    // four-part address.
                    CheckSettingIPAddress(SETTING_DATA_CALTEVEX_COOPERATION_IP_ADDRESS, network.NTTcooperation.BusinessPhoneCooperation.IpAddress, ref msg);
                    // ポート
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_PORT, SETTING_DATA_CALTEVEX_COOPERATION_PORT_MAX_LEN, false, null, network.NTTcooperation.BusinessPhoneCooperation.Port.ToString(), ref msg);
                    // The port is first limited to five digits through its string form, and only
                    // then range-checked from 1; the guard keeps the numeric check from running
                    // after the length check failed.
                    if (msg == null)
                    {
                        CheckSettingNum(SETTING_DATA_CALTEVEX_COOPERATION_PORT, SETTING_DATA_CALTEVEX_COOPERATION_PORT_MIN, SETTING_DATA_CALTEVEX_COOPERATION_PORT_MAX, string.Empty, network.NTTcooperation.BusinessPhoneCooperation.Port, ref msg);
                    }
                    // ユーザ名
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_USERNAME, SETTING_DATA_CALTEVEX_COOPERATION_USERNAME_MAX_LEN, false, null, network.NTTcooperation.BusinessPhoneCooperation.UserName, ref msg);
                    // The user name must be all single-byte characters after its length check.
                    CheckSettingHankaku(SETTING_DATA_CALTEVEX_COOPERATION_USERNAME, network.NTTcooperation.BusinessPhoneCooperation.UserName, null, 0, ref msg);
                    // パスワード
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_PASSWORD, SETTING_DATA_CALTEVEX_COOPERATION_PASSWORD_MAX_LEN, false, null, network.NTTcooperation.BusinessPhoneCooperation.Password, ref msg);
                    // The password gets the same length and half-width rules as the user name.
                    CheckSettingHankaku(SETTING_DATA_CALTEVEX_COOPERATION_PASSWORD, network.NTTcooperation.BusinessPhoneCooperation.Password, null, 0, ref msg);
                }
                // 番号案内BOXの場合
                else if (network.NTTcooperation.Usage == (long)TypeCALTEVEXCooperation.Cloud_0)
                {
                    // フォルダ
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_FOLDER, SETTING_DATA_CALTEVEX_COOPERATION_FOLDER_MAX_LEN, false, RESTRICTION_STR_PATH_CLOUD, network.NTTcooperation.CloudCooperation.EndPoint[0].Path, ref msg);
                }
                // 録音システム連携の場合
                else if (network.NTTcooperation.Usage == (long)TypeCALTEVEXCooperation.Cloud_1)
                {
                    // フォルダ
                    CheckSettingStr(SETTING_DATA_CALTEVEX_COOPERATION_FOLDER, SETTING_DATA_CALTEVEX_COOPERATION_FOLDER_MAX_LEN, false, RESTRICTION_STR_PATH_CLOUD, network.NTTcooperation.CloudCooperation.EndPoint[1].Path, ref msg);
                }
            }

            return msg;
        }

        // 音声認識チェック
        public string CheckSpeechRecognition(SettingSpeechRecognition speechRecognition)
        {
            // 引数チェック
            string msg = null;
            // Every nested object read below is tested here, so the field checks never meet a null
            // parent.
            if ((speechRecognition == null) || (speechRecognition.SpeechRecognitionMode == null) || (speechRecognition.TextDisplay == null) || (speechRecognition.TextSaving == null) || (speechRecognition.TextSaving.AutomaticTextSaving == null) || (speechRecognition.TextSaving.AutomaticTextSaving.Local == null) || (speechRecognition.TextSaving.AutomaticTextSaving.Network == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 音声認識モード
            // 半角数字と数値の変換
            CheckSettingType(SETTING_DATA_ARABIC_NUMERAL_CONVERSION_NAME, typeof(TranscribeProc.TypeArabicNumeralConversion), speechRecognition.SpeechRecognitionMode.ArabicNumeralConversion, ref msg);
            //　アラビア数字の○○○<等情報>化
            CheckSettingEnabled(SETTING_DATA_ARABIC_NUMERAL_MASKING_NAME, speechRecognition.SpeechRecognitionMode.ArabicNumeralMasking, ref msg);
            // 苗字名前カタカナ変換
            CheckSettingEnabled(SETTING_DATA_PERSONAL_NAME_KATAKANA_CONVERSION_NAME, speechRecognition.SpeechRecognitionMode.PersonalNameKatakanaConversion, ref msg);

            // テキスト表示
            CheckSettingEnabled(SETTING_DATA_TEXT_DISPLAY_REMOVE_FILLER_NAME, speechRecognition.TextDisplay.RemoveFiller, ref msg);
            CheckSettingEnabled(SETTING_DATA_TEXT_DISPLAY_ADD_PUNCTUATION_NAME, speechRecognition.TextDisplay.AddPunctuation, ref msg);

            // テキスト保存
            CheckSettingType(SETTING_DATA_TEXT_SAVING_QUOTATION_MARKS_NAME, typeof(TranscribeProc.TypeTextSaveQuotationMarks), speechRecognition.TextSaving.QuotationMarks, ref msg);
            // The saving format and quotation marks must be values of their TranscribeProc types,
            // the same types the search result export uses.
            CheckSettingType(SETTING_DATA_TEXT_SAVING_FORMAT_NAME, typeof(TranscribeProc.TypeTextSaveFormat), speechRecognition.TextSaving.Format, ref msg);
            CheckSettingEnabled(SETTING_DATA_TEXT_SAVING_REMOVE_FILLER_NAME, speechRecognition.TextSaving.RemoveFiller, ref msg);
            CheckSettingEnabled(SETTING_DATA_TEXT_SAVING_ADD_PUNCTUATION_NAME, speechRecognition.TextSaving.AddPunctuation, ref msg);

            // 自動テキスト出力
            CheckSettingEnabled(SETTING_DATA_AUTOMATIC_TEXT_SAVING_USAGE_NAME, speechRecognition.TextSaving.AutomaticTextSaving.Usage, ref msg);
            // The output destination is validated only when automatic output is on (Usage 1);
            // other values skip it.
            if ((msg == null) && (speechRecognition.TextSaving.AutomaticTextSaving.Usage == (long)TypeEnabled.Enabled))
            {
                // 利用する場合
                CheckSettingEnabled(SETTING_DATA_AUTOMATIC_TEXT_SAVING_SELECT_NAME, speechRecognition.TextSaving.AutomaticTextSaving.Select, ref msg);
                // Select 0 means the local path. Any other value, or an earlier failure, leads to
                // the network branch, where the helpers do nothing once msg is set.
                if ((msg == null) && (speechRecognition.TextSaving.AutomaticTextSaving.Select == (long)TypeAutomaticTextSavingSelect.Local))
                {
                    // ローカルの場合
                    CheckSettingStr(SETTING_DATA_AUTOMATIC_TEXT_SAVING_LOACL_PATH_NAME, SETTING_DATA_AUTOMATIC_TEXT_SAVING_LOACL_PATH_MAX_LEN, false, RESTRICTION_STR_PATH, speechRecognition.TextSaving.AutomaticTextSaving.Local.Path, ref msg);
                }
                else
                {
                    // ネットワークの場合
                    CheckSettingStr(SETTING_DATA_AUTOMATIC_TEXT_SAVING_NETWORK_PATH_NAME, SETTING_DATA_AUTOMATIC_TEXT_SAVING_NETWORK_PATH_MAX_LEN, false, RESTRICTION_STR_PATH, speechRecognition.TextSaving.AutomaticTextSaving.Network.Path, ref msg);
                    // The network user name is required, at most 20 characters, and must avoid the
                    // Windows user-name restricted symbols.
                    CheckSettingStr(SETTING_DATA_AUTOMATIC_TEXT_SAVING_USER_NAME_NAME, SETTING_DATA_AUTOMATIC_TEXT_SAVING_USER_NAME_MAX_LEN, false, RESTRICTION_STR_WIN_USER, speechRecognition.TextSaving.AutomaticTextSaving.Network.UserName, ref msg);
                    // A user name made only of dots and spaces, such as ". .", is rejected,
                    // because removing both leaves an empty string.
                    if ((msg == null) && (speechRecognition.TextSaving.AutomaticTextSaving.Network.UserName != null) && (speechRecognition.TextSaving.AutomaticTextSaving.Network.UserName.Length > 0) && (speechRecognition.TextSaving.AutomaticTextSaving.Network.UserName.Replace(".", "").Replace(" ", "").Length == 0))
                    {
                        msg = string.Format(CHECK_SETTING_STR_USER_ERROR, SETTING_DATA_AUTOMATIC_TEXT_SAVING_USER_NAME_NAME);
                    }
                    CheckSettingStr(SETTING_DATA_AUTOMATIC_TEXT_SAVING_PASSWORD_NAME, SETTING_DATA_AUTOMATIC_TEXT_SAVING_PASSWORD_MAX_LEN, false, null, speechRecognition.TextSaving.AutomaticTextSaving.Network.Password, ref msg);
                    // The password must also be all single-byte characters.
                    CheckSettingHankaku(SETTING_DATA_AUTOMATIC_TEXT_SAVING_PASSWORD_NAME, speechRecognition.TextSaving.AutomaticTextSaving.Network.Password, null, 0, ref msg);
                }
            }

            return msg;
        }

        // 要約チェック
        public string CheckSummary(SettingSummary summary)
        {
            // 引数チェック
            string msg = null;
            if (summary == null)
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 利用設定
            CheckSettingEnabled(SETTING_DATA_SUMMARY_USAGE_NAME, summary.SummaryUsage, ref msg);
            // 要約URL
            CheckSettingStr(SETTING_DATA_SUMMARY_URL_NAME, SETTING_DATA_SUMMARY_URL_MAX_LEN, true, RESTRICTION_STR_URL, summary.QuickSummaryUrl, ref msg);
            // The URL may be blank in general, but when summaries are on (SummaryUsage 1) a null
            // or empty URL is an error.
            if ((msg == null) && (summary.SummaryUsage == (long)TypeEnabled.Enabled))
            {
                // 利用する場合
                if ((summary.QuickSummaryUrl == null) || (summary.QuickSummaryUrl == string.Empty))
                {
                    msg = CHECK_SETTING_SUMMARY_URL_NONE_ERROR;
                }
            }

            return msg;
        }

        // 検索画面チェック
        public string CheckSearch(SettingSearch search)
        {
            // 引数チェック
            string msg = null;
            // ExactMatch, MessageNotify and Save are all read below, so a missing one gives the
            // data error.
            if ((search == null) || (search.ExactMatch == null) || (search.MessageNotify == null) || (search.Save == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 完全一致
            CheckSettingEnabled(SETTING_DATA_SEARCH_EXACT_MATCH_USER_ID_NAME, search.ExactMatch.UserId, ref msg);
            CheckSettingEnabled(SETTING_DATA_SEARCH_EXACT_MATCH_USER_NAME_NAME, search.ExactMatch.UserName, ref msg);
            CheckSettingEnabled(SETTING_DATA_SEARCH_EXACT_MATCH_LOGIN_NAME_NAME, search.ExactMatch.LoginName, ref msg);
            CheckSettingEnabled(SETTING_KEY_NAME_SEARCH_EXACT_MATCH_ADDRESS, search.ExactMatch.Address, ref msg);
            CheckSettingEnabled(SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NUMBER, search.ExactMatch.ExtensionNumber, ref msg);
            CheckSettingEnabled(SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NAME, search.ExactMatch.ExtensionName, ref msg);
            CheckSettingEnabled(SETTING_KEY_NAME_SEARCH_EXACT_MATCH_PARTY_ADDRESS, search.ExactMatch.PartyAddress, ref msg);
            CheckSettingEnabled(SETTING_DATA_SEARCH_EXACT_MATCH_CUSTOMER_NUMBER_NAME, search.ExactMatch.CustomerNumber, ref msg);
            CheckSettingEnabled(SETTING_DATA_SEARCH_EXACT_MATCH_CUSTOMER_NAM_NAME, search.ExactMatch.CustomerName, ref msg);

            // メッセージ通知
            CheckSettingEnabled(SETTING_DATA_SEARCH_CLEAR_CONDITIONS_NAME, search.MessageNotify.ClearConditions, ref msg);

            // 検索条件保存
            CheckSettingEnabled(SETTING_DATA_SEARCH_SAVE_CONDITIONS_NAME, search.Save.Conditions, ref msg);

            // Null when all search screen flags are valid.
            return msg;
        }

        // 検索結果一覧チェック
        public string CheckSearchResult(SettingSearchResult searchResult)
        {
            // 引数チェック
            string msg = null;
            // FixedColumn and SaveData are both read below, so a missing one gives the data error.
            if ((searchResult == null) || (searchResult.FixedColumn == null) || (searchResult.SaveData == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 固定列
            CheckSettingType(SETTING_DATA_SEARCH_RESULT_FIXED_COLUMN_NAME, typeof(TypeFixedColumn), searchResult.FixedColumn.Column, ref msg);

            // データ保存
            CheckSettingType(SETTING_DATA_SAVE_DATA_QUOTATION_MARKS_NAME, typeof(TranscribeProc.TypeTextSaveQuotationMarks), searchResult.SaveData.QuotationMarks, ref msg);
            // The export format is checked against the same type as the text saving format.
            CheckSettingType(SETTING_DATA_SAVE_DATA_FORMAT_NAME, typeof(TranscribeProc.TypeTextSaveFormat), searchResult.SaveData.Format, ref msg);

            return msg;
        }

        // 画面表示項目チェック
        public string CheckDisplayItem(SettingDisplayItem[] displayItem)
        {
            // 画面表示項目
            string msg = null;
            // Names of earlier items, kept for duplicate detection.
            List<string> name = new List<string>();
            if (displayItem == null)
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // Items are checked in order and the loop stops at the first failing item; an empty
            // array passes.
            for (int i = 0; i < displayItem.Length; i++)
            {
                CheckSettingStr(SETTING_DATA_DISPLAY_ITEM_NAME_NAME, SETTING_DATA_DISPLAY_ITEM_NAME_MAX_LEN, false, null, displayItem[i].Name, ref msg);
                // 重複チェック
                if (msg == null)
                {
                    // Duplicate positions are reported 1-based, as in the call reason check.
                    int wk = name.IndexOf(displayItem[i].Name);
                    if (wk >= 0)
                    {
                        msg = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_DISPLAY_ITEM_NAME_NAME, ITEM_NAME, displayItem[i].Name, wk + 1, i + 1);
                        break;
                    }
                }

                CheckSettingEnabled(SETTING_DATA_DISPLAY_ITEM_DISPLAY_NAME, displayItem[i].Display, ref msg);
                // The column width must be at least 3.
                CheckSettingNum(SETTING_DATA_DISPLAY_ITEM_WIDTH_NAME, SETTING_DATA_DISPLAY_ITEM_WIDTH_MIN, SETTING_DATA_DISPLAY_ITEM_WIDTH_MAX, string.Empty, displayItem[i].Width, ref msg);
                // Position must be a value of TypeFixedColumn.
                CheckSettingType(SETTING_DATA_DISPLAY_ITEM_POSITION_NAME, typeof(TypeFixedColumn), displayItem[i].Position, ref msg);
                // The name is recorded even when this item failed; the break below then ends the
                // loop.
                name.Add(displayItem[i].Name);
                if (msg != null)
                {
                    break;
                }
            }

            return msg;
        }

        // 再生設定チェック
        public string CheckPlay(SettingPlay play)
        {
            // 引数チェック
            string msg = null;
            // PlayFlag is read below, so a missing one gives the data error.
            if ((play == null) || (play.PlayFlag == null))
            {
                msg = CHECK_SETTING_SYSTEM_DATA_ERROR;
                return msg;
            }

            // 再生フラグ解除タイミングチェック
            CheckSettingType(SETTING_DATA_PLAY_FLAG_UPDATE_TIMING_NAME, typeof(TypePlayFlagUpdateTiming), play.PlayFlag.update_timing, ref msg);

            // Null when the play flag timing is a valid value.
            return msg;
        }
        #endregion
    }
}
