/*
 * Runs one batch recognition job kept in its own directory. The constructor reads the job's
 * settings file. Each Process call transcribes one audio file and writes a success or error JSON
 * file for it. The done and failed lists feed the progress summary. State moves WAITING →
 * PROCESSING → DONE through ProcessStart, Process and ProcessEnd, and Cancel can send it to
 * CANCELING or DELETING. DELETING is final because the setter ignores any later change.
 * BatchAsrJobId maps a job to a directory under the batch root, and BatchAsrJobTable holds live
 * jobs by Id and deletes a job's directory when it removes the job.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
using System.Linq;
using System.Diagnostics;
using NAudio.Wave;
using System.Runtime.Serialization;
using Jp.Co.Telleza.RDService.RDEngine;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.WebApi
{
    public class BatchAsrJob
    {
        /// <summary>
        /// Makes the DELETING check and the assignment one step for concurrent writers; reads of
        /// the state take no lock.
        /// </summary>
        private readonly object _state_lock = new object();
        private JobState _state;
        public JobState State
        {
            get => _state; 
            private set
            {
                lock (_state_lock)
                {
                    // Once a job is DELETING it stays DELETING, so a late ProcessEnd or Cancel
                    // cannot bring back a job already marked for removal; the log line then
                    // reports the unchanged state.
                    if (_state != JobState.DELETING)
                    {
                        _state = value;
                    }
                    RDLogger.Debug("Change Job state '{0}' to {1}.", JobId.Id, _state);
                }
            }
        }
        public BatchAsrJobId JobId { get; }
        private BatchAsrSetting Setting { get; set; }

        /// <summary>
        /// After Restore these lists hold 0..n-1, built from file counts rather than from the
        /// actual file numbers.
        /// </summary>
        public List<int> DoneFileNoList { get; } = new List<int>();
        public List<int> FailedFileNoList { get; } = new List<int>();
        private int CurrentFileNo { get; set; }
        public static string SettingFileName { get; } = "settings.dat";

        /// <summary>
        /// Reads settings.dat from the job directory, so the directory must already exist;
        /// GetJobDir throws ArgumentException for an Id that resolves outside the batch root.
        /// </summary>
        public BatchAsrJob(BatchAsrJobId jobId)
        {
            // Read setting.
            Setting = JsonIO.ReadFromFile<BatchAsrSetting>(Path.Join(jobId.GetJobDir() , SettingFileName));

            JobId = jobId;
            JobId.UserTag = Setting.UserTag;
        }

        /// <summary>
        /// Rebuilds a job after a restart from its result files alone: each file ending 's.json'
        /// counts as done and each ending 'e.json' counts as failed. If the two counts cover every
        /// original file name the job is DONE, otherwise ABORTED; for example 3 successes and 1
        /// error out of 5 files gives ABORTED.
        /// </summary>
        public static BatchAsrJob Restore(BatchAsrJobId jobId)
        {
            var job = new BatchAsrJob(jobId);
            job.DoneFileNoList.AddRange(Enumerable.Range(0, Directory.EnumerateFiles(job.JobId.GetJobDir(), "*s.json").Count()));
            job.FailedFileNoList.AddRange(Enumerable.Range(0, Directory.EnumerateFiles(job.JobId.GetJobDir(), "*e.json").Count()));

            // Check status
            if (job.DoneFileNoList.Count + job.FailedFileNoList.Count == job.Setting.OriginalFileNameList.Count)
            {
                job.State = JobState.DONE;
            }
            else
            {
                job.State = JobState.ABORTED;
            }

            return job;
        }

        public BatchAsrJobSummary GetSummary()
        {
            return new BatchAsrJobSummary()
            {
                State = State.ToString(),
                JobId = JobId,
                Progress = new BatchAsrJobProgress()
                {
                    Total = Setting.OriginalFileNameList.Count,
                    Done = DoneFileNoList.Count,
                    Failed = FailedFileNoList.Count,
                },
            };
        }

        /// <summary>
        /// Claims a queued job for a worker; any other state, such as DELETING after a cancel while
        /// queued, makes the worker skip the job.
        /// </summary>
        public bool ProcessStart()
        {
            if (State != JobState.WAITING)
            {
                // Cannot start job
                return false;
            }

            State = JobState.PROCESSING;
            return true;
        }

        /// <summary>
        /// A normal run ends as DONE, and a run canceled part way becomes DELETING so the purge
        /// removes it; any other state returns false and stays unchanged.
        /// </summary>
        public bool ProcessEnd()
        {
            if (State == JobState.PROCESSING)
            {
                State = JobState.DONE;
            }
            else if (State == JobState.CANCELING)
            {
                State = JobState.DELETING;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles exactly one file per call and returns true whether that file succeeded or
        /// failed, so the caller keeps looping. It returns false when the job is not PROCESSING or
        /// every file has been taken. Each outcome is written to disk before the file number goes
        /// into the done or failed list.
        /// </summary>
        public bool Process()
        {
            if (State != JobState.PROCESSING)
            {
                // Cannot run job
                return false;
            }
            if (Setting.OriginalFileNameList.Count <= CurrentFileNo)
            {
                // Job done.
                return false;
            }

            // The counter moves forward before any work, so a file that throws is recorded as
            // failed and is never retried.
            var current_no = CurrentFileNo++;

            var param = new BatchAsrParam();
            BlockAsrBuffer? buffer = null;
            IAsrEngine? engine = null;
            RubyDictation? dictation = null;

            try
            {
                // Load settings.
                param = Setting.GetAsrParam(current_no);

                // Load audio file (If not load, using default format).
                var (audio, format) = ReadAudioFile(current_no, param.Setting.Format);
                // A WAV header's format replaces the configured one. The session label set next
                // joins the zero-padded file number, the job Id and the original name with the
                // separator: file 3 of job 'c/u/m/g' named 'a.wav' gives '00000003/c/u/m/g/a.wav'
                // with '/' as the separator.
                param.Setting.Format = format;

                // Set session label.
                param.Setting.SessionId = string.Format("{0:D8}{3}{1}{3}{2}", current_no, JobId.Id, Setting.OriginalFileNameList[current_no], Path.DirectorySeparatorChar);

                if (audio.Length == 0)
                {
                    WriteFailed($"Audio data is empty. (filename:'{param.FileName}')", param, current_no);
                    FailedFileNoList.Add(current_no);
                    return true;
                }

                // Initialize recognition engine.
                var container_name = (JobId.ContainerName != BatchAsrJobId.DefaultContainerName) ? JobId.ContainerName : null;
                var user_id = (JobId.UserId != BatchAsrJobId.DefaultUserId) ? JobId.UserId : null;
                var n_best = Setting.NBest;
                dictation = new RubyDictation(container_name, user_id, n_best);
                // A null engine for the model name fails only this file; the next call tries again
                // with a new dictation.
                engine = dictation.GetEngine(JobId.ModelName);
                if (engine is null)
                {
                    WriteFailed($"ASR Engine assign failed. (language model:'{JobId.ModelName}')", param, current_no);
                    FailedFileNoList.Add(current_no);
                    return true;
                }

                // Recognition initialize.
                var engine_format = new AudioFormat(engine.Format.Encoding, engine.Format.SampleRate, engine.Format.BitsPerSample, param.Setting.Format.ChNum);
                // The buffer gets the engine's encoding, sample rate and bit depth but the file's
                // channel count.
                buffer = new BlockAsrBuffer(audio, engine_format, param.Setting, dictation.User);

                // Start recognize.
                RDLogger.Debug("ASR start. (filename:'{0}')", param.FileName);
                // The outcome is read from the buffer afterwards: an error text means failure,
                // otherwise a completed buffer is a success and an incomplete one is a failure.
                dictation.DoRecognize(buffer, engine);

                if (string.IsNullOrEmpty(buffer.AsrError))
                {
                    // Recognize sucucess
                    if (buffer.IsCompleted)
                    {
                        WriteSucceeded(buffer.AsrResults, param, current_no);
                        DoneFileNoList.Add(current_no);
                    }
                    else
                    {
                        // Recognize not completed
                        WriteFailed($"Asr not completed.", param, current_no);
                        FailedFileNoList.Add(current_no);
                    }
                }
                else
                {
                    // Recognize error
                    WriteFailed(buffer.AsrError, param, current_no);
                    FailedFileNoList.Add(current_no);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including an unreadable file or a failed result write, becomes a
                // failed entry; if this write throws as well, the exception leaves Process.
                WriteFailed($"An error occurred while Recognition Process : {e.Message}", param, current_no);
                FailedFileNoList.Add(current_no);
                return true;
            }
            finally
            {
                // Runs on every return path, including the early failures, so the buffer is closed
                // and the engine released even when recognition throws.
                buffer?.Close();
                dictation?.ReleaseEngine(engine);
            }
        }

        /// <summary>
        /// A running job is only flagged CANCELING, so its worker finishes the current file and
        /// ProcessEnd turns it into DELETING. A job in any other state except CANCELING goes
        /// straight to DELETING for the next purge.
        /// </summary>
        public void Cancel()
        {
            if (State == JobState.PROCESSING)
            {
                State = JobState.CANCELING;
            }
            else if (State != JobState.CANCELING)
            {
                State = JobState.DELETING;
            }
        }

        /// <summary>
        /// Read audio file.
        /// </summary>
        /// <param name="fileNo">Index</param>
        /// <param name="defaultFormat">If audio file is not a wave file, using default format.</param>
        /// <returns>Audio buffer and format</returns>
        private (byte[] audio, AudioFormat format) ReadAudioFile(int fileNo, AudioFormat defaultFormat)
        {
            var audioFilename = Path.Join(JobId.GetJobDir(), BatchAsrSetting.GetAudioFileName(fileNo));

            RDLogger.Debug("Loading audio file. (filename: '{0}')", Setting.OriginalFileNameList[fileNo]);
            // Any failure to parse the file as WAV, including a missing file, falls through to the
            // raw read below, and that read throws if the file cannot be read.
            try
            {
                using (var audioReader = new WaveFileReader(audioFilename))
                {
                    var audio = new byte[audioReader.Length];
                    audioReader.Read(audio, 0, audio.Length);

                    var waveFormat = audioReader.WaveFormat;
                    return (audio, new AudioFormat(waveFormat.Encoding.ToString().ToLower(),
                    waveFormat.SampleRate, waveFormat.BitsPerSample, waveFormat.Channels));
                }
            }
            catch (Exception)
            {
            }

            // Load data as is.
            return (File.ReadAllBytes(audioFilename), defaultFormat);
        }

        private void WriteSucceeded(List<string> results, BatchAsrParam param, int fileNo)
        {
            RDLogger.Debug("ASR done. (filename: '{0}')", Setting.OriginalFileNameList[fileNo]);

            var result = new BatchAsrResultDetail()
            {
                Succeeded = true,
                Setting = param,
                Details = results
            };
            WriteResult(result, fileNo);
        }

        private void WriteFailed(string message, BatchAsrParam param, int fileNo)
        {
            RDLogger.Debug("ASR failed. (filename: '{0}', error = {1})", Setting.OriginalFileNameList[fileNo], message);

            var result = new BatchAsrResultDetail()
            {
                Succeeded = false,
                Setting = param,
                ErrorMessage = message
            };
            WriteResult(result, fileNo);
        }

        /// <summary>
        /// The name comes from the file number and the outcome: file 12 gives '00000012s.json' on
        /// success and '00000012e.json' on failure, the suffixes that Restore counts.
        /// </summary>
        private void WriteResult(BatchAsrResultDetail result, int fileNo)
        {
            var filename = Path.Join(JobId.GetJobDir(), BatchAsrSetting.GetResultFileName(fileNo, result.Succeeded));
            File.WriteAllText(filename, JsonIO.ObjectToJson(result));
        }
    }

    /// <summary>
    /// The same four fields form the Id, which is both the table key and the relative job
    /// directory; '-' is the default for container and user.
    /// </summary>
    [DataContract]
    public class BatchAsrJobId
    {
        [DataMember(Name = "user_tag")]
        public Dictionary<string, string> UserTag { get; set; }

        public const string DefaultModelName = "ja_telleza_draviria";
        public const string DefaultContainerName = "-";
        public const string DefaultUserId = "-";
        [DataMember(Name = "model_name", EmitDefaultValue = false)]
        public string ModelName { get; set; } = DefaultModelName;
        [DataMember(Name = "container_name", EmitDefaultValue = false)]
        public string ContainerName { get; set; } = DefaultContainerName;
        /// <summary>
        /// user_id
        /// </summary>
        [DataMember(Name = "user_id", EmitDefaultValue = false)]
        public string UserId { get; set; } = DefaultUserId;
        /// <summary>
        /// session_id
        /// </summary>
        [DataMember(Name = "session_id", EmitDefaultValue = false)]
        public string SessionId { get; set; } = string.Empty;
        public string Id => Path.Join(ContainerName, UserId, ModelName, SessionId);

        /// <summary>
        /// Resolves the full job path and throws ArgumentException for an Id that lands outside the
        /// root, such as one with '..' segments. The check treats an empty root as '.', while the
        /// returned path is built from the configured root as written.
        /// </summary>
        public string GetJobDir()
        {
            var rootDir = Path.GetFullPath(string.IsNullOrEmpty(FilePath.BatchDataRootDir) ? "." : FilePath.BatchDataRootDir);
            var fullJobDir = Path.GetFullPath(Path.Join(rootDir, Id));
            var rootPrefix = Path.TrimEndingDirectorySeparator(rootDir) + Path.DirectorySeparatorChar;
            if (!fullJobDir.StartsWith(rootPrefix, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Invalid job id '{Id}'.");
            }
            return FilePath.Normalize(Path.Join(FilePath.BatchDataRootDir, Id));
        }
    }

    public class BatchAsrJobTable
    {
        private ConcurrentDictionary<string, BatchAsrJob> JobTable { get; } = new();

        public bool Add(BatchAsrJob job)
        {
            return JobTable.TryAdd(job.JobId.Id, job);
        }

        /// <summary>
        /// Deletes the job's whole directory, audio and results included, only when this call
        /// removed the job from the table; a directory error is thrown after the entry is already
        /// gone.
        /// </summary>
        public bool Remove(BatchAsrJob job)
        {
            var ret = JobTable.TryRemove(job.JobId.Id, out var _);
            if (ret) Directory.Delete(job.JobId.GetJobDir(), true);
            return ret;
        }

        public bool Get(string key, out BatchAsrJob job)
        {
            return JobTable.TryGetValue(key, out job);
        }

        public void DeleteJobs()
        {
            // Keys are copied to a list first so removals do not disturb the enumeration; a
            // failure on one job is logged and the rest still go ahead.
            foreach (var key in JobTable.Keys.Where(x => JobTable[x].State == JobState.DELETING).ToList())
            {
                try
                {
                    if (Get(key, out var job)) Remove(job);
                }
                catch (Exception e)
                {
                    RDLogger.Error("An error occurred while delete job {0} : {1}", key, e.Message);
                }
            }
        }

        /// <summary>
        /// Results are sorted by Id, so the listing order is stable between calls.
        /// </summary>
        public List<BatchAsrJobSummary> GetSummary(string prefix)
        {
            var keys = JobTable.Keys.Where(x => x.StartsWith(prefix + Path.DirectorySeparatorChar)).ToList();
            keys.Sort();

            List<BatchAsrJobSummary> summarys = new List<BatchAsrJobSummary>();
            foreach (var key in keys)
            {
                if (Get(key, out var job))
                {
                    summarys.Add(job.GetSummary());
                }
            }
            return summarys;
        }
    }
}
