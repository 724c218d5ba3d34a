using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelviNor;
using RemObjects.SDK;
using RemObjects.SDK.Server;
using RemObjects.SDK.Types;
using Xunit;

// API is static with one hidden form, so no two tests may use it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommMgrFileTransferClient.Tests
{
    /// <summary>
    /// Runs the stand-in file-transfer server on a free loopback port, storing into a new folder.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// A random name gives each fixture a folder of its own, and Dispose deletes it with
        /// everything stored in it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly TcpServerChannel Server;

        public ServerFixture()
        {
            // Source files live in a subfolder, apart from the uploaded copies, which the server
            // writes under Folder by their names alone.
            Directory.CreateDirectory(Path.Combine(Folder, "source"));
            // Port 0 lets the system choose a free port, and Server.Port reads the chosen one
            // back.
            Server = FileTransferServer.Program.Start(0, Folder);
        }

        public void Dispose()
        {
            // The listener is stopped first, and then the folder is removed recursively.
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class ApiTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fServer;

        public ApiTests(ServerFixture aServer)
        {
            fServer = aServer;
            // xUnit creates a new instance for every test, so each test starts with the API
            // pointed at the fixture, even after a test that changed the settings.
            API.SetNetworkSettings("localhost", (uint)aServer.Server.Port);
        }

        private string MakeFile(string aName, int aSize)
        {
            byte[] bytes = new byte[aSize];
            // Seeding with the size makes the content repeatable, so two files of the same size
            // get the same bytes.
            new Random(aSize).NextBytes(bytes);
            string path = Path.Combine(fServer.Folder, "source", aName);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private void AssertStored(string aSource, string aName)
        {
            Assert.Equal(File.ReadAllBytes(aSource), File.ReadAllBytes(Path.Combine(fServer.Folder, aName)));
        }

        private static uint ClosedPort()
        {
            // This binds port 0 to get a free port and then releases it, so a later connection
            // there is expected to be refused with a SocketException.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (uint)port;
        }

        [Fact]
        public void SetNetworkSettings_PointsTheClientAtTheServer_EmptyValuesKeepTheCurrentOnes()
        {
            // An empty host and port 0 keep the settings from the constructor, so the call still
            // reaches the server and gets 0 because there is no errors/5 folder.
            API.SetNetworkSettings("", 0);
            Assert.Equal(0u, API.GetErrorFilesCountForOrg(5));

            // A null host keeps the current host while the port moves to a closed one, so the next
            // call fails to connect.
            API.SetNetworkSettings(null, ClosedPort());
            Assert.ThrowsAny<SocketException>(() => API.GetErrorFilesCountForOrg(5));

            API.SetNetworkSettings("127.0.0.1", (uint)fServer.Server.Port);
            Assert.Equal(0u, API.GetErrorFilesCountForOrg(5));
        }

        [Fact]
        public void UploadFile_StoresTheFileByPathAndByNameAndStream()
        {
            string source = MakeFile("one.bin", 3000);
            Assert.True(API.UploadFile(source));
            AssertStored(source, "one.bin");

            // With the stream overload, the stored name comes from the first argument, not from
            // the stream's file.
            Assert.True(API.UploadFile("named.bin", new FileStream(source, FileMode.Open, FileAccess.Read)));
            AssertStored(source, "named.bin");
        }

        [Fact]
        public void UploadFile_MissingPathIsFalse_Over4MBThrows_Exactly4MBGoesThrough()
        {
            // A path with no file behind it gives false rather than an exception.
            Assert.False(API.UploadFile(Path.Combine(fServer.Folder, "missing.bin")));

            // 4194305 is 4 × 1024 × 1024 plus one byte. That is rejected with a "too large"
            // exception before anything is stored.
            Exception tooLarge = Assert.Throws<Exception>(() => API.UploadFile(MakeFile("over.bin", 4194305)));
            Assert.Contains("too large", tooLarge.Message);
            Assert.False(File.Exists(Path.Combine(fServer.Folder, "over.bin")));

            // Exactly 4194304 bytes goes through, so the 4 MB limit includes its bound.
            string exact = MakeFile("exact.bin", 4194304);
            Assert.True(API.UploadFile(exact));
            AssertStored(exact, "exact.bin");
        }

        [Fact]
        public void UploadBulkFile_StoresLargeAndOnePartFilesByPathAndByNameAndStream()
        {
            string large = MakeFile("large.bin", 10 * 1024 * 1024);
            Assert.True(API.UploadBulkFile(large));
            AssertStored(large, "large.bin");

            string small = MakeFile("small.bin", 5000);
            Assert.True(API.UploadBulkFile("bulk-named.bin", new FileStream(small, FileMode.Open, FileAccess.Read)));
            AssertStored(small, "bulk-named.bin");

            // Past 2 GB the file's length and the parts' offsets no longer fit an int.
            string huge = Path.Combine(fServer.Folder, "source", "huge.bin");
            byte[] tail = new byte[5000];
            new Random(1).NextBytes(tail);
            using (FileStream fs = new FileStream(huge, FileMode.Create))
            {
                // Seeking to 2^31 and then writing makes the file 2147483648 + 5000 bytes long.
                // Everything before the random tail reads as zeros.
                fs.Position = 2147483648L;
                fs.Write(tail, 0, tail.Length);
            }
            Assert.True(API.UploadBulkFile(huge));
            using (FileStream stored = File.OpenRead(Path.Combine(fServer.Folder, "huge.bin")))
            {
                // The length shows that the last part cut the file at the right place, and the
                // tail shows that offsets past the int range landed where they belong.
                Assert.Equal(2147483648L + tail.Length, stored.Length);
                byte[] storedTail = new byte[tail.Length];
                stored.Position = 2147483648L;
                stored.Read(storedTail, 0, storedTail.Length);
                Assert.Equal(tail, storedTail);
            }
        }

        [Fact]
        public void UploadBulkFile_IsFalseWhenTheServerRefusesAPart()
        {
            string large = MakeFile("refused-large.bin", 5 * 1024 * 1024);
            // The name points into a subfolder that does not exist under Folder, so storing fails
            // on the server. The API must then give false for both the large and the small file.
            Assert.False(API.UploadBulkFile("no-such-folder/large.bin", new FileStream(large, FileMode.Open, FileAccess.Read)));

            string small = MakeFile("refused-small.bin", 100);
            Assert.False(API.UploadBulkFile("no-such-folder/small.bin", new FileStream(small, FileMode.Open, FileAccess.Read)));
        }

        [Fact]
        public void GetErrorFilesCountForOrg_CountsTheOrganisationsErrorFiles()
        {
            // The server counts the files in Folder/errors/ORGID, so three files here should give
            // 3.
            string errors = Directory.CreateDirectory(Path.Combine(fServer.Folder, "errors", "42")).FullName;
            for (int i = 0; i < 3; i++)
            {
                File.WriteAllText(Path.Combine(errors, i + ".err"), "error");
            }

            Assert.Equal(3u, API.GetErrorFilesCountForOrg(42));
        }

        [Fact]
        public void GetErrorFilesCountForOrg_OrgZeroIsZeroWithoutCallingTheServer()
        {
            // With the port closed, org 0 still gives 0 while org 1 throws, which shows that org 0
            // is answered without a connection.
            API.SetNetworkSettings(null, ClosedPort());
            Assert.Equal(0u, API.GetErrorFilesCountForOrg(0));
            Assert.ThrowsAny<SocketException>(() => API.GetErrorFilesCountForOrg(1));
        }

        [Fact]
        public void AsyncProxy_EndGivesTheServersAnswer_AndTheCallbackRunsOnceTheReplyIsIn()
        {
            // These proxies are built on their own message and channel, bypassing the API and its
            // hidden form.
            TcpClientChannel channel = new TcpClientChannel { Hostname = "localhost", Port = fServer.Server.Port };
            FileTransferService_AsyncProxy proxy = new FileTransferService_AsyncProxy(new BinMessage(), channel);
            byte[] bytes = { 1, 2, 3, 4 };

            Assert.True(proxy.EndUploadFile(proxy.BeginUploadFile("async.bin", new Binary(bytes), null, null)));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(fServer.Folder, "async.bin")));

            // Part number 0 stands for the whole file at offset 0, so the stored file equals the
            // four bytes.
            Assert.True(proxy.EndUploadBulkFilePart(proxy.BeginUploadBulkFilePart("async-part.bin", 0, 0, new Binary(bytes), true, null, null)));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(fServer.Folder, "async-part.bin")));

            Directory.CreateDirectory(Path.Combine(fServer.Folder, "errors", "7"));
            File.WriteAllText(Path.Combine(fServer.Folder, "errors", "7", "a.err"), "error");
            // Starting at -1 keeps a callback that never ran from passing as a count.
            int count = -1;
            ManualResetEvent called = new ManualResetEvent(false);
            proxy.BeginErrorFilesCount(7, result =>
            {
                // The callback runs only after the reply is in, so End reads the answer without
                // waiting.
                count = proxy.EndErrorFilesCount(result);
                called.Set();
            }, null);
            // This waits at most ten seconds, and false means the callback never ran.
            Assert.True(called.WaitOne(10000));
            Assert.Equal(1, count);
        }

        [Fact]
        public void Proxies_ThrowTheServersErrorForAnUnknownInterface()
        {
            TcpClientChannel channel = new TcpClientChannel { Hostname = "localhost", Port = fServer.Server.Port };

            // The third argument overrides the interface name, so the server rejects the request
            // as an unknown service. Its error text, which names that interface, is thrown on the
            // client.
            Exception sync = Assert.Throws<Exception>(() => new FileTransferService_Proxy(new BinMessage(), channel, "OtherService").ErrorFilesCount(1));
            Assert.Contains("OtherService", sync.Message);

            FileTransferService_AsyncProxy proxy = new FileTransferService_AsyncProxy(new BinMessage(), channel, "OtherService");
            // On the async proxy, the server's error surfaces at End, not at Begin.
            Exception async = Assert.Throws<Exception>(() => proxy.EndErrorFilesCount(proxy.BeginErrorFilesCount(1, null, null)));
            Assert.Contains("OtherService", async.Message);
        }
    }
}
