/*
 * Defines the index record kept for each recording: time, party, file, transcription and analysis
 * fields, along with the long-backed enums stored in it and the per-call analysis struct. A new
 * record starts with Id -1, empty strings, the stereo G711 method, the VoiceExist state and every
 * analysis value at -1.
 */
namespace VRRS100.Info
{
	public class InfoIndex
	{
		/// <summary>
		/// Starts at -1 from the constructor.
		/// </summary>
		public long Id;
		public long RecStartDateTime;
		public long RecStartMillisec;
		public long RecEndDateTime;
		public long RecEndMillisec;
		public long RecTime;
		public string DeviceId;
		public string DeviceName;
		public string CustomerId;
		public string CustomerName;
		public string OperatorId;
		public string OperatorName;
		public string LoginName;
		public string FullName;
		public TypePlayFlag PlayFlag;
		public TypeCallReason CallReason;
		public TypeRecordingMethod RecordingMethod;
		public TypeFileSplit FileSplit;
		public TypeRecord Record;
		public TypeServer Server;
		public string Memo;
		public string FileName;
		public long FileSize;
		public TypeTranscribeResult TranscribeResult;
		public object Lattice;
		public string Keywords1;
		public string Keywords2;
		public InfoAnalysis Analysis;
		public string Address;
		public string PartyAddress;
		public TypeCallingCalled CallingCalled;
		public string FileServerPath;

		public InfoIndex()
		{
			Id = -1;
			RecStartDateTime = 0;															//録音開始日時
			RecStartMillisec = 0;															//録音開始ミリ秒
			RecEndDateTime = 0;																//録音終了日時
			RecEndMillisec = 0;																//録音終了ミリ秒
			RecTime = 0;																	//録音時間
			DeviceId = string.Empty;														//デバイスID
			DeviceName = string.Empty;														//デバイス名
			CustomerId = string.Empty;														//顧客ID
			CustomerName = string.Empty;													//顧客名
			OperatorId = string.Empty;														//オペレータID
			OperatorName = string.Empty;													//オペレータ名
			LoginName = string.Empty;														//ログイン名
			FullName = string.Empty;														//本名
			PlayFlag = TypePlayFlag.NoPlay;													//再生済みフラグ
			CallReason = TypeCallReason.None;												//折返し理由
			RecordingMethod = TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste;					//録音方式
			FileSplit = TypeFileSplit.None;													//ファイル分割
			Record = TypeRecord.VoiceExist;													//レコード状態
			Server = TypeServer.None;														//サーバ情報
			Memo = string.Empty;															//メモ
			FileName = string.Empty;														//ファイル名
			FileSize = 0;																	//ファイルサイズ
			TranscribeResult = TypeTranscribeResult.NoTranscribe;							//テキスト化結果
			Lattice = null;																	//対話品質情報
			Keywords1 = string.Empty;														//キーワード1
			Keywords2 = string.Empty;														//キーワード2
			// Analysis is a field, so calling Init here changes the stored struct. If Analysis
			// became a property, the call would only change a copy.
			Analysis = new InfoAnalysis();
			Analysis.Init(false);															//対話品質分析結果
			Address = string.Empty;															//住所（ReDomiSurf連携で使用）
			PartyAddress = string.Empty;													//通話相手住所（ReDomiSurf連携で使用）
			CallingCalled = TypeCallingCalled.Unknown;										//発着信
			// Unlike the other text fields this starts as null, not as an empty string.
			FileServerPath = null;															//ファイルサーバのパス（変更あるため非設定にする）
		}

		//再生済みフラグ
		public enum TypePlayFlag : long
		{
			NoPlay = 0,
			Play = 1
		}

		//折返し理由
		public enum TypeCallReason : long
		{
			None = 0,
			CallReason_A = 1,
			CallReason_B = 2,
			CallReason_C = 3,
			CallReason_D = 4,
			CallReason_E = 5
		}

		//録音方式
		public enum TypeRecordingMethod : long
		{
			G711_uLaw_8K_8Bit_Mono = 0x02,
			G711_uLaw_8K_8Bit_Ste = 0x82,
			PCM_8K_16Bit_Mono = 0x03,
			PCM_8K_16Bit_Ste = 0x83,
			PCM_16K_16Bit_Mono = 0x04,
			PCM_16K_16Bit_Ste = 0x84
		}

		//ファイル分割
		public enum TypeFileSplit : long
		{
			None = 0,
			Split = 1,
			SplitEnd = 2
		}

		//レコード状態定数
		public enum TypeRecord : long
		{
			VoiceExist = 1,				//音声 有
			DataOnly = 0,				//データのみ
			DeleteObject = -1			//削除対象
		}

		//サーバ情報
		public enum TypeServer : long
		{
			None = 0
		}

		//テキスト化ステータス
		public enum TypeTranscribeResult : long
		{
			NoTranscribe = 0,
			Transcribe = 1,
			/// <summary>
			/// The two error states are negative, while the non-error states run from 0 upward.
			/// </summary>
			Transcribed = 2,
			Error = -1,
			ErrorRetry = -2
		}

		//発着信
		public enum TypeCallingCalled : long
		{
			Calling,
			Called,
			Unknown
		}

		//markAsPlayを叩く状態
		public enum TypeUpdateIndexStatus : long
		{
			NoRequest = 0,
			Request,
			Complete
		}

		public struct InfoAnalysis
		{
			public float WordConfidence;			//認識率
			public float OperatorPercentage;		//話す割合
			public float SpeakingSpeed;				//話す速度
			public float CoveringCount;				//被せ回数
			public float AizuchiCount;				//相槌回数
			public long NGWordsCount;				//禁句回数
			public long RequiredWordsCount;			//要対話回数

			/// <summary>
			/// The three rates are always -1. The four counts become 0 for stereo and -1 otherwise,
			/// so Init(false) leaves every field at -1.
			/// </summary>
			public void Init(bool stereo)
			{
				WordConfidence = -1;
				OperatorPercentage = -1;
				SpeakingSpeed = -1;
				if (stereo)
				{
					CoveringCount = 0;
					AizuchiCount = 0;
					NGWordsCount = 0;
					RequiredWordsCount = 0;
				}
				else
				{
					CoveringCount = -1;
					AizuchiCount = -1;
					NGWordsCount = -1;
					RequiredWordsCount = -1;
				}
			}
		}
		
	}
}
