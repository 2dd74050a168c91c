using System.Runtime.InteropServices;
using recoverx.Common;
using Xunit;

namespace recoverx.Tests
{
    public class DiskBenchTests
    {
        /// <summary>
        /// The format job reads DISK_GEOMETRY back from IOCTL_DISK_GET_DRIVE_GEOMETRY, and the older
        /// version splits offsets with LARGE_INTEGER: both must keep the Windows layout.
        /// </summary>
        [Fact]
        public void StructuresKeepTheWindowsLayout()
        {
            Assert.Equal(24, Marshal.SizeOf(typeof(DiskBench.DISK_GEOMETRY)));
            Assert.Equal(8, (int)Marshal.OffsetOf(typeof(DiskBench.DISK_GEOMETRY), "MediaType"));
            Assert.Equal(12, (int)Marshal.OffsetOf(typeof(DiskBench.DISK_GEOMETRY), "TracksPerCylinder"));
            Assert.Equal(20, (int)Marshal.OffsetOf(typeof(DiskBench.DISK_GEOMETRY), "BytesPerSector"));

            var value = new DiskBench.LARGE_INTEGER { QuadPart = 0x0000000500000007 };
            Assert.Equal(8, Marshal.SizeOf(typeof(DiskBench.LARGE_INTEGER)));
            Assert.Equal(7u, value.LowPart);
            Assert.Equal(5, value.HighPart);
        }
    }
}
