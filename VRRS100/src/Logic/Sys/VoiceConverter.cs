/*
 * Keeps a process-local copy of a fixed-layout record that is shared with another process through
 * a named memory-mapped region guarded by a named mutex. CreateMemoryMapFile must run first: it
 * opens the mutex and the map and writes the whole record. Each Write method then updates one
 * field of the local struct and copies only that field's byte range into the map.
 * WriteRecordingMethod sets the per-slot byte count and resets a ring of slots, which
 * AddWriteVoiceData fills and publishes one by one through DataIndex.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Principal;
using static VRRS100.VR_RS100;

namespace VRRS100.Logic.Sys
{
    public class VoiceConverter : IDisposable
    {
        /// <summary>
        /// Handle of the named mutex, IntPtr.Zero until CreateMemoryMapFile succeeds and after
        /// Dispose.
        /// </summary>
        private IntPtr _mutex;
        private MemoryMappedFile _mappedFile;
        /// <summary>
        /// Every write serializes this whole struct, so it must always hold the current value of
        /// every field, not only the one being written.
        /// </summary>
        private NativeMethods.SharedMemoryVoiceConverter _memoryVoiceConverter;
        /// <summary>
        /// The ring slot being filled and the byte position inside it. _size1s is the byte count
        /// that completes a slot, and it stays zero until WriteRecordingMethod sets it.
        /// </summary>
        private int _monitorIndex;
        private int _monitorPointer;
        private int _size1s;

        private string VC_MUTEX_OBJECT = "Fentebex_VoiceConverter_Mutex";
        private string VC_MAPPING_OBJECT = @"Global\Fentebex_VoiceConverter.map";

        /// <summary>
        /// Field layout: the path runs from 0 to 259, then three 4-byte ints sit at 260, 264 and
        /// 268 and end at 272. 240 reserved bytes follow, so the slot area begins at 512.
        /// </summary>
        private int OFFSET_VOICE_PATH = 0;
        private int OFFSET_PORT = 260;
        private int OFFSET_DATA_INDEX = 264;
        private int OFFSET_RECORDING_METHOD = 268;
        private int OFFSET_VOICE_DATA = 512;

        private int VOICE_PATH_SIZE = 260;
        private int VOICE_RESERVE = 240;

        private int VOICE_BUFFER_SIZE_1S = 65536;
        private int VOICE_RESERVE_DATA = 8;
        private int VOICE_DATA_COUNT = 10;

        private int VOICE_DATA_DISABLED = 0;
        private int VOICE_DATA_ENABLED = 1;

        /// <summary>
        /// -1 in DataIndex means no slot is ready.
        /// </summary>
        private int VOICE_DATA_INDEX_NONE = -1;

        // コンストラクタ
        public VoiceConverter()
        {
            _mutex = IntPtr.Zero;
            _mappedFile = null;
            // The arrays are allocated here so that every later StructureToPtr call finds all of
            // them. Port comes from configuration, and DataIndex starts as no slot ready.
            _memoryVoiceConverter = new NativeMethods.SharedMemoryVoiceConverter();
            _memoryVoiceConverter.Port = (int)ConfigData.Data.NetWork.PortVoiceConverter;
            _memoryVoiceConverter.DataIndex = VOICE_DATA_INDEX_NONE;
            _memoryVoiceConverter.RecordingMethod = 0;
            _memoryVoiceConverter.Reserve = new byte[VOICE_RESERVE];
            _memoryVoiceConverter.VoiceData = new NativeMethods.SharedMemoryVoiceData[VOICE_DATA_COUNT];
            for (int i = 0; i < _memoryVoiceConverter.VoiceData.Length; i++)
            {
                _memoryVoiceConverter.VoiceData[i] = new NativeMethods.SharedMemoryVoiceData();
                _memoryVoiceConverter.VoiceData[i].Enabled = VOICE_DATA_DISABLED;
                _memoryVoiceConverter.VoiceData[i].Size = 0;
                _memoryVoiceConverter.VoiceData[i].Buffer = new byte[VOICE_BUFFER_SIZE_1S];
                _memoryVoiceConverter.VoiceData[i].Reserve = new byte[VOICE_RESERVE_DATA];
            }
            _monitorIndex = 0;
            _monitorPointer = 0;
            _size1s = 0;
        }

        // MemoryMapFile作成
        public bool CreateMemoryMapFile()
        {
            try
            {
                // mutex作成
                _mutex = NativeMethods.CreateMutex(IntPtr.Zero, false, VC_MUTEX_OBJECT);
                // The mutex is created without initial ownership; if one with this name already
                // exists, it is opened instead. On failure no map is created.
                if (_mutex == IntPtr.Zero)
                {
                    Log.WriteLog(string.Format("VoiceConverter通信作成失敗。mutex作成失敗。"), Log.TypeNLog.Error);
                    return false;
                }

                // Outside Windows NT the whole record is written immediately, and no access rule
                // is applied.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    // Mono keeps a named map inside its own process and has no access control for
                    // it: the map is a file under /dev/shm, which other processes open by its name.
                    _mappedFile = MemoryMappedFile.CreateFromFile("/dev/shm/" + VC_MAPPING_OBJECT.Substring(VC_MAPPING_OBJECT.LastIndexOf('\\') + 1), FileMode.OpenOrCreate, null, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceConverter)), MemoryMappedFileAccess.ReadWrite);
                    return WriteAllData();
                }
                // MemoryMapFile作成
                _mappedFile = MemoryMappedFile.CreateOrOpen(VC_MAPPING_OBJECT, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceConverter)), MemoryMappedFileAccess.ReadWrite);
                // アクセス権設定
                MemoryMappedFileSecurity mappedFileSecurity = _mappedFile.GetAccessControl();
                // Adds an allow rule giving the Everyone group full control over the map. The
                // Global\ prefix places the name in the namespace shared across sessions.
                mappedFileSecurity.AddAccessRule(new System.Security.AccessControl.AccessRule<MemoryMappedFileRights>("Everyone", MemoryMappedFileRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                _mappedFile.SetAccessControl(mappedFileSecurity);
            }
            catch (Exception e)
            {
                // The mutex handle opened above stays open until Dispose.
                Log.WriteLog(string.Format("メモリマップ作成失敗。{0}", e.Message), Log.TypeNLog.Error);
                return false;
            }

            // データ書込み(全体)
            return WriteAllData();
        }

        // 破棄
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~VoiceConverter()
        {
            Dispose(false);
        }
        /// <summary>
        /// Both resources are nulled after release, so a second call skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (_mappedFile != null)
                {
                    _mappedFile.Dispose();
                    _mappedFile = null;
                }

                if (_mutex != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(_mutex);
                    _mutex = IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("メモリマップ解放失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
        }

        // データ書込み(VoicePath部)
        public bool WriteVoicePath(string path)
        {
            // Only the first 260 bytes of the serialized record reach the map.
            _memoryVoiceConverter.VoicePath = path;
            return WriteMemoryMap(OFFSET_VOICE_PATH, VOICE_PATH_SIZE);
        }

        // データ書込み(Port部)
        public bool WritePort(int port)
        {
            _memoryVoiceConverter.Port = port;
            return WriteMemoryMap(OFFSET_PORT, Marshal.SizeOf(typeof(int)));
        }

        // データ書込み(DataIndex部)
        public bool WriteDataIndex(int index)
        {
            _memoryVoiceConverter.DataIndex = index;
            return WriteMemoryMap(OFFSET_DATA_INDEX, Marshal.SizeOf(typeof(int)));
        }

        // データ書込み(RecordingMethod部)
        public bool WriteRecordingMethod(Info.InfoIndex.TypeRecordingMethod recordingMethod)
        {
            Function function = new Function();

            // A zero result here makes AddWriteVoiceData refuse all data.
            _size1s = function.GetVoiceSize1s(recordingMethod);
            // 音声チャート閲覧中であることを伝える
            WriteDataIndex(VOICE_DATA_INDEX_NONE);
            // 音声データ領域をクリアする
            for(int i = 0; i < _memoryVoiceConverter.VoiceData.Length; i++)
            {
                WriteVoiceDataClear(i);
            }
            _monitorIndex = 0;
            _monitorPointer = 0;

            // RecordingMethod reaches the map last, after DataIndex -1 and every cleared slot, so
            // a reader that sees the new method finds an empty ring.
            _memoryVoiceConverter.RecordingMethod = (int)recordingMethod;
            return WriteMemoryMap(OFFSET_RECORDING_METHOD, Marshal.SizeOf(typeof(int)));
        }

        // 音声データ書込み
        public bool AddWriteVoiceData(byte[] buffer, int size)
        {
            int offset;
            bool ret = true;

            // 音声データではない
            if (_size1s == 0)
            {
                return false;
            }

            // バッファオーバーフローしているので捨てる
            if (_monitorPointer + size > _size1s)
            {
                // 0byteスタートに
                _monitorPointer = 0;
                // A chunk that would pass _size1s is not written at all, and the partly filled
                // slot is abandoned unpublished. With _size1s 32000 and 3000-byte chunks, ten
                // chunks reach 30000, and the eleventh is dropped while the ring moves on.
                _monitorIndex++;
                if (_monitorIndex >= VOICE_DATA_COUNT)
                {
                    _monitorIndex = 0;
                }

                return false;
            }

            try
            {
                // 音声データ書込み
                Array.Copy(buffer, 0, _memoryVoiceConverter.VoiceData[_monitorIndex].Buffer, _monitorPointer, size);
                // A chunk ending exactly on _size1s still fits: 29000 plus 3000 reaches 32000 and
                // publishes the slot. Copying past the 65536-byte slot buffer throws, which is
                // logged and returns false.
                _monitorPointer += size;
                if (_monitorPointer >= _size1s)
                {
                    // 指定byteまで書込んだら
                    // 使用可に
                    _memoryVoiceConverter.VoiceData[_monitorIndex].Enabled = VOICE_DATA_ENABLED;
                    // バッファサイズ
                    _memoryVoiceConverter.VoiceData[_monitorIndex].Size = _monitorPointer;

                    // 音声データ部書込み
                    offset = OFFSET_VOICE_DATA + Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceData)) * _monitorIndex;
                    // Slot 3, for example, starts at 512 plus three slot sizes. The slot is
                    // written before DataIndex, so a reader seeing the new index finds the slot
                    // already in the map.
                    if (!WriteMemoryMap(offset, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceData))))
                    {
                        ret = false;
                    }

                    // 音声データ終了を伝える
                    if (!WriteDataIndex(_monitorIndex))
                    {
                        ret = false;
                    }

                    // 0byteスタートに
                    _monitorPointer = 0;
                    // The ring wraps after the last slot, so a slot's map copy is replaced
                    // VOICE_DATA_COUNT publications later.
                    _monitorIndex++;
                    if (_monitorIndex >= VOICE_DATA_COUNT)
                    {
                        _monitorIndex = 0;
                    }
                }

            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("メモリマップ書き込み失敗。音声データ部。{0}", e.Message), Log.TypeNLog.Error);
                ret = false;
            }

            return ret;
        }

        // 音声データクリア
        public bool WriteVoiceDataClear(int index)
        {
            int offset;

            // index must lie between 0 and VOICE_DATA_COUNT-1; any other value throws here, before
            // any write, and nothing in this method catches it.
            _memoryVoiceConverter.VoiceData[index].Enabled = VOICE_DATA_DISABLED;
            for(int i = 0; i < _memoryVoiceConverter.VoiceData[index].Buffer.Length; i++)
            {
                _memoryVoiceConverter.VoiceData[index].Buffer[i] = 0;
            }
            _memoryVoiceConverter.VoiceData[index].Size = 0;

            // 音声データ部書込み
            offset = OFFSET_VOICE_DATA + Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceData)) * index;
            return WriteMemoryMap(offset, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceData)));
        }

        // データ書込み(全体)
        private bool WriteAllData()
        {
            // Copies the entire serialized record into the map; CreateMemoryMapFile calls this
            // right after opening the map.
            return WriteMemoryMap(0, Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceConverter)));
        }

        // データ書き込み
        private bool WriteMemoryMap(int offset, int size)
        {
            bool mutexLock = false;

            try
            {
                // 書込みデータ取得
                int memorySize = Marshal.SizeOf(typeof(NativeMethods.SharedMemoryVoiceConverter));
                // The whole struct is serialized on every call, even for a 4-byte field, because
                // StructureToPtr works on the complete struct.
                byte[] buffer = new byte[memorySize];
                IntPtr bufferPointer = Marshal.AllocCoTaskMem(memorySize);
                Marshal.StructureToPtr(_memoryVoiceConverter, bufferPointer, false);
                Marshal.Copy(bufferPointer, buffer, 0, memorySize);
                Marshal.FreeCoTaskMem(bufferPointer);

                // mutexロック
                NativeMethods.WaitForSingleObject(_mutex, uint.MaxValue);
                // uint.MaxValue is the Win32 INFINITE wait, so this blocks until the other holder
                // releases the mutex.
                mutexLock = true;

                using (MemoryMappedViewStream mappedStream = _mappedFile.CreateViewStream())
                {
                    // The same offset is used in the buffer and in the view, so the field's bytes
                    // land at their own position and the rest of the map is untouched.
                    mappedStream.Seek(offset, System.IO.SeekOrigin.Begin);
                    mappedStream.Write(buffer, offset, size);
                    mappedStream.Flush();
                }

            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("メモリマップ書き込み失敗。{0}", e.Message), Log.TypeNLog.Error);
                return false;
            }
            finally
            {
                // ReleaseMutex runs only once the wait has been reached, so a failure during
                // serialization releases nothing.
                if (mutexLock)
                {
                    // mutex解放
                    NativeMethods.ReleaseMutex(_mutex);
                }
            }

            return true;
        }
    }
}
