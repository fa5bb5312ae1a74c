using System.IO;
using System.IO.Compression;

namespace TalviMexFileType {

    /// <summary>
    /// The compression of .scz files (a compressed .cws document): GZip, done by the framework's
    /// System.IO.Compression.
    /// </summary>
    internal static class DataCompression {

        /// <summary>Compresses the rest of input; the result is positioned at its end.</summary>
        public static MemoryStream Compress(Stream input) {
            MemoryStream output = new MemoryStream();
            using (GZipStream zip = new GZipStream(output, CompressionMode.Compress, true)) {
                input.CopyTo(zip);
            }
            return output;
        }

        /// <summary>Decompresses the rest of input; the result is positioned at its end.</summary>
        public static MemoryStream Decompress(Stream input) {
            MemoryStream output = new MemoryStream();
            using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress, true)) {
                zip.CopyTo(output);
            }
            return output;
        }
    }
}
