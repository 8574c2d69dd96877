/*
 * Wraps one fixed-size chunk of 16-bit audio with its sequence number and decoded samples. It also
 * carries the two marks the detector sets: Detected for a loud frame and Active for a frame to
 * pass on as speech. Power, recomputed on each read, is the value the detector compares with its
 * threshold.
 */
using System;
using System.Collections.Generic;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl
{
    /// <summary>
    /// Vad フレーム
    /// </summary>
    class VadFrame
    {
        #region コンストラクタ

        /// <summary>
        /// VadFrame Constructor
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="frameNo"></param>
        public VadFrame(byte[] frame, int frameNo)
        {
            FrameNo = frameNo;
            Frame = frame;
            var pcm = new List<short>();
            // Each 2-byte pair is read with BitConverter, so in the machine's byte order. The
            // length must be even, or the last segment throws.
            for (int i = 0; i < frame.Length; i += BlockSize)
            {
                pcm.Add(BitConverter.ToInt16(new ArraySegment<byte>(frame, i, BlockSize).ToArray()));
            }
            Pcm = pcm.ToArray();
        }

        #endregion

        #region プロパティ

        public int BlockSize { get; } = 2; // double byte

        /// <summary>
        /// Vad 入力 Frame
        /// </summary>
        public byte[] Frame { get; }

        /// <summary>
        /// バッファ内のデータの vad 用処理データ
        /// </summary>
        public short[] Pcm { get; }

        /// <summary>
        /// Frame から取得するサンプリング数
        /// </summary>
        public int SampleNum => Frame.Length / BlockSize;

        /// <summary>
        /// このフレームの通し番号
        /// </summary>
        public int FrameNo { get; }

        /// <summary>
        /// アクティブかどうか
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// 音声区間が検出されているかどうか
        /// </summary>
        public bool Detected { get; set; }

        /// <summary>
        /// Frame の Pcm の平均値を算出する
        /// </summary>
        public double Mean
        {
            get
            {
                double mean = 0.0f;
                foreach (var elem in Pcm)
                {
                    mean += elem;
                }
                // An empty frame gives NaN.
                return mean / Pcm.Length;
            }
        }

        /// <summary>
        /// Frame の Power を算出する
        /// </summary>
        public double Power
        {
            get
            {
                double mean = Mean;
                double sigma = 0.0f;
                foreach (var elem in Pcm)
                {
                    double tmp = elem - mean;
                    sigma += tmp * tmp;
                }
                // Sum of squared deviations from the mean, not divided by the count, so it grows
                // with frame length. For example, 256 samples each 141 away from the mean give
                // about 5.09e6, just under the 5.12e6 default.
                return sigma;
            }
        }

        #endregion
    }
}
