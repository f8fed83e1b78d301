/*
 * Inflates zlib or gzip data for map loading through one of three backends: the .NET
 * System.IO.Compression streams, SharpZipLib, or the managed Puff inflater. Init runs once,
 * triggered lazily by the first Decompress. It tests each library backend by inflating an embedded
 * gzip sample and comparing the result with testString. Environment variables can force a backend
 * ahead of the normal preference order. Decompress then dispatches on the chosen backend and the
 * algorithm, and each backend method checks a minimum length before reading any bytes.
 */
namespace RalsaFen
{
    using Franca;
    using Franca.Compression;
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.CompilerServices;
    using ICSharpDecompressor = ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream;
    using ICSharpGZipDecompressor = ICSharpCode.SharpZipLib.GZip.GZipInputStream;

    public static class Decompressor
    {
        /// <summary>
        /// Set only at the end of Init, once a backend is chosen; Decompress calls Init while it is
        /// false.
        /// </summary>
        private static bool initialized;
        private static bool dotNetAvailable;
        private static bool sharpZipLibAvailable;
        private static DecompressorType decompressor;

        /// <summary>
        /// Gzip stream that must inflate to exactly testString for a library backend to pass its
        /// test.
        /// </summary>
        private static readonly byte[] gzipTestData = new byte[] { 0x1F, 0x8B, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0x00, 0xF3, 0x48, 0xCD, 0xC9, 0xC9, 0xD7, 0x51, 0x28, 0xCF, 0x2F, 0xCA, 0x49, 0x51, 0x54, 0x08, 0x49, 0x2D, 0x2E, 0x51, 0x30, 0x34, 0x32, 0x36, 0x31, 0x35, 0x33, 0xB7, 0xB0, 0x34, 0x00, 0x00, 0x8C, 0x8E, 0xF1, 0xBA, 0x1D, 0x00, 0x00, 0x00 };
        private const string testString = "Hello, world! Test 1234567890";

        /// <summary>
        /// Any algorithm other than ZLib is treated as gzip. A backend value outside the three
        /// named cases falls to Puff through the default branch.
        /// </summary>
        public static BinaryData Decompress(BinaryData data, CompressionAlgorithm type)
        {
            if (!initialized) Init();

            if (type == CompressionAlgorithm.ZLib)
            {
                switch (decompressor)
                {
                    case DecompressorType.DotNetCompression:
                        return DecompressZLib(data);
                    case DecompressorType.SharpZipLib:
                        return DecompressSharpZipLibZLib(data);
                    case DecompressorType.Puff:
                    default:
                        return DecompressPuffZLib(data);
                }
            }
            else
            {
                switch (decompressor)
                {
                    case DecompressorType.DotNetCompression:
                        return DecompressGZip(data);
                    case DecompressorType.SharpZipLib:
                        return DecompressSharpZipLibGZip(data);
                    case DecompressorType.Puff:
                    default:
                        return DecompressPuffGZip(data);
                }
            }
        }

