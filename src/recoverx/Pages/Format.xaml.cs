/*
 * Lists removable and external volumes, lets the user pick one and a card type, then wipes and
 * reformats it on a background worker. GetUSBStorage runs on GetUSBWorker and builds USBVolumeList
 * from DriveInfo and WMI Win32_DiskDrive data; its completion handler fills DiskComboBox in the
 * same order. Choosing a volume builds the DiskListItem entries. BtnFormat_Click stores the user's
 * choices in fields and then starts FormatWorker, whose FormatMain may repartition with diskpart,
 * writes zeros to the raw volume, and hands off to FormatDll or format.com. Fields written on the
 * UI thread before RunWorkerAsync (isMultiDisk, isOptimizedFormat, formatCardType,
 * FormatFileSystem, FormatDiskLabel, DiskSizeinGB) are read by the worker, so they must be set
 * before the worker starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using recoverx.Common;
using static recoverx.Common.TestDisk;
using recoverx.Resources;
using static recoverx.Common.DiskBench;

namespace recoverx.Pages
{
    /// <summary>
    /// Interaction logic for Format.xaml
    /// </summary>
    public partial class Format : UserControl
    {
        /// <summary>
        /// Volumes offered for formatting, in the same order as DiskComboBox items, so
        /// DiskComboBox.SelectedIndex indexes straight into this list.
        /// </summary>
        private List<VolumeInfo> USBVolumeList;
        /// <summary>
        /// Drives whose WMI MediaType contains "external". Only logicalPath is set, in the "E:"
        /// form that FindDiskName returns. GetUSBStorage uses this list to decide which Fixed
        /// drives it may offer.
        /// </summary>
        private List<VolumeInfo> USBVolumeCheckList;

        /// <summary>
        /// Lists shared with MainWindow and refreshed from it in updateLayout. DiskList gives the
        /// real disk size by physical drive path.
        /// </summary>
        private List<disk_t> DiskList;
        /// <summary>
        /// Drive names in the DriveInfo.Name form such as "E:\". WMIDiskSizeList holds the matching
        /// size at the same index.
        /// </summary>
        private List<string> WMIDiskNameList;
        private List<long> WMIDiskSizeList;

        /// <summary>
        /// Runs FormatMain off the UI thread. Progress reports and the completion handler run back
        /// on the UI thread.
        /// </summary>
        private BackgroundWorker FormatWorker;
        /// <summary>
        /// Runs GetUSBStorage. Its completion handler fills DiskComboBox and re-enables it.
        /// </summary>
        private BackgroundWorker GetUSBWorker;

        public event EventHandler OnHomeClick;

        //Format
        private DispatcherTimer jdgFormatTimer = new DispatcherTimer();
        /// <summary>
        /// Ticks once a second while a StoreJet optimized format runs, and reports
        /// StoreJetTimerCount * 10 as progress against a bar maximum of 100.
        /// </summary>
        private DispatcherTimer StoreJetFormatTimer = new DispatcherTimer();
        /// <summary>
        /// True when the combo text holds more than one drive letter, such as "E,F". FormatMain
        /// then repartitions the whole physical disk with diskpart before the wipe.
        /// </summary>
        private bool isMultiDisk;
        /// <summary>
        /// Set from ComRadioButton. It selects 512 MiB writes over the whole disk when
        /// isOptimizedFormat is false.
        /// </summary>
        private bool isCompleteFormat;
        /// <summary>
        /// Set from OptRadioButton. It selects 8 KiB writes at 128 spaced offsets and the
        /// timer-driven progress for StoreJet.
        /// </summary>
        private bool isOptimizedFormat;
        /// <summary>
        /// Card type picked by clicking a list item. It is reset to NonSelect on every drive
        /// selection, and NonSelect makes BtnFormat_Click choose the StoreJet path.
        /// </summary>
        private Type nowType;
        /// <summary>
        /// One of the global_var card constants. It chooses the branches in FormatMain.
        /// </summary>
        private int formatCardType;
        /// <summary>
        /// Label passed to format.com by FormatCMD. FormatDll calls get the label as a parameter
        /// instead.
        /// </summary>
        private string FormatDiskLabel;
        private int jdgTimerCount;
        private int StoreJetTimerCount = 0;
        /// <summary>
        /// Whole GiB from integer division of the real disk size. For example, 2,000,398,934,016
        /// bytes gives 1863. It is compared against 2000 for GPT conversion and against 4000 for
        /// the exFAT allocation unit.
        /// </summary>
        private ulong DiskSizeinGB;
        /// <summary>
        /// Text sent with the card-type tracker events, either "CompleteFormat" or
        /// "OptimizedFormat".
        /// </summary>
        private String mFormatMode = "";
        /// <summary>
        /// For StoreJet this holds the user's NTFS or exFAT choice from ComboBoxFormatType. For
        /// cards it is cleared before the format starts, then set in FormatMain from the measured
        /// disk size.
        /// </summary>
        private string FormatFileSystem;
        private enum Type { NonSelect, SD, CF, CFE }
        /// <summary>
        /// Win32_DiskDrive instances from the last scan, enumerated again when a drive is selected
        /// to find its model.
        /// </summary>
        private ManagementObjectCollection allDiskDrives;

        /// <summary>
        /// Last constructed page. The constructor also stores itself here, so getInstance creates a
        /// page only when none has been constructed yet.
        /// </summary>
        public static Format FormatObj;
        public static Format getInstance()
        {
            if (FormatObj == null)
                FormatObj = new Format();
            return FormatObj;
        }

        /// <summary>
        /// Maps a Win32_DiskDrive DeviceID such as \\.\PHYSICALDRIVE1 to the drive letter of a
        /// partition on that disk, such as "E:". It first finds the partitions linked to the disk,
        /// then finds a logical disk linked to one of those partitions. It returns the first match
        /// in WMI enumeration order, or "" when nothing matches.
        /// </summary>
        public static string FindDiskName(string DeviceID)
        {
            try
            {
                // Disk-to-partition links: Antecedent is the disk's WMI path and Dependent is the
                // partition's.
                ManagementObjectSearcher diskToPartition = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_DiskDriveToDiskPartition");

                // Partition-to-logical-disk links: Antecedent is the partition's WMI path and
                // Dependent is the logical disk's, which carries DeviceID="E:".
                ManagementObjectSearcher logicalDiskToPartition = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_LogicalDiskToPartition");

                ManagementObjectCollection diskPartitionLinks = diskToPartition.Get();
                ManagementObjectCollection logicalDiskLinks = logicalDiskToPartition.Get();

                // A disk with several partitions appears once per partition. A partition with no
                // drive letter finds no logical link, so the outer loop moves on to the disk's
                // next partition.
                foreach (ManagementObject item in diskPartitionLinks)
                {
                    string disk = item["Antecedent"].ToString();
                    string partition = item["Dependent"] == null ? "null" : item["Dependent"].ToString();
                    var driveIndex = disk.IndexOf("PHYSICALDRIVE");
                    // Substring(4) drops the leading \\.\ from DeviceID. The right side runs from
                    // PHYSICALDRIVE up to, but not including, the closing quote of the WMI path,
                    // so PHYSICALDRIVE1 is compared with PHYSICALDRIVE1.
                    if (DeviceID.Substring(4) == disk.Substring(driveIndex, disk.Length - driveIndex - 1))
                    {
                        //Search
                        foreach (ManagementObject queryObj in logicalDiskLinks)
                        {
                            var linkedPartition = queryObj["Antecedent"] == null ? "No Detect" : queryObj["Antecedent"].ToString();
                            //Find Out & Return
                            if (partition == linkedPartition)
                            {
                                var deviceIdIndex = queryObj["Dependent"].ToString().IndexOf("DeviceID=");
                                if (deviceIdIndex > 0)
                                {
                                    // Skips the ten characters of DeviceID=" and drops the closing
                                    // quote. For example, ...DeviceID="E:" gives "E:".
                                    return queryObj["Dependent"].ToString().Substring(deviceIdIndex + 10, queryObj["Dependent"].ToString().Length - deviceIdIndex - 11);
                                }
                                else
                                    return "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI error is shown to the user, and the method then falls through to return
                // "".
                MessageBox.Show(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Takes MainWindow's current lists by reference and wires both workers and the StoreJet
        /// progress timer. It runs before the page is loaded, so the scan itself starts in
        /// UserControl_Loaded.
        /// </summary>
        public Format()
        {
            InitializeComponent();
            USBVolumeCheckList = new List<VolumeInfo>();
            USBVolumeList = new List<VolumeInfo>();

            WMIDiskNameList = MainWindow.WMIDiskNameList;
            WMIDiskSizeList = MainWindow.WMIDiskSizeList;
            DiskList = MainWindow.DiskList;

            FormatWorker = new BackgroundWorker();
            FormatWorker.DoWork += new DoWorkEventHandler(FormatWorker_DoWork);

            GetUSBWorker = new BackgroundWorker();
            GetUSBWorker.DoWork += new DoWorkEventHandler(GetUSBWorker_DoWork);
            GetUSBWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetUSBWorker_RunWorkerCompleted);

            FormatWorker.WorkerReportsProgress = true;
            FormatWorker.ProgressChanged += new ProgressChangedEventHandler(FormatWorker_ProgressChanged);
            FormatWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FormatWorker_RunWorkerCompleted);

            jdgFormatTimer.Tick += new EventHandler(jdgFormatTimer_Tick);
            jdgFormatTimer.Interval = new TimeSpan(0, 0, 1);
            jdgTimerCount = 1000;

            StoreJetFormatTimer.Tick += new EventHandler(StoreJetFormatTimer_Tick);
            StoreJetFormatTimer.Interval = new TimeSpan(0, 0, 1);
            StoreJetTimerCount = 0;

            FormatObj = this;
        }
        /// <summary>
        /// Hides every format control until a drive is chosen and starts a scan unless one is
        /// already running. The combo stays disabled until the scan's completion handler refills
        /// it. updateLayout also calls this with null arguments.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DiskComboBox.IsEnabled = false;
            LabelGrid.Visibility = System.Windows.Visibility.Hidden;
            FileSystemGrid.Visibility = System.Windows.Visibility.Hidden;
            SelectFormatGrid.Visibility = System.Windows.Visibility.Hidden;
            GridFormatProgress.Visibility = System.Windows.Visibility.Hidden;
            BtnFormat.Visibility = System.Windows.Visibility.Hidden;



            // Clears the card items left from an earlier selection, so no stale card type can be
            // clicked.
            DiskItem.Items.Clear();

            if (!GetUSBWorker.IsBusy)
            {
                GetUSBWorker.RunWorkerAsync();
            }
            // Clearing the selection raises DiskComboBox_SelectionChanged with index -1, which
            // that handler ignores.
            DiskComboBox.SelectedIndex = -1;

        }

        /// <summary>
        /// Marshals to the UI thread, picks up MainWindow's refreshed lists, and rescans. When the
        /// worker is idle, the scan runs synchronously here first. UserControl_Loaded then starts
        /// the worker, whose completion refills the combo.
        /// </summary>
        public void updateLayout()
        {
            this.Dispatcher.Invoke(() =>
               {
                   WMIDiskNameList = MainWindow.WMIDiskNameList;
                   WMIDiskSizeList = MainWindow.WMIDiskSizeList;
                   DiskList = MainWindow.DiskList;
                   if (!GetUSBWorker.IsBusy)
                   {
                       GetUSBStorage();
                   }
                   UserControl_Loaded(null, null);

               });
        }

        /// <summary>
        /// Runs on a thread-pool thread. Only USBVolumeList and the related lists are touched, and
        /// the UI is updated in the completion handler.
        /// </summary>
        private void GetUSBWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GetUSBStorage();
        }

        /// <summary>
        /// Runs on the UI thread after GetUSBWorker. It builds one combo item per USBVolumeList
        /// entry and keeps the index order that other handlers rely on.
        /// </summary>
        private void GetUSBWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DiskComboBox.Items.Clear();

            for (int i = 0; i < USBVolumeList.Count; i++)
            {
                var com = new ComboBoxItem();
                // Starts with the volume's drive letter alone, such as "E".
                com.Content = USBVolumeList[i].logicalPath.Substring(0, 1);
                var physicalPath = Utils.GetPhysicalDrive(com.Content.ToString() + ":");
                var driveList = System.IO.DriveInfo.GetDrives();
                // Appends every other drive letter on the same physical drive. For example, E and
                // F on one disk show as "E,F". BtnFormat_Click reads that comma as a
                // multi-partition disk.
                foreach (var d in driveList)
                {
                    var name = Utils.GetPhysicalDrive(d.Name.Replace("\\", ""));

                    // Skips drives with no physical path and the volume's own letter, so no letter
                    // is listed twice.
                    if (name != null && name != "" && (name == physicalPath) && d.Name.Substring(0, 1) != com.Content.ToString())
                    {
                        com.Content = com.Content?.ToString() + "," + d.Name.Substring(0, 1);
                    }
                }
                DiskComboBox.Items.Add(com);
            }


            DiskComboBox.IsEnabled = true;
        }


        /// <summary>
        /// Rebuilds USBVolumeList in two passes. The WMI pass sorts physical disks by their model
        /// and media type. The DriveInfo pass then keeps only volumes that fit one of three cases.
        /// </summary>
        private void GetUSBStorage()
        {
            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

            // Both lists are cleared first, so repeated scans do not add duplicates.
            USBVolumeList.Clear();
            USBVolumeCheckList.Clear();

            List<string> jetName = new List<string>();
            List<string> esdName = new List<string>();


            ManagementClass mgmtClass = new ManagementClass("Win32_DiskDrive");
            allDiskDrives = mgmtClass.GetInstances();
            // A model containing "esd" is handled first and skipped with continue. So such a disk
            // is excluded even if its media type is external.
            foreach (ManagementObject mobj in allDiskDrives)
            {
                VolumeInfo tmpUsbInfo = new VolumeInfo();
                Console.WriteLine(mobj["Model"].ToString());
                if (mobj["Model"].ToString().ToLower().Contains("esd"))
                {
                    var esdDisk = FindDiskName(mobj["DeviceID"].ToString());
                    // FindDiskName gives "E:" and the backslash makes "E:\", the DriveInfo.Name
                    // form tested below. A disk with no lettered partition gives "\", which
                    // matches no drive.
                    esdName.Add(esdDisk + @"\");
                    continue;
                }
                //For external ,removeable or SD card.
                if (Convert.ToString(mobj["MediaType"]).ToLower().Contains("external"))
                {
                    tmpUsbInfo.logicalPath = FindDiskName(mobj["DeviceID"].ToString());
                    USBVolumeCheckList.Add(tmpUsbInfo);
                }
                else if (mobj["Model"].ToString().ToLower().Contains("jetflash") || mobj["Model"].ToString().ToLower().Contains("jetdrive") || mobj["Model"].ToString().ToLower().Contains("smi"))
                {
                    var jetDisk = FindDiskName(mobj["DeviceID"].ToString());
                    jetName.Add(jetDisk + @"\");
                }

            }
            foreach (DriveInfo d in drives)
            {
                //Filter the system partition and JetFlash
                if (!jetName.Contains(d.Name) && !esdName.Contains(d.Name))
                {
                    //Removable && external
                    if ((d.DriveType == DriveType.Removable) && d.IsReady)
                    {
                        VolumeInfo tmpInfo = new VolumeInfo();
                        tmpInfo.logicalPath = d.Name;
                        tmpInfo.DiskName = d.VolumeLabel;
                        tmpInfo.size = d.TotalSize;

                        // DriveFormat can throw. The Add comes after it inside the try, so a
                        // volume whose format cannot be read is not added.
                        try
                        {
                            if (d.DriveFormat != null)
                            {
                                tmpInfo.VolumeDriveFormat = d.DriveFormat;
                            }
                            USBVolumeList.Add(tmpInfo);
                        }
                        catch
                        {
                            tmpInfo.VolumeDriveFormat = "";
                        }

                    }
                    //Removable && SD
                    else if ((d.DriveType == DriveType.Removable) && WMIDiskNameList != null)
                    {
                        for (int i = 0; i < WMIDiskNameList.Count; i++)
                        {
                            if (WMIDiskNameList[i] == d.Name)
                            {
                                VolumeInfo tmpInfo = new VolumeInfo();
                                tmpInfo.logicalPath = d.Name;
                                try
                                {
                                    // VolumeLabel is read inside a try here because this drive is
                                    // not ready. On failure DiskName stays null.
                                    tmpInfo.DiskName = d.VolumeLabel;
                                }
                                catch { }

                                tmpInfo.size = WMIDiskSizeList[i];
                                try
                                {
                                    if (d.DriveFormat != null)
                                    {
                                        tmpInfo.VolumeDriveFormat = d.DriveFormat;
                                    }
                                    USBVolumeList.Add(tmpInfo);
                                }
                                catch
                                {
                                    tmpInfo.VolumeDriveFormat = "";
                                }


                            }
                        }
                    }
                    //fixed &external 
                    else if ((d.DriveType == DriveType.Fixed) && WMIDiskNameList != null)
                    {
                        for (int i = 0; i < WMIDiskNameList.Count; i++)
                        {
                            if (WMIDiskNameList[i] == d.Name)
                            {
                                // match the external media type disks against the drives
                                for (int j = 0; j < USBVolumeCheckList.Count; j++)
                                {
                                    // Check-list paths are "E:" without the backslash, so one is
                                    // added before comparing with the "E:\" form.
                                    if (WMIDiskNameList[i] == (USBVolumeCheckList[j].logicalPath + @"\"))
                                    {

                                        VolumeInfo tmpInfo = new VolumeInfo();


                                        tmpInfo.logicalPath = d.Name;
                                        tmpInfo.DiskName = d.VolumeLabel;
                                        // TotalSize is read only when the drive is ready, and 0 is
                                        // stored otherwise.
                                        if (d.IsReady)
                                        {
                                            tmpInfo.size = d.TotalSize;
                                        }
                                        else
                                        {
                                            tmpInfo.size = 0;
                                        }

                                        // Only this case records the drive type. In the other two
                                        // the field keeps its default value.
                                        tmpInfo.VolumeDriveType = d.DriveType;

                                        try
                                        {
                                            if (d.DriveFormat != null)
                                            {
                                                tmpInfo.VolumeDriveFormat = d.DriveFormat;
                                            }
                                            USBVolumeList.Add(tmpInfo);
                                        }
                                        catch
                                        {
                                            tmpInfo.VolumeDriveFormat = "";
                                        }

                                    }

                                }

                            }
                        }
                    }
                    else if (WMIDiskNameList == null)
                    {
                        // Reached only when WMIDiskNameList is null and the drive is not a ready
                        // removable one, so it fires once per such drive.
                        MessageBox.Show("It's null");
                    }
                }
            }
        }

        /// <summary>
        /// Value type, so each list entry is a copy made when Add is called.
        /// </summary>
        private struct VolumeInfo
        {
            public string DiskName;
            public string logicalPath;
            public long size;
            public DriveType VolumeDriveType;
            public string VolumeDriveFormat;
        };

        /// <summary>
        /// Runs again whenever the combo is cleared. The index check then stops it. On a real
        /// selection it resets the format options, finds the selected disk's model, and builds
        /// either one StoreJet item or three card items.
        /// </summary>
        private void DiskComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DiskComboBox.SelectedIndex >= 0)
            {
                // Each selection starts in optimized mode with the first file system entry, which
                // is NTFS.
                OptRadioButton.IsChecked = true;
                ComboBoxFormatType.SelectedIndex = 0;
                // Index 0 may already be selected, which raises no change event.
                ComboBoxFormatType_SelectionChanged(ComboBoxFormatType, null);
                LabelGrid.Visibility = System.Windows.Visibility.Visible;
                FileSystemGrid.Visibility = System.Windows.Visibility.Visible;
                SelectFormatGrid.Visibility = System.Windows.Visibility.Visible;
                BtnFormat.Visibility = System.Windows.Visibility.Visible;

                // Forgets the card type chosen for the previous drive. Until an item is clicked,
                // BtnFormat_Click treats the drive as StoreJet.
                nowType = Type.NonSelect;
                DiskItem.Items.Clear();
                var selectedDeviceId = DiskComboBox.SelectedValue.ToString();
                //FindDiskName
                bool isFind = false;
                // Compares each disk's lettered partition with the last character of the selected
                // value's text. With "E,F" that character is F, so the disk holding F is found.
                foreach (ManagementObject mobj in allDiskDrives)
                {
                    var diskName = FindDiskName(mobj["DeviceID"].ToString());
                    if (diskName.Length > 0 && diskName.Substring(0, 1).Equals(selectedDeviceId.Substring(selectedDeviceId.Length - 1)))
                    {
                        Console.WriteLine(mobj["Model"].ToString());
                        // The model of any matching disk is kept for the tracker event sent when
                        // formatting starts, whether or not the disk is a StoreJet.
                        GlobalValues.modelname = mobj["Model"].ToString();
                        // A matching disk whose model lacks "StoreJet" ends the search with isFind
                        // still false, which leads to the three card items.
                        if (!(mobj["Model"].ToString().Contains("StoreJet")))
                        {
                            break;
                        }
                        Console.WriteLine("Debug " + mobj["Caption"].ToString());
                        isFind = true;
                        break;
                    }
                }
                // Builds up to three items: SD, CF and CF Express, in that order. Their positions
                // 0, 1 and 2 are what Item_PreviewMouseLeftButtonUp maps back to a card type.
                for (int i = 0; i < 3; i++)
                {
                    var item = new DiskListItem();
                    item.canvus.Visibility = System.Windows.Visibility.Hidden;
                    item.formatLabel.Visibility = System.Windows.Visibility.Visible;

                    item.nameLabel.Content = USBVolumeList[DiskComboBox.SelectedIndex].DiskName;
                    string diskSizeString = "";

                    DiskSizeinGB = 0;
                    // Finds the DiskList entry on the same physical drive as the selected volume,
                    // so the shown size is the real disk size, not the volume size.
                    for (int j = 0; j < DiskList.Count; j++)
                    {
                        if (Utils.GetPhysicalDrive(USBVolumeList[DiskComboBox.SelectedIndex].logicalPath.Substring(0, 1) + ":").ToUpper() == DiskList[j].device.ToUpper())
                        {

                            // For example, 31,914,983,424 bytes shows as "29.72 GB" and stores 29
                            // in DiskSizeinGB.
                            diskSizeString = ((DiskList[j].disk_real_size / 1024.0 / 1024.0 / 1024.0).ToString("F2")) + " GB";
                            DiskSizeinGB = DiskList[j].disk_real_size / 1024 / 1024 / 1024;
                        }
                    }

                    item.diskSizeLabel.Content = diskSizeString;
                    item.formatLabel.Content = USBVolumeList[DiskComboBox.SelectedIndex].VolumeDriveFormat;
                    item.PreviewMouseLeftButtonUp += Item_PreviewMouseLeftButtonUp;
                    // A StoreJet disk gets a single HDD item and is ready to format at once. The
                    // loop stops after the first pass.
                    if (isFind)
                    {
                        item.ItemImageHDD.Visibility = Visibility.Visible;
                        DiskItem.Items.Add(item);
                        FileSystemGrid.Visibility = Visibility.Visible;
                        BtnFormat.IsEnabled = true;
                        break;
                    }
                    else
                    {
                        // The SD item hides the file system picker and disables BtnFormat. A click
                        // on a card item enables it again.
                        if (i == 0)
                        {
                            item.TypeLabel.Content = "SD : ";
                            item.ItemImageSD.Visibility = System.Windows.Visibility.Visible;
                            DiskItem.Items.Add(item);
                            FileSystemGrid.Visibility = Visibility.Hidden;
                            BtnFormat.IsEnabled = false;
                        }
                        else if (i == 1)
                        {
                            item.TypeLabel.Content = "CF : ";
                            item.ItemImageCF.Visibility = System.Windows.Visibility.Visible;
                            DiskItem.Items.Add(item);
                        }
                        else if (i == 2)
                        {
                            item.TypeLabel.Content = "CF Express : ";
                            item.ItemImageCFE.Visibility = System.Windows.Visibility.Visible;
                            DiskItem.Items.Add(item);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Turns a click on a card item into nowType and highlights that item. Clicks are ignored
        /// when there is only the single StoreJet item, or while a format runs.
        /// </summary>
        private void Item_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DiskItem.Items.Count == 1 || global_var.isFormating) return;
            // Indexes 0, 1 and 2 follow the SD, CF and CF Express build order. Any other index
            // leaves nowType as it was.
            int idx = DiskItem.SelectedIndex;
            if (idx == 0) nowType = Type.SD;
            else if (idx == 1) nowType = Type.CF;
            else if (idx == 2) nowType = Type.CFE;


            try
            {
                var blueColor = (Color)ColorConverter.ConvertFromString("#007aff");
                var whiteColor = (Color)ColorConverter.ConvertFromString("#ffffff");
                var blackColor = (Color)ColorConverter.ConvertFromString("#000000");
                // The chosen item gets a blue background with white text and its white icon. The
                // other two get a white background, black text and their normal icons.
                if (nowType == Type.SD)
                {
                    var sdItem = DiskItem.Items[0] as DiskListItem;
                    sdItem.disk.Background = new SolidColorBrush(blueColor);
                    sdItem.nameLabel.Foreground = new SolidColorBrush(whiteColor);
                    sdItem.TypeLabel.Foreground = new SolidColorBrush(whiteColor);
                    sdItem.diskSizeLabel.Foreground = new SolidColorBrush(whiteColor);
                    sdItem.formatLabel.Foreground = new SolidColorBrush(whiteColor);
                    sdItem.ItemImageSDWhite.Visibility = System.Windows.Visibility.Visible;
                    sdItem.ItemImageSD.Visibility = System.Windows.Visibility.Hidden;

                    var cfItem = DiskItem.Items[1] as DiskListItem;
                    cfItem.disk.Background = new SolidColorBrush(whiteColor);
                    cfItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.ItemImageCF.Visibility = System.Windows.Visibility.Visible;
                    cfItem.ItemImageCFWhite.Visibility = System.Windows.Visibility.Hidden;

                    var cfeItem = DiskItem.Items[2] as DiskListItem;
                    cfeItem.disk.Background = new SolidColorBrush(whiteColor);
                    cfeItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.ItemImageCFE.Visibility = System.Windows.Visibility.Visible;
                    cfeItem.ItemImageCFEWhite.Visibility = System.Windows.Visibility.Hidden;

                }
                else if (nowType == Type.CF)
                {
                    var sdItem = DiskItem.Items[0] as DiskListItem;
                    sdItem.disk.Background = new SolidColorBrush(whiteColor);
                    sdItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.ItemImageSDWhite.Visibility = System.Windows.Visibility.Hidden;
                    sdItem.ItemImageSD.Visibility = System.Windows.Visibility.Visible;

                    var cfItem = DiskItem.Items[1] as DiskListItem;
                    cfItem.disk.Background = new SolidColorBrush(blueColor);
                    cfItem.nameLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfItem.TypeLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfItem.diskSizeLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfItem.formatLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfItem.ItemImageCF.Visibility = System.Windows.Visibility.Hidden;
                    cfItem.ItemImageCFWhite.Visibility = System.Windows.Visibility.Visible;

                    var cfeItem = DiskItem.Items[2] as DiskListItem;
                    cfeItem.disk.Background = new SolidColorBrush(whiteColor);
                    cfeItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    cfeItem.ItemImageCFE.Visibility = System.Windows.Visibility.Visible;
                    cfeItem.ItemImageCFEWhite.Visibility = System.Windows.Visibility.Hidden;

                }
                else if (nowType == Type.CFE)
                {
                    var sdItem = DiskItem.Items[0] as DiskListItem;
                    sdItem.disk.Background = new SolidColorBrush(whiteColor);
                    sdItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    sdItem.ItemImageSDWhite.Visibility = System.Windows.Visibility.Hidden;
                    sdItem.ItemImageSD.Visibility = System.Windows.Visibility.Visible;

                    var cfItem = DiskItem.Items[1] as DiskListItem;
                    cfItem.disk.Background = new SolidColorBrush(whiteColor);
                    cfItem.nameLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.TypeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.diskSizeLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.formatLabel.Foreground = new SolidColorBrush(blackColor);
                    cfItem.ItemImageCF.Visibility = System.Windows.Visibility.Visible;
                    cfItem.ItemImageCFWhite.Visibility = System.Windows.Visibility.Hidden;

                    var cfeItem = DiskItem.Items[2] as DiskListItem;
                    cfeItem.disk.Background = new SolidColorBrush(blueColor);
                    cfeItem.nameLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfeItem.TypeLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfeItem.diskSizeLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfeItem.formatLabel.Foreground = new SolidColorBrush(whiteColor);
                    cfeItem.ItemImageCFE.Visibility = System.Windows.Visibility.Hidden;
                    cfeItem.ItemImageCFEWhite.Visibility = System.Windows.Visibility.Visible;

                }
                // Formatting becomes possible only after a card item has been clicked.
                BtnFormat.IsEnabled = true;


            }
            catch { }
        }

        /// <summary>
        /// Raises OnHomeClick for the host to handle navigation.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            OnHomeClick?.Invoke(this, e);
        }

        /// <summary>
        /// Shows a modeless confirm dialog. Only the OK handler copies the UI choices into fields
        /// and starts FormatWorker. Cancel just closes the dialog.
        /// </summary>
        private void BtnFormat_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ModernDialog();
            var MsgBox = new MsgDialog();

            Button OkButton = new Button { Content = recoverx.Resources.Resources.strConfirm, Style = new Style(typeof(Button), FindResource("PawButton") as Style) };
            Button CancelButton = new Button { Content = recoverx.Resources.Resources.strCancel, Style = new Style(typeof(Button), FindResource("PawButton") as Style) };
            dialog.Buttons = new Button[] { OkButton, CancelButton };
            dialog.Title = recoverx.Resources.Resources.Format;
            dialog.Content = MsgBox;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;


            MsgBox.MsgText.Text = recoverx.Resources.Resources.msg_format_confirm;

            CancelButton.Click += (ss, ee) =>
            {
                dialog.Close();
            };

            OkButton.Click += async (ss, ee) =>
            {
                dialog.Close();
                // A second confirm while a format is running does nothing.
                if (FormatWorker.IsBusy == true) return;


                // Each tracker call is wrapped so a tracking failure is only logged and never
                // stops the format.
                try
                {
                    GlobalValues.GA4tracker.trackEventAsync(
                    eventName: EventName.device,
                    parameters: ref GlobalValues.parameters,
                    user: GlobalValues.user,
                    customizeParameters: new Dictionary<string, string>()
                    {
                        {EventParameter.modelname, GlobalValues.modelname}
                    }
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                string[] formatArguments = new string[2];
                // A comma anywhere but first means several drive letters, so "E,F" sets
                // isMultiDisk and a plain "E" clears it.
                if (DiskComboBox.Text.IndexOf(",") != 0 && DiskComboBox.Text.IndexOf(",") != -1)
                {
                    isMultiDisk = true;
                }
                else
                {
                    isMultiDisk = false;
                }
                // Only the first character of this text is used later, as the drive letter.
                formatArguments[0] = DiskComboBox.Text;
                formatArguments[1] = volumnLabelTextBox.Text;
                //充滿
                if (ComRadioButton.IsChecked == true)
                {
                    try
                    {
                        GlobalValues.GA4tracker.trackEventAsync(
                        eventName: EventName.type,
                        parameters: ref GlobalValues.parameters,
                        user: GlobalValues.user,
                        customizeParameters: new Dictionary<string, string>()
                        {
                        {EventParameter.formattype, FormatType.full}
                        }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    isCompleteFormat = true;
                    mFormatMode = "CompleteFormat";
                }
                else
                {
                    // Otherwise the format is tracked as optimized, whatever the state of
                    // OptRadioButton.
                    isCompleteFormat = false;
                    mFormatMode = "OptimizedFormat";
                }
                //快速
                if (OptRadioButton.IsChecked == true)
                {
                    try
                    {
                        GlobalValues.GA4tracker.trackEventAsync(
                        eventName: EventName.type,
                        parameters: ref GlobalValues.parameters,
                        user: GlobalValues.user,
                        customizeParameters: new Dictionary<string, string>()
                        {
                        {EventParameter.formattype, FormatType.quick}
                        }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    isOptimizedFormat = true;
                }
                else
                {
                    isOptimizedFormat = false;
                }

                //卡片類型
                //SD
                if (nowType == Type.SD)
                {
                    formatCardType = global_var.SD_CARD;
                    // Card formats clear the file system here. FormatMain picks FAT, FAT32 or
                    // exFAT from the measured size.
                    FormatFileSystem = "";
                    try
                    {
                        GlobalValues.GA4tracker.trackEventAsync(
                        eventName: EventName.type,
                        parameters: ref GlobalValues.parameters,
                        user: GlobalValues.user,
                        customizeParameters: new Dictionary<string, string>()
                        {
                            {EventParameter.formattype, FormatType.sd + " + " + mFormatMode}
                        }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                //CF
                else if (nowType == Type.CF)
                {
                    formatCardType = global_var.CF_CARD;
                    FormatFileSystem = "";
                    try
                    {
                        GlobalValues.GA4tracker.trackEventAsync(
                        eventName: EventName.type,
                        parameters: ref GlobalValues.parameters,
                        user: GlobalValues.user,
                        customizeParameters: new Dictionary<string, string>()
                        {
                            {EventParameter.formattype, FormatType.cf + " + " + mFormatMode}
                        }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }


                }
                //CFE
                else if (nowType == Type.CFE)
                {
                    formatCardType = global_var.CFE_CARD;
                    FormatFileSystem = "";
                    try
                    {
                        GlobalValues.GA4tracker.trackEventAsync(
                        eventName: EventName.type,
                        parameters: ref GlobalValues.parameters,
                        user: GlobalValues.user,
                        customizeParameters: new Dictionary<string, string>()
                        {
                            {EventParameter.formattype, FormatType.cfexpress + " + " + mFormatMode}
                        }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                else
                {
                    // NonSelect, meaning the StoreJet item or no card clicked, uses the StoreJet
                    // path. That path keeps the NTFS or exFAT choice already in FormatFileSystem.
                    formatCardType = global_var.StoreJet;
                }
                SelectFormatGrid.Visibility = System.Windows.Visibility.Hidden;
                GridFormatProgress.Visibility = System.Windows.Visibility.Visible;

                FormatDiskLabel = volumnLabelTextBox.Text;
                // Locks the inputs for the duration of the format. The completion handler unlocks
                // them.
                FormatUISetting(false);
                //INITIAL THE .NET->C++ FUNC CALL
                global_var.isFormating = true;
                // isFormating is raised before the worker starts, so item clicks are ignored from
                // this point on.
                FormatWorker.RunWorkerAsync(formatArguments);

                try
                {
                    GlobalValues.GA4tracker.trackEventAsync(
                    eventName: EventName.function,
                    parameters: ref GlobalValues.parameters,
                    user: GlobalValues.user,
                    customizeParameters: new Dictionary<string, string>()
                    {
                    {EventParameter.action, Actions.format}
                    }
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            };
            dialog.Show();
        }
        /// <summary>
        /// Toggles the inputs that could change the target or options while a format runs.
        /// </summary>
        private void FormatUISetting(bool isEnable)
        {
            BtnFormat.IsEnabled = isEnable;
            DiskComboBox.IsEnabled = isEnable;
            volumnLabelTextBox.IsEnabled = isEnable;
            ComboBoxFormatType.IsEnabled = isEnable;
            BtnBack.IsEnabled = isEnable;
        }
        /// <summary>
        /// Hands FormatMain's bool to RunWorkerCompleted through e.Result.
        /// </summary>
        private void FormatWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] formatArguments = (string[])e.Argument;
            e.Result = FormatMain(formatArguments[0], formatArguments[1]);
        }

        private void FormatWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The value is a raw step index, not a percentage. The text scales it by the bar
            // maximum. For example, step 59 of 59 shows "100%", and 100 of 128 shows "78%". The
            // bar itself keeps values above Maximum at Maximum.
            formatProgressBar.Value = e.ProgressPercentage;
            formatProgressBarValue.Text = ((int)((formatProgressBar.Value / formatProgressBar.Maximum) * 100)).ToString("F0") + "%";
        }

        /// <summary>
        /// Runs on the UI thread. It shows a modal success or failure dialog whose OK returns to
        /// home, then resets the flags, progress bar and radio buttons for the next run.
        /// </summary>
        private void FormatWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool result = (bool)e.Result;
            var dialog = new ModernDialog();
            if (result == true)
            {
                try
                {
                    GlobalValues.GA4tracker.trackEventAsync(
                    eventName: EventName.result,
                    parameters: ref GlobalValues.parameters,
                    user: GlobalValues.user,
                    customizeParameters: new Dictionary<string, string>()
                    {
                        {EventParameter.formatresult, FormatResult.success}
                    }
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                Window MsgWin = MyDialog(recoverx.Resources.Resources.msg_format_success, recoverx.Resources.Resources.Format, MessageBoxButton.OK);
                MsgWin.SizeToContent = SizeToContent.WidthAndHeight;
                MsgWin.ShowDialog();
            }
            else
            {
                try
                {
                    GlobalValues.GA4tracker.trackEventAsync(
                    eventName: EventName.result,
                    parameters: ref GlobalValues.parameters,
                    user: GlobalValues.user,
                    customizeParameters: new Dictionary<string, string>()
                    {
                        {EventParameter.formatresult, FormatResult.fail}
                    }
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                Window MsgWin = MyDialog(recoverx.Resources.Resources.msg_format_fail, recoverx.Resources.Resources.Format, MessageBoxButton.OK);
                MsgWin.SizeToContent = SizeToContent.WidthAndHeight;
                MsgWin.ShowDialog();


            }
            global_var.isFormating = false;
            FormatUISetting(true);
            // After a success the drive choice stays disabled. After a failure it is re-enabled so
            // the user can try again.
            if(result == true) DiskComboBox.IsEnabled = false;
            else DiskComboBox.IsEnabled = true;
            formatProgressBar.Value = 0;
            formatProgressBarValue.Text = "0%";
            OptRadioButton.IsChecked = true;
            ComRadioButton.IsChecked = false;
        }
        private void jdgFormatTimer_Tick(object sender, EventArgs e)
        {
            FormatWorker.ReportProgress(jdgTimerCount);
            jdgTimerCount++;
        }
        private void StoreJetFormatTimer_Tick(object sender, EventArgs e)
        {
            // Progress steps of 10 per second: ticks 0, 1 and 2 report 0, 10 and 20.
            FormatWorker.ReportProgress(StoreJetTimerCount * 10);
            StoreJetTimerCount++;
        }
        /// <summary>
        /// Runs on the worker thread. An optional diskpart repartition comes first, then a
        /// zero-filled wipe through the raw volume handle. A file system format follows, chosen by
        /// card type and size. Returns true on success, and false on any failed step or exception.
        /// </summary>
        private Boolean FormatMain(string path, string diskLabel)
        {
            try
            {

                bool isBig = false;
                bool is32fs = false;
                // Opens the volume, not the physical disk. For example, "E,F" gives \\.\E:.
                string device = @"\\.\" + path.Substring(0, 1) + ":";
                // Restarts the StoreJet progress at 0 for each run.
                StoreJetTimerCount = 0;
                if (isMultiDisk)
                {
                    // The disk number is every digit after PHYSICALDRIVE in the physical drive path,
                    // so PHYSICALDRIVE12 gives 12.
                    int driveNumber = Convert.ToInt16(Utils.GetPhysicalDrive(path.Substring(0, 1) + ":").ToUpper().Replace(@"\\.\PHYSICALDRIVE", ""));

                    Process exe = new Process();
                    // Only StoreJet optimized runs are driven by the timer, since they report no
                    // write steps of their own.
                    if (formatCardType == global_var.StoreJet && isOptimizedFormat)
                    {
                        if (!StoreJetFormatTimer.IsEnabled)
                        {
                            StoreJetFormatTimer.Start();
                        }
                    }


                    try
                    {
                        // Feeds a diskpart script through redirected standard input. The script
                        // wipes the partition table, creates one primary partition, formats it and
                        // assigns the first drive letter again.
                        exe.StartInfo.FileName = @"C:\Windows\System32\diskpart.exe";
                        exe.StartInfo.UseShellExecute = false;
                        exe.StartInfo.CreateNoWindow = true;
                        exe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        exe.StartInfo.RedirectStandardInput = true;

                        exe.Start();
                        exe.StandardInput.WriteLine("LIST DISK");
                        exe.StandardInput.WriteLine("SELECT DISK " + driveNumber.ToString());
                        exe.StandardInput.WriteLine("CLEAN");
                        // MBR partition tables cannot address beyond 2 TiB with 512-byte sectors,
                        // so disks above 2000 GiB by DiskSizeinGB are converted to GPT first.
                        if (DiskSizeinGB > 2000)
                        {
                            exe.StandardInput.WriteLine("CONVERT GPT");
                        }
                        exe.StandardInput.WriteLine("CREATE PARTITION PRIMARY");
                        exe.StandardInput.WriteLine("online volume");
                        // A hard disk gets the file system and label the user picked. A card gets NTFS
                        // here and its own file system from the card format after the wipe.
                        exe.StandardInput.WriteLine("FORMAT FS=" + (formatCardType == global_var.StoreJet ? FormatFileSystem : "NTFS") + " QUICK LABEL=\"" + diskLabel + "\"");
                        exe.StandardInput.WriteLine("ASSIGN LETTER=" + path.Substring(0, 1));
                        exe.StandardInput.WriteLine("EXIT");

                        // Blocks until diskpart reads EXIT and quits.
                        exe.WaitForExit();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    // A StoreJet optimized run ends here, and diskpart's exit code decides the
                    // result. Every other case goes on to the raw wipe below.
                    if (formatCardType == global_var.StoreJet && isOptimizedFormat)
                    {
                        if (StoreJetFormatTimer.IsEnabled)
                        {
                            StoreJetFormatTimer.Stop();
                        }
                        FormatWorker.ReportProgress(100);
                        if (exe.ExitCode != 0)
                        {

                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
                // Read and write sharing lets the handle open while the volume is still mounted.
                IntPtr disk_h = CreateFile(device, EFileAccess.GenericRead | EFileAccess.GenericWrite, EFileShare.Read | EFileShare.Write, IntPtr.Zero, ECreationDisposition.OpenExisting, 0, IntPtr.Zero);

                // A failed open gives INVALID_HANDLE_VALUE (-1).
                if (disk_h == IntPtr.Zero || disk_h == new IntPtr(-1))
                    return false;


                DISK_GEOMETRY disk_geo = new DISK_GEOMETRY();

                // The geometry is filled into unmanaged memory, copied back, and the memory freed
                // on both the failure and success paths.
                IntPtr diskp = Marshal.AllocHGlobal(Marshal.SizeOf(disk_geo));
                Marshal.StructureToPtr(disk_geo, diskp, false);


                if (!DeviceIoControl(disk_h,
                    IOCTL_DISK_GET_DRIVE_GEOMETRY,
                    IntPtr.Zero, 0, diskp,
                    Marshal.SizeOf(disk_geo),
                    out _,
                    IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(diskp);
                    CloseHandle(disk_h);
                    return false;
                }

                disk_geo = (DISK_GEOMETRY)Marshal.PtrToStructure(diskp, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(diskp);

                // Both stay 0 if neither mode flag is set. The complete-mode Count division below
                // then throws, and the catch turns that into false.
                uint szBuf = 0;
                uint szStep = 0;
                // Generate file cannot bigger then 4G 

                if (isOptimizedFormat == true)
                {
                    // Optimized mode writes 8 KiB at the start of each 512 MiB step.
                    szBuf = 1024 * 8;
                    szStep = 1024 * 1024 * 512;
                }

                else if (isCompleteFormat == true)
                {
                    // Complete mode writes full 512 MiB blocks back to back.
                    szBuf = 1024 * 1024 * 512;
                    szStep = 1024 * 1024 * 512;
                }



                // Uses one more cylinder and one more track per cylinder than reported. For
                // example, 3880 cylinders, 255 tracks, 63 sectors and 512 bytes give
                // 32,047,497,216 bytes, which is 30562 MiB.
                ulong szDisk = (disk_geo.Cylinders + 1) * (disk_geo.TracksPerCylinder + 1) * (disk_geo.SectorsPerTrack) * (disk_geo.BytesPerSector);
                ulong disk_size = szDisk / (1024 * 1024);

                //上述可以改變disk_size判斷是否是大隨身碟
                //Count Flash type and set file system type
                if (formatCardType != global_var.StoreJet)
                {
                    // Thresholds are in MiB. Above 32896 gives exFAT, above 2088 gives FAT32, and
                    // anything smaller gives FAT. The 30562 MiB example lands on FAT32.
                    if (disk_size > 32896)// disk_size > SD1.0 32G
                    {
                        isBig = true;
                        FormatFileSystem = "exFAT";
                    }
                    else if (disk_size > 2088)// disk_size < SDHC 4G
                    {
                        is32fs = true;
                        FormatFileSystem = "FAT32";
                    }
                    else
                    {
                        FormatFileSystem = "FAT";
                    }
                }

                //Disck Write Protect ?
                if ((FormatDll.CheckIsWriteProtect(disk_h)) && (formatCardType != global_var.StoreJet))
                {
                    CloseHandle(disk_h);
                    return false;
                }
                byte[] buffer = new byte[szBuf];
                uint sectorSize = 512;
                uint bytesWritten = 0;
                uint remainderSectors = 0;
                int bytesReturned = 0;
                uint Count = 0;

                // Optimized mode always runs 128 steps, so its spaced writes cover offsets up to
                // 64 GiB, whatever the disk size. In complete mode, 32,047,497,216 bytes /
                // 536,870,912 gives 59 whole blocks.
                if (isOptimizedFormat == true)
                {
                    Count = 128;
                }
                else
                {
                    Count = (uint)(szDisk / szStep);
                }

                // The bar counts write steps, except for StoreJet optimized, where the timer
                // reports percentages against 100.
                if (formatCardType != global_var.StoreJet || isOptimizedFormat == false)
                {
                    //Build up progress bar
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object s)
                    {
                        formatProgressBar.Maximum = Count;
                        return null;
                    }), null);
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object s)
                    {
                        formatProgressBar.Maximum = 100;
                        return null;
                    }), null);
                }

                // Locks the volume for the raw writes and unlocks it after the loop. Neither
                // call's result is checked.
                DeviceIoControl(disk_h, FSCTL_LOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);
                // The loop runs Count + 1 times. Steps 0 to Count-1 write the buffer, and the last
                // step writes the leftover sectors one at a time.
                for (long j = 0; j <= Count; j++)
                {
                    // StoreJet optimized runs skip every write, so for them the loop only counts
                    // up.
                    if (formatCardType != global_var.StoreJet || isOptimizedFormat == false)
                    {
                        if (j < Count)
                        {
                            SetFilePointerEx(disk_h, j * szStep, IntPtr.Zero, 0);
                            WriteFile(disk_h, buffer, szBuf, out bytesWritten, IntPtr.Zero);
                        }
                        else
                        {
                            SetFilePointerEx(disk_h, j * szStep, IntPtr.Zero, 0);
                            // In the 59-block example, 372,113,408 leftover bytes give 726,784
                            // sectors, each written separately as 512 bytes.
                            remainderSectors = (uint)((szDisk % szStep) / disk_geo.BytesPerSector);
                            for (uint k = 0; k < remainderSectors; k++)
                            {
                                SetFilePointerEx(disk_h, j * szStep + k * sectorSize, IntPtr.Zero, 0);
                                WriteFile(disk_h, buffer, sectorSize, out bytesWritten, IntPtr.Zero);
                            }
                        }

                        // Reports only every hundredth step and the last one. So a 59-step run
                        // shows 0% and then 100%.
                        if (j % 100 == 0 || j == Count)
                        {
                            FormatWorker.ReportProgress((int)j);
                        }

                    }
                }
                DeviceIoControl(disk_h, FSCTL_UNLOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);

                //Close disk handle
                CloseHandle(disk_h);

                // The first character of the combo text, such as E from "E,F".
                char chDriveLetter = path.ToCharArray()[0];
                //Flasher Cannot use API format
                if (formatCardType == global_var.CF_CARD)
                {
                    FormatFileSystem = "FAT32";
                    if (FormatDll.Format_CF(chDriveLetter, diskLabel) > 0)
                        return true;
                    else
                        return false;
                }
                // SD Card Format
                if (formatCardType == global_var.SD_CARD || formatCardType == global_var.CFE_CARD)
                {
                    if (isBig)
                    {
                        if (FormatCMD(chDriveLetter + ":", "ExFAT")) return true;
                        else return false;
                    }
                    else
                    {
                        if (is32fs)
                        {
                            if (FormatDll.Format_FAT32(chDriveLetter, diskLabel) > 0) return true;
                            else return false;
                        }

                        else
                        {
                            if (FormatDll.Format_SD(chDriveLetter, diskLabel) > 0)
                                return true;
                            else return false;
                        }

                    }
                }
                // NTFS Sdd Format //StoreJet
                else if (formatCardType == global_var.StoreJet)
                {
                    if (formatCardType == global_var.StoreJet && isOptimizedFormat)
                    {
                        if (!StoreJetFormatTimer.IsEnabled)
                        {
                            StoreJetFormatTimer.Start();
                        }
                    }
                    System.Threading.Thread.Sleep(2000);
                    // Uses the user's NTFS or exFAT choice kept in FormatFileSystem.
                    if (FormatCMD(chDriveLetter + ":", FormatFileSystem))
                    {
                        if (formatCardType == global_var.StoreJet && isOptimizedFormat)
                        {
                            if (StoreJetFormatTimer.IsEnabled)
                            {
                                StoreJetFormatTimer.Stop();
                            }
                            System.Threading.Thread.Sleep(2000);
                            FormatWorker.ReportProgress(100);
                        }
                        return true;
                    }
                    {
                        // A failed format.com must stop the progress timer too, since it reports
                        // through this worker.
                        StoreJetFormatTimer.Stop();
                        return false;
                    }

                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                // An exception is sent to the tracker with its message, and the format is reported
                // as failed.
                GlobalValues.GA4tracker.trackEventAsync(
                    eventName: EventName.result,
                    parameters: ref GlobalValues.parameters,
                    user: GlobalValues.user,
                    customizeParameters: new Dictionary<string, string>()
                    {
                        {EventParameter.exceptionreason, "Formatexception:  " + err.Message}
                    }
                    );
                return false;
            }

        }
        /// <summary>
        /// Only a letter followed by a colon, such as "E:", is accepted. The result is true when
        /// format.com exits with code 0.
        /// </summary>
        public bool FormatCMD(String driveLetter, String fileSystem = "FAT32")
        {
            if (driveLetter.Length != 2 || driveLetter[1] != ':' || !Char.IsLetter(driveLetter[0]))
            {
                return false;
            }
            Console.WriteLine(DiskSizeinGB);
            Process exe = new Process();
            exe.StartInfo.FileName = Path.Combine(Environment.SystemDirectory, "format.com");
            // The 1 MiB allocation unit is added only for disks above 4000 GiB when the
            // FormatFileSystem field is exactly "exFAT". The fileSystem argument itself is not
            // checked here.
            if (DiskSizeinGB > 4000 && FormatFileSystem.Equals("exFAT"))
            {
                exe.StartInfo.Arguments = driveLetter + " /Y /FS:" + fileSystem + " /A:1M " + " /V:\"" + FormatDiskLabel + "\" /Q";
            }
            else
            {
                exe.StartInfo.Arguments = driveLetter + " /Y /FS:" + fileSystem + " /V:\"" + FormatDiskLabel + "\" /Q";
            }

            exe.StartInfo.UseShellExecute = false;
            exe.StartInfo.CreateNoWindow = true;
            exe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            exe.Start();
            exe.WaitForExit();
            return exe.ExitCode == 0;
        }

        /// <summary>
        /// Also called directly with null arguments from DiskComboBox_SelectionChanged, so it must
        /// not use e. Index 0 means NTFS, and any other index means exFAT.
        /// </summary>
        private void ComboBoxFormatType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxFormatType.SelectedIndex == 0)
            {
                FormatFileSystem = "NTFS";
            }
            else
            {
                FormatFileSystem = "exFAT";
            }

        }

        /// <summary>
        /// Clears the other radio button, so clicking one mode unchecks the other.
        /// </summary>
        private void OptRadioButton_Click(object sender, RoutedEventArgs e)
        {
            ComRadioButton.IsChecked = false;
        }

        private void ComRadioButton_Click(object sender, RoutedEventArgs e)
        {
            OptRadioButton.IsChecked = false;
        }

        /// <summary>
        /// Builds the result dialog. The icon and its colour are picked by comparing the text with
        /// the success message. Its OK button closes the dialog and raises OnHomeClick. For
        /// OKCancel, the dialog comes back with no content or buttons.
        /// </summary>
        private ModernDialog MyDialog(string text, string title, MessageBoxButton button)
        {
            var dialog = new ModernDialog();
            var MsgBox = new MsgDialog();

            Button OkButton = new Button { Content = recoverx.Resources.Resources.strConfirm, Style = new Style(typeof(Button), FindResource("PawButton") as Style) };
            if (button != MessageBoxButton.OKCancel)
            {
                dialog.Buttons = new Button[] { OkButton };
                MsgBox.finishButton_Click();
                dialog.Title = title;
                if (text == recoverx.Resources.Resources.msg_format_success)
                {
                    MsgBox.MsgIcon.Data = System.Windows.Media.Geometry.Parse(global_var.SuccessData);
                    System.Windows.Media.Color finishColor = (Color)ColorConverter.ConvertFromString("#6cd9a3");
                    MsgBox.MsgIcon.Fill = new SolidColorBrush(finishColor);
                }
                else
                {
                    MsgBox.MsgIcon.Data = Geometry.Parse(global_var.CloseIconData);
                    System.Windows.Media.Color finishColor = (Color)ColorConverter.ConvertFromString("#960014");
                    MsgBox.MsgIcon.Fill = new SolidColorBrush(finishColor);
                }

                MsgBox.MsgText.Text = text;
                dialog.Content = MsgBox;


                OkButton.Click += (ss, ee) =>
                {

                    dialog.Close();
                    OnHomeClick?.Invoke(this, ee);
                    return;
                };
            }
            return dialog;
        }

        /// <summary>
        /// After each key, a label containing any of the characters tested here is rolled back by
        /// one undo unit. Only characters are checked on this path, not length.
        /// </summary>
        private void VolumnLabelTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (volumnLabelTextBox.Text.Contains("\"") ||
                volumnLabelTextBox.Text.Contains("\\") ||
                volumnLabelTextBox.Text.Contains("/") ||
                volumnLabelTextBox.Text.Contains("?") ||
                volumnLabelTextBox.Text.Contains("<") ||
                volumnLabelTextBox.Text.Contains(">") ||
                volumnLabelTextBox.Text.Contains("*") ||
                volumnLabelTextBox.Text.Contains("|") ||
                volumnLabelTextBox.Text.Contains(":"))
            {
                volumnLabelTextBox.Undo();
                return;
            }
            // Each accepted key closes its undo unit, so Undo takes back only the next key.
            volumnLabelTextBox.LockCurrentUndoUnit();
        }

        /// <summary>
        /// Replaces the default paste. The result is rejected when it would exceed 11 bytes in
        /// Encoding.Default or contain any of the same forbidden characters. For example, a 6-byte
        /// label with 2 bytes selected accepts a 7-byte paste (7 + 6 - 2 = 11), but not an 8-byte
        /// one.
        /// </summary>
        private void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string loadText = Clipboard.GetText();
            int loadTextByteCount = System.Text.Encoding.Default.GetBytes(loadText.ToCharArray()).Length;
            int nowTextByteCount = System.Text.Encoding.Default.GetBytes(volumnLabelTextBox.Text.ToCharArray()).Length;
            int selectTextByteCount = System.Text.Encoding.Default.GetBytes(volumnLabelTextBox.SelectedText.ToCharArray()).Length;
            if ((loadTextByteCount + nowTextByteCount - selectTextByteCount > 11) ||
                loadText.Contains("\"") ||
                loadText.Contains("\\") ||
                loadText.Contains("/") ||
                loadText.Contains("?") ||
                loadText.Contains("<") ||
                loadText.Contains(">") ||
                loadText.Contains("*") ||
                loadText.Contains("|") ||
                loadText.Contains(":"))
            {
                e.Handled = true;
                return;
            }
            // With a selection, the pasted text replaces it. Otherwise it is inserted at the
            // caret.
            if (volumnLabelTextBox.SelectedText != "")
            {
                volumnLabelTextBox.SelectedText = volumnLabelTextBox.SelectedText.Replace(volumnLabelTextBox.SelectedText, loadText);
            }
            else
            {
                volumnLabelTextBox.Text = volumnLabelTextBox.Text.Insert(volumnLabelTextBox.CaretIndex, loadText);
            }
            // The caret always moves to the end after a paste, even when the text went into the
            // middle.
            volumnLabelTextBox.CaretIndex = volumnLabelTextBox.Text.Length;
        }

        /// <summary>
        /// The help tip opens on click and closes as soon as the pointer leaves the button.
        /// </summary>
        private void HelpBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            supportTip.IsOpen = false;
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            supportTip.IsOpen = true;
        }
    }
}
