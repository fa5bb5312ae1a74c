using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace TalviMexFileType {

    /// <summary>
    /// The archive a password-protected area is stored in (one entry, named by the password,
    /// holding the area's regions): a zip archive, done by the framework's System.IO.Compression.
    /// </summary>
    internal sealed class Archiver : IDisposable {

        /// <summary>An entry of the archive.</summary>
        public sealed class FileEntry {
            internal ZipArchiveEntry Entry;

            public string FileName {
                get { return Entry.FullName; }
            }
        }

        private ZipArchive archive;

        private Archiver(ZipArchive archive) {
            this.archive = archive;
        }

        /// <summary>Opens the archive in stream for reading.</summary>
        public static Archiver Open(Stream stream, FileAccess access) {
            return new Archiver(new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update, true));
        }

        /// <summary>Starts a new archive written to stream.</summary>
        public static Archiver Create(Stream stream, string comment) {
            return new Archiver(new ZipArchive(stream, ZipArchiveMode.Create, true));
        }

        /// <summary>The entries of the archive, in their order.</summary>
        public FileEntry[] ReadCentralDir() {
            List<FileEntry> entries = new List<FileEntry>();
            foreach (ZipArchiveEntry entry in archive.Entries)
                entries.Add(new FileEntry { Entry = entry });
            return entries.ToArray();
        }

        /// <summary>The content of an entry; the result is positioned at its end.</summary>
        public MemoryStream ExtractFile(FileEntry entry) {
            MemoryStream output = new MemoryStream();
            using (Stream input = entry.Entry.Open()) {
                input.CopyTo(output);
            }
            return output;
        }

        /// <summary>Adds the rest of content as an entry named name.</summary>
        public void AddStream(string name, Stream content, DateTime modified, string comment) {
            ZipArchiveEntry entry = archive.CreateEntry(name);
            entry.LastWriteTime = modified;
            using (Stream output = entry.Open()) {
                content.CopyTo(output);
            }
        }

        /// <summary>Finishes the archive, so that its stream holds the whole archive.</summary>
        public void Flush() {
            if (archive != null && archive.Mode != ZipArchiveMode.Read) {
                archive.Dispose();
                archive = null;
            }
        }

        public void Dispose() {
            if (archive != null) {
                archive.Dispose();
                archive = null;
            }
        }
    }
}
