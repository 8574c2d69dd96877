/*
 * Collects finished call recordings (.wav) from the temp\download folder under the configured
 * voice path, turns each file name into an index record, and copies new recordings into the Voice
 * folder before queueing them for index-database writing and transcription. A host calls
 * InitDLProcess, which opens the shared memory map, then StartFileServer and CreateFileWatcher,
 * then TaskFileServer on every tick with the tick length in milliseconds. TaskFileServer starts
 * FileServerMain on a background task when the watcher has seen a new file or a minute has passed.
 * It also warns when recordings stop arriving, restarts the download process when its run counter
 * stops moving, and forwards notification codes that process leaves in the memory map.
 * FinishDLProcess and Dispose shut the download process and the watcher down.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using VRRS100.Info;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Transcribe;

namespace VRRS100.Logic.Server
{
    /// <summary>
    /// ファイル集信クラス
    /// </summary>
    public class FileServer : IDisposable
    {
        /// <summary>
        /// Raised by the watcher callbacks on every created or renamed .wav file; TaskFileServer
        /// compares it with _counterNow to see whether anything arrived since the last run.
        /// </summary>
        private ulong _counterUp;
        /// <summary>
        /// Snapshot of _counterUp taken when a run starts, so files that arrive during the run
        /// still differ from it and trigger one more run.
        /// </summary>
        private ulong _counterNow;
        private Task _task;
        /// <summary>
        /// Time since the last run of FileServerMain ended; FileServerMain restarts it in its
        /// finally block, so the one-minute periodic run counts from the end of a run.
        /// </summary>
        private Stopwatch _interval;
        /// <summary>
        /// Time since the last newly archived recording; it is stopped after the no-recording
        /// warning so that warning is written once per silent period.
        /// </summary>
        private Stopwatch _recStopTime;
        private FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Shared memory with the download process, holding its run counter, notification code,
        /// shutdown request and setting counter; null until InitDLProcess succeeds.
        /// </summary>
        private MemoryMap _memoryMap;
        /// <summary>
        /// Milliseconds accumulated across ticks in which the download process's run counter did
        /// not move.
        /// </summary>
        private int _timeoutDLProcess;
        /// <summary>
        /// Set once a start of the download process has failed, so a later successful start writes
        /// a recovery notification.
        /// </summary>
        private bool _errorDLProcess;

        /// <summary>
        /// Process name used both to find running instances and to build the executable path under
        /// the startup folder's x64 directory.
        /// </summary>
        private const string DL_SOFT_PROCESS = "VR-RS100-Download";
        /// <summary>
        /// 60000 ms without the download run counter moving before the process is killed and
        /// started again.
        /// </summary>
        private const int TIMEOUT_DL_PROCESS = 1000 * 60 * 1;
        /// <summary>
        /// Grace period of 5000 ms for a requested shutdown before StopDLProcess kills the process.
        /// </summary>
        private const int TIMEOUT_DL_EXIT = 1000 * 5;
        /// <summary>
        /// A run of FileServerMain is started at least once per 60000 ms even when the watcher
        /// reports nothing.
        /// </summary>
        private const int FILE_SERVER_INTERVAL = 1000 * 60 * 1;
        private const int TASK_CPU_SLEEP = 100;
        /// <summary>
        /// 10 MiB of copied data between 100 ms pauses; with the 32768-byte buffer that is one
        /// pause every 320 reads.
        /// </summary>
        private const int SIZE_COPY_CPU_SLEEP = 1024 * 1024 * 10;

        /// <summary>
        /// A file name must split on '_' into exactly this many fields; the index constants below
        /// give each field's position.
        /// </summary>
        private const int SERVER_PARAM_COUNT = 10;
        private const int SERVER_PARAM_INDEX_ADDRESS = 0;
        private const int SERVER_PARAM_INDEX_PARTY_ADDRESS = 1;
        private const int SERVER_PARAM_INDEX_EXTENSION_NUMBER = 2;
        private const int SERVER_PARAM_INDEX_CALLING_CALLED = 3;
        private const int SERVER_PARAM_INDEX_REC_START_TIME = 4;
        private const int SERVER_PARAM_INDEX_REC_END_TIME = 5;
        private const int SERVER_PARAM_INDEX_HOST = 6;
        private const int SERVER_PARAM_INDEX_CHANNEL = 7;
        private const int SERVER_PARAM_INDEX_CALL_ID = 8;
        private const int SERVER_PARAM_INDEX_REVISION = 9;
        /// <summary>
        /// Length limits checked per field; MAX values truncate the field, FIX values require that
        /// exact length or the field is rejected.
        /// </summary>
        private const int MAX_LENGTH_ADDRESS = 64;
        private const int MAX_LENGTH_PARTY_ADDRESS = 64;
        private const int MAX_LENGTH_EXTENSION_NUMBER = 4;
        private const int FIX_LENGTH_CALLING_CALLED = 1;
        private const int FIX_LENGTH_REC_START_TIME = 14;
        private const int FIX_LENGTH_REC_END_TIME = 14;
        private const int MAX_LENGTH_HOST = 6;
        private const int FIX_LENGTH_CHANNEL = 2;
        private const int FIX_LENGTH_CALL_ID = 6;
        private const int FIX_LENGTH_REVISION = 4;

        /// <summary>
        /// Field names used in warning log text.
        /// </summary>
        private static readonly string NAME_ADDRESS = "自局番号";
        private static readonly string NAME_PARTY_ADDRESS = "相手番号";
        private static readonly string NAME_EXTENSION_NUMBER = "内線番号";
        private static readonly string NAME_CALLING_CALLED = "発着フラグ";
        private static readonly string NAME_REC_START_TIME = "録音開始日時";
        private static readonly string NAME_REC_END_TIME = "録音終了日時";
        private static readonly string NAME_HOST = "機器ホスト名";
        private static readonly string NAME_CHANNEL = "チャネル番号";
        private static readonly string NAME_CALL_ID = "呼ID";
        private static readonly string NAME_REVISION = "リビジョン";

        /// <summary>
        /// Special party numbers replaced by display names: withheld number, public phone and
        /// outside the display area.
        /// </summary>
        private const string PARTY_ADDRESS_P = "0000000000";
        private const string PARTY_ADDRESS_P_NAME = "非通知";
        private const string PARTY_ADDRESS_C = "0000000001";
        private const string PARTY_ADDRESS_C_NAME = "公衆電話";
        private const string PARTY_ADDRESS_O_S = "0000000002";
        private const string PARTY_ADDRESS_O_S_NAME = "表示圏外";

        private const string FIX_HOST_NAME_ZX2_S = "zx2sme";
        private const string FIX_HOST_NAME_ZX2_M = "zx2mme";
        private const string FIX_HOST_NAME_ZX2_L = "zx2voc";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileServer()
        {
            // The watcher is created here but only gets a path and handlers in CreateFileWatcher;
            // the memory map stays null until InitDLProcess.
            _counterUp = 0;
            _counterNow = 0;
            _task = null;
            _recStopTime = new Stopwatch();
            _interval = new Stopwatch();
            _fileWatcher = new FileSystemWatcher();
            _memoryMap = null;
            _timeoutDLProcess = 0;
            _errorDLProcess = false;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer running after an explicit Dispose, since both
            // paths only remove the watcher.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~FileServer()
        {
            Dispose(false);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Both explicit disposal and finalization only stop and release the file watcher; the
            // download process and memory map are released by FinishDLProcess.
            DeleteFileWatcher();
        }

        /// <summary>
        /// ◆ファイル集信開始処理
        /// </summary>
        public void StartFileServer()
        {
            // Both stopwatches must be running before the first TaskFileServer tick, or neither
            // the periodic run nor the no-recording warning would ever fire.
            _interval.Start();
            _recStopTime.Start();
        }

        /// <summary>
        /// ◆ファイル集信定期処理
        /// </summary>
        /// <param name="interval">定期間隔(ms)</param>
        public void TaskFileServer(int interval)
        {
            // Receives the notification code read from the memory map.
            UInt32 retval = 0;

            // 音声認識動作中確認
            if (_task == null || _task.IsCompleted == true)
            {
                // インデックスDB書込キュー作成中確認
                if (TaskIndexDBWrite.ExistWritingIndex() == false)
                {
                    // 定期実行、または録音完了通知検出の場合はファイル集信処理を実行
                    if (_counterUp != _counterNow || _interval.ElapsedMilliseconds > FILE_SERVER_INTERVAL)
                    {
                        // The snapshot is taken before the task starts, so a file that arrives
                        // while the task runs raises _counterUp past it and schedules another run.
                        // No run starts while the previous one is still running or index writes
                        // are still queued, so the database check in CheckIndexExist sees every
                        // index already queued.
                        _counterNow = _counterUp;
                        // ファイル集信処理
                        _task = Task.Run(() => FileServerMain());
                    }
                }
            }

            // 通話途絶監視
            if (VR_RS100.SettingData.CALTEVEXCooperationUsage == 0 || VR_RS100.SettingData.RecStopTime == 0)
            {
                // Monitoring is off when the cooperation setting or the threshold is 0; restarting
                // each tick keeps the elapsed time from piling up while it is off.
                _recStopTime.Restart();
            }
            else if (_recStopTime.Elapsed.TotalHours >= VR_RS100.SettingData.RecStopTime)
            {
                // 受信停止異常は、期間が経過し、初回のみ通知
                if (_recStopTime.IsRunning == true)
                {
                    // RecStopTime is compared in hours; the stopwatch is still running only on the
                    // first tick past the threshold, so the notification is written once.
                    Notification notify = new Notification();
                    notify.WriteNotification(Notification.TypeNotificationCode.RecordingRecStopTime);
                }

                // Once stopped, Elapsed stays above the threshold and later ticks skip the
                // notification; only FileServerMain restarts the stopwatch when a new recording is
                // archived.
                _recStopTime.Stop();
            }
            else if (_recStopTime.IsRunning == false)
            {
                // Reached when the stopwatch was stopped but the threshold has since been raised
                // above the elapsed time, so the count starts again.
                _recStopTime.Restart();
            }

            // DL監視処理
            if (_memoryMap.CheckRunCounter() == true)
            {
                // The download process's run counter moved since the last check, so the stall time
                // resets.
                _timeoutDLProcess = 0;
            }
            else
            {
                // Stall time grows by one tick length per tick; with interval 1000 the process is
                // restarted on the 61st stalled tick, when 61000 exceeds 60000.
                _timeoutDLProcess += interval;
                if (_timeoutDLProcess > TIMEOUT_DL_PROCESS)
                {
                    // Kill without a shutdown request, since the process is not responding;
                    // StartDLProcess then starts one instance only if none is left.
                    StopDLProcess(true);
                    StartDLProcess();
                    _timeoutDLProcess = 0;
                }
            }

            // 通知確認
            if (_memoryMap.GetNotification(ref retval) == true && Enum.IsDefined(typeof(Notification.TypeNotificationCode), retval))
            {
                // Only codes defined in TypeNotificationCode reach here; the code arrives as
                // UInt32 and is cast to the enum.
                Notification notify = new Notification();

                Notification.TypeNotificationCode noti = (Notification.TypeNotificationCode)retval;
                if (noti == Notification.TypeNotificationCode.DLModulePBXConnect)
                {
                    // A connect code is written as a repair of the matching disconnect
                    // notification rather than as a new notification.
                    notify.RepairNotification(noti, Notification.TypeNotificationCode.DLModulePBXDisconnect);
                }
                else if (noti == Notification.TypeNotificationCode.DLModuleCloudStorageConnect)
                {
                    notify.RepairNotification(noti, Notification.TypeNotificationCode.DLModuleCloudStorageDisconnect);
                }
                else
                {
                    notify.WriteNotification(noti);
                }

                // Clearing the slot lets the download process post its next code and stops this
                // one being handled again on the next tick.
                _memoryMap.ClearNotification();
            }
        }

        /// <summary>
        /// ◆ファイル集信メイン処理
        /// </summary>
        public void FileServerMain()
        {
            bool ret;
            String strDBPassword;
            String[] strFiles;
            Function func = new Function();
            InfoIndex index;
            string myDownLoadPath;

            // Same folder that CreateFileWatcher watches, so periodic runs and watcher-triggered
            // runs read the same files.
            myDownLoadPath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "temp", "download");

            try
            {
                // パスワード
                strDBPassword = func.GetSHA256Password(Function.DbPasswordSeed);

                // Creating the folder first lets GetFiles return an empty list instead of throwing
                // on the first run.
                if (Directory.Exists(myDownLoadPath) == false)
                {
                    Directory.CreateDirectory(myDownLoadPath);
                }

                // Only top-level .wav files are read; each one is handled on its own and a failure
                // on one moves on to the next, unless an exception ends the whole run.
                strFiles = Directory.GetFiles(myDownLoadPath, "*.wav");
                foreach (string fileName in strFiles)
                {
                    // Reset per file so a previous file's duplicate result does not carry over.
                    bool bIndexExist = false;

                    index = new InfoIndex();
                    index.FileServerPath = fileName;
                    // CreateIndex fills the parsed call details into index.
                    ret = CreateIndex(func, ref index);
                    if (ret == false)
                    {
                        Log.WriteLog("サーバ受信。対象のインデックス作成失敗。" + index.FileServerPath, Log.TypeNLog.Warn);
                        // A file whose name cannot be parsed is deleted, so it is not read again
                        // on every run, and an index error notification is written.
                        func.DeleteFile(index.FileServerPath, false, true);
                        Notification notify = new Notification();
                        notify.WriteNotification(Notification.TypeNotificationCode.RecordingIndexError);
                    }

                    // インデックスDBに録音データ検索
                    if (ret == true)
                    {
                        // A database failure leaves ret false and the file in place, so the next
                        // run tries it again.
                        ret = CheckIndexExist(index, strDBPassword, ref bIndexExist);
                    }

                    if (ret == true)
                    {
                        if (bIndexExist == false)
                        {
                            // The source file is left in the download folder by this method,
                            // whether or not the copy succeeds.
                            ret = CopyVoicePath(func, index);
                            if (ret == true)
                            {
                                // The index is queued only after the audio copy succeeds, so an
                                // index never refers to a missing archive file.
                                TaskIndexDBWrite.EnqueueIndex(index);

                                // 音声認識
                                if (TaskTranscribe.CheckMaxTranscribing() == false)
                                {
                                    // Transcription is requested only while TaskTranscribe is
                                    // under its limit; over the limit the recording is still
                                    // archived and indexed, with only an info log.
                                    TaskTranscribe.EnqueueServerData(index);
                                }
                                else
                                {
                                    Log.WriteLog("サーバ受信。音声認識要求超過。" + index.FileServerPath, Log.TypeNLog.Info);
                                }
                                // A newly archived recording resets the no-recording timer and
                                // ends any warned state in TaskFileServer.
                                _recStopTime.Restart();
                            }
                        }
                        else
                        {
                            Log.WriteLog("サーバ受信。対象のインデックス作成済。" + index.FileServerPath, Log.TypeNLog.Info);
                            // A recording already in the index with the same file name is deleted
                            // from the download folder without copying.
                            func.DeleteFile(index.FileServerPath, false, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the run for the remaining files; they are picked up by the
                // next run.
                Log.WriteLog("サーバ受信異常。" + e.Message, Log.TypeNLog.Error);
            }
            finally
            {
                // Restarting here measures the one-minute periodic run from the end of this run,
                // whether it succeeded or not.
                _interval.Restart();
            }

        }

        /// <summary>
        /// 音声ファイルコピー
        /// </summary>
        /// <param name="func"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool CopyVoicePath(Function func, InfoIndex index)
        {
            // Returns true when the archive copy exists with the same size as the source, either
            // already present or newly written; false means the copy was removed.
            bool ret = true;
            bool exist = false;
            string destPath = null;
            string destFolder;
            byte[] buffer;
            int readSize;
            int copySize;

            try
            {
                // コピー先FullPath
                destPath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Voice", index.FileName);

                // index.FileName is the day folder plus file name from CreateIndex, so the
                // destination is Voice\yyyyMMdd\name.
                if (func.FileExists(destPath) == true)
                {
                    // A same-named file of a different size is treated as an incomplete earlier
                    // copy and deleted so it can be written again.
                    if (func.ComparisonFileSize(index.FileServerPath, destPath) == false)
                    {
                        Log.WriteLog("サーバ受信。対象の音声ファイル再作成。" + index.FileServerPath, Log.TypeNLog.Info);
                        ret = func.DeleteFile(destPath, false, true);
                    }
                    else
                    {
                        Log.WriteLog("サーバ受信。対象の音声ファイル作成済。" + index.FileServerPath, Log.TypeNLog.Info);
                        // Same size counts as already copied, and the copy is skipped with true
                        // returned.
                        exist = true;
                    }
                }

                // If deleting the old copy failed, ret is false and nothing is written; the
                // finally block then tries deleting it again.
                if (ret == true && exist == false)
                {
                    destFolder = Path.GetDirectoryName(destPath);
                    if (Directory.Exists(destFolder) == false)
                    {
                        Directory.CreateDirectory(destFolder);
                    }

                    using (FileStream src = new FileStream(index.FileServerPath, FileMode.Open, FileAccess.Read))
                    {
                        src.Seek(0, SeekOrigin.Begin);
                        // CreateNew throws if the destination appeared since the check above,
                        // which lands in the catch and fails the copy instead of overwriting.
                        using (FileStream dest = new FileStream(destPath, FileMode.CreateNew, FileAccess.ReadWrite))
                        using (BinaryWriter writer = new BinaryWriter(dest))
                        {
                            // With a 32 KiB buffer, a 25 MiB file is copied in 800 reads and
                            // pauses twice, after the 320th and 640th reads.
                            buffer = new byte[32768];
                            copySize = 0;
                            while ((readSize = src.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writer.Write(buffer, 0, readSize);
                                // Flushed on each chunk so the size check after the loop compares
                                // against data already handed to the file stream.
                                writer.Flush();

                                // 一定サイズごとにCPU休止
                                copySize += readSize;
                                // Pausing every 10 MiB keeps a long copy from holding the CPU;
                                // copySize restarts at 0 after each pause.
                                if (copySize >= SIZE_COPY_CPU_SLEEP)
                                {
                                    copySize = 0;
                                    System.Threading.Thread.Sleep(TASK_CPU_SLEEP);
                                }
                            }
                        }
                    }

                    // The final size comparison is the only check that the whole file was copied.
                    if (func.ComparisonFileSize(index.FileServerPath, destPath) == false)
                    {
                        Log.WriteLog("サーバ受信。コピー失敗、ファイルサイズ不一致。" + index.FileServerPath, Log.TypeNLog.Warn);
                        ret = false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("サーバ受信。録音データ書き込み失敗。" + e.Message, Log.TypeNLog.Error);
                ret = false;
            }
            finally
            {
                // Any failure deletes the partial destination so a later run starts from a clean
                // copy; destPath is null only if building the path threw.
                if (ret == false && destPath != null)
                {
                    func.DeleteFile(destPath, false, true);
                }
            }

            return ret;
        }

        /// <summary>
        /// ファイル名から、インデックス情報を取得
        /// インデックスは、自局番号_相手番号_内線番号_発着フラグ_録音開始日時_録音終了日時_機器ホスト名_チャネル番号_呼ID_リビジョン.wav
        /// </summary>
        /// <param name="func"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool CreateIndex(Function func, ref InfoIndex index)
        {
            // Returns false when the name has the wrong field count or either time is invalid;
            // when true, index holds the parsed fields, length, device name, codec, archive file
            // name and size.
            bool ret = true;
            String[] fileNameFields;
            String file;
            DateTime recStartTime = new DateTime();
            DateTime recEndTime = new DateTime();

            try
            {
                // 処理対象確認
                if (func.FileExists(index.FileServerPath) == false)
                {
                    Log.WriteLog("サーバ受信。ファイルなし。" + index.FileServerPath, Log.TypeNLog.Warn);
                    return ret;
                }

                // 申請書フォーマット変換
                file = Path.GetFileName(index.FileServerPath).Replace("#", "s").Replace("+", "a");
                // Fields are split from the file name as received, while file keeps the copy with
                // '#' turned into 's' and '+' into 'a' for the archive name.
                fileNameFields = Path.GetFileName(index.FileServerPath).Split('_');
                // Anything other than exactly 10 '_'-separated fields is rejected; only the first
                // six fields are parsed.
                if (fileNameFields != null && fileNameFields.Length == SERVER_PARAM_COUNT)
                {
                    index.Address = ChangeIndexAddress(fileNameFields[SERVER_PARAM_INDEX_ADDRESS]);
                    index.PartyAddress = ChangeIndexPartyAddress(fileNameFields[SERVER_PARAM_INDEX_PARTY_ADDRESS]);
                    index.DeviceId = ChangeIndexExtensionNumber(fileNameFields[SERVER_PARAM_INDEX_EXTENSION_NUMBER]);
                    index.CallingCalled = ChangeIndexCallingCalled(fileNameFields[SERVER_PARAM_INDEX_CALLING_CALLED]);
                    index.RecStartDateTime = ChangeIndexRecStartTime(func, fileNameFields[SERVER_PARAM_INDEX_REC_START_TIME], ref recStartTime);
                    index.RecEndDateTime = ChangeIndexRecEndTime(func, fileNameFields[SERVER_PARAM_INDEX_REC_END_TIME], ref recEndTime);

                    // 日時異常発生
                    if (index.RecStartDateTime == 0 || index.RecEndDateTime == 0)
                    {
                        // The time parsers return 0 on any failure, so 0 in either field marks the
                        // name as invalid.
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }

                // 情報追加
                if (ret == true)
                {
                    // Recording length in milliseconds from the two parsed times; a start and end
                    // 5 min 30 s apart give 330000.
                    index.RecTime = (long)(recEndTime - recStartTime).TotalMilliseconds;
                    index.DeviceName = VR_RS100.SettingData.ExtensionName;
                    index.RecordingMethod = InfoIndex.TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste;
                    // Archive name is the eight-digit yyyyMMdd of the start time as a folder, then
                    // the converted file name, so recordings are grouped by start day.
                    index.FileName = string.Format("{0}\\{1}", recStartTime.ToString("yyyyMMdd"), file);

                    FileInfo fi = new FileInfo(index.FileServerPath);
                    // Size of the source as found in the download folder, before any copy.
                    index.FileSize = fi.Length;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("サーバ受信。インデックス作成失敗。" + e.Message, Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// インデックスDBから録音データ検索
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool CheckIndexExist(InfoIndex index, String dbPassword, ref bool exist)
        {
            // Sets exist only when a row matches this recording's start time, start milliseconds
            // and length and also has the same file name; returns false on any database error,
            // leaving exist false.
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode dbRet = SQLiteDB.TypeSqliteErrorCode.Success;
            InfoIndex search = new InfoIndex();

            exist = false;

            // Only these three values are used for the first lookup; FileName is read back from
            // the matching row.
            search.RecStartDateTime = index.RecStartDateTime;
            search.RecStartMillisec = index.RecStartMillisec;
            search.RecTime = index.RecTime;

            // Looks in the index_caltevex.db database, opened with the password hash from
            // FileServerMain.
            dbRet = db.ConnectionOpen("index_caltevex.db", dbPassword);
            if (dbRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // First lookup only finds the row Id; a negative Id means no match.
                dbRet = db.SelectIndex(ref search.Id, search);
                if (search.Id >= 0)
                {
                    // Second lookup loads the whole matched row, including the file name compared
                    // below.
                    dbRet = db.SelectIndex(ref search);
                }
                // The connection is closed even when a lookup failed; the error code is handled
                // after closing.
                db.ConnectionClose();
            }

            if (dbRet == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                // A row with the same times but a different file name counts as a different
                // recording.
                if (search.Id >= 0 && index.FileName == search.FileName)
                {
                    exist = true;
                }
            }
            else
            {
                // Database errors return false so FileServerMain leaves the file in place for the
                // next run instead of treating it as new or duplicate.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the own-number field: empty gives an empty string with a warning, over 64
        /// characters is cut to 64, and '+' becomes '*' in what is kept.
        /// </summary>
        private String ChangeIndexAddress(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_ADDRESS, Log.TypeNLog.Warn);
             }
            else if (param.Length > MAX_LENGTH_ADDRESS)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_ADDRESS + " / データ：" + param, Log.TypeNLog.Warn);
                // Truncation happens before the '+' replacement; the replacement keeps the length
                // unchanged.
                ret = param.Substring(0, MAX_LENGTH_ADDRESS).Replace("+", "*");
            }
            else if (param == PARTY_ADDRESS_O_S)
            {
                // The outside-display-area code is also accepted in this field and stored as its
                // display name.
                ret = PARTY_ADDRESS_O_S_NAME;
            }
            else
            {
                ret = param.Replace("+", "*");
            }

            return ret;
        }

        /// <summary>
        /// Converts the party-number field; the three special codes are checked before the length
        /// limit, so they always become display names.
        /// </summary>
        private String ChangeIndexPartyAddress(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_PARTY_ADDRESS, Log.TypeNLog.Warn);
            }
            else if (param == PARTY_ADDRESS_P)
            {
                // A withheld number is stored as its display name rather than the raw code.
                ret = PARTY_ADDRESS_P_NAME;
            }
            else if (param == PARTY_ADDRESS_C)
            {
                ret = PARTY_ADDRESS_C_NAME;
            }
            else if (param == PARTY_ADDRESS_O_S)
            {
                ret = PARTY_ADDRESS_O_S_NAME;
            }
            else if (param.Length > MAX_LENGTH_PARTY_ADDRESS)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_PARTY_ADDRESS + " / データ：" + param, Log.TypeNLog.Warn);
                // Over 64 characters is cut to 64 and logged; '+' still becomes '*'.
                ret = param.Substring(0, MAX_LENGTH_PARTY_ADDRESS).Replace("+", "*");
            }
            else
            {
                ret = param.Replace("+", "*");
            }

            return ret;
        }

        /// <summary>
        /// Stored as DeviceId; longer than 4 characters is cut to 4 with a warning, and '+' becomes
        /// '*'.
        /// </summary>
        private String ChangeIndexExtensionNumber(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_EXTENSION_NUMBER, Log.TypeNLog.Warn);
            }
            else if (param.Length > MAX_LENGTH_EXTENSION_NUMBER)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_EXTENSION_NUMBER + " / データ：" + param, Log.TypeNLog.Warn);
                ret = param.Substring(0, MAX_LENGTH_EXTENSION_NUMBER).Replace("+", "*");
            }
            else
            {
                ret = param.Replace("+", "*");
            }

            return ret;
        }

        /// <summary>
        /// Returns Unknown, with a warning naming the reason, for an empty field, a length other
        /// than 1, a non-numeric value or a value with no matching TypeCallingCalled member.
        /// </summary>
        private InfoIndex.TypeCallingCalled ChangeIndexCallingCalled(String param)
        {
            InfoIndex.TypeCallingCalled ret = InfoIndex.TypeCallingCalled.Unknown;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_CALLING_CALLED, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_CALLING_CALLED)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_CALLING_CALLED + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else
            {
                Int64 num;
                // The single character must parse as a number before it is checked against the
                // enum.
                if (Int64.TryParse(param, out num))
                {
                    if (Enum.IsDefined(typeof(InfoIndex.TypeCallingCalled), num))
                    {
                        ret = (InfoIndex.TypeCallingCalled)num;
                    }
                    else
                    {
                        Log.WriteLog("サーバ受信。範囲外。項目：" + NAME_CALLING_CALLED + " / データ：" + param, Log.TypeNLog.Warn);
                    }
                }
                else
                {
                    Log.WriteLog("サーバ受信。数値以外。項目：" + NAME_CALLING_CALLED + " / データ：" + param, Log.TypeNLog.Warn);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the 14-digit field as an Int64 and fills time; any failure returns 0 and leaves
        /// time at its default, which CreateIndex treats as an invalid name.
        /// </summary>
        private Int64 ChangeIndexRecStartTime(Function func, String param, ref DateTime time)
        {
            Int64 ret = 0;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_REC_START_TIME, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_REC_START_TIME)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_REC_START_TIME + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else if (func.GetStringTimeToDateTime(param, ref time) == true)
            {
                // Parsed only after GetStringTimeToDateTime accepted the text, so the stored
                // number has the same 14 digits as the field.
                ret = Int64.Parse(param);
            }
            else
            {
                Log.WriteLog("サーバ受信。フォーマット異常。項目：" + NAME_REC_START_TIME + " / データ：" + param, Log.TypeNLog.Warn);
            }

            return ret;
        }

        /// <summary>
        /// Same rules as the start time: exactly 14 characters, validated by
        /// GetStringTimeToDateTime, 0 on failure.
        /// </summary>
        private Int64 ChangeIndexRecEndTime(Function func, String param, ref DateTime time)
        {
            Int64 ret = 0;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_REC_END_TIME, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_REC_END_TIME)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_REC_END_TIME + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else if (func.GetStringTimeToDateTime(param, ref time) == true)
            {
                ret = Int64.Parse(param);
            }
            else
            {
                Log.WriteLog("サーバ受信。フォーマット異常。項目：" + NAME_REC_END_TIME + " / データ：" + param, Log.TypeNLog.Warn);
            }

            return ret;
        }

        private String ChangeIndexHost(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_HOST, Log.TypeNLog.Warn);
            }
            else if (param.Length > MAX_LENGTH_HOST)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_HOST + " / データ：" + param, Log.TypeNLog.Warn);
                ret = param.Substring(0, MAX_LENGTH_HOST);
            }
            else if (param != FIX_HOST_NAME_ZX2_S && param != FIX_HOST_NAME_ZX2_M && param != FIX_HOST_NAME_ZX2_L)
            {
                Log.WriteLog("サーバ受信。不明な機器ホスト。項目：" + NAME_HOST + " / データ：" + param, Log.TypeNLog.Warn);
                ret = param;
            }
            else
            {
                ret = param;
            }

            return ret;
        }

        private String ChangeIndexChannel(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_CHANNEL, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_CHANNEL)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_CHANNEL + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else
            {
                ret = param;
            }

            return ret;
        }

        private String ChangeIndexCallID(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_CALL_ID, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_CALL_ID)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_CALL_ID + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else
            {
                ret = param;
            }

            return ret;
        }

        private String ChangeIndexRevision(String param)
        {
            String ret = String.Empty;

            if (param == null || param.Length == 0)
            {
                Log.WriteLog("サーバ受信。データなし。項目：" + NAME_REVISION, Log.TypeNLog.Warn);
            }
            else if (param.Length != FIX_LENGTH_REVISION)
            {
                Log.WriteLog("サーバ受信。データ長異常。項目：" + NAME_REVISION + " / データ：" + param, Log.TypeNLog.Warn);
            }
            else
            {
                ret = param;
            }

            return ret;
        }

        /// <summary>
        /// ファイル監視作成処理
        /// </summary>
        /// <returns>取得結果</returns>
        public bool CreateFileWatcher()
        {
            try
            {
                // Must match the folder FileServerMain reads; created here so the watcher has a
                // path to attach to.
                String path = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "temp", "download");
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }

                _fileWatcher.Path = path;
                _fileWatcher.Filter = "*.wav";
                _fileWatcher.IncludeSubdirectories = false;
                // Created and Renamed only raise the counter; the files are handled later by
                // FileServerMain on the TaskFileServer tick.
                _fileWatcher.Created += new FileSystemEventHandler(OnFileWatcherCreated);
                _fileWatcher.Renamed += new RenamedEventHandler(OnFileWatcherRenamed);
                _fileWatcher.Error += new ErrorEventHandler(OnFileWatcherError);
                // Events start only after path, filter and handlers are set.
                _fileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Log.WriteLog("ファイル監視イベントの作成失敗。" + e.Message, Log.TypeNLog.Error);
                // On failure the watcher is dropped, so only the one-minute periodic run picks up
                // new files and DeleteFileWatcher has nothing to release.
                _fileWatcher = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイル監視削除処理
        /// </summary>
        /// <returns>取得結果</returns>
        public bool DeleteFileWatcher()
        {
            try
            {
                // Safe to call repeatedly: the field is set to null after the first release and
                // later calls skip it.
                if (_fileWatcher != null)
                {
                    _fileWatcher.EnableRaisingEvents = false;
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void OnFileWatcherCreated(object source, FileSystemEventArgs e)
        {
            Function func = new Function();
            // Runs on a watcher thread; it only changes _counterUp, which TaskFileServer compares
            // with its snapshot.
            _counterUp = func.IncrementCounter(_counterUp);
        }

        /// <summary>
        /// A file renamed to a .wav name inside the folder triggers a run the same way a created
        /// file does.
        /// </summary>
        private void OnFileWatcherRenamed(object source, FileSystemEventArgs e)
        {
            Function func = new Function();
            _counterUp = func.IncrementCounter(_counterUp);
        }

        /// <summary>
        /// A watcher error writes a notification but does not recreate the watcher; the one-minute
        /// periodic run still reads the folder.
        /// </summary>
        private void OnFileWatcherError(object source, ErrorEventArgs e)
        {
            Notification notify = new Notification();
            notify.WriteNotification(Notification.TypeNotificationCode.MainFileServerEventFailed);
        }

        /// <summary>
        /// ◆DL通信初期化処理
        /// 1.強制終了
        /// 2.プロセス起動
        /// </summary>
        /// <returns>取得結果</returns>
        public bool InitDLProcess()
        {
            bool ret;

            // プロセス稼動監視用
            _memoryMap = new MemoryMap();
            // TaskFileServer uses the memory map on every tick, so this must succeed before
            // ticking starts; on failure no process is started and false is returned.
            ret = _memoryMap.CreateMemoryMapFile();
            if (ret == true)
            {
                // 強制終了
                StopDLProcess(true);
                
                // プロセス起動
                ret = StartDLProcess();
                // Any copy left running is killed first, so the new process starts with a freshly
                // created memory map.
                if (ret == false)
                {
                    Log.WriteLog("ダウンロードモジュール起動失敗。", Log.TypeNLog.Error);
                }
            }
            else
            {
                Log.WriteLog("メモリマップ初期化失敗。", Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// ◆DL通信終了処理
        /// 1.終了要求
        /// 2.一定時間待って強制終了
        /// </summary>
        public void FinishDLProcess()
        {
            // Asks the process to exit through the memory map and waits up to about 5.5 s before
            // killing it; the map is released only after that.
            StopDLProcess(false);
            if (_memoryMap != null)
            {
                _memoryMap.Dispose();
            }
        }

        /// <summary>
        /// ◆DL通信設定更新通知処理
        /// 設定変更時など確認用
        /// </summary>
        public void UpdateSetting()
        {
            if (_memoryMap != null)
            {
                // Raises a counter in the shared memory that the download process can compare to
                // notice changed settings; nothing happens before InitDLProcess.
                _memoryMap.IncrementUpdateSettingCounter();
            }
        }

        /// <summary>
        /// ◆DLモジュール起動処理
        /// 1.プロセスなしを確認して実施
        /// 2.ユーザプロセスとして起動
        /// </summary>
        /// <returns>取得結果</returns>
        private bool StartDLProcess()
        {
            Process[] processes;
            Notification notify = new Notification();
            IntPtr handle;
            String softName;
            bool ret = false;
            bool err = false;

            try
            {
                // The process is started with the active console session user's token; if no token
                // is returned, nothing is started and false is returned without an error
                // notification.
                if (NativeMethods.WTSQueryUserToken(NativeMethods.WTSGetActiveConsoleSessionId(), out handle) != 0)
                {
                    // DLプロセス確認
                    processes = Process.GetProcessesByName(DL_SOFT_PROCESS);
                    // An instance already running is left alone and false is returned, so a second
                    // copy is never started.
                    if (processes.Length == 0)
                    {
                        // パスが異なるとプロセス起動失敗のため起動前にファイル有無を確認する。
                        Function func = new Function();

                        // 監視用カウンタクリア
                        _memoryMap.ResetAllData();

                        // ダウンロードモジュール起動
                        softName = string.Format("{0}\\x64\\{1}.exe", func.GetStartupPath(), DL_SOFT_PROCESS);
                        // The executable is checked under the startup path's x64 folder before
                        // starting, and its absence is reported as an error.
                        if (File.Exists(softName))
                        {
                            // Counters in the shared memory are reset before starting, so the
                            // watchdog in TaskFileServer does not read leftovers from the previous
                            // process.
                            if (func.StartApplication(softName, true, handle) == true)
                            {
                                ret = true;
                                Log.WriteLog("ダウンロードモジュール起動。", Log.TypeNLog.Info);

                                // ダウンロードモジュールの優先度修正を追加。
                                processes = Process.GetProcessesByName(DL_SOFT_PROCESS);
                                if (processes.Length != 0)
                                {
                                    // Only the first process found with the name is given normal
                                    // priority.
                                    processes[0].PriorityClass = ProcessPriorityClass.Normal;
                                    Log.WriteLog("ダウンロードモジュール基本優先度設定。通常。", Log.TypeNLog.Info);
                                }

                                // 復旧通知
                                if (_errorDLProcess)
                                {
                                    // A recovery notification is written only after an earlier
                                    // start failed.
                                    notify.RepairNotification(Notification.TypeNotificationCode.MainStartDL, Notification.TypeNotificationCode.MainStopErrorDL);
                                }
                            }
                            else
                            {
                                Log.WriteLog("ダウンロードモジュール起動失敗。", Log.TypeNLog.Error);
                                err = true;
                            }
                        }
                        else
                        {
                            Log.WriteLog("ダウンロードモジュール起動失敗。実行ファイルなし。", Log.TypeNLog.Error);
                            err = true;
                        }
                    }

                    // The token handle is closed whether or not a process was started.
                    NativeMethods.CloseHandle(handle);
                    handle = IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("ダウンロードモジュール起動失敗。" + e.Message, Log.TypeNLog.Error);
                err = true;
            }

            // 異常
            if (err)
            {
                // Any failure writes a stopped-download error and sets the flag that lets a later
                // successful start write the recovery notification.
                notify.WriteNotification(Notification.TypeNotificationCode.MainStopErrorDL);
                _errorDLProcess = true;
            }

            return ret;
        }

        /// <summary>
        /// ◆DLモジュール終了処理
        /// 1.終了要求
        /// 2.一定時間待って強制終了
        /// </summary>
        /// <param name="forced">強制処理フラグ</param>
        private void StopDLProcess(bool forced)
        {
            Process[] processes;
            int stopping = 0;

            try
            {
                // DLプロセス確認
                processes = Process.GetProcessesByName(DL_SOFT_PROCESS);
                // Does nothing when no process with the name is running.
                if (processes.Length != 0)
                {
                    if (forced == true)
                    {
                        // Forced mode kills the first process found without a shutdown request; it
                        // is used at startup and when the run counter has stalled.
                        processes[0].Kill();
                        Log.WriteLog("ダウンロードモジュール強制終了。", Log.TypeNLog.Warn);
                    }
                    else
                    {
                        // 終了要求送信
                        _memoryMap.WriteShutdownRQ();
                        Log.WriteLog("ダウンロードモジュール終了要求。", Log.TypeNLog.Info);

                        // 終了までループ、一定時間超過で強制
                        while (true)
                        {
                            // The process list is read again on each pass, so the loop ends as
                            // soon as the process has exited.
                            processes = Process.GetProcessesByName(DL_SOFT_PROCESS);
                            if (processes.Length == 0)
                            {
                                Log.WriteLog("ダウンロードモジュール終了。", Log.TypeNLog.Info);
                                break;
                            }
                            else if (stopping > TIMEOUT_DL_EXIT)
                            {
                                // The wait is counted in 500 ms steps, so the kill comes on the
                                // pass where stopping is 5500, after 11 sleeps.
                                processes[0].Kill();
                                Log.WriteLog("ダウンロードモジュール強制終了。", Log.TypeNLog.Warn);
                                break;
                            }
                            else
                            {
                                // Waits in 500 ms steps, adding each step to stopping, until the
                                // process exits or the 5000 ms limit is passed.
                                System.Threading.Thread.Sleep(500);
                                stopping += 500;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("ダウンロードモジュール終了失敗。" + e.Message, Log.TypeNLog.Error);
            }
        }
    }
}
