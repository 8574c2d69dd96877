/*
 * Shares a small block of five 32-bit values between processes: a liveness counter, a shutdown
 * flag, a settings-change counter, a notification flag and a notification id. One process calls
 * CreateMemoryMapFile (a named map on Windows, a /dev/shm file elsewhere) and the other calls
 * OpenMemoryMapFile. One of these must succeed before any read or write, and both open the same
 * named mutex, which ReadMemoryMap and WriteMemoryMap hold around each access. The private
 * _memoryDownload struct is a local copy: write methods change one field there and copy just that
 * field's bytes into the map, while the Check methods read one field from the map and compare it
 * with, or store it into, that same copy. Failures are logged and reported as false rather than
 * thrown.
 */
using System;
using System.Security.AccessControl;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

/// <summary>
/// メモリマップ（ダウンロード）名前空間
/// </summary>
namespace VRRS100.Logic.Server
{
    /// <summary>
    /// メモリマップクラス
    /// </summary>
    public class MemoryMap : IDisposable
    {
        #region "private メンバ"

        /// <summary>
        /// メモリマップオブジェクト名
        /// </summary>
        private string DL_MUTEX_OBJECT = "Fentebex_RS100_Download_Mutex";
        /// <summary>
        /// The Global prefix puts the Windows map in the session-wide namespace, so processes in
        /// other sessions see the same object; ShmPath drops everything up to the last backslash to
        /// form the file name.
        /// </summary>
        private string DL_MAPPING_OBJECT = @"Global\Fentebex_RS100_Download.map";
        /// <summary>File under /dev/shm that backs the map off Windows (the name without "Global\\").</summary>
        private string ShmPath => "/dev/shm/" + DL_MAPPING_OBJECT.Substring(DL_MAPPING_OBJECT.LastIndexOf('\\') + 1);

        /// <summary>
        /// ミューテックスハンドル
        /// </summary>
        private IntPtr _mutex;

        /// <summary>
        /// メモリマップファイルオブジェクト
        /// </summary>
        private MemoryMappedFile _mappedFile;
        /// <summary>
        /// Local copy of the shared block. Writers change a field here before WriteMemoryMap copies
        /// it out, and the Check methods keep the last value read here, so change detection and the
        /// increments both start from this copy.
        /// </summary>
        private NativeMethods.SharedMemoryDownload _memoryDownload;

        /// <summary>
        /// オフセット値
        /// </summary>
        private int OFFSET_RUN_COUNTER = 0;
        /// <summary>
        /// Each field is a uint, so the offsets are 0, 4, 8, 12 and 16 bytes. They must match the
        /// field order of SharedMemoryDownload, because WriteMemoryMap cuts its bytes out of the
        /// marshalled struct at the same offset it writes to in the map.
        /// </summary>
        private int OFFSET_SHUTDOWN_RQ = Marshal.SizeOf(typeof(uint));
        private int OFFSET_UPDATE_SETTING_COUNTER = Marshal.SizeOf(typeof(uint)) * 2;
        private int OFFSET_NOTIFICATION_RQ = Marshal.SizeOf(typeof(uint)) * 3;
        private int OFFSET_NOTIFICATION_ID = Marshal.SizeOf(typeof(uint)) * 4;

        /// <summary>
        /// リクエスト既定値
        /// </summary>
        private uint VALUE_SHUTDOWN_NONE = 0;
        /// <summary>
        /// Flags are 1 when raised and 0 when clear; the Check methods compare against exactly 1,
        /// so any other nonzero value reads as no request.
        /// </summary>
        private uint VALUE_SHUTDOWN_RQ = 1;
        private uint VALUE_NOTIFICATION_NONE = 0;
        private uint VALUE_NOTIFICATION_RQ = 1;


        #endregion

