/*
 * Converts the in-memory server settings held in _rs100Settings to CSV text and back, one section
 * at a time, and serves lookups and prepared match lists from the same settings. The GetCsvData
 * methods write CRLF-terminated rows without quoting. The CsvTo methods split input on CRLF or LF,
 * skip empty lines and stop at the first malformed line. They build new settings objects and leave
 * the current settings unchanged. The word-replace match table is cached in _searchWordReplace, so
 * UpdateSearchDataWordReplace has to run after WordReplace changes before GetSearchDataWordReplace
 * returns the new table. CheckVersion decides whether settings data carrying another product
 * version may be accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using NLog;

namespace VRRS100.Info
{
    /// <summary>
    /// システム設定管理
    /// </summary>
    public partial class InfoSetting
    {
        #region 列挙型Type

        //--
        //- 列挙型
        //--
        /// <summary>
        /// 有効無効
        /// </summary>
        public enum TypeEnabled : long
        {
            /// <summary>
            /// Values are long-backed, like every enum in this class, so they compare directly with
            /// the long fields of the settings objects.
            /// </summary>
            Enabled     = 1,           //- 有効
            Disabled    = 0,           //- 無効
        }

        /// <summary>
        /// パスワード設定タイプ
        /// </summary>
        public enum TypePassword : long
        {
            /// <summary>
            /// On export, GetCsvDataUser always writes Encryption. On import, CsvToDataUser accepts
            /// 0 or 1 but stores Encryption in the user's password type.
            /// </summary>
            Encryption  = 0,           //- 暗号化
            PlaneText   = 1,           //- 平文
        }

        /// <summary>
        /// 音声データの保存規制
        /// </summary>
        public enum TypeVoiceSaveControl : long
        {
            /// <summary>
            /// Only the value 2 is named here, so Enum.IsDefined on this type is true for 2 alone.
            /// </summary>
            Save        = 2,           //- 保存
        }

        /// <summary>
        /// 固定表示列
        /// </summary>
        public enum TypeFixedColumn : long
        {
            /// <summary>
            /// Off is 0 and the named columns start at 1.
            /// </summary>
            Off             = 0,       //- オフ
            Id              = 1,       //- ID
            PlayFlag        = 2,       //- 再生フラグ
            Transcribe      = 3,       //- 文字起こし
        }

        /// <summary>
        /// 表示項目位置
        /// </summary>
        public enum TypeDisplayItemPosition : long
        {
            Left            = 0,       //- 左
            Center          = 1,       //- 中央
            Right           = 2,       //- 右
        }

        /// <summary>
        /// 再生フラグ更新タイミング
        /// </summary>
        public enum TypePlayFlagUpdateTiming : long
        {
            PlayView        = 0,       //- 再生画面
            VoicePlay       = 1,       //- 音声再生
        }
        
        /// <summary>
        /// 自動テキスト保存
        /// </summary>
        public enum TypeAutomaticTextSaving : long
        {
            Off             = 0,       //- 自動テキスト保存:オフ
            Local           = 1,       //- ローカルディスク
            Network         = 2,       //- ネットワーク設定
        }


        /// <summary>
        /// 設定情報指示コード
        /// </summary>
        public enum TypeSettingErrorCode : long
        {
            /// <summary>
            /// Success is 0 and every error code is 100 or above, so codes from the two groups
            /// cannot collide.
            /// </summary>
            Success         = 0,       //- 成功
            ErrorFileNone   = 100,     //- ファイルなしエラー
            ErrorGetException = 101,   //- 情報取得失敗
            ErrorDataError  = 102,     //- データ内容異常
        }


        /// <summary>
        /// 設定情報登録種別
        /// </summary>
        public enum TypeRgistrationType : long
        {
            /// <summary>
            /// All (0) sits beside the three individual registration groups numbered 1 to 3.
            /// </summary>
            All         = 0,           //- 登録種別:すべて
            System      = 1,           //- 登録種別:システム設定
            Secutiry    = 2,           //- 登録種別:認証設定
            SpeechRecognition = 3,     //- 登録種別:音声認識設定
        }


        /// <summary>
        /// 置換単語マッチタイプ 区分
        /// </summary>
        public enum TypeWordDomain : long
        {
            /// <summary>
            /// The numeric value is the first CSV column of a dictionary word row.
            /// GetCsvDataLanguageModelWord writes the domains in this order, and
            /// CsvToDataLanguageModelWord accepts only these five values.
            /// </summary>
            FirstName       = 0,       //- 名
            LastName        = 1,       //- 姓
            PlaceName       = 2,       //- 地名
            ProductName     = 3,       //- 製品名
            CorporateName   = 4,       //- 会社名
        }


        /// <summary>
        /// NGワード/必須ワード 区分
        /// </summary>
        public enum TypeSpecificWord : long
        {
            /// <summary>
            /// The numeric value is the first CSV column of a specific-word row. Only 0 and 1 pass
            /// the Enum.IsDefined check on import.
            /// </summary>
            NgWord          = 0,       //- NGワード
            RequiredWord    = 1,       //- 必須ワード
        }


        /// <summary>
        /// 言語モデル種別
        /// </summary>
        public enum TypeLM_ModelType : long
        {
            /// <summary>
            /// Distinguishes the base model from a user dictionary model. It is stored as
            /// TableUserLanguageModel.ModelType.
            /// </summary>
            BaseLM      = 0,           //- 基本モデル
            UserLM      = 1,           //- ユーザー辞書
        }


        /// <summary>
        /// 言語モデルの選択状態
        /// </summary>
        public enum TypeLM_ModelSelect : long
        {
            /// <summary>
            /// Values 0 to 3 come in unselected and selected pairs, with and without the creating
            /// state. The deletion reservation is the negative value -1, which the long backing
            /// type allows.
            /// </summary>
            None               = 0,    //- 未選択
            Select             = 1,    //- 選択
            None_Creating      = 2,    //- 未選択(対象あり)
            Select_Creating    = 3,    //- 選択(対象あり)
            Deleteing          = -1,   //- 削除予約
        }


        /// <summary>
        /// 再利用防止タイプ
        /// </summary>
        public enum TypeCALTEVEXCooperation: long
        {
            /// <summary>
            /// Off is 0, and the three linkage modes follow as 1 to 3.
            /// </summary>
            Off             = 0,        //- 再利用防止機能:OFF
            BizPhone        = 1,        //- Bizフォン連携する
            Cloud_0         = 2,        //- クラウドフォン（基本）連携する
            Cloud_1         = 3,        //- クラウドフォン（Enterprise）連携する
        }


        /// <summary>
        /// ログイン画面設定
        /// </summary>
        public enum TypeLoginSettingMethod : long
        {
            /// <summary>
            /// Selects which login screen type is used: Web (0) or CTI (1).
            /// </summary>
            Web             = 0,        //- Web
            CTI             = 1,        //- CTI
        }


        /// <summary>
        /// 自動保存用途
        /// </summary>
        private enum TypeAutomaticTextSavingUsage : long
        {
            /// <summary>
            /// Private to this class: 0 means no auto save, 1 saves text only, and 2 saves text
            /// together with wav output.
            /// </summary>
            Off                 = 0,    //- 利用しない
            Text                = 1,    //- テキスト保存のみ
            Text_Wav            = 2,    //- テキスト保存とwav出力の両方
        }

        #endregion

        /// <summary>
        /// 基本言語モデル
        /// </summary>
        public struct TableBaseLanguageModel
        {
            /// <summary>
            /// One base language model entry. Id and UserModelNumber are numeric, and ModelName and
            /// DisplayName are kept as separate strings.
            /// </summary>
            public long Id;
            public string ModelName;
            public string DisplayName;
            public long UserModelNumber;
        }

        /// <summary>
        /// 設定項目
        /// </summary>
        public struct TableSettings
        {
            /// <summary>
            /// One settings entry addressed by section and key name. Its current and default values
            /// are both held as strings.
            /// </summary>
            public string section;
            public string keyName;
            public string keyValue;
            public string defaultValue;
        }

        /// <summary>
        /// ユーザー言語モデル
        /// </summary>
        public struct TableUserLanguageModel
        {
            /// <summary>
            /// One user language model. ModelType holds a TypeLM_ModelType value and ModelSelect
            /// holds a TypeLM_ModelSelect value, both stored as long.
            /// </summary>
            public long ModelType;
            public long BaseModel;
            public string ModelName;
            public string DisplayName;
            public long ModelSelect;
        }


        /// <summary>
        /// 規制文字列
        /// </summary>
        /// <remarks>一般</remarks>
        private static readonly string[] RESTRICTION_STR_NORMAL  = {
            "%", "&", "!", "'", "\"", "\\", "|", "(", ")", ":", "<",
            //問題文字列変換整備
            "\t"};
        /// <remarks>メモ</remarks>
        private static readonly string[] RESTRICTION_STR_MEMO  = {
            //問題文字列変換整備
            "\t"};

        /// <remarks>単語</remarks>
        private static readonly string[] RESTRICTION_STR_WORD  = {
            "%", "&", "!", "'", "\"", "\\", "|", "(", ")", ":", "<",
            //問題文字列変換整備
            "\t", ",",
            //空白文字
            " ", "　"};
        /// <remarks>共有フォルダ、作業用フォルダ、表示テキスト保存場所(ローカル)</remarks>
        private static readonly string[] RESTRICTION_STR_PATH  = {
            "/",
            //問題文字列変換整備
            "*", "?", "\"", "<", ">", "|", "\t"};
        /// <remarks>表示テキスト保存場所(クラウド)</remarks>
        private static readonly string[] RESTRICTION_STR_PATH_CLOUD = {
            "//", "\\",
            //問題文字列変換整備
            ":", "*", "?", "\"", "<", ">", "|", ".", "\t"};
        /// <remarks>ユーザー</remarks>
        private static readonly string[] RESTRICTION_STR_WIN_USER  = {
            "/", "[", "]", ":", "|", "<", ">", "+", "=", ";", ",", "?", "*", "@",
            //問題文字列変換整備
            "\t"};
        /// <summary>
        /// 全角記号リスト
        /// </summary>
        private static readonly string[] RESTRICTION_STR_ZENKAKU_SIGN = {
                "！", "”", "＃", "＄", "％", "＆", "’", "（", "）", "＝", "～", "｜", "‘", 
                "｛", "＋", "＊", "｝", "＜", "＞", "？", "＿", "‐", "―", "＾", "￥", "＠", 
                "「", "；", "：", "」", "、", "。", //中点
                "・"
            };

        /// <summary>
        /// URL文字列用
        /// </summary>
        private static readonly string[] RESTRICTION_STR_URL = { "\t" };


        /// <summary>
        /// Created once when the type initializes and shared by every instance. On .NET Framework
        /// the Shift_JIS code page is available without registering an encoding provider.
        /// </summary>
        private static Encoding _sjisEnc = Encoding.GetEncoding("Shift_JIS");

        //--
        //- システム辞書登録済み場合は除く
        //--
        private static readonly string[] DICTIONARY_REGISTERED = {
                "マクドナルド", "Ｌｉｎｕｘ", "佐藤", "ＡＮＡ"
        };

        #region 取得処理

        /// <summary>
        /// ユーザー設定情報 取得
        /// </summary>
        /// <returns>ユーザー設定情報</returns>
        public string GetCsvDataUser()
        {
            // The export begins with a header row built from HEADRE_SECURITY_USER. CsvToDataUser
            // uses the length of that same array as the required column count of every row.
            StringBuilder data = new StringBuilder();
            data.Append(CreateHeader(HEADRE_SECURITY_USER));
            data.Append("\r\n");

            // Starts at index 1, so the entry at index 0 is never exported. CsvToDataUser puts
            // that entry back from the current settings instead of reading it from CSV.
            for (int i = 1; i < _rs100Settings.SecuritySettings.User.Length; i++)
            {
                // Values are appended without quoting or escaping, and the importer splits on
                // every comma. The column count only matches when no value contains a comma.
                data.Append(_rs100Settings.SecuritySettings.User[i].UserId);                                    // ユーザーID
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].UserName);                                  // ユーザー名
                data.Append(",");
                // The password type column is always the Encryption constant 0, so a re-import
                // reads the following column as the stored password value.
                data.Append((long)TypePassword.Encryption);                                                     // パスワードタイプ
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].Password.Value);                            // パスワード
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].Protection);                                // プロテクション
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].UserValidityPeriod.IndefinitePeriod);       // 利用者有効期間 無期限
                data.Append(",");
                // The dates are written as the raw long values, and CsvToDataUser reads them back
                // with long.Parse.
                data.Append(_rs100Settings.SecuritySettings.User[i].UserValidityPeriod.StartDate);              // 利用者有効期間 開始日付
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].UserValidityPeriod.EndDate);                // 利用者有効期間 終了日付
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].PasswordExpirationDate.ValidDays);          // パスワード有効期限 有効期限日数
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].SaveControl);                               // 保存規制
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OperatorRestrictionFunction);               // オペレータ制限機能
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.TextEdit);        // 録再操作権限 文字起こし文章・要約結果文章 編集可能
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.PlayFlag);        // 録再操作権限 再生フラグ
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.Memo);            // 録再操作権限 メモ編集
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.CallReason);      // 録再操作権限 通話目的登録
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.CustomerInformation);  // 録再操作権限 顧客情報編集
                data.Append(",");
                // The column order here must stay identical to the order of the reads in
                // CsvToDataUser, because columns are matched by position only.
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.WavCopy);         // 録再操作権限 WAV出力
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.FileDelete);      // 録再操作権限 録再ファイル削除
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.TextConvert);     // 録再操作権限 文字起こし再実行
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].RecPlayOperationAuthority.Summary);         // 録再操作権限 要約処理
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.SystemSettings);    // その他操作権限 システム設定
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.SecuritySettings);    // その他操作権限 セキュリティ設定
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.SpeechDictionarySettings);  // その他操作権限 音声認識辞書設定
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.RegistrationValueLog);      // その他操作権限 登録値操作ログ保存
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.DataSaveTextSave);       // その他操作権限 ネットワークへの自動テキスト保存
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.Analysis);          // その他操作権限 解析
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].OtherOperationAuthority.AlarmClear);        // その他操作権限 警告クリア
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].PasswordChangeNextLogin);                   // 次回ログイン時にパスワード変更を求める
                data.Append(",");
                data.Append(_rs100Settings.SecuritySettings.User[i].AllowUserPasswordChange);                   // ユーザーによるパスワード変更を許可する
                // Each user row ends with CRLF, which the importer's split recognizes along with a
                // bare LF.
                data.Append("\r\n");
            }
            return data.ToString();
        }

        /// <summary>
        /// 特定単語 取得
        /// </summary>
        /// <returns>特定単語</returns>
        public string GetCsvDataSpecificWord()
        {
            // No header is written. Every NG word row is "0,word", followed by every required word
            // row as "1,word". If both arrays are empty, the result is an empty string.
            StringBuilder data = new StringBuilder();

            // NGワード
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord.Length; i++)
            {
                data.Append((long)TypeSpecificWord.NgWord);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord[i]);
                data.Append("\r\n");
            }

            // 必須ワード
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord.Length; i++)
            {
                data.Append((long)TypeSpecificWord.RequiredWord);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord[i]);
                data.Append("\r\n");
            }

            return data.ToString();
        }

        /// <summary>
        /// ユーザー単語 取得
        /// </summary>
        /// <returns>ユーザー単語</returns>
        public string GetCsvDataLanguageModelWord()
        {
            // Writes one "domain,word,reading" row per entry, grouped by domain from 0 to 4. For
            // example, a place name entry is written as "2," followed by its Word, a comma and its
            // Reading.
            StringBuilder data = new StringBuilder();

            // 名
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.FirstName.Length; i++)
            {
                data.Append((long)TypeWordDomain.FirstName);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.FirstName[i].Word);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.FirstName[i].Reading);
                data.Append("\r\n");
            }

            // 姓
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.LastName.Length; i++)
            {
                data.Append((long)TypeWordDomain.LastName);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.LastName[i].Word);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.LastName[i].Reading);
                data.Append("\r\n");
            }

            // 地名
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.PlaceName.Length; i++)
            {
                data.Append((long)TypeWordDomain.PlaceName);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.PlaceName[i].Word);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.PlaceName[i].Reading);
                data.Append("\r\n");
            }

            // 製品名
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.ProductName.Length; i++)
            {
                data.Append((long)TypeWordDomain.ProductName);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.ProductName[i].Word);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.ProductName[i].Reading);
                data.Append("\r\n");
            }

            // 会社名
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.CorporateName.Length; i++)
            {
                data.Append((long)TypeWordDomain.CorporateName);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.CorporateName[i].Word);
                data.Append(",");
                data.Append(_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.CorporateName[i].Reading);
                data.Append("\r\n");
            }

            return data.ToString();
        }

        /// <summary>
        /// 置換単語設定 取得
        /// </summary>
        /// <returns>置換単語設定</returns>
        public string GetCsvDataWordReplace()
        {
            // Each row is the replacement word followed by its search words. For example,
            // ReplaceWord "A" with SearchWord ["b","c"] gives "A,b,c" plus CRLF.
            StringBuilder data = new StringBuilder();

            // 置換単語
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.WordReplace.Length; i++)
            {
                data.Append(_rs100Settings.SpeechRecognitionSettings.WordReplace[i].ReplaceWord);             // 置換単語
                data.Append(",");
                for (int j = 0; j < _rs100Settings.SpeechRecognitionSettings.WordReplace[i].SearchWord.Length; j++)
                {
                    data.Append(_rs100Settings.SpeechRecognitionSettings.WordReplace[i].SearchWord[j]);         // 認識単語
                    // A comma is added only between search words, so no row ends with a trailing
                    // comma unless SearchWord is empty. With no search words the row becomes "A,",
                    // which imports as one empty search word.
                    if (j < _rs100Settings.SpeechRecognitionSettings.WordReplace[i].SearchWord.Length - 1)
                    {
                        data.Append(",");
                    }
                }
                data.Append("\r\n");
            }
            return data.ToString();
        }

        /// <summary>
        /// フィラー除外 取得
        /// </summary>
        /// <returns>フィラー除外</returns>
        public string GetCsvDataRemoveFiller()
        {
            // Writes one filler word per line with no other columns, which is the single-column
            // shape CsvToDataRemoveFiller requires.
            StringBuilder data = new StringBuilder();

            // フィラー
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.RemoveFiller.Length; i++)
            {
                data.Append(_rs100Settings.SpeechRecognitionSettings.RemoveFiller[i]);
                data.Append("\r\n");
            }
            return data.ToString();
        }

        #endregion

        #region CSV変換処理

        /// <summary>
        /// ユーザー データ CSV→データ変換
        /// </summary>
        /// <param name="csvData">CSVデータ</param>
        /// <param name="errorMsg">エラーメッセージ 取得</param>
        /// <returns>ユーザー データ</returns>
        public VRRS100.Json.SettingSecuritySettings CsvToDataUser(string csvData, ref string errorMsg)
        {
            // Index 0 of the result is always the current entry at User[0], added before any CSV
            // line is read. Imported rows follow it in file order.
            VRRS100.Json.SettingSecuritySettings resultData = null;
            List<VRRS100.Json.SettingSecurityUser> user = new List<VRRS100.Json.SettingSecurityUser>();

            // errorMsg is set to null here and is assigned only when a line stops the loop, in
            // which case null is returned.
            errorMsg = null;

            // システム管理者 セット
            user.Add(_rs100Settings.SecuritySettings.User[0]);

            // Splits on CRLF or LF, so files with either line ending parse the same way. A bare CR
            // is not treated as a line break.
            string[] lines = csvData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] items;
            VRRS100.Json.SettingSecurityUser temp;
            int columnNum;

            long enumValue;

            string header = CreateHeader(HEADRE_SECURITY_USER);

            for (int i = 0; i < lines.Length; i++)
            {
                // 空白行スキップ
                if (lines[i].Length == 0) continue;

                // ヘッダー行スキップ
                if (lines[i] == header) continue;

                // Every row must have exactly as many columns as the export header. The first row
                // that does not ends the loop, and rows after it are ignored.
                items = lines[i].Split(','); columnNum = 0;
                if (items.Length != HEADRE_SECURITY_USER.Length)
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_ERROR, i + 1);
                    break;
                }

                temp = new VRRS100.Json.SettingSecurityUser();
                // The Id follows the list position. For example, the admin entry gets 0, the first
                // imported row gets 1 and the third imported row gets 3, whatever Id the source
                // file implied.
                temp.Id = user.Count; //Indexを使用しているため、固定.

                temp.UserId = items[columnNum++];       // ユーザーID
                temp.UserName = items[columnNum++];     // ユーザー名
                // The third column must be 0 or 1. Any other value ends the loop at that line.
                if ((!long.TryParse(items[columnNum++], out enumValue)) || (!Enum.IsDefined(typeof(TypePassword), enumValue)))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_DATA_ERROR, i + 1);
                    break;
                }
                temp.Password = new VRRS100.Json.SettingPassword();
                // The password column is read into Password.Value only when the row's type is
                // Encryption.
                if (enumValue == (long)TypePassword.Encryption)
                {
                    temp.Password.Value = items[columnNum++];    // パスワード
                }
                else
                {
                    columnNum++;
                }

                // Whatever type the row gave, the stored password type is always Encryption.
                temp.Password.PlaneText = (long)TypePassword.Encryption; // パスワードタイプ 固定 暗号化
                // From here on the columns are read with long.Parse, which throws FormatException
                // on a non-numeric value. The exception is not caught in this method, so it
                // reaches the caller.
                temp.Protection = long.Parse(items[columnNum++]);       // プロテクション

                temp.UserValidityPeriod = new VRRS100.Json.SettingUserValidityPeriod();
                temp.UserValidityPeriod.IndefinitePeriod = long.Parse(items[columnNum++]);  // 利用者有効期間 無期限
                temp.UserValidityPeriod.StartDate = long.Parse(items[columnNum++]);         // 利用者有効期間 開始日付
                temp.UserValidityPeriod.EndDate = long.Parse(items[columnNum++]);           // 利用者有効期間 終了日付

                temp.PasswordExpirationDate = new VRRS100.Json.SettingPasswordExpirationDate();
                temp.PasswordExpirationDate.ValidDays = long.Parse(items[columnNum++]);     // パスワード有効期限 有効期限日数
                temp.SaveControl = long.Parse(items[columnNum++]);                          // 保存規制
                temp.OperatorRestrictionFunction = long.Parse(items[columnNum++]);          // オペレータ制限機能

                temp.RecPlayOperationAuthority = new VRRS100.Json.SettingRecPlayOperationAuthority();
                temp.RecPlayOperationAuthority.TextEdit = long.Parse(items[columnNum++]);           // 録再操作権限 文字起こし文章・要約結果文章 編集可能
                temp.RecPlayOperationAuthority.PlayFlag = long.Parse(items[columnNum++]);           // 録再操作権限 再生フラグ
                temp.RecPlayOperationAuthority.Memo = long.Parse(items[columnNum++]);               // 録再操作権限 メモ編集
                temp.RecPlayOperationAuthority.CallReason = long.Parse(items[columnNum++]);         // 録再操作権限 通話目的登録
                temp.RecPlayOperationAuthority.CustomerInformation = long.Parse(items[columnNum++]);// 録再操作権限 顧客情報編集
                temp.RecPlayOperationAuthority.WavCopy = long.Parse(items[columnNum++]);            // 録再操作権限 WAVファイル
                temp.RecPlayOperationAuthority.FileDelete = long.Parse(items[columnNum++]);         // 録再操作権限 録再ファイル削除
                temp.RecPlayOperationAuthority.TextConvert = long.Parse(items[columnNum++]);        // 録再操作権限 文字起こし再実行
                temp.RecPlayOperationAuthority.Summary = long.Parse(items[columnNum++]);            // 録再操作権限 要約処理

                temp.OtherOperationAuthority = new VRRS100.Json.SettingOtherOperationAuthority();
                temp.OtherOperationAuthority.SystemSettings = long.Parse(items[columnNum++]);                // その他操作権限 システム設定
                temp.OtherOperationAuthority.SecuritySettings = long.Parse(items[columnNum++]);              // その他操作権限 セキュリティ設定
                temp.OtherOperationAuthority.SpeechDictionarySettings = long.Parse(items[columnNum++]);      // その他操作権限 音声認識辞書設定
                temp.OtherOperationAuthority.RegistrationValueLog = long.Parse(items[columnNum++]);          // その他操作権限 登録値操作ログ保存
                temp.OtherOperationAuthority.DataSaveTextSave = long.Parse(items[columnNum++]);              // その他操作権限 ネットワークへの自動テキスト保存
                temp.OtherOperationAuthority.Analysis = long.Parse(items[columnNum++]);                      // その他操作権限 解析
                temp.OtherOperationAuthority.AlarmClear = long.Parse(items[columnNum++]);                    // その他操作権限 警告クリア

                temp.PasswordChangeNextLogin = long.Parse(items[columnNum++]);                          // 次回ログイン時にパスワード変更を求める
                temp.AllowUserPasswordChange = long.Parse(items[columnNum++]);                          // ユーザーによるパスワード変更を許可する

                // A row is added only after every column has parsed, so a row that stops partway
                // through never reaches the list.
                user.Add(temp);
            }

            // This is true only when no line stopped the loop, so the result holds the admin
            // entry plus every row read.
            if (errorMsg == null)
            {
                resultData = new VRRS100.Json.SettingSecuritySettings();
                resultData.User = user.ToArray();
                // Login settings are not part of the user CSV, so the result keeps the current
                // LoginSetting.
                resultData.LoginSetting = _rs100Settings.SecuritySettings.LoginSetting;
            }

            return resultData;
        }

        /// <summary>
        /// 特定単語 CSV→データ変換
        /// </summary>
        /// <param name="csvData">CSVデータ</param>
        /// <param name="errorMsg">エラーメッセージ 取得</param>
        /// <returns>特定単語 データ</returns>
        public VRRS100.Json.SettingSpecificWord CsvToDataSpecificWord(string csvData, ref string errorMsg)
        {
            // Stays null unless every non-empty line parses, so a failed import returns null and
            // never a partial word list.
            VRRS100.Json.SettingSpecificWord resultData = null;
            List<string> ngWordDatas = new List<string>();
            List<string> requiredWordDatas = new List<string>();

            errorMsg = null;

            // Splits the same way as the other importers: CRLF or LF, with empty lines skipped but
            // still counted in line numbers.
            string[] lines = csvData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] items;
            long numDiv;

            for (int i = 0; i < lines.Length; i++)
            {
                // 空白行スキップ
                if (lines[i].Length == 0)continue;

                items = lines[i].Split(',');

                // A row must have exactly two columns, so a word containing a comma is rejected as
                // a format error.
                if (items.Length != 2)
                {
                    // The line number is i + 1, the 1-based position in the split text, counting
                    // skipped empty lines. For example, an error on the fourth physical line
                    // reports 4.
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_ERROR, i + 1);
                    break;
                }
                if (!long.TryParse(items[0], out numDiv))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_DATA_ERROR, i + 1);
                    break;
                }
                // Only 0 (NG word) and 1 (required word) are accepted. A numeric value such as 2
                // is reported as a data error rather than a format error.
                if (!Enum.IsDefined(typeof(TypeSpecificWord), numDiv))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_DATA_ERROR, i + 1);
                    break;
                }

                // NGワード CSV→データ変換
                if (numDiv == (long)TypeSpecificWord.NgWord)
                {
                    // The word text is stored as written. Normalization for matching happens later
                    // in GetSearchDataNGWord and GetSearchDataRequiredWord.
                    ngWordDatas.Add(items[1]);
                }
                // 必須ワード CSV→データ変換
                else if (numDiv == (long)TypeSpecificWord.RequiredWord)
                {
                    requiredWordDatas.Add(items[1]);
                }

            }

            // On any error the collected lists are dropped and null is returned, with errorMsg
            // holding the reason.
            if (errorMsg == null)
            {
                resultData = new VRRS100.Json.SettingSpecificWord();
                resultData.NgWord = ngWordDatas.ToArray();
                resultData.RequiredWord = requiredWordDatas.ToArray();
            }

            return resultData;
        }

        /// <summary>
        /// ユーザー単語 CSV→データ変換
        /// </summary>
        /// <param name="csvData">CSVデータ</param>
        /// <param name="errorMsg">エラーメッセージ 取得</param>
        /// <param name="csvList">CSVリスト 取得</param>
        /// <returns>ユーザー単語 データ</returns>
        public VRRS100.Json.SettingAdditionalDictionary CsvToDataLanguageModelWord(string csvData, ref string errorMsg, ref List<string> csvList)
        {
            // csvList is appended to rather than replaced, so the caller must pass a non-null
            // list. Entries for lines read before an error remain in it even when null is
            // returned.
            VRRS100.Json.SettingAdditionalDictionary resultData = null;
            List<VRRS100.Json.SettingDictionaryItem> firstNameWord = new List<VRRS100.Json.SettingDictionaryItem>();
            List<VRRS100.Json.SettingDictionaryItem> lastNameWord = new List<VRRS100.Json.SettingDictionaryItem>();
            List<VRRS100.Json.SettingDictionaryItem> placeNameWord = new List<VRRS100.Json.SettingDictionaryItem>();
            List<VRRS100.Json.SettingDictionaryItem> productNameWord = new List<VRRS100.Json.SettingDictionaryItem>();
            List<VRRS100.Json.SettingDictionaryItem> corporateNameWord = new List<VRRS100.Json.SettingDictionaryItem>();

            errorMsg = null;

            VRRS100.Json.SettingDictionaryItem temp;

            string[] lines = csvData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] items;
            long numDiv;

            for (int i = 0; i < lines.Length; i++)
            {
                // 空白行スキップ
                if (lines[i].Length == 0) continue;

                items = lines[i].Split(',');

                // A row must have exactly three columns: domain, word and reading.
                if (items.Length != 3)
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_ERROR, i + 1);
                    break;
                }
                if (!long.TryParse(items[0], out numDiv))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_DATA_ERROR, i + 1);
                    break;
                }
                // Domain values outside 0 to 4 are reported as data errors.
                if (!Enum.IsDefined(typeof(TypeWordDomain), numDiv))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_DATA_ERROR, i + 1);
                    break;
                }

                // Each row is stored in the list of its domain, in file order.
                temp = new VRRS100.Json.SettingDictionaryItem();
                // 名
                if (numDiv == (long)TypeWordDomain.FirstName)
                {
                    //--
                    //- インデックスセット
                    //--
                    csvList.Add(string.Format(CSV_LIST_FORMAT, numDiv, firstNameWord.Count));
                    // The csvList entry just added records the domain and the index this word
                    // takes in its domain list. For example, rows with domains 0, 1 and 0 produce
                    // the pairs (0,0), (1,0) and (0,1).
                    temp.Word = items[1];
                    temp.Reading = items[2];
                    firstNameWord.Add(temp);
                }
                // 姓
                else if (numDiv == (long)TypeWordDomain.LastName)
                {
                    //--
                    //- インデックスセット
                    //--
                    csvList.Add(string.Format(CSV_LIST_FORMAT, numDiv, lastNameWord.Count));
                    temp.Word = items[1];
                    temp.Reading = items[2];
                    lastNameWord.Add(temp);
                }
                // 地名
                else if (numDiv == (long)TypeWordDomain.PlaceName)
                {
                    //--
                    //- インデックスセット
                    //--
                    csvList.Add(string.Format(CSV_LIST_FORMAT, numDiv, placeNameWord.Count));
                    temp.Word = items[1];
                    temp.Reading = items[2];
                    placeNameWord.Add(temp);
                }
                // 製品名
                else if (numDiv == (long)TypeWordDomain.ProductName)
                {
                    //--
                    //- インデックスセット
                    //--
                    csvList.Add(string.Format(CSV_LIST_FORMAT, numDiv, productNameWord.Count));
                    temp.Word = items[1];
                    temp.Reading = items[2];
                    productNameWord.Add(temp);
                }
                // 会社名
                else if (numDiv == (long)TypeWordDomain.CorporateName)
                {
                    //--
                    //- インデックスセット
                    //--
                    csvList.Add(string.Format(CSV_LIST_FORMAT, numDiv, corporateNameWord.Count));
                    temp.Word = items[1];
                    temp.Reading = items[2];
                    corporateNameWord.Add(temp);
                }
            }

            // The five arrays are produced only when no error occurred. Domains with no rows
            // become empty arrays, not null.
            if (errorMsg == null)
            {
                resultData = new VRRS100.Json.SettingAdditionalDictionary();
                resultData.FirstName = firstNameWord.ToArray();
                resultData.LastName = lastNameWord.ToArray();
                resultData.PlaceName = placeNameWord.ToArray();
                resultData.ProductName = productNameWord.ToArray();
                resultData.CorporateName = corporateNameWord.ToArray();
            }

            return resultData;
        }

        /// <summary>
        /// 置換単語設定 CSV→データ変換
        /// </summary>
        /// <param name="csvData">CSVデータ</param>
        /// <param name="errorMsg">エラーメッセージ 取得</param>
        /// <returns>置換単語設定 データ</returns>
        public VRRS100.Json.SettingWordReplace[] CsvToDataWordReplace(string csvData, ref string errorMsg)
        {
            errorMsg = null;
            // Entries are collected in file order, one per non-empty line.
            List<VRRS100.Json.SettingWordReplace> resultData = new List<VRRS100.Json.SettingWordReplace>();

            // 置換単語
            string[] lines = csvData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] items;
            VRRS100.Json.SettingWordReplace temp;

            for (int i = 0; i < lines.Length; i++)
            {
                // 空白行スキップ
                if (lines[i].Length == 0) continue;

                items = lines[i].Split(',');
                // A row needs 2 to 11 columns: one replacement word plus 1 to 10 search words.
                // This bound matches the 11 columns of the table built by
                // UpdateSearchDataWordReplace.
                if ((items.Length < 2) || (11 < items.Length))
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_ERROR, i + 1);
                    break;
                }

                temp = new VRRS100.Json.SettingWordReplace();
                temp.ReplaceWord = items[0];     // 置換単語
                // Every column after the first becomes a search word. For example, "A,b,c" gives
                // ReplaceWord "A" and SearchWord ["b","c"].
                temp.SearchWord = new string[items.Length - 1];
                for (int j = 0; j < temp.SearchWord.Length; j++)
                {
                    temp.SearchWord[j] = items[j + 1];   //認識単語
                }
                resultData.Add(temp);
            }
            // Any format error discards the entries already parsed and returns null.
            if (errorMsg != null)
            {
                return null;
            }

            return resultData.ToArray();
        }

        /// <summary>
        /// フィラー除外 CSV→データ変換
        /// </summary>
        /// <param name="csvData">CSVデータ</param>
        /// <param name="errorMsg">エラーメッセージ 取得</param>
        /// <returns>フィラー除外 データ</returns>
        public string[] CsvToDataRemoveFiller(string csvData, ref string errorMsg)
        {
            errorMsg = null;
            List<string> resultData = new List<string>();

            // フィラー
            string[] lines = csvData.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] items;

            for (int i = 0; i < lines.Length; i++)
            {
                // 空白行スキップ
                if (lines[i].Length == 0) continue;

                items = lines[i].Split(',');
                // Exactly one column is required, so a filler word containing a comma is rejected.
                if (items.Length != 1)
                {
                    errorMsg = string.Format(InfoSetting.CHECK_SETTING_CSV_ERROR, i + 1);
                    break;
                }

                resultData.Add(items[0]);
            }
            // Returns null on error, and otherwise the words in file order.
            if (errorMsg != null)
            {
                return null;
            }

            return resultData.ToArray();
        }

        #endregion

        /// <summary>
        /// 通話目的名称 取得
        /// </summary>
        /// <param name="callReason">通話目的</param>
        /// <returns>通話目的の値（データベース保存value）</returns>
        public string GetCallReasonValue(InfoIndex.TypeCallReason callReason)
        {
            // 未分類の場合
            if (callReason == InfoIndex.TypeCallReason.None)
            {
                // The not-classified case returns the fixed name constant without searching the
                // configured list.
                return CALL_REASON_NAME_NONE;
            }

            // 通話目的の値取得
            for (int i = 0; i < _rs100Settings.SystemSettings.System.CallReason.Length; i++)
            {
                // The stored Id is one lower than the enum value. For example, a call reason with
                // enum value 3 matches the entry whose Id is 2.
                if (_rs100Settings.SystemSettings.System.CallReason[i].Id == (long)callReason - 1)
                {
                    return _rs100Settings.SystemSettings.System.CallReason[i].Name;
                }
            }

            // When no configured entry has a matching Id, an empty string is returned rather than
            // null.
            return string.Empty;
        }

        /// <summary>
        /// ユーザー情報 取得
        /// </summary>
        /// <param name="userId">ユーザーID 検索キー</param>
        /// <param name="setting">取得情報 ※取得パスワードは平文前提</param>
        /// <returns>true:情報あり, false:情報なし</returns>
        public bool GetUserInfo(string userId, ref VRRS100.Json.SettingSecurityUser setting)
        {
            // A linear search by exact, case-sensitive string equality. The first match wins, and
            // index 0 is searched too.
            for (int i = 0; i < _rs100Settings.SecuritySettings.User.Length; i++)
            {
                if (_rs100Settings.SecuritySettings.User[i].UserId == userId)
                {
                    // setting is assigned only on a match. When the method returns false, the
                    // caller's value is left as it was.
                    setting = _rs100Settings.SecuritySettings.User[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// フィラー除外単語判定リスト 取得
        /// </summary>
        /// <returns>フィラー除外単語リスト</returns>
        public string[] GetSearchDataRemoveFiller()
        {
            // The settings array itself is returned, so changing an element changes the stored
            // settings. It can be null when none are configured.
            return _rs100Settings.SpeechRecognitionSettings.RemoveFiller;
        }

        /// <summary>
        /// NGワードファイル読み込み、単語リストを返す
        /// </summary>
        /// <param name="ngWord">NGワードの元の文字列のリスト 取得</param>
        /// <returns>NGワード変換済み単語リスト</returns>
        public string[] GetSearchDataNGWord(ref string[] ngWord)
        {
            // Returns null when there are no NG words. In that case the ref argument is left
            // untouched.
            if (_rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord == null || _rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord.Length == 0)
            {
                return null;
            }

            List<string> resultNgWords = new List<string>();
            List<string> orgNgWords = new List<string>();

            VRRS100.Logic.Transcribe.TextConvert cTextConvert = new Logic.Transcribe.TextConvert();
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord.Length; i++)
            {
                // Each word is normalized with the fixed Lower_Wide_Katakana match type. The
                // normalized list and the original list are filled together, so the same index
                // refers to the same word in both.
                resultNgWords.Add(cTextConvert.ConvertUnificationWords(_rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord[i], VRRS100.Logic.Transcribe.TextConvert.TypeWordMatchType.Lower_Wide_Katakana));
                orgNgWords.Add(_rs100Settings.SpeechRecognitionSettings.SpecificWord.NgWord[i]);
            }

            // The originals are handed back through the ref parameter, so a match found in the
            // normalized array can be reported with the word as the user entered it.
            ngWord = orgNgWords.ToArray();

            return resultNgWords.ToArray();
        }

        /// <summary>
        /// 必須ワードファイル読み込み、単語リストを返す
        /// </summary>
        /// <param name="requiredWord">必須ワードの元の文字列のリスト 取得</param>
        /// <returns>必須ワード変換済み単語リスト</returns>
        public string[] GetSearchDataRequiredWord(ref string[] requiredWord)
        {
            // Works like GetSearchDataNGWord, but over the required words: it returns null and
            // leaves the ref argument untouched when the list is null or empty.
            if (_rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord == null || _rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord.Length == 0)
            {
                return null;
            }

            List<string> resultRequiredWords = new List<string>();
            List<string> orgRequiredWords = new List<string>();

            VRRS100.Logic.Transcribe.TextConvert cTextConvert = new Logic.Transcribe.TextConvert();
            for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord.Length; i++)
            {
                // Uses the same fixed match type as the NG words, so both lists compare the same
                // way. Index i in the returned array matches index i in requiredWord.
                resultRequiredWords.Add(cTextConvert.ConvertUnificationWords(_rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord[i], VRRS100.Logic.Transcribe.TextConvert.TypeWordMatchType.Lower_Wide_Katakana));
                orgRequiredWords.Add(_rs100Settings.SpeechRecognitionSettings.SpecificWord.RequiredWord[i]);
            }

            requiredWord = orgRequiredWords.ToArray();
            return resultRequiredWords.ToArray();
        }


        /// <summary>
        /// Returns the cached table from the last UpdateSearchDataWordReplace call, or null when no
        /// replacements were configured at that time.
        /// </summary>
        public string[,] GetSearchDataWordReplace()
        {
            return _searchWordReplace;
        }

        /// <summary>
        /// 置換単語マッチタイプ変換後のデータ 更新
        /// </summary>
        private void UpdateSearchDataWordReplace()
        {
            string[,] data;

            // A null or empty replacement list produces a null table rather than an empty one.
            if (_rs100Settings.SpeechRecognitionSettings.WordReplace != null && _rs100Settings.SpeechRecognitionSettings.WordReplace.Length > 0)
            {
                string tmp1, tmp2;

                VRRS100.Logic.Transcribe.TextConvert cTextConvert = new Logic.Transcribe.TextConvert();
                // The table has one row per replacement and 11 columns. Column 0 holds the
                // replacement word and columns 1 to 10 hold the normalized search words, with
                // unused columns left null. Each entry may have at most 10 search words, the limit
                // CsvToDataWordReplace enforces.
                data = new string[_rs100Settings.SpeechRecognitionSettings.WordReplace.Length, 11];
                for (int i = 0; i < _rs100Settings.SpeechRecognitionSettings.WordReplace.Length; i++)
                {
                    // 置換単語
                    tmp1 = _rs100Settings.SpeechRecognitionSettings.WordReplace[i].ReplaceWord;
                    // The replacement word is stored as configured, because it is the text written
                    // into the output, not text that is matched.
                    data[i, 0] = tmp1;


                    for (int j = 0; j < _rs100Settings.SpeechRecognitionSettings.WordReplace[i].SearchWord.Length; j++)
                    {

                        // 認識単語 句読点、記号等 削除から変換
                        tmp2 = cTextConvert.CutPunctuation(_rs100Settings.SpeechRecognitionSettings.WordReplace[i].SearchWord[j]);
                        // Punctuation and symbols are removed first, and the result is then
                        // normalized. The match type comes from the configured ReplaceCheck value,
                        // unlike the fixed type used for NG and required words.
                        tmp2 = cTextConvert.ConvertUnificationWords(tmp2, (VRRS100.Logic.Transcribe.TextConvert.TypeWordMatchType)VR_RS100.ConfigData.Data.TextConvert.ReplaceCheck);
                        data[i, j + 1] = tmp2;
                    }
                }
            }
            else
            {
                data = null;

            }

            // The whole table is swapped in with one assignment, so a reader sees either the old
            // table or the new one.
            _searchWordReplace = data;

        }
        #region private method.

        /// <summary>
        /// バージョン確認
        /// </summary>
        /// <param name="data">確認対象の設定データ</param>
        /// <returns>結果</returns>
        public bool CheckVersion(VRRS100.Json.SettingVRRS100 data)
        {
            // If either side lacks a product name or version, the data is rejected with a warning
            // log.
            if ((_rs100Settings.ProductName == null) ||
                (data.ProductName == null) ||
                (_rs100Settings.ProductVersion == null) ||
                (data.ProductVersion == null))
            {
                VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。データなし。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                return false;
            }

            // Data from a product with a different name is always rejected.
            if (_rs100Settings.ProductName != data.ProductName)
            {
                VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。製品名不一致。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                return false;
            }

            // Identical version strings are accepted without parsing. Parsing happens only when
            // the strings differ.
            if (_rs100Settings.ProductVersion != data.ProductVersion)
            {
                string[] version1 = _rs100Settings.ProductVersion.Split('.');
                string[] version2 = data.ProductVersion.Split('.');

                // Both versions must have exactly four dot-separated parts, or the data is
                // rejected.
                if ((version1.Length != 4) || (version2.Length != 4))
                {
                    VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。バージョン異常。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                    return false;
                }

                Int32[] ver1_ConvInt = new Int32[4];
                Int32[] ver2_ConvInt = new Int32[4];

                for (int i = 0; i < 4; i++)
                {
                    // Every part must parse as Int32. A non-numeric part on either side rejects
                    // the data.
                    if (!Int32.TryParse(version1[i], out ver1_ConvInt[i]) || !Int32.TryParse(version2[i], out ver2_ConvInt[i]))
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。バージョン異常。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                        return false;
                    }
                }

                // The third part must be equal on both sides. Any difference there rejects the
                // data, whichever side is higher.
                if (ver1_ConvInt[2] != ver2_ConvInt[2])
                {
                    VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。特別仕様バージョン使用。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                    return false;
                }

                if ((ver1_ConvInt[0] < ver2_ConvInt[0] ||
                    (ver1_ConvInt[0] == ver2_ConvInt[0] && ver1_ConvInt[1] < ver2_ConvInt[1])) ||
                    (ver1_ConvInt[0] == ver2_ConvInt[0] && ver1_ConvInt[1] == ver2_ConvInt[1] && ver1_ConvInt[3] < ver2_ConvInt[3]))
                {
                    VRRS100.Logic.Sys.Log.WriteLog("登録値バージョン不一致。下位互換バージョン。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                    return false;
                }
            }

            // Reached when the versions are identical or the incoming version is the same or older
            // in the first, second and fourth parts.
            return true;
        }

        /// <summary>
        /// 設定ファイルの差分確認
        /// </summary>
        /// <param name="data">設定データ</param>
        public void CheckNewData(ref VRRS100.Json.SettingVRRS100 data)
        {
            // Reads the settings resource named by RESOURCE_FILE_SETTINGS as UTF-8 text and
            // deserializes it into defaultData as a SettingVRRS100.
            VRRS100.Logic.Sys.Function function = new Logic.Sys.Function();
            VRRS100.Json.SettingVRRS100 defaultData = null;

            function.JsonConvertDeserialize<VRRS100.Json.SettingVRRS100>(
                function.LoadResourceFile(
                    RESOURCE_FILE_SETTINGS, Encoding.UTF8), ref defaultData);
        }

        #endregion
    }
}
