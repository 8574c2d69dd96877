/*
 * Exposes the server's stored settings as typed properties and moves them between an embedded
 * defaults resource, a UTF-8 JSON file and the SQLite database. The constructor fills
 * _rs100Settings from the embedded defaults. GetJsonFile then replaces it from a file, and
 * SetJsonFile writes it back out. The getters read that one shared object, turning stored long
 * codes into bools or enums. The aggregate Get/Set/Check methods run the system, security and
 * speech-recognition sections in that fixed order and stop at the first one that fails.
 */
using System;
using System.Text;
using System.IO;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Database;
using VRRS100.Logic.Transcribe;
using VRRS100.Json;

namespace VRRS100.Info
{
  public partial class InfoSetting
  {
    /// <summary>ストレージ容量</summary>
    public long StorageCapacity { get { return _rs100Settings.SystemSettings.System.CaltevexStorageCapacity; } }

    /// <summary>ファイル保存期間使用状態(使用=true、未使用=false)</summary>
    public bool FileSavePeriodUsage
    {
      get
      {
        // Only an exact match with Used gives true, so any other stored code, including one
        // outside the enum, reads as unused.
        if (_rs100Settings.SystemSettings.System.FileSavePeriod.Usage == (long)TypeFileSavePeriodUsage.Used) { return true; }
        return false;
      }
    }

    /// <summary>ファイル保存期間の期間(日単位)</summary>
    public short FileSavePeriod_Period { get { return (short)_rs100Settings.SystemSettings.System.FileSavePeriod.Period; } }


    /// <summary>通信ログ有効無効(使用=true、未使用=false)</summary>
    public bool CommunicationLog
    {
      get
      {
        // As with the other flags, every value except Used is treated as off, which means a
        // corrupted setting turns communication logging off rather than on.
        if (_rs100Settings.SystemSettings.System.CommunicationLog == (long)TypeCommunicationLog.Used) { return true; }
        return false;
      }
    }

    /// <summary>録音監視 録音停止時間</summary>
    public short RecStopTime { get { return (short)_rs100Settings.SystemSettings.System.RecWatch.RecStopTime; } }

    /// <summary>外部連携使用状態(使用=true、未使用=false)</summary>
    public bool ExternalCooperationUsage
    {
      get
      {
        // Reads from the network section rather than the system section; any code other than Used
        // disables external cooperation.
        if (_rs100Settings.SystemSettings.Network.ExternalCooperation.Usage == (long)TypeExternalCooperationUsage.Used) { return true; }
        return false;
      }
    }

    /// <summary>外部連携-ApiKeyプライマリー</summary>
    public string ApiKeyPrimary { get { return _rs100Settings.SystemSettings.Network.ExternalCooperation.ApiKey.Primary; } }
    /// <summary>外部連携-ApiKeyセカンダリー</summary>
    public string ApiKeySecondary { get { return _rs100Settings.SystemSettings.Network.ExternalCooperation.ApiKey.Secondary; } }

    /// <summary>RS-100内線番号/発加入者番号</summary>
    public string ExtensionNumber { get { return _rs100Settings.SystemSettings.Network.ExtensionNumber; } }

    /// <summary>RS-100上で登録された装置名</summary>
    public string ExtensionName { get { return _rs100Settings.SystemSettings.Network.ExtensionName; } }

    /// <summary>NTT協調機能使用</summary>
    public TypeCALTEVEXCooperation CALTEVEXCooperationUsage { get { return (TypeCALTEVEXCooperation)_rs100Settings.SystemSettings.Network.NTTcooperation.Usage; } }

    /// <summary>音声認識モード 漢数字/算用数字の自動変換</summary>
    public TranscribeProc.TypeArabicNumeralConversion ArabicNumeralConversion { get { return (TranscribeProc.TypeArabicNumeralConversion)_rs100Settings.SystemSettings.SpeechRecognition.SpeechRecognitionMode.ArabicNumeralConversion; } }

    /// <summary>音声認識モード 算用数字 マスク使用(使用=true、未使用=false)</summary>
    public bool ArabicNumeralMasking
    {
      get
      {
        if (_rs100Settings.SystemSettings.SpeechRecognition.SpeechRecognitionMode.ArabicNumeralMasking == (long)TypeArabicNumeralMasking.Used) { return true; }
        return false;
      }
    }

    /// <summary>音声認識モード 人名カタカナ変換(実施する=true、実施しない=false)</summary>
    public bool PersonalNameKatakanaConversion
    {
      get
      {
        // Tests against Conduct rather than Used, because the speech-recognition options use a
        // separate conduct/not-conduct pair of codes.
        if (_rs100Settings.SystemSettings.SpeechRecognition.SpeechRecognitionMode.PersonalNameKatakanaConversion == (long)TypeKatakanaConversion.Conduct) { return true; }
        return false;
      }
    }

