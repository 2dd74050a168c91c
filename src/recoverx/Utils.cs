/*
 * Provides string constants grouped as categories, actions and labels, plus static helpers that
 * query the system and the network. Two helpers use WMI: one walks from a drive letter through its
 * partitions to a physical disk ID, and the other builds the OS caption. OSBitsInfo calls Kernel32
 * to detect 64-bit Windows, and readWebXml checks ConnectionExists before downloading an XML list
 * and reading a version and checksum into the caller's variables.
 */
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Microsoft.AppCenter.Analytics;
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace recoverx {
    public static class Category {
        public static string OSVersion = "User OS Version";
        public static string ExeVersion = "Exe Version";
        public static string Page = "Page";
        public static string Recover_Result = "Recover_Result";
        public static string Format_Result = "Format_Result";
    }

    public static class Action {
        public static string OS_Ver_Win7 = "Windows 7";
        public static string OS_Ver_Win8 = "Windows 8";
        public static string OS_Ver_Win8_1 = "Windows 8.1";
        public static string OS_Ver_Win10 = "Windows 10";
        public static string Recover = "Recover";
        public static string Format = "Format";
        public static string Help = "Help";
        public static string Recover_Count = "Recover_Count";
        public static string RecoverType = "RecoverType";
        public static string Recover_Model = "Recover_Model";
        public static string Format_Fail = "Format_Fail";
        public static string Format_Success = "Format_Success";
        public static string Format_Action = "Format_Action";
    }

    public static class Label {
        public static string OS_Ver_x86 = "32 bits";
        public static string OS_Ver_x64 = "64 bits";
        public static string Recover_Page = "Recover_Page";
        public static string Format_Page = "Format_Page";
        public static string Help_Page = "Help_Page";
    }

    public static class Utils {
        /// <summary>
        /// Returns the length of the WOW64 system directory path copied into lpBuffer, or 0 when
        /// the call fails, as it does on 32-bit Windows where that directory does not exist.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern Int32 GetSystemWow64Directory([In][Out] char[] lpBuffer, [MarshalAs(UnmanagedType.U4)] UInt32 size);

        /// <summary>
        /// Prepares a value for a single-quoted WQL literal by doubling backslashes first and then
        /// escaping quotes, so C:\ becomes C:\\ and a'b becomes a\'b; reversing the order would
        /// double the new backslashes too.
        /// </summary>
        private static string EscapeWqlValue(string value) {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Expects a logical disk ID such as "C:" and returns the matching disk drive ID, or an
        /// empty string when nothing matches or enumeration throws.
        /// </summary>
        public static string GetPhysicalDrive(string driveLetter) {
            string phyDisk = string.Empty;

            ManagementObjectSearcher partitionQuery = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + EscapeWqlValue(driveLetter) + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
            ManagementObjectCollection partitionQueryCollection = partitionQuery.Get();

            try {
                foreach (ManagementObject partition in partitionQueryCollection) {
                    ManagementObjectSearcher driveQuery = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + EscapeWqlValue(partition["DeviceID"]?.ToString()) + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                    // Each match overwrites phyDisk, so when a volume maps to several drives the
                    // last one returned is kept.
                    foreach (ManagementObject device in driveQuery.Get()) {
                        phyDisk = device["DeviceID"].ToString();
                    }
                }
            }
            catch { }

            return phyDisk;
        }

        /// <summary>
        /// Returns false at once when no network interface is up; otherwise it returns true only if
        /// a TCP connection to the update host on port 80 opens, and any exception gives false.
        /// </summary>
        public static bool ConnectionExists() {
            if (NetworkInterface.GetIsNetworkAvailable() == false) {
                return false;
            }
            try {
                TcpClient client = new TcpClient("www.vendor-updates.example", 80);
                client.Close();
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// The ref values change only when the download, parse and lookup get far enough; with no
        /// connection, a non-OK status or an early exception, they keep what the caller passed in.
        /// </summary>
        public static void readWebXml(ref string newFWVer, ref string checksum) {

            if (ConnectionExists() == false)
                return;

            HttpWebRequest objRequest;
            HttpWebResponse objResponse = null;

            try {
                objRequest = (HttpWebRequest)WebRequest.Create("https://www.vendor-updates.example/files/software/ini.xml");
                objRequest.Timeout = 10000;
                objRequest.ReadWriteTimeout = 10000;

                objRequest.ContentLength = 0;

                objResponse = (HttpWebResponse)objRequest.GetResponse();

                if (objResponse.StatusCode != HttpStatusCode.OK)
                    return;

                Stream receiveStream = objResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(receiveStream);

                string text = readStream.ReadToEnd();
                XmlDocument xml = new XmlDocument();
                // A null resolver stops LoadXml from fetching any external DTD or entity the
                // document refers to.
                xml.XmlResolver = null;
                xml.LoadXml(text);

                // The version is the element right after the software node whose text names this
                // tool, and the checksum is the one after that; a missing sibling throws a
                // NullReferenceException that is caught, possibly after newFWVer is already set.
                XmlNode node = xml.SelectSingleNode("//transcend//software[text()='RecoveRxToolBox']").NextSibling;
                newFWVer = node.InnerText;
                checksum = node.NextSibling.InnerText;
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
                return;
            }
            finally {
                // Closing the response also closes its stream and frees the connection.
                objResponse?.Close();
            }
        }

        /// <summary>
        /// Builds Caption, a space, then CSDVersion when present; without CSDVersion the trailing
        /// space stays, and no rows gives an empty string.
        /// </summary>
        public static string OSVerInfo() {
            var os = "";
            var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem");

            foreach (ManagementObject os_win in searcher.Get()) {
                os = os_win["Caption"].ToString() + " ";

                if (os_win["CSDVersion"] != null)
                    os += os_win["CSDVersion"].ToString();
            }

            return os;
        }

        public static bool OSBitsInfo() {
            char[] chars = new char[256];
            // Any nonzero result means the WOW64 directory exists, which means 64-bit Windows;
            // even a buffer that is too small returns a nonzero required length.
            return Utils.GetSystemWow64Directory(chars, (uint)chars.Length) != 0;
        }
    }
}
