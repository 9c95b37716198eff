/*
 * Turns text into UTF-8 bytes, gzip-compresses them and returns Base64; DecompressString reverses
 * the three steps. Invalid Base64 throws FormatException, and data that is not gzip throws
 * InvalidDataException.
 */
using System.IO.Compression;
using System.Text;

namespace MiniFrameS3.Components.Shared
{
    internal static class StringCompressor
    {
        public static string CompressString(string text)
        {
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    gzipStream.Write(textBytes, 0, textBytes.Length);
                }
                // The memory stream is read only after the gzip stream is disposed, because
                // disposal flushes the last compressed block and the trailer.
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string DecompressString(string compressedText)
        {
            byte[] bytes = Convert.FromBase64String(compressedText);
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    using (StreamReader streamReader = new StreamReader(gzipStream, Encoding.UTF8))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

    }
}
