using VRRS100.Json;

using Microsoft.VisualBasic.Devices;

namespace VRRS100.Info
{
    /// <summary>
    /// 設定情報
    /// </summary>
    public partial class InfoSetting
    {
        #region 定数

        /// <summary>
        /// 設定ファイル情報（同梱。設定ファイル未作成の時に読み込み）
        /// </summary>
        private const string RESOURCE_FILE_SETTINGS = "VRRS100.Json.setting_init.json";

        /// <summary>
        /// 設定ファイル情報（ダウンロード情報）
        /// </summary>
        private const string FILE_DL_SETTING = "setting.json";

        /// <summary>
        /// 通話理由情報（未分類）
        /// </summary>
        private const string CALL_REASON_NAME_NONE = "未分類";

        /// <summary>
        /// 音声認識エンジンID(RubyDictationのみなので固定)
        /// </summary>
        private const int SPEECH_RECOGNITION_ENGINE_ID = 0;

        /// <summary>
        /// 音声認識エンジン名(RubyDictationのみなので固定)
        /// </summary>
        private const string SPEECH_RECOGNITION_ENGINE_NAME = "Ruby Dictation";

        /// <summary>
        /// 設定ルートキー:製品名
        /// </summary>
        private const string ROOT_KEY_PRODUCT_NAME = "product_name";

        /// <summary>
        /// 設定ルートキー:製品バージョン
        /// </summary>
        private const string ROOT_KEY_PRODUCT_VERSION = "product_version";

        /// <summary>
        /// 設定ルートキー:登録値種別(RS-200I専用)
        /// </summary>
        private const string ROOT_KEY_REGISTRATION_TYPE = "registration_type";

        /// <summary>
        /// 設定ルートキー:システム設定
        /// </summary>
        private const string ROOT_KEY_SYSTEM_SETTINGS = "system_settings";

        /// <summary>
        /// 設定ルートキー:セキュリティ設定
        /// </summary>
        private const string ROOT_KEY_SECURITY_SETTINGS = "security_settings";

        /// <summary>
        /// 設定ルートキー:音声認識辞書設定
        /// </summary>
        private const string ROOT_KEY_SPEECH_RECOGNITION_SETTINGS = "speech_recognition_settings";

        /// <summary>
        /// システム設定最大CallReason数
        /// </summary>
        private const int MAX_SYSTEM_CALL_REASON = 5;

        /// <summary>
        /// システム設定最大検索結果表示項目数
        /// </summary>
        private const int MAX_SEARCH_RESULT_DISP_ITEM = 23;

        /// <summary>
        /// システム設定最大ユーザー数
        /// </summary>
        private const int MAX_SECURITY_USRE = 10;

        /// <summary>
        /// 単語登録最大数
        /// </summary>
        private const int MAX_SPECIFIC_WORD = 100;

        /// <summary>
        /// ユーザー辞書登録最大数
        /// </summary>
        private const int MAX_DICTIONARY = 1000;

        /// <summary>
        /// 単語一括置換：検索設定最大数
        /// </summary>
        private const int MAX_WORD_REPLACE_SEARCH_DATA = 10;

        /// <summary>
        /// 単語一括置換：置換データ最大登録数
        /// </summary>
        private const int MAX_WORD_REPLACE_DATA = 1000;

        /// <summary>
        /// ケバ取り：単語登録最大数
        /// </summary>
        private const int MAX_REMOVE_FILLER = 100;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REGISTRATION_TYPE_NAME = "登録値種別";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REGISTRATION_TYPE_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REGISTRATION_TYPE_MAX = 3;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_RECORDING_METHOD_NAME = "録音方式";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_RECORDING_METHOD_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_RECORDING_METHOD_MAX = 4;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_FILE_FORMAT_NAME = "録音ファイル保存形式";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_FILE_FORMAT_MIN = 130;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_FILE_FORMAT_MAX = 132;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_STORAGE_CAPACITY_NAME = "保存容量";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_STORAGE_CAPACITY_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_STORAGE_CAPACITY_MAX = 999;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_TIME_MIN_NAME = "１通話あたりの録音時間(最小)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_TIME_MIN_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_TIME_MIN_MAX = 99;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_TIME_MAX_NAME = "１通話あたりの録音時間(最大)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_TIME_MAX_MIN = 60;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_TIME_MAX_MAX = 7200;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TIME_SHIFT_NAME = "タイムシフト";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_TIME_SHIFT_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_TIME_SHIFT_MAX = 5;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_END_DETECT_TIME_NAME = "終話検出時間";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_END_DETECT_TIME_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_END_DETECT_TIME_MAX = 10;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TAIL_CUT_NAME = "テールカット";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_RECORD_IN_PLAYING_NAME = "再生中の録音";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SEND_DELAY = "テキストの遅延";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SPLIT = "吹き出しの分割";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_TEXT_SEND_DELAY_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_TEXT_SEND_DELAY_MAX = 9;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TERMINAL_NUMBER_NAME = "端末番号";

        /// <summary>
        /// インポート設定最大長:端末番号
        /// </summary>
        private const int SETTING_DATA_TERMINAL_NUMBER_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TERMINAL_NAME_NAME = "端末名";

