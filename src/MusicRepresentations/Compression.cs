/*
 * Uses the Ionic zip library to pack in-memory files into a zip archive returned as bytes. It also
 * extracts one selected entry from an archive stream. File pairs an entry name with its contents;
 * the predicate given to UncompressFirstFile chooses which entry to extract.
 */
using Ionic.Zip;
using System.IO;
using System.Linq;

namespace MusicRepresentations {
    /// <summary>
    /// This class encapsulates the compression and
    /// decompression of json and data (audio).
    /// </summary>
    public static class Compression {

        public class File {
            public File(string fullName, byte[] data) {
                FullName = fullName;
                Data = data;
            }

            public string FullName { get; private set; }

            public byte[] Data { get; private set; }
        }

        public static byte[] UncompressFirstFile(Stream instream, System.Func<string, bool> fileNameSelectorPredicate) {
            ZipFile zipFile = ZipFile.Read(instream);

            // there should only be one file in the set
            var zipEntry = (from s in zipFile.Entries where !s.IsDirectory select s)
                .FirstOrDefault(z => fileNameSelectorPredicate(z.FileName));
            
            if (zipEntry == null) {
                // Returns null when no entry matches, including when the archive has no files.
                return null;
            }

            using (MemoryStream data = new MemoryStream()) {
                zipEntry.Extract(data);
                return data.ToArray();
            }
        }

        public static byte[] CompressFiles(params File[] files) {
            var zipFile = new ZipFile();

            // Entries are added in argument order, and each FullName becomes the entry's path
            // inside the archive.
            foreach (var f in files) {
                zipFile.AddEntry(f.FullName, f.Data);
            }

            using (MemoryStream dataStream = new MemoryStream()) {
                zipFile.Save(dataStream);
                return dataStream.ToArray();
            }
        }
    }
}
