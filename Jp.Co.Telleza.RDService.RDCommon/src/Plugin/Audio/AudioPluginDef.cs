/*
 * Describes an audio plugin: the assembly and class to load, and the input formats it accepts.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio
{
    [DataContract]
    public class AudioPluginDef
    {
        /// <summary>
        /// Set only by the constructor; deserialized definitions bypass the constructor and read
        /// false.
        /// </summary>
        public bool IsBuildIn { get; }
        [DataMember(Name = "assembly_name")]
        public string AssemblyName { get; set; } = string.Empty;
        [DataMember(Name = "class_path")]
        public string ClassPath { get; set; } = string.Empty;
        [DataMember(Name = "formats")]
        public List<AudioFormat> Formats { get; set; } = new List<AudioFormat>();

        public AudioPluginDef(bool isBuildIn = false)
        {
            this.IsBuildIn = isBuildIn;
        }

        /// <summary>
        /// True when any listed format matches by encoding, sample rate and bit depth. A listed
        /// rate or depth of -1 matches any value, and channel count is not compared.
        /// </summary>
        public bool Supported(string name, int bitDepth, int sampleRate)
        {
            foreach (var format in Formats)
            {
                if (format.Equals(name, bitDepth, sampleRate))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
