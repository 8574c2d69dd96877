/*
 * Builds the server's settings at construction. It reads the JSON settings file next to the
 * executable, fills missing sections and out-of-range values with defaults, and then copies the
 * voice storage path into the installer's uninstall registry entry. Each stage runs only when the
 * one before it succeeded, and ConfigResult records whether all of them did. Data returns the same
 * JsonConfig instance that GetConfig fills and CheckConfig edits in place, so callers see the
 * repaired values. Every failure is logged and none is thrown out of the constructor.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using VRRS100.Json;
using VRRS100.Logic.Sys;
using static VRRS100.Logic.Transcribe.TextConvert;

namespace VRRS100.Info
{
	public class InfoConfig
	{
		/// <summary>
		/// The constructor fills and repairs this object in place through ref. Readonly only fixes
		/// the reference, so callers of Data can still change its members.
		/// </summary>
		private readonly JsonConfig _rs100Config;
		public JsonConfig Data => _rs100Config;

		public int ErrorCode { get; }

		private const string CONFIG_FILE = "VR_RS100.config";           //config情報ファイル

		//config情報異常時の初期値
		private const int CONFIG_MAX_INDEX_INIT = 10000;                                //最大音声保存件数。初期値
		/// <summary>
		/// The range checks in CheckConfig are inclusive. A MaxIndex of 100 or 100000 is kept,
		/// while 99 or 100001 is replaced by 10000.
		/// </summary>
		private const int CONFIG_MAX_INDEX_MIN = 100;                                   //最大音声保存件数。最小値
		private const int CONFIG_MAX_INDEX_MAX = 100000;                                //最大音声保存件数。最大値
		private const long CONFIG_VOICE_CAPACITY_LIMIT_INIT = 100;                      //音声(削除開始)容量リミット。初期値
		/// <summary>
		/// The same inclusive rule applies here: 50 to 1000 is kept and anything else becomes 100.
		/// </summary>
		private const long CONFIG_VOICE_CAPACITY_LIMIT_MIN = 50;                        //音声(削除開始)容量リミット。最小値
		private const long CONFIG_VOICE_CAPACITY_LIMIT_MAX = 1000;                      //音声(削除開始)容量リミット。最大値
		/// <summary>
		/// CheckConfig assigns this array instance itself, not a copy, to the config. Changing the
		/// elements of ArabiaExclusion later also changes this instance's default.
		/// </summary>
		private readonly string[] TEXT_CONVERT_ARABIA_EXCLUSION_INIT = { "万が一" };    //アラビア数字変換除外文字。初期値
		private const string TEXT_CONVERT_ARABIA_DATA_INIT = "月分日時秒円番第台銭年週行桁件個字株人票通話十百千億万兆点回";        //アラビア数字変換文字。初期値
		/// <summary>
		/// The config stores this value as a long, so it is cast both where it is assigned and
		/// where it is checked.
		/// </summary>
		private const TypeWordMatchType TEXT_CONVERT_REPLACE_CHECK = TypeWordMatchType.Lower_Wide;				//単語一括置換：単語一致判定

		private const string CONFIG_NETWORK_API_WVP_INIT = "http://127.0.0.1:8081/";    //web voice player API通信URL。初期値
		private const string CONFIG_NETWORK_API_CTI_INIT = "http://+:8082/";    //CRM/CTI API通信URL。初期値
		private const string CONFIG_NETWORK_WEB_SOCKET_INIT = "ws://localhost:8083/";   //web voice player WebSocket通信URL。初期値
		private const string CONFIG_NETWORK_RUBY_DICTATION_INIT = "ws://localhost:8302/";   //RubyDictation通信URL。初期値
		private const string CONFIG_NETWORK_RUBY_DICTATION_MODEL_INIT = "http://localhost:5000/";   //RubyDictation言語モデル通信URL。初期値
		private const int CONFIG_NETWORK_VOICE_CONVERTER_PORT_INIT = 8080;                  //VoiceConverterの待ち受けポート番号。初期値
		/// <summary>
		/// A port from 0 to 1023, or one above 65535, falls back to 8080.
		/// </summary>
		private const int CONFIG_NETWORK_VOICE_CONVERTER_PORT_MIN = 1024;                   //VoiceConverterの待ち受けポート番号。最小値
		private const int CONFIG_NETWORK_VOICE_CONVERTER_PORT_MAX = 65535;                  //VoiceConverterの待ち受けポート番号。最大値

		private const int CONFIG_RUBY_DICTATION_MANUAL_SEND_INIT = 5;					//RubyDictation 音声認識(ファイル)での送信バッファ。初期値
		/// <summary>
		/// The buffer and interval each accept 0 to 60 inclusive, so 0 is a valid setting.
		/// </summary>
		private const int CONFIG_RUBY_DICTATION_MANUAL_SEND_MIN = 0;						//RubyDictation 音声認識(ファイル)での送信バッファ。最小値
		private const int CONFIG_RUBY_DICTATION_MANUAL_SEND_MAX = 60;						//RubyDictation 音声認識(ファイル)での送信バッファ。最大値
		private const int CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_INIT = 2;				//RubyDictation 音声認識(ファイル)での送信インターバル。初期値
		private const int CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_MIN = 0;					//RubyDictation 音声認識(ファイル)での送信インターバル。最小値
		private const int CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_MAX = 60;					//RubyDictation 音声認識(ファイル)での送信インターバル。最大値
		private const float CONFIG_RUBY_DICTATION_STANDARD_SCORE_INIT = 0.7f;				//RubyDictation 標準スコア。初期値
		/// <summary>
		/// A score of exactly 1.0 is outside 0.01 to 0.99, so it is reset to 0.7.
		/// </summary>
		private const float CONFIG_RUBY_DICTATION_STANDARD_SCORE_MIN = 0.01f;				//RubyDictation 標準スコア。最小値
		private const float CONFIG_RUBY_DICTATION_STANDARD_SCORE_MAX = 0.99f;				//RubyDictation 標準スコア。最大値

		/// <summary>
		/// This is the value name under the installer's uninstall key that holds the voice folder.
		/// GetUninstallDataDirectory reads it and SetUninstallDataDirectory writes it.
		/// </summary>
		private const string VALUE_UNINSTALL_VOICE_DIRECTORY = @"Inno Setup CodeFile: VoiceDirectory";		//アンインストールKEYデータ保存先項目。

		//config情報取得
		public bool ConfigResult { get; private set; } = true;


		public InfoConfig()
		{
			// Starts with an empty object so GetConfig has a target. If the file is missing or
			// unreadable, CheckConfig is skipped and Data may keep null sections, so callers
			// should check ConfigResult first.
			_rs100Config = new JsonConfig();

			//ファイルからconfig情報取得
			var result = GetConfig(ref _rs100Config);

			//config情報チェック（異常値の場合は初期値を設定する。）
			if (result)
			{
				// CheckConfig returns false only when the voice path is empty or cannot be
				// created. Bad values in the other sections are replaced and never fail the load.
				result = CheckConfig(ref _rs100Config);
			}

			//データ保存先パス更新
			if (result)
			{
				// Runs only after the path is validated and the folder exists, so the registry
				// never receives a path that failed those checks.
				UpdateDataDirectory(_rs100Config.VoicePath);
			}

			ConfigResult = result;
		}

		///<summary>
		///ファイルからconfig情報取得
		///</summary>
		private bool GetConfig(ref JsonConfig config)
		{
			var result = true;

			try
			{
				//パス生成
				var function = new Function();
				// The settings file name is joined to the startup folder with a backslash, so the
				// file must sit beside the executable.
				var configFilePath = $@"{function.GetStartupPath()}\{CONFIG_FILE}";

				//存在確認
				if (File.Exists(configFilePath))
				{
					//ファイル読込
					string readText;
					// A StreamReader given UTF8 also follows a byte order mark if the file has
					// one.
					using (var streamReader = new StreamReader(configFilePath, Encoding.UTF8))
					{
						readText = streamReader.ReadToEnd();
					}

					//json変換
					if (!function.JsonConvertDeserialize(readText, ref config))
					{
						Log.WriteLog("config情報取得失敗。データ異常。", Log.TypeNLog.Error);
						result = false;
					}
				}
				else
				{
					Log.WriteLog("config情報取得失敗。ファイルなし。", Log.TypeNLog.Error);
					result = false;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog($"config情報取得失敗。{ex.Message}", Log.TypeNLog.Error);
				result = false;
			}

			return result;
		}

		///<summary>
		///config情報チェック
		///</summary>
		private bool CheckConfig(ref JsonConfig config)
		{
			//保存先パスチェック
			if (config.VoicePath == null || config.VoicePath.Length == 0)
			{
				Log.WriteLog("config情報異常。保存先パス異常。", Log.TypeNLog.Error);
				return false;
			}

			//存在確認（なければフォルダ作成）
			var function = new Function();
			// If CreateDirectory returns false, the check stops before any default is applied to
			// the later sections.
			if (!function.CreateDirectory(config.VoicePath))
			{
				Log.WriteLog("config情報異常。保存先作成失敗。", Log.TypeNLog.Error);
				return false;
			}

			//システム情報チェック					※オブジェクトが存在しない、異常値の場合は初期値をセット
			if (config.System == null)
			{
				config.System = new ConfigSystem
				{
					MaxIndex = CONFIG_MAX_INDEX_INIT,
					VoiceCapacityLimit = CONFIG_VOICE_CAPACITY_LIMIT_INIT
				};
			}
			else
			{
				//最大音声保存件数
				if (config.System.MaxIndex < CONFIG_MAX_INDEX_MIN || config.System.MaxIndex > CONFIG_MAX_INDEX_MAX)
				{
					Log.WriteLog("config情報異常。最大音声保存件数。初期値を設定。", Log.TypeNLog.Warn);
					config.System.MaxIndex = CONFIG_MAX_INDEX_INIT;
				}

				//音声容量チェック
				if (config.System.VoiceCapacityLimit < CONFIG_VOICE_CAPACITY_LIMIT_MIN || config.System.VoiceCapacityLimit > CONFIG_VOICE_CAPACITY_LIMIT_MAX)
				{
					Log.WriteLog("config情報異常。音声(削除開始)容量リミット。初期値を設定。", Log.TypeNLog.Warn);
					config.System.VoiceCapacityLimit = CONFIG_VOICE_CAPACITY_LIMIT_INIT;
				}
			}

			//初期化設定値チェック					※オブジェクトが存在しない、異常値の場合は初期値をセット
			if (config.Settings == null)
			{
				config.Settings = new ConfigSettings
				{
					OutputInit = false,
					OutputData = false,
					InputData = false
				};
			}

			//テキスト変換情報チェック				※オブジェクトが存在しない、異常値の場合は初期値をセット
			if (config.TextConvert == null)
			{
				config.TextConvert = new ConfigTextConvert
				{
					ArabiaData = TEXT_CONVERT_ARABIA_DATA_INIT,
					ArabiaExclusion = TEXT_CONVERT_ARABIA_EXCLUSION_INIT,
					ReplaceCheck = (long) TEXT_CONVERT_REPLACE_CHECK
				};
			}
			else
			{
				//アラビア数字変換文字
				if (config.TextConvert.ArabiaData == null)
				{
					Log.WriteLog("config情報異常。アラビア数字変換文字。初期値を設定。", Log.TypeNLog.Warn);
					config.TextConvert.ArabiaData = TEXT_CONVERT_ARABIA_DATA_INIT;
				}
				//アラビア数字変換除外文字
				if (config.TextConvert.ArabiaExclusion == null)
				{
					Log.WriteLog("config情報異常。アラビア数字変換除外文字。初期値を設定。", Log.TypeNLog.Warn);
					config.TextConvert.ArabiaExclusion = TEXT_CONVERT_ARABIA_EXCLUSION_INIT;
				}
				//単語一括置換：単語一致判定
				if (!Enum.IsDefined(typeof(TypeWordMatchType), config.TextConvert.ReplaceCheck))
				{
					Log.WriteLog("config情報異常。単語一括置換：単語一致判定。初期値を設定。", Log.TypeNLog.Warn);
					config.TextConvert.ReplaceCheck = (long) TEXT_CONVERT_REPLACE_CHECK;
				}
			}

			//webSocket情報チェック					※オブジェクトが存在しない、異常値の場合は初期値をセット
			if (config.NetWork == null)
			{
				config.NetWork = new ConfigNetWork
				{
					UrlApiWVP = CONFIG_NETWORK_API_WVP_INIT,
					UrlApiCTI = CONFIG_NETWORK_API_CTI_INIT,
					UrlWebSocket = CONFIG_NETWORK_WEB_SOCKET_INIT,
					UrlRubyDictation = CONFIG_NETWORK_RUBY_DICTATION_INIT,
					UrlRubyDictationModel = CONFIG_NETWORK_RUBY_DICTATION_MODEL_INIT,
					PortVoiceConverter = CONFIG_NETWORK_VOICE_CONVERTER_PORT_INIT,
					MultiClient = false
				};
			}
			else
			{
				//web voice player API URL
				if (config.NetWork.UrlApiWVP == null)
				{
					Log.WriteLog("config情報異常。web voice player API通信URL。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.UrlApiWVP = CONFIG_NETWORK_API_WVP_INIT;
				}
				//CRM/CTI
				if (config.NetWork.UrlApiCTI == null)
				{
					Log.WriteLog("config情報異常。CRM/CTI API通信URL。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.UrlApiCTI = CONFIG_NETWORK_API_CTI_INIT;
				}
				//web voice player WebSocket URL
				if (config.NetWork.UrlWebSocket == null)
				{
					Log.WriteLog("config情報異常。web voice player WebSocket通信URL。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.UrlWebSocket = CONFIG_NETWORK_WEB_SOCKET_INIT;
				}
				//RubyDictation
				if (config.NetWork.UrlRubyDictation == null)
				{
					Log.WriteLog("config情報異常。RubyDictation通信URL。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.UrlRubyDictation = CONFIG_NETWORK_RUBY_DICTATION_INIT;
				}
				//RubyDictation言語モデル
				if (config.NetWork.UrlRubyDictationModel == null)
				{
					Log.WriteLog("config情報異常。RubyDictation言語モデル通信URL。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.UrlRubyDictationModel = CONFIG_NETWORK_RUBY_DICTATION_MODEL_INIT;
				}
				//VoiceConverterの待ち受けポート番号
				if (config.NetWork.PortVoiceConverter < CONFIG_NETWORK_VOICE_CONVERTER_PORT_MIN || config.NetWork.PortVoiceConverter > CONFIG_NETWORK_VOICE_CONVERTER_PORT_MAX)
				{
					Log.WriteLog("config情報異常。VoiceConverterの待ち受けポート番号。初期値を設定。", Log.TypeNLog.Warn);
					config.NetWork.PortVoiceConverter = CONFIG_NETWORK_VOICE_CONVERTER_PORT_INIT;
				}
			}

			//音声認識(ファイル)情報チェック			※オブジェクトが存在しない、異常値の場合は初期値をセット
			if (config.RubyDictation == null)
			{
				config.RubyDictation = new ConfigRubyDictation
				{
					ManualBuffer = CONFIG_RUBY_DICTATION_MANUAL_SEND_INIT,
					ManualInterval = CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_INIT,
					OutputText = false,
					OutputAnalysis = false,
					StandardScore = CONFIG_RUBY_DICTATION_STANDARD_SCORE_INIT
				};
			}
			else
			{
				//送信バッファ
				if (config.RubyDictation.ManualBuffer < CONFIG_RUBY_DICTATION_MANUAL_SEND_MIN || config.RubyDictation.ManualBuffer > CONFIG_RUBY_DICTATION_MANUAL_SEND_MAX)
				{
					Log.WriteLog("config情報異常。RubyDictation 音声認識(ファイル)での送信バッファ。初期値を設定。", Log.TypeNLog.Warn);
					config.RubyDictation.ManualBuffer = CONFIG_RUBY_DICTATION_MANUAL_SEND_INIT;
				}
				//送信インターバル
				if (config.RubyDictation.ManualInterval < CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_MIN || config.RubyDictation.ManualInterval > CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_MAX)
				{
					Log.WriteLog("config情報異常。RubyDictation 音声認識(ファイル)での送信インターバル。初期値を設定。", Log.TypeNLog.Warn);
					config.RubyDictation.ManualInterval = CONFIG_RUBY_DICTATION_MANUAL_INTERVAL_INIT;
				}
				//標準スコア
				if (config.RubyDictation.StandardScore < CONFIG_RUBY_DICTATION_STANDARD_SCORE_MIN || config.RubyDictation.StandardScore > CONFIG_RUBY_DICTATION_STANDARD_SCORE_MAX)
				{
					Log.WriteLog("config情報異常。RubyDictation 標準スコア。初期値を設定。", Log.TypeNLog.Warn);
					config.RubyDictation.StandardScore = CONFIG_RUBY_DICTATION_STANDARD_SCORE_INIT;
				}
			}

			// Every value outside its range has been replaced by this point, so the result is
			// always true.
			return true;
		}

		///<summary>
		///アンインストール情報．データ保存先パス更新	※ファイル音声データ取得時の保存先はレジストリに登録されているデータ保存先パスを利用する為
		///</summary>
		private void UpdateDataDirectory(string voicePath)
		{
			// Writes only when the stored path differs from voicePath. Any registry exception is
			// logged and swallowed, so a failed sync never changes ConfigResult.
			try
			{
				//データ保存先取得
				var directory = GetUninstallDataDirectory(@"FentebexRS-100_is1", RegistryView.Registry32);

				//変更の必要があれば更新処理
				if (directory != null && directory != voicePath)
				{
					if (SetUninstallDataDirectory(@"FentebexRS-100_is1", RegistryView.Registry32, voicePath))
					{
						Log.WriteLog($"データ保存先更新。{voicePath}", Log.TypeNLog.Info);
					}
					else
					{
						Log.WriteLog("データ保存先更新失敗。", Log.TypeNLog.Error);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog($"データ保存先更新失敗。{ex.Message}", Log.TypeNLog.Error);
			}
		}

		/// <summary>
		/// Returns an empty string when the hive cannot be opened, the uninstall key is absent, or
		/// the value is missing.
		/// </summary>
		private string GetUninstallDataDirectory(string appId, RegistryView registryView)
		{
			const string UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			string data = string.Empty;

			// On a 32-bit OS only the 32-bit view exists, so any requested view is forced to
			// Registry32.
			if (!Environment.Is64BitOperatingSystem)
			{
				registryView = RegistryView.Registry32;
			}

			RegistryKey regBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
			if (regBaseKey == null)
			{
				return data;
			}

			// The key is opened read-only, so reading needs no write access to HKLM.
			RegistryKey registryKey = regBaseKey.OpenSubKey($@"{UNINSTALL}\{appId}", false);
			if (registryKey != null)
			{
				data = (string)registryKey.GetValue(VALUE_UNINSTALL_VOICE_DIRECTORY, string.Empty);
				registryKey.Close();
			}
			regBaseKey.Close();

			return data;
		}

		private bool SetUninstallDataDirectory(string appId, RegistryView registryView, string value)
		{
			const string UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

			if (!Environment.Is64BitOperatingSystem)
			{
				registryView = RegistryView.Registry32;
			}

			RegistryKey regBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
			if (regBaseKey == null) return false;

			// The key is opened for writing under HKLM, which normally requires elevated rights.
			// An access exception propagates to UpdateDataDirectory's catch.
			RegistryKey registryKey = regBaseKey.OpenSubKey($@"{UNINSTALL}\{appId}", true);
			if (registryKey != null)
			{
				registryKey.SetValue(VALUE_UNINSTALL_VOICE_DIRECTORY, value);
				registryKey.Close();
			}
			regBaseKey.Close();

			return true;
		}
	}
}
