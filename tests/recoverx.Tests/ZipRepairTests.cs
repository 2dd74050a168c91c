/*
 * Runs ZipRepair.ValidateAndRepairInPlace on zip archives built in memory and then cut short,
 * extended or replaced in set ways. Each test writes its bytes to recovered.docx in a temporary
 * directory that the constructor creates and Dispose deletes with everything in it. A sound
 * archive must pass and stay byte for byte the same. Three kinds of damage must be repaired so the
 * file opens with a leading run of the entries and their original bytes. The other two must be
 * reported as failures and left untouched.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using recoverx.Main;
using Xunit;

namespace recoverx.Tests
{
    /// <summary>
    /// Checks ZipRepair on archives built in code and damaged the way carved files are.
    /// </summary>
    public class ZipRepairTests : IDisposable
    {
        public enum Damage
        {
            TrailingGarbage,
            CentralDirectoryCutOff,
            LastEntryTruncated,
            FirstEntryTruncated,
            NotAZip
        }

        private static readonly string[] Names = { "[Content_Types].xml", "word/document.xml", "word/media/image1.png" };

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random directory and
        /// never sees another test's files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipRepairTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        [Fact]
        public void SoundFileStaysByteForByte()
        {
            byte[] original = BuildArchive(Names);
            string path = WriteFile(original);

            Assert.True(ZipRepair.ValidateAndRepairInPlace(path));
            Assert.Equal(original, File.ReadAllBytes(path));
        }

        [Theory]
        [InlineData(Damage.TrailingGarbage, 3)]
        [InlineData(Damage.CentralDirectoryCutOff, 3)]
        [InlineData(Damage.LastEntryTruncated, 2)]
        public void RepairableFileOpensAfterwards(Damage damage, int salvagedEntries)
        {
            byte[] damaged = Apply(damage, BuildArchive(Names));
            string path = WriteFile(damaged);

            Assert.True(ZipRepair.ValidateAndRepairInPlace(path));
            // The file must have been rewritten, not just accepted as it was.
            Assert.NotEqual(damaged, File.ReadAllBytes(path));
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                // Only leading entries in build order may survive, so the repair must keep entries
                // up to the first damaged one and drop everything after it.
                Assert.Equal(Names.Take(salvagedEntries), archive.Entries.Select(e => e.FullName));
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (Stream entryStream = entry.Open())
                    using (MemoryStream content = new MemoryStream())
                    {
                        entryStream.CopyTo(content);
                        Assert.Equal(Content(entry.FullName), content.ToArray());
                    }
                }
            }
            // A single file left in the directory means the repair leaves no temporary or backup
            // file next to the archive.
            Assert.Single(Directory.GetFiles(directory));
        }

        [Theory]
        [InlineData(Damage.FirstEntryTruncated)]
        [InlineData(Damage.NotAZip)]
        public void UnrepairableFileIsLeftAsItWas(Damage damage)
        {
            byte[] damaged = Apply(damage, BuildArchive(Names));
            string path = WriteFile(damaged);

            Assert.False(ZipRepair.ValidateAndRepairInPlace(path));
            // The file must be unchanged after a failed repair, not partly rewritten.
            Assert.Equal(damaged, File.ReadAllBytes(path));
            Assert.Single(Directory.GetFiles(directory));
        }

        private static byte[] Apply(Damage damage, byte[] archive)
        {
            // ZipArchive writes no archive comment, so the end-of-central-directory record is the
            // last 22 bytes, and bytes 16 to 19 of it give where the central directory starts,
            // which is just past the last local entry.
            int centralDirectory = BitConverter.ToInt32(archive, archive.Length - 22 + 16);
            switch (damage)
            {
                case Damage.TrailingGarbage:
                    // The carver read on into the next file, whose end record misleads a reader.
                    return archive.Concat(BuildArchive("xl/workbook.xml")).ToArray();
                case Damage.CentralDirectoryCutOff:
                    // Keeps every local entry whole but drops the central directory and end
                    // record, so all three entries must be recovered from their local headers.
                    return archive.Take(centralDirectory).ToArray();
                case Damage.LastEntryTruncated:
                    // The image is the last entry and holds 20000 random bytes that barely
                    // compress, so cutting 100 bytes lands inside its data and only the two XML
                    // entries remain whole.
                    return archive.Take(centralDirectory - 100).ToArray();
                case Damage.FirstEntryTruncated:
                    // The first local header is 30 bytes plus the 19-byte name, so 60 bytes cut
                    // the first entry's data after a few bytes and leave no complete entry.
                    return archive.Take(60).ToArray();
                default:
                    // Each byte is 7 more than the one before it, modulo 256, but the zip
                    // signature starts with 0x50 followed by 0x4B. No signature can occur.
                    return Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            }
        }

        private static byte[] BuildArchive(params string[] names)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen keeps the stream usable after the archive is disposed. Disposing it
                // writes the central directory and end record, so ToArray returns a complete
                // archive.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string name in names)
                    {
                        byte[] content = Content(name);
                        using (Stream entryStream = archive.CreateEntry(name).Open())
                        {
                            entryStream.Write(content, 0, content.Length);
                        }
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Compressible text for the XML parts and incompressible bytes for the image.
        /// </summary>
        private static byte[] Content(string name)
        {
            if (name.EndsWith(".png", StringComparison.Ordinal))
            {
                byte[] bytes = new byte[20000];
                // The fixed seed makes each call return the same bytes, so Content can check the
                // extracted data against what was written.
                new Random(42).NextBytes(bytes);
                return bytes;
            }
            return Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<w:p>" + name + "</w:p>", 200)));
        }

        private string WriteFile(byte[] bytes)
        {
            string path = Path.Combine(directory, "recovered.docx");
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