        #region "public メソッド"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MemoryMap()
        {
            // Starts with no handles and an all-zero local copy; nothing touches shared memory
            // until CreateMemoryMapFile or OpenMemoryMapFile runs.
            _mutex = IntPtr.Zero;
            _mappedFile = null;
            _memoryDownload = new NativeMethods.SharedMemoryDownload();
            _memoryDownload.RunCounter = 0;
            _memoryDownload.ShutdownRQ = VALUE_SHUTDOWN_NONE;
            _memoryDownload.UpdateSettingCounter = 0;
            _memoryDownload.NotificationRQ = VALUE_NOTIFICATION_NONE;
            _memoryDownload.NotificationId = 0;
        }

        /// <summary>
        /// メモリマップ作成
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool CreateMemoryMapFile()
        {
            try
            {
                //用意した名前で名前付きミューテックスを作成する
                _mutex = NativeMethods.CreateMutex(IntPtr.Zero, false, this.DL_MUTEX_OBJECT);
                // The mutex is created by the same name in both Create and Open, so both processes
                // get handles to one mutex; a zero handle is taken as failure, and no map is made.
                if (_mutex == IntPtr.Zero)
                {
                    Sys.Log.WriteLog("メモリマップ通信作成失敗。mutex作成失敗。", Sys.Log.TypeNLog.Error);
                    return false;
                }

                // Off Windows the access-control calls below are skipped, and the method returns
                // straight after making the backing file, sized to the struct.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    // Mono keeps a named map inside its own process and has no access control for
                    // it: the map is a file under /dev/shm, which OpenMemoryMapFile opens by name.
                    _mappedFile = MemoryMappedFile.CreateFromFile(ShmPath, FileMode.OpenOrCreate, null, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryDownload)), MemoryMappedFileAccess.ReadWrite);
                    return true;
                }
                // CreateOrOpen attaches to the map if another process has already made it; the
                // capacity is the marshalled size of SharedMemoryDownload.
                _mappedFile = MemoryMappedFile.CreateOrOpen(this.DL_MAPPING_OBJECT, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryDownload)), MemoryMappedFileAccess.ReadWrite);
                MemoryMappedFileSecurity mmfSecurity = _mappedFile.GetAccessControl();
                // Full control for Everyone lets processes under other accounts open the map with
                // OpenExisting; the rule takes effect only once SetAccessControl writes it back.
                mmfSecurity.AddAccessRule(
                    new AccessRule<MemoryMappedFileRights>(
                        "Everyone",
                        MemoryMappedFileRights.FullControl,
                        AccessControlType.Allow));
                _mappedFile.SetAccessControl(mmfSecurity);
            }
            catch (Exception ex)
            {
                // A failure after the mutex was made leaves _mutex holding a handle, which Dispose
                // closes.
                Sys.Log.WriteLog(string.Format("メモリマップ作成失敗。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// メモリマップ作成
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool OpenMemoryMapFile()
        {
            try
            {
                //用意した名前で名前付きミューテックスを作成する
                _mutex = NativeMethods.CreateMutex(IntPtr.Zero, false, this.DL_MUTEX_OBJECT);
                if (_mutex == IntPtr.Zero)
                {
                    Sys.Log.WriteLog("メモリマップ通信作成失敗。mutex作成失敗。", Sys.Log.TypeNLog.Error);
                    return false;
                }

                // Open never creates anything. On Windows OpenExisting throws when no process has
                // made the map, and off Windows FileMode.Open throws when the /dev/shm file is
                // missing, with capacity 0 taking the file's current size. Either way the method
                // logs and returns false, so the opener must start after the creator.
                _mappedFile = Environment.OSVersion.Platform != PlatformID.Win32NT
                    ? MemoryMappedFile.CreateFromFile(ShmPath, FileMode.Open, null, 0, MemoryMappedFileAccess.ReadWrite)
                    : MemoryMappedFile.OpenExisting(this.DL_MAPPING_OBJECT, MemoryMappedFileRights.ReadWrite);
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップオープン失敗。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        #endregion

        #region "IDisposable メソッド"

        /// <summary>
        /// オブジェクト资源の解放
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The handles are already closed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~MemoryMap()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// 内部メソッド解放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Fields are nulled and zeroed after release, so a second Dispose call finds
                // nothing to release.
                if (_mappedFile != null)
                {
                    _mappedFile.Dispose();
                    _mappedFile = null;
                }
                if (_mutex != IntPtr.Zero)
                {
                    //ミューテックスハンドルの解放
                    NativeMethods.CloseHandle(_mutex);
                    _mutex = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ解放失敗。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }
        }

        #endregion

        #region "メモリ読み込み"

        /// <summary>
        /// 生存監視カウンタ取得
        /// </summary>
        /// <returns>成否（true：変更あり、false：変更なし）</returns>
        public bool CheckRunCounter()
        {
            bool ret = false;

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(typeof(uint))];
                this.ReadMemoryMap(ref buffer, this.OFFSET_RUN_COUNTER, buffer.Length);
                uint val = BitConverter.ToUInt32(buffer, 0);
                // Change detection against the last value seen: with 5 cached and 6 in the map,
                // the call returns true and caches 6; the next call with 6 still there returns
                // false. Because the cache starts at 0, the first call returns true whenever the
                // map holds anything but 0.
                if (val != this._memoryDownload.RunCounter)
                {
                    ret = true;
                    this._memoryDownload.RunCounter = val;
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。生存監視カウンタ。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// シャットダウンリクエスト取得
        /// </summary>
        /// <returns>成否（true：リクエストあり、false：リクエストなし）</returns>
        public bool CheckShutdownRQ()
        {
            bool ret = false;

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(typeof(uint))];
                this.ReadMemoryMap(ref buffer, this.OFFSET_SHUTDOWN_RQ, buffer.Length);
                // Unlike the counters, this is a level rather than an edge: it returns true on
                // every call while the map holds 1. In this class only ResetAllData writes the
                // field back to 0.
                this._memoryDownload.ShutdownRQ = BitConverter.ToUInt32(buffer, 0);
                if (this._memoryDownload.ShutdownRQ == this.VALUE_SHUTDOWN_RQ) { ret = true; }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。シャットダウンリクエスト。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// 登録更新カウンタ取得
        /// </summary>
        /// <returns>成否（true：変更あり、false：変更なし）</returns>
        public bool CheckUpdateSettingCounter()
        {
            bool ret = false;

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(typeof(uint))];
                this.ReadMemoryMap(ref buffer, this.OFFSET_UPDATE_SETTING_COUNTER, buffer.Length);
                uint val = BitConverter.ToUInt32(buffer, 0);
                if (val != this._memoryDownload.UpdateSettingCounter)
                {
                    ret = true;
                    this._memoryDownload.UpdateSettingCounter = val;
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。登録更新カウンタ。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// 通知リクエスト取得
        /// </summary>
        /// <returns>成否（true：変更あり、false：変更なし）</returns>
        public bool CheckNotificationRQ()
        {
            bool ret = false;

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(typeof(uint))];
                this.ReadMemoryMap(ref buffer, this.OFFSET_NOTIFICATION_RQ, buffer.Length);
                this._memoryDownload.NotificationRQ = BitConverter.ToUInt32(buffer, 0);
                // Also a level: true on every call while the map flag is 1, until
                // ClearNotification or ResetAllData writes 0.
                if (this._memoryDownload.NotificationRQ == this.VALUE_NOTIFICATION_RQ) { ret = true; }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。通知。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// 通知取得
        /// </summary>
        /// <param name="id">通知ID</param>
        /// <returns>成否（true：変更あり、false：変更なし）</returns>
        public bool GetNotification(ref uint id)
        {
            bool ret = false;

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(typeof(uint))];
                // The id is read only when the flag is set, in a second locked read; when the flag
                // is clear, id keeps the value the caller passed in. The flag is not cleared here,
                // so the same id comes back on each call until ClearNotification runs.
                this.ReadMemoryMap(ref buffer, this.OFFSET_NOTIFICATION_RQ, buffer.Length);
                this._memoryDownload.NotificationRQ = BitConverter.ToUInt32(buffer, 0);
                if (this._memoryDownload.NotificationRQ == this.VALUE_NOTIFICATION_RQ)
                {
                    this.ReadMemoryMap(ref buffer, this.OFFSET_NOTIFICATION_ID, buffer.Length);
                    id = this._memoryDownload.NotificationId = BitConverter.ToUInt32(buffer, 0);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。通知。{0}", ex.Message), Sys.Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// メモリマップ読み込み
        /// </summary>
        /// <param name="buffer">読み込みバッファ</param>
        /// <param name="offset">読み込みオフセット</param>
        /// <param name="size">読み込みサイズ</param>
        /// <returns></returns>
        private bool ReadMemoryMap(ref byte[] buffer, int offset, int size)
        {
            bool ret = true;
            bool isLock = false;

            try
            {
                // 0xFFFFFFFF is passed as the timeout, the Win32 INFINITE value, so the read waits
                // until the other process releases the mutex.
                NativeMethods.WaitForSingleObject(_mutex, 0xFFFFFFFF);
                // isLock is set only after the wait returns, so finally releases the mutex only
                // when the wait was reached.
                isLock = true;

                // A view over the whole map is opened and closed for each read; the stream starts
                // at map offset 0, so Seek moves it onto the field.
                using (var accessor = _mappedFile.CreateViewStream())
                {
                    accessor.Seek(offset, SeekOrigin.Begin);
                    // Reads size bytes into the start of buffer; the callers pass buffer.Length,
                    // which is four bytes.
                    accessor.Read(buffer, 0, size);
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ読み込み失敗。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }
            finally
            {
                if (isLock) { NativeMethods.ReleaseMutex(_mutex); }
            }

            return ret;
        }

        #endregion

        #region "メモリ書き込み"

        /// <summary>
        /// メモリ初期化
        /// </summary>
        /// <returns></returns>
        public bool ResetAllData()
        {
            this._memoryDownload.RunCounter = 0;
            this._memoryDownload.ShutdownRQ = this.VALUE_SHUTDOWN_NONE;
            this._memoryDownload.UpdateSettingCounter = 0;
            this._memoryDownload.NotificationRQ = this.VALUE_NOTIFICATION_NONE;
            this._memoryDownload.NotificationId = 0;

            // Offset 0 with the full struct size writes every field, so this zeroes the whole
            // shared block. It also restarts the local counters, so the next increment writes 1.
            return this.WriteMemoryMap(0, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryDownload)));
        }

        /// <summary>
        /// 生存監視カウンタ更新
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool IncrementRunCounter()
        {
            bool ret = true;

            try
            {
                // The counter wraps from int.MaxValue back to 1, even though the field is a uint:
                // 2147483646 becomes 2147483647, then 1. Increments therefore never write 0, the
                // value ResetAllData leaves.
                if (this._memoryDownload.RunCounter < int.MaxValue)
                {
                    this._memoryDownload.RunCounter++;
                }
                else
                {
                    this._memoryDownload.RunCounter = 1;
                }
                // Only the four counter bytes are written, so fields that the other process
                // changes in the map are not overwritten with this copy's stale values.
                if (!this.WriteMemoryMap(this.OFFSET_RUN_COUNTER, Marshal.SizeOf(typeof(uint)))) { ret = false; }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。生存監視カウンタ。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// シャットダウンリクエスト更新
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool WriteShutdownRQ()
        {
            bool ret = true;

            try
            {
                // The shutdown flag is only ever raised here, and WriteMemoryMap writes just this
                // field.
                this._memoryDownload.ShutdownRQ = this.VALUE_SHUTDOWN_RQ;
                if (!this.WriteMemoryMap(this.OFFSET_SHUTDOWN_RQ, Marshal.SizeOf(typeof(uint)))) { ret = false; }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。シャットダウンリクエスト。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 登録更新カウンタ更新
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool IncrementUpdateSettingCounter()
        {
            bool ret = true;

            try
            {
                // Same wrap rule as IncrementRunCounter: after int.MaxValue the next value is 1.
                if (this._memoryDownload.UpdateSettingCounter < int.MaxValue)
                {
                    this._memoryDownload.UpdateSettingCounter++;
                }
                else
                {
                    this._memoryDownload.UpdateSettingCounter = 1;
                }
                if (!this.WriteMemoryMap(this.OFFSET_UPDATE_SETTING_COUNTER, Marshal.SizeOf(typeof(uint)))) { ret = false; }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。登録更新カウンタ。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 通知書き込み
        /// </summary>
        /// <param name="id">通知ID</param>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool WriteNotification(uint id)
        {
            bool ret = true;

            try
            {
                this._memoryDownload.NotificationId = id;
                // The id is written before the flag, and the flag only if the id write succeeded,
                // so a reader that sees the flag set in GetNotification finds the new id already
                // in place.
                if (!this.WriteMemoryMap(this.OFFSET_NOTIFICATION_ID, Marshal.SizeOf(typeof(uint)))) { ret = false; }
                if (ret == true)
                {
                    this._memoryDownload.NotificationRQ = this.VALUE_NOTIFICATION_RQ;
                    if (!this.WriteMemoryMap(this.OFFSET_NOTIFICATION_RQ, Marshal.SizeOf(typeof(uint)))) { ret = false; }
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。通知。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 通知クリア
        /// </summary>
        /// <returns>成否（true：成功、false：失敗）</returns>
        public bool ClearNotification()
        {
            bool ret = true;

            try
            {
                // Clears the id and then the flag, each in its own locked write; the flag write is
                // skipped if the id write fails.
                this._memoryDownload.NotificationId = 0;
                if (!this.WriteMemoryMap(this.OFFSET_NOTIFICATION_ID, Marshal.SizeOf(typeof(uint)))) { ret = false; }
                if (ret == true)
                {
                    this._memoryDownload.NotificationRQ = this.VALUE_NOTIFICATION_NONE;
                    if (!this.WriteMemoryMap(this.OFFSET_NOTIFICATION_RQ, Marshal.SizeOf(typeof(uint)))) { ret = false; }
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。通知クリア。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// メモリマップ書き込み
        /// </summary>
        /// <param name="offset">書き込みオフセット</param>
        /// <param name="size">書き込みサイズ</param>
        /// <returns></returns>
        private bool WriteMemoryMap(int offset, int size)
        {
            bool ret = true;
            bool isLock = false;

            try
            {
                // コピー先の byte 配列の準備
                int size_buf = Marshal.SizeOf(typeof(NativeMethods.SharedMemoryDownload));
                // Marshal.StructureToPtr needs unmanaged memory, so the whole struct is marshalled
                // into a CoTaskMem block and then copied into buffer, laid out as it is in the
                // map.
                byte[] buffer = new byte[size_buf];
                // コピー元のポインタを準備
                IntPtr ptr = Marshal.AllocCoTaskMem(size_buf);
                // コピーする
                Marshal.StructureToPtr(this._memoryDownload, ptr, false);
                // byte 配列へコピー
                Marshal.Copy(ptr, buffer, 0, size_buf);
                // コピー元はもう不要
                Marshal.FreeCoTaskMem(ptr);

                // Marshalling happens before the wait, so the mutex is held only for the view
                // write.
                NativeMethods.WaitForSingleObject(this._mutex, 0xFFFFFFFF);
                isLock = true;

                using (var accessor = this._mappedFile.CreateViewStream())
                {
                    accessor.Seek(offset, SeekOrigin.Begin);
                    // buffer holds the entire struct, so the same offset serves as the source
                    // index in buffer and the target position in the map. For example, offset 8
                    // with size 4 copies buffer bytes 8 to 11, the UpdateSettingCounter field,
                    // into map bytes 8 to 11.
                    accessor.Write(buffer, offset, size);
                    // Flush pushes the written bytes to the mapping before the view closes and the
                    // mutex is released.
                    accessor.Flush();
                }
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("メモリマップ書き込み失敗。{0}", ex.Message), Sys.Log.TypeNLog.Error);
                ret = false;
            }
            finally
            {
                if (isLock) { NativeMethods.ReleaseMutex(this._mutex); }
            }

            return ret;
        }

        #endregion
    }
}
