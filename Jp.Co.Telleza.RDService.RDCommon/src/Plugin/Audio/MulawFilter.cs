/*
 * Built-in mu-law input plugin. Open builds a fresh aligning wrapper around a mu-law resampler,
 * and the other methods forward to it. GetPluginInfo describes the plugin as accepting only 8 kHz
 * 8-bit mono mu-law.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Properties;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    public class MulawFilter : IAudioPlugin
    {
        private IAudioPlugin? Filter { get; set; }

        public void Open(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            // Each Open replaces the previous chain, which discards any buffered partial frame.
            this.Filter = new AudioAlignFilter(new MulawResampleFilter());
            this.Filter.Open(inputFormat, outputFormat);
        }

        public byte[]? Apply(byte[]? srcPcm)
        {
            // Returns null until Open has run.
            return this.Filter?.Apply(srcPcm);
        }

        public void Reset()
        {
            this.Filter?.Reset();
        }

        public void Close()
        {
            this.Filter?.Close();
        }

        public static AudioPluginDef GetPluginInfo()
        {
            // AssemblyName is the file name, without extension, of the assembly that holds
            // PcmFilter.
            return new AudioPluginDef(true)
            {
                AssemblyName = Path.GetFileNameWithoutExtension(typeof(PcmFilter).Assembly.Location),
                ClassPath = typeof(MulawFilter).FullName ?? string.Empty,
                Formats = new List<AudioFormat>
                    {
                        new AudioFormat(Resources.MulawFormatName, 8000, bitsPerSample: 8, chNum: 1),
                    }
            };
        }
    }
}
