/*
 * One run of samples sharing a voice or silence state, placed in both the input and output
 * timelines; silence adds no output length.
 */
namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    class VadRange
    {
        public bool IsActive { get; set; }
        public long AudioStart { get; set; }
        public long AudioEnd => AudioStart + Length;
        public long VadStart { get; set; }
        public long VadEnd => IsActive ? VadStart + Length : VadStart;
        public long Length { get; set; }
    }
}
