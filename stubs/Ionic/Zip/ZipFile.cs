// Stands in for DotNetZip's Ionic.Zip.ZipFile (small working replacement of DotNetZip over
// System.IO.Compression.DeflateStream, written from its callers; the served DotNetZip package has no
// net35 build). Reads a zip archive (central directory; stored and deflated entries), adds entries
// and saves a new archive. No zip64, no encryption, no multi-part archives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ionic.Zip
{
    public class ZipFile : IDisposable
    {
        readonly List<ZipEntry> entries = new List<ZipEntry>();

        public ZipFile()
        {
        }

        public ICollection<ZipEntry> Entries
        {
            get { return entries.AsReadOnly(); }
        }

        public int Count { get { return entries.Count; } }

        /// <summary>
        /// Names are matched exactly, case included. DotNetZip matches them case-insensitively by
        /// default, since its CaseSensitiveRetrieval is false.
        /// </summary>
        public ZipEntry this[string fileName]
        {
            get { return entries.Find(e => e.FileName == fileName); }
        }

        public static ZipFile Read(string fileName)
        {
            return Read(File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// The stream is read to its end into memory, so it can be closed once Read returns.
        /// DotNetZip reads entry data from the stream later, so there the stream must stay open
        /// while the ZipFile is in use.
        /// </summary>
        public static ZipFile Read(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                var buffer = new byte[32 * 1024];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, n);
                return Read(ms.ToArray());
            }
        }

        static ZipFile Read(byte[] data)
        {
            var zip = new ZipFile();
            int eocd = -1;
            for (int i = data.Length - 22; i >= 0 && i >= data.Length - 22 - 0xFFFF; i--)
            {
                if (ReadUInt32(data, i) == 0x06054b50)
                {
                    eocd = i;
                    break;
                }
            }
            if (eocd < 0)
                throw new ZipException("Not a zip archive (no end of central directory)");
            int count = ReadUInt16(data, eocd + 10);
            int offset = (int)ReadUInt32(data, eocd + 16);
            for (int k = 0; k < count; k++)
            {
                if (offset + 46 > data.Length || ReadUInt32(data, offset) != 0x02014b50)
                    throw new ZipException("Bad central directory entry");
                ushort flags = ReadUInt16(data, offset + 8);
                ushort method = ReadUInt16(data, offset + 10);
                ushort time = ReadUInt16(data, offset + 12);
                ushort date = ReadUInt16(data, offset + 14);
                int crc = (int)ReadUInt32(data, offset + 16);
                int compressedSize = (int)ReadUInt32(data, offset + 20);
                int size = (int)ReadUInt32(data, offset + 24);
                int nameLength = ReadUInt16(data, offset + 28);
                int extraLength = ReadUInt16(data, offset + 30);
                int commentLength = ReadUInt16(data, offset + 32);
                int localOffset = (int)ReadUInt32(data, offset + 42);
                Encoding enc = (flags & 0x800) != 0 ? Encoding.UTF8 : OemEncoding();
                string name = enc.GetString(data, offset + 46, nameLength);
                if ((flags & 1) != 0)
                    throw new ZipException("Encrypted entries are not supported: " + name);

                if (localOffset + 30 > data.Length || ReadUInt32(data, localOffset) != 0x04034b50)
                    throw new ZipException("Bad local header for " + name);
                int start = localOffset + 30 + ReadUInt16(data, localOffset + 26) + ReadUInt16(data, localOffset + 28);
                if (start + compressedSize > data.Length)
                    throw new ZipException("Truncated entry " + name);

                var entry = new ZipEntry(name);
                entry.method = method;
                entry.crc = crc;
                entry.uncompressedSize = size;
                entry.compressed = new byte[compressedSize];
                Array.Copy(data, start, entry.compressed, 0, compressedSize);
                entry.lastModified = FromDosTime(date, time);
                zip.entries.Add(entry);

                offset += 46 + nameLength + extraLength + commentLength;
            }
            return zip;
        }

        /// <summary>
        /// An entry with the same name is silently replaced here. DotNetZip's AddEntry throws an
        /// ArgumentException when the archive already holds an entry with that name.
        /// </summary>
        public ZipEntry AddEntry(string entryName, byte[] byteContent)
        {
            entries.RemoveAll(e => e.FileName == entryName);
            var entry = ZipEntry.FromData(entryName, byteContent);
            entries.Add(entry);
            return entry;
        }

        public ZipEntry AddEntry(string entryName, string content)
        {
            return AddEntry(entryName, Encoding.UTF8.GetBytes(content ?? ""));
        }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName))
                Save(file);
        }

        public void Save(Stream outputStream)
        {
            var central = new MemoryStream();
            long position = 0;
            var output = new CountingWriter(outputStream);
            foreach (var e in entries)
            {
                byte[] name = Encoding.UTF8.GetBytes(e.FileName);
                ushort time, date;
                ToDosTime(e.lastModified, out date, out time);
                long localOffset = position;
                var local = new MemoryStream();
                WriteUInt32(local, 0x04034b50);
                WriteUInt16(local, 20);
                WriteUInt16(local, 0x800);
                WriteUInt16(local, e.method);
                WriteUInt16(local, time);
                WriteUInt16(local, date);
                WriteUInt32(local, (uint)e.crc);
                WriteUInt32(local, (uint)e.CompressedSize);
                WriteUInt32(local, (uint)e.uncompressedSize);
                WriteUInt16(local, (ushort)name.Length);
                WriteUInt16(local, 0);
                local.Write(name, 0, name.Length);
                output.Write(local.ToArray());
                output.Write(e.compressed ?? new byte[0]);
                position = output.Written;

                WriteUInt32(central, 0x02014b50);
                WriteUInt16(central, 20);
                WriteUInt16(central, 20);
                WriteUInt16(central, 0x800);
                WriteUInt16(central, e.method);
                WriteUInt16(central, time);
                WriteUInt16(central, date);
                WriteUInt32(central, (uint)e.crc);
                WriteUInt32(central, (uint)e.CompressedSize);
                WriteUInt32(central, (uint)e.uncompressedSize);
                WriteUInt16(central, (ushort)name.Length);
                WriteUInt16(central, 0);
                WriteUInt16(central, 0);
                WriteUInt16(central, 0);
                WriteUInt16(central, 0);
                WriteUInt32(central, e.IsDirectory ? 0x10u : 0u);
                WriteUInt32(central, (uint)localOffset);
                central.Write(name, 0, name.Length);
            }
            byte[] dir = central.ToArray();
            output.Write(dir);
            var end = new MemoryStream();
            WriteUInt32(end, 0x06054b50);
            WriteUInt16(end, 0);
            WriteUInt16(end, 0);
            WriteUInt16(end, (ushort)entries.Count);
            WriteUInt16(end, (ushort)entries.Count);
            WriteUInt32(end, (uint)dir.Length);
            WriteUInt32(end, (uint)position);
            WriteUInt16(end, 0);
            output.Write(end.ToArray());
            outputStream.Flush();
        }

        /// <summary>
        /// Read keeps everything in memory and holds no stream, so Dispose has nothing to release
        /// here. DotNetZip's ZipFile keeps the archive stream open for reading entries and closes
        /// it on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        sealed class CountingWriter
        {
            readonly Stream stream;
            public long Written;
            public CountingWriter(Stream stream) { this.stream = stream; }
            public void Write(byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
                Written += bytes.Length;
            }
        }

        // Names without the UTF-8 flag are in code page 437, which a runtime may not carry; ASCII names read the same in UTF-8.
        static Encoding OemEncoding()
        {
            try { return Encoding.GetEncoding(437); }
            catch (Exception) { return Encoding.UTF8; }
        }

        static ushort ReadUInt16(byte[] d, int i) { return (ushort)(d[i] | (d[i + 1] << 8)); }
        static uint ReadUInt32(byte[] d, int i) { return (uint)(d[i] | (d[i + 1] << 8) | (d[i + 2] << 16) | (d[i + 3] << 24)); }
        static void WriteUInt16(Stream s, ushort v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); }
        static void WriteUInt32(Stream s, uint v) { WriteUInt16(s, (ushort)v); WriteUInt16(s, (ushort)(v >> 16)); }

        static DateTime FromDosTime(ushort date, ushort time)
        {
            try
            {
                return new DateTime(1980 + (date >> 9), Math.Max(1, (date >> 5) & 15), Math.Max(1, date & 31),
                    time >> 11, (time >> 5) & 63, (time & 31) * 2);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(1980, 1, 1);
            }
        }

        static void ToDosTime(DateTime t, out ushort date, out ushort time)
        {
            if (t.Year < 1980)
                t = new DateTime(1980, 1, 1);
            date = (ushort)(((t.Year - 1980) << 9) | (t.Month << 5) | t.Day);
            time = (ushort)((t.Hour << 11) | (t.Minute << 5) | (t.Second / 2));
        }
    }
}
