/*
 * Describes an audio stream by encoding name, sample rate, bit depth and channel count, with JSON
 * member names used in definition files. Equals matches this format against an encoding, depth and
 * rate, and FormatStr and GetAudioFormat convert to and from a colon-separated text form. Defaults
 * are 16 kHz 16-bit mono PCM.
 */
using Jp.Co.Telleza.RDService.RDCommon.Properties;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Jp.Co.Telleza.RDService.RDCommon.Audio
{
    [DataContract]
    public class AudioFormat
    {
        /// <summary>
        /// Wildcard value for SampleRate and BitsPerSample, honoured only on the instance side of
        /// Equals.
        /// </summary>
        public static int AnySampleRate { get; } = -1;
        public static int AnyBitsPerSample { get; } = -1;
        [DataMember(Name = "name")]
        public string Encoding { get; set; } = Resources.PcmFormatName;
        [DataMember(Name = "sample_rate")]
        public int SampleRate { get; private set; } = 16000;
        [DataMember(Name = "channel_num")]
        public int ChNum { get; private set; } = 1;
        [DataMember(Name = "bit_depth")]
        public int BitsPerSample { get; private set; } = 16;

        /// <summary>
        /// The channel count is left out, so GetAudioFormat reads such a string back as mono.
        /// </summary>
        public string FormatStr => $"{Encoding}:{BitsPerSample}:{SampleRate}";

        public AudioFormat(string encoding, int sampleRate, int bitsPerSample, int chNum)
        {
            // Only mono or stereo is accepted; sample rate and bit depth are not checked.
            if (1 != chNum && 2 != chNum)
            {
                throw new RDException("PCM number of channel must be 1 or 2.", new ArgumentOutOfRangeException());
            }
            this.Encoding = encoding;
            this.SampleRate = sampleRate;
            this.ChNum = chNum;
            this.BitsPerSample = bitsPerSample;
        }
        private AudioFormat() { }

        /// <summary>
        /// Each access returns a new instance, so changing Encoding on one instance does not affect
        /// others.
        /// </summary>
        public static AudioFormat DefaultPcmFormat => new();
        public static AudioFormat DefaultMulawFormat => new(Resources.MulawFormatName, 8000, bitsPerSample: 8, chNum: 1);

        /// <summary>
        /// Encoding must match exactly. A stored format with rate -1 and depth 16 matches both (its
        /// encoding, 16, 8000) and (its encoding, 16, 44100), but not (its encoding, 8, 8000).
        /// </summary>
        public bool Equals(string encoding, int bitsPerSample, int sampleRate)
        {
            if (this.Encoding != encoding)
            {
                return false;
            }

            if (this.SampleRate != AnySampleRate && this.SampleRate != sampleRate)
            {
                return false;
            }

            if (this.BitsPerSample != AnyBitsPerSample && this.BitsPerSample != bitsPerSample)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects "encoding:bits:rate" with an optional fourth field for channels, which defaults
        /// to 1, so "enc:8:8000:2" gives 8000 Hz 8-bit stereo. Missing fields or non-numeric values
        /// throw.
        /// </summary>
        public static AudioFormat GetAudioFormat(string formatStr)
        {
            var fmt = formatStr.Split(':');

            var ch = fmt.Length > 3 ? int.Parse(fmt[3]) : 1;
            return new AudioFormat(encoding: fmt[0], sampleRate: int.Parse(fmt[2]), bitsPerSample: int.Parse(fmt[1]), ch);
        }

        /// <summary>
        /// Deserialization runs no constructor or field initializer, so this sets the defaults that
        /// members absent from the JSON keep.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            this.Encoding = Resources.PcmFormatName;
            this.SampleRate = 16000;
            this.BitsPerSample = 16;
            this.ChNum = 1;
        }
    }
}
