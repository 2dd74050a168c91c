/*
 * Lists the main window's disks as expandable rows, scans a chosen disk's partitions through WMI
 * and inserts them as child rows, then leads the user through a save folder and file types before
 * handing the job to the recovery page. The page works as a two-step wizard: RecoverGrid holds the
 * disk, partition and folder choice, FileSelectGrid holds the file-type options, and isNextClick
 * records which one is showing. Expanding a disk sets currentDisk, expandItem, expandIndex and
 * partitionCount, and the next expansion uses these to remove the old rows. Picking a partition
 * row sets partitionNum and enables Next. Start copies disk, path, option bytes and partition
 * number into TestDisk statics and swaps Content for a RecoverProcess, which UserControl_Loaded
 * later restores from RecoverpageObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using recoverx.Common;
using static recoverx.Common.TestDisk;
using System.Threading;
using Forms = System.Windows.Forms;

namespace recoverx.Pages
{
    public partial class Recoverpage : UserControl
    {
        /// <summary>
        /// Model string of the last expanded disk. The partition click matches it against WMI
        /// Win32_DiskDrive models to set GlobalValues.modelname.
        /// </summary>
        public static string mModel = "";
        /// <summary>
        /// Disk row whose partition rows are currently inserted below it, or null when none is
        /// expanded. A click on this same row only collapses it.
        /// </summary>
        private DiskListItem expandItem;
        /// <summary>
        /// List position of the first inserted partition row, one past the disk row, or -1 when
        /// nothing is expanded. BtnBack_Click uses -1 to keep Next disabled.
        /// </summary>
        public int expandIndex { get; set; }
        /// <summary>
        /// Number of partition rows inserted, so the same number can be removed at expandIndex on
        /// the next expand or collapse.
        /// </summary>
        private int partitionCount;
        /// <summary>
        /// Device path of the expanded disk, emptied whenever a disk is collapsed.
        /// </summary>
        public string DeviceID { get; set; } = string.Empty;
        /// <summary>
        /// True when any disk's model contains "ESD". Decides whether the Apple file-type group can
        /// be used on the second step.
        /// </summary>
        public bool isSupportApple { get; set; }
        /// <summary>
        /// List index of the partition row highlighted last. setColor resets it to white before
        /// painting the new row, and -1 means none yet.
        /// </summary>
        private int preItemIndex = -1;
        /// <summary>
        /// True while the file-type step is showing, so Back returns a step instead of leaving the
        /// page.
        /// </summary>
        private bool isNextClick = false;
        /// <summary>
        /// Disks as enumerated by the main window, re-read on every load and refresh.
        /// </summary>
        private List<disk_t> DiskList;       
        /// <summary>
        /// Partition number parsed from the clicked partition row, passed to TestDisk as a string
        /// when recovery starts.
        /// </summary>
        int partitionNum;
        /// <summary>
        /// Disks that got a row, in the order their rows were added, so it is indexed by the list
        /// position of a disk row.
        /// </summary>
        private List<disk_t> DisplayDiskList = new List<disk_t>();
        /// <summary>
        /// Result of the last ScanPartition, one entry for each partition row to insert.
        /// </summary>
        private List<partition_t> PartitionList = new List<partition_t>();
        private List<string> WMIDiskNameList;
        private List<long> WMIDiskSizeList;
        /// <summary>
        /// Disk last expanded with at least one partition. Its device is compared with the save
        /// path's drive and passed to TestDisk.
        /// </summary>
        private disk_t currentDisk;
        /// <summary>
        /// Raised when Back is pressed on the first step.
        /// </summary>
        public event EventHandler OnHomeClick;
        private List<device_type> WMIDiskList;
        /// <summary>
        /// Shared option set. all holds one array of checkable options per file-type group, indexed
        /// the same way as FileTyeListBox.
        /// </summary>
        private RecoveryOption recoveryOption;
        /// <summary>
        /// Registers itself as the shared instance, loads default options and selects the first
        /// file-type group. Content is saved so it can be restored after being swapped for the
        /// recovery page.
        /// </summary>
        public Recoverpage()
        {
            InitializeComponent();
            RecoverpageObj = this;
            recoveryOption = RecoveryOption.getRecoveryOptionInstance();
            recoveryOption.LoadDefault();
            FileTyeListBox.SelectedIndex = 0;
            RecoverpageObject = this.Content;
        }
        /// <summary>
        /// The page's own content tree, put back by UserControl_Loaded after BtnNext_Click replaces
        /// Content with a RecoverProcess.
        /// </summary>
        public static object RecoverpageObject = null;
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently built page.
        /// </summary>
        public static Recoverpage RecoverpageObj = null;

        /// <summary>
        /// Returns the most recently constructed page and creates one only when none exists yet.
        /// </summary>
        public static Recoverpage getInstance()
        {
            if (RecoverpageObj == null)
                RecoverpageObj = new Recoverpage();

            return RecoverpageObj;
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke, so it can be called from other threads.
        /// It resets the file-type group to the first one and reruns the load steps.
        /// </summary>
        public void updateLayout()
        {
            this.Dispatcher.Invoke(() =>
            {
                FileTyeListBox.SelectedIndex = 0;
                UserControl_Loaded(null, null);
            });
        }

        /// <summary>
        /// Rebuilds the page from the main window's current disk lists and resets it to the disk
        /// step, with the folder step hidden and nothing expanded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DiskList = MainWindow.DiskList;
            WMIDiskNameList = MainWindow.WMIDiskNameList;
            WMIDiskSizeList = MainWindow.WMIDiskSizeList;
            WMIDiskList = MainWindow.WMIDiskList;

            AddDiskToDiskListView();

            RecoverGrid.Visibility = Visibility.Visible;
            FileSelectGrid.Visibility = Visibility.Hidden;

            BtnNextText.Text = recoverx.Resources.Resources.next;
            pathLabel.Content = recoverx.Resources.Resources.select_path_to_save;
            warningLabel.Text = recoverx.Resources.Resources.msg_not_the_same_device_to_store;
            isNextClick = false;

            // Restores the content tree in case an earlier Start swapped it for the recovery page.
            this.Content = RecoverpageObject;

            showBackupFolderStep(false);

            expandIndex = -1;
        }


        /// <summary>
        /// Marks the bubbling selection event handled so it does not reach ancestor selectors. Disk
        /// and partition clicks are handled by the row events instead.
        /// </summary>
        private void DiskListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Clears and refills the list with one row per disk, on the UI thread at Background
        /// priority. Invoke waits for this, so isSupportApple is computed after the rows exist. A
        /// disk gets a row only when its device matches a WMI disk's DeviceID, ignoring case. Its
        /// icon is ESD for models containing "ESD", HDD when the WMI MediaType contains "Fix", and
        /// USB otherwise.
        /// </summary>
        public void AddDiskToDiskListView()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                   new DispatcherOperationCallback(delegate
                                   {
                                       // Nothing is cleared when the main window has no disk list
                                       // yet.
                                       if (DiskList == null)
                                           return null;

                                       DisplayDiskList.Clear();
                                       DiskListView.Items.Clear();
                                       // The rows are new, so no row counts as expanded.
                                       expandItem = null;
                                       for (int i = 0; i < DiskList.Count; i++)
                                       {
                                           DiskListItem diskListItem = new DiskListItem();

                                           diskListItem.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(DiskListItem_PreviewMouseLeftButtonUp);

                                           diskListItem.nameLabel.Content = DiskList[i].model;
                                           // Size is shown in binary gigabytes with two decimals;
                                           // for example, 500107862016 bytes gives 465.76GB.
                                           diskListItem.diskSizeLabel.Content = (DiskList[i].disk_real_size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";

                                           BitmapImage bi = new BitmapImage();
                                           bi.BeginInit();
                                           // Searches the WMI disks for this disk's device. Only a
                                           // match adds the disk and its row, which keeps
                                           // DisplayDiskList aligned with the disk rows, and ends
                                           // the search.
                                           for (int j = 0; j < WMIDiskList.Count; j++)
                                           {
                                               WMIDiskSizeList[j] = (long)DiskList[i].disk_real_size;
                                               if (DiskList[i].device.ToUpper() == WMIDiskList[j].DeviceID.ToUpper())
                                               {
                                                   if (!string.IsNullOrEmpty(DiskList[i].model) && DiskList[i].model.Contains("ESD"))
                                                   {
                                                       diskListItem.ItemImageESD.Visibility = Visibility.Visible;
                                                   }
                                                   else
                                                   {
                                                       if (WMIDiskList[j].MediaType.Contains("Fix"))
                                                           diskListItem.ItemImageHDD.Visibility = Visibility.Visible;
                                                       else
                                                           diskListItem.ItemImageUSB.Visibility = Visibility.Visible;
                                                       
                                                   }
                                                   DisplayDiskList.Add(DiskList[i]);
                                                   DiskListView.Items.Add(diskListItem);
                                                   break;

                                               }
                                               else if (j == WMIDiskList.Count - 1)
                                               {
                                                   // When the last WMI disk has also failed to match,
                                                   // an icon is still chosen but the row is never added
                                                   // to the list.
                                                   if (!string.IsNullOrEmpty(DiskList[i].model) && DiskList[i].model.Contains("ESD"))
                                                   {
                                                       diskListItem.ItemImageESD.Visibility = Visibility.Visible;
                                                   }
                                                   else
                                                   {
                                                       diskListItem.ItemImageUSB.Visibility = Visibility.Visible;
                                                   }
                                               }

                                           }

                                       }
                                       return null;
                                   }), null);

            // True when any disk from the main window has an "ESD" model, whether or not it got a
            // row.
            isSupportApple = (DiskList != null && DiskList.Exists(d => !string.IsNullOrEmpty(d.model) && d.model.Contains("ESD")));
        }

        /// <summary>
        /// Toggles a disk row between collapsed and expanded, counting only clicks on its triangle.
        /// Any expanded disk is collapsed first. The clicked disk, unless it was the one just
        /// collapsed, is then scanned and its partitions are inserted right below it.
        /// </summary>
        private void DiskListItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DiskListItem listItem = (DiskListItem)sender;

            if (!listItem.polygon.IsMouseOver)
                return;
          
            int index;

            // Next stays disabled until a partition row is picked again.
            BtnNext.IsEnabled = false;

           

            try
            {
                // Points the old triangle back to the right and removes its partition rows. Each
                // RemoveAt shifts the next row into expandIndex, so removing partitionCount times
                // at the same index clears them all.
                if (expandItem != null)
                {
                    expandItem.polygon.Points.Clear();
                    expandItem.polygon.Points.Add(new Point(0, 0)); //三角型閉合端的起始點 (0,0)
                    expandItem.polygon.Points.Add(new Point(0, 12));
                    expandItem.polygon.Points.Add(new Point(12, 6)); //三角型開放端的起始點 (12,6)
                    for (int i = 0; i < partitionCount; i++)
                    {
                        DiskListView.Items.RemoveAt(expandIndex);
                    }
                }
            }
            catch
            {
                // On failure the collapse is retried once after a one-second pause on the UI
                // thread, and a second failure is ignored.
                Thread.Sleep(1000);
                try
                {
                    if (expandItem != null)
                    {
                        expandItem.polygon.Points.Clear();
                        expandItem.polygon.Points.Add(new Point(0, 0)); //三角型閉合端的起始點 (0,0)
                        expandItem.polygon.Points.Add(new Point(0, 12));
                        expandItem.polygon.Points.Add(new Point(12, 6)); //三角型開放端的起始點 (12,6)
                        for (int i = 0; i < partitionCount; i++)
                        {
                            DiskListView.Items.RemoveAt(expandIndex);
                        }
                    }
                }
                catch
                {
                }

            }

            // Clicking the disk that is already expanded only collapses it, and no partition scan
            // runs. Either way the collapsed disk's expansion state and DeviceID are reset.
            bool isCollapseOnly = expandItem == listItem;
            expandItem = null;
            expandIndex = -1;
            partitionCount = 0;
            DeviceID = string.Empty;
            if (isCollapseOnly)
            {
                return;
            }
            
            // Partition rows go directly after the clicked disk row.
            index =  DiskListView.Items.IndexOf(listItem) + 1;

            if (DiskListView.SelectedIndex >= 0 && DisplayDiskList.Count > 0)
            {
                // The row is disabled during the WMI scan and re-enabled afterwards, whether or
                // not partitions were found. The disk is looked up in DisplayDiskList by the
                // list's selected index.
                listItem.IsEnabled = false;

                    ScanPartition(DisplayDiskList[DiskListView.SelectedIndex]);
                if (PartitionList.Count > 0) //if disk is locked or no parition , cancel expand.
                {
                    // Points the triangle down to show the disk as expanded.
                    listItem.polygon.Points.Clear();
                    listItem.polygon.Points.Add(new Point(0, 0));
                    listItem.polygon.Points.Add(new Point(12, 0));
                    listItem.polygon.Points.Add(new Point(6, 12));
                    currentDisk = DisplayDiskList[DiskListView.SelectedIndex];

                    Console.Write("currentDisk index: " + DiskListView.SelectedIndex + "\n");

                    // These are recorded only when partitions were found, so a disk with none
                    // stays collapsed and currentDisk keeps its earlier value.
                    partitionCount = PartitionList.Count;
                    expandIndex = index;
                    expandItem = listItem;

                    mModel = DisplayDiskList[DiskListView.SelectedIndex].model;
                    DeviceID = DisplayDiskList[DiskListView.SelectedIndex].device;

                    for (int i = 0; i < PartitionList.Count; i++)
                    {
                        DiskListItem item = new DiskListItem();
                        item.canvus.Visibility = Visibility.Hidden;
                        item.formatLabel.Visibility = Visibility.Visible;
                        item.Height = 40;
                        // The row shows part_index, which partitionItem_PreviewMouseLeftButtonUp
                        // later parses back into partitionNum.
                        item.partitionNum.Content = Convert.ToString(PartitionList[i].part_index);
                        if (PartitionList[i].fsname == "")
                        {
                            item.nameLabel.Content = "No Name";
                            // WMI numbers the disk as in PHYSICALDRIVEn and the partition from 0.
                            String volumeLabel = GetVolumnName(Convert.ToInt32(currentDisk.device.ToUpper().Replace(@"\\.\PHYSICALDRIVE", "")), PartitionList[i].part_index - 1);
                            if (volumeLabel != "")
                                item.nameLabel.Content = volumeLabel;
                        } else
                        {
                            item.nameLabel.Content = PartitionList[i].fsname;
                        }
                        
                        // Below 1 GiB the size is shown in MB, otherwise in GB; for example,
                        // 524288000 bytes gives 500.00MB.
                        if (PartitionList[i].part_size < 1024 * 1024 * 1024L)
                        {            
                            item.diskSizeLabel.Content = (PartitionList[i].part_size / 1024.0 / 1024.0).ToString("F2") + "MB";                
                        }
                        else
                        {
                            item.diskSizeLabel.Content = (PartitionList[i].part_size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";
                        }

                        string type;
                        // The file-system text falls back to "Unknown" when the scan gave none.
                        if (PartitionList[i].info != "")
                        {
                            type = PartitionList[i].info;
                        }
                        else
                        {
                            Format.FindDiskName(currentDisk.device.ToUpper());
                            type = "Unknown";
                        }
                        item.formatLabel.Content = type;
                        item.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(partitionItem_PreviewMouseLeftButtonUp);
                        
                        // index++ keeps the partitions in scan order below the disk.
                        DiskListView.Items.Insert(index++, item);
                        

                    }
                }

                listItem.IsEnabled = true;
            }
        }

        //get the partition size
        private ulong getPartitionSize(int DiskIndex, int PartitionIndex)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
                        "SELECT * FROM Win32_DiskPartition where DiskIndex=" + DiskIndex + "  AND index=" + PartitionIndex);
            string size="";
            ulong partitionSize = 0;
            foreach (ManagementObject queryObj in searcher.Get())
            {
                Console.WriteLine("Type:{0}", (string)queryObj["Type"]);
                Console.WriteLine("Size :{0}", (ulong)queryObj["Size"]);
                partitionSize =(ulong)queryObj["Size"];
                // Integer division truncates before F2 formatting, so 1610612735 bytes is logged
                // as 1.00GB.
                if ((ulong)queryObj["Size"] < 1024 * 1024 * 1024L)
                {
                    size = ((ulong)queryObj["Size"] / 1024 / 1024).ToString("F2") + "MB";
                }
                else
                {
                    size = ((ulong)queryObj["Size"] / 1024 / 1024 / 1024).ToString("F2") + "GB";
                }
                Console.WriteLine("size:{0}",size);
            }
            return partitionSize;
        }

        /// <summary>
        /// Selects a partition row as the recovery source. It records the row's name for
        /// RecoverProcess and its number, highlights the row, shows the save-folder step and
        /// enables Next.
        /// </summary>
        private void partitionItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            Console.Write("currentPartition index: " + (DiskListView.SelectedIndex - expandIndex) + "\n");
            // Reads the row through the list's selected index rather than through sender.
            DiskListItem listItem = DiskListView.Items[DiskListView.SelectedIndex] as DiskListItem;
            RecoverProcess.diskname = listItem.nameLabel.Content.ToString();
            try
            {
                // A label that does not parse as a 16-bit integer falls back to partition 1.
                partitionNum = Int16.Parse(listItem.partitionNum.Content.ToString());
            }
            catch
            {
                partitionNum = 1;
            }


            Color color = (Color)ColorConverter.ConvertFromString("#007aff");
            listItem.disk.Background = new SolidColorBrush(color);
            Console.WriteLine("SelectedIndex " + DiskListView.SelectedIndex);

            // setColor resets the previous highlight and repaints this row with white text.
            // preItemIndex is updated afterwards so the next click can undo this one.
            setColor();

            preItemIndex = DiskListView.SelectedIndex;

            showBackupFolderStep(true);

            BtnNext.IsEnabled = true;

            // The first WMI disk drive whose model contains the expanded disk's model is stored as
            // GlobalValues.modelname. If none matches, the value is left unchanged.
            using (ManagementClass diskDriveClass = new ManagementClass("Win32_DiskDrive"))
            using (ManagementObjectCollection instances = diskDriveClass.GetInstances())
            {
                foreach (ManagementObject disk in instances)
                {
                    if (disk["Model"].ToString().Contains(mModel))
                    {
                        GlobalValues.modelname = disk["Model"].ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Repaints the previously highlighted row white with black text and the selected row blue
        /// with white text. Any exception is swallowed, leaving only a blank console line; examples
        /// are a preItemIndex past the end of the list or a row that is not a DiskListItem.
        /// </summary>
        private void setColor()
        {
            try
            {
                if (preItemIndex >= 0)
                {
                    DiskListItem preListItem = DiskListView.Items[preItemIndex] as DiskListItem;

                    Color color = (Color)ColorConverter.ConvertFromString("#ffffff");
                    preListItem.disk.Background = new SolidColorBrush(color);
                    color = (Color)ColorConverter.ConvertFromString("#000000");
                    preListItem.nameLabel.Foreground = new SolidColorBrush(color);
                    preListItem.diskSizeLabel.Foreground = new SolidColorBrush(color);
                    preListItem.formatLabel.Foreground = new SolidColorBrush(color);
                }
                if (DiskListView.SelectedIndex >= 0)
                {
                    DiskListItem listItem = DiskListView.Items[DiskListView.SelectedIndex] as DiskListItem;
                    Color color = (Color)ColorConverter.ConvertFromString("#007aff");
                    listItem.disk.Background = new SolidColorBrush(color);
                    color = (Color)ColorConverter.ConvertFromString("#ffffff");
                    listItem.nameLabel.Foreground = new SolidColorBrush(color);
                    listItem.diskSizeLabel.Foreground = new SolidColorBrush(color);
                    listItem.formatLabel.Foreground = new SolidColorBrush(color);
                }
            }
            catch
            {
                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Shows or hides the save-path label, the disk grid, the same-device warning and Next
        /// together.
        /// </summary>
        public void showBackupFolderStep(bool isShow)
        {
            if (isShow)
            {
                pathLabel.Visibility = Visibility.Visible;
                DiskGrid.Visibility = Visibility.Visible;
                warningLabel.Visibility = Visibility.Visible;
                BtnNext.Visibility = Visibility.Visible;
            }
            else
            {
                pathLabel.Visibility = Visibility.Hidden;
                DiskGrid.Visibility = Visibility.Hidden;
                warningLabel.Visibility = Visibility.Hidden;
                BtnNext.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fills PartitionList with the partitions of the WMI disk drive whose DeviceId equals the
        /// disk's device, ignoring case. For each partition on that drive it asks for associated
        /// logical disks. Each logical disk gives an entry with its size, volume name and file
        /// system. A partition without a logical disk gets an entry built from its WMI path.
        /// Exceptions for one partition are swallowed, so that entry may be missing but the scan
        /// goes on.
        /// </summary>
        private void ScanPartition(disk_t disk)
        {
            PartitionList.Clear();
            ManagementObjectSearcher diskDriveObjs = new ManagementObjectSearcher("select * from Win32_DiskDrive");
            // Running number for partitions that have a logical disk, starting at 1. Partitions
            // without one don't advance it.
            int index = 1;
            foreach (ManagementObject diskDriveObj in diskDriveObjs.Get())
            {
                // Physical Drive information
                object deviceId = diskDriveObj.Properties["DeviceId"].Value;
                object deviceDescribe = diskDriveObj.Properties["Description"].Value;
                string findString = disk.device;

                if (deviceId.ToString().ToUpper().Equals(findString.ToUpper()))
                {

                    ManagementObjectSearcher partitionObjs = new ManagementObjectSearcher(
                            String.Format("associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition",
                            diskDriveObj.Path.RelativePath));

                    foreach (ManagementObject partitionObj in partitionObjs.Get())
                    {
                        // Partition information
                        ManagementObjectSearcher logicalDiskObjs = new ManagementObjectSearcher(String.Format("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition", partitionObj.Path.RelativePath));
                        try
                        {
                            if (logicalDiskObjs.Get().Count > 0)
                            {

                                foreach (ManagementObject logicalDisk in logicalDiskObjs.Get())
                                {
                                    // Logical information
                                    partition_t partition = new partition_t();
                                    partition.fsname = "";
                                    partition.blocksize = 0;
                                    partition.part_index = index;
                                    partition.flags = 0;
                                    partition.info = "";
                                    partition.part_offset = 0;
                                    string fileSystem = Convert.ToString(logicalDisk.Properties["FileSystem"].Value);
                                    ulong size = Convert.ToUInt64(logicalDisk.Properties["Size"].Value);
                                    string VolumeName = Convert.ToString(logicalDisk.Properties["VolumeName"].Value);
                                    partition.part_size = size;
                                    partition.part_index = index++;
                                    partition.fsname = VolumeName;
                                    partition.info = fileSystem;
                                    // A partition whose WMI Type contains "GPT" is shifted up by
                                    // one, so running numbers 1 and 2 become 2 and 3.
                                    if (partitionObj["Type"].ToString().ToUpper().Contains("GPT"))
                                    {
                                        partition.part_index++;
                                    }
                                    
                                    PartitionList.Add(partition);
                                    Console.WriteLine("FileSystem: {0}", fileSystem);
                                    Console.WriteLine("TotalSpace: {0}", size);
                                    Console.WriteLine("volumeName: {0}", VolumeName);

                                }

                            }
                            else {

                                    Console.WriteLine(partitionObj.Path.RelativePath);
                                    // Split the WMI relative path on '#', ',' and '"'. For
                                    // Win32_DiskPartition.DeviceID="Disk #1, Partition #0" the
                                    // pieces are [.., "Disk ", "1", " Partition ", "0", ""], so
                                    // pathParts[2] is the disk number and pathParts[4] is the
                                    // partition number.
                                    string[] pathParts = partitionObj.Path.RelativePath.Split(new char[] { '#', ',' ,'"'});
                                    int diskIndex = Convert.ToInt32(pathParts[2]);
                                    int partitionIndex = Convert.ToInt32(pathParts[4]);
                                    partition_t partition = new partition_t();
                                    partition.fsname = "";
                                    partition.blocksize = 0;
                                    partition.part_index = index;
                                    partition.flags = 0;
                                    partition.info = "";
                                    partition.part_offset = 0;
                                    partition.fsname = GetVolumnName(diskIndex, partitionIndex);
                                    // A partition with no logical disk takes its number from its
                                    // WMI index, counted from 1, with info "NTFS". Its label and
                                    // size come from separate WMI queries.
                                    partition.part_index = partitionIndex + 1;
                                    partition.info = "NTFS";
                                    partition.part_size = getPartitionSize(diskIndex, partitionIndex);                                  
                                    PartitionList.Add(partition);
                            }
                        }
                        catch { 
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the Win32_LogicalDiskToPartition link whose Antecedent names the disk and
        /// partition numbers and returns the volume label of its drive. It returns an empty string
        /// when no link matches or the label can't be read, for example when the drive is not
        /// ready.
        /// </summary>
        private string GetVolumnName(int diskIndex, int partitionIndex)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDiskToPartition");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                String Antecedent = queryObj["Antecedent"].ToString();
                if (Antecedent.Contains("Disk #" + diskIndex) && Antecedent.Contains("Partition #" + partitionIndex))
                {
                    String Dependent = queryObj["Dependent"].ToString();
                    // The Dependent path ends in the drive id and a closing quote, as in
                    // DeviceID="E:", so the two characters before the last one are the drive
                    // letter and colon.
                    DriveInfo driveInfo = new DriveInfo(Dependent.Substring(Dependent.Length-3, 2));
                    try
                    {
                        return driveInfo.VolumeLabel.ToString();
                    }
                    catch
                    {
                        return "";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Flattens every option of every group into option, 1 for checked and 0 otherwise, in
        /// group order and then option order. option must therefore have at least as many entries
        /// as all groups together. Returns true when at least one option is checked.
        /// </summary>
        private bool SetOption(ref byte[] option)
        {
            bool selected = false;
            int k = 0;
            for (int i = 0; i < recoveryOption.all.Length; i++)
            {
                for (int j = 0; j < recoveryOption.all[i].Length; j++)
                {
                    if (recoveryOption.all[i][j].IsChecked)
                    {
                        option[k] = 1;
                        selected = true;
                    }
                    else
                    {
                        option[k] = 0;
                    }
                    k++;
                }
            }
            return selected;
        }


        /// <summary>
        /// On the disk step, Next moves to the file-type step only when the save folder is not on
        /// the chosen disk. On the file-type step, provided at least one type is checked, it hands
        /// the job to TestDisk and swaps this page's content for RecoverProcess.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {

                if (RecoverGrid.Visibility == Visibility.Visible)
            {
                

                if (CheckSavePath() == true)
                {
                    RecoverGrid.Visibility = Visibility.Hidden;
                    FileSelectGrid.Visibility = Visibility.Visible;

                    BtnNextText.Text = recoverx.Resources.Resources.Start;
                    isNextClick = true;

                    // Without an ESD disk the Apple options are unchecked, so they can't reach the
                    // option bytes, and the group is disabled. If that group was selected, the
                    // first group is selected instead.
                    if (isSupportApple == true)
                    {
                        AppleListBoxItem.IsEnabled = true;
                    }
                    else
                    {
                        for (int i = 0; i < recoveryOption.apple.Length; i++)
                        {
                            recoveryOption.apple[i].IsChecked = false;
                        }

                        if (FileTyeListBox.SelectedItem == AppleListBoxItem)
                        {
                            FileTyeListBox.SelectedIndex = 0;
                        }
                        AppleListBoxItem.IsEnabled = false;
                    }
                }
                else {
                    showMessage(recoverx.Resources.Resources.msg_recovery_path_illegal);
                }
            }
            else
            {
                // The buffer must cover every option SetOption writes.
                byte[] option = new byte[43];
                if (SetOption(ref option))
                {
                    //set Disk
                    TestDisk.mDisk = currentDisk.device;
                    TestDisk.mSavePath = pathText.Text;
                    global_var.destination_path = pathText.Text;
                    TestDisk.mOption = option;
                    TestDisk.mPartition = partitionNum.ToString();

                    Console.WriteLine(mModel);                    

                    // The recovery page replaces this page's content, and UserControl_Loaded later
                    // puts the content back from RecoverpageObject.
                    RecoverProcess recover = new RecoverProcess();
                    this.Content = recover;
                }
                else
                {
                    showMessage(recoverx.Resources.Resources.strselecttype);
                }
            }
        }
        
        /// <summary>
        /// Shows a modeless dialog with a grey warning icon, the given text and one confirm button
        /// that closes it.
        /// </summary>
        private void showMessage(string text)
        {
            MsgDialog page = new MsgDialog();
            ModernDialog dialog = new ModernDialog();
            Button confirmBtn = new Button()
            {
                Content = recoverx.Resources.Resources.strConfirm,
                Style = new Style(typeof(Button), FindResource("PawButton") as Style)
            };
            dialog.Buttons = new Button[] { confirmBtn };
            page.MsgIcon.Data = Geometry.Parse(global_var.WrnIconData);

            Color color = (Color)ColorConverter.ConvertFromString("#ceced2");
            page.MsgIcon.Fill = new SolidColorBrush(color);
            dialog.Title = recoverx.Resources.Resources.recover;
            dialog.Content = page;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            page.MsgText.Text = text;
            confirmBtn.Click += (ss, ee) => { dialog.Close(); };
            dialog.Show();
        }

        /// <summary>
        /// Scrolls by the raw wheel delta in pixels, so one notch up with delta 120 moves the view
        /// 120 up. Marking the event handled stops inner controls from scrolling too.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// From the disk step, raises OnHomeClick if anything is subscribed. From the file-type
        /// step, returns to the disk step and leaves Next enabled only if a disk is still expanded.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            if (!isNextClick)
            {
                if (OnHomeClick != null)
                    OnHomeClick(this, e);
            }
            else
            {
                isNextClick = false;
                RecoverGrid.Visibility = Visibility.Visible;
                FileSelectGrid.Visibility = Visibility.Hidden;
                BtnNextText.Text = recoverx.Resources.Resources.next;
                if (expandIndex == -1)
                    BtnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Highlights the selected group's icon and rebuilds the option rows from
        /// recoveryOption.all for that group, in the same order, so a row's index equals its option
        /// index. Handlers are attached after IsChecked is set, so filling the rows does not write
        /// back into the options.
        /// </summary>
        private void FileTyeListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            changeImage(FileTyeListBox.SelectedIndex);

            OptionListView.Items.Clear();
            for (int i = 0; i < recoveryOption.all[FileTyeListBox.SelectedIndex].Length; i++)
            {
                FileTypeListItem item = new FileTypeListItem();
                item.TypeCheckBox.Content = recoveryOption.all[FileTyeListBox.SelectedIndex][i].name;
                item.TypeCheckBox.IsChecked = recoveryOption.all[FileTyeListBox.SelectedIndex][i].IsChecked;
                item.TypeCheckBox.Checked += TypeCheckBox_Checked;
                item.TypeCheckBox.Unchecked += TypeCheckBox_Unchecked;
                item.CaptionLabel.Content = recoveryOption.all[FileTyeListBox.SelectedIndex][i].caption;
                OptionListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Puts every group icon back to its normal image, then shows the white image for the
        /// selected group: 0 photo, 1 video, 2 document, 3 others, 4 Apple. Any other index leaves
        /// all icons normal.
        /// </summary>
        private void changeImage(int selected_index)
        {
            PhotoListBoxItemImage.Visibility = Visibility.Visible;
            PhotoListBoxItemWhiteImage.Visibility = Visibility.Hidden;
            VideoListBoxItemImage.Visibility = Visibility.Visible;
            VideoListBoxItemWhiteImage.Visibility = Visibility.Hidden;
            DocumentListBoxItemImage.Visibility = Visibility.Visible;
            DocumentListBoxItemWhiteImage.Visibility = Visibility.Hidden;
            OthersListBoxItemImage.Visibility = Visibility.Visible;
            OthersListBoxItemWhiteImage.Visibility = Visibility.Hidden;
            AppleListBoxItemImage.Visibility = Visibility.Visible;
            AppleListBoxItemWhiteImage.Visibility = Visibility.Hidden;
            switch (selected_index)
            {
                case 0:
                    PhotoListBoxItemImage.Visibility = Visibility.Hidden;
                    PhotoListBoxItemWhiteImage.Visibility = Visibility.Visible;
                    break;
                case 1:
                    VideoListBoxItemImage.Visibility = Visibility.Hidden;
                    VideoListBoxItemWhiteImage.Visibility = Visibility.Visible;
                    break;
                case 2:
                    DocumentListBoxItemImage.Visibility = Visibility.Hidden;
                    DocumentListBoxItemWhiteImage.Visibility = Visibility.Visible;
                    break;
                case 3:
                    OthersListBoxItemImage.Visibility = Visibility.Hidden;
                    OthersListBoxItemWhiteImage.Visibility = Visibility.Visible;
                    break;
                case 4:
                    AppleListBoxItemImage.Visibility = Visibility.Hidden;
                    AppleListBoxItemWhiteImage.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Walks from the checkbox up through its Grid to the row and selects that row.
        /// OptionListView.SelectedIndex then gives the option's index within the current group, and
        /// that option is cleared.
        /// </summary>
        private void TypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FileTypeListItem listItem = (FileTypeListItem)((Grid)((CheckBox)sender).Parent).Parent;
            OptionListView.SelectedItem = listItem;
            recoveryOption.all[FileTyeListBox.SelectedIndex][OptionListView.SelectedIndex].IsChecked = false;
        }

        /// <summary>
        /// Uses the same lookup as the unchecked handler, but sets the option instead of clearing
        /// it.
        /// </summary>
        private void TypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FileTypeListItem listItem = (FileTypeListItem)((Grid)((CheckBox)sender).Parent).Parent;
            OptionListView.SelectedItem = listItem;
            recoveryOption.all[FileTyeListBox.SelectedIndex][OptionListView.SelectedIndex].IsChecked = true;
        }

        /// <summary>
        /// Reloads the default options and rebuilds the visible rows by calling the selection
        /// handler directly. Any failure, such as no group being selected, is ignored.
        /// </summary>
        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            recoveryOption.LoadDefault();
            try
            {
                FileTyeListBox_SelectionChanged(FileTyeListBox.Items[FileTyeListBox.SelectedIndex], null);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Checks or clears every option in the current group, both in recoveryOption and in the
        /// row checkboxes, and does nothing for any other sender. Changing a checkbox also fires
        /// its Checked or Unchecked handler, which selects that row and writes the same value
        /// again.
        /// </summary>
        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isChecked;
                if ((Button)sender == selectAllButton)
                {
                    isChecked = true;
                }
                else if ((Button)sender == clearAllButton)
                {
                    isChecked = false;
                }
                else
                {
                    return;
                }
                for (int i = 0; i < recoveryOption.all[FileTyeListBox.SelectedIndex].Length; i++)
                {
                    recoveryOption.all[FileTyeListBox.SelectedIndex][i].IsChecked = isChecked;
                    ((FileTypeListItem)OptionListView.Items[i]).TypeCheckBox.IsChecked = isChecked;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Lets the user pick the save folder. On OK the path goes into both pathText and
        /// global_var.destination_path, while Cancel leaves both unchanged.
        /// </summary>
        private void BtnOpenDisk_Click(object sender, RoutedEventArgs e)
        {
           

            Forms.FolderBrowserDialog folderBrowser = new Forms.FolderBrowserDialog();
            if (folderBrowser.ShowDialog() == Forms.DialogResult.OK)
            {
                pathText.Text = folderBrowser.SelectedPath;
                global_var.destination_path = folderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Takes the first two characters of the save path as a drive, such as "D:" from
        /// D:\Recovered, and maps it to a physical drive. The path is rejected when that drive is
        /// the disk being recovered, and any exception, such as a path shorter than two characters,
        /// also rejects it.
        /// </summary>
        private bool CheckSavePath()
        {
            try
            {
                if (Utils.GetPhysicalDrive(pathText.Text.Substring(0, 2)).ToUpper() == currentDisk.device.ToUpper())
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the disk rows from the main window's current lists and resets the expansion
        /// marker and Next. The rebuild clears all rows, so any partition rows are removed too.
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            LoadingBar.Visibility = Visibility.Visible;
            
            DiskList = MainWindow.DiskList;
            WMIDiskNameList = MainWindow.WMIDiskNameList;
            WMIDiskSizeList = MainWindow.WMIDiskSizeList;
            WMIDiskList = MainWindow.WMIDiskList;
            AddDiskToDiskListView();
            BtnNext.IsEnabled = false;
            expandIndex = -1;
            LoadingBar.Visibility = Visibility.Hidden;
        }
    }
}
