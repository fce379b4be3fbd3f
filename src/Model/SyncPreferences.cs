using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// Global settings; the constructor fills in defaults so an object that is only partly filled
    /// still has sensible values.
    /// </summary>
    public class SyncPreferences
    {
        public SyncPreferences()
        {
            // These values are the ones this class assumes; where a summary below names a
            // different default, the value set here is what a new instance holds.
            DiskLowPriority = true;
            // Zero means no limit.
            DownloadLimit = 0;
            // 600 seconds, which is 10 minutes; the summary gives 604800 seconds (7 × 24 × 3600)
            // as the setting that disables rescanning.
            FolderRescanInterval = 600;
            LanEncryptData = true;
            // Set to false even though the summary says true by default.
            LanUseTcp = false;
            MaxFileSizeDiffForPatching = 1000;
            MaxFileSizeForVersioning = 1000;
            RateLimitLocalPeers = false;
            // Units are MiB, so 5 means 5 MiB; the summaries cap both buffers at 128.
            ReceiveBufferSize = 5;
            SendBufferSize = 5;
            // Set to 600 seconds, although the summary states +inf by default.
            SyncMaxTimeDifference = 600;
            SyncTrashTimeToLive = 30;
            UseUPNP = true;
        }

        /// <summary>
        /// Device name.
        /// </summary>
        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Enables disk operations with lowest possible priority ("ionice -c idle" like).
        /// </summary>
        [JsonProperty("disk_low_priority")]
        public bool DiskLowPriority { get; set; }

        /// <summary>
        /// Download speed limit in kB/s; 0 by default.
        /// </summary>
        [JsonProperty("download_limit")]
        public int DownloadLimit { get; set; }

        /// <summary>
        /// Folder rescan interval in seconds; disable 604800, i.e. 168 hours.
        /// </summary>
        [JsonProperty("folder_rescan_interval")]
        public int FolderRescanInterval { get; set; }

        /// <summary>
        /// Enables LAN data encyption; true by default.
        /// </summary>
        [JsonProperty("lan_encrypt_data")]
        public bool LanEncryptData { get; set; }

        /// <summary>
        /// Enables use of TCP only for LAN connections; true by default.
        /// </summary>
        [JsonProperty("lan_use_tcp")]
        public bool LanUseTcp { get; set; }

        /// <summary>
        /// Language codes, see Language Identifiers.
        /// </summary>
        [JsonProperty("lang")]
        public long Language { get; set; }

        /// <summary>
        /// Setting listening port; 0 by default, i.e. random port.
        /// </summary>
        [JsonProperty("listening_port")]
        public int ListeningPort { get; set; }

        /// <summary>
        /// Max file size diff for patching in bytes; 1000 by default.
        /// </summary>
        [JsonProperty("max_file_size_diff_for_patching")]
        public long MaxFileSizeDiffForPatching { get; set; }

        /// <summary>
        /// Max file size for versioning in bytes; 1000 by default.
        /// </summary>
        [JsonProperty("max_file_size_for_versioning")]
        public long MaxFileSizeForVersioning { get; set; }

        /// <summary>
        /// If true upload and download limits affects LAN peers; false by default.
        /// </summary>
        [JsonProperty("rate_limit_local_peers")]
        public bool RateLimitLocalPeers { get; set; }

        /// <summary>
        /// Send buffer size; 5 MiB by default, but no more than 128 MiB.
        /// </summary>
        [JsonProperty("send_buf_size")]
        public int SendBufferSize { get; set; }

        /// <summary>
        /// Maximum time difference between peers in seconds; +inf by default.
        /// </summary>
        [JsonProperty("sync_max_time_diff")]
        public int SyncMaxTimeDifference { get; set; }

        /// <summary>
        /// "Files Archive" time to live in days; 30 by default.
        /// </summary>
        [JsonProperty("sync_trash_ttl")]
        public int SyncTrashTimeToLive { get; set; }

        /// <summary>
        /// Upload speed limit in kB/s; 0 by default.
        /// </summary>
        [JsonProperty("upload_limit")]
        public int UploadLimit { get; set; }

        /// <summary>
        /// Enables UPnP port mapping for incoming connections; true by default.
        /// </summary>
        [JsonProperty("use_upnp")]
        public bool UseUPNP { get; set; }

        /// <summary>
        /// Receive buffer size; 5 MiB by default, but no more than 128 MiB.
        /// </summary>
        [JsonProperty("recv_buf_size")]
        public int ReceiveBufferSize { get; set; }
    }
}
