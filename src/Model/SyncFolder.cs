using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// Holds one synchronised folder; the "dir" key maps to Path and the "type" key maps to
    /// AccessMode.
    /// </summary>
    public class SyncFolder
    {
        [JsonProperty("dir")]
        public string Path { get; set; }
        /// <summary>
        /// Access key for the folder, kept as the raw string the service returns.
        /// </summary>
        [JsonProperty("secret")]
        public string Secret { get; set; }
        /// <summary>
        /// Size of a folder in bytes.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
        /// <summary>
        /// Access mode to the folder, one of {read_only, read_write}.
        /// </summary>
        [JsonProperty("type")]
        public string AccessMode { get; set; }
        /// <summary>
        /// Number of files in folder.
        /// </summary>
        [JsonProperty("files")]
        public int FileCount { get; set; }
        /// <summary>
        /// Error code for errors happened while syncing:
        ///   2 - No space left.
        ///   3 - Directory is inaccessible.
        ///   5 - Unknown error.
        /// </summary>
        [JsonProperty("error")]
        public int ErrorCode { get; set; }
        /// <summary>
        /// True if indexing is in progress.
        /// </summary>
        [JsonProperty("indexing")]
        public bool IsIndexing { get; set; }
    }
}
