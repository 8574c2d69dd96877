/*
 * Drives the recognition engine directly, without the web service, through ScriptedBuffer.
 * ScriptedBuffer hands out a fixed queue of requests, then TERMINATE, and collects command replies
 * and parsed result JSON. Recognize reads requests from the buffer, and every STATUS and engine
 * command in these scripts gets one reply through WriteCommandResult. The tests check each reply,
 * that a filter switched on before audio changes the text, and that a command after the first
 * RECOGNIZE comes back UNCHANGED. The "Engine" collection stops these tests from running in
 * parallel with the end-to-end tests, which use the same installed model.
 */
using System.Text;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDEngine;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;
using Xunit;
using Engine = Jp.Co.Telleza.RDService.KaldiDraviriaEngine.KaldiDraviriaEngine;

namespace RDService.Tests
{
    /// <summary>
    /// Hands the engine a fixed list of requests, then TERMINATE; audio ends the configurable phase
    /// as the buffers do.
    /// </summary>
    internal class ScriptedBuffer : IAsrBuffer
    {
        private Queue<AsrRequest> Requests { get; }
        public List<string> CommandResults { get; } = new List<string>();
        public List<KaldiDraviriaResponse> Results { get; } = new List<KaldiDraviriaResponse>();
        public string Id => "test";
        public int SamplingRate => 16000;
        public int ChNum { get; }
        public int BitsPerSample => 16;
        public ulong ReadBytes { get; set; }
        /// <summary>
        /// Starts true and falls to false for good once a RECOGNIZE request has been read, which is
        /// how the engine later answers UNCHANGED to a configuration command.
        /// </summary>
        public bool IsConfigurable { get; private set; } = true;

        public ScriptedBuffer(int chNum, params AsrRequest[] requests)
        {
            ChNum = chNum;
            Requests = new Queue<AsrRequest>(requests);
        }

        public static AsrRequest Request(RequestType type, byte[] data = null) => new AsrRequest(type, AudioFormat.DefaultPcmFormat, data);
        public static AsrRequest Command(string text) => Request(RequestType.ENGINE_EXT_COMMAND, Encoding.UTF8.GetBytes(text));

        public AsrRequest Read()
        {
            // Once the queue is empty, every read returns a new TERMINATE instead of throwing, so
            // the engine's loop ends however many times it reads.
            var request = Requests.Count == 0 ? Request(RequestType.TERMINATE) : Requests.Dequeue();
            // The &= makes the change one-way: later non-RECOGNIZE requests do not make the buffer
            // configurable again.
            IsConfigurable &= request.Type != RequestType.RECOGNIZE;
            return request;
        }

        /// <summary>
        /// Results are parsed as they arrive, so a reply that does not deserialize fails inside the
        /// engine's call.
        /// </summary>
        public void WriteResult(string result) => Results.Add(JsonIO.JsonToObject<KaldiDraviriaResponse>(result));
        public void WriteCommandResult(string result) => CommandResults.Add(result);
        public void Close() { }
    }

    [Collection("Engine")]
    public class EngineCommandTests
    {
        private static Engine Open(string processName = null)
        {
            // Runs the model install script through bash on every Open, so the model files are in
            // place before the config is read.
            TestAudio.InstallModel("Draviria");
            var config = JsonIO.ReadFromFile<EngineConfig>(Path.Join(TestAudio.RepoRoot, "stubs/decoder/model/ja_telleza_draviria.json"));
            // Pointing process_name at a name that does not exist keeps the decoder from starting,
            // which the second test relies on.
            if (processName != null) config.EngineOptions["process_name"] = processName;
            var engine = new Engine();
            engine.Open(new UserInfo("Draviria"), config);
            return engine;
        }

        [Fact]
        public void Commands_AreAnsweredAndSwitchTheFiltersTheResultsPass()
        {
            var engine = Open();
            // 700 Hz and 800 Hz are the tones that Sentence maps to 三 and 百. ToArabicNumber,
            // switched on earlier in the script, is what turns them into "300".
            var audio = TestAudio.Pcm(TestAudio.Tones(16000, 16000, (700, 0.4), (800, 0.4), (0, 0.4)));
            var buffer = new ScriptedBuffer(1,
                ScriptedBuffer.Request(RequestType.STATUS),
                ScriptedBuffer.Command("textfilter:ToArabicNumber:on"),
                ScriptedBuffer.Command("textfilter:NoSuchFilter:on"),
                ScriptedBuffer.Command("textfilter:RemoveFiller:maybe"),
                ScriptedBuffer.Command("textfilterparam:WordSpot:same_tag_limit=2"),
                ScriptedBuffer.Command("textfilterparam:ToKanaName:x=1"),
                ScriptedBuffer.Command("vad:NoSuchVad:on"),
                ScriptedBuffer.Command("hello"),
                ScriptedBuffer.Request(RequestType.RECOGNIZE, audio),
                ScriptedBuffer.Command("textfilter:RemoveFiller:on"),
                ScriptedBuffer.Request(RequestType.COMPLETE));

            engine.Recognize(buffer);
            engine.Close();

            // Each reply lines up with one request in order. STATUS answers OK. Unknown filter or
            // VAD names, the value "maybe" and a parameter for ToKanaName answer NG, and "hello"
            // answers IGNORE. RemoveFiller answers UNCHANGED because it comes after the RECOGNIZE.
            Assert.Equal(new[] { "OK", "OK", "NG", "NG", "OK", "NG", "NG", "IGNORE", "UNCHANGED" }, buffer.CommandResults);
            Assert.Equal("300", buffer.Results.Single(x => x.Status == "complete").Contexts[0].Text);
            Assert.Equal(EngineStatus.TERMINATED, engine.EngineStatus);
        }

        [Fact]
        public void MissingDecoder_AnswersNgAndStillCompletesEachChannelOnce()
        {
            var engine = Open("no-such-decoder");
            // 3200 zero bytes in two 16-bit channels is 800 frames, or 0.05 s at 16 kHz.
            var buffer = new ScriptedBuffer(2,
                ScriptedBuffer.Request(RequestType.STATUS),
                ScriptedBuffer.Request(RequestType.RECOGNIZE, new byte[3200]),
                ScriptedBuffer.Request(RequestType.COMPLETE));

            engine.Recognize(buffer);

            // Only STATUS produces a reply here, and with no decoder it is NG.
            Assert.Equal(new[] { "NG" }, buffer.CommandResults);
            // Even with the decoder missing, each channel gets exactly one result, in channel
            // order.
            Assert.Equal(new int?[] { 0, 1 }, buffer.Results.Select(x => x.Ch));
            Assert.All(buffer.Results, x => Assert.Equal(("complete", ""), (x.Status, x.Contexts[0].Text)));
        }
    }
}
