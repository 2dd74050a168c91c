/*
 * Declares managed copies of native data structures and entry points of TestDisk.dll, and wraps
 * one recovery run in Recovery. The structs and enums must match the native layout and numbering
 * field for field, since they are passed by reference or reached through raw pointers. Recovery
 * sets up the search space for a partition, hands the native side the save path and the option
 * bytes, starts the run, then releases the memory it marshaled.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace RecoveRx
{
	internal class TestDisk
	{
		public struct device_type
		{
			public string DeviceID
			{
				get;
				set;
			}

			public string MediaType
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Four 32-bit fields, 16 bytes in all, embedded by value inside disk_t.
		/// </summary>
		public struct CHSgeometry_t
		{
			public uint cylinders;

			public uint heads_per_cylinder;

			public uint sectors_per_head;

			public uint bytes_per_sector;
		}

		/// <summary>
		/// td_list_head sits first by value, so its two link pointers come before start in memory.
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
		/// Field order defines the native layout, since C# structs default to sequential layout.
		/// Reordering, removing or retyping any field, even the private geom, shifts every later
		/// offset.
		/// </summary>
		public struct disk_t
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string descriptionDelegate(IntPtr disk);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string description_shortDelegate(IntPtr disk);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string preadDelegate(IntPtr disk, IntPtr buf, uint count, ulong offset);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string pwriteDelegate(IntPtr disk, IntPtr buf, uint count, ulong offset);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string syncDelegate(IntPtr disk);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string cleanDelegate(IntPtr disk);

			/// <summary>
			/// ByValTStr with SizeConst 128 makes each description a fixed-size inline character
			/// buffer inside the struct rather than a pointer.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string description_txt;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string description_short_txt;

			/// <summary>
			/// Private, but still marshaled as part of the layout, between the description buffers
			/// and disk_size.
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
			/// Delegate fields marshal as native function pointers in the struct, and Cdecl on each
			/// delegate type sets how those pointers are called.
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
		}

		/// <summary>
		/// 4 + 2 + 2 + 1 + 1 + 6 bytes gives a 16-byte GUID layout; node is a 6-byte inline array
		/// rather than a pointer.
		/// </summary>
		public struct efi_guid_t
		{
			public uint time_low;

			public ushort time_mid;

			public ushort time_hi_and_version;

			public byte clock_seq_hi_and_reserved;

			public byte clock_seq_low;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] node;
		}

		/// <summary>
		/// Members take the default values 0 to 9 in declaration order, which must match the native
		/// numbering; inserting a member renumbers every member that follows.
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

		public struct file_enable_t
		{
			public IntPtr file_hint;

			public uint enable;
		}

		public struct file_hint_t
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate string register_header_checkDelegate(IntPtr file_stat);

			public string extension;

			public string description;

			public ulong min_header_distance;

			public ulong max_filesize;

			public int recover;

			public int enable_by_default;

			public register_header_checkDelegate register_header_check;
		}

		public struct file_stat_t
		{
			public uint not_recovered;

			public uint recovered;

			public IntPtr file_hint;
		}

		/// <summary>
		/// A node of a doubly linked list of disks; disk, prev and next are raw native pointers,
		/// not managed references.
		/// </summary>
		public struct list_disk_t
		{
			public IntPtr disk;

			public IntPtr prev;

			public IntPtr next;
		}

		public struct list_part_t
		{
			public IntPtr part;

			public IntPtr prev;

			public IntPtr next;

			public int to_be_removed;
		}

		/// <summary>
		/// Three inline 80-character buffers come first, then offsets, two embedded GUIDs and the
		/// enums, each enum marshaled as a 32-bit integer.
		/// </summary>
		public struct partition_t
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string fsname;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string partname;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string info;

			public ulong part_offset;

			public ulong part_size;

			public ulong sborg_offset;

			public ulong sb_offset;

			public uint sb_size;

			public uint blocksize;

			public efi_guid_t part_uuid;

			public efi_guid_t part_type_gpt;

			public uint part_type_humax;

			public uint part_type_i386;

			public uint part_type_mac;

			public uint part_type_sun;

			public uint part_type_xbox;

			public upart_type_t upart_type;

			public status_type_t status;

			public uint order;

			public errcode_type_t errcode;

			public IntPtr arch;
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
		/// STATUS_FIND_OFFSET is 0 and STATUS_QUIT is 8; this order is part of the native layout
		/// contract.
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
		/// next precedes prev, and both are private. They still count toward size and layout, so
		/// structs embedding this one line up with native memory.
		/// </summary>
		public struct td_list_head
		{
			private IntPtr next;

			private IntPtr prev;
		}

		/// <summary>
		/// 52 members numbered 0 to 51. For example, UP_FAT32 is 11 because eleven members precede
		/// it.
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

		public int TESTDISK_O_RDONLY;

		public int TESTDISK_O_READAHEAD_32K = 10;

		/// <summary>
		/// Each import uses Cdecl to match the native exports. If TestDisk.dll cannot be loaded,
		/// the failure surfaces only when one of these is first called.
		/// </summary>
		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "hd_parse_dll")]
		public static extern IntPtr hd_parse_dll(IntPtr list_disk, int verbose, int testdisk_mode);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "autodetect_arch")]
		public static extern IntPtr autodetect_arch(ref disk_t list_disk);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "init_search_space_dll")]
		public static extern void init_search_space_dll(ref disk_t disk_car, ref partition_t partition);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "photorec_dll")]
		public static extern int photorec_dll(IntPtr savePath, ref disk_t disk_car, ref partition_t partition);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "setWindowParent")]
		public static extern void setWindowParent(IntPtr hwnd);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "init_options")]
		public static extern void init_options(IntPtr enable_list);

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "stopRecovery")]
		public static extern void stopRecovery();

		[DllImport("TestDisk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DetectOSsuppotExFAT")]
		public static extern int DetectOSsuppotExFAT();

		/// <summary>
		/// Runs one recovery of a partition into savePath with the given option bytes. disk and
		/// partition arrive by value, so the ref arguments below point at this method's own copies,
		/// and the caller does not see any native changes to them.
		/// </summary>
		public static void Recovery(disk_t disk, partition_t partition, string savePath, byte[] option)
		{
			// Must run before photorec_dll, which receives the same two copies after they have
			// been prepared here.
			init_search_space_dll(ref disk, ref partition);
			// The path is encoded as UTF-8 with a trailing zero byte, which ends the string for
			// native code.
			byte[] bytes = Encoding.UTF8.GetBytes(savePath + "\0");
			// The array is pinned so its address stays valid while native code reads it for the
			// rest of this call. The handle is freed once the recovery returns.
			GCHandle pinnedPath = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			IntPtr savePathPointer = pinnedPath.AddrOfPinnedObject();
			// The option bytes are copied to unmanaged memory because init_options takes a raw
			// pointer. The buffer length equals option.Length, and the memory is released once the
			// recovery returns.
			IntPtr optionBuffer = Marshal.AllocHGlobal(option.Length);
			Marshal.Copy(option, 0, optionBuffer, option.Length);
			// Options are set before the run starts, and the buffer stays allocated until after
			// photorec_dll returns.
			init_options(optionBuffer);
			// Blocks this thread until the native run returns.
			photorec_dll(savePathPointer, ref disk, ref partition);
			// Both releases happen only after photorec_dll returns, because native code may still
			// read the path and options until then.
			pinnedPath.Free();
			Marshal.FreeHGlobal(optionBuffer);
		}
	}
}