        /// <summary>
        /// インポート設定最大長:端末名
        /// </summary>
        private const int SETTING_DATA_TERMINAL_NAME_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_NAME = "保存容量";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_CALTEVEX_STORAGE_CAPACITY_MAX = 999;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_FILE_SAVE_PERIOD_USAGE_NAME = "音声ファイル保存期間";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_NAME = "音声ファイル保存期間(保存期間)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_FILE_SAVE_PERIOD_PERIOD_MAX = 999;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_COMMUNICATION_LOG_NAME = "通信ログ出力";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_KEEP_TIME_NAME = "録音継続時間";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_KEEP_TIME_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_KEEP_TIME_MAX = 999;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_STOP_TIME_NAME = "録音停止時間";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_STOP_TIME_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_STOP_TIME_MAX = 999;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALL_REASON_NAME = "コールリーズン";

        /// <summary>
        /// インポート設定最大長:Call Reason
        /// </summary>
        private const int SETTING_DATA_CALL_REASON_MAX_LEN = 10;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_EXTENSION_NUMBER = "内線番号";

        /// <summary>
        /// インポート設定最大長:内線番号
        /// </summary>
        private const int SETTING_DATA_EXTENSION_NUMBER_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_EXTENSION_NAME = "内線名";

        /// <summary>
        /// インポート設定ファイル最大長:内線名
        /// </summary>
        private const int SETTING_DATA_EXTENSION_NAME_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION = "連携";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_START_DATE = "取得対象開始日";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_IP_ADDRESS = "IPアドレス";

        /// <summary>
        /// インポート設定ファイル最大長:IPアドレス
        /// </summary>
        private const int SETTING_DATA_CALTEVEX_COOPERATION_IP_ADDRESS_MAX_LEN = 15;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_PORT = "ポート番号";

        /// <summary>
        /// インポート設定ファイル最大長:ポート番号
        /// </summary>
        private const int SETTING_DATA_CALTEVEX_COOPERATION_PORT_MAX_LEN = 5;

        /// <summary>
        /// インポート設定最小長:ポート番号
        /// </summary>
        private const long SETTING_DATA_CALTEVEX_COOPERATION_PORT_MIN = 1;

        /// <summary>
        /// インポート設定最大長:ポート番号
        /// </summary>
        private const long SETTING_DATA_CALTEVEX_COOPERATION_PORT_MAX = 65535;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_USERNAME = "ユーザー名";

        /// <summary>
        /// インポート設定ファイル最大長:ユーザー名
        /// </summary>
        private const int SETTING_DATA_CALTEVEX_COOPERATION_USERNAME_MAX_LEN = 32;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_PASSWORD = "パスワード";

        /// <summary>
        /// インポート設定ファイル最大長:パスワード
        /// </summary>
        private const int SETTING_DATA_CALTEVEX_COOPERATION_PASSWORD_MAX_LEN = 32;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_CALTEVEX_COOPERATION_FOLDER = "フォルダ";

        /// <summary>
        /// インポート設定ファイル最大長:フォルダ
        /// </summary>
        private const int SETTING_DATA_CALTEVEX_COOPERATION_FOLDER_MAX_LEN = 200;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_EXTERNAL_COOPERATION_USAGE_NAME = "外部連携";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_APIKEY_PRIMARY_NAME = "APIキー(プライマリ)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_APIKEY_SECONDARY_NAME = "APIキー(セカンダリ)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REC_LIMIT_TIME_NAME = "録音制限時間";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_REC_LIMIT_TIME_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_REC_LIMIT_TIME_MAX = 7200;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SPEECH_RECOGNITION_MODE_NAME = "音声認識モード";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_ARABIC_NUMERAL_CONVERSION_NAME = "アラビア数字変換";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_ARABIC_NUMERAL_MASKING_NAME = "アラビア数字マスキング";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_PERSONAL_NAME_KATAKANA_CONVERSION_NAME = "人名カタカナ変換";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_DISPLAY_REMOVE_FILLER_NAME = "テキスト表示(ケバ取り)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_DISPLAY_ADD_PUNCTUATION_NAME = "テキスト表示(句読点処理追加)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SAVING_QUOTATION_MARKS_NAME = "テキスト保存(文字列の引用符)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SAVING_FORMAT_NAME = "テキスト保存(保存フォーマット)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SAVING_REMOVE_FILLER_NAME = "テキスト保存(ケバ取り)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_TEXT_SAVING_ADD_PUNCTUATION_NAME = "テキスト保存(句読点追加)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_USAGE_NAME = "自動テキスト保存";
        
        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_SELECT_NAME = "自動テキスト保存(選択)";
        
        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_LOACL_PATH_NAME = "自動テキスト保存(保存先・ローカル)";

        /// <summary>
        /// インポート設定最大長:自動テキスト保存(保存先)
        /// </summary>
        private const int SETTING_DATA_AUTOMATIC_TEXT_SAVING_LOACL_PATH_MAX_LEN = 200;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_NETWORK_PATH_NAME = "自動テキスト保存(保存先・ネットワーク)";

