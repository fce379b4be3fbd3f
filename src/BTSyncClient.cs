using Elmerio.BTSyncLib.Exceptions;
using Elmerio.BTSyncLib.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Elmerio.BTSyncLib
{
    /// <summary>
    /// Client implementation for accessing BTSync REST API
    /// </summary>
    public class BTSyncClient {
        private string server;
        private int port;
        private string deviceName;
        private WebClient webClient;

        /// <summary>
        /// Initializes a new instance of BTSyncClient
        /// </summary>
        /// <param name="server">Server address</param>
        /// <param name="port">Server port</param>
        /// <param name="username">Username used for authentication</param>
        /// <param name="password">Password used for authentication</param>
        public BTSyncClient(string server, int port, string username = "", string password = "", string deviceName = "BTSync Device")
        {
            // One WebClient serves every call. WebClient does not support overlapping requests, so
            // calls on the same client must not run at the same time.
            webClient = new WebClient();

            // Credentials are set only when a username is given. Otherwise requests go out
            // unauthenticated and the password is ignored.
            if (!string.IsNullOrWhiteSpace(username))
            {
                webClient.Credentials = new NetworkCredential(username, password);
            }

            this.server = server;
            this.port = port;
            this.deviceName = deviceName;
        }

        /// <summary>
        /// Gets all shared folders
        /// </summary>
        /// <returns>List of shared folders</returns>
        public async Task<List<SyncFolder>> GetFolders()
        {
            Request request = BuildRequest(ApiMethod.GET_FOLDERS);
            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            return await  JsonConvert.DeserializeObjectAsync<List<SyncFolder>>(response);
        }

        /// <summary>
        /// Gets a single shared folder
        /// </summary>
        /// <param name="secret">Secret of the folder to retrieve</param>
        /// <returns>A single shared folder</returns>
        public async Task<SyncFolder> GetFolder(string secret)
        {
            Request request = BuildRequest(ApiMethod.GET_FOLDERS, secret);
            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            SyncFolder[] folders = await  JsonConvert.DeserializeObjectAsync<SyncFolder[]>(response);

            // The service answers an unknown secret with an empty array, not an error code. That
            // empty array is turned into ArgumentException here.
            if (folders.Length > 0)
            {
                return folders.First();
            }
            else
            {
                throw new ArgumentException("There is no folder with the specified secret", "secret");
            }
        }

        /// <summary>
        /// Gets a single shared folder
        /// </summary>
        /// <param name="folder">Shared folder structure of the folder to retrieve</param>
        /// <returns>A single shared folder</returns>
        public async Task<SyncFolder> GetFolder(SyncFolder folder)
        {
            // Only the Secret of the given folder is used. The other values are fetched fresh from
            // the service.
            return await GetFolder(folder.Secret);
        }

        /// <summary>
        /// Adds a new shared folder
        /// </summary>
        /// <param name="path">Local path to the shared folder</param>
        /// <param name="secret">Secret for the folder, if omitted, a random secret will be generated</param>
        /// <param name="selectiveSync">Whether meta data about the folder should be saved locally</param>
        /// <param name="force">Whether to force adding the folder if the local path already is shared</param>
        public async Task AddFolder(string path, string secret = "", bool selectiveSync = false, bool force = true)
        {
            // An empty secret is left out of the request by BuildRequest, so the service chooses
            // the secret itself.
            Request request = BuildRequest(ApiMethod.ADD_FOLDER, secret);
            request.AddParameter(ApiParameter.DIR, path);
            request.AddParameter(ApiParameter.SELECTIVE_SYNC, selectiveSync ? 1 : 0);
            request.AddParameter(ApiParameter.FORCE, force ? 1 : 0);

            dynamic response = await GetDynamicResponse(request);

            // Each non-zero code throws and most carry the server's message. Only 2 and 201 map to
            // more specific exception types; every other code, known or unknown, becomes a plain
            // Exception.
            switch ((int)response.error)
            {
                case 0: //no error
                    break;
                case 2:
                    throw new ArgumentException("The request is missing some aguments");
                case 100:
                    throw new Exception(response.message.ToString());
                case 105:
                    throw new Exception(response.message.ToString());
                case 200:
                    throw new Exception(response.message.ToString());
                case 201:
                    throw new InvalidSecretFormatException(response.message.ToString());
                default:
                    throw new Exception(response.message.ToString());
            }
        }

        /// <summary>
        /// Removes a shared folder
        /// </summary>
        /// <param name="secret">Secret of the folder to remove</param>
        public async Task RemoveFolder(string secret)
        {
            Request request = BuildRequest(ApiMethod.REMOVE_FOLDER, secret);

            dynamic response = await GetDynamicResponse(request);

            // Every non-zero error code is reported as an unknown secret, whatever the service's
            // actual reason was.
            if (response.error != 0)
            {
                throw new ArgumentException("There is no folder with the specified secret", "secret");
            }
        }

        /// <summary>
        /// Gets the operating system name of the the computer running BTSync
        /// </summary>
        /// <returns>Operating system name</returns>
        public async Task<string> GetOperatingSystemName()
        {
            Request request = BuildRequest(ApiMethod.GET_OS);
            dynamic response = await GetDynamicResponse(request);
            return response.os;
        }

        /// <summary>
        /// Gets the version of BTSync
        /// </summary>
        /// <returns>Version</returns>
        public async Task<string> GetVersion()
        {
            Request request = BuildRequest(ApiMethod.GET_VERSION);
            dynamic response = await GetDynamicResponse(request);
            return response.version;
        }

        /// <summary>
        /// Gets the current upload and download speed
        /// </summary>
        /// <returns>Speeds</returns>
        public async Task<Tuple<int, int>> GetSpeed()
        {
            Request request = BuildRequest(ApiMethod.GET_SPEED);
            dynamic response = await GetDynamicResponse(request);
            // The tuple is ordered (download, upload), so Item1 is the download speed.
            return new Tuple<int, int>((int)response.download, (int)response.upload);
        }

        /// <summary>
        /// Shuts down the BTSync daemon
        /// </summary>
        public async Task Shutdown()
        {
            Request request = BuildRequest(ApiMethod.SHUTDOWN);
            dynamic response = await GetDynamicResponse(request);

            if (response.error != 0)
            {
                throw new Exception(string.Format("An unexpected exception occured while shutting down: {0}", response.error));
            }
        }

        /// <summary>
        /// Gets the files in a shared folder
        /// </summary>
        public async Task<List<SyncFile>> GetFiles(string secret, string path = "")
        {
            Request request = BuildRequest(ApiMethod.GET_FILES, secret);

            // An empty or whitespace path is left out, so the folder's root is listed.
            if (!string.IsNullOrWhiteSpace(path))
            {
                request.AddParameter(ApiParameter.PATH, path);
            }

            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            return await JsonConvert.DeserializeObjectAsync<List<SyncFile>>(response);
        }

        /// <summary>
        /// Sets whether to download a file or not
        /// </summary>
        /// <param name="path">Path of the file</param>
        /// <param name="download">Whether to download the file</param>
        public async Task SetFilePreferences(string secret, string path, bool download)
        {
            Request request = BuildRequest(ApiMethod.SET_FILE_PREFERENCES, secret);
            request.AddParameter(ApiParameter.PATH, path);
            request.AddParameter(ApiParameter.DOWNLOAD, download ? 1 : 0);

            dynamic response = await GetDynamicResponse(request);

            // The dynamic response is turned back into JSON text so it can be tested for
            // emptiness. The service signals bad arguments with an empty object or array, not with
            // an error code.
            if (IsEmptyJsonResponse(response.ToString()))
            {
                throw new ArgumentException("One or more argument values were invalid");
            }
        }

        /// <summary>
        /// Gets the list of peers a shared folder is connected to
        /// </summary>
        /// <param name="secret">Secret of the shared folder</param>
        /// <returns>List of peers</returns>
        public async Task<List<SyncPeer>> GetFolderPeers(string secret)
        {
            Request request = BuildRequest(ApiMethod.GET_FOLDER_PEERS, secret);
            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            return await  JsonConvert.DeserializeObjectAsync<List<SyncPeer>>(response);
        }

        /// <summary>
        /// Generates different forms of token to be distributed to peers
        /// </summary>
        /// <param name="secret">Existing secret of a shared folder</param>
        /// <param name="generateSecretForEncryptedPeer">Whether or not an encryption secret should be generated for a peer</param>
        /// <returns>Secrets</returns>
        public async Task<SyncSecrets> GetSecrets(string secret, bool generateSecretForEncryptedPeer = false)
        {
            Request request = BuildRequest(ApiMethod.GET_SECRETS, secret);

            if (generateSecretForEncryptedPeer)
            {
                // Without this parameter the service returns the ordinary secrets only.
                request.AddParameter("type", "encryption");
            }

            string response = await webClient.DownloadStringTaskAsync(request.ToString());

            if (IsEmptyJsonResponse(response))
            {
                throw new InvalidSecretException("The specified secret is invalid or does not exist");
            }

            return await JsonConvert.DeserializeObjectAsync<SyncSecrets>(response);
        }

        /// <summary>
        /// Generates tokens to be used for shared folders
        /// </summary>
        /// <param name="generateSecretForEncryptedPeer">Whether or not an encryption secret should be generated for a peer</param>
        /// <returns>Secrets</returns>
        public async Task<SyncSecrets> GenerateSecrets(bool generateSecretForEncryptedPeer = false)
        {
            // An empty secret is never added to the request, so the service generates new secrets
            // instead of deriving them from an existing one.
            return await GetSecrets(string.Empty, generateSecretForEncryptedPeer);
        }

        /// <summary>
        /// Gets preferences for a shared folder
        /// </summary>
        /// <param name="secret">Secret of the folder to get preferences from</param>
        /// <returns>Folder preferences</returns>
        public async Task<SyncFolderPreferences> GetFolderPreferences(string secret)
        {
            Request request = BuildRequest(ApiMethod.GET_FOLDER_PREFERENCES, secret);
            string response = await webClient.DownloadStringTaskAsync(request.ToString());

            if (IsEmptyJsonResponse(response))
            {
                throw new InvalidSecretException("The specified secret is invalid or does not exist");
            }

            return await  JsonConvert.DeserializeObjectAsync<SyncFolderPreferences>(response);
        }

        /// <summary>
        /// Sets preferences for a shared folder
        /// </summary>
        /// <param name="secret">Secret of the shared folder</param>
        /// <param name="preferences">Preferences to set</param>
        /// <returns>Preferences set</returns>
        public async Task<SyncFolderPreferences> SetFolderPreferences(string secret, SyncFolderPreferences preferences)
        {
            // The service takes flags as 1 or 0, not as true or false.
            Func<bool, Int32> b2i = b => b ? 1 : 0;

            Request request = BuildRequest(ApiMethod.SET_FOLDER_PREFERENCES, secret);
            request.AddParameter("use_dht", b2i(preferences.UseDht));
            request.AddParameter("use_hosts", b2i(preferences.UseHosts));
            request.AddParameter("search_lan", b2i(preferences.SearchLan));
            request.AddParameter("use_relay_server", b2i(preferences.UseRelayServer));
            request.AddParameter("use_tracker", b2i(preferences.UseTracker));
            request.AddParameter("use_sync_trash", b2i(preferences.UseSyncTrash));

            string response = await webClient.DownloadStringTaskAsync(request.ToString());

            if (IsEmptyJsonResponse(response))
            {
                throw new ArgumentException("There is no folder with the specified secret");
            }

            return await  JsonConvert.DeserializeObjectAsync<SyncFolderPreferences>(response);
        }

        /// <summary>
        /// Sets application preferences
        /// </summary>
        /// <param name="preferences">Preferences to set</param>
        /// <returns>Preferences set</returns>
        public async Task<SyncPreferences> SetPreferences(SyncPreferences preferences)
        {
            Request request = BuildRequest(ApiMethod.SET_PREFERENCES);
            // The DeviceName given in the preferences wins; the device name passed to the
            // constructor is used only when it is null.
            request.AddParameter("device_name", preferences.DeviceName ?? deviceName);
            request.AddParameter("disk_low_priority", preferences.DiskLowPriority);
            request.AddParameter("download_limit", preferences.DownloadLimit);
            request.AddParameter("folder_rescan_interval", preferences.FolderRescanInterval);
            request.AddParameter("lan_encrypt_data", preferences.LanEncryptData);
            request.AddParameter("lan_use_tcp", preferences.LanUseTcp);
            request.AddParameter("lang", preferences.Language);
            request.AddParameter("listening_port", preferences.ListeningPort);
            request.AddParameter("max_file_size_diff_for_patching", preferences.MaxFileSizeDiffForPatching);
            request.AddParameter("max_file_size_for_versioning", preferences.MaxFileSizeForVersioning);
            request.AddParameter("rate_limit_local_peers", preferences.RateLimitLocalPeers);
            request.AddParameter("send_buf_size", preferences.SendBufferSize);
            request.AddParameter("sync_max_time_diff", preferences.SyncMaxTimeDifference);
            request.AddParameter("sync_trash_ttl", preferences.SyncTrashTimeToLive);
            request.AddParameter("upload_limit", preferences.UploadLimit);
            request.AddParameter("use_upnp", preferences.UseUPNP);
            request.AddParameter("recv_buf_size", preferences.ReceiveBufferSize);

            string response = await webClient.DownloadStringTaskAsync(request.ToString());

            if (IsEmptyJsonResponse(response))
            {
                // An empty answer is reported as an invalid secret here even though this request
                // carries no secret.
                throw new InvalidSecretException("The specified secret is invalid or does not exist");
            }

            return await  JsonConvert.DeserializeObjectAsync<SyncPreferences>(response);
        }

        /// <summary>
        /// Gets a list of hosts for the shared folder
        /// </summary>
        /// <param name="secret">Secret of the shared folder</param>
        /// <returns>List of hosts</returns>
        public async Task<List<string>> GetFolderHosts(string secret)
        {
            Request request = BuildRequest(ApiMethod.GET_FOLDER_HOSTS, secret);

            dynamic response = await GetDynamicResponse(request);

            // An empty answer means the secret was not found. The check must come before reading
            // response.hosts, which would not exist on an empty result.
            if (IsEmptyJsonResponse(response.ToString()))
            {
                throw new InvalidSecretException("The specified secret is invalid or does not exist");
            }

            // The hosts property is treated as a JSON array of strings. A missing property or one
            // of another type makes the cast fail at run time.
            return ((JArray)response.hosts).Select(j => j.Value<string>()).ToList();
        }

        /// <summary>
        /// Sets the list of hosts for a specified shared folder
        /// </summary>
        /// <param name="secret">Secret of the shared folder</param>
        /// <param name="hosts">List of hosts</param>
        public async Task<List<string>> SetFolderHosts(string secret, params string[] hosts)
        {
            // The params form allows calls with no hosts at all, which sends an empty hosts list.
            return await SetFolderHosts(secret, hosts.ToList());
        }

        /// <summary>
        /// Sets the list of hosts for a specified shared folder
        /// </summary>
        /// <param name="secret">Secret of the shared folder</param>
        /// <param name="hosts">List of hosts</param>
        public async Task<List<string>> SetFolderHosts(string secret, List<string> hosts)
        {
            Request request = BuildRequest(ApiMethod.SET_FOLDER_HOSTS, secret);
            // Hosts are joined with commas into a single parameter. An empty list sends an empty
            // value, and a host that itself holds a comma would be split by the service.
            request.AddParameter("hosts", string.Join(",", hosts));

            dynamic response = await GetDynamicResponse(request);

            // As in GetFolderHosts, an empty answer is turned into InvalidSecretException before
            // the hosts property is read.
            if (IsEmptyJsonResponse(response.ToString()))
            {
                throw new InvalidSecretException("The specified secret is invalid or does not exist");
            }

            return ((JArray)response.hosts).Select(j => j.Value<string>()).ToList();
        }

        /// <summary>
        /// Gets application preferences
        /// </summary>
        /// <returns>Preferences</returns>
        public async Task<SyncPreferences> GetPreferences()
        {
            Request request = BuildRequest(ApiMethod.GET_PREFERNCES);
            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            return await  JsonConvert.DeserializeObjectAsync<SyncPreferences>(response);
        }

        private bool IsEmptyJsonResponse(string value)
        {
            // Only spaces are stripped before the comparison, so output holding newlines, tabs or
            // indentation such as "{\n}" is not seen as empty. An empty object and an empty array
            // both count as empty; the service answers this way for an unknown secret or invalid
            // arguments.
            value = value.Replace(" ", "");
            return value == "{}" || value == "[]";
        }

        private async Task<dynamic> GetDynamicResponse(Request request)
        {
            // Returns the untyped parse result, which is usually a JObject, so callers reach
            // fields with dynamic member access.
            string response = await webClient.DownloadStringTaskAsync(request.ToString());
            return await JsonConvert.DeserializeObjectAsync(response);
        }

        private Request BuildRequest(string apiMethod, string secret = "")
        {
            // The base URL always uses plain http and ends in "api?", so parameters are appended
            // directly after it.
            Request request = new Request(string.Format("http://{0}:{1}/api?", server, port));
            request.AddParameter(ApiParameter.METHOD, apiMethod);

            // Null, empty or whitespace-only secrets are never sent. Methods given such a secret
            // therefore act on no particular folder.
            if (!string.IsNullOrWhiteSpace(secret))
            {
                request.AddParameter(ApiParameter.SECRET, secret);
            }

            return request;
        }
    }
}
