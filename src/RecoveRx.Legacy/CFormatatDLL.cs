/*
 * Declares entry points of a native formatting library, bound with cdecl to their mangled C++
 * export names, each taking a drive letter and a label string or byte buffer and returning an int.
 * It also adds a write-protection probe that works on a raw device handle through DiskBench.
 */
using RecoveRx;
using recoverx.Common;
using System;
using System.Runtime.InteropServices;

namespace RecoveRx
{
    class CFormatatDLL
    {
        [DllImport("FormatDLL.dll", EntryPoint = "?Format_MMC@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int Format_MMC(char DiskLetter, String szLabel);

        [DllImport("FormatDLL.dll", EntryPoint = "?Format_SD@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int Format_SD(char DiskLetter, String szLabel);

        [DllImport("FormatDLL.dll", EntryPoint = "?Format_CF@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int Format_CF(char DiskLetter, String szLabel);

        [DllImport("FormatDLL.dll", EntryPoint = "?Format_FAT32@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int Format_FAT32(char DiskLetter, String szLabel);

        [DllImport("FormatDLL.dll", EntryPoint = "?Format_ExtFAT@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int Format_ExtFAT(char DiskLetter, String szLabel);

        [DllImport("FormatDLL.dll", EntryPoint = "?FindDeviceAndReadTesterID@@YAHDPAD@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int FindDeviceAndReadTesterID(char Disk, Byte[] nTesterID);

        /// <summary>
        /// Takes an already open device handle, and a zero handle counts as write-protected.
        /// </summary>
        public static bool CheckIsWriteProtect(IntPtr hDevice)
        {
            uint written = 0;
            if (hDevice == IntPtr.Zero)
            {
                DiskBench.CloseHandle(hDevice);
                return true;
            }
            Byte[] buffer = new Byte[512];

            // The file pointer is moved to offset 0 first, so the probe writes a zeroed 512-byte
            // buffer over the device's first sector.
            DiskBench.SetFilePointerEx(hDevice, 0, IntPtr.Zero, 0);
            DiskBench.WriteFile(hDevice, buffer, 512, out written, IntPtr.Zero);
            // The device counts as writable only when all 512 bytes were reported written, so a
            // failed or short write counts as protected.
            if (written == 512)
            {
                return false;
            }
            return true;
        }
    }

}
