/*
 * Drives one model-creation cycle of RubyDictationModel against a local HttpListener that plays
 * the model service. The test points the service's static config at a temp folder and at the
 * listener. It then seeds the settings database with a base model, a selected built model and a
 * successor marked for creation. CreateModelProcessing is called once per queued status answer.
 * The test checks the requests the job sent and that the rows' selection states were switched over
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using VRRS100;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Transcribe;
using Xunit;

// The tests set the service's static config (VR_RS100.ConfigData) for their own voice folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VRRS100.Tests
{
    /// <summary>The language-model job's polling step (RubyDictationModel.CreateModelProcessing) on the model service's answers.</summary>
    public class LanguageModelJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-lm-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Holds the method and path of each request in arrival order; the listener thread writes
        /// it and the test reads it.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// Holds one status body for each expected Status request; the test enqueues each body just
        /// before the polling call that needs it.
        /// </summary>
        private readonly Queue<string> _status = new Queue<string>();

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_dir, true);
        }

        /// <summary>Answers as the model service does: the queued status JSON (camelCase) for GET .../Status, 200 for anything else.</summary>
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and that ends this thread.
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                lock (_requests) { _requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath); }
                // Only Status paths take a queued answer; every other request gets an empty body
                // with the default 200 status.
                byte[] body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath.EndsWith("/Status") ? _status.Dequeue() : "");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        [Fact]
        public void BuiltModelIsInstalledSelectedAndSupersedesTheOldOne()
        {
            int port = CtiJobTests.FreePort();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            // The service's build output, found five levels above the test's base directory.
            string build = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "VRRS100", "bin", "Debug", "net48");
            Directory.CreateDirectory(Path.Combine(_dir, "Setting"));
            File.Copy(Path.Combine(build, SQLiteDB.DATABASE_FILE_SETTING), Path.Combine(_dir, "Setting", SQLiteDB.DATABASE_FILE_SETTING));
            // Made without running its constructor; its private _rs100Config is then set by
            // reflection so that it holds only the voice folder and the model service URL.
            InfoConfig config = (InfoConfig)FormatterServices.GetUninitializedObject(typeof(InfoConfig));
            JsonConfig data = new JsonConfig { VoicePath = _dir, NetWork = new ConfigNetWork { UrlRubyDictationModel = string.Format("http://127.0.0.1:{0}/", port) } };
            typeof(InfoConfig).GetField("_rs100Config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, data);
            VR_RS100.ConfigData = config;
            // The settings database is opened with the SHA-256 password derived from the seed.
            string password = new Function().GetSHA256Password(Function.DbPasswordSeed);

            // The base model's copy, a built model in use and its successor queued for creation (selected).
            SQLiteDB db = new SQLiteDB();
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, db.ConnectionOpen(SQLiteDB.DATABASE_FILE_SETTING, password));
            db.BeginTransaction();
            db.InsertUserLanguageModel(InfoSetting.TypeLM_ModelType.BaseLM, 0, "ja_telleza_draviria", "ja_telleza_draviria", InfoSetting.TypeLM_ModelSelect.None);
            // Rows 2 and 3 name the base model as their base; _2 is marked Select_Creating, which
            // GetDatabaseModel treats as a model being built.
            db.InsertUserLanguageModel(InfoSetting.TypeLM_ModelType.UserLM, 0, "ja_telleza_draviria_1", "ja_telleza_draviria", InfoSetting.TypeLM_ModelSelect.Select);
            db.InsertUserLanguageModel(InfoSetting.TypeLM_ModelType.UserLM, 0, "ja_telleza_draviria_2", "ja_telleza_draviria", InfoSetting.TypeLM_ModelSelect.Select_Creating);
            Assert.Equal(SQLiteDB.TypeSqliteErrorCode.Success, db.CommitTransaction());
            db.ConnectionClose();

            RubyDictationModel model = new RubyDictationModel { DatabasePassword = password };
            Assert.True(model.GetDatabaseModel());
            Assert.True(model.IsCreateingModel);
            _status.Enqueue("{\"model\":\"ja_telleza_draviria_2\",\"available\":false,\"status\":\"building\",\"progress\":40}");
            // Status building at 40%: nothing changes and creation is still in progress.
            Assert.False(model.CreateModelProcessing());
            Assert.True(model.IsCreateingModel);
            _status.Enqueue("{\"model\":\"ja_telleza_draviria_2\",\"available\":true,\"status\":\"available\",\"progress\":100}");
            // Status available: creation ends without an error.
            Assert.False(model.CreateModelProcessing());
            Assert.False(model.IsCreateingModel);
            Assert.False(model.Error);
            // Each polling call asks for the status once, and the available answer is followed by
            // a PUT on the model's path.
            Assert.Equal(new[] { "GET /RubyDictationBuildLM/Draviria/ja_telleza_draviria_2/Status", "GET /RubyDictationBuildLM/Draviria/ja_telleza_draviria_2/Status",
                "PUT /RubyDictationBuildLM/Draviria/ja_telleza_draviria_2" }, _requests.ToArray());

            List<InfoSetting.TableUserLanguageModel> rows = new List<InfoSetting.TableUserLanguageModel>();
            db.ConnectionOpen(SQLiteDB.DATABASE_FILE_SETTING, password);
            db.SelectUserLanguageModel(ref rows, true);
            db.ConnectionClose();
            Dictionary<string, long> select = new Dictionary<string, long>();
            // Keyed by model name, so a later row with the same name replaces an earlier one.
            rows.ForEach(r => select[r.ModelName] = r.ModelSelect);
            Assert.Equal((long)InfoSetting.TypeLM_ModelSelect.None, select["ja_telleza_draviria"]);
            // The previously selected model is marked for deletion, the new one is selected, and
            // the base model stays unselected.
            Assert.Equal((long)InfoSetting.TypeLM_ModelSelect.Deleteing, select["ja_telleza_draviria_1"]);
            Assert.Equal((long)InfoSetting.TypeLM_ModelSelect.Select, select["ja_telleza_draviria_2"]);
        }
    }
}
