using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>
    /// The CTI API job: the service started as the README starts it (mono-service on a copy of its build output, its own
    /// config on free ports) lists a recording it took in on the CTI port to a request with the API key, and to none
    /// without it, also when the config lets several clients in (multiClient).
    /// </summary>
    public class CtiJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-cti-" + Guid.NewGuid().ToString("N"));
        private Process _service;

        public void Dispose()
        {
            if (_service != null && !_service.HasExited) { _service.Kill(); _service.WaitForExit(); }
            Directory.Delete(_dir, true);
        }

        /// <summary>A loopback port nothing listens on now (the job tests' services and stand-ins take one each).</summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>POSTs a JSON body (with the x-apikey header when a key is given); the status code and the body.</summary>
        private static Tuple<int, string> Post(string url, string body, string key)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            if (key != null) req.Headers.Add("x-apikey", key);
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            HttpWebResponse res;
            try { res = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { res = (HttpWebResponse)ex.Response; }
            using (res)
            using (StreamReader r = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                return Tuple.Create((int)res.StatusCode, r.ReadToEnd());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordGetOnTheCtiPortListsTheIndexRowsForTheApiKey(bool multiClient)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SpeechFamily.sln"))) root = Path.GetDirectoryName(root);
            string app = Path.Combine(_dir, "app");
            Directory.CreateDirectory(app);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "VRRS100", "bin", "Debug", "net48")))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            string voice = Path.Combine(_dir, "voice");
            string api = string.Format("http://127.0.0.1:{0}/", FreePort()), cti = string.Format("http://127.0.0.1:{0}/", FreePort());
            File.WriteAllText(Path.Combine(app, "VR_RS100.config"), "{\"voicePath\":\"" + voice + "\",\"netWork\":{\"urlApiWVP\":\"" + api + "\",\"urlApiCTI\":\"" + cti +
                "\",\"urlRubyDictation\":\"ws://127.0.0.1:" + FreePort() + "/\",\"urlRubyDictationModel\":\"http://127.0.0.1:" + FreePort() + "/\",\"multiClient\":" + (multiClient ? "true" : "false") + "}}");

            ProcessStartInfo start = new ProcessStartInfo("mono-service", string.Format("--debug \"-d:{0}\" \"-l:{1}\" VR-RS100-Server.exe", app, Path.Combine(_dir, "svc.lock")))
                { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "1";
            _service = Process.Start(start);
            _service.BeginOutputReadLine();
            Tuple<int, string> network = null;
            for (int i = 0; network == null; i++)
            {
                try { network = Post(api + "setting/get", "{\"type\":\"network\"}", null); }
                catch (WebException) when (i < 300) { Thread.Sleep(100); }
            }

            // External cooperation on, with a primary API key, through the API port's setting/set of network.
            JObject data = (JObject)JObject.Parse(network.Item2)["data"];
            data["external_cooperation"]["usage"] = 1;
            data["external_cooperation"]["api_key"]["primary"] = "cti-test-key";
            Assert.Contains("\"error\":0", Post(api + "setting/set", new JObject { ["type"] = "network", ["data"] = data }.ToString(), null).Item2);

            // A recording in temp/download, which the file server takes into the index.
            Directory.CreateDirectory(Path.Combine(voice, "temp", "download"));
            string name = "0312345678_09012345678_1001_0_20261215213000_20261215213010_zx2sme_01_000001_0001.wav";
            TranscriptionJobTests.Run("sox", string.Format("-n -r 8000 -c 2 -e mu-law \"{0}\" synth 1 sine 500 sine 1100", Path.Combine(voice, "temp", name)));
            File.Move(Path.Combine(voice, "temp", name), Path.Combine(voice, "temp", "download", name));

            JArray rows = new JArray();
            for (int i = 0; i < 300 && rows.Count == 0; i++)
            {
                Thread.Sleep(100);
                Tuple<int, string> got = Post(cti + "record/get", "{\"type\":\"range\",\"data\":\"0,0\"}", "cti-test-key");
                Assert.Equal(200, got.Item1);
                rows = JObject.Parse(got.Item2)["data"] as JArray ?? new JArray();
            }
            JToken row = Assert.Single(rows);
            Assert.Equal(20261215213000, (long)row["RecStartDateTime"]);
            Assert.Equal("20261215\\" + name, (string)row["FileName"]);
            Assert.Equal(401, Post(cti + "record/get", "{\"type\":\"range\",\"data\":\"0,0\"}", null).Item1);
        }
    }
}
