extern alias download;

using download::VR_RS100_Download.Logic;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>The download program's check of the recording names it lists on a device (Download.CheckFileName).</summary>
    public class DownloadRulesTests
    {
        private const string Name = "0312345678_0901234567_201_1_20240105093000_20240105093512_zx2mme_03_000123_0000.wav";

        private static bool Check(string fileName) => new Download().CheckFileName(fileName.Split('_'), "201");

        [Fact]
        public void DeviceRecordingOfTheExtensionIsTaken()
        {
            Assert.True(Check(Name));
        }

        [Theory]
        [InlineData("0312345678_0901234567_202_1_20240105093000_20240105093512_zx2mme_03_000123_0000.wav")] // another extension
        [InlineData("0312345678_0901234567_201_2_20240105093000_20240105093512_zx2mme_03_000123_0000.wav")] // direction neither 0 nor 1
        [InlineData("0312345678_0901234567_201_1_20240230093000_20240230093512_zx2mme_03_000123_0000.wav")] // 30 February
        [InlineData("0312345678_0901234567_201_1_20240105093512_20240105093000_zx2mme_03_000123_0000.wav")] // ends before it starts
        [InlineData("0312345678_0901234567_201_1_20240105093000_20240105093512_zx2xxx_03_000123_0000.wav")] // unknown device
        [InlineData("0312345678_0901234567_201_1_20240105093000_20240105093512_zx2mme_00_000123_0000.wav")] // channel 00
        [InlineData("0312345678_0901234567_201_1_20240105093000_20240105093512_zx2mme_03_000123_0001.wav")] // other revision
        [InlineData("0312345678_0901234567_201_1_20240105093000_20240105093512_zx2mme_03_000123_0000.mp3")] // not a wav
        [InlineData("0312345678_0901234567_201_1_20240105093000_20240105093512_zx2mme_03_0000.wav")] // a field missing
        public void OtherNamesAreSkipped(string fileName)
        {
            Assert.False(Check(fileName));
        }
    }
}
