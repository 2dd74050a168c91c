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
        /// field at a fixed offset; from DataBufferOffset (a ULONG_PTR) on, a 64-bit process shifts
        /// them by 4 and pads the header to 48 bytes.
        /// </summary>
        [Fact]
        public void BlockKeepsTheWindowsLayoutForThisBitness()
        {
            int shift = IntPtr.Size == 8 ? 4 : 0;
            Type header = typeof(ATAClass.SCSI_PASS_THROUGH);
            Type block = typeof(ATAClass.SCSI_PASS_THROUGH_WITH_BUFFERS);

            Assert.Equal(7, (int)Marshal.OffsetOf(header, "DataIn"));
            Assert.Equal(8, (int)Marshal.OffsetOf(header, "DataTransferLength"));
            Assert.Equal(16, (int)Marshal.OffsetOf(header, "DataBufferOffset"));
            Assert.Equal(20 + shift, (int)Marshal.OffsetOf(header, "SenseInfoOffset"));
            Assert.Equal(24 + shift, (int)Marshal.OffsetOf(header, "Cdb"));
            Assert.Equal(44 + shift, Marshal.SizeOf(header));
            Assert.Equal(48 + shift, (int)Marshal.OffsetOf(block, "SenseBuf"));
            Assert.Equal(80 + shift, (int)Marshal.OffsetOf(block, "DataBuf"));
            Assert.Equal(592 + 2 * shift, Marshal.SizeOf(block));
        }
    }
}
