/*
 * Maps positions in the voice-only output back to the input by recording one run of samples for
 * each change between voice and silence. Each add either extends the last run or chains a new run
 * after it, and Sync searches those runs.
 */
using System;
using System.Collections.Generic;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    /// <summary>
    /// VAD plugin に渡した音声の時間と VAD 処理後の音声の時間の同期を取る為の オブジェクト
    /// </summary>
    class SyncTime
    {
        public SyncTime(AudioFormat format)
        {
            Format = format;
        }

        public void AddSilence(int numSample)
        {
            if (Ranges.Count == 0)
            {
                Ranges.Add(CreateRange(false, numSample, null));
            }
            else if (Ranges[^1].IsActive)
            {
                Ranges.Add(CreateRange(false, numSample, Ranges[^1]));
            }
            else
            {
                Ranges[^1].Length += numSample;
            }
        }

        public void AddVoice(int numSample)
        {
            if (Ranges.Count == 0)
            {
                Ranges.Add(CreateRange(true, numSample, null));
            }
            else if (!Ranges[^1].IsActive)
            {
                Ranges.Add(CreateRange(true, numSample, Ranges[^1]));
            }
            else
            {
                Ranges[^1].Length += numSample;
            }
        }

        private VadRange CreateRange(bool isActive, int numSample, VadRange prevRange)
        {
            var newRange = new VadRange
            {
                IsActive = isActive,
                Length = numSample,
            };

            if (prevRange != null)
            {
                // The new run starts where the previous one ended in both timelines; the first run
                // starts at zero in both.
                newRange.AudioStart = prevRange.AudioEnd;
                newRange.VadStart = prevRange.VadEnd;
            }

            return newRange;
        }

        public TimeSpan? Sync(TimeSpan time)
        {
            // Truncates to a whole sample index: 0.25 s at 16000 Hz gives 4000.
            var sampleIndex = (long)(time.TotalSeconds * Format.SampleRate);
            foreach (VadRange range in Ranges)
            {

                // Silent runs have VadEnd equal to VadStart, so only voice runs can match. After
                // 16000 silent and 8000 voice samples, output sample 4000 maps to input sample
                // 20000, which is 1.25 s.
                if (range.VadStart <= sampleIndex && sampleIndex < range.VadEnd)
                {
                    return TimeSpan.FromSeconds((double)(sampleIndex - range.VadStart + range.AudioStart) / Format.SampleRate);
                }
            }
            // A time past the last voice run, or any time before the first add, gives null.
            return null;
        }

        public List<VadRange> Ranges { get; } = new List<VadRange>();
        private AudioFormat Format { get; }
    }
}
