/*
 * One channel of a recognition stream: its VAD plug-in and the decoder process that hears it. The
 * decoder is started in the model's working folder with the model's arguments; voice audio goes to
 * its stdin as a Kaldi wav archive (one "<key> " + WAV entry per write), and each stdout line goes
 * to the handler given. Finish closes stdin and waits until the decoder has said everything.
 */
using System.Diagnostics;
using System.Text;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine
{
    internal class DecoderChannel
    {
        public int Ch { get; }
        /// <summary>
        /// Tag under which the VAD plug-in keeps this channel's time map.
        /// </summary>
        public string Tag { get; }
        public IVadPlugin Vad { get; }
        public AudioFormat Format { get; }
        /// <summary>
        /// Words of the final result the decoder is telling, and the finals told so far.
        /// </summary>
        public List<AsrNBestWord> Words { get; } = new List<AsrNBestWord>();
        public List<AsrResponseContext> Finals { get; } = new List<AsrResponseContext>();
        private Process Decoder { get; }

        public DecoderChannel(int ch, string tag, IVadPlugin vad, AudioFormat format, string processPath, IEnumerable<string> args, string workingDir, Action<DecoderChannel, string> onLine)
        {
            Ch = ch;
            Tag = tag;
            Vad = vad;
            Format = format;
            Vad.Init(format);

            var startInfo = new ProcessStartInfo(processPath)
            {
                WorkingDirectory = workingDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = new UTF8Encoding(false),
                StandardErrorEncoding = new UTF8Encoding(false),
            };
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            Decoder = new Process { StartInfo = startInfo };
            Decoder.OutputDataReceived += (_, e) => { if (e.Data != null) onLine(this, e.Data); };
            Decoder.ErrorDataReceived += (_, e) => { if (!string.IsNullOrEmpty(e.Data)) RDLogger.Debug("decoder[{0}]: {1}", Ch, e.Data); };
            Decoder.Start();
            Decoder.BeginOutputReadLine();
            Decoder.BeginErrorReadLine();
        }

        public void Write(byte[] pcm)
        {
            try
            {
                var entry = Encoding.ASCII.GetBytes($"{Ch} ").Concat(AudioConverter.PcmToWave(pcm, Format.SampleRate, 1, Format.BitsPerSample / 8)).ToArray();
                Decoder.StandardInput.BaseStream.Write(entry);
                Decoder.StandardInput.BaseStream.Flush();
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Decoder write failed. [ch={0}]", Ch);
            }
        }

        /// <summary>
        /// Ends the decoder's input and returns once its last line has been handled.
        /// </summary>
        public void Finish()
        {
            try
            {
                Decoder.StandardInput.Close();
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Decoder input close failed. [ch={0}]", Ch);
            }
            Decoder.WaitForExit();
            if (Decoder.ExitCode != 0)
            {
                RDLogger.Error("Decoder exited with {0}. [ch={1}]", Decoder.ExitCode, Ch);
            }
            Decoder.Dispose();
        }

        public void Kill()
        {
            try
            {
                Decoder.Kill(true);
                Decoder.WaitForExit();
                Decoder.Dispose();
            }
            catch (Exception ex)
            {
                RDLogger.Debug("Decoder kill: {0} [ch={1}]", ex.Message, Ch);
            }
        }
    }
}
