/*
 * Collects interleaved PCM bytes across calls and splits the complete frames into one byte array
 * per channel, keeping any trailing partial frame for the next Split.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jp.Co.Telleza.RDService.RDCommon.Audio
{
    public class AudioSplitter
    {
        public int ChNum { get; }
        public int BytePerSample { get; }
        public int BlockSize { get; }
        byte[] AudioBytes { get; set; } = Enumerable.Empty<byte>().ToArray();

        /// <summary>
        /// bitsPerSample is divided by 8 with the remainder dropped; below 8 bits, BlockSize is 0
        /// and Split throws on division by zero.
        /// </summary>
        public AudioSplitter(int chNum, int bitsPerSample)
        {
            ChNum = chNum;
            BytePerSample = bitsPerSample / 8;
            BlockSize = chNum * BytePerSample;
        }

        public void Add(byte[] srcBytes)
        {
            AudioBytes = AudioBytes.Concat(srcBytes).ToArray();
        }
        public void Clear()
        {
            AudioBytes = Enumerable.Empty<byte>().ToArray();
        }

        /// <summary>
        /// チャンネルごとにデータを分けて返す
        /// 返されたデータリストのインデックスはチャンネルを表す。 (0 : 左チャンネル, 1 : 右チャンネル)
        /// </summary>
        /// <returns>AudioDataを左右チャンネルに分けて返す</returns>
        public List<byte[]> Split()
        {
            // A buffer shorter than one frame yields ChNum empty arrays and stays buffered whole.
            int length = AudioBytes.Length / BlockSize;
            List<byte>[] retLists = new List<byte>[ChNum];
            for (int i = 0; i < ChNum; i++)
            {
                retLists[i] = new List<byte>();
            }

            // Samples are interleaved channel by channel: with 2 channels and 2 bytes per sample,
            // bytes 0-1 go to channel 0 and bytes 2-3 to channel 1, and the pattern repeats every
            // 4 bytes.
            for (int i = 0; i < length * BlockSize; i += BlockSize)
            {
                for (int ch = 0; ch < ChNum; ch++)
                {
                    var start = BytePerSample * ch + i;
                    ArraySegment<byte> bSamples = new ArraySegment<byte>(AudioBytes, start, BytePerSample);
                    retLists[ch].AddRange(bSamples.ToArray());
                }
            }

            // Keeps the leftover partial frame, so 10 bytes with BlockSize 4 split 8 bytes and
            // keep 2.
            AudioBytes = AudioBytes.Skip(length * BlockSize).ToArray();

            var retAudio = new List<byte[]>();
            foreach (var list in retLists)
            {
                retAudio.Add(list.ToArray());
            }
            return retAudio;
        }
    }
}
