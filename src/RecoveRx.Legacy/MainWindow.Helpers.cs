/*
 * Helpers for a WPF MetroWindow that drives a disk recovery engine and a card formatter through
 * unmanaged calls. The window's handle goes to TestDisk.setWindowParent, and WndProc turns the
 * custom WM_ messages that arrive into progress labels, per-extension tallies and result counts.
 * Other helpers copy the engine's linked lists of disks and partitions into DiskList and
 * PartitionList, and map drive letters to physical drives through WMI association queries.
 * FormatMain opens a raw volume, optionally zero-fills it in fixed steps while reporting progress,
 * then calls a format routine chosen by card type and size. CalculateRecoveryFiles("start") must
 * run before the "end" call, which compares against its snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media;
using System.Management;
using recoverx.Common;
namespace RecoveRx
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>    
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The HWND exists once the base call here returns, so this is where the engine is told
        /// which window to message and where WndProc is hooked in.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            TestDisk.setWindowParent(handle);
            var hwndSource = HwndSource.FromHwnd(handle);
            // Without this hook the engine's custom messages reach the default window procedure
            // and no progress or results would show.
            hwndSource.AddHook(new HwndSourceHook(this.WndProc));
        }

        /// <summary>
        /// Routes the engine's custom messages by number. It never sets handled and returns zero,
        /// so WPF still passes each message on to normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Created per message only to read localized strings for button and label texts.
            Language language=new Language();
            switch (msg)
            {
                //WM_RECOVERY_FILE_CALLBACK
                case WM_FILE_RECOVER:
                    // lParam points to an ANSI file name, which is tallied by extension in
                    // RecoveryFiles.
                    CalculateRecoveryFiles(lParam);
                    break;

                //WM_RECOVERY_PROGRESS_CALLBACK
                case WM_RECOVERY_INFO:
                    // PtrToStructure copies the engine's recovery_info out of lParam into a
                    // managed value before it is used.
                    TestDisk.recovery_info progressInfo = (TestDisk.recovery_info)Marshal.PtrToStructure(lParam, typeof(TestDisk.recovery_info));
                    
                    // A regular progress message ends the block-size phase that WM_FIND_BLOCKSIZE
                    // marked by setting this flag.
                    if (this.isFindBlockSize == true)
                    {
                        this.isFindBlockSize = false;
                    }
                    // Type 0 shows "offset/total" sectors in readingSectorLabel.
                    UpdateRecoveryInfoUI(progressInfo, 0);
                    break;
                    
                //WM_UPDATE_INFO_CALLBACK
                case WM_FIND_BLOCKSIZE:
                    TestDisk.recovery_info blockSizeInfo = (TestDisk.recovery_info)Marshal.PtrToStructure(lParam, typeof(TestDisk.recovery_info));
                    isFindBlockSize = true;
                    // Type 1 shows the localized preparing text instead of sector counts.
                    UpdateRecoveryInfoUI(blockSizeInfo, 1);
                    break;

                //WM_RECOVERY_END_CALLBACK
                case WM_FINISH:
                    // With Step2 still visible, finishing only resets the controls and takes a
                    // snapshot of the save folder's subdirectories as the baseline for a later
                    // "end" count.
                    if (Step2_Grid.Visibility == Visibility.Visible)
                    {
                        StartButton.Content = language.Rec_start;
                        estimeteTimeLabel.Content = "00:00:00";
                        readingSectorLabel.Content = "";
                        PreviousButton.Visibility = Visibility.Visible;
                        PRing.IsActive = false;
                        CalculateRecoveryFiles("start");
                    }
                    else
                    {
                        // Otherwise the result page (Step4) is shown and the new subdirectories
                        // are counted against the earlier snapshot.
                        StartButton.Content = language.Rec_start;
                        StartButton.Visibility = Visibility.Hidden;
                        estimeteTimeLabel.Content = "00:00:00";
                        readingSectorLabel.Content = "";
                        PRing.IsActive = false;
                        FormatTabItem.IsEnabled = true;
                        CardLockTabItem.IsEnabled = true;
                        TitleLabel.Content = language.Rec_result;
                        NextButton.Content = language.Rec_restart;
                        // Reads recoveryDirectoryPreArray, so a "start" call must have happened
                        // first.
                        CalculateRecoveryFiles("end");
                        RecoveryDirectoryLabel.Content = this.recoveryDirectory;
                        NextButton.Visibility = Visibility.Visible;
                        PreviousButton.Visibility = Visibility.Hidden;
                        ExitButton.Visibility = Visibility.Visible;
                        Step3_Grid.Visibility = Visibility.Hidden;
                        Step4_Grid.Visibility = Visibility.Visible;
                    }
                    break;
                // Device arrival and removal are received but produce no action.
                case WM_DEVICECHANGE:
                    {
                        break;
                    }
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// With mode "start" it records the save path's subdirectories; any other mode lists them
        /// again, keeps only those missing from that record, and counts their files into four
        /// categories shown in the result labels. For example a record of [A, B] and a current list
        /// of [A, B, C] counts only the files in C.
        /// </summary>
        void CalculateRecoveryFiles(string mode)
        {
            // Sized by the number of option groups; indexes 0 to 3 are written, so at least four
            // groups are expected.
            CalculateRecoveryResult = new int[recoveryOption.all.Length];
            if (mode == "start")
            {
                this.recoveryDirectoryPreArray = new List<string>(Directory.EnumerateDirectories(savePathTextBox.Text));
            }
            else
            {
                this.recoveryDirectoryArray = new List<string>(Directory.EnumerateDirectories(savePathTextBox.Text));
                for (int i = 0; i < recoveryDirectoryArray.Count; i++)
                {
                    for (int j=0; j<recoveryDirectoryPreArray.Count; j++)
                    {
                        if(recoveryDirectoryArray[i] == recoveryDirectoryPreArray[j])
                        {
                            // After RemoveAt the next element shifts into slot i, so i is stepped
                            // back to examine that slot again; break stops comparing the removed
                            // entry.
                            recoveryDirectoryArray.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
                for (int i = 0; i < recoveryDirectoryArray.Count; i++)
                {
                    // Directory.GetFiles without a SearchOption looks only at the top level of
                    // each new directory, not its subfolders.
                    string[] fileArray = Directory.GetFiles(recoveryDirectoryArray[i], "*.*");
                    for (int j = 0; j < fileArray.Length; j++)
                    {
                        int index = fileArray[j].LastIndexOf(".");
                        // The extension keeps its leading dot and is lowercased, so ".JPG" becomes
                        // ".jpg".
                        string filetype = fileArray[j].Substring(index, fileArray[j].Length - index).ToLower();
                        // Matching uses Contains and the first matching branch wins, so ".tiff"
                        // counts as a photo through "tif" and ".ts" as a movie; an extension
                        // matching no group, such as ".mp4", is not counted.
                        if (filetype.Contains("bmp") || filetype.Contains("crw") || filetype.Contains("dsc") || filetype.Contains("gif")||
                            filetype.Contains("jpg") || filetype.Contains("orf") || filetype.Contains("png") || filetype.Contains("raf")||
                            filetype.Contains("raw") || filetype.Contains("rw2") || filetype.Contains("tif"))
                        {
                            // Index 0 is the photo group, shown in PhotoLabel.
                            CalculateRecoveryResult[0]++;
                        }
                        else if (filetype.Contains("asf") || filetype.Contains("m2ts") || filetype.Contains("mkv") || filetype.Contains("mov") ||
                                    filetype.Contains("mpg") || filetype.Contains("riff") || filetype.Contains("swf") || filetype.Contains("tivo") ||
                                    filetype.Contains("ts") || filetype.Contains("wtv"))
                        {
                            // Index 1 is the movie group, shown in MovieLabel.
                            CalculateRecoveryResult[1]++;
                        }
                        else if (filetype.Contains("cwk") || filetype.Contains("doc") || filetype.Contains("docx") || filetype.Contains("pdf") ||
                                    filetype.Contains("psb") || filetype.Contains("psd") || filetype.Contains("txt"))
                        {
                            // Index 2 is the document group, shown in DocumentLabel.
                            CalculateRecoveryResult[2]++;
                        }
                        else if (filetype.Contains("aif") || filetype.Contains("fcp") || filetype.Contains("iso") || filetype.Contains("itu") ||
                                    filetype.Contains("mid") || filetype.Contains("mp3") || filetype.Contains("ogg") || filetype.Contains("ra") ||
                                    filetype.Contains("rm"))
                        {
                            // Index 3 is the remaining group, shown in OthersLabel.
                            CalculateRecoveryResult[3]++;
                        }                        
                    }
                }
                PhotoLabel.Content = CalculateRecoveryResult[0].ToString();
                MovieLabel.Content = CalculateRecoveryResult[1].ToString(); ;
                DocumentLabel.Content = CalculateRecoveryResult[2].ToString();
                OthersLabel.Content = CalculateRecoveryResult[3].ToString();

                // The counts are zeroed once they are on screen; the next call also allocates a
                // fresh array.
                for (int i = 0; i < recoveryOption.all.Length; i++)
                {                    
                    CalculateRecoveryResult[i] = 0;
                }
            }
        }       

        /// <summary>
        /// Copies the marshaled layout of a struct into a new byte array by way of an unmanaged
        /// buffer of Marshal.SizeOf bytes, which is freed before returning.
        /// </summary>
        private byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, true);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        /// <summary>
        /// The reverse of StructureToByteArray: the first SizeOf(obj) bytes are copied to unmanaged
        /// memory and read back as a new instance of obj's runtime type, replacing obj. bytearray
        /// must hold at least that many bytes or Marshal.Copy throws.
        /// </summary>
        private void ByteArrayToStructure(byte[] bytearray, ref object obj)
        {
            int len = Marshal.SizeOf(obj);

            IntPtr buffer = Marshal.AllocHGlobal(len);

            Marshal.Copy(bytearray, 0, buffer, len);

            obj = Marshal.PtrToStructure(buffer, obj.GetType());

            Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// Returns true only when the chosen Format_* routine returns a positive value; a failed
        /// open, a failed geometry query, a write-protected card or an unknown card type give
        /// false.
        /// </summary>
        bool FormatMain(string path, string diskLabel)
        {
            bool isEXFAT = false;
            bool isFAT32 = false;

            // A path such as "E:\" becomes the raw volume name "\\.\E:".
            string filePath = @"\\.\" + path.Substring(0, 1) + ":";
            IntPtr driveHandle = DiskBench.CreateFile(filePath, DiskBench.EFileAccess.GenericRead | DiskBench.EFileAccess.GenericWrite, DiskBench.EFileShare.Read | DiskBench.EFileShare.Write, IntPtr.Zero, DiskBench.ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

            // A failed open gives INVALID_HANDLE_VALUE (-1).
            if (driveHandle == IntPtr.Zero || driveHandle == new IntPtr(-1))
            {               
                return false;
            }

            // The geometry buffer is allocated, filled by the IOCTL and read back; it is freed on
            // both the failure and the success path.
            DiskBench.DISK_GEOMETRY pdg = new DiskBench.DISK_GEOMETRY();
            IntPtr geometryBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(pdg));
            Marshal.StructureToPtr(pdg, geometryBuffer, false);

            int bytesReturned;
            bool GeomOk = DiskBench.DeviceIoControl(driveHandle, DiskBench.IOCTL_DISK_GET_DRIVE_GEOMETRY, IntPtr.Zero, 0, geometryBuffer, Marshal.SizeOf(pdg), out bytesReturned, IntPtr.Zero);

            if (!GeomOk)
            {              
                // Both the buffer and the drive handle are released before the early return.
                Marshal.FreeHGlobal(geometryBuffer);
                DiskBench.CloseHandle(driveHandle);
                return false;
            }
            pdg = (DiskBench.DISK_GEOMETRY)Marshal.PtrToStructure(geometryBuffer, typeof(DiskBench.DISK_GEOMETRY));
            Marshal.FreeHGlobal(geometryBuffer);
            // pagesize is the number of bytes written per step and totalsize the distance between
            // step offsets: optimized writes 8 KiB at the start of every 512 KiB, complete writes
            // the whole 512 KiB. With neither option set, no writing is done and only the format
            // call runs.
            uint pagesize = 0;
            uint totalsize = 0;
            
            if (this.isOptimizedFormat)
            {
                pagesize = 8 * 1024;
                totalsize = 1024 * 1024 / 2;
            }
            else if (this.isCompleteFormat)
            {
                pagesize = 1024 * 1024 / 2;
                totalsize = 1024 * 1024 / 2;
            }

            // Size is taken from the geometry with cylinders and tracks each increased by one. For
            // 1000 cylinders, 255 tracks, 63 sectors and 512 bytes: 1001*256*63*512 =
            // 8,265,793,536 bytes, about 7882 MiB, which lies between 2088 and 32896 and selects
            // FAT32.
            ulong diskSize = (pdg.Cylinders + 1) * (pdg.TracksPerCylinder + 1) * pdg.SectorsPerTrack * pdg.BytesPerSector;
            if (diskSize / 1024 / 1024 > 32896)
            {
                // Above 32896 MiB exFAT is selected, after calling TestDisk.DetectOSsuppotExFAT.
                TestDisk.DetectOSsuppotExFAT();
                isEXFAT = true;
            }
            else if (diskSize / 1024 / 1024 > 2088)
            {
                isFAT32 = true;
            }
   
            // Checked before anything is written; a protected card closes the handle and returns
            // false.
            if (CFormatatDLL.CheckIsWriteProtect(driveHandle))
            {
                DiskBench.CloseHandle(driveHandle);
                return false;
            }

            DiskBench.LARGE_INTEGER li = new DiskBench.LARGE_INTEGER();
            li.HighPart = 0;
            byte[] buf1 = new byte[pagesize];
            // Tail sectors are written 512 bytes at a time regardless of the geometry's
            // BytesPerSector.
            uint sectorSize = 512, dwRange = 0, bytesToWrite = 0, bytesWritten = 0;
            int retVal;
            uint i;


            //시간 체크
            DateTime previousTime = new DateTime(2000, 1, 2);
            DateTime currTime = new DateTime(2000, 1, 1);
            if(this.isOptimizedFormat || this.isCompleteFormat)
            {
                // Number of full steps. With the 8,265,793,536-byte example and a 524,288-byte
                // stride, dwRange is 15765, leaving 393,216 bytes for the final step.
                dwRange = (uint)(diskSize / totalsize);

                // Control updates go through Dispatcher.Invoke so they run on the window's thread;
                // the bar's maximum matches the step indexes later passed to ReportProgress.
                base.Dispatcher.Invoke(DispatcherPriority.Background,
                        new DispatcherOperationCallback(e => { formatProgressBar.Maximum = (float)dwRange; return null; }), null);

                // The volume is locked for the raw writes and unlocked once the loop ends.
                DiskBench.DeviceIoControl(driveHandle, DiskBench.FSCTL_LOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out retVal, IntPtr.Zero);
                previousTime = DateTime.Now;
                
                // Runs dwRange + 1 times: indexes below dwRange write one chunk each, and the last
                // index writes the remainder.
                for (i = 0; i <= dwRange; i++)
                {
                    if (i < dwRange)
                    {
                        if ((i * totalsize) == 524288 && i != 1)
                        {
                            li.HighPart++;
                        }

                        // The offset is taken as a long, so steps past 4 GiB do not wrap.
                        DiskBench.SetFilePointerEx(driveHandle, (long)i * totalsize, IntPtr.Zero, 0);
                        DiskBench.WriteFile(driveHandle, buf1, pagesize, out bytesWritten, IntPtr.Zero);

                    }
                    else
                    {
                        // The last step writes the leftover bytes sector by sector. In the example
                        // 393,216 % 524,288 / 512 = 768 writes of 512 bytes follow offset 15765 *
                        // 524,288.
                        DiskBench.SetFilePointerEx(driveHandle, (long)i * totalsize, IntPtr.Zero, 0);
                        bytesToWrite = (uint)(diskSize % totalsize / pdg.BytesPerSector);

                        for (uint j = 0; j < bytesToWrite; j++)
                        {
                            DiskBench.SetFilePointerEx(driveHandle, (long)i * totalsize + j * sectorSize, IntPtr.Zero, 0);
                            DiskBench.WriteFile(driveHandle, buf1, sectorSize, out bytesWritten, IntPtr.Zero);
                        }
                    }

                    // Every 100 steps, and at the end, the time for the last stretch is divided by
                    // 100 to get seconds per step. If 100 steps took 5000 ms, that is 0.05 s, and
                    // with 14,765 steps left the label shows FormatTime(738.25) = "00:12:18".
                    if (i % 100 == 0 || i == dwRange)
                    {
                        currTime = DateTime.Now;
                        double time = (currTime - previousTime).TotalMilliseconds / 1000 / 100;
                        previousTime = currTime;
                        // Invoke waits for the delegate, so the captured i still holds the current
                        // step when the label is computed.
                        base.Dispatcher.Invoke(DispatcherPriority.Background,
                        new DispatcherOperationCallback(e =>{    
                            format_estimateTimeLabel.Content = FormatTime((double)(dwRange - i) * time);
                            return null; }), null);
                        FormatWorker.ReportProgress((int)i);
                    }
                }
                // Unlocking pairs with the FSCTL_LOCK_VOLUME call before the loop.
                DiskBench.DeviceIoControl(driveHandle, DiskBench.FSCTL_UNLOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out retVal, IntPtr.Zero);
            }
            // The raw handle is closed before the format routines run; they receive only the drive
            // letter.
            DiskBench.CloseHandle(driveHandle);

            char driveLetter = path.ToCharArray()[0];
            // formatCardType is CF_CARD, SD_CARD or MMC_CARD. Any other value falls through to
            // return false.
            if (this.formatCardType == CF_CARD) //CF select
            {            
                // CF cards use Format_CF whatever their size.
                if(CFormatatDLL.Format_CF(driveLetter, diskLabel) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (this.formatCardType == SD_CARD) //SD select
            {
                // SD cards pick exFAT above 32896 MiB, FAT32 above 2088 MiB, and Format_SD below
                // that.
                if (isEXFAT)
                {
                    if(CFormatatDLL.Format_ExtFAT(driveLetter, diskLabel) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (isFAT32)
                {
                    if(CFormatatDLL.Format_FAT32(driveLetter, diskLabel) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                    
                }
                else
                {
                    if(CFormatatDLL.Format_SD(driveLetter, diskLabel) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (this.formatCardType == MMC_CARD) //MMC select
            {
                // MMC has no exFAT branch; since isFAT32 is false when isEXFAT is set, an MMC card
                // above 32896 MiB goes to Format_MMC.
                if (isFAT32)
                {
                    if(CFormatatDLL.Format_FAT32(driveLetter, diskLabel) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                    
                }
                else
                {
                    if(CFormatatDLL.Format_MMC(driveLetter, diskLabel) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs for each recovered-file message. The extension, dot included, is tallied in
        /// RecoveryFiles and the list box is rebuilt from the whole dictionary, so three ".jpg"
        /// files show as "JPG:  3 recovered".
        /// </summary>
        void CalculateRecoveryFiles(IntPtr lParam)
        {
            string filetype = Path.GetExtension(Marshal.PtrToStringAnsi(lParam));
            if (RecoveryFiles.ContainsKey(filetype))
            {
                RecoveryFiles[filetype]++;
            }
            else
            {
                RecoveryFiles[filetype] = 1;
            }

            // Clearing first keeps one line per extension instead of appending duplicates on every
            // message.
            this.recoveredListBox.Items.Clear();

            foreach (KeyValuePair<string, int> kvp in RecoveryFiles)
            {
                ListBoxItem listBoxItem = new ListBoxItem();

                listBoxItem.Content = kvp.Key.Substring(1).ToUpper() + ":  " + kvp.Value.ToString() + " recovered";
                this.recoveredListBox.Items.Add(listBoxItem);
            }
        }

        /// <summary>
        /// Measures candidate in the label's font family, style, weight, stretch and size; the
        /// brush has no effect on the returned width and height.
        /// </summary>
        Size MeasureString(string candidate, Label label)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(label.FontFamily, label.FontStyle, label.FontWeight, label.FontStretch),
                label.FontSize,
                Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Converts seconds to "hh:mm:ss". Seconds are rounded to one decimal, taken modulo 60 and
        /// then truncated: 3725.6 gives 5 seconds, 62 % 60 = 2 minutes and 1 hour, so "01:02:05".
        /// </summary>
        string FormatTime(double seconds)
        {
            int sec = (int)(Math.Round(seconds, 1, MidpointRounding.AwayFromZero) % 60);
            int min = (int)(seconds / 60) % 60;
            int hour = (int)((seconds / (60 * 60)) % 60);

            return hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2");
        }

        /// <summary>
        /// Handles paste into the volume label box. The text as it would be after the paste is
        /// limited to 11 bytes in Encoding.Default, not 11 characters, and clipboard text with any
        /// of " \ / ? &lt; &gt; * | : is refused by marking the event handled.
        /// </summary>
        void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string s = Clipboard.GetText();
            int pasteStringLength = System.Text.Encoding.Default.GetBytes(s.ToCharArray()).Length;
            int textLength = System.Text.Encoding.Default.GetBytes(this.volumnLabelTextBox.Text.ToCharArray()).Length;
            int selectedTextLength = System.Text.Encoding.Default.GetBytes(this.volumnLabelTextBox.SelectedText.ToCharArray()).Length;

            // Selected text is subtracted because it will be replaced. With "PHOTOS" in the box,
            // nothing selected and "CARD01" pasted, 6 + 6 - 0 = 12 exceeds 11 and the paste is
            // dropped.
            if(pasteStringLength + textLength - selectedTextLength > 11)
            {
                e.Handled = true;
                return;
            }
            
            if(s.Contains("\"") || s.Contains("\\") || s.Contains("/") || s.Contains("?") || s.Contains("<") || s.Contains(">") ||
                s.Contains("*") || s.Contains("|") || s.Contains(":"))
            {
                e.Handled = true;
                return;
            }
            
            if(this.volumnLabelTextBox.SelectedText != "")//block이 지정되어 있으면
            {
                // Replacing the selection with itself swapped for s sets SelectedText to the
                // clipboard text.
                this.volumnLabelTextBox.SelectedText = this.volumnLabelTextBox.SelectedText.Replace(volumnLabelTextBox.SelectedText, s);
            }
            else
            {
                // With no selection the text goes in at the caret.
                this.volumnLabelTextBox.Text = this.volumnLabelTextBox.Text.Insert(this.volumnLabelTextBox.CaretIndex, s);
            }

            // The caret is moved to the end of the text after either kind of insert.
            this.volumnLabelTextBox.CaretIndex = this.volumnLabelTextBox.Text.Length;
        }

        /// <summary>
        /// Rebuilds USBVolumeList from removable drives that are ready and fills DiskComboBox with
        /// their letters in the same order, so a combo index is also an index into USBVolumeList.
        /// </summary>
        void GetUSBStorage()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            USBVolumeList.Clear();
            foreach (var info in drives)
            {
                // IsReady is tested before TotalSize is read, because DriveInfo.TotalSize throws
                // for a drive that is not ready.
                if ((info.DriveType == DriveType.Removable) && (info.IsReady))
                {
                    VolumeInfo vInfo = new VolumeInfo();
                    vInfo.logicalPath = info.Name;
                    vInfo.size = info.TotalSize;
                    USBVolumeList.Add(vInfo);
                }
            }
            this.DiskComboBox.Items.Clear();
            for (int i = 0; i < USBVolumeList.Count; i++)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = USBVolumeList[i].logicalPath.Substring(0,1);    
                this.DiskComboBox.Items.Add(comboBoxItem);
            }           
        }

        /// <summary>
        /// Returns the logical drive id, such as "E:", of the first volume on a partition of the
        /// physical drive DeviceID, or "" when none is found or WMI fails.
        /// </summary>
        public string FindDiskName(string DeviceID)
        {
            Language language = new Language();
            try
            {
                ManagementObjectSearcher diskToPartition = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDriveToDiskPartition");
                ManagementObjectSearcher logicalDiskToPartition = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDiskToPartition");
                ManagementObjectCollection diskPartitionLinks = diskToPartition.Get();
                ManagementObjectCollection logicalDiskLinks = logicalDiskToPartition.Get();

                foreach (ManagementObject diskLink in diskPartitionLinks)
                {
                    string disk = diskLink["Antecedent"].ToString();
                    string partition = (diskLink["Dependent"] != null) ? diskLink["Dependent"].ToString() : "null";

                    int driveIndex = disk.IndexOf("PHYSICALDRIVE");

                    // Substring(4) drops the "\\.\" prefix of DeviceID; the Antecedent path is cut
                    // from "PHYSICALDRIVE" to just before its closing quote, so both sides read
                    // like "PHYSICALDRIVE1".
                    if (DeviceID.Substring(4) == disk.Substring(driveIndex, disk.Length - driveIndex - 1))
                    {
                        foreach (ManagementObject logicalLink in logicalDiskLinks)
                        {
                            string linkedPartition = (logicalLink["Antecedent"] != null) ? logicalLink["Antecedent"].ToString() : "No Detect";

                            if (partition == linkedPartition)
                            {
                                int deviceIdIndex = logicalLink["Dependent"].ToString().IndexOf("DeviceID=");

                                if (deviceIdIndex > 0)
                                {
                                    // The Dependent path ends with DeviceID="E:"; skipping the 10
                                    // characters of DeviceID=" and dropping the closing quote
                                    // leaves "E:".
                                    string strVolumeName = logicalLink["Dependent"].ToString().Substring(deviceIdIndex + 10, logicalLink["Dependent"].ToString().Length - deviceIdIndex - 11);
                                    return strVolumeName;
                                }
                                else
                                {
                                    return "";
                                }
                            }
                            else if (linkedPartition == "No Detect")
                            {
                                // A link without an Antecedent shows a prompt to reinsert the
                                // device, and the search goes on with the next link.
                                MessageBox.Show(language.For_reinsert + DeviceID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI failure shows its message and falls back to returning "".
                MessageBox.Show(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Asks TestDisk.hd_parse_dll for its disk list and copies the disk_t of each node into
        /// DiskList by following the next pointers. The call and the walk are each retried once
        /// after a 2-second pause, and a second failure is ignored, leaving whatever was added.
        /// </summary>
        private void ScanDisk()
        {
            TestDisk testDisk = new TestDisk();
            TestDisk.disk_t disk = new TestDisk.disk_t();
            TestDisk.list_disk_t disk_list = new TestDisk.list_disk_t();
            int disk_number = 0;
            IntPtr disk_list_ptr = new IntPtr();

            // Combines the TESTDISK_O_RDONLY and TESTDISK_O_READAHEAD_32K flags for the parse
            // call.
            int testFlag = testDisk.TESTDISK_O_RDONLY | testDisk.TESTDISK_O_READAHEAD_32K;

            // Cleared first so DiskList holds only the disks from this scan.
            DiskList.Clear();

            try
            {
                disk_list_ptr = TestDisk.hd_parse_dll(disk_list_ptr, disk_number, testFlag);
                disk_list = (TestDisk.list_disk_t)Marshal.PtrToStructure(disk_list_ptr, typeof(TestDisk.list_disk_t));
            }
            catch (Exception)
            {
                Thread.Sleep(2000);
                try
                {
                    disk_list_ptr = TestDisk.hd_parse_dll(disk_list_ptr, disk_number, testFlag);
                    disk_list = (TestDisk.list_disk_t)Marshal.PtrToStructure(disk_list_ptr, typeof(TestDisk.list_disk_t));
                }
                catch
                {

                }                
            }

            try
            {
                // A first node with a zero disk pointer leaves DiskList empty.
                if (disk_list.disk != IntPtr.Zero)
                {
                    disk = (TestDisk.disk_t)Marshal.PtrToStructure(disk_list.disk, typeof(TestDisk.disk_t));
                    DiskList.Add(disk);

                    // The loop ends at the node whose next pointer is zero; each disk_t is copied
                    // into a managed value before being stored.
                    while (disk_list.next != IntPtr.Zero)
                    {
                        disk_list = (TestDisk.list_disk_t)Marshal.PtrToStructure(disk_list.next, typeof(TestDisk.list_disk_t));
                        TestDisk.disk_t nextDisk = (TestDisk.disk_t)Marshal.PtrToStructure(disk_list.disk, typeof(TestDisk.disk_t));
                        DiskList.Add(nextDisk);
                    }
                }
            }
            catch
            {
                Thread.Sleep(2000);
                try
                {
                    if (disk_list.disk != IntPtr.Zero)
                    {
                        disk = (TestDisk.disk_t)Marshal.PtrToStructure(disk_list.disk, typeof(TestDisk.disk_t));
                        DiskList.Add(disk);

                        while (disk_list.next != IntPtr.Zero)
                        {
                            disk_list = (TestDisk.list_disk_t)Marshal.PtrToStructure(disk_list.next, typeof(TestDisk.list_disk_t));
                            TestDisk.disk_t nextDisk = (TestDisk.disk_t)Marshal.PtrToStructure(disk_list.disk, typeof(TestDisk.disk_t));
                            DiskList.Add(nextDisk);
                        }
                    }
                }
                catch
                {
                }         
            }
        }

        /// <summary>
        /// autodetect_arch takes the disk by ref. The updated struct is written back into DiskList
        /// at the selected index, so DiskListView.SelectedIndex must refer to this disk. A disk
        /// without a partition list leaves PartitionList empty.
        /// </summary>
        private void ScanPartition(TestDisk.disk_t disk)
        {
            // Cleared first so PartitionList holds only the partitions of this disk.
            PartitionList.Clear();
            IntPtr list_part = TestDisk.autodetect_arch(ref disk);

            this.DiskList[DiskListView.SelectedIndex] = disk;
            if (list_part == IntPtr.Zero)
                return;

            // The first node is read outside the loop and the rest are reached through next until
            // it is zero, keeping the engine's partition order.
            TestDisk.list_part_t listPartTemp = (TestDisk.list_part_t)Marshal.PtrToStructure(list_part, typeof(TestDisk.list_part_t));

            TestDisk.partition_t partitionTemp = (TestDisk.partition_t)Marshal.PtrToStructure(listPartTemp.part, typeof(TestDisk.partition_t));
            PartitionList.Add(partitionTemp);
            
            while (listPartTemp.next != IntPtr.Zero)
            {
                listPartTemp = (TestDisk.list_part_t)Marshal.PtrToStructure(listPartTemp.next, typeof(TestDisk.list_part_t));
                TestDisk.partition_t partitionTemp2 = (TestDisk.partition_t)Marshal.PtrToStructure(listPartTemp.part, typeof(TestDisk.partition_t));
                PartitionList.Add(partitionTemp2);
            }
        }

        /// <summary>
        /// Collects the distinct physical drives behind the ready volumes, each with DriveInfo's
        /// drive type, then adds a DiskListItem for each entry of DiskList with its model, size in
        /// GB and an icon: hard disk for a drive whose type is Fixed, USB otherwise.
        /// </summary>
        private void AddDiskToDiskListView()
        {
            bool isNew = true;
            this.WMIDiskList = new List<TestDisk.device_type>();
            
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (var info in drives)
            {
                if(info.IsReady && info.TotalSize > 0)
                {
                    // WMI expects "E:", so the trailing backslash of "E:\" is removed.
                    string physicalName = GetPhysicalDrive(info.Name.Replace(@"\", ""));
                    if (physicalName != "" && physicalName != null)
                    {
                        foreach (var device in this.WMIDiskList)
                        {
                            if (device.DeviceID == physicalName)
                            {                                    
                                // A physical drive with several volumes is added only once. isNew
                                // is reset after each volume.
                                isNew = false;
                            }
                        }
                        if (isNew)
                        {
                            // MediaType stores the DriveType name, such as "Fixed" or "Removable",
                            // which the icon choice tests later.
                            this.WMIDiskList.Add(new TestDisk.device_type() { DeviceID = physicalName, MediaType = info.DriveType.ToString() });
                        }
                        isNew = true;                            
                    }
                }                   
            }

            // The items are built on the window's thread; Invoke blocks until they are added.
            base.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
                for (int i = 0; i < DiskList.Count; i++)
                {
                    DiskListItem diskListItem = new DiskListItem();

                    diskListItem.PreviewMouseLeftButtonUp += DiskListItem_PreviewMouseLeftButtonUp;
                    diskListItem.nameLabel.Content = DiskList[i].model;
                    // Bytes are divided by 1024 three times and shown with two decimals, so
                    // 16,008,609,792 bytes show as "14.91GB".
                    diskListItem.diskSizeLabel.Content = (DiskList[i].disk_real_size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";

                    // Every path that sets UriSource calls EndInit once. If WMIDiskList is empty
                    // the inner loop does not run and the item gets no icon.
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();

                    for (int j = 0; j < this.WMIDiskList.Count; j++)
                    {
                        // Device names are compared in upper case so case differences do not
                        // prevent a match.
                        if (DiskList[i].device.ToUpper() == this.WMIDiskList[j].DeviceID.ToUpper())
                        {
                            if (this.WMIDiskList[j].MediaType.Contains("Fix"))
                            {
                                src.UriSource = new Uri("RecoverX-hd_X2-2.png", UriKind.Relative);
                                src.EndInit();
                                diskListItem.typeImage.Stretch = Stretch.Fill;
                                diskListItem.typeImage.Source = src;
                                break;
                            }
                            else
                            {
                                src.UriSource = new Uri("RecoverX-usb_X2.png", UriKind.Relative);
                                src.EndInit();
                                diskListItem.typeImage.Stretch = Stretch.Fill;
                                diskListItem.typeImage.Source = src;
                                break;
                            }
                        }
                        else
                        {
                            // Reaching the last WMI entry without a match gives the USB icon.
                            if (j == this.WMIDiskList.Count - 1)
                            {
                                src.UriSource = new Uri("RecoverX-usb_X2.png", UriKind.Relative);
                                src.EndInit();
                                diskListItem.typeImage.Stretch = Stretch.Fill;
                                diskListItem.typeImage.Source = src;
                            }
                        }
                    }
                    DiskListView.Items.Add(diskListItem);
                }
                return null;
            }), null);
            // Safe to clear here since the synchronous Invoke has already used the list.
            this.WMIDiskList.Clear();
        }

        /// <summary>
        /// Returns false when the save folder is on the same physical drive as currentDisk, judged
        /// from the first two characters of the save path, so "D:\Recovered" is looked up as "D:".
        /// </summary>
        private bool CheckSavePath()
        {
            string physicalDrive = MainWindow.GetPhysicalDrive(savePathTextBox.Text.Substring(0, 2));
            if (physicalDrive.ToUpper() == this.currentDisk.device.ToUpper())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two WMI association hops, from a logical disk to its partitions and from each partition
        /// to its disk drive. For "E:" it returns a DeviceID like "\\.\PHYSICALDRIVE1", the last
        /// one found, or "" if no association exists.
        /// </summary>
        public static string GetPhysicalDrive(string driveLetter)
        {
            string physicalDrive = string.Empty;

            // Values are escaped because they sit inside single-quoted WQL literals and partition
            // or drive ids may hold backslashes.
            string condition = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='"
            + EscapeWqlString(driveLetter) + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(condition);
            ManagementObjectCollection partitions = searcher.Get();

            foreach (ManagementObject part in partitions)
            {
                condition = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='"
                + EscapeWqlString(Convert.ToString(part["DeviceID"])) + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";

                searcher = new ManagementObjectSearcher(condition);
                ManagementObjectCollection physicalDisk = searcher.Get();

                foreach (ManagementObject physDisk in physicalDisk)
                {
                    physicalDrive = physDisk["DeviceID"].ToString();
                }
            }
            return physicalDrive;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the reverse order would double the
        /// backslash just added in front of each quote. "a'b" becomes "a\'b", and null becomes "".
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private string GetVolumnName(int diskIndex, int partitionIndex)
        {
            ManagementObjectSearcher logicalDiskToPartition = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDiskToPartition");
            ManagementObjectCollection logicalDiskLinks = logicalDiskToPartition.Get();

            foreach (ManagementObject logicalLink in logicalDiskLinks)
            {
                string partition = logicalLink["Antecedent"].ToString();

                // Picks the link whose Antecedent text contains both "Disk #n" and "Partition #m"
                // for the given indexes.
                if (partition.Contains("Disk #"+diskIndex.ToString()) && partition.Contains("Partition #"+partitionIndex.ToString()))
                {
                    string dependent = logicalLink["Dependent"].ToString();

                        // The Dependent path ends with "E:" followed by a quote, so the two
                        // characters before the last one are the drive letter and colon.
                        string driveLetter = dependent.Substring(dependent.Length - 3, 2);

                        DriveInfo di = new DriveInfo(driveLetter);
                        try
                        {
                            // VolumeLabel throws when the volume cannot be read; that case returns
                            // "".
                            string volumeLabel = di.VolumeLabel;
                            return volumeLabel;
                        }
                        catch //볼륨이 없을때
                        {
                            return "";
                        }
                }
            }
            return "";
        }

        /// <summary>
        /// Shows the engine's estimated and elapsed seconds as "hh:mm:ss" and its progress as a
        /// fraction of total_sectors. At 250,000 of 1,000,000 sectors the bar sits at a quarter of
        /// its Maximum and the label reads "25%", truncated toward zero.
        /// </summary>
        private void UpdateRecoveryInfoUI(TestDisk.recovery_info recoveryInfo, int type)
        {
            Language language = new Language();
            estimeteTimeLabel.Content = FormatTime(recoveryInfo.estimated_time);
            elapsedTimeLabel.Content = FormatTime(recoveryInfo.elapsed_time);
            if (type == 0)
            {
                readingSectorLabel.Content = recoveryInfo.sector_offset.ToString() + "/" + recoveryInfo.total_sectors.ToString();
            }
            else if (type == 1)
            {
                readingSectorLabel.Content = language.Rec_prepare;
            }
            double value = (double)recoveryInfo.sector_offset / (double)recoveryInfo.total_sectors;
            convertProgressBar.Value = value * convertProgressBar.Maximum;
            percentageLabel.Content = (int)(value * 100) + "%";

            // Once elapsed_time passes 3 * 60 * 60 = 10,800 seconds, RecoveryStop is called.
            if (recoveryInfo.elapsed_time > (3 * 60 * 60)) //3시간지나면 종료            
            {
                RecoveryStop();
            }
        }
        /// <summary>
        /// Turns every format control and the other two tabs on or off together; the time estimate
        /// label is shown only while the controls are disabled during a format.
        /// </summary>
        private void FormatUISetting(bool isEnable)
        {
            DiskComboBox.IsEnabled = isEnable;
            SDRadioButton.IsEnabled = isEnable;
            CFRadioButton.IsEnabled = isEnable;
            MMCRadioButton.IsEnabled = isEnable;
            volumnLabelTextBox.IsEnabled = isEnable;
            ComRadioButton.IsEnabled = isEnable;
            OptRadioButton.IsEnabled = isEnable;
            formatButton.IsEnabled = isEnable;
            RecoverTabItem.IsEnabled = isEnable;
            CardLockTabItem.IsEnabled = isEnable;

            if (isEnable == false)
            {
                this.format_estimateTimeLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.format_estimateTimeLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Flattens the checkbox groups of recoveryOption.all into option, group by group in order,
        /// 1 for checked and 0 for unchecked. With groups of 11 and 10 boxes the first fills
        /// indexes 0 to 10 and the second 11 to 20, so option must hold at least the total number
        /// of boxes.
        /// </summary>
        private void SetOption(ref byte[] option)
        {
            int count = 0;
            for(int i = 0; i < recoveryOption.all.Length; i++)
            {
                for(int j = 0; j < recoveryOption.all[i].Length; j++)
                {
                    if(this.recoveryOption.all[i][j].IsChecked)
                    {
                        option[count] = 1;
                    }
                    else
                    {
                        option[count] = 0;
                    }

                    count++;
                }

            }
        }
    }

}    