        /// <summary>
        /// インポート設定最大長:自動テキスト保存(保存先・ネットワーク)
        /// </summary>
        private const int SETTING_DATA_AUTOMATIC_TEXT_SAVING_NETWORK_PATH_MAX_LEN = 200;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_USER_NAME_NAME = "自動テキスト保存(ユーザー名)";

        /// <summary>
        /// インポート設定最大長:自動テキスト保存(保存先・ネットワーク_ユーザー名)
        /// </summary>
        private const int SETTING_DATA_AUTOMATIC_TEXT_SAVING_USER_NAME_MAX_LEN = 20;


        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_AUTOMATIC_TEXT_SAVING_PASSWORD_NAME = "自動テキスト保存(パスワード)";

        /// <summary>
        /// インポート設定最大長:自動テキスト保存(保存先・ネットワーク_パスワード)
        /// </summary>
        private const int SETTING_DATA_AUTOMATIC_TEXT_SAVING_PASSWORD_MAX_LEN = 127;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SUMMARY_USAGE_NAME = "要約";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SUMMARY_URL_NAME = "要約(接続先)";

        /// <summary>
        /// インポート設定最大長:要約接続先
        /// </summary>
        private const int SETTING_DATA_SUMMARY_URL_MAX_LEN = 255;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_EXACT_MATCH_USER_ID_NAME = "完全一致検索(ユーザーID)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_EXACT_MATCH_USER_NAME_NAME = "完全一致検索(ユーザー名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_EXACT_MATCH_LOGIN_NAME_NAME = "完全一致検索(ログイン名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_EXACT_MATCH_CUSTOMER_NUMBER_NAME = "完全一致検索(お客様番号)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_EXACT_MATCH_CUSTOMER_NAM_NAME = "完全一致検索(お客様名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_CLEAR_CONDITIONS_NAME = "検索条件クリア";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_SAVE_CONDITIONS_NAME = "保存(検索条件)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SEARCH_RESULT_FIXED_COLUMN_NAME = "検索結果(固定する列)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SAVE_DATA_QUOTATION_MARKS_NAME = "データ保存(文字数の引用符)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SAVE_DATA_FORMAT_NAME = "データ保存(保存フォーマット)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DISPLAY_ITEM_NAME_NAME = "表示項目(名称)";

        /// <summary>
        /// インポート設定最大長:表示項目(名称)
        /// </summary>
        private const int SETTING_DATA_DISPLAY_ITEM_NAME_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DISPLAY_ITEM_DISPLAY_NAME = "表示項目(表示・非表示)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DISPLAY_ITEM_WIDTH_NAME = "表示項目(表示幅)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_DISPLAY_ITEM_WIDTH_MIN = 3;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_DISPLAY_ITEM_WIDTH_MAX = 128;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DISPLAY_ITEM_POSITION_NAME = "表示項目(表示位置)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_PLAY_FLAG_UPDATE_TIMING_NAME = "再生フラグ(更新タイミング)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_USER_ID_NAME = "ユーザー設定(ユーザーID)";

        /// <summary>
        /// インポート設定最大長:ユーザー設定(ユーザーID)
        /// </summary>
        private const int SETTING_DATA_SECURITY_USER_ID_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_USER_NAME_NAME = "ユーザー設定(ユーザー名)";

        /// <summary>
        /// インポート設定最大長:ユーザー設定(ユーザー名)
        /// </summary>
        private const int SETTING_DATA_SECURITY_USER_NAME_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PASSWORD_PLAIN_TEXT_NAME = "ユーザー設定(パスワード暗号化)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PASSWORD_NAME = "ユーザー設定(パスワード)";

        /// <summary>
        /// インポート設定最大長:ユーザー設定(パスワード)
        /// </summary>
        private const int SETTING_DATA_SECURITY_PASSWORD_MAX_LEN = 256;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PROTECTION_NAME = "ユーザー設定(保護)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_VALIDITY_PERIOD_NAME = "ユーザー有効期間";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_VALIDITY_PERIOD_START_NAME = "ユーザー有効期限(開始日)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_SECURITY_VALIDITY_PERIOD_START_MIN = 20000101;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_SECURITY_VALIDITY_PERIOD_START_MAX = 20991231;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_VALIDITY_PERIOD_END_NAME = "ユーザー有効期限(終了日)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_SECURITY_VALIDITY_PERIOD_END_MIN = 20000101;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_SECURITY_VALIDITY_PERIOD_END_MAX = 20991231;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_NAME = "パスワード有効期間(有効日数)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_MIN = 0;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_MAX = 180;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_DAY_NAME = "ユーザー有効期限(期限日)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_DAY_MIN = 20000101;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_SECURITY_PASSWORD_EXPIRATION_DATE_DAY_MAX = 20991231;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_SAVE_CONTROL_NAME = "ユーザー設定(保存制御)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_OPERATOR_RESTRICTION_FUNCTION_NAME = "ユーザー設定(オペレータ制限機能)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_PLAY_NAME = "ユーザー権限(再生操作)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_TEXT_EDIT_NAME = "ユーザー権限(テキスト編集)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_PLAY_FLAG_NAME = "ユーザー権限(再生フラグ)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_MEMO_NAME = "ユーザー権限(メモ)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_CALL_REASON_NAME = "ユーザー権限(コールリーズン)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_CUSTOMER_INFORMATION_NAME = "ユーザー権限(お客様情報)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_WAV_COPY_NAME = "ユーザー権限(WAVコピー)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_FILE_DELETE_NAME = "ユーザー権限(ファイル削除)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_TEXT_CONVERT_NAME = "ユーザー権限(テキスト化)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_SUMMARY_NAME = "ユーザー権限(要約)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_OTHER_NAME = "ユーザー権限(その他の操作)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_SYSTEM_SETTINGS_NAME = "ユーザー権限(システム設定)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_SECURITY_SETTINGS_NAME = "ユーザー権限(セキュリティ設定)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_SPEECH_DICTIONARY_SETTINGS_NAME = "ユーザー権限(音声認識辞書設定)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_REGISTRATION_VALUE_LOG_NAME = "ユーザー権限(登録値・ログ)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_DATA_SAVE_TEXT_SAVE_NAME = "ユーザー権限(データ保存・テキスト保存)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_ANALYSIS_NAME = "ユーザー権限(解析)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_AUTHORITY_ALARM_CLEAR_NAME = "ユーザー権限(アラーム解除)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_PASSWORD_CHANGE_NEXT_LOGIN_NAME = "ユーザー設定(次回ログイン時にパスワードの変更が必要)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_ALLOW_USER_PASSWORD_CHANGE_NAME = "ユーザー設定(ユーザーによるパスワードの変更を許可する)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_LOGIN_SETTING_NAME = "ログイン設定";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_NAME = "ログイン設定(セッションタイムアウト)";

        /// <summary>
        /// インポート設定名:最小値
        /// </summary>
        private const long SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_MIN = 1;

        /// <summary>
        /// インポート設定名:最大値
        /// </summary>
        private const long SETTING_DATA_SECURITY_LOGIN_SESSION_TIME_OUT_MAX = 8639940;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_LOGIN_ALARM_REC_WITHOUT_LOGIN_NAME = "ログイン設定(ログインなしで録音した場合にアラーム通知する)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SECURITY_LOGIN_DUPLICATE_LOGIN = "重複ログインを許可する";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SPECIFIC_WORD_NG_NAME = "NGワード";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SPECIFIC_WORD_REQUIRED_NAME = "必須ワード";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_SPECIFIC_WORD_NAME = "特定ワード";

        /// <summary>
        /// インポート設定最大長:単語
        /// </summary>
        private const int SETTING_DATA_SPECIFIC_WORD_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_FIRST_NAME = "追加辞書(人名：名前)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_LAST_NAME = "追加辞書(人名：苗字)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_PLACE_NAME = "追加辞書(地名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_PRODUCT_NAME = "追加辞書(製品名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_CORPORATE_NAME = "追加辞書(会社名)";

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_DICTIONARY_NAME = "追加辞書";

        /// <summary>
        /// インポート設定最大長:単語
        /// </summary>
        private const int SETTING_DATA_DICTIONARY_WORD_MAX_LEN = 20;

        /// <summary>
        /// インポート設定最大長:ヨミ
        /// </summary>
        private const int SETTING_DATA_DICTIONARY_READING_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_WORD_REPLACE_NAME = "単語一括置換(変換先単語)";

        /// <summary>
        /// インポート設定最大長:変換先単語
        /// </summary>
        private const int SETTING_DATA_WORD_REPLACE_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_WORD_REPLACE_SEARCH_NAME = "単語一括置換(変換元単語)";

        /// <summary>
        /// インポート設定最大長:変換元単語
        /// </summary>
        private const int SETTING_DATA_WORD_REPLACE_SEARCH_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名:表示名
        /// </summary>
        private const string SETTING_DATA_REMOVE_FILLER_WORD_NAME = "ケバ取り(単語)";

        /// <summary>
        /// インポート設定最大長:単語
        /// </summary>
        private const int SETTING_DATA_REMOVE_FILLER_WORD_MAX_LEN = 10;

        /// <summary>
        /// インポート設定名
        /// </summary>
        private const string SETTING_DATA_PLAY_INFO_CUSTOMER_ID_NAME = "お客様番号";

        /// <summary>
        /// インポート設定最大長:お客様番号
        /// </summary>
        private const int SETTING_DATA_PLAY_INFO_CUSTOMER_ID_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名
        /// </summary>
        private const string SETTING_DATA_PLAY_INFO_CUSTOMER_NAME_NAME = "お客様名";

        /// <summary>
        /// インポート設定最大長:お客様名
        /// </summary>
        private const int SETTING_DATA_PLAY_INFO_CUSTOMER_NAME_MAX_LEN = 20;

        /// <summary>
        /// インポート設定名
        /// </summary>
        private const string SETTING_DATA_PLAY_INFO_MEMO_NAME = "メモ";

        /// <summary>
        /// インポート設定最大長:メモ
        /// </summary>
        private const int SETTING_DATA_PLAY_INFO_MEMO_MAX_LEN = 128;

        /// <summary>
        /// が設定されていません
        /// </summary>
        private const string CHECK_SETTING_NONE_ERROR = "{0}を設定してください。";

        /// <summary>
        /// ファイルのインポートができませんでした
        /// </summary>
        private const string CHECK_SETTING_CSV_DATA_ERROR = "ファイルのインポートができませんでした。" +
            "\r\nファイルの文字コードが正しくない、または" +
            "\r\n範囲外のデータがあります。" +
            "\r\n{0}行目が正しくありません。";

        /// <summary>
        /// ファイルのインポートができませんでした
        /// </summary>
        private const string CHECK_SETTING_CSV_ERROR = "ファイルのインポートができませんでした。" +
            "\r\nファイルはcsv形式である必要があります。" +
            "\r\n{0}行目が正しくありません。";

        /// <summary>
        ///  が個を超えています
        /// </summary>
        private const string CHECK_SETTING_MAX_ERROR = "{0}の{1}が{2}個を超えています。";

        /// <summary>
        ///  が範囲外です
        /// </summary>
        private const string CHECK_SETTING_ID_RANGE_ERROR = "{0}の{1}が範囲外です。";

        /// <summary>
        ///  が登録数と等しくありません
        /// </summary>
        private const string CHECK_SETTING_ID_EQUAL_ERROR = "{0}が登録数と等しくありません。\r\n登録数：{1}\r\n設定数：{2}";

        /// <summary>
        ///  が最大数以上設定されています
        /// </summary>
        private const string CHECK_SETTING_ID_MAX_ERROR = "{0}が最大数以上設定されています。\r\n最大数：{1}\r\n設定数：{2}";

        /// <summary>
        ///  が重複しています
        /// </summary>
        private const string CHECK_SETTING_SELECT_DUPLICATED_ERROR = "{0}の{1}が重複しています。";

        /// <summary>
        ///  が重複しています
        /// </summary>
        private const string CHECK_SETTING_DUPLICATED_ERROR = "{0}の{1}が重複しています。\r\n重複している{1}：{2}\r\n重複している行：{3}行目と{4}行目";

        /// <summary>
        ///  が重複しています
        /// </summary>
        private const string CHECK_SETTING_DUPLICATED2_ERROR = "{0}の{1}が重複しています。\r\n重複している{1}：{2}\r\n重複している行：{3}行目";

        /// <summary>
        ///  が設定の範囲外です
        /// </summary>
        private const string CHECK_SETTING_NUM_RANGE_ERROR = "{0}が設定の範囲外です。";

        /// <summary>
        ///  は、  より大きな に設定してください
        /// </summary>
        private const string CHECK_SETTING_NUM_UPPER_ERROR = "{0}は、{1}より大きな{2}に設定してください。";

        /// <summary>
        /// が開始日 &gt; 終了日になっています
        /// </summary>
        private const string CHECK_SETTING_TIME_ERROR_START_END = "{0}が開始日 > 終了日になっています。";

        /// <summary>
        ///  にヌル値があります
        /// </summary>
        private const string CHECK_SETTING_STR_NULL_ERROR = "{0}にヌル値があります。";

        /// <summary>
        ///  が入力されていません
        /// </summary>
        private const string CHECK_SETTING_STR_BLANK_ERROR = "{0}が入力されていません。";

        /// <summary>
        ///  が長すぎます。  文字以下で入力してください
        /// </summary>
        private const string CHECK_SETTING_STR_LEN_MAX_ERROR = "{0}が長すぎます。\r\n{1}文字以下で入力してください。";

        /// <summary>
        ///  に使用できない文字が含まれています
        /// </summary>
        private const string CHECK_SETTING_STR_CODE_ERROR = "{0}に使用できない文字が含まれています。\r\n文字列：{1}";

        /// <summary>
        ///  に使用できない文字  が含まれています。  使用できない文字：
        /// </summary>
        private const string CHECK_SETTING_STR_NOT_ALLOWED = "{0}に使用できない文字 {1} が含まれています。\r\n使用できない文字：{2}";

        /// <summary>
        ///  に使用できない文字が含まれています。  使用できる文字：
        /// </summary>
        private const string CHECK_SETTING_STR_NOT_PATTERN = "{0}に使用できない文字が含まれています。\r\n使用できる文字：{1}";

        /// <summary>
        ///  に全角文字を使用できません
        /// </summary>
        private const string CHECK_SETTING_STR_HANKAKU_ERROR = "{0}に全角文字を使用できません。";

        /// <summary>
        ///  に全角文字を使用できません。
        /// </summary>
        private const string CHECK_SETTING_STR_HANKAKU_ROW_ERROR = "{0}に全角文字を使用できません。" +
            "\r\n{1}：{2}" +
            "\r\n行：{3}行目";

        /// <summary>
        ///  に半角文字を使用できません
        /// </summary>
        private const string CHECK_SETTING_STR_ZENKAKU_ERROR = "{0}に半角文字を使用できません。";

        /// <summary>
        ///  に半角文字を使用できません。
        /// </summary>
        private const string CHECK_SETTING_STR_ZENKAKU_ROW_ERROR = "{0}に半角文字を使用できません。" +
            "\r\n{1}：{2}" +
            "\r\n行：{3}行目";

        /// <summary>
        ///  に全角記号文字を使用できません
        /// </summary>
        private const string CHECK_SETTING_STR_ZENKAKU_SIGN_ERROR = "{0}に全角記号文字を使用できません。";

        /// <summary>
        ///  に全角記号文字を使用できません。
        /// </summary>
        private const string CHECK_SETTING_STR_ZENKAKU_SIGN_ROW_ERROR = "{0}に全角記号文字を使用できません。" +
            "\r\n{1}：{2}" +
            "\r\n行：{3}行目";

        /// <summary>
        ///  にピリオドまたはスペースのみの文字列は設定できません
        /// </summary>
        private const string CHECK_SETTING_STR_USER_ERROR = "{0}にピリオドまたはスペースのみのユーザーは設定できません。";

        /// <summary>
        ///  のヨミに全角カタカナ以外の文字が使用されています
        /// </summary>
        private const string CHECK_SETTING_STR_DICTIONARY_KANA_ERROR = "{0}のヨミに全角カタカナ以外の文字が使用されています。" +
            "\r\n単語：{1}" +
            "\r\n行：{2}行目";

        /// <summary>
        ///  使用できない単語が含まれています
        /// </summary>
        private const string CHECK_SETTING_STR_DICTIONARY_REGISTERED_ERROR = "内部辞書に登録済の単語が使用されています。" +
            "\r\n以下の単語は削除してください。" +
            "\r\n単語：{1}" +
            "\r\n行：{0}{2}行目";

        /// <summary>
        /// 変換元単語がありません
        /// </summary>
        private const string CHECK_SETTING_WORD_REPLACE_SEARCH_ERROR = "{0}行目の単語「{1}」に対する変換元単語がありません。\r\nファイルを確認してください。";

        /// <summary>
        /// 変換元単語エラー
        /// </summary>
        private const string CHECK_SETTING_WORD_REPLACE_DUPLICATED_ERROR = "変換先単語と同じ変換元単語が使われています。\r\nファイルを確認してください。";

        /// <summary>
        ///  の日時データが正しくありません
        /// </summary>
        private const string CHECK_SETTING_TIME_ERROR = "{0}の日時データが正しくありません。";

        /// <summary>
        ///  の内容が正しくありません
        /// </summary>
        private const string CHECK_SETTING_IP_ADDRESS_ERROR = "{0}の内容が正しくありません。";

        /// <summary>
        ///  の内容が正しくありません。
        /// </summary>
        private const string CHECK_SETTING_IP_ADDRESS_RANGE_ERROR = "{0}の内容が正しくありません。" +
            "\r\n1.0.0.0 ～ 223.255.255.255の範囲で指定してください。";

        /// <summary>
        /// 再生中の録音をしないエラー
        /// </summary>
        private const string CHECK_SETTING_RECORDING_IN_PLAYING_ERROR = "再生中の録音を「しない」に設定する場合、" +
            "\r\n録音方式を「音声」に変更してください。";

        /// <summary>
        /// 外部連携エラー
        /// </summary>
        private const string CHECK_SETTING_EXTERNAL_ERROR = "外部連携を「使用しない」に設定する場合、" +
            "\r\n録音方式を「外部連携」以外に変更してください。";

        /// <summary>
        /// 要約使用エラー
        /// </summary>
        private const string CHECK_SETTING_SUMMARY_URL_NONE_ERROR = "要約を使用する場合には接続先を入力してください。";

        /// <summary>
        /// 設定データが正しくありません
        /// </summary>
        private const string CHECK_SETTING_DATA_ERROR = "設定データが正しくありません。";

        /// <summary>
        /// システム設定データが正しくありません
        /// </summary>
        private const string CHECK_SETTING_SYSTEM_DATA_ERROR = "システム設定データが正しくありません。";

        /// <summary>
        /// セキュリティ設定データが正しくありません
        /// </summary>
        private const string CHECK_SETTING_SECURITY_DATA_ERROR = "セキュリティ設定データが正しくありません。";

        /// <summary>
        /// 音声認識辞書設定データが正しくありません
        /// </summary>
        private const string CHECK_SETTING_SPEECH_RECOGNITION_DATA_ERROR = "音声認識辞書設定データが正しくありません。";

        /// <summary>
        /// 設定範囲エラー情報
        /// </summary>
        private const string CHECK_SETTING_RANGE = "設定範囲：{0}{1} ～ {2}{3}";

        /// <summary>
        /// 設定エラー情報
        /// </summary>
        private const string CHECK_SETTING_VALUE = "設定：{0}{1}";

        /// <summary>
        /// 追加文字列
        /// </summary>
        private const string CHECK_SETTING_ADD_USER_ID = "{0}\r\nユーザーID：{1}";

        /// <summary>
        /// パターン:ユーザーID
        /// </summary>
        private const string CHECK_PATTERN_USER_ID = "^[A-Za-z0-9_.-]+$";

        /// <summary>
        /// パターン:ユーザーID(テキスト)
        /// </summary>
        private const string CHECK_PATTERN_TEXT_USER_ID = "\r\nアルファベット、数値\r\n_(アンダーバー)、.(ドット)、-(ハイフン)";

        /// <summary>
        /// 日付最小値
        /// </summary>
        private const string CHECK_DATETIME_MIN = "2000/1/1 00:00:00";

        /// <summary>
        /// 日付最大値
        /// </summary>
        private const string CHECK_DATETIME_MAX = "2099/12/31 23:59:59";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_GB = "GB";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_DAY = "日";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_HOUR = "時間";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_MINUTE = "分";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_SECOND = "秒";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_MOZI = "文字";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_WORD = "単語";

        /// <summary>
        /// 単位
        /// </summary>
        private const string ITEM_WORD_COUNT = "単語数";

        /// <summary>
        /// 項目名
        /// </summary>
        private const string ITEM_ID = "番号(id)";

        /// <summary>
        /// 項目名
        /// </summary>
        private const string ITEM_NAME = "名前";

        /// <summary>
        /// csv一覧フォーマット
        /// </summary>
        private const string CSV_LIST_FORMAT = "{0},{1}";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_RECORD = "SystemRecord";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_SYSTEM = "SystemSystem";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_NETWORK = "SystemNetwork";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_SPEECH_RECOGNITION = "SystemSpeechRecognition";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_SUMMARY = "SystemSummary";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_SEARCH_PLAY = "SystemSearchPlay";

        /// <summary>
        /// システム設定区分
        /// </summary>
        private const string SETTING_SECTION_SECURITY = "Security";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_RECORDING_METHOD = "RecordingMethod";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_FILE_FORMAT = "FileFormat";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_STORAGE_CAPACITY = "StorageCapacity";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_RECTIME_MIN = "RecTime_Min";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_RECTIME_MAX = "RecTime_Max";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TIME_SHIFT = "TimeShift";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_REC_END_DETECT_TIME = "RecEndDetectTime";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TAIL_CUT = "TailCut";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_RECORD_IN_PLAYING = "RecordInPlaying";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SEND_DELAY = "TextSendDelay";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SPLIT = "TextSplit";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TERMINAL_NUMBER = "TerminalNumber";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TERMINAL_NAME = "TerminalName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_STORAGE_CAPACITY = "CaltevexStorageCapacity";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_FILE_SAVE_PERIOD_USAGE = "FileSavePeriod_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TAIL_SAVE_PERIOD_PERIOD = "FileSavePeriod_Period";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_COMMUNICATION_LOG_USAGE = "CommunicationLog";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_REC_KEEP_TIME = "RecWatch_RecKeepTime";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_REC_STOP_TIME = "RecWatch_RecStopTime";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_REASON_A = "CallReason_A";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_REASON_B = "CallReason_B";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_REASON_C = "CallReason_C";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_REASON_D = "CallReason_D";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_REASON_E = "CallReason_E";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALL_CENTER_FUNCTION = "CallCenterFunction";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_ALARM_WATCH_USAGE = "AlarmWatch_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_ALARM_WATCH_PORT = "AlarmWatch_Port";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_DATA_TRANSFER_USAGE = "DataTransfer_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_DATA_TRANSFER_PORT = "DataTransfer_Port";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTERNAL_COOPERATION_USAGE = "ExternalCooperation_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_PRIMARY = "ExternalCooperation_ApiKey_Primary";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTERNAL_COOPERATION_APIKEY_SECONDARY = "ExternalCooperation_ApiKey_Secondary";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTERNAL_COOPERATION_REC_LIMIT_TIME = "ExternalCooperation_RecLimitTime";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTENSION_NUMBER = "ExtensionNumber";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_EXTENSION_NAME = "ExtensionName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_USAGE = "CaltevexCooperation_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_START_DATE = "CaltevexCooperation_StartDate";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_IPADDRESS = "CaltevexCooperation_BizPhone_IpAddress";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PORT = "CaltevexCooperation_BizPhone_Port";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_USERNAME = "CaltevexCooperation_BizPhone_UserName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_BIZ_PHONE_PASSWORD = "CaltevexCooperation_BizPhone_Password";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_ENDPOINT_KIND = "CaltevexCooperation_Cloud_EndPoint_Kind";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_0 = "CaltevexCooperation_Cloud_Name_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_0 = "CaltevexCooperation_Cloud_Auth_Api_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_0 = "CaltevexCooperation_Cloud_FileForce_Api_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_0 = "CaltevexCooperation_Cloud_ClientId_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_0 = "CaltevexCooperation_Cloud_OemId_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_0 = "CaltevexCooperation_Cloud_Folder_0";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_NAME_1 = "CaltevexCooperation_Cloud_Name_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_AUTH_API_1 = "CaltevexCooperation_Cloud_Auth_Api_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FILEFORCE_API_1 = "CaltevexCooperation_Cloud_FileForce_Api_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_CLIENT_ID_1 = "CaltevexCooperation_Cloud_ClientId_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_OEM_ID_1 = "CaltevexCooperation_Cloud_OemId_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_CALTEVEX_COOPERATION_CLOUD_FOLDER_1 = "CaltevexCooperation_Cloud_Folder_1";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SPEECH_RECOGNITION_MODE = "SpeechRecognitionMode";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_ARABIC_NUMERAL_CONVERSION = "ArabicNumeralConversion";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_ARABIC_NUMERAL_MASKING = "ArabicNumeralMasking";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_PERSONAL_NAME_KATAKANA_CONVERSION = "PersonalNameKatakanaConversion";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_DISPLAY_RENAME_FILLER = "TextDisplay_Remove_Filler";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_DISPLAY_ADD_PUNCTUATION = "TextDisplay_Add_Punctuation";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_QUOTATION_MARKS = "TextSaving_TextData_QuotationMarks";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SAVING_SAVE_TEXT_FORMAT = "TextSaving_TextData_Format";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SAVING_RENAME_FILLER = "TextSaving_Remove_Filler";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_TEXT_SAVING_ADD_PUNCTUATION = "TextSaving_Add_Punctuation";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_USAGE = "AutomaticTextSaving_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_SELECT = "AutomaticTextSaving_Select";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_LOCAL_PATH = "AutomaticTextSaving_Local_Path";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PATH = "AutomaticTextSaving_Network_Path";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_USER_NAME = "AutomaticTextSaving_Network_UserName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_AUTOMATIC_TEXT_SAVING_NETWORK_PASSWORD = "AutomaticTextSaving_Network_Password";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SUMMARY_USAGE = "Summary_Usage";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_QUICK_SUMMARY_URL = "QuickSummary_Url";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_ID = "Search_ExactMatch_UserId";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_USER_NAME = "Search_ExactMatch_UserName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_LOGIN_NAME = "Search_ExactMatch_LoginName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_ADDRESS = "Search_ExactMatch_Address";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NUMBER = "Search_ExactMatch_ExtensionNumber";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_EXTENSION_NAME = "Search_ExactMatch_ExtensionName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_PARTY_ADDRESS = "Search_ExactMatch_PartyAddress";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NUMBER = "Search_ExactMatch_CustomerNumber";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_EXACT_MATCH_CUSTOMER_NAME = "Search_ExactMatch_CustomerName";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_MESSAGE_NOTIFY_CLEAR_CONDITIONS = "Search_MessageNotify_ClearConditions";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_SAVE_CONDITIONS = "Search_Save_Conditions";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_RESULT_FIXED_COLUMN_COLUMN = "SearchResult_FixedColumn_Column";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_QUOTATION_MARKS = "SearchResult_SaveData_QuotationMarks";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SEARCH_RESULT_SAVE_DATA_FORMAT = "SearchResult_SaveData_Format";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_PLAY_PLAY_FLAG_UPDATE_TIMING = "Play_PlayFlag_UpdateTiming";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SECURITY_METHOD = "LoginSetting_Method";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SECURITY_SESSION_TIME_OUT = "LoginSetting_SessionTimeOut";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SECURITY_ALARM_REC_WITHOUT_LOGIN = "LoginSetting_AlarmRecWithoutLogin";

        /// <summary>
        /// \システム設定    項目名
        /// </summary>
        private const string SETTING_KEY_NAME_SECURITY_DUPLICATE_LOGIN = "LoginSetting_DuplicateLogin";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_TRANSCRIBE_RESULT = "TranscribeResult";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_REC_START_DATE_TIME = "RecStartDateTime";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_REC_END_DATE_TIME = "RecEndDateTime";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_REC_TIME = "RecTime";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_DEVICE_ID = "DeviceId";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_DEVICE_NAME = "DeviceName";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_CALL_REASON = "CallReason";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_CUSTOMER_ID = "CustomerId";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_CUSTOMER_NAME = "CustomerName";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_MEMO = "Memo";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_OPERATOR_ID = "OperatorId";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_OPERATOR_NAME = "OperatorName";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_LOGIN_NAME = "LoginName";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_FULL_NAME = "FullName";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_WORD_CONFIDENCE = "WordConfidence";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_OPERATOR_PERCENTAGE = "OperatorPercentage";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_SPEAKING_SPEED = "SpeakingSpeed";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_COVERING_COUNT = "CoveringCount";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_AIZUCHI_COUNT = "AizuchiCount";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_NG_WORDS_COUNT = "NgWordsCount";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_REQUIRED_WORDS_COUNT = "RequiredWordsCount";

        /// <summary>
        /// \システム設定    検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_RECORDING_METHOD = "RecordingMethod";

        /// <summary>
        /// \システム設定     検索結果項目変換用
        /// </summary>
        private const string DISP_SEARCH_RESULT_INDEX_ID = "IndexId";

        #endregion

        #region 変数
        /// <summary>
        /// 単語一括置換用配列
        /// </summary>
        private string[,] _searchWordReplace;

        /// <summary>
        /// 設定情報
        /// </summary>
        private SettingVRRS100 _rs100Settings;
        #endregion
    }
}
