/*
 * Finds card readers through WMI disk queries, records which drives hold cards, and reads or
 * changes the password lock of those cards by sending 16-byte command blocks through
 * ATAClass.SCSICommand on the opened physical drive. CheckCardReaderIn must run first, because it
 * fills the caller's CardInfo array with a CF card in slot 0 and other cards from slot 1 on. The
 * status and password methods then take their drive paths from that array. CF status reads and
 * resets wait on Get_Ata_Status over the same handle, while SD status is decoded straight from the
 * returned buffer.
 */
using System;
using System.Text;
using System.Management;
using System.Threading;
using ATA;

namespace RecoveRx
{
    class CardLock
    {
        /// <summary>
        /// One slot per card: the WMI device path used to open the drive, its drive letter, its
        /// presence (CARD_Leave or CARD_IN) and the last lock code read or set for it.
        /// </summary>
        public struct CardInfo
        {
            public String logicalDrive;
            public String physicalDrive;
            public int state;
            public int lockState;
        }
        /// <summary>
        /// CARD_READER_IN and CARD_IN are bit flags OR-ed into CheckCardReaderIn's result, while
        /// the constants after them are separate return codes of the lock methods, which also store
        /// them in lockState.
        /// </summary>
        const int CARD_READER_IN = 1;
        const int CARD_IN = 2;
        const int CARD_LockOnErr = -2;
        const int CARD_LockOffErr = -1;
        const int CARD_Leave = 0;
        const int CARD_LockOn = 1;
        const int CARD_LockOff = 2;
        const int CARD_Unlock = 3;
        const int CARD_NotSupport = 4;

