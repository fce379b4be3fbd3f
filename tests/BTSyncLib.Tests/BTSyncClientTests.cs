using Elmerio.BTSyncLib.Exceptions;
using Elmerio.BTSyncLib.Model;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace Elmerio.BTSyncLib.Tests
{
    /// <summary>
    /// Calls BTSyncClient as a caller would, against stand-ins of the sync service started on free
    /// ports, with folders in a temporary directory of the test's own.
    /// </summary>
    public class BTSyncClientTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly List<SyncService> services = new List<SyncService>();
        private int port;

        public void Dispose()
        {
            services.ForEach(s => s.Stop());
            Directory.Delete(root, true);
        }

        private BTSyncClient Start(string username = null, string password = "")
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            services.Add(new SyncService(port, username, password));
            services.Last().Start();
            return new BTSyncClient("localhost", port, username ?? "", password, "Test Device");
        }

        private string MakeFolder(string name, params string[] files)
        {
            var dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.WriteAllText(Path.Combine(dir, file), file);
            }
            return dir;
        }

        private async Task<string> AddFolder(BTSyncClient client, string dir)
        {
            var secret = (await client.GenerateSecrets()).ReadWrite;
            await client.AddFolder(dir, secret);
            return secret;
        }

        [Fact]
        public async Task ListsFoldersAndGetsOneBySecretOrFolder()
        {
            var client = Start();
            var dir = MakeFolder("music", "a.txt", "sub/bb.txt");
            await client.AddFolder(dir);

            var folder = Assert.Single(await client.GetFolders());
            Assert.Equal(dir, folder.Path);
            Assert.Equal(2, folder.FileCount);
            Assert.Equal(15, folder.Size);
            Assert.Equal(dir, (await client.GetFolder(folder.Secret)).Path);
            Assert.Equal(dir, (await client.GetFolder(folder)).Path);
        }

        [Fact]
        public async Task AddsFolderWithNewOrGivenReadOnlySecret()
        {
            var client = Start();
            await client.AddFolder(MakeFolder("own"));
            var readOnly = (await client.GenerateSecrets()).ReadOnly;
            await client.AddFolder(MakeFolder("shared"), readOnly);

            var folders = await client.GetFolders();
            Assert.Equal(new[] { "read_write", "read_only" }, folders.Select(f => f.AccessMode));
            Assert.Equal(readOnly, folders[1].Secret);
        }

        [Fact]
        public async Task RemovesFolder()
        {
            var client = Start();
            var secret = await AddFolder(client, MakeFolder("music"));
            await client.RemoveFolder(secret);
            Assert.Empty(await client.GetFolders());
        }

        [Fact]
        public async Task ListsFilesAtRootAndSubPath()
        {
            var client = Start();
            var dir = MakeFolder("music", "sub/b.txt");
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), new byte[(2 << 20) + 1]);
            var secret = await AddFolder(client, dir);

            var files = (await client.GetFiles(secret)).OrderBy(f => f.Name).ToList();
            Assert.Equal(new[] { "big.bin", "sub" }, files.Select(f => f.Name));
            Assert.Equal(new[] { "file", "folder" }, files.Select(f => f.FileType));
            Assert.Equal(2, files[0].Size);
            Assert.Equal(3, files[0].TotalPieces);
            Assert.Equal(3, files[0].LocalPieces);
            Assert.Equal("b.txt", Assert.Single(await client.GetFiles(secret, "sub")).Name);
        }

        [Fact]
        public async Task SetsFileDownloadFlag()
        {
            var client = Start();
            var secret = await AddFolder(client, MakeFolder("music", "a.txt"));
            await client.SetFilePreferences(secret, "a.txt", false);

            var files = await new HttpClient().GetStringAsync(string.Format("http://localhost:{0}/api?method=get_files&secret={1}", port, secret));
            Assert.Contains("\"download\":0", files);
        }

        [Fact]
        public async Task ListsFolderPeers()
        {
            var client = Start();
            var peer = Start();
            var secret = await AddFolder(client, MakeFolder("mine"));
            await peer.AddFolder(MakeFolder("theirs", "a.txt"), secret);
            await peer.SetPreferences(new SyncPreferences { DeviceName = "Peer" });
            await client.SetFolderHosts(secret, "127.0.0.1:" + port);

            var found = Assert.Single(await client.GetFolderPeers(secret));
            Assert.Equal("Peer", found.Name);
            Assert.Equal("lan", found.Connection);
            Assert.Equal(5, found.Synced);
        }

        [Fact]
        public async Task GetsAndGeneratesSecrets()
        {
            var client = Start();
            var generated = await client.GenerateSecrets(true);
            Assert.NotNull(generated.Encryption);

            var secrets = await client.GetSecrets(generated.ReadWrite);
            Assert.Equal(generated.ReadWrite, secrets.ReadWrite);
            Assert.Equal(generated.ReadOnly, secrets.ReadOnly);
            Assert.Null(secrets.Encryption);
            Assert.Null((await client.GetSecrets(generated.ReadOnly)).ReadWrite);
            Assert.NotEqual(generated.ReadWrite, (await client.GenerateSecrets()).ReadWrite);
        }

        [Fact]
        public async Task GetsAndSetsFolderPreferences()
        {
            var client = Start();
            var secret = await AddFolder(client, MakeFolder("music"));
            var preferences = await client.GetFolderPreferences(secret);
            Assert.True(preferences.UseDht && preferences.UseTracker && !preferences.SearchLan);

            preferences.UseDht = false;
            preferences.SearchLan = true;
            await client.SetFolderPreferences(secret, preferences);
            preferences = await client.GetFolderPreferences(secret);
            Assert.True(!preferences.UseDht && preferences.UseTracker && preferences.SearchLan);
        }

        [Fact]
        public async Task GetsAndSetsFolderHosts()
        {
            var client = Start();
            var secret = await AddFolder(client, MakeFolder("music"));
            Assert.Equal(new[] { "a:1", "b:2" }, await client.SetFolderHosts(secret, "a:1", "b:2"));
            Assert.Equal(new[] { "a:1", "b:2" }, await client.GetFolderHosts(secret));
            Assert.Empty(await client.SetFolderHosts(secret, new List<string>()));
            Assert.Empty(await client.GetFolderHosts(secret));
        }

        [Fact]
        public async Task GetsAndSetsPreferences()
        {
            var client = Start();
            Assert.Equal(30, (await client.GetPreferences()).SyncTrashTimeToLive);

            var set = await client.SetPreferences(new SyncPreferences { UploadLimit = 50, LanUseTcp = true });
            Assert.Equal("Test Device", set.DeviceName);
            Assert.True(set.LanUseTcp);
            Assert.Equal(50, (await client.GetPreferences()).UploadLimit);
            Assert.Equal("Own", (await client.SetPreferences(new SyncPreferences { DeviceName = "Own" })).DeviceName);
        }

        [Fact]
        public async Task GetsOperatingSystemAndVersion()
        {
            var client = Start();
            Assert.Equal(RuntimeInformation.OSDescription, await client.GetOperatingSystemName());
            Assert.Matches(@"^\d+(\.\d+)+$", await client.GetVersion());
        }

        [Fact]
        public async Task GetsSpeed()
        {
            var client = Start();
            await client.GetPreferences();
            var speed = await client.GetSpeed();
            Assert.True(speed.Item1 > 0 && speed.Item2 > 0);
        }

        [Fact]
        public async Task ShutsDown()
        {
            var client = Start();
            await client.Shutdown();
            await services[0].Stopped;
            await Assert.ThrowsAsync<WebException>(() => client.GetVersion());
        }

        [Fact]
        public async Task SendsCredentials()
        {
            var client = Start("user", "secret");
            Assert.NotEmpty(await client.GetVersion());
            await Assert.ThrowsAsync<WebException>(() => new BTSyncClient("localhost", port).GetVersion());
        }

        [Fact]
        public async Task AddFolderMapsErrorCodes()
        {
            var client = Start();
            var dir = MakeFolder("music");
            await client.AddFolder(dir);

            await Assert.ThrowsAsync<ArgumentException>(() => client.AddFolder(""));
            await Assert.ThrowsAsync<InvalidSecretFormatException>(() => client.AddFolder(dir, "bad"));
            var missing = await Assert.ThrowsAsync<Exception>(() => client.AddFolder(Path.Combine(root, "missing")));
            Assert.Equal("Can't open the destination folder", missing.Message);
            var shared = await Assert.ThrowsAsync<Exception>(() => client.AddFolder(dir, force: false));
            Assert.Equal("Selected folder is already added", shared.Message);
        }

        [Fact]
        public async Task UnknownSecretsAndFilesAreRejected()
        {
            var client = Start();
            var unknown = (await client.GenerateSecrets()).ReadWrite;
            var secret = await AddFolder(client, MakeFolder("music"));

            await Assert.ThrowsAsync<ArgumentException>(() => client.GetFolder(unknown));
            await Assert.ThrowsAsync<ArgumentException>(() => client.RemoveFolder(unknown));
            await Assert.ThrowsAsync<ArgumentException>(() => client.SetFilePreferences(secret, "missing.txt", true));
            await Assert.ThrowsAsync<InvalidSecretException>(() => client.GetSecrets("bad"));
            await Assert.ThrowsAsync<InvalidSecretException>(() => client.GetFolderPreferences(unknown));
            await Assert.ThrowsAsync<InvalidSecretException>(() => client.GetFolderHosts(unknown));
            await Assert.ThrowsAsync<InvalidSecretException>(() => client.SetFolderHosts(unknown, "a:1"));
            await Assert.ThrowsAsync<ArgumentException>(() => client.SetFolderPreferences(unknown, new SyncFolderPreferences()));
        }
    }
}
