/*
 * Maps the nested JSON settings file onto a tree of plain classes, so that Newtonsoft.Json can
 * read the whole file into SettingVRRS100 and write it back. Each JSON object becomes a class, and
 * each property gets its key from JsonProperty. The parent's JsonProperty decides where a child
 * object sits in the file; the string passed to JsonObject on the child class is only an id and
 * adds no key. Reading fills the tree from the root down, and a tool then edits values such as
 * ports in place before writing the root again. No class holds logic, validation or shared state,
 * so any range or consistency rule is left to the code that sets the values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VRRS100.Json
{
    #region VRRS100.conf

    #region VRRS100.conf/setting
    /// <summary>
    /// Root of the tree, and the type to deserialize the whole file into. A key absent from the
    /// file leaves its property at the default: long becomes 0, while strings, child objects and
    /// arrays become null. A path such as SystemSettings.Network.DataTransfer.Port therefore needs
    /// a null check at each step. With default serializer settings, keys not declared here are
    /// skipped when reading, so writing the object back drops them.
    /// </summary>
    [JsonObject("setting")]
    public class SettingVRRS100
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }// 製品名称

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }// 製品バージョン

        /// <summary>
        /// A plain long, so a value other than those in the trailing comment is read and written
        /// unchanged; nothing here checks it.
        /// </summary>
        [JsonProperty("registration_type")]
        public long RegistrationType { get; set; }// 登録種別[1:新規登録1][2:更新登録]

        /// <summary>
        /// This and the next two sections are siblings at the top level of the file; user security
        /// and dictionary data are not nested under system_settings.
        /// </summary>
        [JsonProperty("system_settings")]
        public SettingSystemSettings SystemSettings { get; set; }// システム設定

        [JsonProperty("security_settings")]
        public SettingSecuritySettings SecuritySettings { get; set; }// セキュリティ設定

        [JsonProperty("speech_recognition_settings")]
        public SettingSpeechRecognitionSettings SpeechRecognitionSettings { get; set; }// 音声認識辞書設定
    }
    #endregion

    #region VRRS100.conf/system_settings
    /// <summary>
    /// Each section is its own object reference, so assigning one property replaces that whole
    /// subtree while the sibling sections stay as they were read.
    /// </summary>
    [JsonObject("system_settings")]
    public class SettingSystemSettings
    {
        [JsonProperty("record")]
        public SettingSystemRecord Record { get; set; } // 録音

        [JsonProperty("system")]
        public SettingSystemSystem System { get; set; } // システム

        [JsonProperty("network")]
        public SettingSystemNetwork Network { get; set; }

        [JsonProperty("speech_recognition")]
        public SettingSpeechRecognition SpeechRecognition { get; set; }

        /// <summary>
        /// Reached through this property, so in the file the summary object sits inside
        /// system_settings.
        /// </summary>
        [JsonProperty("summary")]
        public SettingSummary Summary { get; set; }

        [JsonProperty("search_play")]
        public SettingSearchPlay SearchPlay { get; set; }
    }
    #endregion

    #region VRRS100.conf/system_settings/record
    /// <summary>
    /// Every setting here is a long with no enumeration behind it, so negative or unexpected values
    /// are copied verbatim in both directions.
    /// </summary>
    [JsonObject("record")]
    public class SettingSystemRecord
    {
        [JsonProperty("recording_method")]
        public long RecordingMethod { get; set; }
        [JsonProperty("file_format")]
        public long FileFormat { get; set; }
        [JsonProperty("storage_capacity")]
        public long StorageCapacity { get; set; }

        /// <summary>
        /// Min and Max are independent properties; nothing enforces Min &lt;= Max, so a file with
        /// min 60 and max 30 reads and writes back as is.
        /// </summary>
        [JsonProperty("rec_time")]
        public SettingRecTime RecTime { get; set; }

        [JsonProperty("time_shift")]
        public long TimeShift { get; set; }
        [JsonProperty("rec_end_detect_time")]
        public long RecEndDetectTime { get; set; }
        [JsonProperty("tail_cut")]
        public long TailCut { get; set; }
        [JsonProperty("record_in_playing")]
        public long RecordInPlaying { get; set; }
        [JsonProperty("text_send_delay")]
        public long TextSendDelay { get; set; }
        [JsonProperty("text_split")]
        public long TextSplit { get; set; }
    }
    [JsonObject("rec_time")]
    public class SettingRecTime
    {
        [JsonProperty("min")]
        public long Min { get; set; }
        [JsonProperty("max")]
        public long Max { get; set; }
    }
    #endregion

    #region VRRS100.conf/system_settings/system
    [JsonObject("system")]
    public class SettingSystemSystem
    {
        [JsonProperty("terminal")]
        public SettingTerminal Terminal { get; set; }

        /// <summary>
        /// A separate long from Record.StorageCapacity; neither value is derived from the other.
        /// </summary>
        [JsonProperty("caltevex_storage_capacity")]
        public long CaltevexStorageCapacity { get; set; }

        [JsonProperty("file_save_period")]
        public SettingFileSavePeriod FileSavePeriod { get; set; }

        [JsonProperty("communication_log")]
        public long CommunicationLog { get; set; }

        [JsonProperty("rec_watch")]
        public SettingRecWatch RecWatch { get; set; }

        /// <summary>
        /// Entries keep their file order, and Id values are not checked for uniqueness, so two
        /// entries with id 1 both survive a read and a write. An empty JSON array gives a
        /// zero-length array; an absent key gives null.
        /// </summary>
        [JsonProperty("call_reason")]
        public SettingCallReason[] CallReason { get; set; }

        [JsonProperty("call_center_function")]
        public long CallCenterFunction { get; set; }
    }
    /// <summary>
    /// Number is a string, not a long, so leading zeros such as "0012" are kept exactly.
    /// </summary>
    [JsonObject("terminal")]
    public class SettingTerminal
    {
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
    /// <summary>
    /// Period is read and written whatever Usage holds; the model never ties the two together.
    /// </summary>
    [JsonObject("file_save_period")]
    public class SettingFileSavePeriod
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        [JsonProperty("period")]
        public long Period { get; set; }
    }
    [JsonObject("rec_watch")]
    public class SettingRecWatch
    {
        [JsonProperty("rec_keep_time")]
        public long RecKeepTime { get; set; }
        [JsonProperty("rec_stop_time")]
        public long RecStopTime { get; set; }
    }
    [JsonObject("call_reason")]
    public class SettingCallReason
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
    #endregion

    #region VRRS100.conf/system_settings/network
    [JsonObject("network")]
    public class SettingSystemNetwork
    {
        /// <summary>
        /// Both the C# name and the JSON key use the aralm spelling. Changing the JsonProperty key
        /// would stop existing files from filling this property.
        /// </summary>
        [JsonProperty("aralm_watch")]
        public SettingAralmWatch AralmWatch { get; set; }

        [JsonProperty("data_transfer")]
        public SettingDataTransfer DataTransfer { get; set; }

        [JsonProperty("external_cooperation")]
        public SettingExternalCooperation ExternalCooperation { get; set; }
        /// <summary>
        /// A string like Terminal.Number, so leading zeros survive. SettingExactMatch has a long
        /// under the same extension_number key, a different value in a different object.
        /// </summary>
        [JsonProperty("extension_number")]
        public string ExtensionNumber { get; set; }
        [JsonProperty("extension_name")]
        public string ExtensionName { get; set; }

        /// <summary>
        /// Only the JsonProperty key matters for the file, so the casing of this C# property can
        /// change without affecting the JSON.
        /// </summary>
        [JsonProperty("caltevex_cooperation")]
        public SettingCALTEVEXCooperation NTTcooperation { get; set; }
    }

    // …system_settings/network/aralm_watch
    [JsonObject("aralm_watch")]
    public class SettingAralmWatch
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        /// <summary>
        /// There is no range check: any value that fits in a long, including 0 or 70000, is
        /// accepted and written back unchanged. Any limit such as 1 to 65535 has to be applied by
        /// the code that assigns it.
        /// </summary>
        [JsonProperty("port")]
        public long Port { get; set; }
    }

    // …system_settings/network/data_transfer
    [JsonObject("data_transfer")]
    public class SettingDataTransfer
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        /// <summary>
        /// Independent of AralmWatch.Port; the model does not detect two features set to the same
        /// port number.
        /// </summary>
        [JsonProperty("port")]
        public long Port { get; set; }
    }

    // …system_settings/network/external_cooperation
    [JsonObject("external_cooperation")]
    public class SettingExternalCooperation
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        /// <summary>
        /// Both keys are plain strings copied exactly as read; serialization applies no encoding or
        /// masking.
        /// </summary>
        [JsonProperty("api_key")]
        public SettingApiKey ApiKey { get; set; }
        [JsonProperty("rec_limit_time")]
        public long RecLimitTime { get; set; }
    }
    /// <summary>
    /// Primary and Secondary are independent, and either one is null when its key is absent from
    /// the file.
    /// </summary>
    [JsonObject("api_key")]
    public class SettingApiKey
    {
        [JsonProperty("primary")]
        public string Primary { get; set; }
        [JsonProperty("secondary")]
        public string Secondary { get; set; }
    }

    // …network/caltevex_cooperation

    [JsonObject("caltevex_cooperation")]
    public class SettingCALTEVEXCooperation
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        /// <summary>
        /// A long, not a DateTime, so Newtonsoft does no date parsing; whatever number the file
        /// holds is kept exactly.
        /// </summary>
        [JsonProperty("start_date")]
        public long StartDate { get; set; }
        [JsonProperty("business_phone_cooperation")]
        public SettingBusinessPhoneCooperation BusinessPhoneCooperation { get; set; }

        [JsonProperty("cloud_cooperation")]
        public SettingCloudCooperation CloudCooperation { get; set; }
    }
    [JsonObject("business_phone_cooperation")]
    public class SettingBusinessPhoneCooperation
    {
        /// <summary>
        /// Any string is accepted, since no address format check happens here.
        /// </summary>
        [JsonProperty("ip_address")]
        public string IpAddress { get; set; }
        [JsonProperty("port")]
        public long Port { get; set; }
        [JsonProperty("user_name")]
        public string UserName { get; set; }
        /// <summary>
        /// Written back in the same form it was read, because the model applies no transformation.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }
    }
    [JsonObject("cloud_cooperation")]
    public class SettingCloudCooperation
    {
        /// <summary>
        /// Kept apart from the EndPoint array; the model does not link this value to any particular
        /// entry.
        /// </summary>
        [JsonProperty("endpoint_kind")]
        public long EndpointKind { get; set; } // [１：KDDI Cloud][２：NTTcom Cloud][３：CALTEVEX Cloud]
        /// <summary>
        /// Entries follow file order and are not checked for duplicate names; the array is null
        /// when the key is absent.
        /// </summary>
        [JsonProperty("endpoint")]
        public SettingEndPoint[] EndPoint { get; set; }
    }
    [JsonObject("endpoint")]
    public class SettingEndPoint
    {
        [JsonProperty("name")]
        public string Name { get; set; } // user_id@organization_id
        [JsonProperty("authentication_api")]
        public string AuthenticationApi { get; set; } // URL or IPアドレス
        [JsonProperty("fileforce_api")]
        public string FileforceApi { get; set; } // URL or IPアドレス
        [JsonProperty("client_id")]
        public string ClientId { get; set; }
        [JsonProperty("oem_id")]
        public string OemId { get; set; }
        [JsonProperty("path")]
        public string Path { get; set; }
    }
    #endregion

    #region VRRS100.conf/speech_recognition
    /// <summary>
    /// text_display and text_saving each hold their own remove_filler and add_punctuation, which
    /// are separate values in the file.
    /// </summary>
    [JsonObject("speech_recognition")]
    public class SettingSpeechRecognition
    {
        [JsonProperty("speech_recognition_mode")]
        public SettingSpeechRecognitionMode SpeechRecognitionMode { get; set; }
        [JsonProperty("text_display")]
        public SettingTextDisplay TextDisplay { get; set; }
        [JsonProperty("text_saving")]
        public SettingTextSaving TextSaving { get; set; }
    }
    #endregion

    #region VRRS100.conf/summary
    [JsonObject("summary")]
    public class SettingSummary
    {
        [JsonProperty("summary_usage")]
        public long SummaryUsage { get; set; }
        /// <summary>
        /// Stored as a plain string, with no URL format check when reading or writing.
        /// </summary>
        [JsonProperty("quick_summary_url")]
        public string QuickSummaryUrl { get; set; }
    }
    #endregion

    #region VRRS100.conf/speech_recognition/speech_recognition_mode
    [JsonObject("speech_recognition_mode")]
    public class SettingSpeechRecognitionMode
    {
        [JsonProperty("mode")]
        public long Mode { get; set; }
        [JsonProperty("arabic_numeral_conversion")]
        public long ArabicNumeralConversion { get; set; }
        [JsonProperty("arabic_numeral_masking")]
        public long ArabicNumeralMasking { get; set; }
        [JsonProperty("personal_name_katakana_conversion")]
        public long PersonalNameKatakanaConversion { get; set; }
    }
    #endregion

    #region VRRS100.conf/speech_recognition/text_display
    [JsonObject("text_display")]
    public class SettingTextDisplay
    {
        /// <summary>
        /// Shares its key name with SettingTextSaving.RemoveFiller, but each is reached through its
        /// own parent, so changing one leaves the other untouched.
        /// </summary>
        [JsonProperty("remove_filler")]
        public long RemoveFiller { get; set; }
        [JsonProperty("add_punctuation")]
        public long AddPunctuation { get; set; }
    }
    #endregion

    #region VRRS100.conf/speech_recognition/text_saving
    [JsonObject("text_saving")]
    public class SettingTextSaving
    {
        [JsonProperty("quotation_marks")]
        public long QuotationMarks { get; set; }
        [JsonProperty("format")]
        public long Format { get; set; }
        [JsonProperty("remove_filler")]
        public long RemoveFiller { get; set; }
        [JsonProperty("add_punctuation")]
        public long AddPunctuation { get; set; }

        [JsonProperty("automatic_text_saving")]
        public SettingAutomaticTextSaving AutomaticTextSaving { get; set; }
    }
    #endregion

    #region VRRS100.conf/text_saving/automatic_text_saving
    /// <summary>
    /// Holds both a local and a network target at once. Select is a plain long, and the model keeps
    /// both targets whatever Select holds.
    /// </summary>
    [JsonObject("automatic_text_saving")]
    public class SettingAutomaticTextSaving
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }
        [JsonProperty("select")]
        public long Select { get; set; }

        [JsonProperty("local")]
        public SettingAutomaticTextSavingLocal Local { get; set; }

        [JsonProperty("network")]
        public SettingAutomaticTextSavingNetwork Network { get; set; }
    }
    [JsonObject("local")]
    public class SettingAutomaticTextSavingLocal
    {
        [JsonProperty("path")]
        public string Path { get; set; }
    }
    /// <summary>
    /// Path and credentials are strings kept verbatim; nothing here checks that Path is reachable
    /// or well formed.
    /// </summary>
    [JsonObject("network")]
    public class SettingAutomaticTextSavingNetwork
    {
        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("user_name")]
        public string UserName { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }
    #endregion

    #region VRRS100.conf/search_play
    [JsonObject("search_play")]
    public class SettingSearchPlay
    {
        [JsonProperty("search")]
        public SettingSearch Search { get; set; }

        [JsonProperty("search_result")]
        public SettingSearchResult SearchResult { get; set; }

        /// <summary>
        /// Array order is the file order and is separate from each entry's Position value. The
        /// model neither sorts by Position nor checks for duplicate positions.
        /// </summary>
        [JsonProperty("display_item")]
        public SettingDisplayItem[] DisplayItem { get; set; }

        [JsonProperty("play")]
        public SettingPlay Play { get; set; }
    }
    #endregion

    #region VRRS100.conf/search_play/search
    [JsonObject("search")]
    public class SettingSearch
    {
        [JsonProperty("exact_match")]
        public SettingExactMatch ExactMatch { get; set; }

        [JsonProperty("message_notify")]
        public SettingMessageNotify MessageNotify { get; set; }

        [JsonProperty("save")]
        public SettingSave Save { get; set; }
    }
    /// <summary>
    /// Every property is a long, although several of these keys hold strings in other objects, such
    /// as extension_number in SettingSystemNetwork. A non-numeric string in one of these keys makes
    /// deserialization fail with a conversion error.
    /// </summary>
    [JsonObject("exact_match")]
    public class SettingExactMatch
    {
        [JsonProperty("user_id")]
        public long UserId { get; set; }
        [JsonProperty("user_name")]
        public long UserName { get; set; }
        [JsonProperty("login_name")]
        public long LoginName { get; set; }
        [JsonProperty("address")]
        public long Address { get; set; }
        [JsonProperty("extension_number")]
        public long ExtensionNumber { get; set; }
        [JsonProperty("extension_name")]
        public long ExtensionName { get; set; }
        [JsonProperty("party_address")]
        public long PartyAddress { get; set; }
        [JsonProperty("customer_number")]
        public long CustomerNumber { get; set; }
        [JsonProperty("customer_name")]
        public long CustomerName { get; set; }
    }
    [JsonObject("message_notify")]
    public class SettingMessageNotify
    {
        [JsonProperty("clear_conditions")]
        public long ClearConditions { get; set; }
    }
    [JsonObject("save")]
    public class SettingSave
    {
        [JsonProperty("conditions")]
        public long Conditions { get; set; }
    }
    #endregion

    #region VRRS100.conf/search_play/search_result
    [JsonObject("search_result")]
    public class SettingSearchResult
    {
        [JsonProperty("fixed_column")]
        public SettingFixedColumn FixedColumn { get; set; }

        [JsonProperty("save_data")]
        public SettingSaveData SaveData { get; set; }
    }
    [JsonObject("fixed_column")]
    public class SettingFixedColumn
    {
        [JsonProperty("column")]
        public long Column { get; set; }
    }
    [JsonObject("save_data")]
    public class SettingSaveData
    {
        /// <summary>
        /// Same keys as the first two in SettingTextSaving, but a separate object, so the two pairs
        /// can differ.
        /// </summary>
        [JsonProperty("quotation_marks")]
        public long QuotationMarks { get; set; }
        [JsonProperty("format")]
        public long Format { get; set; }
    }
    #endregion

    #region VRRS100.conf/search_play/display_item
    [JsonObject("display_item")]
    public class SettingDisplayItem
    {
        [JsonProperty("datafield")]
        public string Datafield { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("display")]
        public long Display { get; set; }
        [JsonProperty("width")]
        public long Width { get; set; }
        [JsonProperty("position")]
        public long Position { get; set; }
        /// <summary>
        /// A long like Display, so a JSON true or false here fails conversion rather than mapping
        /// to 1 or 0.
        /// </summary>
        [JsonProperty("fixed")]
        public long Fixed { get; set; }
        /// <summary>
        /// The file key is "default"; the display_item_default text on the target class is only its
        /// JsonObject id and does not change this key.
        /// </summary>
        [JsonProperty("default")]
        public SettingDisplayItemDefault DisplayItemDefault { get; set; }
    }
    [JsonObject("display_item_default")]
    public class SettingDisplayItemDefault
    {
        /// <summary>
        /// A long, unlike the string Datafield in the parent, so the two cannot be compared
        /// directly.
        /// </summary>
        [JsonProperty("key")]
        public long Key { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("display")]
        public long Display { get; set; }
        [JsonProperty("width")]
        public long Width { get; set; }
        [JsonProperty("position")]
        public long Position { get; set; }
    }
    #endregion

    #region VRRS100.conf/search_play/play
    [JsonObject("play")]
    public class SettingPlay
    {
        [JsonProperty("play_flag")]
        public SettingPlayFlag PlayFlag { get; set; }
    }
    [JsonObject("play_flag")]
    public class SettingPlayFlag
    {
        /// <summary>
        /// Named after its key rather than in Pascal case, so code reaches it as
        /// PlayFlag.update_timing. The JsonProperty keeps the file key fixed if the C# name is
        /// changed.
        /// </summary>
        [JsonProperty("update_timing")]
        public long update_timing { get; set; }
    }
    #endregion

    #region VRRS100.conf/security_settings
    /// <summary>
    /// Placed in the file under the root's security_settings key, because only the parent's
    /// JsonProperty decides where an object sits.
    /// </summary>
    [JsonObject("system_settings")]
    public class SettingSecuritySettings
    {
        /// <summary>
        /// Neither Id nor UserId is checked for uniqueness across entries, so duplicates are kept
        /// in file order.
        /// </summary>
        [JsonProperty("user")]
        public SettingSecurityUser[] User { get; set; }

        [JsonProperty("login_setting")]
        public SettingLoginSetting LoginSetting { get; set; }
    }
    [JsonObject("user")]
    public class SettingSecurityUser
    {
        /// <summary>
        /// Id is a long while UserId is a string, so the two are separate identifiers, and neither
        /// is derived from the other here.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("user_id")]
        public string UserId { get; set; }
        [JsonProperty("user_name")]
        public string UserName { get; set; }
        [JsonProperty("password")]
        public SettingPassword Password { get; set; }
        [JsonProperty("protection")]
        public long Protection { get; set; }
        [JsonProperty("user_validity_period")]
        public SettingUserValidityPeriod UserValidityPeriod { get; set; }
        [JsonProperty("password_expiration_date")]
        public SettingPasswordExpirationDate PasswordExpirationDate { get; set; }
        [JsonProperty("save_control")]
        public long SaveControl { get; set; }
        [JsonProperty("operator_restriction_function")]
        public long OperatorRestrictionFunction { get; set; }
        [JsonProperty("rec_play_operation_authority")]
        public SettingRecPlayOperationAuthority RecPlayOperationAuthority { get; set; }
        [JsonProperty("other_operation_authority")]
        public SettingOtherOperationAuthority OtherOperationAuthority { get; set; }
        [JsonProperty("password_change_next_login")]
        public long PasswordChangeNextLogin { get; set; }
        [JsonProperty("allow_user_password_change")]
        public long AllowUserPasswordChange { get; set; }
    }
    [JsonObject("password")]
    public class SettingPassword
    {
        /// <summary>
        /// A long read and written as is; the model does not change Value based on it.
        /// </summary>
        [JsonProperty("plane_text")]
        public long PlaneText { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
    [JsonObject("user_validity_period")]
    public class SettingUserValidityPeriod
    {
        /// <summary>
        /// StartDate and EndDate are kept whatever this holds, and the model does not check EndDate
        /// &gt;= StartDate.
        /// </summary>
        [JsonProperty("indefinite_period")]
        public long IndefinitePeriod { get; set; }
        [JsonProperty("start_date")]
        public long StartDate { get; set; }
        [JsonProperty("end_date")]
        public long EndDate { get; set; }
    }
    [JsonObject("password_expiration_date")]
    public class SettingPasswordExpirationDate
    {
        /// <summary>
        /// Both values are stored as read. ExpirationDate is not computed from ValidDays here, so
        /// changing ValidDays leaves ExpirationDate unchanged.
        /// </summary>
        [JsonProperty("valid_days")]
        public long ValidDays { get; set; }
        [JsonProperty("expiration_date")]
        public long ExpirationDate { get; set; }
    }
    /// <summary>
    /// One long per operation, each serialized on its own; granting one does not imply any other.
    /// </summary>
    [JsonObject("rec_play_operation_authority")]
    public class SettingRecPlayOperationAuthority
    {
        [JsonProperty("text_edit")]
        public long TextEdit { get; set; }
        [JsonProperty("play_flag")]
        public long PlayFlag { get; set; }
        [JsonProperty("memo")]
        public long Memo { get; set; }
        [JsonProperty("call_reason")]
        public long CallReason { get; set; }
        [JsonProperty("customer_information")]
        public long CustomerInformation { get; set; }
        [JsonProperty("wav_copy")]
        public long WavCopy { get; set; }
        [JsonProperty("file_delete")]
        public long FileDelete { get; set; }
        [JsonProperty("text_convert")]
        public long TextConvert { get; set; }
        [JsonProperty("summary")]
        public long Summary { get; set; }
    }
    [JsonObject("other_operation_authority")]
    public class SettingOtherOperationAuthority
    {
        [JsonProperty("system_settings")]
        public long SystemSettings { get; set; }

        [JsonProperty("security_settings")]
        public long SecuritySettings { get; set; }
        [JsonProperty("speech_dictionary_settings")]
        public long SpeechDictionarySettings { get; set; }
        [JsonProperty("registration_value_log")]
        public long RegistrationValueLog { get; set; }
        [JsonProperty("data_save_text_save")]
        public long DataSaveTextSave { get; set; }
        [JsonProperty("analysis")]
        public long Analysis { get; set; }
        [JsonProperty("alarm_clear")]
        public long AlarmClear { get; set; }
    }
    [JsonObject("login_setting")]
    public class SettingLoginSetting
    {
        [JsonProperty("method")]
        public long Method { get; set; }
        /// <summary>
        /// No unit conversion happens here; the number is copied between file and object unchanged.
        /// </summary>
        [JsonProperty("session_time_out")]
        public long SessionTimeOut { get; set; }
        [JsonProperty("alarm_rec_without_login")]
        public long AlarmRecWithoutLogin { get; set; }
        /// <summary>
        /// A plain long; the model does not compare it with Method or any other login value.
        /// </summary>
        [JsonProperty("duplicate_login")]
        public long DuplicateLogin { get; set; }
    }
    #endregion

    #region VRRS100.conf/speech_recognition_settings
    /// <summary>
    /// Reached from the root, not from system_settings, so it is distinct from
    /// SettingSystemSettings.SpeechRecognition.
    /// </summary>
    [JsonObject("speech_recognition_settings")]
    public class SettingSpeechRecognitionSettings
    {
        [JsonProperty("specific_word")]
        public SettingSpecificWord SpecificWord { get; set; }

        [JsonProperty("additional_dictionary")]
        public SettingAdditionalDictionary AdditionalDictionary { get; set; }

        /// <summary>
        /// Array in file order, null when the key is absent, and zero-length for an empty JSON
        /// array.
        /// </summary>
        [JsonProperty("word_replace")]
        public SettingWordReplace[] WordReplace { get; set; }
        /// <summary>
        /// A list of words, unlike the long remove_filler values under text_display and
        /// text_saving; the same key holds a different JSON type depending on its parent.
        /// </summary>
        [JsonProperty("remove_filler")]
        public string[] RemoveFiller { get; set; }
        /// <summary>
        /// Key and property both keep the speach spelling. Newtonsoft tolerates case differences
        /// when matching keys, but not spelling, so a file must use this exact spelling to fill it.
        /// </summary>
        [JsonProperty("speach_recognition_engine")]
        public SettingSpeachRecognitionEngine SpeachRecognitionEngine { get; set; }
    }
    [JsonObject("specific_word")]
    public class SettingSpecificWord
    {
        /// <summary>
        /// Duplicates and empty strings are kept as they appear; the arrays are not sorted or
        /// deduplicated.
        /// </summary>
        [JsonProperty("ng_word")]
        public string[] NgWord { get; set; }
        [JsonProperty("required_word")]
        public string[] RequiredWord { get; set; }
    }
    #endregion

    #endregion
}
