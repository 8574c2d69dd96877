/*
 * Runs one external program synchronously. It streams the program's stdout lines to a caller
 * callback, logs its stderr lines, optionally feeds lines to its stdin, and throws when it exits
 * non-zero. CurrentPs is the state shared by Run and Stop: Run claims it under PsLock, and Stop
 * can cancel the reads and kill the process tree while Run waits. Nothing clears CurrentPs, so one
 * instance runs at most one process; FileUtil creates a fresh runner for its call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Jp.Co.Telleza.BuildLMService.Util
{
    class ExtRunner
    {
        /// <summary>
        /// Guards only the check and assignment of CurrentPs, not the rest of Run.
        /// </summary>
        private object PsLock { get; } = new object();
        private Process? CurrentPs { get; set; }
        private string? CommandArgs { get; set; }

        public void Run(string execName, string[] args, DataReceivedEventHandler stdOutCb, string[]? stdInData)
        {
            lock (PsLock)
            {
                // A second Run on the same instance returns at once without running anything,
                // because CurrentPs stays set after the first run.
                if (!(CurrentPs is null)) return; // Already running
                CurrentPs = new Process();
            }

            var startInfo = CurrentPs.StartInfo;
            startInfo.FileName = execName;
            startInfo.WorkingDirectory = Directory.GetCurrentDirectory();
            // Each argument is wrapped in double quotes and the results are joined by spaces; for
            // example, {"-ql", "pkg"} becomes "-ql" "pkg".
            startInfo.Arguments = "\"" + string.Join("\" \"", args) + "\"";
            CommandArgs = string.Join(" ", new string[] { startInfo.FileName, startInfo.Arguments });
            LMServiceLogger.Debug("ExtRunner: " + CommandArgs);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            // Stdin is redirected only when lines are supplied.
            if (stdInData is null)
                startInfo.RedirectStandardInput = false;
            else // Standard input is for reading from this process.
                startInfo.RedirectStandardInput = true;
            // Standard output is for reading from this process.
            startInfo.RedirectStandardOutput = true;
            // Standard error is for reading from this process.
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = new UTF8Encoding(false); // No BOM
            startInfo.StandardErrorEncoding = new UTF8Encoding(false); // No BOM

            CurrentPs.Start();
            // Associate the output pipe to the event handler for running asynchronous read operations.
            CurrentPs.OutputDataReceived += stdOutCb;
            // Handlers are attached before BeginOutputReadLine and BeginErrorReadLine start the
            // reads, so early lines reach them. Reading both streams keeps the child from blocking
            // on a full pipe.
            CurrentPs.ErrorDataReceived += ErrorHandler;
            // Start the asynchronous read of the standard output stream.
            CurrentPs.BeginOutputReadLine();
            CurrentPs.BeginErrorReadLine();
            if (startInfo.RedirectStandardInput)
            {
                // Disposing the writer at the end of this block closes stdin, which tells the
                // child its input has ended.
                using var writer = new StreamWriter(CurrentPs.StandardInput.BaseStream, new UTF8Encoding(false)); // No BOM
                foreach (var line in stdInData)
                    writer.WriteLine(line);
            }

            // Blocks until the process exits; the reads are cancelled only afterwards.
            CurrentPs.WaitForExit();
            CurrentPs.CancelErrorRead();
            CurrentPs.CancelOutputRead();
            // A non-zero exit code is logged with the full command line and thrown as
            // InvalidOperationException; output on stderr alone never fails the run.
            if (CurrentPs.ExitCode != 0)
            {
                var desc = string.Format("ExtRunner caught non-zero exit code. [value = {0}]\n command: {1}", CurrentPs.ExitCode, CommandArgs);
                LMServiceLogger.Error(desc);

                throw new InvalidOperationException(desc);
            }
        }

        public void Stop()
        {
            lock (PsLock)
            {
                if (CurrentPs is object)
                {
                    try
                    {
                        CurrentPs.CancelErrorRead();
                        CurrentPs.CancelOutputRead();
                        // The reads are cancelled first, then the whole process tree is killed.
                        // Any exception from these steps is swallowed, so Stop does not throw.
                        KillProcessTree.KillTree(CurrentPs);

                        LMServiceLogger.Debug("ExtRunner: Process killed. [Command = {0}", CommandArgs);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void ErrorHandler(object sender, DataReceivedEventArgs args)
        {
            // A null or empty Data is ignored; this includes the end-of-stream event.
            if (!string.IsNullOrEmpty(args.Data))
            {
                // エラーハンドラはあるが、一部の報告されていないエラーでこちらが呼ばれる
                // Program の終了コードで判定しているので、ここではエラー発生を記録しておくのみにする。
                LMServiceLogger.Debug(string.Format("ExtRunner received from StdErr on [{0}]\n message: {1}", CommandArgs, args.Data));
            }
        }
    }
}