    /// <summary>テキスト表示でフィラーを削除する(実施する=true、実施しない=false)</summary>
    public bool TextDisplayRemoveFiller
    {
      get
      {
        if (_rs100Settings.SystemSettings.SpeechRecognition.TextDisplay.RemoveFiller == (long)TypeRemoveFiller.Conduct) { return true; }
        return false;
      }
    }

    /// <summary>テキスト表示で句読点を付ける(実施する=true、実施しない=false)</summary>
    public bool TextDisplayAddPunctuation
    {
      get
      {
        if (_rs100Settings.SystemSettings.SpeechRecognition.TextDisplay.AddPunctuation == (long)TypeAddPunctuation.Conduct) { return true; }
        return false;
      }
    }

    /// <summary>
    /// The stored long is cast straight to the enum without a range check, so an unlisted value
    /// comes through as an enum value that matches no named member.
    /// </summary>
    public TranscribeProc.TypeTextSaveQuotationMarks TextSaveQuotationMarks { get { return (TranscribeProc.TypeTextSaveQuotationMarks)_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.QuotationMarks; } }
    public TranscribeProc.TypeTextSaveFormat TextSaveFormat { get { return (TranscribeProc.TypeTextSaveFormat)_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.Format; } }

    /// <summary>テキスト保存でフィラーを削除する(実施する=true、実施しない=false)</summary>
    public bool TextSaveRemoveFiller
    {
      get
      {
        if (_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.RemoveFiller == (long)TypeRemoveFiller.Conduct) { return true; }
        return false;
      }
    }

    /// <summary>テキスト保存で句読点を付ける(実施する=true、実施しない=false)</summary>
    public bool TextSaveAddPunctuation
    {
      get
      {
        if (_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AddPunctuation == (long)TypeAddPunctuation.Conduct) { return true; }
        return false;
      }
    }

    /// <summary>自動テキスト保存の方式(未使用、ローカル、ネットワーク)</summary>
    public TypeAutomaticTextSaving AutomaticTextSavingMethod
    {
      get
      {
        // Usage is checked first, so when saving is unused the result is Off whatever Select
        // holds.
        if (_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Usage == (long)TypeAutomaticTextSavingUsage.Off)
        {
          return TypeAutomaticTextSaving.Off;
        }
        else if (_rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Select == (long)TypeAutomaticTextSavingSelect.Network)
        {
          return TypeAutomaticTextSaving.Network;
        }
        // Local is the fallback for every Select value that is not Network, not only the one
        // explicitly meant for local saving.
        return TypeAutomaticTextSaving.Local;
      }
    }

    /// <summary>自動テキスト保存 ローカル共有フォルダ</summary>
    public string AutomaticTextSavingLocalPath { get { return _rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Local.Path; } }
    /// <summary>自動テキスト保存 ネットワークパス</summary>
    public string AutomaticTextSavingNetworkPath { get { return _rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.Path; } }
    /// <summary>自動テキスト保存 ユーザー名</summary>
    public string AutomaticTextSavingNetworkUserName { get { return _rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.UserName; } }
    /// <summary>自動テキスト保存 パスワード</summary>
    public string AutomaticTextSavingNetworkPassword { get { return _rs100Settings.SystemSettings.SpeechRecognition.TextSaving.AutomaticTextSaving.Network.Password; } }

    /// <summary>ログイン設定  CTIと連携する(使用=true、未使用=false)</summary>
    public bool IsLoginSettingMethodCti
    {
      get
      {
        // True only for the Cti login method; every other stored method code gives false.
        if (_rs100Settings.SecuritySettings.LoginSetting.Method == (long)TypeLoginSettingMethod.CTI) { return true; }
        return false;
      }
    }

    /// <summary>追加辞書設定</summary>
    public SettingAdditionalDictionary AdditionalDictionary { get { return _rs100Settings.SpeechRecognitionSettings.AdditionalDictionary; } }
    /// <summary>追加辞書設定  辞書ファイルが存在してるか(存在してる=true、存在してない=false)</summary>
    public bool AdditionalDictionaryExist
    {
      get
      {
        // The conditions short-circuit, so the first non-empty entry ends the test and the getter
        // returns true. Only when all five dictionary entries are empty does it report that no
        // dictionary exists.
        if ((_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.FirstName.Length == 0) &&
            (_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.LastName.Length == 0) &&
            (_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.PlaceName.Length == 0) &&
            (_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.ProductName.Length == 0) &&
            (_rs100Settings.SpeechRecognitionSettings.AdditionalDictionary.CorporateName.Length == 0))
        { return false; }
        return true;
      }
    }


