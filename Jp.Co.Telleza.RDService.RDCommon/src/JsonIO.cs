/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, always as UTF-8 and with
 * dictionaries written as plain JSON objects. Files are read whole and parsed through the same
 * string path.
 */
using System.Runtime.Serialization.Json;

namespace Jp.Co.Telleza.RDService.RDCommon
{
    public static class JsonIO
    {
        /// <summary>
        /// The serializer writes non-finite floats as bare NaN, INF and -INF, so the replacements
        /// turn them into JSON strings where they directly follow a property name; for example
        /// {"v":NaN} becomes {"v":"NaN"}.
        /// </summary>
        public static string ObjectToJson<T>(T src)
        {
            //シリアライザは指定した型のシリアライズに特化したシリアライザを作成する必要がある
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });

            //メモリストリームに書き込む
            using MemoryStream stream = new MemoryStream();

            //シリアライズ対象のオブジェクトと展開先のIOを指定してシリアライズを実施
            serializer.WriteObject(stream, src);

            //シリアライズしたストリーム内容を文字列型に変換して返す
            return System.Text.Encoding.UTF8.GetString(stream.ToArray()).Replace("\":NaN", "\":\"NaN\"").Replace("\":INF", "\":\"INF\"").Replace("\":-INF", "\":\"-INF\"");
        }

        public static T? ReadFromFile<T>(string filePath)
        {
            // A missing or unreadable file throws here, and nothing is caught.
            return JsonToObject<T>(System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8));
        }

        public static T? JsonToObject<T>(string json)
        {
            //シリアライザは指定した型のデシリアライズに特化したものを作成する必要がある
            using MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));

            //作成したストリームからTextのシリアライズを実行
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
            // The JSON text null gives a null result, and malformed text throws from ReadObject.
            return (T?)serializer.ReadObject(stream);
        }
    }
}
