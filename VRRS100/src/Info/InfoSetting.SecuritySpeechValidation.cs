/*
 * Validates settings objects before they are stored, and reads sections back out of the held
 * _rs100Settings. Each Check method returns null when the input passes. Otherwise it returns one
 * user-facing message, usually for the first failing item, built from shared message constants.
 * Within a method, a single message string is passed by ref to the CheckSetting helper calls, and
 * many later steps run only while it is still null. CheckSpeechRecognitionSettings chains the
 * word-list checks in a fixed order, and CheckDictionaryChange compares incoming dictionary
 * entries with the stored ones. The getters return parts of the stored settings, a password-free
 * copy of the security settings, or a trimmed JSON object holding one section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VRRS100.Logic.Sys;
using VRRS100.Json;
using Newtonsoft.Json.Linq;

namespace VRRS100.Info
{
    public partial class InfoSetting
    {
        #region セキュリティ設定

        // セキュリティ設定チェック
        public string CheckSecuritySettings(SettingSecuritySettings settings)
        {
            // Returns null for valid settings, or the first error found, with the offending user's
            // ID appended. Users are checked in array order, and the loop stops at the first user
            // that produced a message. Login settings are checked only when every user passed.
            string strMessage = null;

            // A null settings object gets the generic data error at once, and nothing else is
            // examined.
            if (settings == null)
            {
                strMessage = CHECK_SETTING_SECURITY_DATA_ERROR;
                return strMessage;
            }
            // A null User array is rejected below. An empty array skips the loop and goes straight
            // to the login checks.
            if (settings.User != null)
            {
                int userNo;
                List<int> userIds = new List<int>();
                // Holds the IDs of users already processed, so that each later user can be checked
                // against them for duplicates.
                List<string> userId = new List<string>();

                for (int i = 0; i < settings.User.Length; i++)
                {
                    // The user ID goes through three checks that share strMessage: CheckSettingStr
                    // with limit 20, CheckSettingStr with the user-ID pattern, then
                    // CheckSettingHankaku.
                    CheckSettingStr(SETTING_DATA_SECURITY_USER_ID_NAME, SETTING_DATA_SECURITY_USER_ID_MAX_LEN, false, null, settings.User[i].UserId, ref strMessage);
                    CheckSettingStr(SETTING_DATA_SECURITY_USER_ID_NAME, CHECK_PATTERN_USER_ID, CHECK_PATTERN_TEXT_USER_ID, settings.User[i].UserId, ref strMessage);
                    CheckSettingHankaku(SETTING_DATA_SECURITY_USER_ID_NAME, settings.User[i].UserId, null, 0, ref strMessage);

                    // The duplicate search runs only when the ID passed its own checks. The
                    // current ID is searched before it is added, so any match is an earlier user.
                    // Example: the same ID at positions 2 and 5 (i = 4, userNo = 1) is reported as
                    // 2 and 5.
                    if (strMessage == null)
                    {
                        userNo = userId.IndexOf(settings.User[i].UserId);
                        if (userNo >= 0)
                        {
                            strMessage = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_SECURITY_USER_ID_NAME, ITEM_NAME, settings.User[i].UserId, userNo + 1, i + 1);
                            break;
                        }
                    }
                    CheckSettingStr(SETTING_DATA_SECURITY_USER_NAME_NAME, SETTING_DATA_SECURITY_USER_NAME_MAX_LEN, true, RESTRICTION_STR_NORMAL, settings.User[i].UserName, ref strMessage);
                    // A user without a Password object skips the plain-text flag check instead of
                    // failing.
                    if (strMessage == null && settings.User[i].Password != null)
                    {
                        CheckSettingEnabled(SETTING_DATA_SECURITY_PASSWORD_PLAIN_TEXT_NAME, settings.User[i].Password.PlaneText, ref strMessage);
                    }
                    CheckSettingEnabled(SETTING_DATA_SECURITY_PROTECTION_NAME, settings.User[i].Protection, ref strMessage);
                    // A missing UserValidityPeriod is an error, unlike a missing Password.
                    if (strMessage == null)
                    {
                        if (settings.User[i].UserValidityPeriod != null)
                        {
                            CheckSettingEnabled(SETTING_DATA_SECURITY_VALIDITY_PERIOD_NAME, settings.User[i].UserValidityPeriod.IndefinitePeriod, ref strMessage);
                            // StartDate and EndDate are numeric. Appending "000000" turns a value
                            // such as 12345678 into the string "12345678000000" for
                            // CheckSettingTime. The bounds come from CHECK_DATETIME_MIN and
                            // CHECK_DATETIME_MAX, which are parsed on every call.
                            CheckSettingTime(SETTING_DATA_SECURITY_VALIDITY_PERIOD_START_NAME, DateTime.Parse(CHECK_DATETIME_MIN), DateTime.Parse(CHECK_DATETIME_MAX), settings.User[i].UserValidityPeriod.StartDate + "000000", ref strMessage);
                            CheckSettingTime(SETTING_DATA_SECURITY_VALIDITY_PERIOD_END_NAME, DateTime.Parse(CHECK_DATETIME_MIN), DateTime.Parse(CHECK_DATETIME_MAX), settings.User[i].UserValidityPeriod.EndDate + "000000", ref strMessage);
                            // The start/end order is compared on the raw numeric values, and only
                            // once both bound checks left the message empty. Equal start and end
                            // values pass.
                            if (strMessage == null && settings.User[i].UserValidityPeriod.StartDate > settings.User[i].UserValidityPeriod.EndDate)
                            {
                                strMessage = string.Format(CHECK_SETTING_TIME_ERROR_START_END, SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_NAME);
                            }
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_VALIDITY_PERIOD_NAME);
                        }
                    }
                    if (strMessage == null)
                    {
                        if (settings.User[i].PasswordExpirationDate != null)
                        {
                            // ValidDays is range-checked from 0 to
                            // SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_MAX, with "日" as the
                            // unit text in the message.
                            CheckSettingNum(SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_NAME, SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_MIN, SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_MAX, "日", settings.User[i].PasswordExpirationDate.ValidDays, ref strMessage);
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_NAME);
                        }
                    }
                    CheckSettingEnabled(SETTING_DATA_SECURITY_OPERATOR_RESTRICTION_FUNCTION_NAME, settings.User[i].OperatorRestrictionFunction, ref strMessage);
                    if (strMessage == null)
                    {
                        // Both authority groups must be present. A null group produces the
                        // missing-item message for that group.
                        if (settings.User[i].RecPlayOperationAuthority != null)
                        {
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_TEXT_EDIT_NAME, settings.User[i].RecPlayOperationAuthority.TextEdit, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_PLAY_FLAG_NAME, settings.User[i].RecPlayOperationAuthority.PlayFlag, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_MEMO_NAME, settings.User[i].RecPlayOperationAuthority.Memo, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_CALL_REASON_NAME, settings.User[i].RecPlayOperationAuthority.CallReason, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_CUSTOMER_INFORMATION_NAME, settings.User[i].RecPlayOperationAuthority.CustomerInformation, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_WAV_COPY_NAME, settings.User[i].RecPlayOperationAuthority.WavCopy, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_FILE_DELETE_NAME, settings.User[i].RecPlayOperationAuthority.FileDelete, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_TEXT_CONVERT_NAME, settings.User[i].RecPlayOperationAuthority.TextConvert, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_SUMMARY_NAME, settings.User[i].RecPlayOperationAuthority.Summary, ref strMessage);
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_AUTHORITY_PLAY_NAME);
                        }
                    }
                    if (strMessage == null)
                    {
                        if (settings.User[i].OtherOperationAuthority != null)
                        {
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_SYSTEM_SETTINGS_NAME, settings.User[i].OtherOperationAuthority.SystemSettings, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_SECURITY_SETTINGS_NAME, settings.User[i].OtherOperationAuthority.SecuritySettings, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_SPEECH_DICTIONARY_SETTINGS_NAME, settings.User[i].OtherOperationAuthority.SpeechDictionarySettings, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_REGISTRATION_VALUE_LOG_NAME, settings.User[i].OtherOperationAuthority.RegistrationValueLog, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_DATA_SAVE_TEXT_SAVE_NAME, settings.User[i].OtherOperationAuthority.DataSaveTextSave, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_ANALYSIS_NAME, settings.User[i].OtherOperationAuthority.Analysis, ref strMessage);
                            CheckSettingEnabled(SETTING_DATA_SECURITY_AUTHORITY_ALARM_CLEAR_NAME, settings.User[i].OtherOperationAuthority.AlarmClear, ref strMessage);
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_AUTHORITY_OTHER_NAME);
                        }
                    }
                    // These two flags are checked for every user, regardless of what the earlier
                    // steps found.
                    CheckSettingEnabled(SETTING_DATA_SECURITY_PASSWORD_CHANGE_NEXT_LOGIN_NAME, settings.User[i].PasswordChangeNextLogin, ref strMessage);
                    CheckSettingEnabled(SETTING_DATA_SECURITY_ALLOW_USER_PASSWORD_CHANGE_NAME, settings.User[i].AllowUserPasswordChange, ref strMessage);

                    userIds.Add((int)settings.User[i].Id);
                    // The ID is recorded even when this user failed. In that case the loop breaks
                    // right after, so the list is consulted for a later user only when every
                    // earlier user passed.
                    userId.Add(settings.User[i].UserId);

                    // Once any check for this user has set a message, the user's ID is appended
                    // and the loop ends. IDs longer than 20 characters are cut to their first 20
                    // plus "...", so a 25-character ID shows 20 characters and the ellipsis.
                    if (strMessage != null)
                    {
                        if (settings.User[i].UserId.Length > 20)
                        {
                            strMessage = string.Format(CHECK_SETTING_ADD_USER_ID, strMessage, settings.User[i].UserId.Substring(0, 20) + "...");
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_ADD_USER_ID, strMessage, settings.User[i].UserId);
                        }
                        break;
                    }
                }
                if (strMessage == null)
                {
                    // Login settings are required whenever users are present. CheckSettingType
                    // checks Method against TypeLoginSettingMethod.
                    if (settings.LoginSetting != null)
                    {
                        CheckSettingType(SETTING_DATA_SECURITY_LOGIN_SETTING_NAME, typeof(TypeLoginSettingMethod), settings.LoginSetting.Method, ref strMessage);
                        if (strMessage == null)
                        {
                            // SessionTimeOut must lie between 1 and
                            // SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_MAX. The range message
                            // gets a second line stating the allowed span as 1 minute to 99 days.
                            if (settings.LoginSetting.SessionTimeOut < SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_MIN || settings.LoginSetting.SessionTimeOut > SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_MAX)
                            {
                                strMessage = string.Format("{0}\r\n1分以上 かつ 99日以内で設定してください。",
                                    string.Format(CHECK_SETTING_NUM_RANGE_ERROR, SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_NAME));
                            }
                        }
                        // The two login flags are checked even if the timeout check already
                        // failed, so their results go into the same shared message.
                        CheckSettingEnabled(SETTING_DATA_SECURITY_LOGIN_ALARM_REC_WITHOUT_LOGIN_NAME, settings.LoginSetting.AlarmRecWithoutLogin, ref strMessage);
                        CheckSettingEnabled(SETTING_DATA_SECURITY_LOGIN_DUPLICATE_LOGIN, settings.LoginSetting.DuplicateLogin, ref strMessage);
                    }
                    else
                    {
                        strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_PASSWORD_NAME);
                    }
                }
            }
            else
            {
                strMessage = string.Format(CHECK_SETTING_STR_NULL_ERROR, SETTING_DATA_SECURITY_USER_ID_NAME);
            }

            return strMessage;
        }

        #endregion
        #region 音声認識設定

        // 音声認識設定チェック
        public string CheckSpeechRecognitionSettings(SettingSpeechRecognitionSettings settings)
        {
            // Runs the four word-list checks in a fixed order and returns the first message. A
            // null settings object skips all of them with the generic data error.
            string str = null;

            if (settings == null)
            {
                str = CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR;
            }

            // 指定語句
            if (str == null)
            {
                str = CheckSpecificWord(settings.SpecificWord);
            }

            // よく出てくる単語
            if (str == null)
            {
                str = CheckDictionary(settings.AdditionalDictionary, null);
            }

            // 単語置換え
            if (str == null)
            {
                str = CheckWordReplace(settings.WordReplace);
            }

            // フィラー削除
            if (str == null)
            {
                str = CheckRemoveFiller(settings.RemoveFiller);
            }

            return str;
        }

        // 指定語句チェック
        public string CheckSpecificWord(SettingSpecificWord specific)
        {
            // words and words2 end up holding the NG list and the required list, so that words
            // appearing in both lists can be found.
            string strMessage = null;
            List<string> words = new List<string>();
            List<string> words2 = new List<string>();
            int no;

            // Both lists must exist, and each may hold at most 100 entries.
            if (specific == null || specific.NgWord == null || specific.RequiredWord == null)
            {
                strMessage = CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR;
            }
            if (strMessage == null && specific.NgWord.Length > MAX_SPECIFIC_WORD)
            {
                strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_SPECIFIC_WORD_NG_NAME, ITEM_WORD_COUNT, MAX_SPECIFIC_WORD);
            }
            if (strMessage == null && specific.RequiredWord.Length > MAX_SPECIFIC_WORD)
            {
                strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_SPECIFIC_WORD_REQUIRED_NAME, ITEM_WORD_COUNT, MAX_SPECIFIC_WORD);
            }

            if (strMessage == null)
            {
                // CheckSpecificWordItem replaces the list it gets by ref. After success, words
                // holds every NG word and words2 every required word.
                strMessage = CheckSpecificWordItem(specific.NgWord, SETTING_DATA_SPECIFIC_WORD_NG_NAME, ref words);
            }
            if (strMessage == null)
            {
                strMessage = CheckSpecificWordItem(specific.RequiredWord, SETTING_DATA_SPECIFIC_WORD_REQUIRED_NAME, ref words2);
            }

            if (strMessage == null)
            {
                // No word may appear in both lists. Example: NG entry 3 and required entry 1 both
                // hold "x" (i = 2, no = 0), so the message names NG 3 and required 1.
                for (int i = 0; i < words.Count; i++)
                {
                    no = words2.IndexOf(words[i]);
                    if (no >= 0)
                    {
                        strMessage = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_SPECIFIC_WORD_NAME, ITEM_NAME, words[i], SETTING_DATA_SPECIFIC_WORD_NG_NAME + " " + (i + 1), SETTING_DATA_SPECIFIC_WORD_REQUIRED_NAME + " " + (no + 1));
                        break;
                    }
                }
            }
            return strMessage;
        }

        // 指定語句個別チェック
        public string CheckSpecificWordItem(string[] wordItem, string name, ref List<string> words)
        {
            // Checks each word with limit 20 and RESTRICTION_STR_WORD, then rejects repeats within
            // the same list, stopping at the first problem.
            string strMessage = null;
            // words is replaced with a new list, so whatever the caller passed in is discarded.
            // The caller sees only this list's words.
            words = new List<string>();
            int no;

            for (int i = 0; i < wordItem.Length; i++)
            {
                CheckSettingStr(name, SETTING_DATA_SPECIFIC_WORD_MAX_LEN, false, RESTRICTION_STR_WORD, wordItem[i], ref strMessage);
                if (strMessage == null)
                {
                    // The duplicate search runs only when the word passed its own check. The
                    // message reports the earlier position (no + 1) and the current one (i + 1),
                    // both 1-based.
                    no = words.IndexOf(wordItem[i]);
                    if (no >= 0)
                    {
                        strMessage = string.Format(CHECK_SETTING_DUPLICATED_ERROR, name, ITEM_NAME, wordItem[i], no + 1, i + 1);
                        break;
                    }
                }
                // The word is added even when it failed, but the loop breaks right after. The list
                // is therefore complete only when the method returns null.
                words.Add(wordItem[i]);
                if (strMessage != null)
                {
                    break;
                }
            }
            return strMessage;
        }

        // よく出てくる単語チェック
        public string CheckDictionary(SettingAdditionalDictionary dictionary, List<string> csvList)
        {
            // words and csvIndex are shared by the five category calls. Each entry is keyed with
            // its category number, so the same word in two categories is not a duplicate.
            string strMessage = null;
            List<string> words = new List<string>();
            List<long> csvIndex = new List<long>();

            // All five category arrays must exist, and together they may hold at most 1000
            // entries. For example, 400 + 400 + 100 + 100 + 1 = 1001 fails.
            if (dictionary == null || dictionary.FirstName == null || dictionary.LastName == null
                || dictionary.PlaceName == null || dictionary.ProductName == null || dictionary.CorporateName == null)
            {
                strMessage = CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR;
            }
            if (strMessage == null && dictionary.FirstName.Length + dictionary.LastName.Length
                + dictionary.PlaceName.Length + dictionary.ProductName.Length + dictionary.CorporateName.Length > MAX_DICTIONARY)
            {
                strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_DICTIONARY_NAME, ITEM_WORD_COUNT, MAX_DICTIONARY);
            }
            if (strMessage == null)
            {
                // The type numbers 0 to 4 passed here go into the duplicate key and the CSV row
                // lookup in CheckDictionaryItem. Each category is checked only if the earlier ones
                // passed.
                strMessage = CheckDictionaryItem(0, dictionary.FirstName, SETTING_DATA_DICTIONARY_FIRST_NAME, DICTIONARY_REGISTERED, csvList, ref words, ref csvIndex);
            }
            if (strMessage == null)
            {
                strMessage = CheckDictionaryItem(1, dictionary.LastName, SETTING_DATA_DICTIONARY_LAST_NAME, DICTIONARY_REGISTERED, csvList, ref words, ref csvIndex);
            }
            if (strMessage == null)
            {
                strMessage = CheckDictionaryItem(2, dictionary.PlaceName, SETTING_DATA_DICTIONARY_PLACE_NAME, DICTIONARY_REGISTERED, csvList, ref words, ref csvIndex);
            }
            if (strMessage == null)
            {
                strMessage = CheckDictionaryItem(3, dictionary.ProductName, SETTING_DATA_DICTIONARY_PRODUCT_NAME, DICTIONARY_REGISTERED, csvList, ref words, ref csvIndex);
            }
            if (strMessage == null)
            {
                strMessage = CheckDictionaryItem(4, dictionary.CorporateName, SETTING_DATA_DICTIONARY_CORPORATE_NAME, DICTIONARY_REGISTERED, csvList, ref words, ref csvIndex);
            }

            return strMessage;
        }

        // よく出てくる単語 個別チェック
        private string CheckDictionaryItem(long type, SettingDictionaryItem[] dictionaryItem, string name, string[] registered, List<string> csvList, ref List<string> words, ref List<long> csvIndex)
        {
            // Validates one category: Word length, CheckSettingZenkaku and
            // CheckSettingZenkakuSign, repeated Word+Reading pairs, the Reading characters, and a
            // clash with the registered list. It stops at the first item that produced a message.
            string strMessage = null;
            int num;
            for (int i = 0; i < dictionaryItem.Length; i++)
            {
                // num is the 1-based position reported in messages. With a csvList, it is the row
                // where the CSV_LIST_FORMAT key for (type, i) appears: found at index 4 gives 5,
                // not found gives 0. Without a csvList it is i + 1.
                if (csvList != null)
                {
                    num = csvList.IndexOf(string.Format(CSV_LIST_FORMAT, type, i)) + 1;
                }
                else
                {
                    num = i + 1;
                }

                CheckSettingStr(name, SETTING_DATA_DICTIONARY_WORD_MAX_LEN, false, RESTRICTION_STR_WORD, dictionaryItem[i].Word, ref strMessage);
                CheckSettingZenkaku(name, dictionaryItem[i].Word, ITEM_WORD, num, ref strMessage);
                CheckSettingZenkakuSign(name, dictionaryItem[i].Word, ITEM_WORD, num, RESTRICTION_STR_ZENKAKU_SIGN, ref strMessage);
                if (strMessage == null)
                {
                    // With the key "type,Word,Reading", two items clash only when category, word
                    // and reading all match. For CSV input the message cites the row of the first
                    // occurrence, taken from csvIndex.
                    int wordNo = words.IndexOf(type + "," + dictionaryItem[i].Word + "," + dictionaryItem[i].Reading);
                    if (wordNo >= 0)
                    {
                        if (csvList != null)
                        {
                            strMessage = string.Format(CHECK_SETTING_DUPLICATED_ERROR, name, ITEM_NAME, dictionaryItem[i].Word, csvIndex[wordNo], num);
                        }
                        else
                        {
                            strMessage = string.Format(CHECK_SETTING_DUPLICATED2_ERROR, name, ITEM_NAME, dictionaryItem[i].Word, num);
                        }
                        break;
                    }
                }
                // words and csvIndex are appended together, so an index into words is also the
                // matching index into csvIndex.
                words.Add(type + "," + dictionaryItem[i].Word + "," + dictionaryItem[i].Reading);
                csvIndex.Add(num);

                CheckSettingStr(name, SETTING_DATA_DICTIONARY_READING_MAX_LEN, false, RESTRICTION_STR_WORD, dictionaryItem[i].Reading, ref strMessage);
                // Every Reading character must fall between 12449 and 12543 (U+30A1 to U+30FF, in
                // the Unicode katakana block). The first character outside this range sets the
                // kana error. An empty Reading passes this loop.
                for (int ii = 0; ii < dictionaryItem[i].Reading.Length; ii++)
                {
                    int code = dictionaryItem[i].Reading[ii];
                    if (12449 > code || code > 12543)
                    {
                        strMessage = string.Format(CHECK_SETTING_STR_DICTIONARY_KANA_ERROR, name, dictionaryItem[i].Reading, num);
                        break;
                    }
                }

                // An item whose Word exactly equals an entry of registered is rejected. A null
                // registered list skips this check.
                if (registered != null)
                {
                    for (int ii = 0; ii < registered.Length; ii++)
                    {
                        if (dictionaryItem[i].Word == registered[ii])
                        {
                            strMessage = string.Format(CHECK_SETTING_STR_DICTIONARY_REGISTERED_ERROR, name, dictionaryItem[i].Word, num);
                            break;
                        }
                    }
                }
                if (strMessage != null)
                {
                    break;
                }
            }
            return strMessage;
        }

        // 単語比較チェック
        public bool CheckDictionaryChange(SettingAdditionalDictionary dictionary)
        {
            // Returns true as soon as one category differs from the stored AdditionalDictionary.
            // Categories are compared in the same order CheckDictionary uses. dictionary itself
            // must not be null.
            bool ret = false;

            if (ret == false)
            {
                ret = CheckDictionaryChangeItem(dictionary.FirstName, _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.FirstName);
            }
            if (ret == false)
            {
                ret = CheckDictionaryChangeItem(dictionary.LastName, _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.LastName);
            }
            if (ret == false)
            {
                ret = CheckDictionaryChangeItem(dictionary.PlaceName, _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.PlaceName);
            }
            if (ret == false)
            {
                ret = CheckDictionaryChangeItem(dictionary.ProductName, _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.ProductName);
            }
            if (ret == false)
            {
                ret = CheckDictionaryChangeItem(dictionary.CorporateName, _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.CorporateName);
            }
            return ret;
        }
        // 単語比較チェック個別
        private bool CheckDictionaryChangeItem(SettingDictionaryItem[] dictionaryItem, SettingDictionaryItem[] setting)
        {
            // Either array being null counts as a change. The comparison is by position, so the
            // same entries in another order count as changed: [A, B] against [B, A] returns true.
            if (dictionaryItem == null || setting == null)
            {
                return true;
            }
            if (dictionaryItem.Length != setting.Length)
            {
                return true;
            }
            for (int i = 0; i < dictionaryItem.Length; i++)
            {
                if (dictionaryItem[i].Word != setting[i].Word || dictionaryItem[i].Reading != setting[i].Reading)
                {
                    return true;
                }
            }
            return false;
        }
        // 単語置換えチェック
        public string CheckWordReplace(SettingWordReplace[] wordReplace)
        {
            // all holds only the search words seen so far in the current entry. It is cleared
            // after each entry, so the same search word may appear in different entries.
            string strMessage = null;
            bool flag;
            List<string> all = new List<string>();

            if (wordReplace == null)
            {
                strMessage = CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR;
            }
            // A null array gets the generic data error. The array may hold at most 1000 entries.
            if (strMessage == null && wordReplace.Length > MAX_WORD_REPLACE_DATA)
            {
                strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_WORD_REPLACE_NAME, ITEM_WORD_COUNT, MAX_WORD_REPLACE_DATA);
            }
            if (strMessage == null)
            {
                for (int i = 0; i < wordReplace.Length; i++)
                {
                    CheckSettingStr(SETTING_DATA_WORD_REPLACE_NAME, SETTING_DATA_WORD_REPLACE_MAX_LEN, false, RESTRICTION_STR_WORD, wordReplace[i].ReplaceWord, ref strMessage);
                    // Each entry may have at most 10 search words. More than that gives the count
                    // error, which still gets the row suffix below.
                    if (wordReplace[i].SearchWord.Length > MAX_WORD_REPLACE_SEARCH_DATA)
                    {
                        strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_WORD_REPLACE_SEARCH_NAME, ITEM_WORD_COUNT, MAX_WORD_REPLACE_SEARCH_DATA);
                    }
                    else
                    {
                        flag = false;
                        for (int ii = 0; ii < wordReplace[i].SearchWord.Length; ii++)
                        {
                            // Empty search strings are skipped, but at least one non-empty string
                            // is required, tracked by flag. Example: SearchWord ["", ""] in row 3
                            // gives CHECK_SETTING_WORD_REPLACE_SEARCH_ERROR with 3 and the replace
                            // word.
                            if (wordReplace[i].SearchWord[ii].Length > 0)
                            {
                                flag = true;
                                CheckSettingStr(SETTING_DATA_WORD_REPLACE_SEARCH_NAME, SETTING_DATA_WORD_REPLACE_SEARCH_MAX_LEN, true, RESTRICTION_STR_WORD, wordReplace[i].SearchWord[ii], ref strMessage);
                                int no = all.IndexOf(wordReplace[i].SearchWord[ii]);
                                if (no >= 0)
                                {
                                    strMessage = string.Format(CHECK_SETTING_DUPLICATED2_ERROR, SETTING_DATA_WORD_REPLACE_SEARCH_NAME, ITEM_NAME, wordReplace[i].SearchWord[ii], (i + 1));
                                    break;
                                }
                                all.Add(wordReplace[i].SearchWord[ii]);
                                // A search word identical to the entry's ReplaceWord is rejected,
                                // since that replacement would change nothing.
                                if (wordReplace[i].ReplaceWord == wordReplace[i].SearchWord[ii])
                                {
                                    strMessage = CHECK_SETTING_WORD_REPLACE_DUPLICATED_ERROR;
                                }
                            }
                            if (strMessage != null)
                            {
                                break;
                            }
                        }
                        if (flag == false)
                        {
                            // This break skips the row suffix below, because this message already
                            // carries the row number.
                            strMessage = string.Format(CHECK_SETTING_WORD_REPLACE_SEARCH_ERROR, (i + 1), wordReplace[i].ReplaceWord);
                            break;
                        }
                        all.Clear();
                    }
                    if (strMessage != null)
                    {
                        // Every other failure gets a second line naming the 1-based row, so a
                        // failure in the third entry adds row 3.
                        strMessage = string.Format("{0}\r\n{1}行目が正しくありません。", strMessage, (i + 1));
                        break;
                    }
                }
            }
            return strMessage;
        }

        // フィラー削除チェック
        public string CheckRemoveFiller(string[] removeFiller)
        {
            // Allows up to 100 filler words, each checked with limit 10 and no duplicates, and
            // stops at the first failure. The duplicate message cites the earlier and the current
            // 1-based positions.
            string strMessage = null;
            List<string> words = new List<string>();

            if (removeFiller == null)
            {
                strMessage = CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR;
            }
            if (strMessage == null && removeFiller.Length > MAX_REMOVE_FILLER)
            {
                strMessage = string.Format(CHECK_SETTING_MAX_ERROR, SETTING_DATA_REMOVE_FILLER_WORD_NAME, ITEM_WORD_COUNT, MAX_REMOVE_FILLER);
            }
            if (strMessage == null)
            {
                int wordNo;
                for (int i = 0; i < removeFiller.Length; i++)
                {
                    CheckSettingStr(SETTING_DATA_REMOVE_FILLER_WORD_NAME, SETTING_DATA_REMOVE_FILLER_WORD_MAX_LEN, false, RESTRICTION_STR_WORD, removeFiller[i], ref strMessage);
                    if (strMessage == null)
                    {
                        wordNo = words.IndexOf(removeFiller[i]);
                        if (wordNo >= 0)
                        {
                            strMessage = string.Format(CHECK_SETTING_DUPLICATED_ERROR, SETTING_DATA_REMOVE_FILLER_WORD_NAME, ITEM_WORD, removeFiller[i], wordNo + 1, i + 1);
                            break;
                        }
                    }
                    words.Add(removeFiller[i]);
                    if (strMessage != null)
                    {
                        break;
                    }
                }
            }
            return strMessage;
        }

        #endregion
        #region 録音再生情報

        /// <summary>
        /// Each object-taking CheckPlayInfo method returns null for a null value. Otherwise it
        /// checks the value's ToString() with that field's length limit and restriction set.
        /// </summary>
        public string CheckPlayInfoCustomerId(object value)
        {
            string ret = null;

            if (value != null)
            {
                CheckSettingStr(SETTING_DATA_PLAY_INFO_CUSTOMER_ID_NAME, SETTING_DATA_PLAY_INFO_CUSTOMER_ID_MAX_LEN, true, RESTRICTION_STR_NORMAL, value.ToString(), ref ret);
            }
            return ret;
        }
        public string CheckPlayInfoCustomerName(object value)
        {
            string ret = null;

            if (value != null)
            {
                CheckSettingStr(SETTING_DATA_PLAY_INFO_CUSTOMER_NAME_NAME, SETTING_DATA_PLAY_INFO_CUSTOMER_NAME_MAX_LEN, true, RESTRICTION_STR_NORMAL, value.ToString(), ref ret);
            }
            return ret;
        }
        public string CheckPlayInfoCallReason(object value)
        {
            string ret = null;

            if (value != null)
            {
                CheckSettingStr(SETTING_DATA_CALL_REASON_NAME, SETTING_DATA_CALL_REASON_MAX_LEN, false, RESTRICTION_STR_NORMAL, value.ToString(), ref ret);
            }
            return ret;
        }
        /// <summary>
        /// A call with a long argument binds to this overload rather than the object one. It checks
        /// that the value is a defined InfoIndex.TypeCallReason member.
        /// </summary>
        public string CheckPlayInfoCallReason(long value)
        {
            if (Enum.IsDefined(typeof(InfoIndex.TypeCallReason), value) == false)
            {
                return string.Format(CHECK_SETTING_NUM_RANGE_ERROR, SETTING_DATA_CALL_REASON_NAME);
            }
            return null;
        }
        public string CheckPlayInfoMemo(object value)
        {
            string ret = null;

            if (value != null)
            {
                // The memo limit comes from SETTING_DATA_PLAY_INFO_MEMO_MAX_LEN and its own
                // restriction set, RESTRICTION_STR_MEMO.
                CheckSettingStr(SETTING_DATA_PLAY_INFO_MEMO_NAME, SETTING_DATA_PLAY_INFO_MEMO_MAX_LEN, true, RESTRICTION_STR_MEMO, value.ToString(), ref ret);
            }
            return ret;
        }
        #endregion
        #region JSONデータ取得
        public SettingSystemRecord GetJsonDataRecord()
        {
            return _rs100Settings.SystemSettings.Record;
        }
        public SettingSystemSystem GetJsonDataSystem()
        {
            return _rs100Settings.SystemSettings.System;
        }
        public SettingSystemNetwork GetJsonDataNetwork()
        {
            return _rs100Settings.SystemSettings.Network;
        }
        public SettingSpeechRecognition GetJsonDataSpeechRecognition()
        {
            return _rs100Settings.SystemSettings.SpeechRecognition;
        }
        public SettingSummary GetJsonDataSummary()
        {
            return _rs100Settings.SystemSettings.Summary;
        }
        public SettingSearch GetJsonDataSearch()
        {
            return _rs100Settings.SystemSettings.SearchPlay.Search;
        }
        public SettingSearchResult GetJsonDataSearchResult()
        {
            return _rs100Settings.SystemSettings.SearchPlay.SearchResult;
        }
        public SettingDisplayItem[] GetJsonDataDisplayItem()
        {
            return _rs100Settings.SystemSettings.SearchPlay.DisplayItem;
        }
        public SettingPlay GetJsonDataPlay()
        {
            return _rs100Settings.SystemSettings.SearchPlay.Play;
        }
        /// <summary>
        /// With password false, the stored security settings are round-tripped through JSON into a
        /// separate object, and each of its users gets Password set to null, leaving the stored
        /// settings unchanged. If serialization yields null, data stays null and null is returned.
        /// With true, the stored object itself is returned.
        /// </summary>
        public SettingSecuritySettings GetJsonDataSecurity(bool password)
        {
            Function logicFunction;
            SettingSecuritySettings data = null;

            if (!password)
            {
                logicFunction = new Function();
                string strData = logicFunction.JsonConvertSerialize(_rs100Settings.SecuritySettings, false);
                if (strData != null && logicFunction.JsonConvertDeserialize<SettingSecuritySettings>(strData, ref data))
                {
                    for (int i = 0; i < data.User.Length; i++)
                    {
                        data.User[i].Password = null;
                    }
                }
                return data;
            }
            return _rs100Settings.SecuritySettings;
        }
        public SettingSpecificWord GetJsonDataSpecificWord()
        {
            return _rs100Settings.SpeechRecognitionSettings.SpecificWord;
        }
        public SettingAdditionalDictionary GetJsonDataDictionary()
        {
            return _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary;
        }
        public SettingWordReplace[] GetJsonDataWordReplace()
        {
            return _rs100Settings.SpeechRecognitionSettings.WordReplace;
        }
        public string[] GetJsonDataRemoveFiller()
        {
            return _rs100Settings.SpeechRecognitionSettings.RemoveFiller;
        }
        public SettingEngine GetJsonDataLM()
        {
            // Select is used directly as an index into Engine, so it must be within the array's
            // bounds.
            return _rs100Settings.SpeechRecognitionSettings.SpeachRecognitionEngine.Engine[_rs100Settings.SpeechRecognitionSettings.SpeachRecognitionEngine.Select];
        }
        public JObject GetJsonDataSelect(TypeRgistrationType type)
        {
            // Serializes all of _rs100Settings. A type value of 0 returns the whole thing.
            Function logicFunction = new Function();
            string str = logicFunction.JsonConvertSerialize(_rs100Settings, false);

            if (type == TypeRgistrationType.All)
            {
                return JObject.Parse(str);
            }

            // Otherwise builds a new object that keeps the product name and version, replaces the
            // registration type with the requested type, and adds only the section matching type.
            // Any other top-level property is dropped because the switch has no default. Example:
            // TypeRgistrationType.System keeps ROOT_KEY_SYSTEM_SETTINGS and leaves out the
            // security and speech recognition sections.
            JObject obj = JObject.Parse(str);
            JObject obj2 = new JObject();
            foreach (JToken child in obj.Children())
            {
                JProperty prop = child.ToObject<JProperty>();
                switch (prop.Name)
                {
                    case ROOT_KEY_PRODUCT_NAME:
                    case ROOT_KEY_PRODUCT_VERSION:
                        obj2.Add(child);
                        break;
                    case ROOT_KEY_REGISTRATION_TYPE:
                        // The registration type is overwritten with the requested type, so the
                        // exported object records which section it carries.
                        prop.Value = (long)type;
                        obj2.Add(prop);
                        break;
                    case ROOT_KEY_SYSTEM_SETTINGS:
                        if (type != TypeRgistrationType.System)
                        {
                            // Here continue and break both move on to the next property; a
                            // non-matching section is simply not added.
                            continue;
                        }
                        obj2.Add(child);
                        break;
                    case ROOT_KEY_SECURITY_SETTINGS:
                        if (type != TypeRgistrationType.Secutiry)
                        {
                            continue;
                        }
                        obj2.Add(child);
                        break;
                    case ROOT_KEY_SPEECH_RECOGNITION_SETTINGS:
                        if (type == TypeRgistrationType.SpeechRecognition)
                        {
                            obj2.Add(child);
                        }
                        break;
                }
            }
            return obj2;
        }

        #endregion

        string CreateHeader(string[] header)
        {
            // Joins the header names with commas, without quoting or escaping. ["a","b","c"] gives
            // "a,b,c", and an empty array gives "".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < header.Length; i++)
            {
                sb.Append(header[i]);
                if (i < header.Length - 1)
                {
                    sb.Append(",");
                }
            }
            return sb.ToString();
        }
    }
}
