/*
 * Wraps a native recovery library. Recovery reads the static selection fields, turns the mOption
 * flag array into a comma-separated option string, sends analytics events, and then hands that
 * string to startRevocer together with mDisk and mSavePath. getInformation, hd_parse_dll and
 * stopRecover are further entry points into the same library. The nested structs and enums mirror
 * native layouts field by field, so their order, types and marshalling attributes fix the memory
 * the library sees. mDisk, mPartition, mSavePath and mOption must be set before Recovery runs,
 * since it reads them without checks.
 */
namespace recoverx.Common
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;

    public class TestDisk
    {
        /// <summary>
        /// TESTDISK_O_RDONLY keeps its default of 0 and TESTDISK_O_READAHEAD_32K is 10; both are
        /// instance fields, so each TestDisk object carries its own copy.
        /// </summary>
        public int TESTDISK_O_RDONLY;
        public int TESTDISK_O_READAHEAD_32K = 10;
        /// <summary>
        /// These are static selection state read by Recovery: mDisk is the first argument to
        /// startRevocer, mPartition is inserted after the file options, and mSavePath is the output
        /// path.
        /// </summary>
        public static string mDisk;
        public static string mPartition;
        public static string mSavePath;
        /// <summary>
        /// mOption holds one flag per file type in the order of the five type arrays in Recovery,
        /// 43 entries in all; a shorter or null array makes Recovery throw inside its try and
        /// return false.
        /// </summary>
        public static byte[] mOption;

        /// <summary>
        /// The five arrays are passed as pointers to their contents, so any text the library writes
        /// appears in the caller's buffers, which the caller must size.
        /// </summary>
        [DllImport("photodll.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="getInformation")]
        public static extern int getInformation(byte[] Elapsed_time, byte[] Estimated_time, byte[] percent, byte[] ReadingSector, byte[] FileFound);
        /// <summary>
        /// The pointer returned here is not turned into any struct automatically; reading it needs
        /// Marshal calls such as PtrToStructure.
        /// </summary>
        [DllImport("photodll.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="hd_parse_dll")]
        public static extern IntPtr hd_parse_dll(IntPtr list_disk, int verbose, int testdisk_mode);
        /// <summary>
        /// Builds the file-type option string from mOption, reports the chosen categories to
        /// analytics, then starts native recovery on mDisk. Any exception is caught and reported as
        /// a failed recovery rather than rethrown, and the result is then false.
        /// </summary>
        public static bool Recovery()
        {
            // Everything, the analytics calls included, runs inside the try, so a failure while
            // tracking also ends in the fail event and a false result.
            try
            {
                // There is one flag per category, so each category's recoverfiletype event is sent
                // at most once per call, however many of its types are enabled.
                bool pictureReported = false;
                bool videoReported = false;
                bool documentReported = false;
                bool othersReported = false;
                bool appleReported = false;
                // The five arrays define the index space of mOption: 0 to 13 are pictures, 14 to
                // 23 video, 24 to 32 documents, 33 to 41 others and 42 is heic. Reordering or
                // adding an entry shifts every later index.
                string[] pictureTypes = new string[14]
                {
                    "avif",
                    "bmp",
                    "crw",
                    "dsc",
                    "gif",
                    "jpg",
                    "orf",
                    "png",
                    "raf",
                    "raw",
                    "rw2",
                    "svg",
                    "tif",
                    "webp"
                };
                string[] videoTypes = new string[10]
                {
                    "asf",
                    "m2ts",
                    "mkv",
                    "mov",
                    "mpg",
                    "riff",
                    "swf",
                    "TiVo",
                    "ts",
                    "wtv"
                };
                string[] documentTypes = new string[9]
                {
                    "cwk",
                    "doc",
                    "docx",
                    "pdf",
                    "pptx",
                    "psb",
                    "psd",
                    "txt",
                    "xlsx"
                };
                string[] otherTypes = new string[9]
                {
                    "aif",
                    "fcp",
                    "iso",
                    "itu",
                    "mid",
                    "mp3",
                    "ogg",
                    "ra",
                    "rm"
                };
                string[] appleTypes = new string[]
                {
                    "heic"
                };
                // These are running end offsets: pictureEnd 14, videoEnd 24, documentEnd 33,
                // othersEnd 42, optionCount 43. Each branch subtracts the previous end to index
                // its own array, so i = 15 picks videoTypes[1], m2ts.
                int pictureEnd = pictureTypes.Length;
                int videoEnd = pictureEnd + videoTypes.Length;
                int documentEnd = videoEnd + documentTypes.Length;
                int othersEnd = documentEnd + otherTypes.Length;
                int optionCount = othersEnd + appleTypes.Length;
                string mainData = "";
                for (int i = 0; i < optionCount; i++)
                {
                    // Any value other than 1 leaves the type out of the option string.
                    if (mOption[i] == 1)
                    {
                        string filetype = "";
                        // The else-if chain depends on the ends increasing; the final else only
                        // receives i from 42 to optionCount - 1, which is the single heic entry.
                        if (i < pictureEnd)
                        {
                            filetype = pictureTypes[i];
                            if (!pictureReported)
                            {
                                GlobalValues.GA4tracker.trackEventAsync(EventName.type, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                                {
                                    { 
                                        EventParameter.recoverfiletype, 
                                        RecoverFileType.pic
                                    }
                                });
                                pictureReported = true;
                            }
                        }
                        else if (i < videoEnd)
                        {
                            filetype = videoTypes[i - pictureEnd];
                            if (!videoReported)
                            {
                                GlobalValues.GA4tracker.trackEventAsync(EventName.type, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                                {
                                    { 
                                        EventParameter.recoverfiletype, 
                                        RecoverFileType.video
                                    }
                                });
                                videoReported = true;
                            }
                        }
                        else if (i < documentEnd)
                        {
                            filetype = documentTypes[i - videoEnd];
                            if (!documentReported)
                            {
                                GlobalValues.GA4tracker.trackEventAsync(EventName.type, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                                {
                                    { 
                                        EventParameter.recoverfiletype, 
                                        RecoverFileType.doc
                                    }
                                });
                                documentReported = true;
                            }
                        }
                        else if (i < othersEnd)
                        {
                            filetype = otherTypes[i - documentEnd];
                            if (!othersReported)
                            {
                                GlobalValues.GA4tracker.trackEventAsync(EventName.type, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                                {
                                    { 
                                        EventParameter.recoverfiletype, 
                                        RecoverFileType.other
                                    }
                                });
                                othersReported = true;
                            }
                        }
                        else
                        {
                            filetype = appleTypes[i - othersEnd];
                            if (!appleReported)
                            {
                                GlobalValues.GA4tracker.trackEventAsync(EventName.type, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                                {
                                    { 
                                        EventParameter.recoverfiletype, 
                                        RecoverFileType.apple
                                    }
                                });
                                appleReported = true;
                            }
                        }
                        // Each enabled type appends its name followed by ",enable,", so a
                        // non-empty result always ends with a comma.
                        mainData = mainData + filetype + ",enable,";
                    }
                }
                // This drops the trailing comma. With mOption[5] and mOption[15] set,
                // "jpg,enable,m2ts,enable," becomes "jpg,enable,m2ts,enable". With nothing enabled
                // the string is empty, Substring(0, -1) throws, and the catch returns false after
                // the category events already sent.
                mainData = mainData.Substring(0, mainData.Length - 1);
                // The action and device model events are sent only after the option string is
                // built, so a failure while building reports no recovery action.
                GlobalValues.GA4tracker.trackEventAsync(EventName.function, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                {
                    { 
                        EventParameter.action, 
                        Actions.recovery
                    }
                });
                GlobalValues.GA4tracker.trackEventAsync(EventName.device, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                {
                    { 
                        EventParameter.modelname, 
                        GlobalValues.modelname
                    }
                });
                // For the example above the condition is "fileopt,jpg,enable,m2ts,enable,"
                // followed by mPartition and ",freespace,search". The int from startRevocer is not
                // inspected, so true only means the call returned without an exception.
                startRevocer(mDisk, "fileopt," + mainData + "," + mPartition + ",freespace,search", mSavePath);
                return true;
            }
            catch (Exception exception)
            {
                // The exception message, with a fixed prefix, goes out as the failure reason
                // alongside the fail result in the same event.
                GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                {
                    { 
                        EventParameter.recoveryresult, 
                        RecoveryResult.fail
                    },
                    { 
                        EventParameter.exceptionreason, 
                        "Recoverexception:  " + exception.Message
                    }
                });
                return false;
            }
        }

        /// <summary>
        /// All three strings are marshalled with the default ANSI character set of DllImport.
        /// </summary>
        [DllImport("photodll.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="startRevocer")]
        public static extern int startRevocer(string path, string condition, string outputpath);
        [DllImport("photodll.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="stopRecover")]
        public static extern void stopRecover();

        public struct device_type
        {
            public string DeviceID { get; set; }
            public string MediaType { get; set; }
        }

        /// <summary>
        /// The four unsigned 32-bit fields take 16 bytes, and disk_t embeds this struct by value.
        /// </summary>
        public struct CHSgeometry_t
        {
            public uint cylinders;
            public uint heads_per_cylinder;
            public uint sectors_per_head;
            public uint bytes_per_sector;
        }

        /// <summary>
        /// The list head is embedded by value, so its two pointers come first in the layout, before
        /// start and end.
        /// </summary>
        public struct alloc_data_t
        {
            public td_list_head list;
            public ulong start;
            public ulong end;
            public IntPtr file_stat;
            public uint data;
        }

        /// <summary>
        /// The layout mirrors a native disk record: the two description fields are inline
        /// 128-character buffers, device, model, serial_no and fw_rev are pointers to native
        /// strings, and the delegate fields are marshalled as function pointers. Field order must
        /// not change.
        /// </summary>
        public struct disk_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
            public string description_txt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
            public string description_short_txt;
            /// <summary>
            /// geom is private but still occupies its 16 bytes between the text buffers and
            /// disk_size.
            /// </summary>
            private CHSgeometry_t geom;
            public ulong disk_size;
            [MarshalAs(UnmanagedType.LPStr)]
            public string device;
            [MarshalAs(UnmanagedType.LPStr)]
            public string model;
            [MarshalAs(UnmanagedType.LPStr)]
            public string serial_no;
            [MarshalAs(UnmanagedType.LPStr)]
            public string fw_rev;
            /// <summary>
            /// These six function-pointer fields sit between fw_rev and arch in the layout, so
            /// removing one would shift every later field.
            /// </summary>
            public descriptionDelegate description;
            public description_shortDelegate description_short;
            public preadDelegate pread;
            public pwriteDelegate pwrite;
            public syncDelegate sync;
            public cleanDelegate clean;
            public IntPtr arch;
            public IntPtr arch_autodetected;
            public IntPtr data;
            public ulong disk_real_size;
            public ulong user_max;
            public ulong native_max;
            public ulong dco;
            public ulong offset;
            public IntPtr rbuffer;
            public IntPtr wbuffer;
            public uint rbuffer_size;
            public uint wbuffer_size;
            public int write_used;
            public int autodetect;
            public int access_mode;
            public int unit;
            public uint sector_size;

            /// <summary>
            /// Each delegate type is declared cdecl so that calls through the native function
            /// pointers use that calling convention.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string cleanDelegate(IntPtr disk);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string description_shortDelegate(IntPtr disk);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string descriptionDelegate(IntPtr disk);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string preadDelegate(IntPtr disk, IntPtr buf, uint count, ulong offset);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string pwriteDelegate(IntPtr disk, IntPtr buf, uint count, ulong offset);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string syncDelegate(IntPtr disk);
        }

        /// <summary>
        /// The sizes add up to 4 + 2 + 2 + 1 + 1 + 6 = 16 bytes; node is marshalled as an inline
        /// 6-byte array, not a pointer.
        /// </summary>
        public struct efi_guid_t
        {
            public uint time_low;
            public ushort time_mid;
            public ushort time_hi_and_version;
            public byte clock_seq_hi_and_reserved;
            public byte clock_seq_low;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)]
            public byte[] node;
        }

        /// <summary>
        /// The values are positional, BAD_NOERR 0 up to BAD_SCOUNT 9, so reordering changes the
        /// numbers exchanged with native code.
        /// </summary>
        public enum errcode_type_t
        {
            BAD_NOERR,
            BAD_SS,
            BAD_ES,
            BAD_SH,
            BAD_EH,
            BAD_EBS,
            BAD_RS,
            BAD_SC,
            BAD_EC,
            BAD_SCOUNT
        }

        /// <summary>
        /// This pairs a raw pointer to a file hint record with a 32-bit enable value.
        /// </summary>
        public struct file_enable_t
        {
            public IntPtr file_hint;
            public uint enable;
        }

        /// <summary>
        /// The string fields are marshalled as pointers to native strings, and the delegate is a
        /// cdecl function pointer.
        /// </summary>
        public struct file_hint_t
        {
            public string extension;
            public string description;
            public ulong min_header_distance;
            public ulong max_filesize;
            public int recover;
            public int enable_by_default;
            public register_header_checkDelegate register_header_check;
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate string register_header_checkDelegate(IntPtr file_stat);
        }

        /// <summary>
        /// The two counters come before the pointer to the related hint record.
        /// </summary>
        public struct file_stat_t
        {
            public uint not_recovered;
            public uint recovered;
            public IntPtr file_hint;
        }

        /// <summary>
        /// This is a doubly linked list node made of raw pointers; walking it means reading each
        /// next pointer with Marshal.PtrToStructure.
        /// </summary>
        public struct list_disk_t
        {
            public IntPtr disk;
            public IntPtr prev;
            public IntPtr next;
        }

        /// <summary>
        /// Like list_disk_t but for partitions, with an extra int after the links.
        /// </summary>
        public struct list_part_t
        {
            public IntPtr part;
            public IntPtr prev;
            public IntPtr next;
            public int to_be_removed;
        }

        /// <summary>
        /// The three text buffers hold 80 characters each (decimal 80, unlike the 0x80, or 128, in
        /// disk_t).
        /// </summary>
        public struct partition_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
            public string fsname;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
            public string partname;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
            public string info;
            public ulong part_offset;
            public ulong part_size;
            public ulong sborg_offset;
            public ulong sb_offset;
            public uint sb_size;
            public uint blocksize;
            /// <summary>
            /// Both GUIDs are embedded by value, 16 bytes each.
            /// </summary>
            public efi_guid_t part_uuid;
            public efi_guid_t part_type_gpt;
            public uint part_type_humax;
            public uint part_type_i386;
            public uint part_type_mac;
            public uint part_type_sun;
            public uint part_type_xbox;
            /// <summary>
            /// Enum fields marshal as 32-bit ints, so their positional values are what native code
            /// reads.
            /// </summary>
            public upart_type_t upart_type;
            public status_type_t status;
            public uint order;
            public errcode_type_t errcode;
            public IntPtr arch;
            public int part_index;
            public uint flags;
        }

        public struct ph_options
        {
            public int paranoid;
            public int keep_corrupted_file;
            public uint mode_ext2;
            public uint expert;
            public uint lowmem;
            public int verbose;
            public IntPtr list_file_format;
        }

        /// <summary>
        /// The string fields are marshalled as pointers to native strings; disk and partition are
        /// raw pointers to records of the kinds above.
        /// </summary>
        public struct ph_param
        {
            public string cmd_device;
            public string cmd_run;
            public IntPtr disk;
            public IntPtr partition;
            public uint carve_free_space_only;
            public uint blocksize;
            public uint pass;
            public photorec_status_t status;
            public long real_start_time;
            public string recup_dir;
            public uint dir_num;
            public uint file_nbr;
            public IntPtr file_stats;
            public ulong offset;
        }

        /// <summary>
        /// Values are positional, STATUS_FIND_OFFSET 0 through STATUS_QUIT 8.
        /// </summary>
        public enum photorec_status_t
        {
            STATUS_FIND_OFFSET,
            STATUS_UNFORMAT,
            STATUS_EXT2_ON,
            STATUS_EXT2_ON_BF,
            STATUS_EXT2_OFF,
            STATUS_EXT2_OFF_BF,
            STATUS_EXT2_ON_SAVE_EVERYTHING,
            STATUS_EXT2_OFF_SAVE_EVERYTHING,
            STATUS_QUIT
        }

        public struct recovery_info
        {
            public ulong sector_offset;
            public ulong total_sectors;
            public long elapsed_time;
            public long estimated_time;
        }

        /// <summary>
        /// Values are positional, STATUS_DELETED 0 through STATUS_EXT_IN_EXT 5.
        /// </summary>
        public enum status_type_t
        {
            STATUS_DELETED,
            STATUS_PRIM,
            STATUS_PRIM_BOOT,
            STATUS_LOG,
            STATUS_EXT,
            STATUS_EXT_IN_EXT
        }

        /// <summary>
        /// The fields are private, so outside code cannot read the links; the struct only reserves
        /// two pointer slots in the layouts that embed it.
        /// </summary>
        public struct td_list_head
        {
            private IntPtr next;
            private IntPtr prev;
        }

        /// <summary>
        /// There are 52 positional values from UP_UNK 0 to UP_ZFS 51; UP_FAT32, for example, is 11.
        /// Inserting a member shifts every later value.
        /// </summary>
        public enum upart_type_t
        {
            UP_UNK,
            UP_BEOS,
            UP_BTRFS,
            UP_CRAMFS,
            UP_EXFAT,
            UP_EXT2,
            UP_EXT3,
            UP_EXT4,
            UP_EXTENDED,
            UP_FAT12,
            UP_FAT16,
            UP_FAT32,
            UP_FATX,
            UP_FREEBSD,
            UP_GFS2,
            UP_HFS,
            UP_HFSP,
            UP_HFSX,
            UP_HPFS,
            UP_ISO,
            UP_JFS,
            UP_LINSWAP,
            UP_LINSWAP2,
            UP_LINSWAP_8K,
            UP_LINSWAP2_8K,
            UP_LINSWAP2_8KBE,
            UP_LUKS,
            UP_LVM,
            UP_LVM2,
            UP_MD,
            UP_MD1,
            UP_NETWARE,
            UP_NTFS,
            UP_OPENBSD,
            UP_OS2MB,
            UP_RFS,
            UP_RFS2,
            UP_RFS3,
            UP_RFS4,
            UP_SUN,
            UP_SYSV4,
            UP_UFS,
            UP_UFS2,
            UP_UFS_LE,
            UP_UFS2_LE,
            UP_VMFS,
            UP_WBFS,
            UP_XFS,
            UP_XFS2,
            UP_XFS3,
            UP_XFS4,
            UP_ZFS
        }
    }
}
