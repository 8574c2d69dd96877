using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl
{
    /// <summary>
    /// vad 設定ファイル
    /// <pre>
    /// #[VAD用パラメータ]： 以前の値は参考用＝以下，フィルタ後の分解能
    /// ＃FFTのフレーム幅と移動量(サンプル)＝デフォルト値
    /// frameshift 256   （２の累乗と言った制約はない）
    /// ＃しきい値
    /// Pth 5.12e6 =26366.4
    /// ＃音声区間の前後のマージン(フレーム単位)
    /// Hmarg 40=1.3秒（フレームシフトによって変わる＝分解能1msのイメージ）
    /// Tmarg 100=2.8秒
    /// ＃音声区間の最小長
    /// Dsize 40=1.3秒 min speech
    /// ＃発話終了判定（silence）を行うまでの無音フレーム数
    /// Dlen 5  ==10以下にすると，無音口パク区間も音声区間とするように作用するので再検討が必要 min silent
    /// </pre>
    /// </summary>
    [DataContract]
    class VadConf
    {
        #region プロパティ

        /// <summary>
        /// FFT のフレーム幅と移動量(サンプル)
        /// </summary>
        [DataMember]
        public int FrameShift { get; set; } = 256;

        /// <summary>
        /// しきい値
        /// </summary>
        [DataMember]
        public double PowerThreshold { get; set; } = 5.12e6;

        /// <summary>
        /// 音声区間の手前マージン(フレーム単位)
        /// </summary>
        [DataMember]
        public int HeadMargin { get; set; } = 40;

        /// <summary>
        /// 音声区間の開始後マージン(フレーム単位)
        /// </summary>
        [DataMember]
        public int TailMargin { get; set; } = 100;

        /// <summary>
        /// 音声区間の最小長
        /// </summary>
        [DataMember]
        public int MinSpeech { get; set; } = 40;

        /// <summary>
        /// 発話終了判定を行うまでの無音フレーム数
        /// </summary>
        [DataMember]
        public int MinSilent { get; set; } = 5;

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 判定開始時点から音声ありの判定と音声区間確定までにかかるフレーム数。
        /// </summary>
        public int DelayFrame => HeadMargin + MinSpeech + 1;

        #endregion
    }
}
