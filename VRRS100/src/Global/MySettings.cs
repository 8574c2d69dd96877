/*
 * Keeps the process-wide settings tree and the user switches as static properties. DeserializeJson
 * must run first: it either parses setting/Settings.json into settingFile or builds a default
 * tree, writes it to that path and stores it. UpdateSettingFile then overwrites parts of that same
 * settingFile in memory from Properties.Settings.Default, so it relies on the nested objects that
 * DeserializeJson created or loaded. UserDefineDeserializeJson separately fills setUser from
 * setting/UserSetting.json, or sets every switch to false when that file is missing.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VRRS100.Global {
	public class MySettings {

		// SystemSettings, RegistrationData 初期値
		readonly static string SettingFilepath = @"setting/Settings.json";

		#region RegistrationData Member
		/// <summary>
		/// Both branches store the returned reference in settingFile, so later callers see the same
		/// object. If the file is empty or whitespace, deserialization gives null, and that null is
		/// stored and returned.
		/// </summary>
		public static Json.SettingVRRS100 DeserializeJson() {
			if (File.Exists (SettingFilepath)) {
				var readData = File.ReadAllText (SettingFilepath);
				var setting = JsonConvert.DeserializeObject<Json.SettingVRRS100> (readData);
				return settingFile = setting;
			} else {
				// Only SystemSettings is built. ProductName, SecuritySettings and
				// SpeechRecognitionSettings stay null, as do SystemSettings.SpeechRecognition and
				// Summary. The serializer runs with default settings, so these are written as JSON
				// null.
				Json.SettingTerminal terminal = new Json.SettingTerminal {
					Number = "1",
					Name = "端末1",
				};
				Json.SettingFileSavePeriod fileSavePeriod = new Json.SettingFileSavePeriod {
					Usage = 0,
					Period = 1,
				};
				Json.SettingRecWatch recWatch = new Json.SettingRecWatch {
					RecKeepTime = 5,
					RecStopTime = 5,
				};
				Json.SettingSystemSystem system = new Json.SettingSystemSystem {
					Terminal = terminal,
					CaltevexStorageCapacity = 30,
					FileSavePeriod = fileSavePeriod,
					RecWatch = recWatch,
				};

				Json.SettingRecTime recTime = new Json.SettingRecTime {
					Min = 6,
					Max = 30,
				};
				Json.SettingSystemRecord record = new Json.SettingSystemRecord {
					RecordingMethod = 3,
					FileFormat = 1,
					StorageCapacity = 30,
					RecTime = recTime,
				};
				// It is created empty, with no members set, so that UpdateSettingFile can assign
				// its members without hitting a null parent.
				Json.SettingSystemNetwork network = new Json.SettingSystemNetwork ();

				Json.SettingMessageNotify messageNotify = new Json.SettingMessageNotify {
					ClearConditions = 1,
				};
				Json.SettingSave save = new Json.SettingSave {
					KatakanaConversion = 3,
				};
				Json.SettingSearch search = new Json.SettingSearch {
					MessageNotify = messageNotify,
					Save = save,
				};
				Json.SettingSearchResult searchResult = new Json.SettingSearchResult ();
				// Six entries with DisplayItemId 1 to 6, in that order.
				Json.SettingDisplayItem[] displayItem = new Json.SettingDisplayItem[] {
					new Json.SettingDisplayItem() {
						DisplayItemId = 1,
						DisplayItemName = "通話時間"
					},
					new Json.SettingDisplayItem() {
						DisplayItemId = 2,
						DisplayItemName = "発信番号"
					},
					new Json.SettingDisplayItem() {
						DisplayItemId = 3,
						DisplayItemName = "着信番号"
					},
					new Json.SettingDisplayItem() {
						DisplayItemId = 4,
						DisplayItemName = "内線番号2"
					},
					new Json.SettingDisplayItem() {
						DisplayItemId = 5,
						DisplayItemName = "内線名2"
					},
					new Json.SettingDisplayItem() {
						DisplayItemId = 6,
						DisplayItemName = "発信元ユーザーID"
					},
				};
				Json.SettingPlay play = new Json.SettingPlay {
					KatakanaConversion = 3,
				};
				Json.SettingSearchPlay searchPlay = new Json.SettingSearchPlay {
					Search = search,
					SearchResult = searchResult,
					DisplayItem = displayItem,
					Play = play,
				};
				Json.SettingSystemSettings systemSettings = new Json.SettingSystemSettings {
					System = system,
					Record = record,
					Network = network,
					SearchPlay = searchPlay,
				};
				Json.SettingVRRS100 setting = new Json.SettingVRRS100 {
					SystemSettings = systemSettings,
				};
				var serializeJsonString = JsonConvert.SerializeObject (setting, Formatting.Indented);
				File.WriteAllText ("setting/Settings.json", serializeJsonString);
				settingFile = setting;
				return setting;
			}
		}

		public static Json.SettingVRRS100 settingFile { private set; get; }

		/// <summary>
		/// Copies the saved app options into the in-memory tree and writes nothing to disk.
		/// settingFile and its SystemSettings, System, Network, SearchPlay, Search, MessageNotify,
		/// Save and Play must all be non-null. The default tree guarantees this, but a loaded file
		/// that omits any of them causes a NullReferenceException partway through.
		/// </summary>
		public static void UpdateSettingFile() {
			// Record is replaced as a whole object, so after this call RecTime is null even if the
			// file or the default tree had set it.
			settingFile.SystemSettings.Record = new Json.SettingSystemRecord() {
				RecordingMethod     = Properties.Settings.Default.PrevRecMethod,
				FileFormat          = Properties.Settings.Default.FileSaveFormat,
				StorageCapacity     = Properties.Settings.Default.RecCapacityLimit,
				TimeShift           = Properties.Settings.Default.RecTimeShift,
				RecEndDetectTime    = Properties.Settings.Default.RecDetectInterval,
				TailCut             = Properties.Settings.Default.TailCut,
				RecordInPlaying     = Properties.Settings.Default.RecordInPlaying,
				TextSendDelay       = Properties.Settings.Default.TextSendDelay,
				TextSplit           = Properties.Settings.Default.TextSplit,
			};

			settingFile.SystemSettings.System.Terminal = new Json.SettingTerminal() {
				Number      = Properties.Settings.Default.TerminalNumber,
				Name        = Properties.Settings.Default.TerminalName,
			};
			settingFile.SystemSettings.System.CaltevexStorageCapacity = Properties.Settings.Default.ExternalCapacityLimit;
			settingFile.SystemSettings.System.FileSavePeriod = new Json.SettingFileSavePeriod() {
				Usage = Properties.Settings.Default.AutoDelFunction,
				Period = Properties.Settings.Default.AutoDelPeriod,
			};
			settingFile.SystemSettings.System.RecWatch = new Json.SettingRecWatch() {
				RecKeepTime     = Properties.Settings.Default.RecKeepTime,
				RecStopTime     = Properties.Settings.Default.RecStopTime,
			};

			settingFile.SystemSettings.Network.AralmWatch = new Json.SettingAralmWatch() {
				Usage = Properties.Settings.Default.AlarmUsage,
				Port = Properties.Settings.Default.AlarmPort,
			};
			settingFile.SystemSettings.Network.DataTransfer = new Json.SettingDataTransfer() {
				Usage = Properties.Settings.Default.DataTransUsage,
				Port = Properties.Settings.Default.DataTransPort,
			};
			// These two objects are replaced, so ApiKey, RecLimitTime, StartDate,
			// BusinessPhoneCooperation and the EndPoint list read from the file are dropped.
			settingFile.SystemSettings.Network.ExternalCooperation = new Json.SettingExternalCooperation() {
				Usage = Properties.Settings.Default.ExtenalCoopUsage,
			};
			settingFile.SystemSettings.Network.ExtensionNumber = Properties.Settings.Default.ExtensionNumber;
			settingFile.SystemSettings.Network.ExtensionName = Properties.Settings.Default.ExtensionName;
			settingFile.SystemSettings.Network.NTTcooperation = new Json.SettingCALTEVEXCooperation() {
				Usage = Properties.Settings.Default.CaltevexCoopUsage,
				CloudCooperation = new Json.SettingCloudCooperation() {
					EndpointKind = Properties.Settings.Default.CloudEndpointKind,
				},
			};

			// These three assign into existing objects instead of replacing them. Save and Play
			// both receive the same KatakanaConversion value.
			settingFile.SystemSettings.SearchPlay.Search.MessageNotify.ClearConditions
						  = Properties.Settings.Default.ClearCondition;
			settingFile.SystemSettings.SearchPlay.Search.Save.KatakanaConversion
						  = Properties.Settings.Default.KatakanaConversion;

			settingFile.SystemSettings.SearchPlay.Play.KatakanaConversion
						  = Properties.Settings.Default.KatakanaConversion;

			var callReasonList = Properties.Settings.Default.CallReasonList;
            // An empty list gives null instead of a zero-length array, and the loop below then
            // does nothing.
            settingFile.SystemSettings.System.CallReason = (callReasonList.Count == 0) ? null : new Json.SettingCallReason[callReasonList.Count];

			int count = 0;
			foreach (var val in callReasonList) {
				// Each entry is an id, a tab, then a name: "3", a tab and "X" gives Id 3 and Name
				// "X", and any text after a second tab is ignored. A non-numeric id makes
				// int.Parse throw, and an entry with no tab throws on split[1]. Either way
				// CallReason is left only partly filled.
				string[] split = val.Split('\t');
				settingFile.SystemSettings.System.CallReason[count] = new Json.SettingCallReason() {
					Id = int.Parse(split[0]),
					Name = split[1],
				};
				count++;
			}
		}
		#endregion

		// USER 任意設定
		readonly static string SetUserFilepath = @"setting/UserSetting.json";
		public static UserSettings setUser { private set; get; }
		/// <summary>
		/// Five boolean switches for extra output and input. All of them are false unless the user
		/// file sets them.
		/// </summary>
		public class UserSettings {
			public bool output_init { set; get; }       // output && <初期化情報を出力する>
			public bool output_recv { set; get; }       // output && <通信情報を出力する>
			public bool output_text { set; get; }       // output && <テキスト結果を出力する>

			public bool input_message { set; get; }     // input && <WebSocketメッセージ入力する>
			public bool input_setting { set; get; }     // input && <ダミーfileからファイル取得する>
		}

		/// <summary>
		/// When the file exists, its parsed contents are written back, indented, to
		/// setting/TestSetting.json and then stored in setUser. Any key missing from the file
		/// leaves its switch false.
		/// </summary>
		public static UserSettings UserDefineDeserializeJson() {
			if (File.Exists(SetUserFilepath)) {
				var readData = File.ReadAllText(SetUserFilepath);
				var setting = JsonConvert.DeserializeObject<UserSettings>(readData);
				var jsonStr = JsonConvert.SerializeObject(setting,
									new JsonSerializerSettings {
										Formatting = Formatting.Indented
									});
				File.WriteAllText(@"setting/TestSetting.json", jsonStr);
				return setUser = setting;
			}
			UserSettings inial = new UserSettings {
				output_init = false,
				output_recv = false,
				output_text = false,
				input_message = false,
				input_setting = false,
			};
			return setUser = inial;
		}

		// USER 任意設定(定数変数)
		// System
		public static long voiceCapacityLimit { set; get; } = 40000;	// 録音容量制限[MByte]：40000MByte
		// TextConvert
		public static string arabiaFileName { set; get; } = "data/arabia_checkl.json";
		public static long replaceCheck { set; get; } = 0x01;   // 文字変換チェック empty, replace

	}
}
