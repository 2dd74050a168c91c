/*
 * Declares native entry points for formatting removable media and reading a device identifier,
 * plus a managed write probe. The FormatDLL.dll imports are bound by their exported decorated
 * names with the cdecl convention, while the SMIFormatDLL.dll imports use the platform default
 * calling convention. CheckIsWriteProtect works on a device handle that is already open and judges
 * protection by whether a full sector write goes through.
 */
namespace recoverx.Common
{
    using System;
    using System.Runtime.InteropServices;

    internal class FormatDll
    {
        /// <summary>
        /// Each Format_ import passes the drive letter as a char and the label as an ANSI string
        /// and returns the native int unchanged; SetLastError lets callers read the native error
        /// code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?Format_MMC@@YAHDPAD@Z")]
        public static extern int Format_MMC(char DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?Format_SD@@YAHDPAD@Z")]
        public static extern int Format_SD(char DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?Format_CF@@YAHDPAD@Z")]
        public static extern int Format_CF(char DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?Format_FAT32@@YAHDPAD@Z")]
        public static extern int Format_FAT32(char DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?Format_ExtFAT@@YAHDPAD@Z")]
        public static extern int Format_ExtFAT(char DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        /// <summary>
        /// The byte array is passed as a pointer to its contents, so anything the library writes
        /// lands in the caller's array, and the caller decides its size.
        /// </summary>
        [DllImport("FormatDLL.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true, EntryPoint="?FindDeviceAndReadTesterID@@YAHDPAD@Z", CharSet=CharSet.Ansi)]
        public static extern int FindDeviceAndReadTesterID(char Disk, [MarshalAs(UnmanagedType.LPArray)] byte[] nTesterID);
        [DllImport("SMIFormatDLL.dll", CharSet=CharSet.Ansi, SetLastError=true, EntryPoint="FormatFAT32")]
        public static extern int FAT32(IntPtr DiskLetter, [MarshalAs(UnmanagedType.LPStr)] string szLabel);
        /// <summary>
        /// OpenDisk writes a pointer back through pDisk by reference, which is the kind of value
        /// CloseDisk takes.
        /// </summary>
        [DllImport("SMIFormatDLL.dll", CharSet=CharSet.Ansi, SetLastError=true, EntryPoint="OpenDisk")]
        public static extern int OpenDisk(char szDevice, ref IntPtr pDisk);
        [DllImport("SMIFormatDLL.dll", CharSet=CharSet.Ansi, SetLastError=true, EntryPoint="CloseDisk")]
        public static extern int CloseDisk(IntPtr pDisk);
        public static bool CheckIsWriteProtect(IntPtr hDevice)
        {
            uint written = 0;
            // A zero handle is reported as protected, and no I/O is attempted.
            if (hDevice == IntPtr.Zero)
            {
                DiskBench.CloseHandle(hDevice);
                return true;
            }
            // The probe writes 512 zero bytes at offset 0 (move method 0), so on a writable device
            // it overwrites the first sector.
            byte[] buffer = new byte[0x200];
            DiskBench.SetFilePointerEx(hDevice, 0L, IntPtr.Zero, 0);
            DiskBench.WriteFile(hDevice, buffer, 0x200, out written, IntPtr.Zero);
            // Only a complete 512-byte write counts as writable; a short or failed write leaves
            // written below 0x200 and reports protection.
            if (written == 0x200)
            {
                return false;
            }
            return true;
        }
    }
}
