/*
 * Runs an external program in the plugin's ext/punct directory and feeds it UTF-8 lines on
 * standard input. Each standard output line goes to a caller callback, and standard error lines
 * are collected. Run then blocks until the program exits and throws if the exit code is nonzero. A
 * lock around CurrentPs lets each instance start at most one process. Stop cancels the
 * asynchronous reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{

class ExtRunner
{
    string WorkingDir { 
        get {
            return Path.Join(IResultPlugin.PluginDir, "ext", "punct");
        }
    }

        /// <summary>
        /// Collects non-empty standard error lines, appended from the asynchronous reader.
        /// </summary>
        List<string> ErrMessage = new List<string>();

        object PsLock {get;} = new object();

        void ErrorHandler(object sender, DataReceivedEventArgs args)
        {
            if (!string.IsNullOrEmpty(args.Data))
            {
                ErrMessage.Add(args.Data);
            }
        }

        /// <summary>
        /// Holds the program name and arguments, kept for the exception message.
        /// </summary>
        string CommandArgs {get; set;} = "";
        Process? CurrentPs { get; set; }

        /// <summary>
        /// execName:実行するプログラム
        /// args: プログラムに渡すコマンドライン引数
        /// stdOutCb: Standard Outputからの行を待つ様子は、実行をブロックする
        /// stdInData: 各配列文字列が1行の入力データとなる
        /// </summary>
        public void Run(string execName, string[] args, DataReceivedEventHandler stdOutCb, string[]? stdInData)
        {
            lock (PsLock)
            {
                // CurrentPs is not reset after a run, so each instance runs a single process.
                // Later calls return at once without invoking the callback.
                if(CurrentPs != null)
                {
                    // 多重実行させない
                    return;
                }
                
                CurrentPs = new Process();
            }

            var startInfo = CurrentPs.StartInfo;
            startInfo.FileName = execName;
            startInfo.WorkingDirectory = WorkingDir;
            // Arguments are joined with single spaces and no quoting.
            startInfo.Arguments = string.Join(" ", args);
            CommandArgs = string.Join(" ", new string[]{startInfo.FileName, startInfo.Arguments});

            // Change other settings.
            startInfo.CreateNoWindow = true;
            // Stream redirection requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            if (stdInData == null)
            {
                startInfo.RedirectStandardInput = false;
            }
            else
            {
                startInfo.RedirectStandardInput = true;
            }
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // Output is decoded as UTF-8.
            startInfo.StandardOutputEncoding = new UTF8Encoding(false);
            startInfo.StandardErrorEncoding  = new UTF8Encoding(false);

            // Start a process.
            CurrentPs.Start();

            // Lines are delivered only after BeginOutputReadLine, so attaching the handlers after
            // Start loses nothing.
            CurrentPs.OutputDataReceived += stdOutCb;
            CurrentPs.ErrorDataReceived += ErrorHandler;

            CurrentPs.BeginOutputReadLine();
            CurrentPs.BeginErrorReadLine();

            if(startInfo.RedirectStandardInput)
            {
                // The UTF-8 writer emits no byte-order mark, so the child does not read one as
                // part of its first line.
                var sw = new StreamWriter(CurrentPs.StandardInput.BaseStream, new UTF8Encoding(false));
                foreach(string data in stdInData!)
                {
                    sw.WriteLine(data);
                }

                // Closing standard input signals end of input. Without it, a child that reads
                // until EOF would never exit, and WaitForExit would block.
                sw.Close();
            }

            // WaitForExit without a timeout also waits for the redirected asynchronous streams to
            // end, so every output line reaches the callback before it returns.
            CurrentPs.WaitForExit();
            CurrentPs.CancelErrorRead();
            CurrentPs.CancelOutputRead();

            if (CurrentPs.ExitCode != 0)
            {
                // AddPuncht catches this exception and falls back to an empty word list.
                throw new InvalidOperationException(
                    string.Format("ExtRunner caught non-zero exit code. [value = {0}]\n command: {1}", CurrentPs.ExitCode, CommandArgs)
                );
            }
        }

        /// <summary>
        /// Runで立ちあげたプロセスからの出力の読み取りを停止する
        /// </summary>
        public void Stop()
        {
            // Only the reading stops here. The process itself is not killed.
            lock(PsLock)
            {
                if (CurrentPs != null)
                {
                    // コールバックのハンドリングを停止
                    try
                    {
                        CurrentPs.CancelErrorRead();
                        CurrentPs.CancelOutputRead();
                    }
                    catch (InvalidOperationException)
                    {
                        // The asynchronous reads were never started, so there is nothing to cancel.
                    }
                }
            }
        }
}
}