        /// <summary>
        /// Puff receives the whole zlib stream, header included, with DeflateType.ZLib. Two bytes
        /// is the smallest input accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressPuffZLib(BinaryData compressedData)
        {
            if (compressedData is null || compressedData.Length < 2) throw new FormatException("Bad compressed data in DecompressPuffZLib, data was null or of insufficient length");

            return Deflate.Inflate(compressedData, DeflateType.ZLib);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressSharpZipLibZLib(BinaryData compressedData)
        {
            if (compressedData is null || compressedData.Length < 2) throw new FormatException("Bad compressed data in DecompressSharpZipLibZLib, data was null or of insufficient length");

            // The BinaryData must implement IBinaryDataDotNet to expose its array; the cast throws
            // InvalidCastException otherwise, here and in the other library backends.
            var data = ((IBinaryDataDotNet)compressedData).Data;

            using (BinaryStream b = new BinaryStream())
            {
                using (MemoryStream a = new MemoryStream(data))
                using (ICSharpDecompressor d = new ICSharpDecompressor(a))
                {
                    d.CopyTo(b);
                    return b.ToBinary();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressZLib(BinaryData compressedData)
        {
            if (compressedData is null || compressedData.Length < 2) throw new FormatException("Bad compressed data in DecompressZLib, data was null or of insufficient length");

            var data = ((IBinaryDataDotNet)compressedData).Data;

            // DeflateStream reads raw deflate, so the zlib header is skipped. That is 2 bytes,
            // plus a 4-byte preset-dictionary id when the FDICT bit (0x20) of the flag byte is
            // set. A common header of 0x78 0x9C has the bit clear, giving an offset of 2.
            int deflateOffset = ((data[1] & 0x20) == 0x20) ? 6 : 2;

            using (MemoryStream a = new MemoryStream(data))
            {
                a.Seek(deflateOffset, System.IO.SeekOrigin.Begin);
                using (DeflateStream z = new DeflateStream(a, CompressionMode.Decompress))
                {
                    using (BinaryStream b = new BinaryStream())
                    {
                        z.CopyTo(b);

                        return b.ToBinary();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressPuffGZip(BinaryData compressedData)
        {
            // Needs at least 14 bytes. It drops the 10-byte fixed gzip header and the final 4
            // bytes, then inflates the rest as raw deflate. A 100-byte input gives 86 bytes taken
            // from offset 10.
            if (compressedData is null || compressedData.Length < 2 + 8 + 4) throw new FormatException("Bad compressed data in DecompressPuffGZip, data was null or of insufficient length");

            BinaryData compressedSubdata = new BinaryData(compressedData.Length - 2 - 8 - 4);
            BinaryData.BlockCopy(compressedData, 2 + 8, compressedSubdata, 0, compressedSubdata.Length);
            return Deflate.Inflate(compressedSubdata, DeflateType.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressSharpZipLibGZip(BinaryData compressedData)
        {
            // GZipInputStream parses the gzip framing itself, so the whole array is passed in.
            if (compressedData is null || compressedData.Length < 2 + 8 + 4) throw new FormatException("Bad compressed data in DecompressSharpZipLibGZip, data was null or of insufficient length");

            var data = ((IBinaryDataDotNet)compressedData).Data;

            using (BinaryStream b = new BinaryStream())
            {
                using (MemoryStream a = new MemoryStream(data))
                using (ICSharpGZipDecompressor d = new ICSharpGZipDecompressor(a))
                {
                    d.CopyTo(b);
                    return b.ToBinary();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static unsafe BinaryData DecompressGZip(BinaryData compressedData)
        {
            // GZipStream reads the gzip header itself, unlike the zlib path, which seeks past its
            // header by hand.
            if (compressedData is null || compressedData.Length < 2 + 8 + 4) throw new FormatException("Bad compressed data in DecompressGZip, data was null or of insufficient length");

            var data = ((IBinaryDataDotNet)compressedData).Data;

            using (MemoryStream a = new MemoryStream(data))
            {
                using (GZipStream z = new GZipStream(a, CompressionMode.Decompress))
                {
                    using (BinaryStream b = new BinaryStream())
                    {
                        z.CopyTo(b);

                        return b.ToBinary();
                    }
                }
            }
        }

        /// <summary>
        /// Preference order: SharpZipLib when its variable is set and its test passed; then Puff
        /// when its variable is set; then .NET if its test passed; then SharpZipLib if its test
        /// passed; and finally Puff, which is never tested. A SharpZipLib override whose test
        /// failed is ignored, and the choice falls through to the next rule.
        /// </summary>
        public static void Init()
        {
            if (initialized) return;

            dotNetAvailable = TestGZipStream();
            if (!dotNetAvailable) System.Console.WriteLine("System.IO.Compression failed test, unavailable for map data decompression");
            sharpZipLibAvailable = TestSharpZipLibGZipStream();
            if (!sharpZipLibAvailable) System.Console.WriteLine("SharpZipLib failed test, unavailable for map data decompression");

            // A variable counts as set only when its value is non-empty.
            bool isOverrideSharpZipLib = !System.Environment.GetEnvironmentVariable("FRANCA_PNG_SHARPZIPLIB").IsNullOrEmpty();
            bool isOverridePuff = !System.Environment.GetEnvironmentVariable("FRANCA_PNG_PUFFINFLATE").IsNullOrEmpty();

            if (isOverrideSharpZipLib && sharpZipLibAvailable)
            {
                System.Console.WriteLine("Using SharpZipLib for map data decompression (\"FRANCA_PNG_SHARPZIPLIB\")");

                decompressor = DecompressorType.SharpZipLib;
            }
            else if (isOverridePuff)
            {
                System.Console.WriteLine("Using Puff (managed puff.c) inflate for map data decompression (\"FRANCA_PNG_PUFFINFLATE\")");

                decompressor = DecompressorType.Puff;
            }
            else if (dotNetAvailable)
            {
                System.Console.WriteLine("Using System.IO.Compression for map data decompression");
                decompressor = DecompressorType.DotNetCompression;
            }
            else if (sharpZipLibAvailable)
            {
                System.Console.WriteLine("Using SharpZipLib for map data decompression");
                decompressor = DecompressorType.SharpZipLib;
            }
            else
            {
                System.Console.WriteLine("Using Puff (managed puff.c) inflate for map data decompression");
                decompressor = DecompressorType.Puff;
            }

            initialized = true;
        }

        /// <summary>
        /// Any exception during the test, including a failure to load SharpZipLib, counts as
        /// unavailable.
        /// </summary>
        private static bool TestSharpZipLibGZipStream()
        {
            try
            {
                return TestSharpZipLibGZipStreamInner();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SharpZipLib types appear only in this non-inlined method, so a failure to load them
        /// surfaces when it is called inside the outer try, not when the caller is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static bool TestSharpZipLibGZipStreamInner()
        {
            using (BinaryStream b = new BinaryStream())
            {
                using (MemoryStream a = new MemoryStream(gzipTestData))
                using (ICSharpGZipDecompressor z = new ICSharpGZipDecompressor(a))
                {
                    z.CopyTo(b);

                    // Passes only if the inflated bytes decode as UTF-8 to exactly testString.
                    return Franca.Text.UTF8.FromBinaryData(b.ToBinary(), true) == testString;
                }
            }
        }

        /// <summary>
        /// Same catch-all as the SharpZipLib test: any exception marks System.IO.Compression
        /// unavailable.
        /// </summary>
        private static bool TestGZipStream()
        {
            try
            {
                return TestGZipStreamInner();
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static bool TestGZipStreamInner()
        {
            using (MemoryStream a = new MemoryStream(gzipTestData))
            {
                using (GZipStream z = new GZipStream(a, CompressionMode.Decompress))
                {
                    using (BinaryStream b = new BinaryStream())
                    {
                        z.CopyTo(b);

                        return Franca.Text.UTF8.FromBinaryData(new BinaryData(b.ToBinary()), true) == testString;
                    }
                }
            }
        }

        /// <summary>
        /// Declaration order plays no part in preference, since Init assigns the value explicitly.
        /// </summary>
        private enum DecompressorType
        {
            DotNetCompression,
            SharpZipLib,
            Puff
        }
    }
}