        /// <summary>
        /// The caller sizes the array: slot 0 is kept for a CF card, and other cards fill slots 1,
        /// 2 and on in WMI order. Returns 0 when no reader matched, 1 for a reader without media
        /// and 3 for a reader with a card.
        /// </summary>
        public static int CheckCardReaderIn(ref CardInfo[] cardInfo)
        {
            int result = CARD_Leave;

            int csIndex = 1;
            for (int i = 0; i < cardInfo.Length; i++)
            {
                cardInfo[i].logicalDrive = "";
                cardInfo[i].physicalDrive = "";
                cardInfo[i].state = CARD_Leave;
                cardInfo[i].lockState = CARD_Leave;
            }

            // Every disk that WMI reports is examined, but only reader models that pass the
            // revision test below are recorded.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                String physicalDrive = queryObj["DeviceID"].ToString();
                String pnpDeviceId = queryObj["PNPDeviceID"].ToString();
                // For a PNPDeviceID holding "REV_TS25\", firmVer becomes "TS25" and ver 25, which
                // passes the TS prefix and the 20–30 range. A match at position 0 is ignored by
                // the index > 0 test.
                int index = pnpDeviceId.IndexOf("REV_", 0);
                if (index > 0)
                {
                    int dotIndex = pnpDeviceId.IndexOf( "\\", index);
                    String firmVer = pnpDeviceId.Substring(index+4, dotIndex-index-4);
                    int ver = 0;
                    // Any exception in this block skips the drive without a trace, for example no
                    // backslash after REV_, a non-numeric suffix, a null Size, or more non-CF
                    // cards than the array has slots.
                    try
                    {
                        ver = Convert.ToInt32(firmVer.Substring(2),10);
                        if (firmVer.Substring(0, 2) == "TS" && ver <= 30 && ver >= 20)
                        {
                            result |= CARD_READER_IN;

                            // A non-empty Size is taken to mean a card is present, so only such
                            // drives are probed and recorded.
                            if (queryObj["Size"].ToString() != "")
                            {
                                // A second CF drive would overwrite slot 0, while each non-CF
                                // drive advances csIndex by one.
                                if (IsCFCard(physicalDrive))
                                {
                                    cardInfo[0].physicalDrive = physicalDrive;
                                    cardInfo[0].logicalDrive = GetLogicalDrive(physicalDrive);
                                    cardInfo[0].state = CARD_IN;
                                }
                                else
                                {
                                    cardInfo[csIndex].physicalDrive = physicalDrive;
                                    cardInfo[csIndex].logicalDrive = GetLogicalDrive(physicalDrive);
                                    cardInfo[csIndex].state = CARD_IN;
                                    csIndex++;
                                }

                                result |= CARD_IN;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads slot 0 only, so CheckCardReaderIn must have filled it. Sends a read command, waits
        /// on Get_Ata_Status over the same handle, then decodes the low three bits of byte 256 of
        /// the 512 bytes returned.
        /// </summary>
        public static int GetCFCardStatus(ref CardInfo[] cardInfo)
        {
            Byte[] data = new Byte[512];
            Byte[] cdb = new Byte[16];
            Byte[] sense = new Byte[32];
            Byte[] id = new Byte[2];

            // IsCFCard sends this same block, but only checks that it succeeds, while this method
            // uses the returned data.
            cdb[0] = 0xF9;
            cdb[1] = 0x80;
            cdb[7] = 0xE0;
            cdb[8] = 0xEC;
            cdb[11] = 0x01;

            IntPtr disk = ATAClass.CreateFile(cardInfo[0].physicalDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

            ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_IN, ref sense);


            // The handle stays open through the status poll and is closed on both branches before
            // any decoding.
            if (Get_Ata_Status(disk) == true)
            {
                ATAClass.CloseHandle(disk);

                id[0] = data[256];
                id[1] = data[257];

                // 0x01 gives CARD_LockOff and 0x07 gives CARD_LockOn. Any value with bit 0 clear
                // gives CARD_NotSupport. 0x03 (bits 0 and 1 set, bit 2 clear) falls through to
                // CARD_Leave and leaves lockState unchanged.
                if ((id[0] & 0x01) > 0)  
                {
                    if ((id[0] & 0x02) > 0) 
                    {
                        if ((id[0] & 0x04) > 0) 
                        {
                            cardInfo[0].lockState = CARD_LockOn;
                            return CARD_LockOn;
                        }
                    }
                    else
                    {
                        cardInfo[0].lockState = CARD_LockOff;
                        return CARD_LockOff;
                    }
                }
                else
                {
                    cardInfo[0].lockState = CARD_NotSupport;
                    return CARD_NotSupport;
                }
            }
            else
            {
                ATAClass.CloseHandle(disk);
            }

            // Also reached when the status poll fails.
            return CARD_Leave;
        }

        /// <summary>
        /// Uses slot 1 only. The buffer is decoded after the handle is closed, and bit 1 of byte 1
        /// alone chooses the result: 0x02 or 0x03 give CARD_LockOn, while 0x00 or 0x01 give
        /// CARD_LockOff.
        /// </summary>
        public static int GetSDCardStatus(ref CardInfo[] cardInfo)
        {
            Byte[] data = new Byte[512];
            Byte[] cdb = new Byte[16];
            Byte[] sense = new Byte[32];

            cdb[0] = 0xF5;
            cdb[1] = 0x13;
            cdb[11] = 0x01;

            IntPtr disk = ATAClass.CreateFile(cardInfo[1].physicalDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

            ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_IN, ref sense);
            ATAClass.CloseHandle(disk);

            if ((data[1] & 0x02) == 0x02)
            {
                cardInfo[1].lockState = CARD_LockOn;
                return CARD_LockOn;
            }
            else
            {
                cardInfo[1].lockState = CARD_LockOff;
                return CARD_LockOff;
            }
        }

        /// <summary>
        /// Walks two WMI association steps, from disk to partitions and from each partition to
        /// logical disks, keeping the last logical-disk DeviceID seen (such as "E:"). A disk with
        /// several volumes yields only one of them, and a disk with none yields an empty string.
        /// </summary>
        public static String GetLogicalDrive(String physicalDrive)
        {
            String logicalDrive = string.Empty;
            String queryString = "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + physicalDrive +
                                 "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject queryObj in queryCollection)
            {
                queryString = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + queryObj["DeviceID"] +
                              "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
                searcher = new ManagementObjectSearcher(queryString);
                ManagementObjectCollection queryCollection2 = searcher.Get();

                foreach (ManagementObject queryObj2 in queryCollection2)
                {
                    logicalDrive = queryObj2["DeviceID"].ToString();
                }
            }
            return logicalDrive;
        }
        /// <summary>
        /// A drive is CF only when the command succeeds and all 32 sense bytes stay zero.
        /// </summary>
        public static bool IsCFCard(String physicalDrive)
        {
            bool isCF = true;

            Byte[] data = new Byte[512];
            Byte[] cdb = new Byte[16];
            Byte[] sense = new Byte[32];

            cdb[0] = 0xF9;
            cdb[1] = 0x80;
            cdb[7] = 0xE0;
            cdb[8] = 0xEC;
            cdb[11] = 0x01;

            IntPtr disk = ATAClass.CreateFile(physicalDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                        ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

            // A drive that cannot be opened or does not answer is no CF card either.
            isCF = ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_IN, ref sense);
            ATAClass.CloseHandle(disk);
            foreach (Byte b in sense)
            {
                if (b != 0x00)
                {
                    isCF = false;
                }
            }
            return isCF;
        }
        /// <summary>
        /// Polls the status register in data[7] every 2 seconds while bit 7 (busy) is set, with no
        /// upper limit on the number of tries. It fails when the device stops answering, and then
        /// if bit 0 (error) or bit 5 is set.
        /// </summary>
        public static bool Get_Ata_Status(IntPtr hDevice)
        {

            Byte[] cdb = new Byte[16];
            Byte[] data = new Byte[512];
            Byte[] sense = new Byte[32];
	        // Starting at 1 makes the loop send the status command at least once.
	        Byte busy = 1;


	        cdb[0] = 0xF9;
	        cdb[1] = 0x80;
	        cdb[7] = 0xE0;
	        cdb[8] = 0xAA;
	        cdb[11] = 0x01;

            while (busy > 0)
            {
                if (!ATAClass.SCSICommand(hDevice, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_IN, ref sense))
                    return false;

                busy = (Byte)(data[7] & 0x80);
                if (busy > 0)
                    Thread.Sleep(2000);
            }

            if ((data[7] & 0x01) > 0)  // Error return
            {
                return false;
            }

            if ((data[7] & 0x20) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A CF path in slot 0 takes priority; otherwise slot 1 or 2 must be filled, so the array
        /// needs at least three slots. Each branch returns a fixed code after a one-second pause
        /// without reading status back, and CARD_LockOnErr means no slot held a drive.
        /// </summary>
        public static int SetPwdToLockDevice(ref CardInfo[] cardInfo, String PWD)
        {
            Byte[] sense = new Byte[32];
            // The copy loops count by PWD.Length and write from data[2], so a password longer than
            // 510 characters throws IndexOutOfRangeException.
            byte[] pwd = Encoding.Default.GetBytes(PWD);

            if ((cardInfo[0].physicalDrive != "") && (cardInfo[0].physicalDrive != null)) // CF Card
            {
                Byte[] cdb = new Byte[16];
                Byte[] data = new Byte[512];
                // Send ATA Command
                cdb[0] = 0xF9;
                cdb[1] = 0x81;
                cdb[7] = 0xE0;
                cdb[8] = 0xF1;
                cdb[11] = 0x01;
                // CF layout: bytes 0 and 1 stay zero and the password starts at byte 2.
                for (int i = 0; i < PWD.Length; i++)
                    data[2 + i] = pwd[i];

                IntPtr disk = ATAClass.CreateFile(cardInfo[0].physicalDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

                ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_OUT, ref sense);
                ATAClass.CloseHandle(disk);

                Thread.Sleep(1000);
                return CARD_Unlock;
            }

            if (((cardInfo[1].physicalDrive != "") && (cardInfo[1].physicalDrive != null)) ||  // SD Card
                ((cardInfo[2].physicalDrive != "") && (cardInfo[2].physicalDrive != null)))
            {
                Byte[] cdb = new Byte[16];
                Byte[] data = new Byte[512];
                string pDrive = "";

                cdb[0] = 0xF5;
                cdb[1] = 0x42;
                cdb[11] = 0x01;

                // Sends to the first non-empty slot from index 1, which covers slot 2 when slot 1
                // is empty.
                for (int i = 1; i < cardInfo.Length; i++)
                {
                    if ((cardInfo[i].physicalDrive != "") && (cardInfo[i].physicalDrive != null))
                    {
                        pDrive = cardInfo[i].physicalDrive;
                        break;
                    }
                }

                // SD layout: byte 0 is 0x05, byte 1 is the length, and the password follows.
                // "abcd" gives 05 04 61 62 63 64 followed by zeros.
                data[0] = 0x05;
                data[1] = (byte)PWD.Length;
                for (int i = 0; i < PWD.Length; i++ )
                    data[2 + i] = pwd[i];

                IntPtr disk = ATAClass.CreateFile(pDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

                ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_OUT, ref sense);
                ATAClass.CloseHandle(disk);

                Thread.Sleep(1000);
                return CARD_LockOn;
            }

            return CARD_LockOnErr;
        }

        /// <summary>
        /// Uses the same slot choice as SetPwdToLockDevice. The CF branch runs two commands on one
        /// handle, each followed by Get_Ata_Status, and returns CARD_LockOffErr if either poll
        /// fails. On success it reads the state back through GetCFCardStatus, which opens its own
        /// handle, so this one is closed first.
        /// </summary>
        public static int SetPwdToResetDevice(ref CardInfo[] cardInfo, String PWD)
        {
            Byte[] cdb = new Byte[16];
            Byte[] data = new Byte[512];
            Byte[] sense = new Byte[32];
            byte[] pwd = Encoding.Default.GetBytes(PWD);

        	if ((cardInfo[0].physicalDrive != "") && (cardInfo[0].physicalDrive != null)) // CF Card
        	{

                cdb[0] = 0xF9;
                cdb[1] = 0x81;
                cdb[7] = 0xE0;
                cdb[8] = 0xF2;
                cdb[11] = 0x01;
                for (int i = 0; i < PWD.Length; i++)
                    data[2 + i] = pwd[i];

                IntPtr disk = ATAClass.CreateFile(cardInfo[0].physicalDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

                ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_OUT, ref sense);
                Thread.Sleep(1000);
                // Stops before the second command when the first leaves the error bit set or the
                // device stops answering.
                if (!Get_Ata_Status(disk))
                {
                    ATAClass.CloseHandle(disk);
                    return CARD_LockOffErr;
                }

                //Set PWD to disable device lock
                Byte[] cdb1 = new Byte[16];

                cdb1[0] = 0xF9;
                cdb1[1] = 0x81;
                cdb1[7] = 0xE0;
                cdb1[8] = 0xF6;
                cdb1[11] = 0x01;

                // data still holds the password from the unlock step, so it is sent again with the
                // disable command.
                ATAClass.SCSICommand(disk, 16, cdb1, 512, ref data, ATAClass.SCSI_IOCTL_DATA_OUT, ref sense);
                if (Get_Ata_Status(disk) == true)
                {
                    ATAClass.CloseHandle(disk);
                    return GetCFCardStatus(ref cardInfo);
                }
                else
                {
                    ATAClass.CloseHandle(disk);
                    return CARD_LockOffErr;
                }

        	}

            if (((cardInfo[1].physicalDrive != "") && (cardInfo[1].physicalDrive != null)) ||  // SD Card
                ((cardInfo[2].physicalDrive != "") && (cardInfo[2].physicalDrive != null)))
            {
                string pDrive = "";

                cdb[0] = 0xF5;
                cdb[1] = 0x42;
                cdb[11] = 0x01;

                for (int i = 1; i < cardInfo.Length; i++)
                {
                    if ((cardInfo[i].physicalDrive != "") && (cardInfo[i].physicalDrive != null))
                    {
                        pDrive = cardInfo[i].physicalDrive;
                        break;
                    }
                }

                // data is newly zeroed here, so this sets byte 0 to exactly 0x02.
                data[0] = (byte)(data[0] | 0x02);
                // The SD payload differs from the lock branch's only in byte 0 (0x02 instead of
                // 0x05); the length and password follow in the same places.
                data[1] = (byte)PWD.Length;
                for (int i = 0; i < PWD.Length; i++)
                    data[2 + i] = pwd[i];

                IntPtr disk = ATAClass.CreateFile(pDrive, ATAClass.EFileAccess.GenericRead | ATAClass.EFileAccess.GenericWrite,
                                         ATAClass.EFileShare.Read | ATAClass.EFileShare.Write, IntPtr.Zero, ATAClass.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

                ATAClass.SCSICommand(disk, 16, cdb, 512, ref data, ATAClass.SCSI_IOCTL_DATA_OUT, ref sense);
                ATAClass.CloseHandle(disk);
                // Returns the state read back from slot 1 rather than a fixed code.
                return GetSDCardStatus(ref cardInfo);
            }

            // This is the same code the lock method returns when no slot holds a drive.
            return CARD_LockOnErr;
        }
    }
}