    /// <summary>
    /// Column captions for the security user list, in a fixed order. The trailing numbers give each
    /// entry's zero-based position. Entries 14–26 carry no number, but the count still runs through
    /// them, so 27 and 28 close an array of 29 captions, and the order must be kept wherever
    /// positions are used.
    /// </summary>
    private readonly string[] HEADRE_SECURITY_USER = {
          "ユーザーID",                         //00
          "ユーザー名",                         //01
          "パスワード形式",                     //02
          "パスワード",                         //03
          "保護",                               //04
          "ユーザー有効期限",                   //05
          "ユーザー有効期間開始日",                 //06
          "ユーザー有効期間終了日",                 //07
          "パスワード有効期限",                         //08
          "保存制御",                           //09
          "オペレータ制限機能",                       //10
          "検索・再生",                            //11
          "テキスト編集",                          //12
          "再生フラグ",                            //13
          "メモ",
          "コールリズン",
          "お客様情報",
          "WAVコピー",
          "ファイル削除",
          "テキスト化",
          "システム設定",
          "セキュリティ設定",
          "音声認識辞書設定",
          "登録値／ログ",
          "データ保存／テキスト保存",
          "解析",
          "アラーム解除",
          "次回ログイン時にパスワードの変更が必要",          //27
          "ユーザーによるパスワードの変更を許可する"       //28
      };


    /// <summary>コンストラクタ</summary>
    public InfoSetting()
    {
      // Runs when the object is created, so the getters have settings to read before any file or
      // database load.
      Function commonFunc = new Function();
      // The defaults come from a resource built into the assembly, not from disk, so they are
      // there even when no settings file exists.
      string strJson = commonFunc.LoadResourceFile(RESOURCE_FILE_SETTINGS, Encoding.UTF8);
      commonFunc.JsonConvertDeserialize<SettingVRRS100>(strJson, ref _rs100Settings);
    }
    #region メソッド

    /// <summary>
    /// 登録値取得
    /// </summary>
    /// <returns></returns>
    public TypeSettingErrorCode GetJsonFile(string path)
    {
      TypeSettingErrorCode resultCode = TypeSettingErrorCode.Success;

      // パス異常
      if(path == null || path.Length == 0)
      {
        //Error Log
        Log.WriteLog("登録値取得失敗。パス異常。", Log.TypeNLog.Error);
        // A null or empty path reports ErrorFileNone, the same code as a missing file, so callers
        // cannot tell the two cases apart.
        return TypeSettingErrorCode.ErrorFileNone;
      }

      try
      {
        string strJson;
        Function commonFunc = new Function();

        // The existence check comes before opening the file, so a missing file is logged and
        // returned as ErrorFileNone instead of raising FileNotFoundException.
        if (commonFunc.FileExists(path) == true)
        {
          // The using block closes the reader before deserializing begins, so the file is never
          // held open while the settings are parsed.
          using(System.IO.StreamReader sReader = new System.IO.StreamReader(path, Encoding.UTF8))
          {
            strJson = sReader.ReadToEnd();
          }

          // Deserializes by ref straight into the shared _rs100Settings. A false result is
          // reported as ErrorDataError; this method does not restore the previous settings
          // afterwards.
          bool ans = commonFunc.JsonConvertDeserialize<SettingVRRS100>(strJson, ref _rs100Settings);

          // データ異常
          if(ans == false)
          {
            //Error Log
            Log.WriteLog("登録値取得失敗。データ異常。", Log.TypeNLog.Error);
            resultCode = TypeSettingErrorCode.ErrorDataError;
          }
        }
        else
        {
          //Error Log
          Log.WriteLog("登録値取得失敗。ファイルなし。", Log.TypeNLog.Error);
          resultCode = TypeSettingErrorCode.ErrorFileNone;
        }
      }
      catch (Exception e)
      {
        //Error Log
        Log.WriteLog(string.Format("登録値取得失敗。{0}", e.Message), Log.TypeNLog.Error);
        // Read and parse exceptions are caught here and turned into a return code, so callers
        // never see an exception from this method.
        resultCode = TypeSettingErrorCode.ErrorGetException;
      }

      return resultCode;
    }

    /// <summary>
    /// 登録値更新
    /// </summary>
    /// <returns></returns>
    public TypeSettingErrorCode SetJsonFile(string path)
    {
      TypeSettingErrorCode resultCode = TypeSettingErrorCode.Success;

      // パス異常
      if (path == null || path.Length == 0)
      {
        //Error Log
        Log.WriteLog("登録値更新失敗。パス異常。", Log.TypeNLog.Error);
        return TypeSettingErrorCode.ErrorFileNone;
      }

      try
      {
        Function commonFunc = new Function();

        // Creates any missing parent folders first so that the writer can create the file. A bare
        // file name has an empty directory part, which makes CreateDirectory throw, and that ends
        // up as ErrorGetException.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The current in-memory settings are serialized, with the second argument set to true.
        string strJson = commonFunc.JsonConvertSerialize(_rs100Settings, true);

        // Passing append = false truncates an existing file, so the file always holds exactly one
        // JSON document.
        using (StreamWriter sWriter = new StreamWriter(path, false, Encoding.UTF8))
        {
          sWriter.Write(strJson);
          sWriter.Flush();
        }
      }
      catch (Exception e)
      {
        //Error Log
        Log.WriteLog(string.Format("登録値更新失敗。{0}", e.Message), Log.TypeNLog.Error);
        // Write failures report ErrorGetException, the same code that a failed read reports.
        resultCode = TypeSettingErrorCode.ErrorGetException;
      }

      return resultCode;
    }

