/*
 * Runs one process-wide batch recognizer behind static calls. Startup restores saved jobs, creates
 * the job queue and starts the worker tasks. The API calls register, inspect and cancel jobs, and
 * each throws InvalidOperationException before Startup or after Shutdown. Register places a job in
 * the table and on the channel; workers read the channel, run the job file by file and end it.
 * Unregister only changes the job's state, and worker 0's purge deletes the job later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Threading;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.WebApi
{
    public static class BatchRecognizer
    {
        /// <summary>
        /// Keeps Startup, Shutdown and the initialized check from interleaving; the call that
        /// follows a check runs without the lock.
        /// </summary>
        private static readonly object s_recognizer_lock = new object();
        private static BatchRecognizerImpl Recognizer { get; } = new BatchRecognizerImpl();

        public static void Startup(BatchRecognitionAppSettings settings)
        {
            lock (s_recognizer_lock)
            {
                Recognizer.Initialize(settings);
            }
        }

        public static void Shutdown()
        {
            lock (s_recognizer_lock)
            {
                Recognizer.Shutdown();
            }
        }

        public static (bool ret, RegisterApiResponse result) Register(BatchAsrJobId jobInfo)
        {
            CheckInitialized();
            return Recognizer.Register(jobInfo);
        }

        public static (bool ret, ResultApiResponse result) GetStatus(BatchAsrJobId jobInfo)
        {
            CheckInitialized();
            return Recognizer.GetStatus(jobInfo);
        }

        public static SummaryApiResponse GetSummary(BatchAsrJobId jobInfo)
        {
            CheckInitialized();
            return Recognizer.GetSummary(jobInfo);
        }

        public static (bool ret, UnregisterApiResponse result) Unregister(BatchAsrJobId jobInfo)
        {
            CheckInitialized();
            return Recognizer.Unregister(jobInfo);
        }

        private static void CheckInitialized()
        {
            lock (s_recognizer_lock)
            {
                if (!Recognizer.IsInitialized) throw new InvalidOperationException("BatchRecognizer is not initialized.");
            }
        }

        public class BatchRecognizerImpl
        {
            public bool IsInitialized { get; private set; }
            public bool IsRecognizerActive { get; private set; }
            private Channel<BatchAsrJob> JobQueue { get; set; }
            private BatchAsrJobTable JobTable { get; } = new();
            private List<Task> Runner { get; } = new();
            /// <summary>
            /// Seconds a worker waits for a queued job before looping to check IsRecognizerActive
            /// again and, for worker 0, to purge deleted jobs.
            /// </summary>
            public int RunnnerTimeout { get; set; } = 60;

            /// <summary>
            /// バッチ認識を初期化
            /// </summary>
            public void Initialize(BatchRecognitionAppSettings settings)
            {
                if (!IsInitialized)
                {
                    RDLogger.Debug("Startup batch recognizer. [MaxJobQueueLength: {0}, WorkerNum: {1}]",
                        settings.MaxJobQueueNum, settings.WorkerNum);

                    // Restore jobs
                    RestoreJobs();

                    // Initialize queue
                    if (settings.MaxJobQueueNum <= 0)
                    {
                        JobQueue = Channel.CreateUnbounded<BatchAsrJob>();
                    }
                    else
                    {
                        // With a positive limit, TryWrite in Register fails once that many jobs
                        // are waiting; zero or less means no limit.
                        JobQueue = Channel.CreateBounded<BatchAsrJob>(settings.MaxJobQueueNum);
                    }

                    // The correction is written back into the caller's settings object, and at
                    // least one worker always starts.
                    if (settings.WorkerNum <= 0)
                    {
                        RDLogger.Debug("Invalid WorkerNum '{0}'. Set WorkerNum to 1.", settings.WorkerNum);
                        settings.WorkerNum = 1;
                    }

                    // Start runner
                    IsRecognizerActive = true;
                    // Each task gets its index as state; only index 0 runs the deletion purge.
                    for (int i = 0; i < settings.WorkerNum; i++)
                    {
                        var r = new Task(BatchRunner, i);
                        Runner.Add(r);
                        r.Start();
                    }

                    // Initialized
                    IsInitialized = true;
                }
            }

            /// <summary>
            /// バッチ認識使用終了
            /// </summary>
            public void Shutdown()
            {
                // Only clears the flags: workers stop after their current file or wait timeout,
                // queued jobs stay in the channel, and nothing is awaited.
                IsRecognizerActive = false;
                IsInitialized = false;
            }

            /// <summary>
            /// The constructor reads the job's settings file, so it must already exist, and its
            /// exceptions reach the caller. Adding to the table first rejects a duplicate Id before
            /// queueing. If the queue then refuses the job, Remove deletes the job directory as
            /// well as the entry.
            /// </summary>
            public (bool ret, RegisterApiResponse result) Register(BatchAsrJobId jobInfo)
            {
                // ジョブを登録
                var job = new BatchAsrJob(jobInfo);
                RegisterApiResponse result = new RegisterApiResponse();
                if (!JobTable.Add(job))
                {
                    result.Desc = $"Job '{jobInfo.Id}' register to job table failed.";
                    return (false, result);
                }

                // ジョブキューに登録
                if (!JobQueue.Writer.TryWrite(job))
                {
                    JobTable.Remove(job);
                    result.Desc = $"Job '{jobInfo.Id}' register to job queue failed.";
                    return (false, result);
                }

                result.Job = jobInfo;
                return (true, result);
            }

            public (bool ret, ResultApiResponse result) GetStatus(BatchAsrJobId jobInfo)
            {
                ResultApiResponse result = new ResultApiResponse();
                if (!JobTable.Get(jobInfo.Id, out var job))
                {
                    result.Desc = $"Job '{jobInfo.Id}' not found.";
                    return (false, result);
                }

                result.Summary = job.GetSummary();
                // Per-file results come back only once the whole job is DONE; every .json file in
                // the job directory is read as a result, in enumeration order.
                if (job.State == JobState.DONE)
                {
                    result.Done = new();
                    foreach (var f in Directory.EnumerateFiles(jobInfo.GetJobDir(), "*.json"))
                    {
                        result.Done.Add(JsonIO.ReadFromFile<BatchAsrResultDetail>(f));
                    }
                }
                return (true, result);
            }

            /// <summary>
            /// The requested Id, minus any trailing '/', acts as a prefix of whole path parts, so
            /// container/user lists that user's jobs and not those of a user whose id starts with it.
            /// </summary>
            public SummaryApiResponse GetSummary(BatchAsrJobId jobInfo)
            {
                var result = new SummaryApiResponse
                {
                    Summarys = this.JobTable.GetSummary(jobInfo.Id.TrimEnd('/')),
                };
                result.JobNum = result.Summarys.Count;
                return result;
            }

            /// <summary>
            /// Succeeds for any job found, whatever its state.
            /// </summary>
            public (bool ret, UnregisterApiResponse result) Unregister(BatchAsrJobId jobInfo)
            {
                var result = new UnregisterApiResponse();
                if (!JobTable.Get(jobInfo.Id, out var job))
                {
                    result.Desc = $"Job '{jobInfo.Id}' not found.";
                    return (false, result);
                }

                job.Cancel();
                return (true, result);
            }

            /// <summary>
            /// Walks the batch root recursively and rebuilds a job from each directory exactly four
            /// levels deep whose last part parses as a GUID, such as
            /// root/container/user/model/&lt;guid&gt;. A directory that fails to load is logged and
            /// skipped. Restored jobs go into the table but not onto the queue, so they are never
            /// processed again.
            /// </summary>
            private void RestoreJobs()
            {
                Directory.CreateDirectory(FilePath.BatchDataRootDir);
                foreach (var d in Directory.EnumerateDirectories(FilePath.BatchDataRootDir, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        var pathArr = d.Replace(FilePath.BatchDataRootDir, "").Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
                        if (pathArr.Length != 4 || !Guid.TryParse(pathArr[3], out var _)) continue;
                        var jobId = new BatchAsrJobId()
                        {
                            ContainerName = pathArr[0],
                            UserId = pathArr[1],
                            ModelName = pathArr[2],
                            SessionId = pathArr[3],
                        };

                        // Restore job
                        var job = BatchAsrJob.Restore(jobId);

                        // Add job to table
                        JobTable.Add(job);
                    }
                    catch (Exception e)
                    {
                        RDLogger.Error("An error occurred while Job restoring: {0}", e.Message);
                    }
                }
            }

            /// <summary>
            /// Each pass waits for a job and claims it with ProcessStart. It then calls Process
            /// until no file is left or the recognizer stops, and finishes with ProcessEnd. A
            /// timed-out wait throws OperationCanceledException, which is caught and starts the
            /// next pass.
            /// </summary>
            private async void BatchRunner(object? id)
            {
                var taskId = (int)id!;
                while (IsRecognizerActive)
                {
                    using var ct_timeout = new CancellationTokenSource();
                    try
                    {
                        // Worker 0 purges DELETING jobs before each wait and after each file, so
                        // canceled jobs are removed even while it is busy.
                        if (taskId == 0) JobTable.DeleteJobs();

                        // Startup wait
                        ct_timeout.CancelAfter(TimeSpan.FromSeconds(RunnnerTimeout));

                        // Another worker may take the job between this wake-up and TryRead, and
                        // then this one loops back.
                        await JobQueue.Reader.WaitToReadAsync(ct_timeout.Token);

                        // Load Job
                        if (!JobQueue.Reader.TryRead(out var job)) continue;

                        // Job Start
                        if (!job.ProcessStart()) continue;

                        // Loop job
                        bool result = true;
                        while (IsRecognizerActive && result)
                        {
                            result = job.Process();
                            if (taskId == 0) JobTable.DeleteJobs();
                        }

                        // Job End
                        job.ProcessEnd();
                    }
                    catch (OperationCanceledException) { continue; }
                    catch (Exception e)
                    {
                        RDLogger.Error("An error occurred while Job processing: {0}", e.Message);
                    }
                }
            }
        }
    }
}
