/*
 * Format codes of a recording as the recognition request names them. The values are those of
 * InfoIndex.TypeRecordingMethod (low bits: codec and rate, 0x80: two channels), so a recording
 * method casts straight to its format.
 */
namespace VRRS100.Logic.Sys
{
    public class VoiceFileHeader
    {
        public enum TypeFormat : long
        {
            mulaw_mono              = 0x02,     //- G.711 μ-law 8kHz 8bit モノラル
            PCM16_mono              = 0x03,     //- PCM 8kHz 16bit モノラル
            LinearPCM16_mono        = 0x04,     //- PCM 16kHz 16bit モノラル
            mulaw_8k_mono           = 0x82,     //- G.711 μ-law 8kHz 8bit ステレオ
            PCM16_8k_mono           = 0x83,     //- PCM 8kHz 16bit ステレオ
            LinearPCM16_16k_mono    = 0x84,     //- PCM 16kHz 16bit ステレオ
        }
    }
}
