using System;
using System.Runtime.InteropServices;
using ATA;
using Xunit;

namespace RecoveRx.Tests
{
    public class PassThroughLayoutTests
    {
        /// <summary>
        /// The lock and unlock jobs hand this block to IOCTL_SCSI_PASS_THROUGH. Windows reads each
        /// field at the offset that ntddscsi.h gives it; DataBufferOffset is a ULONG_PTR, so a
        /// 64-bit process aligns it to 8 and the fields after it move.
        /// </summary>
        [Fact]
        public void BlockKeepsTheWindowsLayoutForThisBitness()
        {
            bool x64 = IntPtr.Size == 8;
            Type header = typeof(ATAClass.SCSI_PASS_THROUGH);
            Type block = typeof(ATAClass.SCSI_PASS_THROUGH_WITH_BUFFERS);

            Assert.Equal(2, (int)Marshal.OffsetOf(header, "ScsiStatus"));
            Assert.Equal(6, (int)Marshal.OffsetOf(header, "CdbLength"));
            Assert.Equal(8, (int)Marshal.OffsetOf(header, "DataIn"));
            Assert.Equal(12, (int)Marshal.OffsetOf(header, "DataTransferLength"));
            Assert.Equal(x64 ? 24 : 20, (int)Marshal.OffsetOf(header, "DataBufferOffset"));
            Assert.Equal(x64 ? 32 : 24, (int)Marshal.OffsetOf(header, "SenseInfoOffset"));
            Assert.Equal(x64 ? 36 : 28, (int)Marshal.OffsetOf(header, "Cdb"));
            Assert.Equal(x64 ? 56 : 44, Marshal.SizeOf(header));
            Assert.Equal(x64 ? 60 : 48, (int)Marshal.OffsetOf(block, "SenseBuf"));
            Assert.Equal(x64 ? 92 : 80, (int)Marshal.OffsetOf(block, "DataBuf"));
            Assert.Equal(x64 ? 608 : 592, Marshal.SizeOf(block));
        }
    }
}
