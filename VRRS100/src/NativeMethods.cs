/*
 * The service's own P/Invoke layer: the Win32 calls and structures that VR_RS100 (service status),
 * FileServer and Function (starting the download program in the console user's session), Share
 * (network drive), VoiceConverter and MemoryMap (named mutex and the layouts of the shared memory)
 * use. The shared-memory structures give the byte layout that the offsets in VoiceConverter and
 * MemoryMap index into.
 */
using System;
using System.Runtime.InteropServices;

namespace VRRS100
{
    internal static partial class NativeMethods
    {
        #region "サービス"

        /// <summary>
        /// Values match the Win32 current-state codes 1 to 7; a uint base keeps the field a
        /// four-byte DWORD inside ServiceStatus.
        /// </summary>
        public enum ServiceState : uint
        {
            SERVICE_STOPPED = 0x00000001,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_RUNNING = 0x00000004,
            SERVICE_CONTINUE_PENDING = 0x00000005,
            SERVICE_PAUSE_PENDING = 0x00000006,
            SERVICE_PAUSED = 0x00000007,
        }

        /// <summary>
        /// Seven four-byte fields in Win32 SERVICE_STATUS order, 28 bytes, so the field order must
        /// not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceStatus
        {
            public uint dwServiceType;
            public ServiceState dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            /// <summary>
            /// During a pending state the checkpoint has to grow on each report and the wait hint
            /// must cover the time until the next report.
            /// </summary>
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        /// <summary>
        /// The handle must be the one returned when the service control handler was registered;
        /// false means failure, with the reason in the last Win32 error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        #endregion

        #region "プロセス起動"

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before the call.
            /// </summary>
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of this struct, or the call fails.
            /// </summary>
            public uint cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            /// <summary>
            /// These flags select which of the fields below the system reads; wShowWindow, for
            /// example, is read only when the show-window flag is set.
            /// </summary>
            public uint dwFlags;
            public ushort wShowWindow;
            public ushort cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// The call returns both handles open, so each needs CloseHandle even when the process
        /// itself is not awaited.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        /// <summary>
        /// Returns 0xFFFFFFFF when no session is attached to the console.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// The result is a Win32 BOOL (nonzero on success), and the token it returns must be closed
        /// with CloseHandle.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern int WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        /// <summary>
        /// An environment block made by CreateEnvironmentBlock is Unicode, so the creation flags
        /// must then include CREATE_UNICODE_ENVIRONMENT.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        /// <summary>
        /// Each block made here must be released with DestroyEnvironmentBlock.
        /// </summary>
        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        #endregion

        #region "ネットワークドライブ"

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// The password comes before the user name. The result is the error code itself (0 on
        /// success), so no last error is recorded.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetCancelConnection2(string lpName, int dwFlags, bool fForce);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        #endregion

        #region "ミューテックス"

        /// <summary>
        /// A name that already exists yields a handle to the existing mutex, with
        /// ERROR_ALREADY_EXISTS as the last error; a zero handle means failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        /// <summary>
        /// Returns 0 when the wait gets the mutex, 0x80 when the previous owner exited without
        /// releasing it (ownership still passes), and 0x102 on timeout.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        /// <summary>
        /// Only the owning thread can release the mutex.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReleaseMutex(IntPtr hMutex);

        #endregion

        #region "共有メモリ"

        /// <summary>
        /// ダウンロード連携（MemoryMap）：uint 5個
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SharedMemoryDownload
        {
            /// <summary>
            /// Packed with no padding at byte offsets 0, 4, 8, 12 and 16, 20 bytes in all.
            /// </summary>
            public uint RunCounter;
            public uint ShutdownRQ;
            public uint UpdateSettingCounter;
            public uint NotificationRQ;
            public uint NotificationId;
        }

        /// <summary>
        /// VoiceConverter連携：音声パス(260) + Port(260) + DataIndex(264) + RecordingMethod(268)
        /// + 予備(240)、512から音声データ10個
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SharedMemoryVoiceConverter
        {
            /// <summary>
            /// The ANSI terminator uses one of the 260 bytes, so a path keeps at most 259
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string VoicePath;
            public int Port;
            public int DataIndex;
            public int RecordingMethod;
            /// <summary>
            /// The reserve fills bytes 272 to 511, which places VoiceData exactly at 512.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 240)]
            public byte[] Reserve;
            /// <summary>
            /// Each element is 65552 bytes, so element k begins at 512 + k × 65552; for k = 2 that
            /// is 131616, and its Buffer begins 8 bytes later at 131624.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public SharedMemoryVoiceData[] VoiceData;
        }

        /// <summary>
        /// 音声データ1秒分：使用可否 + サイズ + バッファ(65536) + 予備(8)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SharedMemoryVoiceData
        {
            public int Enabled;
            public int Size;
            /// <summary>
            /// One second of 16 kHz 16-bit stereo is 64000 bytes, which fits in 65536, and Size
            /// gives how many of those bytes are valid.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65536)]
            public byte[] Buffer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserve;
        }

        #endregion
    }
}
