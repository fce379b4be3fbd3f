using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// Holds one connected peer; byte counts are kept as long so totals above 2 GB fit.
    /// </summary>
    public class SyncPeer
    {
        /// <summary>
        /// Unique peer id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Connection type, one of ["lan", "wan"].
        /// </summary>
        [JsonProperty("connection")]
        public string Connection { get; set; }

        /// <summary>
        /// Name of peer.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Amount of ready data in bytes.
        /// </summary>
        [JsonProperty("synced")]
        public long Synced { get; set; }

        /// <summary>
        /// Peer download speed in bytes.
        /// </summary>
        [JsonProperty("download")]
        public long Download { get; set; }

        /// <summary>
        /// Peer upload speed in bytes.
        /// </summary>
        [JsonProperty("upload")]
        public long Upload { get; set; }
    }
}
