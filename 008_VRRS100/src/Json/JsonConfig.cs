/*
 * Declares the Newtonsoft.Json data shapes that the program reads and writes. JsonConfig holds
 * configuration, and JsonLattice and RubyResponse hold recognition results.
 * RubyResponse_Model_Status holds model state, and NotificationParam holds notifications.
 * SettingVRRS100 and its nested Setting classes form the Settings.json tree that MySettings loads,
 * fills with defaults and updates. Each JsonProperty fixes its JSON key, so renaming a C# member
 * keeps the file format, but changing a key string breaks reading existing files. Any key absent
 * from the input leaves its member at 0, false or null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VRRS100.Json {
	/// <summary>
	/// The string passed to JsonObject sets only the contract Id; the key under which an object is
	/// nested always comes from the parent's JsonProperty. Any section missing from the input
	/// deserializes to null, so code that reads it must check before dereferencing.
	/// </summary>
	[JsonObjectAttribute("")]
	public class JsonConfig {
		[JsonProperty("voicePath")]
		public string VoicePath { set; get; }

		[JsonProperty("system")]
		public ConfigSystem System { set; get; }
		[JsonProperty("settings")]
		public ConfigSettings Settings { set; get; }
		[JsonProperty("textConvert")]
		public ConfigTextConvert TextConvert { set; get; }
		[JsonProperty("netWork")]
		public ConfigNetWork NetWork { set; get; }
		[JsonProperty("rubyDictation")]
		public ConfigRubyDictation RubyDictation { set; get; }
		[JsonProperty("caltevexCooperation")]
		public ConfigCaltevexCooperation CaltevexCooperation { set; get; }
		[JsonProperty("debug")]
		public ConfigDebug Debug { set; get; }

	}
	[JsonObject("system")]
	public class ConfigSystem {
		[JsonProperty("maxIndex")]
		public long MaxIndex { set; get; }
		[JsonProperty("voiceCapacityLimit")]
		public long VoiceCapacityLimit { set; get; }
	}
	[JsonObject("settings")]
	public class ConfigSettings {
		[JsonProperty("outputInit")]
		public bool OutputInit { set; get; }
		[JsonProperty("outputData")]
		public bool OutputData { set; get; }
		[JsonProperty("inputData")]
		public bool InputData { set; get; }
	}
	/// <summary>
	/// ArabiaExclusion maps to a JSON array of strings. An absent key gives null, while an empty
	/// array gives a zero-length array.
	/// </summary>
	[JsonObject("textConvert")]
	public class ConfigTextConvert {
		[JsonProperty("arabiaData")]
		public string ArabiaData { set; get; }
		[JsonProperty("arabiaExclusion")]
		public string[] ArabiaExclusion { set; get; }
		[JsonProperty("replaceCheck")]
		public long ReplaceCheck { set; get; }
	}
	/// <summary>
	/// Addresses are kept as plain strings and nothing here parses or validates them.
	/// PortVoiceConverter is a long with no range limit applied at this level.
	/// </summary>
	[JsonObject("netWork")]
	public class ConfigNetWork {
		[JsonProperty("urlApiWVP")]
		public string UrlApiWVP { set; get; }
		[JsonProperty("urlApiCTI")]
		public string UrlApiCTI { set; get; }
		[JsonProperty("urlWebSocket")]
		public string UrlWebSocket { set; get; }
		[JsonProperty("urlRubyDictation")]
		public string UrlRubyDictation { set; get; }
		[JsonProperty("urlRubyDictationModel")]
		public string UrlRubyDictationModel { set; get; }
		[JsonProperty("portVoiceConverter")]
		public long PortVoiceConverter { set; get; }
		[JsonProperty("multiClient")]
		public bool MultiClient { set; get; }
	}
	/// <summary>
	/// StandardScore is a float, so fractional values in the JSON are kept. Every other numeric
	/// member here is an integral long.
	/// </summary>
	[JsonObject("rubyDictation")]
	public class ConfigRubyDictation {
		[JsonProperty("manualBuffer")]
		public long ManualBuffer { set; get; }
		[JsonProperty("manualInterval")]
		public long ManualInterval { set; get; }
		[JsonProperty("outputText")]
		public bool OutputText { set; get; }
		[JsonProperty("outputAnalysis")]
		public bool OutputAnalysis { set; get; }
		[JsonProperty("standardScore")]
		public float StandardScore { set; get; }
	}
	/// <summary>
	/// Two integral values read as longs, both 0 when their keys are absent.
	/// </summary>
	[JsonObject("caltevexCooperation")]
	public class ConfigCaltevexCooperation {
		[JsonProperty("interval")]
		public long Interval { set; get; }
		[JsonProperty("intervalFirst")]
		public long IntervalFirst { set; get; }
	}
	[JsonObject("debug")]
	public class ConfigDebug {
		[JsonProperty("path")]
		public string Path { set; get; }
	}

	/// <summary>
	/// The lattice key must hold a JSON object whose property names are integer strings such as "0"
	/// or "1". Newtonsoft converts those names into the int keys of the dictionary.
	/// </summary>
	[JsonObject("")]
	public class JsonLattice {
		[JsonProperty("info")]
		public LatticeInfo Info { set; get; }
		[JsonProperty("lattice")]
		public Dictionary<int, LatticeWords> LatticeWords { set; get; }
	}
	/// <summary>
	/// Declares no members, so whatever the info object holds is skipped when reading, and an
	/// instance serializes as {}.
	/// </summary>
	[JsonObject("info")]
	public class LatticeInfo {}
	/// <summary>
	/// Start and End are floats, while Ch, Segment and Score are longs. A score here is therefore
	/// integral, unlike the float Confidence values in RubyResponse.
	/// </summary>
	[JsonObject("")]
	public class LatticeWords {
		[JsonProperty("ch")]
		public long Ch { set; get; }
		[JsonProperty("words")]
		public string Words { set; get; }
		[JsonProperty("start")]
		public float Start { set; get; }
		[JsonProperty("end")]
		public float End { set; get; }
		[JsonProperty("segment")]
		public long Segment { set; get; }
		[JsonProperty("score")]
		public long Score { set; get; }
	}

	/// <summary>
	/// A message text plus a numeric Type. Show and OneTime are false whenever the JSON omits them.
	/// </summary>
	[JsonObject("")]
	public class NotificationParam {
		[JsonProperty("message")]
		public string Message { set; get; }
		[JsonProperty("type")]
		public long Type { set; get; }
		[JsonProperty("show")]
		public bool Show { set; get; }
		[JsonProperty("oneTime")]
		public bool OneTime { set; get; }
	}

	/// <summary>
	/// Top-level recognition message. Its snake_case keys, such as asr_id and asr_segment_id, map
	/// to PascalCase members. AsrStatus and Type stay raw strings and are not mapped to enums.
	/// </summary>
	[JsonObject("")]
	public class RubyResponse {
		[JsonProperty("asr_id")]
		public long AsrId { set; get; }
		[JsonProperty("asr_segment_id")]
		public long AsrSegmentId { set; get; }
		[JsonProperty("asr_status")]
		public string AsrStatus { set; get; }
		[JsonProperty("ch")]
		public long Ch { set; get; }
		[JsonProperty("contexts")]
		public RubyResponse_Context[] Contexts { set; get; }
		[JsonProperty("type")]
		public string Type { set; get; }
	}
	/// <summary>
	/// One hypothesis: its full Text and Confidence, with the per-word breakdown in Words.
	/// </summary>
	[JsonObject("n-best")]
	public class RubyResponse_Context_NBest {
		[JsonProperty("confidence")]
		public float Confidence { set; get; }
		[JsonProperty("text")]
		public string Text { set; get; }
		[JsonProperty("words")]
		public RubyResponse_Context_NBest_Words[] Words { set; get; }
	}
	/// <summary>
	/// Word timing comes from start_sec and end_sec as floats. pos and pron are kept as plain
	/// strings.
	/// </summary>
	[JsonObject("words")]
	public class RubyResponse_Context_NBest_Words {
		[JsonProperty("confidence")]
		public float Confidence { set; get; }
		[JsonProperty("end_sec")]
		public float EndSec { set; get; }
		[JsonProperty("pos")]
		public string Pos { set; get; }
		[JsonProperty("pron")]
		public string Pron { set; get; }
		[JsonProperty("start_sec")]
		public float StartSec { set; get; }
		[JsonProperty("text")]
		public string Text { set; get; }
	}
	/// <summary>
	/// Model, Available and Status are capitalized JSON keys, while progress is lowercase. The C#
	/// member progress keeps that lowercase name.
	/// </summary>
	[JsonObject("modelStatus")]
	public class RubyResponse_Model_Status {
		[JsonProperty("Model")]
		public string Model { set; get; }
		[JsonProperty("Available")]
		public bool Available { set; get; }
		[JsonProperty("Status")]
		public string Status { set; get; }
		[JsonProperty("progress")]
		public long progress { set; get; }
	}

	/// <summary>
	/// Root of Settings.json. The default tree written by MySettings fills only SystemSettings, so
	/// in a freshly written file the other five members appear as null.
	/// </summary>
	[JsonObject("")]
	public class SettingVRRS100 {
		[JsonProperty("product_name")]
		public string ProductName { get; set; }

		[JsonProperty("product_version")]
		public string ProductVersion { get; set; }

		[JsonProperty("registration_type")]
		public long RegistrationType { get; set; }

		[JsonProperty("system_settings")]
		public SettingSystemSettings SystemSettings { get; set; }

		[JsonProperty("security_settings")]
		public SettingSecuritySettings SecuritySettings { get; set; }

		[JsonProperty("speech_recognition_settings")]
		public SettingSpeechRecognitionSettings SpeechRecognitionSettings { get; set; }
	}

	/// <summary>
	/// UpdateSettingFile touches only Record, System, Network and SearchPlay. SpeechRecognition and
	/// Summary come only from the file and are otherwise null.
	/// </summary>
	[JsonObject("system_settings")]
	public class SettingSystemSettings {
		[JsonProperty("record")]
		public SettingSystemRecord Record { get; set; }

		[JsonProperty("system")]
		public SettingSystemSystem System { get; set; }

		[JsonProperty("network")]
		public SettingSystemNetwork Network { get; set; }

		[JsonProperty("speech_recognition")]
		public SettingSpeechRecognition SpeechRecognition { get; set; }

		[JsonProperty("summary")]
		public SettingSummary Summary { get; set; }

		[JsonProperty("search_play")]
		public SettingSearchPlay SearchPlay { get; set; }
	}

	/// <summary>
	/// The default tree sets RecordingMethod, FileFormat, StorageCapacity and RecTime.
	/// UpdateSettingFile replaces the whole object and fills every field except RecTime, which then
	/// becomes null.
	/// </summary>
	[JsonObject("record")]
	public class SettingSystemRecord {
		[JsonProperty("recording_method")]
		public long RecordingMethod { get; set; }

		[JsonProperty("file_format")]
		public long FileFormat { get; set; }

		[JsonProperty("storage_capacity")]
		public long StorageCapacity { get; set; }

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

	/// <summary>
	/// The default tree sets Min to 6 and Max to 30. Nothing shown checks that Min stays at or
	/// below Max.
	/// </summary>
	[JsonObject("rec_time")]
	public class SettingRecTime {
		[JsonProperty("min")]
		public long Min { get; set; }

		[JsonProperty("max")]
		public long Max { get; set; }
	}

	/// <summary>
	/// CommunicationLog and CallCenterFunction receive no value in MySettings and stay 0 unless the
	/// file sets them. CallReason is null whenever the app's call reason list is empty.
	/// </summary>
	[JsonObject("system")]
	public class SettingSystemSystem {
		[JsonProperty("terminal")]
		public SettingTerminal Terminal { get; set; }

		[JsonProperty("caltevex_storage_capacity")]
		public long CaltevexStorageCapacity { get; set; }

		[JsonProperty("file_save_period")]
		public SettingFileSavePeriod FileSavePeriod { get; set; }

		[JsonProperty("communication_log")]
		public long CommunicationLog { get; set; }

		[JsonProperty("rec_watch")]
		public SettingRecWatch RecWatch { get; set; }

		[JsonProperty("call_reason")]
		public SettingCallReason[] CallReason { get; set; }

		[JsonProperty("call_center_function")]
		public long CallCenterFunction { get; set; }
	}

	/// <summary>
	/// Number is a string, so the default "1" is written as a quoted JSON value, not as a number.
	/// </summary>
	[JsonObject("terminal")]
	public class SettingTerminal {
		[JsonProperty("number")]
		public string Number { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject("file_save_period")]
	public class SettingFileSavePeriod {
		[JsonProperty("usage")]
		public long Usage { get; set; }

		[JsonProperty("period")]
		public long Period { get; set; }
	}

	[JsonObject("rec_watch")]
	public class SettingRecWatch {
		[JsonProperty("rec_keep_time")]
		public long RecKeepTime { get; set; }

		[JsonProperty("rec_stop_time")]
		public long RecStopTime { get; set; }
	}

	/// <summary>
	/// Id is a long, though MySettings fills it through int.Parse, so ids loaded from the app are
	/// limited to the int range.
	/// </summary>
	[JsonObject("call_reason")]
	public class SettingCallReason {
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	/// <summary>
	/// The default tree leaves all six members null, and UpdateSettingFile assigns every one of
	/// them.
	/// </summary>
	[JsonObject("network")]
	public class SettingSystemNetwork {
		[JsonProperty("aralm_watch")]
		public SettingAralmWatch AralmWatch { get; set; }

		[JsonProperty("data_transfer")]
		public SettingDataTransfer DataTransfer { get; set; }

		[JsonProperty("external_cooperation")]
		public SettingExternalCooperation ExternalCooperation { get; set; }

		[JsonProperty("extension_number")]
		public string ExtensionNumber { get; set; }

		[JsonProperty("extension_name")]
		public string ExtensionName { get; set; }

		[JsonProperty("caltevex_cooperation")]
		public SettingCALTEVEXCooperation NTTcooperation { get; set; }
	}

	[JsonObject("aralm_watch")]
	public class SettingAralmWatch {
		[JsonProperty("usage")]
		public long Usage { get; set; }

		[JsonProperty("port")]
		public long Port { get; set; }
	}

	[JsonObject("data_transfer")]
	public class SettingDataTransfer {
		[JsonProperty("usage")]
		public long Usage { get; set; }

		[JsonProperty("port")]
		public long Port { get; set; }
	}

	/// <summary>
	/// UpdateSettingFile sets only Usage, so each update leaves ApiKey null and RecLimitTime at 0.
	/// </summary>
	[JsonObject("external_cooperation")]
	public class SettingExternalCooperation {
		[JsonProperty("usage")]
		public long Usage { get; set; }

		[JsonProperty("api_key")]
		public SettingApiKey ApiKey { get; set; }

		[JsonProperty("rec_limit_time")]
		public long RecLimitTime { get; set; }
	}

	[JsonObject("api_key")]
	public class SettingApiKey {
		[JsonProperty("primary")]
		public string Primary { get; set; }

		[JsonProperty("secondary")]
		public string Secondary { get; set; }
	}

	/// <summary>
	/// StartDate is read as a plain long. Of this object, UpdateSettingFile keeps only Usage and
	/// CloudCooperation.EndpointKind.
	/// </summary>
	[JsonObject("caltevex_cooperation")]
	public class SettingCALTEVEXCooperation {
		[JsonProperty("usage")]
		public long Usage { get; set; }

		[JsonProperty("start_date")]
		public long StartDate { get; set; }

		[JsonProperty("business_phone_cooperation")]
		public SettingBusinessPhoneCooperation BusinessPhoneCooperation { get; set; }

		[JsonProperty("cloud_cooperation")]
		public SettingCloudCooperation CloudCooperation { get; set; }
	}

	[JsonObject("business_phone_cooperation")]
	public class SettingBusinessPhoneCooperation {
		[JsonProperty("ip_address")]
		public string IpAddress { get; set; }

		[JsonProperty("port")]
		public long Port { get; set; }

		[JsonProperty("user_name")]
		public string UserName { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }
	}

	/// <summary>
	/// EndpointKind is a single number, while EndPoint is an array of SettingEndPoint. The shown
	/// code never relates the two.
	/// </summary>
	[JsonObject("cloud_cooperation")]
	public class SettingCloudCooperation {
		[JsonProperty("endpoint_kind")]
		public long EndpointKind { get; set; }
		[JsonProperty("endpoint")]
		public SettingEndPoint[] EndPoint { get; set; }
	}

	[JsonObject("endpoint")]
	public class SettingEndPoint {
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("authentication_api")]
		public string AuthenticationApi { get; set; }

		[JsonProperty("fileforce_api")]
		public string FileforceApi { get; set; }

		[JsonProperty("client_id")]
		public string ClientId { get; set; }

		[JsonProperty("oem_id")]
		public string OemId { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }
	}

	/// <summary>
	/// MySettings creates none of these three sub-objects, so their values can only come from the
	/// file.
	/// </summary>
	[JsonObject("speech_recognition")]
	public class SettingSpeechRecognition {
		[JsonProperty("speech_recognition_mode")]
		public SettingSpeechRecognitionMode SpeechRecognitionMode { get; set; }

		[JsonProperty("text_display")]
		public SettingTextDisplay TextDisplay { get; set; }

		[JsonProperty("text_saving")]
		public SettingTextSaving TextSaving { get; set; }
	}

	[JsonObject("summary")]
	public class SettingSummary {
		[JsonProperty("summary_usage")]
		public long SummaryUsage { get; set; }

		[JsonProperty("quick_summary_url")]
		public string QuickSummaryUrl { get; set; }
	}

	[JsonObject("speech_recognition_mode")]
	public class SettingSpeechRecognitionMode {
		[JsonProperty("mode")]
		public long Mode { get; set; }

		[JsonProperty("arabic_numeral_conversion")]
		public long ArabicNumeralConversion { get; set; }

		[JsonProperty("arabic_numeral_masking")]
		public long ArabicNumeralMasking { get; set; }

		[JsonProperty("personal_name_katakana_conversion")]
		public long PersonalNameKatakanaConversion { get; set; }
	}

	/// <summary>
	/// text_display and text_saving both use the keys remove_filler and add_punctuation. They are
	/// separate classes, so each section keeps its own values.
	/// </summary>
	[JsonObject("text_display")]
	public class SettingTextDisplay {
		[JsonProperty("remove_filler")]
		public long RemoveFiller { get; set; }

		[JsonProperty("add_punctuation")]
		public long AddPunctuation { get; set; }
	}

	[JsonObject("text_saving")]
	public class SettingTextSaving {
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

	/// <summary>
	/// Local and Network are separate sub-objects, each with its own path, and Select is a plain
	/// number.
	/// </summary>
	[JsonObject("automatic_text_saving")]
	public class SettingAutomaticTextSaving {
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
	public class SettingAutomaticTextSavingLocal {
		[JsonProperty("path")]
		public string Path { get; set; }
	}

	[JsonObject("network")]
	public class SettingAutomaticTextSavingNetwork {
		[JsonProperty("path")]
		public string Path { get; set; }

		[JsonProperty("user_name")]
		public string UserName { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }
	}

	/// <summary>
	/// The default tree writes six DisplayItem entries, leaves SearchResult as an empty object and
	/// creates Search and Play.
	/// </summary>
	[JsonObject("search_play")]
	public class SettingSearchPlay {
		[JsonProperty("search")]
		public SettingSearch Search { get; set; }

		[JsonProperty("search_result")]
		public SettingSearchResult SearchResult { get; set; }

		[JsonProperty("display_item")]
		public SettingDisplayItem[] DisplayItem { get; set; }

		[JsonProperty("play")]
		public SettingPlay Play { get; set; }
	}

	/// <summary>
	/// The default tree leaves ExactMatch null. It creates MessageNotify and Save so that
	/// UpdateSettingFile can write into them.
	/// </summary>
	[JsonObject("search")]
	public class SettingSearch {
		[JsonProperty("exact_match")]
		public SettingExactMatch ExactMatch { get; set; }

		[JsonProperty("message_notify")]
		public SettingMessageNotify MessageNotify { get; set; }

		[JsonProperty("save")]
		public SettingSave Save { get; set; }
	}

	/// <summary>
	/// Every member is a long, even where the key names a name or an address. The JSON must hold
	/// numbers here, and a non-numeric string fails to convert.
	/// </summary>
	[JsonObject("exact_match")]
	public class SettingExactMatch {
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

	/// <summary>
	/// The default tree sets ClearConditions to 1. UpdateSettingFile then overwrites it with the
	/// app's ClearCondition option.
	/// </summary>
	[JsonObject("message_notify")]
	public class SettingMessageNotify {
		[JsonProperty("clear_conditions")]
		public long ClearConditions { get; set; }
	}
}
