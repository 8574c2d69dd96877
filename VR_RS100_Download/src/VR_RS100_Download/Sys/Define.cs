/*
 * Names under which the download worker reads the cooperation usages, device types and alarm
 * codes; the values are the ones the form declares (VR_RS100_Download constants). The cloud
 * storage's entry attributes are read as Windows file attribute values.
 */
namespace VR_RS100_Download.Sys
{
    /// <summary>
    /// 連携(Usage)
    /// </summary>
    public static class DEFINE_Usage
    {
        public const int _NxCursor = VR_RS100_Download.CALTEVEX_COOPERATION_BUSINESS_PHONE;
        public const int _ZHybridWorkFx = VR_RS100_Download.CALTEVEX_COOPERATION_COWORKSTORAGE;
        public const int _ZVirtualOffice = VR_RS100_Download.CALTEVEX_COOPERATION_OMAKASESTORAGE;
    }

    /// <summary>
    /// 機器の種類
    /// </summary>
    public static class DEFINE_MainDeviceType
    {
        public const int _Unconfirmed = VR_RS100_Download.MAIN_DEVICE_TYPE_NONE;
        public const int _TypeSM = VR_RS100_Download.MAIN_DEVICE_TYPE_SM;
        public const int _TypeSM2 = VR_RS100_Download.MAIN_DEVICE_TYPE_SM_TLS13;
        public const int _TypeL = VR_RS100_Download.MAIN_DEVICE_TYPE_L;
    }

    /// <summary>
    /// 機器警報通知コード
    /// </summary>
    public static class DEFINE_EventData
    {
        public static class _NTTcooperation
        {
            public const uint _ConnectErr = VR_RS100_Download.ALARM_CODE_CONNECTION_ERROR_BUSINESS_PHONE;
            public const uint _Connect = VR_RS100_Download.ALARM_CODE_CONNECTION_RESTORED_BUSINESS_PHONE;
            public const uint _AuthenticationErr = VR_RS100_Download.ALARM_CODE_CONNECTION_ERROR_CLOUD;
            public const uint _AuthenticationOk = VR_RS100_Download.ALARM_CODE_CONNECTION_RESTORED_CLOUD;
            public const uint _DownloadErr = VR_RS100_Download.ALARM_CODE_FAILED_FILE_DOWNLOAD;
            public const uint _DatabaseErr = VR_RS100_Download.ALARM_CODE_ERROR_DATABASE;
        }
    }

    /// <summary>
    /// クラウドストレージのエントリ属性（Windows のファイル属性値: フォルダ=Directory、ファイル=Normal）
    /// </summary>
    public static class DEFINE_CfsEntryAttributes
    {
        public const long _Folder = (long)System.IO.FileAttributes.Directory;
        public const long _File = (long)System.IO.FileAttributes.Normal;
    }
}
