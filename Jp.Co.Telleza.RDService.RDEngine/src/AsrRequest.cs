/*
 * Carries one message from a buffer's request sequence to an engine: the request type, the audio
 * format in effect, and an optional payload of audio bytes or a UTF-8 command string.
 */
using System.Linq;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    public class AsrRequest
    {
        /// <summary>
        /// 要求種別
        /// </summary>
        public RequestType Type { get; }
        /// <summary>
        /// 音声データのフォーマット
        /// </summary>
        public AudioFormat Format { get; }
        /// <summary>
        /// リクエストデータ
        /// </summary>
        public byte[] Data { get; } = Enumerable.Empty<byte>().ToArray();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">リクエスト種別</param>
        /// <param name="format">音声データのフォーマット</param>
        /// <param name="data">リクエストデータ</param>
        public AsrRequest(RequestType type, AudioFormat format, byte[] data)
        {
            Type = type;
            Format = format;

            // A null payload keeps the empty array, so Data is never null. STATUS, FORMATCHANGED
            // and TERMINATE requests rely on this.
            if (data != null)
            {
                Data = data;
            }
        }
    }
}
