using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// Holds one file entry as returned by the service; each property is filled from the JSON key
    /// named in its attribute.
    /// </summary>
    public class SyncFile
    {
        /// <summary>
        /// Number of pieces of file taht were synced already.
        /// </summary>
        [JsonProperty("have_pieces")]
        public int LocalPieces { get; set; }
        /// <summary>
        /// Total number of pieces of a file
        /// </summary>
        [JsonProperty("total_pieces")]
        public int TotalPieces { get; set; }
        /// <summary>
        /// Bound to the "name" key with no summary text; the value is kept exactly as received.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Size of a file in Mb.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }
        /// <summary>
        /// State of a file, one of ["downloading", "seeding", "error", "deleting"].
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }
        /// <summary>
        /// File type, one of ["file", "folder"].
        /// </summary>
        [JsonProperty("type")]
        public string FileType { get; set; }
    }
}
