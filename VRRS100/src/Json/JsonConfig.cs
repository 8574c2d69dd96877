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
	/// One recognised context: its Confidence, the hypotheses in NBest and the voiced span in seconds.
	/// </summary>
	[JsonObject("contexts")]
	public class RubyResponse_Context {
		[JsonProperty("confidence")]
		public float Confidence { set; get; }
		[JsonProperty("n-best")]
		public RubyResponse_Context_NBest[] NBest { set; get; }
		[JsonProperty("voice_start_sec")]
		public float VoiceStartSec { set; get; }
		[JsonProperty("voice_end_sec")]
		public float VoiceEndSec { set; get; }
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
}
