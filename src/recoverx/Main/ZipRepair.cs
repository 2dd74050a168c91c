using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace recoverx.Main
{
    /// <summary>
    /// Checks recovered ZIP container files (Office 2007+ documents) and repairs them in place
    /// when the carver left them damaged: trailing bytes after the end of the archive, or a
    /// central directory that is missing because the file was cut short.
    /// </summary>
    public static class ZipRepair
    {
        /// <summary>
        /// Lower-case extensions, dot included, of the recovered file types that are ZIP
        /// containers.
        /// </summary>
        public static readonly ReadOnlyCollection<string> SupportedExtensions =
            Array.AsReadOnly(new[] { ".docx", ".xlsx", ".pptx" });

        private const uint LocalHeaderSignature = 0x04034b50;
        private const uint DataDescriptorSignature = 0x08074b50;
        private const uint EndOfCentralDirectorySignature = 0x06054b50;

        /// <summary>
        /// One entry rebuilt from its local file header, with its data fully decompressed.
        /// </summary>
        private sealed class SalvagedEntry
        {
            public string Name;
            public bool Stored;
            public byte[] Content;
        }

        /// <summary>
        /// Leaves a sound archive untouched, otherwise rewrites it in place when it can be
        /// repaired. The repaired copy is written to a temporary file next to the original, which
        /// is replaced only once that copy opens. Returns true when the file is sound or was
        /// repaired, false when nothing could be salvaged; the file is then left as it was.
        /// </summary>
        public static bool ValidateAndRepairInPlace(string path)
        {
            if (IsSound(path))
            {
                return true;
            }

            byte[] data = File.ReadAllBytes(path);
            byte[] trimmed = TrimAfterEndOfCentralDirectory(data);
            if (trimmed != null)
            {
                return ReplaceWithRepairedCopy(path, tempPath => File.WriteAllBytes(tempPath, trimmed));
            }

            List<SalvagedEntry> entries = SalvageEntries(data);
            if (entries.Count == 0)
            {
                return false;
            }
            return ReplaceWithRepairedCopy(path, tempPath => WriteArchive(tempPath, entries));
        }

        /// <summary>
        /// True when the file opens as a ZIP archive and every entry reads to its full length.
        /// </summary>
        private static bool IsSound(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return IsSound(stream);
            }
        }

        private static bool IsSound(Stream stream)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    byte[] buffer = new byte[81920];
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        long total = 0;
                        using (Stream entryStream = entry.Open())
                        {
                            int read;
                            while ((read = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                total += read;
                            }
                        }
                        if (total != entry.Length)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure to open or read an entry means the archive is not sound.
                return false;
            }
        }

        /// <summary>
        /// Finds the first End Of Central Directory record that closes the archive starting at
        /// offset 0 and returns the bytes up to its end, or null when no such cut gives a sound
        /// archive.
        /// </summary>
        private static byte[] TrimAfterEndOfCentralDirectory(byte[] data)
        {
            for (int pos = IndexOf(data, EndOfCentralDirectorySignature, 0); pos >= 0 && pos + 22 <= data.Length;
                 pos = IndexOf(data, EndOfCentralDirectorySignature, pos + 1))
            {
                long end = pos + 22L + BitConverter.ToUInt16(data, pos + 20);
                bool closesArchive = (long)BitConverter.ToUInt32(data, pos + 16) + BitConverter.ToUInt32(data, pos + 12) == pos;
                if (closesArchive && end < data.Length)
                {
                    byte[] trimmed = new byte[end];
                    Buffer.BlockCopy(data, 0, trimmed, 0, trimmed.Length);
                    if (IsSound(new MemoryStream(trimmed)))
                    {
                        return trimmed;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the local file headers and keeps every entry whose data is stored or
        /// decompresses completely; the first entry of each name wins.
        /// </summary>
        private static List<SalvagedEntry> SalvageEntries(byte[] data)
        {
            List<SalvagedEntry> entries = new List<SalvagedEntry>();
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            int pos = IndexOf(data, LocalHeaderSignature, 0);
            while (pos >= 0 && pos + 30 <= data.Length)
            {
                int next = pos + 4;
                int flags = BitConverter.ToUInt16(data, pos + 6);
                int method = BitConverter.ToUInt16(data, pos + 8);
                long compressedSize = BitConverter.ToUInt32(data, pos + 18);
                long size = BitConverter.ToUInt32(data, pos + 22);
                int start = pos + 30 + BitConverter.ToUInt16(data, pos + 26) + BitConverter.ToUInt16(data, pos + 28);
                bool supported = (flags & 1) == 0 && (method == 0 || method == 8) && start <= data.Length;
                if (supported && (flags & 8) != 0)
                {
                    // Sizes follow the data in a descriptor whose compressed size matches its offset.
                    supported = false;
                    for (int d = IndexOf(data, DataDescriptorSignature, start); d >= 0 && d + 16 <= data.Length;
                         d = IndexOf(data, DataDescriptorSignature, d + 1))
                    {
                        if (BitConverter.ToUInt32(data, d + 8) == d - start)
                        {
                            compressedSize = d - start;
                            size = BitConverter.ToUInt32(data, d + 12);
                            supported = true;
                            break;
                        }
                    }
                }
                byte[] content = supported ? Extract(data, start, compressedSize, size, method == 0) : null;
                if (content != null)
                {
                    // Part names in Office files are ASCII, which reads the same in any encoding.
                    string name = Encoding.UTF8.GetString(data, pos + 30, BitConverter.ToUInt16(data, pos + 26));
                    if (name.Length > 0 && names.Add(name))
                    {
                        entries.Add(new SalvagedEntry
                        {
                            Name = name,
                            Stored = method == 0,
                            Content = content
                        });
                    }
                    next = (int)(start + compressedSize);
                }
                pos = IndexOf(data, LocalHeaderSignature, next);
            }
            return entries;
        }

        /// <summary>
        /// Returns the entry's full content, or null when the data is cut short or does not
        /// decompress to the expected size.
        /// </summary>
        private static byte[] Extract(byte[] data, int start, long compressedSize, long size, bool stored)
        {
            if (start + compressedSize > data.Length || (stored && compressedSize != size))
            {
                return null;
            }
            if (stored)
            {
                byte[] copy = new byte[size];
                Buffer.BlockCopy(data, start, copy, 0, copy.Length);
                return copy;
            }
            try
            {
                using (DeflateStream inflater = new DeflateStream(new MemoryStream(data, start, (int)compressedSize), CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    inflater.CopyTo(output);
                    return output.Length == size ? output.ToArray() : null;
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the salvaged entries, in their original order, as a new archive.
        /// </summary>
        private static void WriteArchive(string path, List<SalvagedEntry> entries)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (SalvagedEntry salvaged in entries)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(salvaged.Name,
                        salvaged.Stored ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.Write(salvaged.Content, 0, salvaged.Content.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the repaired copy to a temporary file next to the original and swaps it in only
        /// when the copy is sound; the temporary file never outlives the call.
        /// </summary>
        private static bool ReplaceWithRepairedCopy(string path, Action<string> writeCopy)
        {
            string tempPath = path + ".repair.tmp";
            try
            {
                writeCopy(tempPath);
                if (!IsSound(tempPath))
                {
                    return false;
                }
                File.Replace(tempPath, path, null);
                return true;
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        private static int IndexOf(byte[] data, uint signature, int from)
        {
            for (int i = Math.Max(from, 0); i + 4 <= data.Length; i++)
            {
                if (BitConverter.ToUInt32(data, i) == signature)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
