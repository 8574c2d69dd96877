/*
 * Describes a batch job's settings file and the per-file result records. BatchAsrSetting holds the
 * default recognition setting, per-file overrides and the original file names, and GetAsrParam
 * merges them for one file index. Its static helpers name the stored audio and result files.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.WebApi
{
    [DataContract]
    public class BatchAsrParam
    {
        [DataMember(Name = "filename", EmitDefaultValue = false)]
        public string FileName { get; set; } = null!;
        [DataMember(Name = "setting")]
        public BlockAsrSetting Setting { get; set; } = null!;

        public BatchAsrParam()
        {
            Init();
        }

        private void Init()
        {
            FileName = null!;
            Setting = new();
        }

        /// <summary>
        /// Runs before members are read, so members missing from the data keep the defaults from
        /// Init instead of null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingObject(StreamingContext sc)
        {
            Init();
        }
    }

    /// <summary>
    /// The error member is set only for failures and detail only for successes; EmitDefaultValue
    /// false leaves out the unused one.
    /// </summary>
    [DataContract]
    public class BatchAsrResultDetail
    {
        [DataMember(Name = "succeeded")]
        public bool Succeeded { get; set; }
        [DataMember(Name = "param")]
        public BatchAsrParam Setting { get; set; } = null!;
        [DataMember(Name = "error", EmitDefaultValue = false)]
        public string? ErrorMessage { get; set; }
        [DataMember(Name = "detail", EmitDefaultValue = false)]
        public List<string>? Details { get; set; } 
    }

    [DataContract]
    public class BatchAsrSetting
    {
        [DataMember(Name = "user_tag")]
        public Dictionary<string, string> UserTag { get; set; } = null!;

        [DataMember(Name = "default")]
        public BlockAsrSetting Default { get; set; } = null!;

        /// <summary>
        /// ファイル別の設定値
        /// </summary>
        [DataMember(Name = "files")]
        public List<BatchAsrParam> FileSettings { get; set; } = null!;

        /// <summary>
        /// ファイル名リスト（元ファイル名のリスト）
        /// </summary>
        [DataMember(Name = "_org_file_list")]
        public List<string> OriginalFileNameList { get; set; } = null!;

        /// <summary>
        /// Number of alternatives to request; 1 when the data leaves it out.
        /// </summary>
        [DataMember(Name = "_n_best")]
        public int NBest { get; set; }

        /// <summary>
        /// Audio is stored under its zero-padded index, so file 7 is '00000007.dat' whatever name
        /// was uploaded.
        /// </summary>
        public static string GetAudioFileName(int fileNo)
        {
            return string.Format("{0:D8}.dat", fileNo);
        }

        public static string GetResultFileName(int fileNo, bool succeeded)
        {
            return string.Format("{0:D8}{1}.json", fileNo, succeeded ? 's' : 'e');
        }

        /// <summary>
        /// Starts from the default format, text filter and VAD. The first per-file entry whose name
        /// matches the original name at fileNo then replaces all three. A fileNo out of range
        /// throws from the list index.
        /// </summary>
        public BatchAsrParam GetAsrParam(int fileNo)
        {
            var param = new BatchAsrParam()
            {
                FileName = this.OriginalFileNameList[fileNo],
                Setting = new()
                {
                    Format = Default.Format,
                    TextFilter = Default.TextFilter,
                    Vad = Default.Vad,
                }
            };
            foreach (var setting in FileSettings)
            {
                if (param.FileName == setting.FileName)
                {
                    param.Setting.Format = setting.Setting.Format;
                    param.Setting.TextFilter = setting.Setting.TextFilter;
                    param.Setting.Vad = setting.Setting.Vad;
                    break;
                }
            }
            return param;
        }

        public BatchAsrSetting()
        {
            Init();
        }
        private void Init()
        {
            UserTag = new();
            Default = new();
            FileSettings = new();
            OriginalFileNameList = new();
            NBest = 1;
        }

        [OnDeserializing]
        private void OnDeserializingObject(StreamingContext sc)
        {
            Init();
        }
    }
}
