using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using VRRS100;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>The master databases the build writes beside VR-RS100-Server.exe (from VRRS100/Database/*.sql), as InitProcess checks and reads them.</summary>
    public class MasterDatabaseTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-db-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ShippedDatabasesPassVersionCheckAndSettingsRead()
        {
            // The service's voice folder, holding copies of the build's master databases as MasterDatabaseCopy places them.
            string build = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "VRRS100", "bin", "Debug", "net48");
            Directory.CreateDirectory(Path.Combine(_dir, "Setting"));
            Directory.CreateDirectory(Path.Combine(_dir, "VoiceToc"));
            File.Copy(Path.Combine(build, SQLiteDB.DATABASE_FILE_SETTING), Path.Combine(_dir, "Setting", SQLiteDB.DATABASE_FILE_SETTING));
            File.Copy(Path.Combine(build, SQLiteDB.DATABASE_FILE_INDEX), Path.Combine(_dir, "VoiceToc", SQLiteDB.DATABASE_FILE_INDEX));

            // InfoConfig reads VR_RS100.config beside the entry program (here the test runner): its data is set directly.
            InfoConfig config = (InfoConfig)FormatterServices.GetUninitializedObject(typeof(InfoConfig));
            typeof(InfoConfig).GetField("_rs100Config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, new JsonConfig { VoicePath = _dir });
            VR_RS100.ConfigData = config;
            string password = new Function().GetSHA256Password(Function.DbPasswordSeed);

            MethodInfo versionUp = typeof(VR_RS100).GetMethod("DatabaseVersionUp", BindingFlags.NonPublic | BindingFlags.Instance);
            VR_RS100 service = new VR_RS100();
            Assert.True((bool)versionUp.Invoke(service, new object[] { SQLiteDB.DATABASE_FILE_SETTING, password }));
            Assert.True((bool)versionUp.Invoke(service, new object[] { SQLiteDB.DATABASE_FILE_INDEX, password }));
            Assert.False((bool)versionUp.Invoke(service, new object[] { SQLiteDB.DATABASE_FILE_INDEX, "wrong" }));

            // Every settings query of the start-up read (system, security, speech recognition tables) runs on the shipped schema.
            SQLiteDB sqlite = new SQLiteDB();
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, sqlite.ConnectionOpen(SQLiteDB.DATABASE_FILE_SETTING, password));
            InfoSetting setting = new InfoSetting();
            SQLiteDB.TypeSqliteErrorCode read = setting.GetAllSettings(sqlite);
            sqlite.ConnectionClose();
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, read);
            Assert.Equal(23, setting.GetJsonDataDisplayItem().Length);
        }
    }
}
