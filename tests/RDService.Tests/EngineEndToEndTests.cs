/*
 * Runs the built service as a separate process and talks to it over HTTP and WebSocket on
 * loopback. RDServiceFixture installs the models, picks a free port, starts the service DLL with
 * dotnet and polls the summary endpoint until it answers, and on dispose it kills the whole
 * process tree. TestAudio makes tones, silences, interleaved stereo, PCM and μ-law bytes and WAV
 * files from which the decoder's words are predictable. StreamClient sends one text frame per
 * command and reads one reply frame, streams audio as binary frames, sends "complete" and then
 * collects results. The tests cover format changes on one stream, batch jobs with per-user listing
 * and deletion, each text filter, VAD and per-container logging.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using NAudio.Codecs;
using NAudio.Wave;
using Xunit;

namespace RDService.Tests
{
    /// <summary>
    /// Generated audio (tones and silence) and the stand-in model. The decoder stand-in names a
    /// voiced run of pitch 200 + 100 n Hz with the n-th word of the model's words.txt.
    /// </summary>
    internal static class TestAudio
    {
        /// <summary>
        /// Walks up from the test binaries' directory to the first one holding the solution file,
        /// and repeats the walk on every access.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Join(dir, "SpeechFamily.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>
        /// Installs the stand-in model for a container, as the README says.
        /// </summary>
        public static void InstallModel(string container)
        {
            // The script's exit code is not looked at; only its completion is awaited.
            using var ps = Process.Start("bash", new[] { Path.Join(RepoRoot, "stubs/decoder/install-model.sh"), container });
            ps.WaitForExit();
        }

        /// <summary>
        /// Tones (hz) and silences (hz 0) in a row as 16-bit samples.
        /// </summary>
        public static short[] Tones(int rate, double amp, params (int hz, double sec)[] parts) =>
            parts.SelectMany(p => Enumerable.Range(0, (int)(rate * p.sec)).Select(i => (short)(amp * Math.Sin(2 * Math.PI * p.hz * i / rate)))).ToArray();

        /// <summary>
        /// Interleaves the two channels frame by frame and pads the shorter one with zeros. For
        /// example, left of length 3 and right of length 2 give L0 R0 L1 R1 L2 0.
        /// </summary>
        public static short[] Stereo(short[] left, short[] right) =>
            Enumerable.Range(0, Math.Max(left.Length, right.Length)).SelectMany(i => new[] { i < left.Length ? left[i] : (short)0, i < right.Length ? right[i] : (short)0 }).ToArray();

        /// <summary>
        /// Reinterprets the samples as bytes in the machine's byte order, with no header.
        /// </summary>
        public static byte[] Pcm(short[] samples) => MemoryMarshal.AsBytes<short>(samples).ToArray();

        public static byte[] Mulaw(short[] samples) => samples.Select(MuLawEncoder.LinearToMuLawSample).ToArray();

        /// <summary>
        /// Writing through WaveFileWriter to a temporary file yields a complete WAV file with a
        /// header. The file is read back into memory and deleted.
        /// </summary>
        public static byte[] Wave(WaveFormat format, byte[] data)
        {
            var path = Path.GetTempFileName();
            using (var writer = new WaveFileWriter(path, format)) writer.Write(data, 0, data.Length);
            var wave = File.ReadAllBytes(path);
            File.Delete(path);
            return wave;
        }

        // 今日 は えー 田中 三 百 晴れ
        public static short[] Sentence => Tones(16000, 16000, (0, 0.3), (300, 0.3), (400, 0.3), (1000, 0.3), (1100, 0.3), (700, 0.3), (800, 0.3), (1400, 0.3), (0, 0.5));
    }

    /// <summary>
    /// Starts the built RDService (006's output) on a free port of 127.0.0.1, as the README does.
    /// </summary>
    public class RDServiceFixture : IDisposable
    {
        public string Url { get; }
        private Process Service { get; }

        public RDServiceFixture()
        {
            // The default container, an empty name, and Draviria are installed before the service
            // starts.
            TestAudio.InstallModel("");
            TestAudio.InstallModel("Draviria");
            // Port 0 lets the operating system pick a free port. The listener is stopped so that
            // the service can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"127.0.0.1:{port}/RubyDictationService/";

            var dll = Path.Join(TestAudio.RepoRoot, "Jp.Co.Telleza.RDService/bin/Debug/net10.0/RDService.dll");
            Service = Process.Start(new ProcessStartInfo("dotnet", new[] { dll, "--urls", $"http://127.0.0.1:{port}" }) { RedirectStandardOutput = true });
            using var http = new HttpClient();
            // Up to 150 tries 200 ms apart, about 30 s. Any exception, including a non-success
            // status, counts as not ready yet.
            for (int i = 0; i < 150; i++)
            {
                try { http.GetAsync($"http://{Url}recognition/summary/-/-").Result.EnsureSuccessStatusCode(); return; }
                catch { Thread.Sleep(200); }
            }
            throw new InvalidOperationException("RDService did not start.");
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes the service started.
            Service.Kill(true);
            Service.WaitForExit();
        }
    }

    /// <summary>
    /// Talks to the stream service the way the VR-RS100 client does: one text frame per command and
    /// one reply frame, binary audio, complete, then results until each channel's complete.
    /// </summary>
    internal class StreamClient : IDisposable
    {
        public ClientWebSocket Socket { get; } = new ClientWebSocket();

        public StreamClient(string url) => Socket.ConnectAsync(new Uri(url), default).Wait();

        public string Command(string text)
        {
            Socket.SendAsync(Encoding.ASCII.GetBytes(text), WebSocketMessageType.Text, true, default).Wait();
            return Receive();
        }

        public string Receive()
        {
            // A frame longer than 64 KiB is put together from several reads until EndOfMessage.
            var buffer = new byte[1 << 16];
            var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                // Each read gets its own 30 s timeout. When it runs out, .Result throws, which
                // ends any loop waiting for more results.
                result = Socket.ReceiveAsync(buffer, new CancellationTokenSource(30000).Token).Result;
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return Encoding.UTF8.GetString(message.ToArray());
        }

        /// <summary>
        /// Sends audio and complete; returns every result up to the last channel's complete.
        /// </summary>
        public List<KaldiDraviriaResponse> Recognize(byte[] audio, int chNum)
        {
            // 1600-byte frames are 50 ms of 16 kHz 16-bit mono, or 100 ms of 8 kHz μ-law stereo.
            for (int i = 0; i < audio.Length; i += 1600)
            {
                Socket.SendAsync(audio.AsMemory(i, Math.Min(1600, audio.Length - i)), WebSocketMessageType.Binary, true, default).AsTask().Wait();
            }
            Socket.SendAsync(Encoding.ASCII.GetBytes("complete"), WebSocketMessageType.Text, true, default).Wait();
            var results = new List<KaldiDraviriaResponse>();
            // Every non-complete result (partial, final) is kept as well. The loop ends only after
            // chNum complete messages.
            while (results.Count(x => x.Status == "complete") < chNum)
            {
                results.Add(JsonIO.JsonToObject<KaldiDraviriaResponse>(Receive()));
            }
            return results;
        }

        /// <summary>
        /// Single throws unless exactly one complete result exists for the channel.
        /// </summary>
        public static string Text(List<KaldiDraviriaResponse> results, int ch) => results.Single(x => x.Status == "complete" && x.Ch == ch).Contexts[0].Text;

        public void Dispose() => Socket.Dispose();
    }

    [Collection("Engine")]
    public class EngineEndToEndTests : IClassFixture<RDServiceFixture>
    {
        private RDServiceFixture Service { get; }
        private string StreamUrl(string container) => $"ws://{Service.Url}streamrecognition?x-rd-container-name={container}";

        public EngineEndToEndTests(RDServiceFixture service) => Service = service;

        [Fact]
        public void Stream_RecognizesStereoMulawThenMonoPcmAndClosesWithAHandshake()
        {
            using var client = new StreamClient(StreamUrl("Draviria"));
            Assert.Equal("OK", client.Command("status"));

            // Sets 8-bit μ-law, 8000 Hz, two channels for the audio that follows.
            Assert.Equal("OK", client.Command("format:mulaw:8:8000:2"));
            // By the pitch rule, 500 Hz is word 3 and 1100 Hz is word 9. Sentence maps 1100 Hz to
            // 田中. The right channel's tone starts after 1.0 s of silence, which the voice start
            // check further down expects.
            var left = TestAudio.Tones(8000, 16000, (0, 0.5), (500, 0.8), (0, 0.5));
            var right = TestAudio.Tones(8000, 16000, (0, 1.0), (1100, 0.8), (0, 0.5));
            var stereo = client.Recognize(TestAudio.Mulaw(TestAudio.Stereo(left, right)), 2);
            Assert.Equal("天気", StreamClient.Text(stereo, 0));
            Assert.Equal("田中", StreamClient.Text(stereo, 1));
            Assert.Contains(stereo, x => x.Status == "partial");
            Assert.Equal(1.0, stereo.Single(x => x.Status == "final" && x.Ch == 1).Contexts[0].VoiceStartSec, 1);

            // The format is switched on the same connection, so one stream must handle stereo
            // μ-law and then mono PCM.
            Assert.Equal("OK", client.Command("format:pcm:16:16000:1"));
            var mono = client.Recognize(TestAudio.Pcm(TestAudio.Sentence), 1);
            Assert.Equal("今日はえー田中三百晴れ", StreamClient.Text(mono, 0));

            // "stop" is sent before the close handshake, and the close must end with
            // NormalClosure.
            client.Socket.SendAsync(Encoding.ASCII.GetBytes("stop"), WebSocketMessageType.Text, true, default).Wait();
            client.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "close", default).Wait();
            Assert.Equal(WebSocketCloseStatus.NormalClosure, client.Socket.CloseStatus);
        }

        [Fact]
        public void Batch_RecognizesFilesListsOneUsersJobsAndDeletes()
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://{Service.Url}recognition/") };
            var user = "u" + Guid.NewGuid().ToString("N");
            // Sends the settings and one "data" part per file in a multipart form, with the user
            // ID in a header. It requires 201 and takes the session_id out of the response text by
            // splitting, not by parsing JSON.
            string Post(string userId, string settings, params (string name, byte[] wave)[] files)
            {
                var form = new MultipartFormDataContent { { new StringContent(settings), "settings" } };
                foreach (var file in files) form.Add(new ByteArrayContent(file.wave), "data", file.name);
                var request = new HttpRequestMessage(HttpMethod.Post, "") { Content = form };
                request.Headers.Add("x-rd-user-id", userId);
                var response = http.Send(request);
                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result.Split("\"session_id\":\"")[1].Split('"')[0];
            }
            string Result(string u, string uuid) => http.GetStringAsync($"result/-/{u}/ja_telleza_draviria/{uuid}").Result;
            string WaitDone(string u, string uuid)
            {
                // Polls up to 100 times 200 ms for "DONE", then fetches once more and returns that
                // response whether or not the job has finished.
                for (int i = 0; i < 100 && !Result(u, uuid).Contains("\"DONE\""); i++) Thread.Sleep(200);
                return Result(u, uuid);
            }

            // A stereo μ-law WAV with a different tone on each channel and silence after it.
            var mulaw = TestAudio.Wave(WaveFormat.CreateMuLawFormat(8000, 2), TestAudio.Mulaw(TestAudio.Stereo(TestAudio.Tones(8000, 16000, (600, 0.6), (0, 0.5)), TestAudio.Tones(8000, 16000, (1300, 0.6), (0, 0.5)))));
            var pcm = TestAudio.Wave(new WaveFormat(16000, 16, 1), TestAudio.Pcm(TestAudio.Sentence));
            // The job's settings switch on ToArabicNumber, so b.wav gives 300 here where a stream
            // without filters gives 三百.
            var job = Post(user, "{\"default\":{\"textfilter\":{\"active\":[\"ToArabicNumber\"]}}}", ("a.wav", mulaw), ("b.wav", pcm));
            // A second user's job, used later to set off the purge of the deleted job.
            var other = Post(user + "1", "{}", ("c.wav", pcm));

            var done = WaitDone(user, job);
            Assert.Contains("\"done\":2,\"failed\":0", done);
            // The recognized texts sit JSON-escaped inside the status response, hence the
            // backslash-quoted patterns.
            Assert.Contains("\\\"text\\\":\\\"です\\\"", done);
            Assert.Contains("\\\"text\\\":\\\"東京\\\"", done);
            Assert.Contains("\\\"text\\\":\\\"今日はえー田中300晴れ\\\"", done);
            // Two files in one request form a single job, so the user's summary lists one.
            Assert.Contains("\"num\":1,", http.GetStringAsync($"summary/-/{user}").Result);

            Assert.Equal(HttpStatusCode.OK, http.DeleteAsync($"-/{user}/ja_telleza_draviria/{job}").Result.StatusCode);
            // Deleting only marks the job DELETING; its files stay until the purge.
            Assert.Contains("\"DELETING\"", Result(user, job));
            WaitDone(user + "1", other);
            // The purge runs after the next file a worker recognizes.
            var next = Post(user + "1", "{}", ("d.wav", pcm));
            WaitDone(user + "1", next);
            // After the other user's file is done, the deleted job returns 404 and its data
            // directory is gone.
            Assert.Equal(HttpStatusCode.NotFound, http.GetAsync($"result/-/{user}/ja_telleza_draviria/{job}").Result.StatusCode);
            Assert.False(Directory.Exists(Path.Join(FilePath.BatchDataRootDir, "-", user, "ja_telleza_draviria", job)));
            // Removes both users' batch data directories that the test created.
            Directory.Delete(Path.Join(FilePath.BatchDataRootDir, "-", user), true);
            Directory.Delete(Path.Join(FilePath.BatchDataRootDir, "-", user + "1"), true);
        }

        /// <summary>
        /// Each case switches on exactly one filter for the same Sentence audio. WordSpot leaves
        /// the text as it is and adds a spotted keyword to the final result.
        /// </summary>
        [Theory]
        [InlineData("", "今日はえー田中三百晴れ")]
        [InlineData("ToArabicNumber", "今日はえー田中300晴れ")]
        [InlineData("AddPunctuation", "今日は、えー田中三百晴れ。")]
        [InlineData("ToKanaName", "今日はえータナカ三百晴れ")]
        [InlineData("RemoveFiller", "今日は田中三百晴れ")]
        [InlineData("ReplaceString", "本日はえー田中三百晴れ")]
        [InlineData("WordSpot", "今日はえー田中三百晴れ")]
        public void TextFilter_SwitchedOnChangesTheResult(string filter, string expected)
        {
            using var client = new StreamClient(StreamUrl("Draviria"));
            Assert.Equal("OK", client.Command("format:pcm:16:16000:1"));
            if (filter != "") Assert.Equal("OK", client.Command($"textfilter:{filter}:on"));

            var results = client.Recognize(TestAudio.Pcm(TestAudio.Sentence), 1);

            Assert.Equal(expected, StreamClient.Text(results, 0));
            // WordSpots is null unless WordSpot is on, hence the ?. before Single.
            var spots = results.Single(x => x.Status == "final").Contexts[0].WordSpots;
            Assert.Equal(filter == "WordSpot" ? "晴天" : null, spots?.Single().KeyWords.Single().Output);
        }

        [Fact]
        public void Vad_PassesOnlyVoiceSectionsToTheDecoder()
        {
            // A loud 天気, 3 s of silence, a quiet 太郎 under the VAD threshold set below.
            var audio = TestAudio.Pcm(TestAudio.Tones(16000, 16000, (0, 2), (500, 1.5), (0, 3)).Concat(TestAudio.Tones(16000, 650, (1200, 1.5), (0, 2))).ToArray());
            using var client = new StreamClient(StreamUrl("Draviria"));
            Assert.Equal("OK", client.Command("format:pcm:16:16000:1"));
            // Without VAD, the decoder hears both tones, including the quiet one.
            Assert.Equal("天気太郎", StreamClient.Text(client.Recognize(audio, 1), 0));

            Assert.Equal("OK", client.Command("vad:VadPlugin:on"));
            // With a power threshold of 100000000, the amplitude-650 tone counts as silence and is
            // never passed on.
            Assert.Equal("OK", client.Command("vadparam:VadPlugin:PowerThreshold=100000000"));
            var results = client.Recognize(audio, 1);

            Assert.Equal("天気", StreamClient.Text(results, 0));
            // A voice start of 2.0 s matches the 2 s of silence in front of the loud tone.
            Assert.Equal(2.0, results.Single(x => x.Status == "final").Contexts[0].VoiceStartSec, 1);
        }

        [Fact]
        public void Logging_WritesTheContainersAudioAndResultFiles()
        {
            // A container of its own keeps these log files apart from other tests. Its earlier
            // "default" log directory is removed so that exactly one file of each kind can be
            // expected.
            var container = "RDServiceLogTest";
            TestAudio.InstallModel(container);
            var userLog = Path.Join(FilePath.LogDir(container), "default");
            if (Directory.Exists(userLog)) Directory.Delete(userLog, true);
            // The container's config.json switches on both audio and JSON logging.
            File.WriteAllText(Path.Join(FilePath.DataContainerRoot(container), "config.json"), "{\"logfile\":{\"audio\":\"true\",\"json\":\"true\"}}");
            var audio = TestAudio.Pcm(TestAudio.Sentence);

            // The using block closes the socket before the log files are checked.
            using (var client = new StreamClient(StreamUrl(container)))
            {
                client.Recognize(audio, 1);
            }

            // The logged audio file has exactly as many bytes as were sent, so it holds the raw
            // stream without a header.
            Assert.Equal(audio.Length, new FileInfo(Directory.GetFiles(Path.Join(userLog, "audio")).Single()).Length);
            Assert.Contains("\"complete\"", File.ReadAllText(Directory.GetFiles(Path.Join(userLog, "json")).Single()));
        }
    }
}
