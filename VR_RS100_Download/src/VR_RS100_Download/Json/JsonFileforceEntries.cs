/*
 * Shapes one entry returned by the cloud file-storage service: its identifiers, parent id, numeric
 * attributes, timestamps and a nested record of its current version. All times are kept as the
 * strings received, so any parsing or comparison happens in the code that uses them.
 */
using Newtonsoft.Json;
namespace VR_RS100_Download.Json
{
    /// <summary>
    /// Declared without an access modifier, so this class is internal to the assembly, unlike the
    /// public CurrentVersion below.
    /// </summary>
    class JsonFileforceEntries
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("attributes")]
        public long Attributes { get; set; }

        [JsonProperty("creationTime")]
        public string CreationTime { get; set; }

        [JsonProperty("lastModifiedTime")]
        public string LastModifiedTime { get; set; }

        [JsonProperty("lastAccessTime")]
        public string LastAccessTime { get; set; }

        [JsonProperty("uploadTime")]
        public string UploadTime { get; set; }

        /// <summary>
        /// Details of the entry's current version, including its length and preview data.
        /// </summary>
        [JsonProperty("currentVersion")]
        public CurrentVersion CurrentVersion { get; set; }
    }

    [JsonObject("currentVersion")]
    public class CurrentVersion
    {
        [JsonProperty("versionId")]
        public string VersionId { get; set; }

        [JsonProperty("creationTime")]
        public string CreationTime { get; set; }

        [JsonProperty("lastModifiedTime")]
        public string LastModifiedTime { get; set; }

        [JsonProperty("lastAccessTime")]
        public string LastAccessTime { get; set; }

        [JsonProperty("uploadTime")]
        public string UploadTime { get; set; }

        /// <summary>
        /// Length and PreviewLength are longs, so values above the int range are read without
        /// overflow.
        /// </summary>
        [JsonProperty("length")]
        public long Length { get; set; }

        [JsonProperty("previewLength")]
        public long PreviewLength { get; set; }

        [JsonProperty("previewType")]
        public string PreviewType { get; set; }

        [JsonProperty("totalPages")]
        public long TotalPages { get; set; }

        [JsonProperty("objectStoragePath")]
        public string ObjectStoragePath { get; set; }
    }
}
