// Example host: `Example.exe HOST PORT upload|bulk|errors ARG...` points the client at a server and
// prints one line for each ARG with the result of API.UploadFile, API.UploadBulkFile or
// API.GetErrorFilesCountForOrg.
using System;
using CommMgrFileTransferClient;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe HOST PORT upload|bulk|errors ARG...");
                return 1;
            }

            API.SetNetworkSettings(args[0], uint.Parse(args[1]));
            for (int i = 3; i < args.Length; i++)
            {
                object result;
                try
                {
                    switch (args[2])
                    {
                        case "upload": result = API.UploadFile(args[i]); break;
                        case "bulk": result = API.UploadBulkFile(args[i]); break;
                        case "errors": result = API.GetErrorFilesCountForOrg(uint.Parse(args[i])); break;
                        default: result = "unknown job " + args[2]; break;
                    }
                }
                catch (Exception e)
                {
                    result = e.Message;
                }
                Console.WriteLine("{0}: {1}", args[i], result);
            }
            return 0;
        }
    }
}
