using System;
using System.Runtime.InteropServices;
using recoverx.Common;

namespace ATA
{
    /// <summary>
    /// Opens a physical drive and sends it a SCSI command block through IOCTL_SCSI_PASS_THROUGH,
    /// as CardLock does for the reader's vendor commands; opening and closing the drive come from
    /// DiskBench. The header, the sense buffer and the data buffer travel together in one block,
    /// in the layout that Windows expects.
    /// </summary>
    public class ATAClass : DiskBench
    {
        public const byte SCSI_IOCTL_DATA_OUT = 0;
        public const byte SCSI_IOCTL_DATA_IN = 1;
        public const uint IOCTL_SCSI_PASS_THROUGH = 0x0004D004;

        /// <summary>
        /// DataBufferOffset is a ULONG_PTR, so the fields after it and the size differ between a
        /// 32-bit process (44 bytes) and a 64-bit one (56 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCSI_PASS_THROUGH
        {
            public ushort Length;
            public byte ScsiStatus;
            public byte PathId;
            public byte TargetId;
            public byte Lun;
            public byte CdbLength;
            public byte SenseInfoLength;
            public byte DataIn;
            public uint DataTransferLength;
            public uint TimeOutValue;
            public UIntPtr DataBufferOffset;
            public uint SenseInfoOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Cdb;
        }

        /// <summary>
        /// The header, a filler that puts the buffers on a 4-byte boundary, 32 sense bytes and one
        /// 512-byte sector of data. The header's offsets point at the two buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCSI_PASS_THROUGH_WITH_BUFFERS
        {
            public SCSI_PASS_THROUGH Spt;
            public uint Filler;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SenseBuf;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] DataBuf;
        }

        /// <summary>
        /// Sends the first cdbLength bytes of cdb with dataLength bytes of data (at most 512).
        /// SCSI_IOCTL_DATA_OUT sends data to the card; SCSI_IOCTL_DATA_IN fills data from it.
        /// Afterwards data holds the data buffer and sense the sense bytes, both as the call left
        /// them. Returns false when DeviceIoControl fails.
        /// </summary>
        public static bool SCSICommand(IntPtr device, byte cdbLength, byte[] cdb, uint dataLength, ref byte[] data, byte direction, ref byte[] sense)
        {
            Type type = typeof(SCSI_PASS_THROUGH_WITH_BUFFERS);
            SCSI_PASS_THROUGH_WITH_BUFFERS sptwb = new SCSI_PASS_THROUGH_WITH_BUFFERS();
            sptwb.Spt.Length = (ushort)Marshal.SizeOf(typeof(SCSI_PASS_THROUGH));
            sptwb.Spt.CdbLength = cdbLength;
            sptwb.Spt.SenseInfoLength = (byte)sense.Length;
            sptwb.Spt.DataIn = direction;
            sptwb.Spt.DataTransferLength = dataLength;
            // In seconds.
            sptwb.Spt.TimeOutValue = 10;
            sptwb.Spt.DataBufferOffset = (UIntPtr)(ulong)Marshal.OffsetOf(type, "DataBuf");
            sptwb.Spt.SenseInfoOffset = (uint)Marshal.OffsetOf(type, "SenseBuf");
            sptwb.Spt.Cdb = new byte[16];
            Array.Copy(cdb, sptwb.Spt.Cdb, cdbLength);
            sptwb.SenseBuf = new byte[32];
            sptwb.DataBuf = new byte[512];
            Array.Copy(data, sptwb.DataBuf, dataLength);

            int size = Marshal.SizeOf(type);
            IntPtr block = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(sptwb, block, false);
            int returned;
            bool ok = DeviceIoControl(device, IOCTL_SCSI_PASS_THROUGH, block, size, block, size, out returned, IntPtr.Zero);
            sptwb = (SCSI_PASS_THROUGH_WITH_BUFFERS)Marshal.PtrToStructure(block, type);
            Marshal.FreeHGlobal(block);

            Array.Copy(sptwb.DataBuf, data, dataLength);
            Array.Copy(sptwb.SenseBuf, sense, sense.Length);
            return ok;
        }
    }
}
