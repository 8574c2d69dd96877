/*
 * Runs the download program's StartDownload once against a temp voice folder, which holds a config
 * and a settings file with device cooperation turned on. It then reads back what the job left in
 * temp/download. The expected completion date is the day before the settings' start date, so that
 * the first download begins on the start date.
 */
extern alias download;

using System;
using System.IO;
using download::VR_RS100_Download.Info;
using download::VR_RS100_Download.Logic;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>The download program's device job started on a new voice folder (Download.StartDownload), from the files it reads.</summary>
    public class DownloadStartTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-dl-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Removes the whole temp tree, including the database the job created.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void FirstStartMakesTheListDatabaseAndBeginsOnTheStartDate()
        {
            // The service's download folder, its config and the settings file it writes for the download program.
            string folder = Path.Combine(_dir, "temp", "download");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(_dir, "VR_RS100.config"), "{\"voicePath\":\"" + _dir + "\"}");
            File.WriteAllText(Path.Combine(_dir, "setting.json"), "{\"system_settings\":{\"network\":{\"extension_number\":\"201\"," +
                "\"caltevex_cooperation\":{\"usage\":1,\"start_date\":20240105,\"business_phone_cooperation\":{\"ip_address\":\"127.0.0.1\",\"port\":2121}}}}}");

            Download job = new Download();
            try
            {
                Assert.True(job.StartDownload(new InfoSetting(Path.Combine(_dir, "setting.json")), new InfoConfig(Path.Combine(_dir, "VR_RS100.config")), new InfoDownload(), false));
            }
            finally
            {
                // Dispose runs even when StartDownload throws or its assertion fails.
                job.Dispose();
            }

            Assert.True(File.Exists(Path.Combine(folder, "download.db")));
            InfoDownload info = new InfoDownload();
            Assert.True(info.GetJsonDownload(Path.Combine(folder, "download.json")));
            // Completion is recorded as 20240104, one day before the start date 20240105.
            Assert.Equal("20240104", info.Data.DownloadCompleteDate);
            Assert.Equal(1, info.Data.CooperationUsage);
        }
    }
}
