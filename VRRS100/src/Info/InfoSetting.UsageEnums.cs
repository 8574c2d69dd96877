/*
 * Codes of the on/off settings that the InfoSetting getters compare with. CheckSettingEnabled
 * accepts only 0 and 1 for each of them, and AutomaticTextSaving.Select 0 is the local folder.
 */
namespace VRRS100.Info
{
    public partial class InfoSetting
    {
        /// <summary>ファイル保存期間 使用状態</summary>
        public enum TypeFileSavePeriodUsage : long
        {
            Unused          = 0,       //- 未使用
            Used            = 1,       //- 使用
        }

        /// <summary>通信ログ</summary>
        public enum TypeCommunicationLog : long
        {
            Unused          = 0,       //- 未使用
            Used            = 1,       //- 使用
        }

        /// <summary>外部連携 使用状態</summary>
        public enum TypeExternalCooperationUsage : long
        {
            Unused          = 0,       //- 未使用
            Used            = 1,       //- 使用
        }

        /// <summary>算用数字 マスク</summary>
        public enum TypeArabicNumeralMasking : long
        {
            Unused          = 0,       //- 未使用
            Used            = 1,       //- 使用
        }

        /// <summary>人名カタカナ変換</summary>
        public enum TypeKatakanaConversion : long
        {
            NotConduct      = 0,       //- 実施しない
            Conduct         = 1,       //- 実施する
        }

        /// <summary>フィラー削除</summary>
        public enum TypeRemoveFiller : long
        {
            NotConduct      = 0,       //- 実施しない
            Conduct         = 1,       //- 実施する
        }

        /// <summary>句読点付与</summary>
        public enum TypeAddPunctuation : long
        {
            NotConduct      = 0,       //- 実施しない
            Conduct         = 1,       //- 実施する
        }

        /// <summary>自動テキスト保存 保存先</summary>
        public enum TypeAutomaticTextSavingSelect : long
        {
            Local           = 0,       //- ローカル
            Network         = 1,       //- ネットワーク
        }
    }
}
