// Stand-in for the messaging library's binary type and stream helper.
using System.IO;

namespace RemObjects.SDK.Types
{
    public class Binary : MemoryStream
    {
        public Binary()
        {
        }

        public Binary(byte[] aBuffer)
            : base(aBuffer)
        {
        }
    }
}

namespace RemObjects.SDK.Helpers
{
    public static class StreamHelpers
    {
        public static void CopyFromStreamToStream(Stream aSource, Stream aDestination)
        {
            aSource.CopyTo(aDestination);
        }
    }
}
