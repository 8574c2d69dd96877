/*
 * Holds the power threshold the detector compares frames against, and can replace it once using
 * frame powers fed in by Update. Powers above VoicePowerTh count as voice. Powers above 1000 but
 * not above that threshold count as noise, and lower ones are ignored.
 */
using System;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl
{
    /// <summary>
    /// Vad のパワーに関連した処理をまとめたクラス
    /// </summary>
    class VadPower
    {
        public VadPower(double initPower)
        {
            // Both thresholds start at the configured power.
            VadTh = initPower;
            VoicePowerTh = initPower;
        }

        #region プロパティ

        /// <summary>
        /// 音声判定の閾値
        /// </summary>
        public double VadTh { get; set; }

        /// <summary>
        /// 音声判定値を音声の平均にするかどうか
        /// </summary>
        public bool UseFlexTh { get; set; } = true;

        /// <summary>
        /// 最小雑音パワー(1000)
        /// </summary>
        private static int MinNoisePower { get; } = 1000;

        /// <summary>
        /// 音声判定用閾値。
        /// </summary>
        private double VoicePowerTh { get; set; }

        /// <summary>
        /// 音声対数パワー
        /// </summary>
        private double VoiceLogPower { get; set; }

        /// <summary>
        /// ノイズ対数パワー
        /// </summary>
        private double NoiseLogPower { get; set; }

        /// <summary>
        /// 音声平均対数パワー 閾値以上の音声判定回数
        /// </summary>
        private int NumVoice { get; set; }

        /// <summary>
        /// ノイズ対数パワーの算出回数
        /// </summary>
        private int NumNoise { get; set; }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// power を更新する
        /// </summary>
        /// <param name="config"></param>
        /// <param name="power"></param>
        public void Update(VadConf config, double power)
        {
            // The log is taken before classification; a zero power gives negative infinity, which
            // neither branch below keeps.
            double logPower = Math.Log10(power);

            if (power > VoicePowerTh)
            {
                NumVoice++;
                VoiceLogPower += logPower;
            }
            else if (power > MinNoisePower)
            {
                NoiseLogPower += logPower;
                NumNoise++;
                // The check runs only when a noise power arrives, and only while UseFlexTh is set,
                // so the threshold changes at most once. Both counts must exceed MinSpeech, which
                // means 41 each by default.
                if (UseFlexTh && NumVoice > config.MinSpeech && NumNoise > config.MinSpeech)
                {
                    double avVoice = VoiceLogPower / NumVoice;
                    double avNoise = NoiseLogPower / NumNoise;
                    // Averaging the two logs gives the geometric mean of the average voice and
                    // noise powers; average logs of 7 and 5 give 10^6.
                    double threshold = Math.Pow(10, ((avVoice + avNoise) / 2));
                    VadTh = threshold;
                    VoicePowerTh = threshold;
                    UseFlexTh = false;
                    VoiceLogPower = 0;
                    NoiseLogPower = 0;
                    NumVoice = 0;
                    NumNoise = 0;
                }
            }
        }

        #endregion
    }
}
