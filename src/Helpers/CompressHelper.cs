/*
 * Compresses and decompresses bytes with Ionic's ZlibCodec. ZlibCodecCompress and
 * ZlibCodecDecompress use raw deflate with no zlib header, at best compression, in 2048-byte
 * chunks. InflateBuffer and DeflateBuffer use the codec's default header setting in 512-byte
 * chunks. Data must be read back by the matching pair, because raw and header-wrapped streams do
 * not decode with each other's settings. The byte-array compress overload wraps the stream
 * overload.
 */
using UnityEngine;
using Ionic.Zlib;
using System.IO;
using System;

namespace Helpers
{
    public class CompressHelper
    {
        /// <summary>
        /// A lenght of -1 compresses the whole array; any other value compresses only the first
        /// lenght bytes. Output is appended at the stream's current position, and the stream is
        /// neither rewound nor closed.
        /// </summary>
        public static void ZlibCodecCompress(byte[] input, MemoryStream outputStream, int lenght = -1)
        {
            // The 2048 here must match the values used at AvailableBytesOut and bytesToWrite
            // below.
            byte[] compressorOutputBuffer = new byte[2048];
            var bytes = input;

            var size = lenght == -1 ? bytes.Length : lenght;

            var compressor = new ZlibCodec();
            // The false argument requests raw deflate with no zlib header or checksum;
            // ZlibCodecDecompress matches it with InitializeInflate(false).
            compressor.InitializeDeflate(CompressionLevel.BestCompression, false);
            compressor.InputBuffer = bytes;
            compressor.AvailableBytesIn = size;
            compressor.NextIn = 0;
            compressor.OutputBuffer = compressorOutputBuffer;

            // Pass one, with FlushType.None, consumes all the input; pass two, with Finish, drains
            // buffered output and closes the stream.
            foreach (var flush in new[] { FlushType.None, FlushType.Finish })
            {
                // The None pass repeats while input remains or a call fills the whole buffer,
                // since more output may be pending. The Finish pass repeats until a call produces
                // nothing: 5000 pending bytes are written as 2048, 2048 and 904, and a fourth call
                // yielding 0 stops the loop.
                int bytesToWrite = 0;
                do
                {
                    compressor.AvailableBytesOut = 2048;
                    compressor.NextOut = 0;
                    compressor.Deflate(flush);

                    bytesToWrite = 2048 - compressor.AvailableBytesOut;

                    if (bytesToWrite > 0)
                    {
                        outputStream.Write(compressorOutputBuffer, 0, bytesToWrite);
                    }

                } while ((flush == FlushType.None && (compressor.AvailableBytesIn != 0 || compressor.AvailableBytesOut == 0)) || (flush == FlushType.Finish && bytesToWrite != 0));

            }

            // Frees the codec state; the caller keeps ownership of outputStream.
            compressor.EndDeflate();
            outputStream.Flush();
        }

