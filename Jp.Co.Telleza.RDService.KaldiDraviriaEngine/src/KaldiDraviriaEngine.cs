/*
 * ASR engine over a Kaldi online decoder process. Open reads the model's engine options
 * (process_name under <app>/engine/<process_dir>, args, working_dir under the user's model folder)
 * and loads the text-filter and VAD plug-ins. Recognize answers the buffer's requests until
 * TERMINATE: STATUS (OK, INIT while starting, NG when the decoder or model is missing), the
 * textfilter/textfilterparam/vad/vadparam commands (OK, NG, UNCHANGED once audio has started,
 * IGNORE for any other command), and audio: the first audio of a stream starts one decoder per
 * channel, each channel's audio passes its VAD plug-in and the voice reaches the decoder. Decoder
 * lines "P" (partial words), "W" (a word of a final) and "F" (end of a final) become partial and
 * final results, with times mapped back to the input through the VAD. COMPLETE drains the VAD and
 * the decoders and sends one complete result per channel. Every result passes the switched-on text
 * filters before it is written.
 */
using System.Globalization;
using System.Text;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad;
using Jp.Co.Telleza.RDService.RDEngine;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine
{
    public class KaldiDraviriaEngine : IAsrEngine
    {
        public string Name => Config?.Name ?? string.Empty;
        public EngineStatus EngineStatus { get; private set; } = EngineStatus.UNKNOWN;
        public AudioFormat Format => Config?.Format ?? AudioFormat.DefaultPcmFormat;

        private EngineConfig Config { get; set; }
        private string ProcessPath { get; set; }
        private List<string> ProcessArgs { get; set; } = new List<string>();
        private string WorkingDir { get; set; }
        private TextFilterManager TextFilters { get; set; }
        /// <summary>
        /// One VAD manager per channel, because a VAD plug-in keeps the state of one stream.
        /// </summary>
        private VadManager[] VadManagers { get; set; }
        /// <summary>
        /// Channels of the stream in progress; null until its first audio.
        /// </summary>
        private DecoderChannel[] Channels { get; set; }
        private AudioSplitter Splitter { get; set; }
        private IAsrBuffer Buffer { get; set; }
        /// <summary>
        /// Number of the stream in progress, counted up by each COMPLETE.
        /// </summary>
        private long AsrId { get; set; } = 1;
        /// <summary>
        /// Guards the VAD time maps, the text filters and the buffer writes, which the decoder
        /// output handlers reach from their own threads.
        /// </summary>
        private object LockObj { get; } = new object();

        public void Open(UserInfo user, EngineConfig config)
        {
            EngineStatus = EngineStatus.STARTING;
            Config = config;
            var options = config.EngineOptions ?? new Dictionary<string, object>();
            ProcessPath = Path.Join(FilePath.EngineRootDir, Option(options, "process_dir"), Option(options, "process_name"));
            WorkingDir = Path.Join(user.AsrModelDir, Option(options, "working_dir"));
            if (options.TryGetValue("args", out var args) && args is IEnumerable<object> list)
            {
                ProcessArgs = list.Select(x => x.ToString()).ToList();
            }
            TextFilters = new TextFilterManager();
            VadManagers = new[] { new VadManager(), new VadManager() };

            if (File.Exists(ProcessPath) && Directory.Exists(WorkingDir))
            {
                EngineStatus = EngineStatus.RUNNING;
            }
            else
            {
                RDLogger.Error("Decoder or model not found. [process={0}, workingDir={1}]", ProcessPath, WorkingDir);
                EngineStatus = EngineStatus.ERROR;
            }
        }

        public void Recognize(IAsrBuffer buffer)
        {
            Buffer = buffer;
            try
            {
                while (true)
                {
                    var request = buffer.Read();
                    switch (request.Type)
                    {
                        case RequestType.STATUS:
                            WriteCommandResult(StatusReply());
                            break;
                        case RequestType.ENGINE_EXT_COMMAND:
                            WriteCommandResult(DoCommand(Encoding.UTF8.GetString(request.Data)));
                            break;
                        case RequestType.RECOGNIZE:
                            Feed(request.Data);
                            break;
                        case RequestType.COMPLETE:
                            Feed(request.Data);
                            Complete();
                            break;
                        case RequestType.TERMINATE:
                            return;
                        default:
                            // FORMATCHANGED: the buffer has switched formats and answered; the next
                            // stream starts with its channel count. NONE: nothing to do.
                            break;
                    }
                }
            }
            finally
            {
                StopStream();
            }
        }

        public void Close()
        {
            EngineStatus = EngineStatus.STOPPING;
            StopStream();
            EngineStatus = EngineStatus.TERMINATED;
        }

        private static string Option(Dictionary<string, object> options, string key)
        {
            return options.TryGetValue(key, out var value) && value != null ? value.ToString() : string.Empty;
        }

        private string StatusReply()
        {
            return EngineStatus switch
            {
                EngineStatus.RUNNING => WebSocketCommandStatus.STATUS_OK,
                EngineStatus.STARTING => WebSocketCommandStatus.STATUS_INIT,
                _ => WebSocketCommandStatus.STATUS_NG,
            };
        }

        /// <summary>
        /// textfilter:&lt;Name&gt;:on|off, textfilterparam:&lt;Name&gt;:&lt;k=v&gt;, vad:&lt;Name&gt;:on|off and
        /// vadparam:&lt;Name&gt;:&lt;k=v&gt;.
        /// </summary>
        private string DoCommand(string command)
        {
            var parts = command.Split(':', 3);
            if (!new[] { "textfilter", "textfilterparam", "vad", "vadparam" }.Contains(parts[0]))
            {
                return WebSocketCommandStatus.COMMAND_IGNORE;
            }
            if (!Buffer.IsConfigurable)
            {
                return WebSocketCommandStatus.FORMAT_UNCHANGE;
            }
            if (parts.Length != 3)
            {
                return WebSocketCommandStatus.COMMAND_NG;
            }

            bool? enable = parts[2] == "on" ? true : parts[2] == "off" ? false : null;
            bool done;
            lock (LockObj)
            {
                done = parts[0] switch
                {
                    "textfilter" => enable != null && TextFilters.SetEnable(parts[1], enable.Value),
                    "textfilterparam" => TextFilters.SetParam(parts[1], parts[2]),
                    "vad" => enable != null && VadManagers.All(x => x.SetEnable(parts[1], enable.Value)),
                    _ => VadManagers.All(x => x.SetVadParam(parts[1], parts[2])),
                };
            }
            RDLogger.Debug("Engine command '{0}' : {1}", command, done);
            return done ? WebSocketCommandStatus.COMMAND_OK : WebSocketCommandStatus.COMMAND_NG;
        }

        private void Feed(byte[] audio)
        {
            if (EngineStatus != EngineStatus.RUNNING || audio.Length == 0)
            {
                return;
            }
            if (Channels == null)
            {
                StartStream();
            }
            Splitter.Add(audio);
            var channelAudio = Splitter.Split();
            foreach (var channel in Channels)
            {
                Detect(channel, channelAudio[channel.Ch]);
            }
        }

        private void StartStream()
        {
            Splitter = new AudioSplitter(Buffer.ChNum, Buffer.BitsPerSample);
            var format = new AudioFormat(Format.Encoding, Buffer.SamplingRate, Buffer.BitsPerSample, 1);
            Channels = new DecoderChannel[Buffer.ChNum];
            for (int ch = 0; ch < Channels.Length; ch++)
            {
                Channels[ch] = new DecoderChannel(ch, $"{Buffer.Id}:{ch}", VadManagers[ch].GetVad(), format, ProcessPath, ProcessArgs, WorkingDir, OnDecoderLine);
            }
        }

        /// <summary>
        /// Passes audio through the channel's VAD and the voice on to its decoder; empty audio
        /// drains the VAD.
        /// </summary>
        private void Detect(DecoderChannel channel, byte[] audio)
        {
            var voice = new List<byte[]>();
            lock (LockObj)
            {
                channel.Vad.Detect(channel.Tag, audio, (_, section) => voice.Add(section));
            }
            foreach (var section in voice)
            {
                channel.Write(section);
            }
        }

        private void Complete()
        {
            if (Channels != null)
            {
                foreach (var channel in Channels)
                {
                    Detect(channel, Array.Empty<byte>());
                    channel.Finish();
                }
            }

            for (int ch = 0; ch < Buffer.ChNum; ch++)
            {
                var finals = Channels?[ch].Finals ?? new List<AsrResponseContext>();
                var context = new AsrResponseContext
                {
                    Text = string.Concat(finals.Select(x => x.Text)),
                    Confidence = finals.Count == 0 ? 0 : finals.Average(x => x.Confidence),
                    VoiceStartSec = finals.FirstOrDefault()?.VoiceStartSec ?? 0,
                    VoiceEndSec = finals.LastOrDefault()?.VoiceEndSec ?? 0,
                };
                Emit(ch, "complete", finals.Count, context);
                if (Channels != null)
                {
                    lock (LockObj) Channels[ch].Vad.ClearInputAudioTime(Channels[ch].Tag);
                }
            }
            Channels = null;
            AsrId++;
        }

        private void StopStream()
        {
            if (Channels != null)
            {
                foreach (var channel in Channels)
                {
                    channel.Kill();
                }
                Channels = null;
            }
        }

        private void OnDecoderLine(DecoderChannel channel, string line)
        {
            try
            {
                var field = line.Split(' ');
                switch (field[0])
                {
                    case "P":
                        var words = field.Skip(2).Select(x => ToWord(x, 0, 0, 0)).ToList();
                        Emit(channel.Ch, "partial", long.Parse(field[1]), ToContext(words, 0, 0, 0));
                        break;
                    case "W":
                        channel.Words.Add(ToWord(field[5], ToInputSec(channel, field[2], false), ToInputSec(channel, field[3], true), Sec(field[4])));
                        break;
                    case "F":
                        var context = ToContext(new List<AsrNBestWord>(channel.Words), ToInputSec(channel, field[2], false), ToInputSec(channel, field[3], true), Sec(field[4]));
                        channel.Words.Clear();
                        channel.Finals.Add(context);
                        Emit(channel.Ch, "final", long.Parse(field[1]), context);
                        break;
                }
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Decoder output not understood. [line={0}]", line);
            }
        }

        private static double Sec(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Decoder times count the voice the decoder heard; the VAD maps them to input times. An end
        /// time is mapped through the sample before it, as it closes a voice range.
        /// </summary>
        private double ToInputSec(DecoderChannel channel, string text, bool isEnd)
        {
            var sec = Sec(text);
            var sample = isEnd ? 1.0 / channel.Format.SampleRate : 0;
            TimeSpan? input;
            lock (LockObj)
            {
                input = channel.Vad.ToInputAudioTime(channel.Tag, TimeSpan.FromSeconds(Math.Max(0, sec - sample)));
            }
            return input == null ? sec : Math.Round(input.Value.TotalSeconds + sample, 3);
        }

        /// <summary>
        /// A decoder word is the model's "text+pron+pos" symbol.
        /// </summary>
        private static AsrNBestWord ToWord(string symbol, double start, double end, double confidence)
        {
            var part = symbol.Split('+', 3);
            return new AsrNBestWord
            {
                Text = part[0],
                Pron = part.Length > 1 ? part[1] : string.Empty,
                Pos = part.Length > 2 ? part[2] : string.Empty,
                StartSec = start,
                EndSec = end,
                Confidence = confidence,
            };
        }

        private static AsrResponseContext ToContext(List<AsrNBestWord> words, double start, double end, double confidence)
        {
            var text = string.Concat(words.Select(x => x.Text));
            return new AsrResponseContext
            {
                Text = text,
                Confidence = confidence,
                VoiceStartSec = start,
                VoiceEndSec = end,
                NBest = new List<AsrNBest> { new AsrNBest { Text = text, Confidence = confidence, Words = words } },
            };
        }

        private void Emit(int ch, string status, long segmentId, AsrResponseContext context)
        {
            var response = new KaldiDraviriaResponse
            {
                AsrId = AsrId,
                AsrSegmentId = segmentId,
                Status = status,
                Ch = ch,
                Type = Config.EngineType ?? string.Empty,
                Contexts = new List<AsrResponseContext> { context },
            };
            lock (LockObj)
            {
                Buffer.WriteResult(TextFilters.Apply(JsonIO.ObjectToJson(response)));
            }
        }

        private void WriteCommandResult(string result)
        {
            lock (LockObj)
            {
                Buffer.WriteCommandResult(result);
            }
        }
    }
}
