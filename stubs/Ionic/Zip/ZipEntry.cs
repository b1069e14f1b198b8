// Stands in for DotNetZip's Ionic.Zip.ZipEntry (small working replacement of DotNetZip over
// System.IO.Compression.DeflateStream; the served DotNetZip package has no net35 build).
// One entry of a ZipFile: its name and its stored or deflated bytes.
using System;
using System.IO;
using System.IO.Compression;

namespace Ionic.Zip
{
    /// <summary>
    /// Holds one entry's bytes, deflated when that makes them smaller and stored otherwise, and
    /// gives them back uncompressed through OpenReader and both Extract overloads.
    /// </summary>
    public class ZipEntry
    {
        internal byte[] compressed;
        internal ushort method;      // 0 stored, 8 deflated
        internal int crc;
        internal long uncompressedSize;
        internal DateTime lastModified;

        internal ZipEntry(string fileName)
        {
            FileName = fileName;
            lastModified = DateTime.Now;
        }

        public string FileName { get; private set; }

        public bool IsDirectory
        {
            get { return FileName.EndsWith("/") || FileName.EndsWith("\\"); }
        }

        public long UncompressedSize { get { return uncompressedSize; } }
        public long CompressedSize { get { return compressed == null ? 0 : compressed.Length; } }
        public DateTime LastModified { get { return lastModified; } }

        /// <summary>Writes the entry's uncompressed bytes to the stream.</summary>
        public void Extract(Stream stream)
        {
            using (var reader = OpenReader())
            {
                var buffer = new byte[32 * 1024];
                int n;
                while ((n = reader.Read(buffer, 0, buffer.Length)) > 0)
                    stream.Write(buffer, 0, n);
            }
        }

        /// <summary>Writes the entry below a folder, keeping its path.</summary>
        public void Extract(string baseDirectory)
        {
            string path = Path.Combine(baseDirectory, FileName.Replace('/', Path.DirectorySeparatorChar));
            if (IsDirectory)
            {
                Directory.CreateDirectory(path);
                return;
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            // File.Create here overwrites a file that already exists, whereas DotNetZip's Extract
            // by default throws when the target file is already there.
            using (var file = File.Create(path))
                Extract(file);
        }

        /// <summary>A stream of the entry's uncompressed bytes.</summary>
        public Stream OpenReader()
        {
            var raw = new MemoryStream(compressed ?? new byte[0], false);
            if (method == 0)
                return raw;
            if (method == 8)
                return new DeflateStream(raw, CompressionMode.Decompress);
            throw new ZipException("Unsupported compression method " + method + " for entry " + FileName);
        }

        internal static ZipEntry FromData(string fileName, byte[] data)
        {
            var entry = new ZipEntry(fileName);
            data = data ?? new byte[0];
            var crc = new Ionic.Zlib.CRC32();
            crc.SlurpBlock(data, 0, data.Length);
            entry.crc = crc.Crc32Result;
            entry.uncompressedSize = data.Length;
            using (var ms = new MemoryStream())
            {
                using (var deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                    deflate.Write(data, 0, data.Length);
                byte[] packed = ms.ToArray();
                if (packed.Length < data.Length)
                {
                    entry.method = 8;
                    entry.compressed = packed;
                }
                else
                {
                    entry.method = 0;
                    entry.compressed = (byte[])data.Clone();
                }
            }
            return entry;
        }
    }
}
