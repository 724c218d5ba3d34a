// Stand-in for the file-transfer server: `FileTransferServer.exe PORT FOLDER` listens on
// 127.0.0.1:PORT and answers FileTransferLibrary's FileTransferService by storing uploads in FOLDER
// and counting the files in FOLDER/errors/ORGID.
using System;
using System.IO;
using System.Net;
using System.Threading;
using RemObjects.SDK;
using RemObjects.SDK.Server;
using RemObjects.SDK.Types;

namespace FileTransferServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpServerChannel server = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on 127.0.0.1:{0}, storing files in {1}", server.Port, args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpServerChannel Start(int aPort, string aFolder)
        {
            TcpServerChannel server = new TcpServerChannel(IPAddress.Loopback, aPort, (request, response) => Invoke(aFolder, request, response));
            server.Open();
            return server;
        }

        private static void Invoke(string aFolder, BinMessage aRequest, BinMessage aResponse)
        {
            if (aRequest.LibraryName != "FileTransferLibrary" || aRequest.InterfaceName != "FileTransferService")
            {
                throw new Exception(string.Format("Unknown service {0}.{1}", aRequest.LibraryName, aRequest.InterfaceName));
            }

            switch (aRequest.MessageName)
            {
                case "UploadFile":
                    aResponse.WriteBoolean("Result", Store(Path.Combine(aFolder, aRequest.ReadAnsiString("name")), 0, (Binary)aRequest.Read("file", typeof(Binary)), true));
                    break;
                case "UploadBulkFilePart":
                    // Part 0 is the whole file; part N starts at (N - 1) * partsize.
                    int partno = aRequest.ReadInt32("partno");
                    long offset = partno > 0 ? (long)(partno - 1) * aRequest.ReadInt32("partsize") : 0;
                    bool last = partno == 0 || aRequest.ReadBoolean("bIsLastPart");
                    aResponse.WriteBoolean("Result", Store(Path.Combine(aFolder, aRequest.ReadAnsiString("name")), offset, (Binary)aRequest.Read("filepart", typeof(Binary)), last));
                    break;
                case "ErrorFilesCount":
                    string errors = Path.Combine(aFolder, "errors", aRequest.ReadInt32("orgid").ToString());
                    aResponse.WriteInt32("Result", Directory.Exists(errors) ? Directory.GetFiles(errors).Length : 0);
                    break;
                default:
                    throw new Exception("Unknown method " + aRequest.MessageName);
            }
        }

        /// <summary>
        /// Writes the bytes at the offset; the last part also cuts the file off after them.
        /// </summary>
        private static bool Store(string aPath, long aOffset, Binary aData, bool aIsLast)
        {
            try
            {
                using (FileStream file = new FileStream(aPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    file.Position = aOffset;
                    aData.WriteTo(file);
                    if (aIsLast)
                    {
                        file.SetLength(file.Position);
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
