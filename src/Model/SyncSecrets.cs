using Newtonsoft.Json;

namespace Elmerio.BTSyncLib.Model
{
    /// <summary>
    /// The three access keys of a folder, one for each access level.
    /// </summary>
    public class SyncSecrets
    {
        /// <summary>
        /// Read-only secret.
        /// </summary>
        [JsonProperty("read_only")]
        public string ReadOnly { get; set; }

        /// <summary>
        /// Read-write secret.
        /// </summary>
        [JsonProperty("read_write")]
        public string ReadWrite { get; set; }

        /// <summary>
        /// Encryption secret.
        /// </summary>
        [JsonProperty("encryption")]
        public string Encryption { get; set; }
    }
}