        /// <summary>
        /// Compresses into a fresh MemoryStream and returns its full contents.
        /// </summary>
        public static byte[] ZlibCodecCompress(byte[] input, int lenght = -1)
        {
            using (var ms = new MemoryStream())
            {
                ZlibCodecCompress(input, ms, lenght);                                 

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Expects raw deflate data as written by ZlibCodecCompress and decodes it with the same
        /// two-pass chunk loop. It writes a Debug.Log entry for each chunk.
        /// </summary>
        public static byte[] ZlibCodecDecompress(byte[] compressed)
        {
            Debug.Log("CompressHelper: ZlibCodecDecompress start");

            byte[] decompressorOutputBuffer = new byte[2048];

            using (var ms = new MemoryStream())
            {
                Debug.Log("CompressHelper:  using (var ms = new MemoryStream())");
                var compressor = new ZlibCodec();
                Debug.Log("CompressHelper:  var compressor = new ZlibCodec();");

                // False means no zlib header is expected, matching the compressor's raw output.
                compressor.InitializeInflate(false);
                Debug.Log("CompressHelper: compressor.InitializeInflate(expectRfc1950Header);");

                compressor.InputBuffer = compressed;
                compressor.AvailableBytesIn = compressed.Length;
                compressor.NextIn = 0;
                compressor.OutputBuffer = decompressorOutputBuffer;

                foreach (var flush in new[] { FlushType.None, FlushType.Finish })
                {
                    Debug.Log("CompressHelper: nextBlock");
                    int bytesToWrite = 0;
                    // The loop conditions match the compressor's: pass one runs until the input is
                    // used and a call leaves buffer space, and pass two runs until a call produces
                    // no bytes.
                    do
                    {
                        compressor.AvailableBytesOut = 2048;
                        compressor.NextOut = 0;
                        compressor.Inflate(flush);

                        bytesToWrite = 2048 - compressor.AvailableBytesOut;
                        if (bytesToWrite > 0)
                        {
                            ms.Write(decompressorOutputBuffer, 0, bytesToWrite);
                        }
                        Debug.Log("CompressHelper: " + "\n compressor.AvailableBytesIn = " + compressor.AvailableBytesIn + "  \n   compressor.AvailableBytesOut =" + compressor.AvailableBytesOut + "   \n    bytesToWrite = " + bytesToWrite);

                    } while ((flush == FlushType.None && (compressor.AvailableBytesIn != 0 || compressor.AvailableBytesOut == 0)) || (flush == FlushType.Finish && bytesToWrite != 0));

                }

                compressor.EndInflate();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes data that carries the zlib header the parameterless InitializeInflate expects,
        /// such as DeflateBuffer output. It uses a single FlushType.None pass in 512-byte chunks.
        /// </summary>
        public static byte[] InflateBuffer(byte[] CompressedBytes)
        {
            int BufferSize = 512;
            // Create a byte array in which to store the decompressed stream
            byte[] DecompressedBuffer = new byte[BufferSize];
            ZlibCodec compressor = new ZlibCodec();

            Console.WriteLine("\n============================================");
            Console.WriteLine("Size of Buffer to Inflate: {0} bytes.", CompressedBytes.Length);

            using (MemoryStream ms = new MemoryStream())
            {
                // Initialize the ZlibCodec class
                int rc = compressor.InitializeInflate();

                compressor.InputBuffer = CompressedBytes;
                compressor.NextIn = 0;
                compressor.AvailableBytesIn = CompressedBytes.Length;
                compressor.OutputBuffer = DecompressedBuffer;

                int bytesToWrite = 0;

                do
                {
                    compressor.NextOut = 0;
                    compressor.AvailableBytesOut = DecompressedBuffer.Length;

                    rc = compressor.Inflate(FlushType.None);
                    // Any return code other than OK or STREAM_END aborts with the codec's message.
                    if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                        throw new Exception("inflating: " + compressor.Message);

                    UnityEngine.Debug.LogFormat("AvailableBytesIn = {0}     AvailableBytesOut = {1}", compressor.AvailableBytesIn, compressor.AvailableBytesOut);

                    // The loop stops at the first call that yields no bytes; a full 512-byte chunk
                    // or a partial one both lead to another call.
                    bytesToWrite = DecompressedBuffer.Length - compressor.AvailableBytesOut;
                    if (bytesToWrite > 0)
                        ms.Write(compressor.OutputBuffer, 0, bytesToWrite);
                }
                while (bytesToWrite > 0);

                compressor.EndInflate();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Produces header-wrapped zlib data with the default InitializeDeflate setting, at best
        /// compression, in 512-byte chunks. Pass one feeds all the input with FlushType.None, and
        /// pass two finishes the stream.
        /// </summary>
        public static byte[] DeflateBuffer(byte[] UncompressedBytes)
        {
            int BufferSize = 512;
            // Create a byte array in which to store the compressed stream
            byte[] CompressedBuffer = new byte[BufferSize];
            ZlibCodec compressor = new ZlibCodec();

            Console.WriteLine("\n============================================");
            Console.WriteLine("Size of Buffer to Deflate: {0} bytes.", UncompressedBytes.Length);

            MemoryStream ms = new MemoryStream();

            int rc = compressor.InitializeDeflate(CompressionLevel.BestCompression);

            compressor.InputBuffer = UncompressedBytes;
            compressor.NextIn = 0;
            compressor.AvailableBytesIn = UncompressedBytes.Length;

            compressor.OutputBuffer = CompressedBuffer;

            // pass 1: deflate
            do
            {
                compressor.NextOut = 0;
                compressor.AvailableBytesOut = CompressedBuffer.Length;
                rc = compressor.Deflate(FlushType.None);

                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END) 
                    throw new Exception("deflating: " + compressor.Message);

                // The write happens even when a call produced zero bytes.
                ms.Write(compressor.OutputBuffer, 0, CompressedBuffer.Length - compressor.AvailableBytesOut);

            } while (compressor.AvailableBytesIn > 0 || compressor.AvailableBytesOut == 0);

            // pass 2: finish and flush
            do
            {
                compressor.NextOut = 0;
                compressor.AvailableBytesOut = CompressedBuffer.Length;
                // Each Finish call writes at most one 512-byte chunk. The loop repeats only while
                // a call fills the buffer, so 700 pending bytes come out as 512, then 188, which
                // leaves space and ends the loop.
                rc = compressor.Deflate(FlushType.Finish);

                if (rc != ZlibConstants.Z_STREAM_END && rc != ZlibConstants.Z_OK) 
                    throw new Exception("deflating: " + compressor.Message);

                if (CompressedBuffer.Length - compressor.AvailableBytesOut > 0)
                    ms.Write(CompressedBuffer, 0, CompressedBuffer.Length - compressor.AvailableBytesOut);
            } while (compressor.AvailableBytesIn > 0 || compressor.AvailableBytesOut == 0);

            compressor.EndDeflate();

            ms.Seek(0, System.IO.SeekOrigin.Begin);
            var byteArray = new Byte[compressor.TotalBytesOut];
            ms.Read(byteArray, 0, byteArray.Length);

            // Returns every byte written to the stream, whatever its current position.
            return ms.ToArray();
        }
    }
}
