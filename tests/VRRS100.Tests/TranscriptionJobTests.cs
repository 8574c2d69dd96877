using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using VRRS100;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Server;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Transcribe;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>
    /// The recording-intake and transcription job: a recording in temp\download is indexed by the file server,
    /// transcribed through the built RDService (stand-in model and decoder) and its result stored in the index database.
    /// </summary>
    public class TranscriptionJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-job-" + Guid.NewGuid().ToString("N"));
        private Process _rdService;

        public void Dispose()
        {
            if (_rdService != null && !_rdService.HasExited) { _rdService.Kill(); _rdService.WaitForExit(); }
            Directory.Delete(_dir, true);
        }

        internal static void Run(string file, string args)
        {
            using (Process ps = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                ps.WaitForExit();
                Assert.Equal(0, ps.ExitCode);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordingInDownloadFolderIsIndexedAndTranscribed(bool engineStartsAfterTheTask)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SpeechFamily.sln"))) root = Path.GetDirectoryName(root);

            // RDService from its build output on a free port, with the stand-in model of the container the service names.
            Run("bash", string.Format("\"{0}\" Draviria", Path.Combine(root, "stubs", "decoder", "install-model.sh")));
            int port = CtiJobTests.FreePort();
            string dll = Path.Combine(root, "Jp.Co.Telleza.RDService", "bin", "Debug", "net10.0", "RDService.dll");
            Action startEngine = () =>
            {
                _rdService = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --urls http://127.0.0.1:{1}", dll, port)) { UseShellExecute = false, RedirectStandardOutput = true });
                _rdService.BeginOutputReadLine();
                for (int i = 0; ; i++)
                {
                    try { new WebClient().DownloadString(string.Format("http://127.0.0.1:{0}/RubyDictationService/recognition/summary/-/-", port)); break; }
                    catch (WebException) when (i < 150) { Thread.Sleep(200); }
                }
            };
            if (!engineStartsAfterTheTask) startEngine();

            // The voice folder as InitProcess leaves it, and a stereo mu-law recording named as the devices name it:
            // 500 Hz on channel 0 and 1100 Hz on channel 1 are the stand-in model's 天気 and 田中.
            string build = Path.Combine(root, "VRRS100", "bin", "Debug", "net48");
            Directory.CreateDirectory(Path.Combine(_dir, "Setting"));
            Directory.CreateDirectory(Path.Combine(_dir, "VoiceToc"));
            Directory.CreateDirectory(Path.Combine(_dir, "temp", "download"));
            File.Copy(Path.Combine(build, SQLiteDB.DATABASE_FILE_SETTING), Path.Combine(_dir, "Setting", SQLiteDB.DATABASE_FILE_SETTING));
            File.Copy(Path.Combine(build, SQLiteDB.DATABASE_FILE_INDEX), Path.Combine(_dir, "VoiceToc", SQLiteDB.DATABASE_FILE_INDEX));
            DateTime start = DateTime.Now.AddMinutes(-1);
            string name = string.Format("0312345678_09012345678_1001_0_{0:yyyyMMddHHmmss}_{1:yyyyMMddHHmmss}_zx2sme_01_000001_0001.wav", start, start.AddSeconds(10));
            Run("sox", string.Format("-n -r 8000 -c 2 -e mu-law \"{0}\" synth 0.8 sine 500 sine 1100 pad 0.3 0.5", Path.Combine(_dir, "temp", "download", name)));

            // Config (defaults of CheckConfig, RDService's URL) and settings of the master database, as InitProcess reads them.
            JsonConfig json = new JsonConfig { VoicePath = _dir };
            InfoConfig config = (InfoConfig)FormatterServices.GetUninitializedObject(typeof(InfoConfig));
            typeof(InfoConfig).GetField("_rs100Config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, json);
            Assert.True((bool)typeof(InfoConfig).GetMethod("CheckConfig", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(config, new object[] { json }));
            json.NetWork.UrlRubyDictation = string.Format("ws://127.0.0.1:{0}/", port);
            VR_RS100.ConfigData = config;
            VR_RS100._fileServer = new FileServer();
            string password = new Function().GetSHA256Password(Function.DbPasswordSeed);
            SQLiteDB sqlite = new SQLiteDB();
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, sqlite.ConnectionOpen(SQLiteDB.DATABASE_FILE_SETTING, password));
            VR_RS100.SettingData = new InfoSetting();
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, VR_RS100.SettingData.GetAllSettings(sqlite));
            sqlite.ConnectionClose();
            PropertyInfo status = typeof(VR_RS100).GetProperty("MainStatus");
            status.SetValue(null, VR_RS100.TypeMainStatus.Start);

            // The tasks TaskManagement starts, then one run of the file server.
            CancellationTokenSource cancel = new CancellationTokenSource();
            Task<int> database = Task.Run(() => TaskIndexDBWrite.TaskDatabaseMain(cancel.Token, password));
            Task<int> transcribe = Task.Run(() => TaskTranscribe.TaskTranscribeMain(cancel.Token, password));
            VR_RS100._fileServer.FileServerMain();
            // The engine unreachable when the task first connects: the task connects again once it is up.
            if (engineStartsAfterTheTask) { Thread.Sleep(2000); startEngine(); }

            List<InfoIndex> rows = new List<InfoIndex>();
            bool indexedFirst = false;
            try
            {
                for (int i = 0; i < 600 && (rows.Count == 0 || rows[0].TranscribeResult != InfoIndex.TypeTranscribeResult.Transcribed); i++)
                {
                    Thread.Sleep(100);
                    rows.Clear();
                    Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, sqlite.ConnectionOpen(SQLiteDB.DATABASE_FILE_INDEX, password));
                    sqlite.SelectIndex(ref rows, 20000101000000, 20991231000000);
                    sqlite.ConnectionClose();
                    indexedFirst |= rows.Count == 1 && rows[0].TranscribeResult == InfoIndex.TypeTranscribeResult.NoTranscribe;
                }
            }
            finally
            {
                cancel.Cancel();
                Task.WaitAll(new Task[] { database, transcribe }, 20000);
                status.SetValue(null, VR_RS100.TypeMainStatus.Stop);
            }

            // One row, indexed first and then transcribed, with each channel's words; the recording moved from temp\download to Voice\<day>.
            Assert.True(indexedFirst);
            InfoIndex row = Assert.Single(rows);
            Assert.Equal(InfoIndex.TypeTranscribeResult.Transcribed, row.TranscribeResult);
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, sqlite.ConnectionOpen(SQLiteDB.DATABASE_FILE_INDEX, password));
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, sqlite.SelectIndex(ref row));
            sqlite.ConnectionClose();
            Assert.Equal("天気", row.Keywords1);
            Assert.Equal("田中", row.Keywords2);
            Assert.Equal(start.ToString("yyyyMMdd") + "\\" + name, row.FileName);
            Assert.True(File.Exists(Path.Combine(_dir, "Voice", start.ToString("yyyyMMdd"), name)));
            Assert.Empty(Directory.GetFiles(Path.Combine(_dir, "temp", "download")));
        }
    }
}