    #region テーブルデータ取得 メソッド

    /// <summary>
    /// すべての設定を取得する
    /// </summary>
    /// <param name="sqlite"></param>
    /// <returns></returns>
    public SQLiteDB.TypeSqliteErrorCode GetAllSettings(SQLiteDB sqlite)
    {
      // The code starts as Success so that the first section is always read. Each later section is
      // read only while every earlier one succeeded, and the first failing code is the one
      // returned.
      SQLiteDB.TypeSqliteErrorCode resultCode = SQLiteDB.TypeSqliteErrorCode.Success;

      // システム設定の取得
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.GetSystemSettings(sqlite);

      // セキュリティ設定の取得
      if(resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.GetSecuritySettings(sqlite);

      // 音声認識格納の設定の取得
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.GetSpeechRecognitionSettings(sqlite);


      // When one section fails, the sections after it are never read. For example, if the security
      // read fails, the speech-recognition settings are not loaded.
      return resultCode;
    }

    #endregion テーブルデータ取得 メソッド


    #region テーブルデータ更新 メソッド

    /// <summary>
    /// すべての設定を登録する
    /// </summary>
    /// <param name="sqlite"></param>
    /// <returns></returns>
    public SQLiteDB.TypeSqliteErrorCode SetAllSettings(SQLiteDB sqlite, bool import)
    {
      SQLiteDB.TypeSqliteErrorCode resultCode = SQLiteDB.TypeSqliteErrorCode.Success;

      // システム設定の登録
      resultCode = this.SetSystemSettings(sqlite, _rs100Settings.SystemSettings);

      // セキュリティ設定の登録
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.SetSecuritySettings(sqlite, _rs100Settings.SecuritySettings);

      // 音声認識格納の設定の登録
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.SetSpeechRecognitionSettings(sqlite, _rs100Settings.SpeechRecognitionSettings, import);

      // If a later section fails, the sections before it may already have been written, because no
      // rollback is done here.
      return resultCode;
    }

    /// <summary>
    /// Writes the settings object passed in rather than _rs100Settings. This lets imported data be
    /// stored without first replacing the in-memory settings, using the same order and
    /// stop-on-first-failure rule as the other overload.
    /// </summary>
    public SQLiteDB.TypeSqliteErrorCode SetAllSettings(SQLiteDB sqlite, SettingVRRS100 settings, bool import)
    {
      SQLiteDB.TypeSqliteErrorCode resultCode = SQLiteDB.TypeSqliteErrorCode.Success;

      // システム設定の登録
      resultCode = this.SetSystemSettings(sqlite, settings.SystemSettings);

      // セキュリティ設定の登録
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.SetSecuritySettings(sqlite, settings.SecuritySettings);

      // 音声認識格納の設定の登録
      if (resultCode == SQLiteDB.TypeSqliteErrorCode.Success)
        resultCode = this.SetSpeechRecognitionSettings(sqlite, settings.SpeechRecognitionSettings, import);

      return resultCode;
    }

    #endregion テーブルデータ更新 メソッド

    #region 設定登録データチェック

    /// <summary>
    /// すべての設定データチェック
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    public string CheckAllSettings(SettingVRRS100 settings)
    {
      string msg = null;

      // データなしの場合はエラー
      if(settings == null)
      {
        // A null argument sets the message here, so the null checks below skip every section check
        // and the code never dereferences settings.
        msg = CHECK_SETTING_DATA_ERROR;
      }

      // システム設定のチェック
      if(msg == null)
        msg = this.CheckSystemSettings(settings.SystemSettings);

      // セキュリティ設定のチェック
      if (msg == null)
        msg = this.CheckSecuritySettings(settings.SecuritySettings);

      // 音声認識格納の設定のチェック
      if (msg == null)
        msg = this.CheckSpeechRecognitionSettings(settings.SpeechRecognitionSettings);


      // A null result means every section passed. Otherwise the message from the first failing
      // section is returned, and the later sections are not checked.
      return msg;
    }

    #endregion 設定登録データチェック メソッド
    #endregion メソッド
  }
}
