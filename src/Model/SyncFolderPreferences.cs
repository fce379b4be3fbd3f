using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// Per-folder switches; the defaults listed in the summaries are the service's defaults,
    /// because this class sets none of its own and every bool here starts false.
    /// </summary>
    public class SyncFolderPreferences
    {
        /// <summary>
        /// Enables LAN search for this folder; false by default.
        /// </summary>
        [JsonProperty("search_lan")]
        public bool SearchLan { get; set; }

        /// <summary>
        /// Enables DHT; true by default.
        /// </summary>
        [JsonProperty("use_dht")]
        public bool UseDht { get; set; }

        /// <summary>
        /// Enables additional hosts specified in .SyncIgnore file; false by default.
        /// </summary>
        [JsonProperty("use_hosts")]
        public bool UseHosts { get; set; }

        /// <summary>
        /// Enables use of relay server; false by default.
        /// </summary>
        [JsonProperty("use_relay_server")]
        public bool UseRelayServer { get; set; }

        /// <summary>
        /// Enables "Files Archive" feature; false by default.
        /// </summary>
        [JsonProperty("use_sync_trash")]
        public bool UseSyncTrash { get; set; }

        /// <summary>
        /// Enables use of tracker server; true by default.
        /// </summary>
        [JsonProperty("use_tracker")]
        public bool UseTracker { get; set; }
    }
}
