/*
 * Provides stateless helpers for the recording server: audio-format arithmetic, timestamp parsing,
 * WAV header inspection, confidence mapping, SHA-256 hex hashing, JSON conversion, file, folder,
 * disk and zip operations, and launching a program with a user token. Most methods catch their own
 * exceptions, log through WriteLog or Log.WriteLog, and report failure as false, -1, null or an
 * empty string, so callers must check return values. The file helpers build on each other:
 * CopyFileToBackup chains FileExists, RenameFile, CopyFile and DeleteFile, GetWavHeaderSize relies
 * on GetWavDataSize, and FileCompress calls CreateDirectory first. WriterDebugLog reads its target
 * folder from VR_RS100.ConfigData at each call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using static VRRS100.Info.InfoIndex;

namespace VRRS100.Logic.Sys
{
    /// <summary>
    /// クラス：Function（共通関数）
    /// </summary>
    public class Function
    {
        /// <summary>Seed of the database password (GetSHA256Password); the service and PortChangeTool open the same databases with it.</summary>
        public const string DbPasswordSeed = @"PLACEHOLDER_DB_PASSWORD_SEED";

        /// <summary>
        /// 指標値をインクリメントする
        /// </summary>
        /// <param name="counter">対象の指標値</param>
        /// <returns>指標値（2147483647以上で0に戻る）</returns>
        public ulong IncrementCounter(ulong counter)
        {
            // 指標値の最大は32bit値まで
            // 32bit値を超えたら「0」に戻る
            if (counter < 2147483647ul)
            {
                // Values below 2147483647 step up by one, so 2147483646 becomes 2147483647. The
                // next call sees 2147483647 and takes the else branch, returning 0. Any larger
                // input a caller passes in also restarts at 0 rather than throwing, so results
                // always stay within 0..2147483647.
                counter++;
            }
            else
            {
                counter = 0;
            }

            return counter;
        }

        /// <summary>
        /// 録音方式からデータバイトサイズを取得する
        /// </summary>
        /// <param name="recordingMethod">録音方式</param>
        /// <returns>データバイトサイズ[Byte]（失敗したら-1）</returns>
        public int GetVoiceSize1s(TypeRecordingMethod recordingMethod)
        {
            // The three factors start at zero and each case sets all of them together. Their
            // product at the end is the number of bytes of audio per second for that method.
            int sampleRate = 0;
            int channels = 0;
            int sampleSiz = 0;

            // Each known recording method maps to a sample rate, a channel count and bytes per
            // sample. An unlisted method returns -1 before the multiplication, so callers must
            // treat a negative result as unknown.
            switch (recordingMethod)
            {
            case TypeRecordingMethod.G711_uLaw_8K_8Bit_Mono:
                sampleRate = 8000;
                channels = 1;
                sampleSiz = 1;
                break;

            case TypeRecordingMethod.PCM_8K_16Bit_Mono:
                sampleRate = 8000;
                channels = 1;
                sampleSiz = 2;
                break;

            case TypeRecordingMethod.PCM_16K_16Bit_Mono:
                sampleRate = 16000;
                channels = 1;
                sampleSiz = 2;
                break;

            case TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste:
                sampleRate = 8000;
                channels = 2;
                sampleSiz = 1;
                break;

            case TypeRecordingMethod.PCM_8K_16Bit_Ste:
                sampleRate = 8000;
                channels = 2;
                sampleSiz = 2;
                break;

            case TypeRecordingMethod.PCM_16K_16Bit_Ste:
                sampleRate = 16000;
                channels = 2;
                sampleSiz = 2;
                break;

            default:
                return -1;
            }

            // Worked example: PCM_16K_16Bit_Ste gives 16000 × 2 × 2 = 64000 bytes per second, and
            // G711_uLaw_8K_8Bit gives 8000 × 1 × 1 = 8000.
            return sampleRate * channels * sampleSiz;
        }

        /// <summary>
        /// 録音方式を判定し、ステレオならTRUEを返す
        /// </summary>
        /// <param name="method">録音方式</param>
        /// <returns>ステレオならTRUE、それ以外ならFALSE</returns>
        public bool IsStereo(TypeRecordingMethod method)
        {
            // Only the three _Ste methods count as stereo, the same ones that set two channels in
            // GetVoiceSize1s. Every other value, including ones GetVoiceSize1s rejects, is
            // reported as not stereo.
            if(method == TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste ||
               method == TypeRecordingMethod.PCM_8K_16Bit_Ste ||
               method == TypeRecordingMethod.PCM_16K_16Bit_Ste)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 時刻文字列（yyyyMMddHHmmssの14文字）からDateTime型を取得する
        /// </summary>
        /// <param name="time">時刻文字列</param>
        /// <param name="dateTime">DateTime型の時刻</param>
        /// <returns>TRUE（成功）、FALSE（失敗）</returns>
        public bool GetStringTimeToDateTime(string time, ref DateTime dateTime)
        {
            // A null or wrong-length string returns false at once and is not logged. Only the
            // exact 14-character form is accepted.
            if (time == null || time.Length != 14)
            {
                return false;
            }

            try
            {
                int year, month, day, hour, minute, second;

                // Each field is cut at fixed offsets: year 0-3, month 4-5, day 6-7, hour 8-9,
                // minute 10-11, second 12-13. A non-numeric field returns false without logging.
                if (!int.TryParse(time.Substring(0, 4), out year) ||
                    !int.TryParse(time.Substring(4, 2), out month) ||
                    !int.TryParse(time.Substring(6, 2), out day) ||
                    !int.TryParse(time.Substring(8, 2), out hour) ||
                    !int.TryParse(time.Substring(10, 2), out minute) ||
                    !int.TryParse(time.Substring(12, 2), out second))
                {
                    return false;
                }

                // Fields that parse but form no valid time, such as month 13 or hour 24, make the
                // constructor throw; the catch logs this and returns false. On every false path
                // dateTime keeps the value the caller passed in.
                dateTime = new DateTime(year, month, day, hour, minute, second);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("時刻フォーマット異常。データ：{0}。{1}", time, e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Wavファイルから実データのサイズを取得する
        /// </summary>
        /// <param name="stream">録音ファイルのストリーム</param>
        /// <returns>実データのバイト数（取得失敗は-1）</returns>
        public long GetWavDataSize(FileStream stream)
        {
            // headerを解析したものを返す
            byte[] chnk = new byte[] { 0x64, 0x61, 0x74, 0x61 };        // "data"
            // Only the first 1024 bytes are searched. A data chunk marker that starts further into
            // the file is not found, and the method returns -1.
            byte[] header = new byte[4];
            byte[] buff = new byte[1024];
            int pos = -1;
            long dataSize = -1;

            if (stream == null || stream.Length == 0)
            {
                return -1;
            }

            try
            {
                // 先頭から1024バイト分取得
                stream.Seek(0, SeekOrigin.Begin);
                // Read may return fewer bytes than requested, for example on a short file. The
                // rest of buff stays zero, so the search simply finds nothing. The stream is left
                // positioned after the bytes read, so callers that go on reading must seek again.
                stream.Read(buff, 0, buff.Length);

                // "data"を探す
                for (int i = 0; i < buff.Length - 3; i++)
                {
                    // Scans byte by byte for the four-byte marker held in chnk. The first match
                    // wins and its index is kept in pos.
                    if (chnk[0] == buff[i] &&
                        chnk[1] == buff[i + 1] &&
                        chnk[2] == buff[i + 2] &&
                        chnk[3] == buff[i + 3])
                    {
                        pos = i;
                        break;
                    }
                }

                if (pos >= 0)
                {
                    // The four bytes after the marker hold the chunk size. If the marker lies in
                    // the last seven bytes of the buffer, this copy would run past 1024 and
                    // throws. The catch then logs the error and dataSize stays -1.
                    Array.Copy(buff, pos + 4, header, 0, header.Length);
                    // BitConverter uses the machine's byte order; on little-endian hardware that
                    // matches the little-endian size field of a WAV file. A stored size of
                    // 0x80000000 or more reads as negative, which GetWavHeaderSize treats as
                    // failure.
                    dataSize = BitConverter.ToInt32(header, 0);
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("Wavデータサイズ取得失敗。{0}", e.Message), true);
            }

            return dataSize;
        }

        /// <summary>
        /// Wavファイルのヘッダーサイズを取得する
        /// </summary>
        /// <param name="stream">Wavファイルのストリーム</param>
        /// <returns>Wavヘッダーのバイトサイズ（取得できなかったら-1）</returns>
        public long GetWavHeaderSize(FileStream stream)
        {
            long size = -1;

            if (stream == null || stream.Length == 0)
            {
                return -1;
            }

            try
            {
                // Delegates to GetWavDataSize, which also moves the stream position. The header
                // size is taken to be everything in the file that is not declared data.
                long dataSize = GetWavDataSize(stream);

                // 実データのサイズが取得できていれば計算で求める
                if (dataSize >= 0)
                {
                    // Example: a 16044-byte file whose data chunk declares 16000 bytes gives 16044
                    // - 16000 = 44. Only total length and data size are used, so any bytes after
                    // the audio data are counted here too.
                    size = stream.Length - dataSize;
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("Wavヘッダーサイズ取得失敗。{0}", e.Message), true);
            }
            
            return size;
        }

        /// <summary>
        /// confidence値を変換テーブルを元に変換する
        /// </summary>
        /// <param name="table">変換テーブル</param>
        /// <param name="value">元のconfidence値</param>
        /// <param name="minValue">変換テーブルに該当しなかった場合に使用する値</param>
        /// <returns>変換後のconfidence値</returns>
        public float ConvertWordConfidence(float[,] table, float value, float minValue)
        {
            // 変換テーブルを元に変換する
            for (int i = 0; i < table.GetLength(0); i++)
            {
                // Rows are tried in order and the first row whose threshold in column 1 is at or
                // below value returns its column 0. Example with rows {1.0, 0.9} and {0.5, 0.3}:
                // value 0.4 fails 0.9, matches 0.3 and returns 0.5, while value 0.1 matches
                // neither and returns minValue. An empty table also gives minValue.
                if (value >= table[i, 1])
                {
                    return table[i, 0];
                }
            }

            // 変換テーブルに該当しなかった場合は指定値を返す
            return minValue;
        }

        /// <summary>
        /// 平文パスワードをSHA256に暗号化した文字列を取得する
        /// </summary>
        /// <param name="password">暗号化する平文パスワード</param>
        /// <returns>暗号化された文字列（失敗したら空）</returns>
        public string GetSHA256Password(string password)
        {
            // The password is turned into bytes with Encoding.ASCII before hashing, so a stored
            // hash only compares equal to one made the same way. A null password throws inside the
            // try and yields an empty string.
            try
            {
                //バイト列をSHA256のハッシュ値に変換する
                byte[] data = Encoding.ASCII.GetBytes(password);
                var sha_256 = new SHA256CryptoServiceProvider();
                byte[] bs = sha_256.ComputeHash(data);
                StringBuilder stringBuilder = new StringBuilder();

                stringBuilder.Clear();

                for (int i = 0; i < bs.Length; i++)
                {
                    stringBuilder.Append(string.Format("{0:X2}", bs[i]));
                }

                // Each of the 32 hash bytes becomes two uppercase hex digits, and the whole string
                // is then lowercased. A successful result is therefore always 64 lowercase hex
                // characters.
                return stringBuilder.ToString().ToLower();
            }
            catch (Exception e)
            {
                WriteLog(string.Format("パスワード作成失敗。{0}", e.Message), true);

                return string.Empty;
            }
        }

        /// <summary>
        /// ClassをJson文字列化
        /// </summary>
        /// <param name="source">Json化したいクラス</param>
        /// <param name="Indented">読みやすくするか</param>
        /// <returns>Json文字列</returns>
        public string JsonConvertSerialize(object source, bool Indented)
        {
            // A null source returns null without logging. A serialization failure also returns
            // null but is logged. Indented only changes whitespace, not content.
            string jsonString = null;

            if (source != null)
            {
                try
                {
                    jsonString = JsonConvert.SerializeObject(source, Indented ? Formatting.Indented : Formatting.None);
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Json文字列化失敗。{0}", ex.Message), true);
                    return null;
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Json文字列をClassにシリアル化
        /// </summary>
        /// <param name="source">Json文字列</param>
        /// <param name="data">シリアル化するクラス</param>
        /// <returns>成功、失敗</returns>
        public bool JsonConvertDeserialize<T>(string source, ref T data)
        {
            // A null source leaves data untouched and still reports success. Only an exception
            // from Json.NET gives false, and data then also keeps its previous value.
            if (source != null)
            {
                try
                {
                    data = JsonConvert.DeserializeObject<T>(source);
                }
                catch (Exception e)
                {
                    WriteLog(string.Format("Jsonシリアル化失敗。{0}", e.Message), true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 埋め込みリソースからファイルを取得する
        /// </summary>
        /// <param name="path">リソースパス</param>
        /// <param name="encoding">エンコーディング</param>
        /// <returns>ファイルの内容（nullの場合はエラー）</returns>
        public string LoadResourceFile(string path, Encoding encoding)
        {
            // Null comes back in two cases: the name is not a manifest resource of the executing
            // assembly, which is not logged, or reading it failed, which is logged. The name must
            // be the full manifest resource name.
            string buff = null;

            try
            {
                // アセンブリ取得
                Assembly assembly = Assembly.GetExecutingAssembly();

                // リソースからデータ取得
                if (assembly.GetManifestResourceInfo(path) != null)
                {
                    // リソースファイルのパスを記入
                    using (Stream stream = assembly.GetManifestResourceStream(path))
                    {
                        // リソースファイルのエンコード
                        using (StreamReader sr = new StreamReader(stream, encoding))
                        {
                            // The caller's encoding decodes the stream. A byte order mark at the
                            // start of the resource takes precedence over it.
                            buff = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("埋め込みリソース取得失敗。{0}", e.Message), true);

                buff = null;
            }

            return buff;
        }

        /// <summary>
        /// 起動している実行ファイルパスを取得する
        /// </summary>
        /// <returns>起動している実行ファイルパス</returns>
        public string GetStartupPath()
        {
            string path;

            try
            {
                // Returns the folder of the entry assembly, not the current directory, so the
                // result does not depend on where the process was started from. When no entry
                // assembly is available, the null access is caught, logged and an empty string
                // returned.
                path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("実行ファイルパス取得失敗。{0}。", e.Message), true);

                return string.Empty;
            }

            return path;
        }

        /// <summary>
        /// ドライブの空き容量を取得する
        /// </summary>
        /// <param name="path">ドライブのパス</param>
        /// <param name="diskFreeSpace">ドライブの空き容量[バイト]（失敗したら-1）</param>
        /// <returns>成功/失敗</returns>
        public bool GetDiskFreeSpace(string path, out long diskFreeSpace)
        {
            // diskFreeSpace stays -1 on every false return.
            diskFreeSpace = -1;

            try
            {
                // ドライブのパスが長さを満たしているか
                if(path == null || path.Length < 3)
                {
                    return false;
                }

                // ドライブ名がアルファベット1文字か
                if(Regex.IsMatch(path.Substring(0, 1), "^[a-zA-Z]+$") == false || 
                   path.Substring(1, 2) != ":\\")
                {
                    return false;
                }

                // Only a path that starts with a letter, a colon and a backslash passes the checks
                // above. For example, "D:\rec\" gives drive "D", while "D:", UNC paths and
                // relative paths return false. Only the drive letter is used, so any folder part
                // is ignored.
                DriveInfo drive = new DriveInfo(path.Substring(0, 1));

                // ドライブの状態を取得
                if (drive.IsReady)
                {
                    // 使用していないバイト数を取得
                    diskFreeSpace = drive.AvailableFreeSpace;
                }
                else
                {
                    // A drive that exists but is not ready, such as an empty removable drive,
                    // returns false without logging. AvailableFreeSpace honours per-user disk
                    // quotas, so it can be less than the drive's total free space.
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ドライブ空き容量取得失敗。ドライブ：{0}。{1}", path, e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したパスにファイルが存在するか確認
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>存在していたらTrue</returns>
        public bool FileExists(string path)
        {
            try
            {
                // パスが存在しているか
                if (path == null || path.Length == 0)
                {
                    return false;
                }

                // The folder is checked before the file. A bare file name has an empty folder
                // part, Directory.Exists is false for it and the method returns false, so callers
                // pass full paths. Null or empty input also returns false.
                if (Directory.Exists(Path.GetDirectoryName(path)) == false)
                {
                    return false;
                }

                return File.Exists(path);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイル有無チェック失敗。ファイル：{0}。{1}", path, e.Message), true);

                return false;
            }
        }

        /// <summary>
        /// ファイル(パス)をコピーする
        /// </summary>
        /// <param name="source">コピー元ファイル</param>
        /// <param name="dest">コピー先ファイル</param>
        /// <returns>TRUE（成功） または FALSE（失敗）</returns>
        public bool CopyFile(string source, string dest)
        {
            try
            {
                // コピー先のディレクトリを取得して、ディレクトリが存在してなかったら作る
                string destDir = Path.GetDirectoryName(dest);

                // The destination folder is created recursively if it is missing. A bare file name
                // gives an empty folder, for which CreateDirectory throws, so dest must include a
                // folder.
                if (Directory.Exists(destDir) == false)
                {
                    // コピー先のディレクトリがなければ再帰的に作成
                    Directory.CreateDirectory(destDir);
                }

                // 既存ファイルがあった場合は何もしない
                if (File.Exists(dest))
                {
                    // An existing destination counts as success and is not overwritten, even if
                    // its content differs from source.
                    return true;
                }

                // ファイルをコピーする
                File.Copy(source, dest);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイルコピー失敗。コピー元：{0}、コピー先：{1}。{2}", source, dest, e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// バックアップ付きファイルコピー
        /// コピー先にファイルがあったらリネームして、コピー完了できなかったら元のファイルに戻す
        /// </summary>
        /// <param name="source">コピー元ファイルのパス</param>
        /// <param name="dest">コピー先ファイルのパス</param>
        /// <returns>成功、失敗</returns>
        public bool CopyFileToBackup(string source, string dest)
        {
            // Order matters here. dest is renamed away before copying because CopyFile leaves an
            // existing destination untouched. The renamed file is deleted only after the copy
            // succeeds, so a failed copy can be rolled back. ret ends true only when source was
            // copied to dest.
            bool ret = true;
            string renamePath = string.Empty;

            try
            {
                // 既存ファイルがあるか確認
                if (FileExists(dest))
                {
                    // リネームパスを決める
                    for (int i = 0; i < 10; i++)
                    {
                        // Candidate names append the current second and an index 0-9 to dest, such
                        // as dest + "_old_<yyyyMMddHHmmss>_0". If all ten exist, the loop ends on
                        // index 9 anyway, and RenameFile then returns false because that name is
                        // taken.
                        renamePath = string.Format("{0}_old_{1}_{2}", dest, DateTime.Now.ToString("yyyyMMddHHmmss"), i);

                        // リネームパスの重複チェック
                        if (FileExists(renamePath) == false)
                        {
                            break;
                        }
                    }
                    
                    // リネームして
                    if (RenameFile(dest, renamePath))
                    {
                        // ファイルをコピー
                        if (CopyFile(source, dest))
                        {
                            // リネームしたファイルを削除
                            DeleteFile(renamePath, false, true);
                        }
                        else
                        {
                            // 失敗した場合はリネームしたファイルを正規のファイルに戻す
                            ret = false;
                            // Restores the original name after a failed copy. If this rename also
                            // fails, the old content stays under renamePath and dest may be
                            // missing; ret is false either way. A failed deletion of the backup
                            // after a good copy is logged but leaves ret true.
                            RenameFile(renamePath, dest);
                        }
                    }
                    else
                    {
                        // リネーム失敗したら何もしない
                        ret = false;
                    }
                }
                else
                {
                    // 既存ファイルが無ければそのままコピーする
                    ret = CopyFile(source, dest);
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイルコピー失敗。コピー元：{0}、コピー先：{1}。{2}", source, dest, e.Message), true);

                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 指定したパスのファイルを削除する
        /// </summary>
        /// <param name="path">削除するファイルのパス</param>
        /// <param name="emptyDirDelete">指定したパスのディレクトリが空ならディレクトリも削除する</param>
        /// <param name="errorLog">削除に失敗した場合はログに記録するか</param>
        public bool DeleteFile(string path, bool emptyDirDelete, bool errorLog = true)
        {
            try
            {
                // A missing file or folder is not an error: nothing is deleted and true is
                // returned. A root path such as "C:\" gives a null folder, which the
                // Directory.Exists checks treat as absent.
                string dir = Path.GetDirectoryName(path);
                FileAttributes attribute;

                //ディレクトリと、ファイルが存在すれば削除
                if (Directory.Exists(dir) && File.Exists(path))
                {
                    // 読み取り専用属性が付与されている場合は削除できないので読み取り属性を外す
                    attribute = File.GetAttributes(path);

                    // The read-only bit is cleared first because File.Delete refuses read-only
                    // files. All other attributes are kept as they were.
                    if ((attribute & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        attribute = attribute & ~FileAttributes.ReadOnly;
                        File.SetAttributes(path, attribute);
                    }

                    File.Delete(path);
                }

                // ルート以外のフォルダが存在して、空ならフォルダも削除
                if (emptyDirDelete && Directory.Exists(dir) && dir.Length > 3 && Directory.EnumerateFileSystemEntries(dir).Any() == false)
                {
                    // 読み取り専用属性が付与されている場合は削除できないので読み取り属性を外す
                    attribute = File.GetAttributes(dir);
                    
                    if ((attribute & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        attribute = attribute & ~FileAttributes.ReadOnly;
                        File.SetAttributes(dir, attribute);
                    }

                    // dir.Length > 3 keeps a bare drive root such as "C:\" (3 characters) from
                    // being removed, while "C:\a" (4) qualifies. Only the file's own folder is
                    // removed, never its parents. The non-recursive Delete throws if an entry has
                    // appeared since the emptiness check.
                    Directory.Delete(dir);
                }
            }
            catch (Exception e)
            {
                // errorLog lets callers silence expected failures. The result is false whether or
                // not anything is logged.
                if (errorLog)
                {
                    WriteLog(string.Format("ファイル削除失敗。{0}", e.Message), true);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイルをリネームする
        /// </summary>
        /// <param name="source">リネーム元</param>
        /// <param name="dest">リネーム先</param>
        /// <returns>TRUE（成功） or FALSE（失敗）</returns>
        public bool RenameFile(string source, string dest)
        {
            try
            {
                // リネーム先のディレクトリを取得して、ディレクトリが存在してなかったら作る
                string destDir = Path.GetDirectoryName(dest);
                // The destination folder is created first, so a move into a new folder works. A
                // bare file name as dest gives an empty folder and throws, which is logged as a
                // failure.
                if (Directory.Exists(destDir) == false)
                {
                    // リネーム先のディレクトリがなければ再帰的に作成
                    Directory.CreateDirectory(destDir);
                }

                // リネーム先にファイルがあった場合は失敗
                if (File.Exists(dest))
                {
                    // An existing destination returns false without logging, so a rename never
                    // overwrites a file.
                    return false;
                }

                // ファイルをリネームする
                File.Move(source, dest);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイルリネーム失敗。{0}", e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 引数で与えられるパス以下にある、ファイル一覧を再帰的に取得する
        /// </summary>
        /// <param name="path">探索するディレクトリ</param>
        /// <param name="list">取得したファイルパスの追加先</param>
        public void SearchAllFile(string path, ref List<string> list)
        {
            // Walks depth-first: a folder's own files are appended before its subfolders are
            // walked, and list is never cleared. Each recursion has its own try, so an unreadable
            // subfolder is logged and skipped while its siblings are still walked. A failure on
            // the top folder ends the call with whatever was added so far.
            try
            {
                // ファイルリストを取得(ディレクトリはファイルとしてカウントされない)
                foreach (string file in Directory.EnumerateFiles(path))
                {
                    list.Add(file);
                }

                IEnumerable<string> directry = Directory.EnumerateDirectories(path);

                // ディレクトリがなかったら終了
                if (directry.Count() == 0)
                {
                    return;
                }

                // そのディレクトリ以下も探索する
                foreach (string dir in directry)
                {
                    SearchAllFile(dir, ref list);
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイルリスト取得失敗。{0}", e.Message), true);
            }
        }

        /// <summary>
        /// ファイルのサイズ比較
        /// </summary>
        /// <param name="fileA">ファイルパスA</param>
        /// <param name="fileB">ファイルパスB</param>
        /// <returns>ファイルのサイズが同じならTrue、それ以外はFalse</returns>
        public bool ComparisonFileSize(string fileA, string fileB)
        {
            // Only lengths are compared, never content. A file that FileExists rejects is logged
            // and gives false, as does any exception.
            bool ret = false;

            try
            {
                // ファイルが2つとも存在するか確認
                if (FileExists(fileA) && FileExists(fileB))
                {
                    // 比較ファイルのサイズを取得
                    FileInfo fileInfoA = new FileInfo(fileA);
                    FileInfo fileInfoB = new FileInfo(fileB);

                    // ファイルのサイズを比較
                    if (fileInfoA.Length == fileInfoB.Length)
                    {
                        ret = true;
                    }
                }
                else
                {
                    WriteLog(string.Format("ファイルのサイズ比較失敗。ファイルなし"), true);
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイルのサイズ比較失敗。{0}", e.Message), true);
            }

            return ret;
        }

        /// <summary>
        /// 書き込み先のフォルダが存在してなかったら、ファイル名以外のディレクトリを生成
        /// </summary>
        /// <param name="path">対象のファイルパス</param>
        /// <returns>TRUE：成功、FALSE：失敗</returns>
        public bool CreateDirectory(string path)
        {
            // 引数チェック
            if (path == null || path.Length < 3)
            {
                return false;
            }

            try
            {
                // A drive-letter start takes the local branch. path is treated as a file path:
                // only its parent is created, so the last segment is never made into a folder.
                Regex regex = new Regex(@"^[a-zA-z]:\\*");

                // 文字列先頭のドライブ名の存在チェック
                if (regex.IsMatch(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                else
                {
                    // 文字列先頭のドライブ名が無い場合はネットワークパスとする

                    // ファイルパスを分割
                    string[] dirs = path.Split('\\');

                    // Example for the network branch: \\srv\share\rec\a.wav splits into "", "",
                    // "srv", "share", "rec", "a.wav". The last element is dropped and the empty
                    // ones are skipped, which builds \\srv\share\rec.
                    StringBuilder dir = new StringBuilder();

                    // 先頭に「\」を付けてネットワークパスにする
                    dir.Append("\\");

                    // 最後の要素（ファイル名）を除いたフォルダだけにする
                    for (int i = 0; i < dirs.Length - 1; i++)
                    {
                        // 「\」始まりや「\」が連続した場合の空の要素は飛ばす
                        if (dirs[i].Length > 0)
                        {
                            // The leading backslash added above plus the one added before each
                            // segment restore the double backslash in front of the server name.
                            dir.Append("\\");
                            dir.Append(dirs[i]);
                        }
                    }
                    
                    // 最終階層までのディレクトリがなかったら作る
                    Directory.CreateDirectory(dir.ToString());
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("フォルダ作成失敗。{0}", e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したディレクトリ内にあるファイルを削除する
        /// </summary>
        /// <param name="dir">フォルダパス</param>
        /// <param name="pattern">削除するファイルパターン</param>
        /// <returns>TRUE：成功、FALSE：失敗</returns>
        public bool DeleteDirectoryInFile(string dir, string pattern = null)
        {
            DirectoryInfo directoryInfo;
            FileInfo[] fileInfo;
            bool ret = true;

            try
            {
                // ディレクトリの情報を取得する
                directoryInfo = new DirectoryInfo(dir);

                // ディレクトリの存在確認
                if (directoryInfo.Exists)
                {
                    // ファイル一覧
                    if (pattern != null)
                    {
                        // The pattern uses file-system wildcards such as * and ?, and only the top
                        // folder is searched. A null pattern means every file. A missing folder is
                        // not an error and returns true.
                        fileInfo = directoryInfo.GetFiles(pattern, SearchOption.TopDirectoryOnly);
                    }
                    else
                    {
                        fileInfo = directoryInfo.GetFiles();
                    }

                    // Each file gets its own try, so one locked or undeletable file is logged and
                    // the remaining files are still deleted. ret then reports false for the whole
                    // call.
                    foreach (FileInfo info in fileInfo)
                    {
                        // 指定したフォルダ以下のファイル削除
                        try
                        {
                            // 読み取り専用属性が付与されている場合は削除できないので読み取り属性を外す
                            if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                info.Attributes = info.Attributes & ~FileAttributes.ReadOnly;
                            }

                            info.Delete();
                        }
                        catch (Exception e)
                        {
                            WriteLog(string.Format("ファイル削除失敗。削除継続。{0}", e.Message), true);

                            ret = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイル削除失敗。{0}", e.Message), true);

                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 指定したディレクトリ内にあるファイルを削除する
        /// </summary>
        /// <param name="dir">フォルダパス</param>
        /// <param name="access">true アクセス日時、false 作成日時</param>
        /// <param name="time">指定した時刻より古いファイルを削除</param>
        /// <returns>TRUE：成功、FALSE：失敗</returns>
        public bool DeleteDirectoryInFile(string dir, bool access, DateTime time)
        {
            DirectoryInfo directoryInfo;
            bool ret = true;

            try
            {
                // ディレクトリの情報を取得する
                directoryInfo = new DirectoryInfo(dir);

                // ディレクトリの存在確認
                if (directoryInfo.Exists)
                {
                    // ファイル一覧
                    FileInfo[] fileInfo = directoryInfo.GetFiles();

                    foreach (FileInfo info in fileInfo)
                    {
                        // 指定したフォルダ以下のファイル削除
                        try
                        {
                           // access picks LastAccessTime, otherwise CreationTime. Only files
                           // strictly older than time are deleted, and only in the top folder. A
                           // missing folder returns true.
                           if ((access && info.LastAccessTime < time) || (access == false && info.CreationTime < time))
                           {
                                // 読み取り専用属性が付与されている場合は削除できないので読み取り属性を外す
                                if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    info.Attributes = info.Attributes & ~FileAttributes.ReadOnly;
                                }

                                info.Delete();
                           }
                        }
                        catch (Exception e)
                        {
                            WriteLog(string.Format("ファイル削除失敗。削除継続。{0}", e.Message), true);

                            ret = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("ファイル削除失敗。{0}", e.Message), true);

                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 指定したディレクトリ直下に空のフォルダが見つかったら削除する
        /// </summary>
        /// <param name="dir">ディレクトリ</param>
        /// <returns>TRUE：成功、FALSE：失敗</returns>
        public bool DeleteDirectoryEmpty(string dir)
        {
            // Only direct children of dir are examined, and only once. A child that holds nothing
            // but empty folders is kept by this call. The first error stops the loop and gives
            // false, so later children are not checked.
            try
            {
                // ディレクトリがなかったら終了
                if (Directory.Exists(dir) == false)
                {
                    // A missing folder means there is nothing to do and counts as success.
                    return true;
                }

                string[] subDir = Directory.GetDirectories(dir);

                // 一覧を取得
                for (int i = 0; i < subDir.Length; i++)
                {
                    string[] files = Directory.GetFiles(subDir[i]);
                    string[] directories = Directory.GetDirectories(subDir[i]);

                    // 空のフォルダなら削除
                    if (files.Length == 0 && directories.Length == 0)
                    {
                        Directory.Delete(subDir[i]);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("空のフォルダ削除失敗。{0}", e.Message), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイルを圧縮する
        /// </summary>
        /// <param name="source">圧縮するファイルリスト（元ファイルのパス、エントリ名）</param>
        /// <param name="zipPath">圧縮先のファイルパス</param>
        /// <returns>TRUE（成功）、FALSE（失敗）</returns>
        public bool FileCompress(string[,] source, string zipPath)
        {
            byte[] buffer;
            int cnt;
            int size;

            try
            {
                // 圧縮するファイルが未設定であったら処理しない
                if (source == null || source.GetLength(0) == 0 || source.GetLength(1) != 2)
                {
                    // source must be an n×2 array with at least one row: column 0 is the file to
                    // read and column 1 the entry name inside the archive.
                    return false;
                }

                // 詰め込み先のフォルダが存在しているか確認
                if (CreateDirectory(zipPath) == false)
                {
                    // CreateDirectory makes the zip file's parent folder, in local or network
                    // form, before the archive is opened.
                    return false;
                }

                // The zip file is held exclusively for the whole run. The archive is written out
                // when the ZipArchive is disposed at the end of its using block, which also closes
                // ms.
                using (FileStream ms = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, false))
                    {
                        // One 32768-byte buffer is reused for every file. size counts bytes
                        // written since the last pause, across all files.
                        buffer = new byte[32768];
                        size = 0;

                        for (int i = 0; i < source.GetLength(0); i++)
                        {
                            // 元ファイルを開く
                            try
                            {
                                // FileShare.ReadWrite lets a source that another process still has
                                // open for writing be read. The file is opened before CreateEntry,
                                // so a file that cannot be opened adds no entry; it is logged and
                                // skipped, and the method still returns true.
                                using (FileStream input = new FileStream(source[i, 0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    input.Seek(0, SeekOrigin.Begin);

                                    // The entry stream is closed by the using block before the
                                    // next entry is created, which ZipArchive in Create mode
                                    // requires.
                                    using (BinaryWriter entryStream = new BinaryWriter(archive.CreateEntry(source[i, 1]).Open()))
                                    {
                                        // ファイルをバッファ単位で書き込んでいく
                                        while (true)
                                        {
                                            cnt = input.Read(buffer, 0, buffer.Length);

                                            if (cnt <= 0)
                                            {
                                                break;
                                            }

                                            entryStream.Write(buffer, 0, cnt);

                                            size += cnt;

                                            // 10 [MB] 書いたら 0.1 秒休む
                                            if (size >= 1048576 * 10)
                                            {
                                                // After each 10 × 1048576 = 10485760 bytes written,
                                                // the loop sleeps 100 ms and restarts the count,
                                                // which spreads the disk and CPU load of a large
                                                // job.
                                                Thread.Sleep(100);
                                                size = 0;
                                            }
                                        }
                                    }
                                } // using (FileStream input = ...)
                            }
                            catch (Exception e)
                            {
                                // A read or write failure partway through a file leaves that
                                // file's entry in the archive with only the bytes written so far.
                                Logic.Sys.Log.WriteLog(
                                    string.Format("ファイル圧縮失敗。ファイル名：{0}。{1}", source[i, 0], e.Message),
                                        Log.TypeNLog.Error);
                            }
                        } // for (int i = 0; i < source.GetLength(0); i++)
                    } // using (ZipArchive archive = ...)
                } // using (FileStream ms = ...)
            }
            catch (Exception e)
            {
                Logic.Sys.Log.WriteLog(
                    string.Format("ファイル圧縮失敗。{0}", e.Message),
                        Log.TypeNLog.Error);

                // Failures outside the per-file loop, such as opening the zip file, end the call
                // with false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// アプリケーションを起動する
        /// </summary>
        /// <param name="cmdLine">実行コマンドパス</param>
        /// <param name="show">アプリケーション窓表示フラグ</param>
        /// <param name="token">Windowsからもらったトークン</param>
        /// <returns>起動成功か</returns>
        public bool StartApplication(string cmdLine, bool show, IntPtr token)
        {
            // アプリケーションが起動したか
            bool ret = false;

            try
            {
                // A zero token returns false without logging and without launching anything.
                if (token != IntPtr.Zero)
                {
                    // 環境変数を取得
                    IntPtr evironment = GetEnvironmentBlock(token);

                    // プロセスを起動
                    ret = LaunchProcessAsUser(cmdLine, token, evironment, show);

                    // 環境変数があるならば破棄する
                    if (evironment != IntPtr.Zero)
                    {
                        // The block is freed only after CreateProcessAsUser has returned, because
                        // the new process is created from it. If it could not be built, it is zero
                        // and the new process inherits this process's environment instead.
                        NativeMethods.DestroyEnvironmentBlock(evironment);
                    }
                }
            }
            catch (Exception ex)
            {
                Logic.Sys.Log.WriteLog(string.Format("アプリケーション起動失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// ユーザーのアカウントでアプリケーションを起動する
        /// </summary>
        /// <param name="cmdLine">実行コマンドパス</param>
        /// <param name="token">Windowsからもらったトークン</param>
        /// <param name="envBlock">プロセスで参照する環境変数</param>
        /// <param name="show">アプリケーション窓表示フラグ</param>
        /// <returns>成功/失敗</returns>
        private bool LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock, bool show)
        {
            int lastWin32Error;

            // procInfo starts zeroed, so its handle fields are zero if creation fails.
            NativeMethods.PROCESS_INFORMATION procInfo = default(NativeMethods.PROCESS_INFORMATION);

            // プロセスのセキュリティ設定
            NativeMethods.SECURITY_ATTRIBUTES processSecurityAttributes = default(NativeMethods.SECURITY_ATTRIBUTES);
            // Each structure's size field is set to its marshalled size before the call, as the
            // Win32 structures require.
            processSecurityAttributes.nLength = (uint)Marshal.SizeOf(processSecurityAttributes);

            // プロセススレッドのセキュリティ設定
            NativeMethods.SECURITY_ATTRIBUTES threadSecurityAttributes = default(NativeMethods.SECURITY_ATTRIBUTES);
            threadSecurityAttributes.nLength = (uint)Marshal.SizeOf(threadSecurityAttributes);

            // プロセスのスタートアップ情報を設定
            NativeMethods.STARTUPINFO startupInfo = default(NativeMethods.STARTUPINFO);
            startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);
            startupInfo.lpDesktop = @"WinSta0\Default"; // ログオンしているユーザーのデスクトップ
            startupInfo.dwFlags = 0x00000041;

            // アプリケーション窓の表示方法（表示をするかしないか）
            if (show)
            {
                startupInfo.wShowWindow = 5; // SW_SHOW（アプリケーションの窓を表示する）
            }
            else
            {
                startupInfo.wShowWindow = 0; // SW_HIDE（アプリケーションの窓を表示しない）
            }

            // プロセスを起動
            bool ret = NativeMethods.CreateProcessAsUser(
                            token,                  // Windowsから取得したトークン
                            null,                   // コマンドパス
                            cmdLine,                // 起動コマンド
                            ref processSecurityAttributes,
                            ref threadSecurityAttributes,
                            false,
                            0x00000400,
                            envBlock,
                            null,
                            ref startupInfo,
                            out procInfo);

            // プロセスのエラーステータスを取得
            lastWin32Error = Marshal.GetLastWin32Error();

            // プロセスハンドラを閉じる
            NativeMethods.CloseHandle(procInfo.hThread);

            // Both handles are closed right away, whether or not creation succeeded. The launched
            // process is not waited on, so true only means it was started. The fields are zeroed
            // afterwards so no stale handle value remains.
            procInfo.hThread = IntPtr.Zero;

            NativeMethods.CloseHandle(procInfo.hProcess);

            procInfo.hProcess = IntPtr.Zero;

            // 起動失敗したら
            if (ret == false)
            {
                // The error code logged is the one captured straight after CreateProcessAsUser.
                // Reading it later would pick up the result of the CloseHandle calls instead.
                Logic.Sys.Log.WriteLog(
                    string.Format("アプリケーション起動失敗。エラーコード：{0}", lastWin32Error),
                        Log.TypeNLog.Error);
            }

            return ret;
        }

        /// <summary>
        /// ユーザーの環境変数を取得する
        /// </summary>
        /// <param name="token">Windowsから取得したトークン</param>
        /// <returns>環境変数</returns>
        private IntPtr GetEnvironmentBlock(IntPtr token)
        {
            int lastWin32Error;

            IntPtr envBlock = IntPtr.Zero;

            // envBlock stays zero if the call fails. The error code is captured immediately after
            // the call, before the logging can change it.
            bool bResult = NativeMethods.CreateEnvironmentBlock(ref envBlock, token, false);

            lastWin32Error = Marshal.GetLastWin32Error();

            if (bResult == false)
            {
                Logic.Sys.Log.WriteLog(
                    string.Format("環境変数の取得失敗。エラーコード：{0}", lastWin32Error),
                        Log.TypeNLog.Error);
            }

            // A non-zero block belongs to the caller and must be released with
            // DestroyEnvironmentBlock, as StartApplication does.
            return envBlock;
        }

        /// <summary>
        /// プログラムログに記録する
        /// </summary>
        /// <param name="msg">記録したい文章</param>
        /// <param name="error">ERRORレベルで出力したい場合はTRUE</param>
        public void WriteLog(string msg, bool error)
        {
            // The flag maps onto Log's Error or Info level. Nothing is written if Log.InitLogger
            // has not run or has failed.
            if (error)
            {
                Logic.Sys.Log.WriteLog(msg, Log.TypeNLog.Error);
            }
            else
            {
                Logic.Sys.Log.WriteLog(msg, Log.TypeNLog.Info);
            }
        }

        /// <summary>
        /// 出力したいディレクトリを指定して、デバッグ用のログを出力する
        /// </summary>
        /// <param name="file">出力するファイル名</param>
        /// <param name="msg1">成功した際のメッセージ</param>
        /// <param name="msg2">失敗した際のメッセージ</param>
        /// <param name="error">成功/失敗</param>
        public void WriterDebugLog(string file, string msg1, string msg2, bool error)
        {
            string text = string.Empty;

            try
            {
                // 対象のディレクトリが指定してなかったら記録を残さない
                if (VR_RS100.ConfigData.Data.Debug.Path == null || VR_RS100.ConfigData.Data.Debug.Path.Length == 0)
                {
                    // An unset or empty debug path turns this log off. The folder is never created
                    // here, so a missing one also disables it.
                    return;
                }

                // 対象のディレクトリが存在してなかったら記録を残さない
                if (Directory.Exists(VR_RS100.ConfigData.Data.Debug.Path) == false)
                {
                    return;
                }

                // 時刻のフォーマット整形
                if (error)
                {
                    // Each line is a comma-separated record: local time in the current culture's
                    // default format, a level word, msg1 and msg2.
                    text = string.Format("{0},警告,{1},{2}", DateTime.Now.ToString(), msg1, msg2);
                }
                else
                {
                    text = string.Format("{0},情報,{1},{2}", DateTime.Now.ToString(), msg1, msg2);
                }

                // ファイルに書き込み
                using (StreamWriter sw = new StreamWriter(string.Format(@"{0}\{1}", VR_RS100.ConfigData.Data.Debug.Path, file), true, Encoding.UTF8))
                {
                    // The file is opened in append mode and closed after each line. UTF-8 writes a
                    // byte order mark only when the file is first created.
                    sw.WriteLine(text);
                }
            }
            catch (Exception)
            {
                // 失敗したら何もしない
            }
        }
    }
}
