/*
 * Starts external command-line tools as child processes and checks how they exit. The static
 * constructor fixes tool directories under an OSS folder relative to the current directory. It
 * prepends their bin folders to this process's PATH, which child processes inherit, so tools can
 * be named without a path. Run launches one tool on a thread-pool task, feeds optional input
 * lines, streams output and error lines to callbacks, and throws when the tool exits non-zero.
 */
using System.Diagnostics;
using System.IO;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Jp.Co.Telleza.LMBuilder.Util {
    public class ExtRunner {
        private static string OssRootDir { get; }
        private static string OpenFstRootDir { get; }
        private static string OpenFstDir { get; }
        private static string OpenFstLibDir { get; }
        private static string KaldiRootDir { get; }
        private static string KaldiDir { get; }
        private static string KaldiFstDir { get; }
        private static string KaldiLibDir { get; }
        private static string MitlmRoot { get; }
        private static string MitlmDir { get; }
        private static string MitlmLibDir { get; }
        private static string MecabRootDir { get; }
        private static string MecabDir { get; }
        private static string PathEnv { get; }
        private static string LibPathEnv { get; }

        /// <summary>
        /// Runs once, before first use of ExtRunner, so the PATH seen by all later tool launches
        /// depends on the current directory at that moment.
        /// </summary>
        static ExtRunner() {
            OssRootDir = "OSS";
            OpenFstRootDir = Path.Join(OssRootDir, "openfst-1.6.5");
            OpenFstDir = Path.Join(OpenFstRootDir, "bin");
            OpenFstLibDir = Path.Join(OpenFstRootDir, "lib");
            KaldiRootDir = Path.Join(OssRootDir, "kaldi_draviria");
            KaldiDir = Path.Join(KaldiRootDir, "bin");
            KaldiFstDir = Path.Join(KaldiRootDir, "fstbin");
            KaldiLibDir = Path.Join(KaldiRootDir, "lib");
            MitlmRoot = Path.Join(OssRootDir, "mitlm_draviria");
            MitlmDir = Path.Join(MitlmRoot, "bin");
            MitlmLibDir = Path.Join(MitlmRoot, "lib");
            MecabRootDir = Path.Join(OssRootDir, "mecab");
            MecabDir = Path.Join(MecabRootDir, "bin");
            PathEnv = "PATH";
            LibPathEnv = OperatingSystem.IsWindows() ? "PATH" : "LD_LIBRARY_PATH";

            // The new entries go first, so these tools win over same-named programs already on
            // PATH.
            Environment.SetEnvironmentVariable(PathEnv,
                string.Join(Path.PathSeparator,
                    Path.Join(Directory.GetCurrentDirectory(), KaldiDir),
                    Path.Join(Directory.GetCurrentDirectory(), KaldiFstDir),
                    Path.Join(Directory.GetCurrentDirectory(), OpenFstDir),
                    Path.Join(Directory.GetCurrentDirectory(), MitlmDir),
                    Path.Join(Directory.GetCurrentDirectory(), MecabDir),
                    Environment.GetEnvironmentVariable(PathEnv)));
            Environment.SetEnvironmentVariable(LibPathEnv,
                string.Join(Path.PathSeparator,
                    Path.Join(Directory.GetCurrentDirectory(), KaldiLibDir),
                    Path.Join(Directory.GetCurrentDirectory(), OpenFstLibDir),
                    Path.Join(Directory.GetCurrentDirectory(), MitlmLibDir),
                    Environment.GetEnvironmentVariable(LibPathEnv)));
        }

        /// <summary>
        /// Default stderr handler for the four-argument Run. Each non-empty line is trimmed and
        /// logged at Debug, and the null end-of-stream event is ignored.
        /// </summary>
        private void ErrorHandler(object sender, DataReceivedEventArgs args) {
            if (args == null || string.IsNullOrEmpty(args.Data)) {
                return;
            }

            BuildLMLogger.Debug(args.Data.Trim());
        }

        private string CommandArgs { get; set; }
        
        public virtual Task Run(
            string execName,
            string[] args,
            DataReceivedEventHandler stdOutCb,
            DataReceivedEventHandler stdErrCb,
            string[] stdInData = null) {
            // The returned task completes when the tool exits, so callers must wait on it. A
            // non-zero exit faults it with InvalidOperationException.
            if (!OperatingSystem.IsWindows() && execName.EndsWith(".exe")) execName = execName[..^4];
            return Task.Run(() => {
                using (var process = new Process()) {
                    var startInfo = process.StartInfo;
                    startInfo.FileName = execName;
                    startInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                    // Arguments are joined with single spaces into one command line, so callers
                    // quote paths themselves, for example with EnclosePathStr.
                    startInfo.Arguments = string.Join(" ", args);
                    CommandArgs = string.Join(" ", startInfo.FileName, startInfo.Arguments);
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = false;
                    if (stdInData == null) {
                        startInfo.RedirectStandardInput = false;
                    }
                    else {
                        startInfo.RedirectStandardInput = true;
                    }

                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    // Output and error are decoded as UTF-8 without a byte-order mark, and input
                    // is written the same way.
                    startInfo.StandardOutputEncoding = new UTF8Encoding(false);
                    startInfo.StandardErrorEncoding = new UTF8Encoding(false);

                    process.Start();

                    // Handlers attach before reading starts. A null callback adds nothing, so
                    // those lines are read and dropped.
                    process.OutputDataReceived += stdOutCb;
                    process.ErrorDataReceived += stdErrCb;
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    if (startInfo.RedirectStandardInput) {
                        var writer = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
                        foreach (var line in stdInData) {
                            writer.WriteLine(line);
                        }

                        // Closing the writer closes stdin, signalling end of input so that a tool
                        // reading to the end can finish.
                        writer.Close();
                    }

                    // WaitForExit with no timeout also waits for the asynchronous readers to reach
                    // end of stream before the cancels below.
                    process.WaitForExit();

                    process.CancelErrorRead();
                    process.CancelOutputRead();

                    // NOTE: スクリプトの中で NonZero で終了することがあるため、その時はエラー扱いとする
                    if (process.ExitCode != 0) {
                        var message = $"ExtRunner caught non-zero exit code. [value = {process.ExitCode}]\n command: {CommandArgs}";
                        BuildLMLogger.Error(message);
                        throw new InvalidOperationException(message);
                    }
                }
            });
        }

        public virtual Task Run(
            string execName,
            string[] args,
            DataReceivedEventHandler stdOutCb = null,
            string[] input = null) {
            return Run(execName, args, stdOutCb, this.ErrorHandler, input);
        }
    }
}
