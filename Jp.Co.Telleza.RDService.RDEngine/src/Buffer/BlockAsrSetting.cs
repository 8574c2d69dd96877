/*
 * Holds a session's input audio format, text filter settings and VAD settings, read from JSON
 * under "format", "textfilter" and "vad". The session ID is not serialized and must be set in
 * code.
 */
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    [DataContract]
    public class BlockAsrSetting
    {
        /// <summary>
        /// セッションID
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// 音声データのフォーマット
        /// </summary>
        [DataMember(Name = "format")]
        public AudioFormat Format { get; set; }
        /// <summary>
        /// 適用するテキストフィルタの設定
        /// </summary>
        [DataMember(Name = "textfilter")]
        public TextFilterSetting TextFilter { get; set; }
        /// <summary>
        /// 適用するVAD(Voice Activity Detection)の設定
        /// </summary>
        [DataMember(Name = "vad")]
        public VadSetting Vad { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BlockAsrSetting()
        {
            Init();
        }
        /// <summary>
        /// インスタンス生成に伴い初期化
        /// </summary>
        private void Init()
        {
            // Format, TextFilter and Vad start out non-null. BlockAsrBuffer enumerates their lists
            // and reads their fields without null checks.
            Format = AudioFormat.DefaultPcmFormat;
            TextFilter = new();
            Vad = new();
        }
        /// <summary>
        /// オブジェクト初期化コールバック
        /// プロパティが無指定だと初期化されないので、
        /// そのためのハック用のプロパティ
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            // Data contract deserialization does not run constructors, so the defaults are applied
            // here before the JSON values. Any member missing from the JSON keeps its default.
            Init();
        }
    }
}
