/*
 * Builds coded notices from per-code settings, loaded once from an embedded JSON resource, hands
 * them to TaskIndexDBWrite's queue for storage and logs them. A static show list, shared by every
 * instance, holds the names of codes whose notices are currently showing. WriteNotification adds a
 * code to that list or drops it, following the code's Show setting. RepairNotification writes a
 * recovery notice only while its cause code is on the list, and removes the cause.
 * InitNotification rebuilds the list from notices already stored in the index database, so it
 * needs to run at startup before warnings are raised. SetSpecialNotification returns a record to
 * its caller instead of queueing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VRRS100.Json;
using VRRS100.Logic.Database;
using static VRRS100.Logic.Sys.Notification;

namespace VRRS100.Logic.Sys
{
    /// <summary>
    /// The settings table and the show list are static, so every Notification reads and changes the
    /// same state, including the one each RingBuffer creates.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// 통지 리소스 파일명
        /// </summary>
        private const string NOTIFICATION_FILE = "VRRS100.Json.notification.json";

        /// <summary>
        /// 코드 별 통지 데이터
        /// </summary>
        private static Dictionary<string, NotificationParam> _notificationParam = null;

        /// <summary>
        /// 통지 표시 리스트
        /// </summary>
        private static List<string> _showList = new List<string>();
         /// <summary>
        /// 통지 정보 구조체정의
        /// </summary>
        public struct NotificationInfo
        {
            /// <summary>
            /// ID
            /// </summary>
            public long Id;

            /// <summary>
            /// 등록 일시
            /// </summary>
            public long Time;

            /// <summary>
            /// 통지 종류
            /// </summary>
            public TypeNotificationType Type;

            /// <summary>
            /// 통지 코드
            /// </summary>
            public TypeNotificationCode Code;

            /// <summary>
            /// 통지 사유 데이터
            /// </summary>
            public string Data;

            /// <summary>
            /// 경고 표시 구분
            /// </summary>
            public TypeNotificationShow Show;

            /// <summary>
            /// 신규 등록 구분
            /// </summary>
            public bool Insert;
        }
        /// <summary>
        /// 생성자
        /// </summary>
        public Notification()
        {
            // 통지 리소스 파일 읽기
            if (_notificationParam == null)
            {
                // Only the first instance loads the resource; later constructors find the table
                // already filled and skip this block.
                Function Func = new Function();

                string data = Func.LoadResourceFile(NOTIFICATION_FILE, Encoding.UTF8);
                // The dictionary is filled by ref, and its keys must be the enum member names,
                // because every lookup below uses code.ToString().
                Func.JsonConvertDeserialize(data, ref _notificationParam);
            }
        }

        /// <summary>
        /// 통지 초기화
        /// </summary>
        /// <param name="dbPassword">DB비밀번호</param>
		public void InitNotification(string dbPassword)
        {
            // Opens the notification index database with the caller's password. Only when that
            // succeeds are stored notices reloaded into TaskIndexDBWrite.Notification.
            SQLiteDB index = new SQLiteDB();
            try
            {
                if (index.ConnectionOpen("index_caltevex.db", dbPassword) == SQLiteDB.TypeSqliteErrorCode.Success)
				{
                    TaskIndexDBWrite.ReloadNotification(index);
                }
                // The connection is closed whether or not it opened, and the stored list below is
                // read either way.
                index.ConnectionClose();

                List<JsonWebAPINotificationData> notificationData = TaskIndexDBWrite.Notification;

                // Walks the stored notices from the last entry to the first, replaying each code
                // against the show list.
                for (int id = notificationData.Count - 1; id >= 0; id--)
                {
                    TypeNotificationCode code = (TypeNotificationCode)notificationData[id].Code;
                    // Each recovery code is numbered one above the code it clears, so subtracting
                    // 1 gives the cause: MainStartWVP 0x10000003 yields MainStopErrorWVP
                    // 0x10000002, and WebSocketConnect 0x50000001 yields WebSocketDisconnect
                    // 0x50000000. A new recovery code must keep that spacing and be listed in
                    // these cases. Otherwise it falls to the default branch and is added to the
                    // show list itself.
                    switch (code)
                    {
                        // 원인 복구 통지 코드 삭제
                        case TypeNotificationCode.MainStartWVP:
                        case TypeNotificationCode.MainStartVC:
                        case TypeNotificationCode.RecordingCapacityClear:
                        case TypeNotificationCode.TranscribeConnectShareDrive:
                        case TypeNotificationCode.TranscribeShareDriveCapacityClear:
                        case TypeNotificationCode.TranscribeConnectEngine:
                        case TypeNotificationCode.TranscribeSuccessLocalDrive:
                        case TypeNotificationCode.TranscribeLocalDriveCapacityClear:
                        case TypeNotificationCode.WebSocketConnect:
                        case TypeNotificationCode.MainStartDL:
                        case TypeNotificationCode.DLModulePBXConnect:
                        case TypeNotificationCode.DLModuleCloudStorageConnect:
                            // 원인 코드 생성
                            TypeNotificationCode trigger = (TypeNotificationCode)((uint)code - 1);
                            // 표시 리스트 삭제
                            _showList.Remove(trigger.ToString());
                            break;

                        // 기타 통지 코드
                        default:
                            // Every other stored code is added once, so duplicates in the database
                            // leave a single entry. This branch does not consult the per-code Show
                            // setting, unlike WriteNotification.
                            if (!IsExistShowList(_showList, code))
                            {
                                // 표시 리스트 추가
                                _showList.Add(code.ToString());
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a database or conversion error, is logged, and the show
                // list keeps whatever was built before it.
                Log.WriteLog(string.Format("通知リスト初期化失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
        }

        /// <summary>
        /// 통지 기입
        /// </summary>
        /// <param name="code">통지 코드</param>
		public void WriteNotification(TypeNotificationCode code, string msg = null)
        {
            try
            {
                NotificationInfo info = new NotificationInfo();
                info.Insert = true;
                // Time is the local clock as a 14-digit yyyyMMddHHmmss number, so comparing two
                // values orders them to the second.
                info.Time = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                info.Code = code;

                // Indexing the dictionary throws when the code has no entry in the resource; the
                // catch below logs that, and no notice is queued.
                NotificationParam param = _notificationParam[code.ToString()];
                if (param != null)
                {
                    // 서버 종료 처리에서는 통지 저장하지 않음
                    if (VR_RS100._shutdown &&
                        param.Type != (int)TypeNotificationType.Infomation)
                    {
                        // While the server is shutting down, any code whose type is not Infomation
                        // returns here without being queued or logged.
                        return;
                    }

                    // A OneTime code is skipped while its name is already on the show list, so a
                    // repeated warning is written once until a repair or a Hide notice removes it.
                    // Codes without OneTime are written every time.
                    if (!param.OneTime ||
                        !IsExistShowList(_showList, code))
                    {
                        if (msg == null)
                        {
                            msg = string.Empty;
                        }

                        // Data is the resource message, then the caller's text if there is any,
                        // then a line break and the code as eight upper-case hex digits in
                        // full-width parentheses. For RecordingCapacityError with message M and
                        // text T, it reads "M T" followed by "（0x2000000A）". With an empty
                        // resource message, the caller's text stands alone before the code.
                        if (param.Message != string.Empty)
                        {
                            if (msg != string.Empty)
                            {
                                info.Data = string.Format("{0} {1}\n（0x{2,0:X8}）", param.Message, msg, (uint)code);
                            }
                            else
                            {
                                info.Data = string.Format("{0}\n（0x{1,0:X8}）", param.Message, (uint)code);
                            }
                        }
                        else
                        {
                            info.Data = string.Format("{0}\n（0x{1,0:X8}）", msg, (uint)code);
                        }

                        info.Type = (TypeNotificationType)param.Type;

                        // Show codes go onto the show list, so later OneTime checks and
                        // RepairNotification can find them. Hide codes are taken off, so writing a
                        // Hide code also clears an earlier Show entry of the same code.
                        if (param.Show)
                        {
                            info.Show = TypeNotificationShow.Show;

                            if (!IsExistShowList(_showList, code))
                            {
                                // 표시 리스트에 추가
                                _showList.Add(code.ToString());
                            }
                        }
                        else
                        {
                            info.Show = TypeNotificationShow.Hide;

                            // 표시 리스트 삭제
                            _showList.Remove(code.ToString());
                        }

                        // The record is only handed to TaskIndexDBWrite's queue; nothing in this
                        // method touches the database.
                        TaskIndexDBWrite.EnqueueNotification(info);

                        // Line breaks are stripped so each notice stays on one log line.
                        Log.WriteLog(string.Format("通知。{0}", info.Data.Replace("\r", "").Replace("\n", "")), Log.TypeNLog.Info);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("通知情報作成失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
        }


        /// <summary>
        /// 복구 통지 기입
        /// </summary>
        /// <param name="repairCode">복구 통지 코드</param>
        /// <param name="code">원인 코드</param>
		public void RepairNotification(TypeNotificationCode repairCode, TypeNotificationCode code)
        {
            try
            {
                // 원인 통지 발생 이력체크
                if (!IsExistShowList(_showList, code))
                {
                    // A recovery notice is written only while its cause is on the show list, and
                    // the cause is removed next. So a repair with no matching warning, or a second
                    // repair for the same warning, returns here without output.
                    return;
                }

                // 표시 리스트 삭제
                _showList.Remove(code.ToString());

                // Unlike WriteNotification, this path ignores the shutdown flag and OneTime, never
                // adds repairCode to the show list and takes no caller text, so Data is the
                // resource message plus the hex code.
                NotificationInfo info = new NotificationInfo();
                info.Insert = true;
                info.Time = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                info.Code = repairCode;

                // The cause has already been removed when this lookup runs, so if the lookup
                // throws, the cause is off the list and no recovery notice is queued.
                NotificationParam param = _notificationParam[repairCode.ToString()];
                if (param != null)
                {
                    info.Data = string.Format("{0}\n（0x{1,0:X8}）", param.Message, (uint)repairCode);
                    info.Type = (TypeNotificationType)param.Type;

                    if (param.Show)
                    {
                        info.Show = TypeNotificationShow.Show;
                    }
                    else
                    {
                        info.Show = TypeNotificationShow.Hide;
                    }

                    TaskIndexDBWrite.EnqueueNotification(info);

                    Log.WriteLog(string.Format("復旧通知。{0}", info.Data.Replace("\r", "").Replace("\n", "")), Log.TypeNLog.Info);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("通知情報作成失敗。復旧情報。{0}", e.Message), Log.TypeNLog.Error);
            }
        }


        /// <summary>
        /// 통지 불가 정보 작성
        /// </summary>
		public JsonWebAPINotificationData SetSpecialNotification(TypeNotificationCode code)
        {
            // Builds a record for the caller to use directly rather than queueing one. It carries
            // Id 0 and the bare resource message, without the hex code suffix.
            JsonWebAPINotificationData notificationData = null;

            try
            {
                notificationData = new JsonWebAPINotificationData();

                NotificationParam param = _notificationParam[code.ToString()];
                notificationData.Id = 0;
                notificationData.Type = param.Type;
                notificationData.Time = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                notificationData.Code = (uint)code;
                notificationData.Data = param.Message;
            }
            catch (Exception e)
            {
                // On a failed lookup, the error is logged and the object created above is still
                // returned, with every field left at its default.
                Log.WriteLog(string.Format("通知情報作成失敗。通知不可情報。{0}", e.Message), Log.TypeNLog.Error);
            }

            return notificationData;
        }

        /// <summary>
        /// 통지 표시 리스트 존재 체크
        /// </summary>
        /// <param name="list">리스트</param>
        /// <param name="code">통지 코드</param>
        /// <returns>표시 리스트 존재 여부</returns>
        public bool IsExistShowList(List<string> list, TypeNotificationCode code)
        {
            // A null list counts as not containing the code.
            if (list == null)
            {
                return false;
            }

            // Names are matched exactly, since List.IndexOf uses default string equality on the
            // enum member names.
            if (list.IndexOf(code.ToString()) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 通知表示リストから指定された情報を削除
        /// </summary>
        /// <param name="code">通知情報</param>
        public void ClearExistShowList(TypeNotificationCode code)
        {
            // Removes one occurrence if present; removing a name that is not listed has no effect.
            _showList.Remove(code.ToString());
        }

        /// <summary>
        /// 통지 내용 종별
        /// </summary>
        public enum TypeNotificationType : short
        {
            /// <summary>
            /// 정보 통지
            /// </summary>
            Infomation = 0x0000,

            /// <summary>
            /// 경고 통지
            /// </summary>
            Warning = 0x0001,

            /// <summary>
            /// 주의 통지
            /// </summary>
            Caution = 0x0002
        }

        /// <summary>
        /// 경고 표시 구분
        /// </summary>
        public enum TypeNotificationShow : short
        {
            /// <summary>
            /// 非表示
            /// </summary>
            Hide = 0x0000,

            /// <summary>
            /// 表示
            /// </summary>
            Show = 0x0001
        }
        /// <summary>
        /// 통지 코드
        /// </summary>
        public enum TypeNotificationCode : uint
        {
            /// <summary>
            /// 메인 기동
            /// </summary>
            MainServiceStart = 0x10000000,

            /// <summary>
            /// 메인 정지
            /// </summary>
            MainServiceStop = 0x10000001,

            /// <summary>
            /// 메인 WVP 정지 이상
            /// </summary>
            MainStopErrorWVP = 0x10000002,

            /// <summary>
            /// 메인 WVP 가동
            /// </summary>
            MainStartWVP = 0x10000003,

            /// <summary>
            /// 메인 VC 정지 이상
            /// </summary>
            MainStopErrorVC = 0x10000004,

            /// <summary>
            /// 메인 VC 기동
            /// </summary>
            MainStartVC = 0x10000005,

            /// <summary>
            /// 메인 데이터 고치기
            /// </summary>
            MainDataInit = 0x10000006,

            /// <summary>
            /// 메인 데이터 고치기 이상
            /// </summary>
            MainDataInitError = 0x10000007,

            /// <summary>
            /// 메인 タスク 정지 이상
            /// </summary>
            MainTaskError = 0x10000008,
            /// <summary>
            /// 메인 임시 파일 삭제 실패
            /// </summary>
            MainTempClearFailed = 0x1000000B,

            /// <summary>
            /// 메인 파일서버 이벤트 취득 실패
            /// </summary>
			MainFileServerEventFailed = 0x1000000C,

            /// <summary>
            /// 메인 DL 정지 이상
            /// </summary>
			MainStopErrorDL = 0x1000000D,

            /// <summary>
            /// 메인 DL 기동
            /// </summary>
			MainStartDL = 0x1000000E,

            /// <summary>
            /// 녹음 녹음 정지 시간 초과
            /// </summary>
            RecordingRecStopTime = 0x20000008,

            /// <summary>
            /// 녹음 용량 초과
            /// </summary>
            RecordingCapacityError = 0x2000000A,

            /// <summary>
            /// 녹음 용량 초과 해소
            /// </summary>
            RecordingCapacityClear = 0x2000000B,

            /// <summary>
            /// 녹음：취득 실패
            /// </summary>
            RecordingFailed = 0x2000000C,

            /// <summary>
            /// 녹음 인덱스 파일 이상
            /// </summary>
            RecordingIndexError = 0x2000000D,

            /// <summary>
            /// 녹취 공유 드라이브 연결 끊김
            /// </summary>
            TranscribeDisconnectShareDrive = 0x30000000,

            /// <summary>
            /// 녹취 공유 드라이브 연결
            /// </summary>
            TranscribeConnectShareDrive = 0x30000001,

            /// <summary>
            /// 녹취 공유 드라이브 용량 부족. 로컬 드라이브 기입
            /// </summary>
            TranscribeShareDriveCapacityFailed = 0x30000002,

            /// <summary>
            /// 녹취 공유 드라이브 용량 부족 해소
            /// </summary>
            TranscribeShareDriveCapacityClear = 0x30000003,

            /// <summary>
            /// 녹취 음성 인식 엔진 연결 끊김
            /// </summary>
            TranscribeDisconnectEngine = 0x30000004,

            /// <summary>
            /// 녹취 음성 인식 엔진 연결
            /// </summary>
            TranscribeConnectEngine = 0x30000005,

            /// <summary>
            /// 녹취 파일 송신 실패
            /// </summary>
            TranscribeFailed = 0x30000006,

            /// <summary>
            /// 녹취 설정 시작
            /// </summary>
            TranscribeSettingStart = 0x30000007,

            /// <summary>
            /// 녹취 설정 완료
            /// </summary>
            TranscribeSettingComplete = 0x30000008,

            /// <summary>
            /// 녹취 설정 실패
            /// </summary>
            TranscribeSettingFailed = 0x30000009,

            /// <summary>
            /// 녹취 로컬 드라이브 용량 부족
            /// </summary>
            TranscribeFailedLocalDrive = 0x3000000A,

            /// <summary>
            /// 녹취 로컬 드라이브 용량 부족 해소
            /// </summary>
            TranscribeSuccessLocalDrive = 0x3000000B,

            /// <summary>
            /// 복로컬 드라이브 용량 부족
            /// </summary>
            TranscribeLocalDriveCapacityFailed = 0x3000000C,

            /// <summary>
            /// 녹취 로컬 드라이브 용량 부족 해소
            /// </summary>
            TranscribeLocalDriveCapacityClear = 0x3000000D,

            /// <summary>
            /// DB인덱스 기입 실패
            /// </summary>
            DatabaseIndexInsertError = 0x40000000,

            /// <summary>
            /// DB파일 숫자 조회 실패
            /// </summary>
            DatabaseCheckFileCountError = 0x40000002,

            /// <summary>
            /// DB보존 기간 조회 실패
            /// </summary>
            DatabaseCheckFileSavePeriodError = 0x40000003,

            /// <summary>
            /// DB용량 조회 실패
            /// </summary>
            DatabaseCheckCapacityError = 0x40000004,

            /// <summary>
            /// DB디스크 용량 조회 실패
            /// </summary>
            DatabaseDiskFreeSpaceError = 0x40000005,

            /// <summary>
            /// DB삭제 이상
            /// </summary>
            DatabaseDeleteError = 0x40000006,

            /// <summary>
            /// DB용량 부족으로 녹음 파일 삭제
            /// </summary>
            DatabaseInsufficientStorageDelete = 0x40000008,

            /// <summary>
            /// DB용량 부족
            /// </summary>
            DatabaseInsufficientStorage = 0x40000009,

            /// <summary>
            /// WebSocket통신을 끊어버리다
            /// </summary>
            WebSocketDisconnect = 0x50000000,

            /// <summary>
            /// WebSocket통신연결
            /// </summary>
            WebSocketConnect = 0x50000001,

            /// <summary>
            /// DL기능의 PBX통신을 끊음
            /// </summary>
			DLModulePBXDisconnect = 0x60000000,

            /// <summary>
            /// DL기능의 PBX통신연결
            /// </summary>
			DLModulePBXConnect = 0x60000001,

            /// <summary>
            /// DL기능의 클라우드 서비스의 네트워크 통신을 끊어
            /// </summary>
			DLModuleCloudStorageDisconnect = 0x60000002,

            /// <summary>
            /// DL기능의 클라우드 서비스의 네트워크 통신 연결
            /// </summary>
			DLModuleCloudStorageConnect = 0x60000003,

            /// <summary>
            /// DL기능의 파일 다운로드 실패
            /// </summary>
			DLModuleFileDownloadFailed = 0x60000004,

            /// <summary>
            /// DL기능의 정지 타임아웃 발생
            /// </summary>
			DLModuleStopError = 0x60000005,

            /// <summary>
            /// DL기능의 Task 강제 정지
            /// </summary>
			DLModuleStopTask = 0x60000006,

            /// <summary>
            /// DB인덱스 정보 기로 실패
            /// </summary>
            DLModuleDatabaseError = 0x60000007,

            /// <summary>
            /// 특별 불통지 업무 이상
            /// </summary>
            SpecialDatabaseError = 0xF0000000,
        }
    }

}
