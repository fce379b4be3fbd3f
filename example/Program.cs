using Elmerio.BTSyncLib;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Shares a directory through the service, prints what the service tells of it, then removes
    /// it again: HOST PORT DIRECTORY [USERNAME PASSWORD].
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var client = new BTSyncClient(args[0], int.Parse(args[1]), args.ElementAtOrDefault(3) ?? "", args.ElementAtOrDefault(4) ?? "");
            var secret = (await client.GenerateSecrets()).ReadWrite;
            await client.AddFolder(args[2], secret);

            foreach (var folder in await client.GetFolders())
            {
                Console.WriteLine("Folder {0}: {1} files, {2} bytes, {3}", folder.Path, folder.FileCount, folder.Size, folder.AccessMode);
            }
            foreach (var file in await client.GetFiles(secret))
            {
                Console.WriteLine("  {0} {1}, {2} MB", file.FileType, file.Name, file.Size);
            }
            var secrets = await client.GetSecrets(secret);
            Console.WriteLine("Secrets: read-write {0}, read-only {1}", secrets.ReadWrite, secrets.ReadOnly);
            var preferences = await client.GetFolderPreferences(secret);
            Console.WriteLine("Folder preferences: DHT {0}, hosts {1}, LAN search {2}, relay {3}, tracker {4}, archive {5}",
                preferences.UseDht, preferences.UseHosts, preferences.SearchLan, preferences.UseRelayServer, preferences.UseTracker, preferences.UseSyncTrash);
            var speed = await client.GetSpeed();
            Console.WriteLine("Service: {0}, version {1}, download {2} B/s, upload {3} B/s",
                await client.GetOperatingSystemName(), await client.GetVersion(), speed.Item1, speed.Item2);

            await client.RemoveFolder(secret);
            Console.WriteLine("Removed {0}", args[2]);
        }
    }
}
