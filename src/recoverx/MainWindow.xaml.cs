/*
 * Runs the main window of a disk recovery tool. At start-up it exits if another copy is already
 * running, picks the UI language from the OS locale, registers the About and Help link commands,
 * creates the output folder and starts a WMI watcher on physical disk drives. Disk state lives in
 * four static lists: ScanDisk fills DiskList from the native TestDisk library, and
 * updateWMIDiskList then rebuilds the other three from drive letters and WMI. Each disk arrival or
 * removal reruns both and refreshes the Recoverpage singleton, unless formatting or recovery is in
 * progress. After the window loads, a background worker deletes an old updater, compares the local
 * version with the server's, and may download and start a new updater before closing the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Interop;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using System.Management.Instrumentation;

using recoverx.Common;
using static recoverx.Common.TestDisk;
using recoverx.Resources.Helper;
using recoverx.Pages;

namespace recoverx
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
     
        //Mark Disklist to Public. Apple Apfs disklist need to get data only from FindDisk
        public static List<string> WMIDiskNameList;
        /// <summary>
        /// Parallel to WMIDiskList by index, and updateWMIDiskList fills every entry with 0.
        /// WMIDiskNameList only matches the first entries, the ones found through drive letters,
        /// because disks found only through WMI get no name.
        /// </summary>
        public static List<long> WMIDiskSizeList;
        /// <summary>
        /// Copies of the native disk_t records, rebuilt by ScanDisk from the library's linked list
        /// on every call.
        /// </summary>
        public static List<disk_t> DiskList;//for disk
        /// <summary>
        /// One entry per physical drive. MediaType holds the DriveType text for drives reached
        /// through a drive letter and is empty for drives known only to WMI.
        /// </summary>
        public static List<device_type> WMIDiskList;

        /// <summary>
        /// Used by showUpdateDialog to bring a minimized window back before the update question is
        /// asked.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Win32 show command that restores a minimized or maximized window to its normal size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;
        /// <summary>
        /// 監聽硬碟插入拔出事件
        /// </summary>
        private ManagementEventWatcher wmiEvent;


        public RelayCommand AboutWindowCommand { get; private set; }
        public RelayCommand HelpCommand { get; private set; }
        /// <summary>
        /// Order matters: InitializeComponent must run before setLanguage, which sets the names of
        /// the aboutLink and HelpLink controls. The static lists must exist before the watcher
        /// starts, because an event may call ScanDisk at once.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Another process with the same name counts as a running copy, even if it took the
            // mutex by some other path.
            bool processFound = false;
            Process current = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                int compareResult = string.Compare(process.ProcessName, current.ProcessName);

                if (process.Id != current.Id&&compareResult==0)
                {
                    processFound = true;
                    break;
                }
            }
            // With a zero timeout the wait does not block, so the check fails at once if another
            // holder owns the named mutex. Exit(0) ends the process before any disk work starts.
            if (!mutex.WaitOne(TimeSpan.Zero, true) || processFound)
            {
                System.Windows.Forms.MessageBox.Show(recoverx.Resources.Resources.Msg_Already_Running);
                System.Environment.Exit(0);
            }
            mutex.ReleaseMutex();

            // Lets Window_Closing_Alternate cancel a close while a format is running.
            this.Closing += Window_Closing_Alternate;

            GlobalValues.APPVersion = getAppVersion();

            GlobalValues.GA4tracker = new GoogleTrackerGA4();
            // Both handlers are attached here, and ModernWindow_Loaded starts the worker later, so
            // the update check runs only after the window is shown.
            ToolBoxUpdate.DoWork += ToolBoxUpdate_DoWork;
            ToolBoxUpdate.RunWorkerCompleted += ToolBoxUpdate_RunWorkerCompleted;

            setLanguage();

            DiskList = new List<disk_t>();
            WMIDiskList = new List<device_type>();
            WMIDiskNameList = new List<string>();
            WMIDiskSizeList = new List<long>();

            AboutWindowCommand = new RelayCommand((o) => openAboutWindow(o));
            LinkNavigator.Commands.Add(new Uri("cmd://aboutwindow", UriKind.Absolute), AboutWindowCommand);

            HelpCommand = new RelayCommand((o) => openHelpWindow(o));
            LinkNavigator.Commands.Add(new Uri("cmd://navigateHelp", UriKind.Absolute), HelpCommand);

            // The output folder is created on drive C at every start if it is not there. The two
            // spellings differ only in case, which Windows paths ignore.
            if (!Directory.Exists("C:\\Recovered Files"))
            {
                Directory.CreateDirectory("c:\\Recovered Files");
            }

            // A WITHIN 1 query polls every second. __InstanceOperationEvent covers creation,
            // deletion and modification of Win32_DiskDrive instances, so one watcher sees disks
            // plugged in and pulled out.
            wmiEvent = new ManagementEventWatcher(new WqlEventQuery("select * from __InstanceOperationEvent within 1 where TargetInstance isa 'Win32_DiskDrive'"));
            wmiEvent.EventArrived += new EventArrivedEventHandler(OnWMIEvent);
            wmiEvent.Start();

            // ScanDisk runs first, so DiskList is ready before the WMI lists are built.
            ScanDisk();

            updateWMIDiskList();

        }

        /// <summary>
        /// Asks the native library for its linked list of disks and copies each node's disk_t into
        /// DiskList. Each step is tried again once after a 2-second pause, and if that also fails
        /// the list stays as far as it got.
        /// </summary>
        private void ScanDisk()
        {
            TestDisk testDisk = new TestDisk();

            disk_t disk = new disk_t();

            list_disk_t list_disk = new list_disk_t();


            IntPtr pointer_new_list_disk = IntPtr.Zero;
            int skip_sector = 0;
            // Opens the disks read-only with 32K read-ahead, combining the library's two flags
            // with a bitwise OR.
            int verbose = testDisk.TESTDISK_O_RDONLY | testDisk.TESTDISK_O_READAHEAD_32K;
            // Cleared first, so a rescan replaces the old list instead of appending to it.
            DiskList.Clear();
            try
            {
                //Analysis entire partition
                pointer_new_list_disk = TestDisk.hd_parse_dll(pointer_new_list_disk, skip_sector, verbose);
                // Marshal.PtrToStructure copies the native list_disk_t node into a managed struct.
                // The walk below follows its disk and next pointers.
                list_disk = (list_disk_t)Marshal.PtrToStructure(pointer_new_list_disk, typeof(list_disk_t));
            }
            catch (Exception)
            {
                // Waits two seconds before the single retry, for example when a drive was just
                // plugged in.
                Thread.Sleep(2000);
                try
                {
                    pointer_new_list_disk = TestDisk.hd_parse_dll(pointer_new_list_disk, skip_sector, verbose);
                    list_disk = (list_disk_t)Marshal.PtrToStructure(pointer_new_list_disk, typeof(list_disk_t));
                }
                catch (Exception ex)
                {
                    // A second failure leaves the disk list empty, so the user is told why.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }

            try
            {
                // A zero disk pointer means the library found no disk, so DiskList stays empty.
                if (list_disk.disk != IntPtr.Zero)
                {
                    disk = (disk_t)Marshal.PtrToStructure(list_disk.disk, typeof(disk_t));
                    DiskList.Add(disk);

                    // Follows next pointers until one is zero. For three disks this adds the head
                    // node's disk and then two more.
                    while (list_disk.next != IntPtr.Zero)
                    {
                        list_disk = (list_disk_t)Marshal.PtrToStructure(list_disk.next, typeof(list_disk_t));
                        disk_t newdisk = (disk_t)Marshal.PtrToStructure(list_disk.disk, typeof(disk_t));
                        DiskList.Add(newdisk);
                    }
                }
            }
            catch
            {
                // A failure while walking the list is also retried once after two seconds. A
                // second failure is ignored and leaves whatever was already added.
                Thread.Sleep(2000);
                try
                {
                    if (list_disk.disk != IntPtr.Zero)
                    {
                        disk = (disk_t)Marshal.PtrToStructure(list_disk.disk, typeof(disk_t));
                        DiskList.Add(disk);

                        while (list_disk.next != IntPtr.Zero)
                        {
                            list_disk = (list_disk_t)Marshal.PtrToStructure(list_disk.next, typeof(list_disk_t));
                            disk_t newdisk = (disk_t)Marshal.PtrToStructure(list_disk.disk, typeof(disk_t));
                            DiskList.Add(newdisk);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Raised by the WMI watcher on a thread that is not the UI thread, so every change to the
        /// Recoverpage controls goes through Dispatcher.Invoke.
        /// </summary>
        public void OnWMIEvent(object sender, EventArrivedEventArgs e)
        {


            // TargetInstance is the Win32_DiskDrive object that changed, and ClassPath names the
            // event class, such as __InstanceCreationEvent for a new disk.
            PropertyData pd = e.NewEvent.Properties["TargetInstance"];
            string eventType = e.NewEvent.ClassPath.ToString();


            ManagementBaseObject mbo = pd.Value as ManagementBaseObject;
            // Events whose target is not a management object are dropped before any rescan.
            if (mbo == null) return;
            string deviceId = mbo["DeviceID"].ToString();

            // No rescan while formatting or recovering, so the lists the running job depends on
            // are not rebuilt under it.
            if (global_var.isFormating||global_var.isRecovering)
            {
                return;
            }

            Console.WriteLine("OnWMIEvent+++");

            // Shows the loading bar while the scan below runs on this thread.
            Dispatcher.Invoke(new System.Action(() =>
                {
                    Recoverpage.getInstance().LoadingBar.Visibility = Visibility.Visible;
                }));

            // The same rescan order as at start-up: native disks first, then the WMI lists, then
            // the disk list view on the recovery page.
            ScanDisk();
            updateWMIDiskList();


            /*ListBox 1, can not list Apple APFS Disk*/
            Pages.Recoverpage.getInstance().AddDiskToDiskListView();

            // Sorts out the page's state on the UI thread. The Next button is turned off first,
            // and each branch below decides whether it comes back.
            base.Dispatcher.Invoke(new System.Action(() =>
            {
                ///////////////////////////////////////////////////////////////////
                //------------Inserting New Device------------------//

                if ((eventType != null && eventType.Contains("Creation")) && Pages.Recoverpage.getInstance().FileSelectGrid.Visibility==Visibility.Visible&& Pages.Recoverpage.getInstance().isSupportApple)
                {
                    // Reached only when a disk was added while the file selection step is showing
                    // and the page supports the extra list item.
                    Pages.Recoverpage.getInstance().AppleListBoxItem.IsEnabled = true;
                }

                ///////////////////////////////////////////////////////////////////
                // ----------Removing Disk-------------//
                //------Removing the Disk that is Searching------/

                Recoverpage.getInstance().BtnNext.IsEnabled = false;

                // The page's DeviceID is the disk it is working on. When the event names that same
                // disk, the case-insensitive match sends the page back to its first step and
                // clears DeviceID and the expanded item.
                if (string.Equals(Pages.Recoverpage.getInstance().DeviceID, deviceId, StringComparison.OrdinalIgnoreCase))
                {
                    //ReplugDisk
                    Pages.Recoverpage.getInstance().RecoverGrid.Visibility = Visibility.Visible;
                    Pages.Recoverpage.getInstance().FileSelectGrid.Visibility = Visibility.Collapsed;
                    Pages.Recoverpage.getInstance().BtnNextText.Text = recoverx.Resources.Resources.next;
                    Pages.Recoverpage.getInstance().showBackupFolderStep(false);

                    Pages.Recoverpage.getInstance().expandIndex = -1;
                    Pages.Recoverpage.getInstance().DeviceID = string.Empty;
                }
                else
                {

                    // Any other disk event still collapses the expanded item. Next comes back only
                    // when the recovery grid is hidden.
                    Pages.Recoverpage.getInstance().expandIndex = -1;

                    if (Pages.Recoverpage.getInstance().RecoverGrid.Visibility == Visibility.Hidden)
                    {
                        Recoverpage.getInstance().BtnNext.IsEnabled = true;
                    }
                }

            }));

            // A refresh during recovery redraws both the recovery and the format page.
            if (global_var.isRecovering)
            {

                Recoverpage.getInstance().updateLayout();
                Format.getInstance().updateLayout();
            }

            // Hides the loading bar that was shown before the rescan.
            base.Dispatcher.Invoke(new System.Action(() =>
            {
                Recoverpage.getInstance().LoadingBar.Visibility = Visibility.Collapsed;
            }));

        }


        /// <summary>
        /// 更新HOST上的資訊
        /// </summary>
        private void updateWMIDiskList()
        {

            //WMIDiskList 去抓Win API ，可是因為遇到WIN 10/8.1 (和PC廠商的問題) 使window集不幸給出失敗的答案
            bool isNew = true;
            // All three lists are cleared together so their indexes stay in step.
            WMIDiskSizeList.Clear();
            WMIDiskNameList.Clear();
            WMIDiskList.Clear();


            //Utilize Win32 API to find disk physical ID
            foreach (var disk in DriveInfo.GetDrives())
            {
                // Get disk ID
                string physicalDrive = Utils.GetPhysicalDrive(disk.Name.Replace("\\", ""));

                // Drive letters that map to no physical drive are skipped.
                if (physicalDrive != "" && physicalDrive != null)
                {
                    // Several letters on one physical drive add only one entry. For C: and D: on
                    // the same disk, the entry keeps C:'s name and media type.
                    foreach (device_type device in WMIDiskList)
                    {
                        if (device.DeviceID == physicalDrive)
                        {
                            isNew = false;
                        }
                    }
                    if (isNew)
                    {
                        WMIDiskList.Add(new device_type { DeviceID = physicalDrive, MediaType = disk.DriveType.ToString() });
                        WMIDiskNameList.Add(disk.Name);
                        WMIDiskSizeList.Add(0);
                    }
                    // Reset for the next drive letter.
                    isNew = true;
                }
            }

            //Win32_DiskDrive：實體焼S驅動器 
            using (ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
            {
                //Physical Disk Number, need to match with DeviceID 
                List<string> diskIds = diskSearcher.Get().OfType<ManagementObject>().Select(o => o.Properties["DeviceID"].Value.ToString()).ToList();

                // Adds physical drives that have no drive letter, such as a blank or unformatted
                // disk. They get an empty media type and no name.
                for (int i = 0; i < diskIds.Count; i++)
                {
                    bool exists = false;
                    for (int j = 0; j < WMIDiskList.Count; j++)
                    {
                        // A WMI DeviceID counts as known when it contains an ID already in the
                        // list, so drives found through letters are not added twice.
                        if (diskIds[i].Contains(WMIDiskList[j].DeviceID))
                        {
                            exists = true;
                            break;
                        }

                    }
                    if (exists == false)
                    {
                        WMIDiskList.Add(new device_type { DeviceID = diskIds[i], MediaType = "" });
                        WMIDiskSizeList.Add(0);
                    }
                }
            }

        }



        /// <summary>
        /// Opens the About dialog without blocking the window, and only one at a time:
        /// global_var.aboutIsShow is set when the dialog opens and cleared when it closes.
        /// </summary>
        private void openAboutWindow(object o)
        {



            // A second request while the dialog is open does nothing, and no tracking event is
            // sent for it.
            if (global_var.aboutIsShow)
            {
                return;
            }
            else
            {

                Pages.About about = new Pages.About();
                ModernDialog dialogAbout = new ModernDialog();

                /*Add BUTTONS to the Dialog */

                Button optionOK = new Button
                {
                    Content = recoverx.Resources.Resources.strConfirm,
                    Style = new System.Windows.Style(typeof(Button), FindResource("PawButton") as Style)
                };

                dialogAbout.Title = recoverx.Resources.Resources.strAbout;
                dialogAbout.Content = about;
                dialogAbout.SizeToContent = SizeToContent.WidthAndHeight;

                // The Closed handler clears the flag however the dialog is closed, whether by OK
                // or by the window's own close button.
                dialogAbout.Closed += (ss, ee) =>
                {

                    if (global_var.aboutIsShow == true)
                    {
                        global_var.aboutIsShow = false;

                    }
                };

                optionOK.Click += (ss, ee) =>
                {
                    dialogAbout.Close();
                };

                dialogAbout.Buttons = new Button[] { optionOK };
                dialogAbout.Show();
            }

            // Set after Show returns, because Show does not wait for the dialog to close.
            global_var.aboutIsShow = true;

            //GA4 tracking event 
            try
            {
                // Tracking is sent only when the dialog actually opens. A failure is written to
                // the console and never reaches the user.
                GlobalValues.GA4tracker.trackEventAsync(EventName.setting, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                {
                    {EventParameter.setting, Setting.about }
                });


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the online manual in the default browser and sends a tracking event. A failure is
        /// only written to the console.
        /// </summary>
        private void openHelpWindow(object o)
        {
            try
            {
                Process.Start("https://www.vendor.example/Manual/recoverx");
                GlobalValues.GA4tracker.trackEventAsync(EventName.setting, ref GlobalValues.parameters, GlobalValues.user, new Dictionary<string, string>
                    {
                        {EventParameter.setting, Setting.help }
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }


        }

        /// <summary>
        /// DoWork runs on a pool thread. RunWorkerCompleted runs back on the UI thread, because the
        /// worker is started from the Loaded handler on that thread.
        /// </summary>
        BackgroundWorker ToolBoxUpdate = new BackgroundWorker();
        private void ToolBoxUpdate_DoWork(object sender, DoWorkEventArgs e)
        {

            string directoryPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Deletes an updater left in the program folder by an earlier update, before the
            // version check that may download a new one.
            if (System.IO.File.Exists(directoryPath + "\\update.exe"))
            {
                System.IO.File.Delete(directoryPath + "\\update.exe");
            }
        }

        /// <summary>
        /// Checks for a newer version on the server. If one exists and the user agrees, it
        /// downloads the updater, starts it and closes this window.
        /// </summary>
        private void ToolBoxUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool result = false;
            string out_version = "";
            string out_checksum = "";
            string nowVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            int lastDot = nowVersion.LastIndexOf('.');
            nowVersion = nowVersion.Substring(0, lastDot);

            // Fills the server's version and checksum through the two ref strings, and either may
            // come back empty.
            Utils.readWebXml(ref out_version, ref out_checksum);

            // If either value is empty, nothing is offered.
            if (out_version == "" | out_checksum == "")
            {
                result = false;
            }
            else if (nowVersion != out_version)
            {
                // Compares part by part as integers. For local 1.10.2 and server 1.11.0, the major
                // parts are equal and 11 > 10, so an update is offered. A lower server version is
                // never offered.
                string[] nowParts = nowVersion.Split('.');
                string[] serverParts = out_version.Split('.');

                //試驗版本為0.XX.X   release版本為1.XX..X x.測試版 (ex. 35,36  1.正式版(ex. 1.1,1.2)

                if ((int.Parse(serverParts[0]) > int.Parse(nowParts[0])))
                {
                    result = true;
                }
                else if ((int.Parse(serverParts[0]) == int.Parse(nowParts[0])))
                {
                    //serverParts maybe 1.01.4 or 1.10.0
                    if ((int.Parse(serverParts[1]) > int.Parse(nowParts[1])))
                    {
                        result = true;
                        // The reminder flag is set only for minor or patch updates, not when the
                        // major part is higher.
                        global_var.SWUpgradeReminderIsShow = true;

                    }
                    // The third part counts only when the server gives one, e.g. 1.10.1 over 1.10.0.
                    else if ((int.Parse(serverParts[1]) == int.Parse(nowParts[1])) && serverParts.Length > 2 && (int.Parse(serverParts[2]) > int.Parse(nowParts[2])))
                    {
                        result = true;
                        global_var.SWUpgradeReminderIsShow = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            if (result)
            {
                // The dialog is called through this static delegate, and the download only starts
                // if it returns true.
                delegateToolBoxUpgrade = showUpdateDialog;

                if (delegateToolBoxUpgrade() == true)
                {
                    string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    //Url path download and saved path
                    string url = "https://www.vendor.example/Firmware/RecoveRx/";
                    string fileName = "Update.exe";

                    //downLoading File
                    try
                    {
                        WebClient client = new WebClient();
                        // The download blocks the UI thread until it finishes. It overwrites
                        // Update.exe in the program folder.
                        client.DownloadFile(url + fileName, path + "\\" + fileName);

                        // Starts the file just downloaded. Windows ignores case in file names, so
                        // update.exe and Update.exe are the same file.
                        Process.Start(path + "\\update.exe");
                        GC.Collect();
                        // Closing runs Window_Closing_Alternate and then ModernWindow_Closed,
                        // which ends the process while the updater runs.
                        Close();
                    }
                    catch (Exception ex)
                    {
                        // A failed download leaves the program running as before the question.
                        Console.WriteLine(ex.ToString());
                        // Undoes the Topmost that showUpdateDialog set, since the confirm path
                        // left it on.
                        this.Topmost = false;
                    }
                }
            }
        }

        private delegate bool DelegateToolBoxUpgrade();

        private static DelegateToolBoxUpgrade delegateToolBoxUpgrade;

        /// <summary>
        /// Asks whether to update and returns the user's answer. The window is brought to the front
        /// so the modal question is not hidden.
        /// </summary>
        private bool showUpdateDialog()
        {

            // A minimized window is restored both through WPF and through the Win32 handle, then
            // shown.
            if (WindowState != WindowState.Normal)
            {
                WindowState = WindowState.Normal;

                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                ShowWindow(hwnd, SW_RESTORE);

                this.Show();
            }
            // Topmost stays on after the question. The cancel handler turns it off, and on confirm
            // it is turned off only if the download fails.
            Topmost = true;

            MsgDialog msgPage = new MsgDialog();
            ModernDialog updateDialog = new ModernDialog();
            Button confirmButton = new Button
            {
                Content = recoverx.Resources.Resources.strConfirm,
                Style = new System.Windows.Style(typeof(Button), FindResource("PawButton") as Style)
            };
            Button cancelButton = new Button
            {
                Content = recoverx.Resources.Resources.strCancel,
                Style = new System.Windows.Style(typeof(Button), FindResource("PawButton") as Style)
            };


            updateDialog.Title = recoverx.Resources.Resources.strSwUpdate;
            msgPage.MsgText.Text = recoverx.Resources.Resources.Msg_SwUpdate_Query;

            updateDialog.Content = msgPage;

            updateDialog.SizeToContent = SizeToContent.WidthAndHeight;

            updateDialog.HorizontalContentAlignment = HorizontalAlignment.Center;
            // Buttons are listed with Cancel before Confirm.
            updateDialog.Buttons = new Button[] { cancelButton, confirmButton };

            // Cancel also clears the reminder flag that the version check may have set.
            cancelButton.Click += (ss, ee) =>
            {
                updateDialog.DialogResult = false;
                global_var.SWUpgradeReminderIsShow = false;
                this.Topmost = false;
                updateDialog.Close();
            };

            confirmButton.Click += (ss, ee) =>
            {
                updateDialog.DialogResult = true;
                updateDialog.Close();
            };

            // ShowDialog blocks until one of the buttons closes the dialog and sets DialogResult.
            updateDialog.ShowDialog();

            return updateDialog.DialogResult.Value;
        }

        /// <summary>
        /// Cancels any close while global_var.isFormating is true, which also blocks the close
        /// after an update download.
        /// </summary>
        private void Window_Closing_Alternate(object sender, CancelEventArgs e)
        {

            if (global_var.isFormating == true)//If disk is formating
            {
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// Stops the WMI watcher so no more disk events arrive, then ends the whole process,
        /// including any worker threads still running.
        /// </summary>
        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            wmiEvent.Stop();

            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Maps the installed OS UI culture to one of the supported resource cultures, with en-US
        /// as the fallback.
        /// </summary>
        private void setLanguage()
        {
            // InstalledUICulture is the language Windows was installed with, not the user's format
            // settings. Lower-casing lets the checks below use lower-case text.
            string locale = System.Globalization.CultureInfo.InstalledUICulture.Name.ToLower();//use os locale
            string shortcut = "";

            // Checks run in order, and the first match wins. zh-hk maps to the traditional Chinese
            // resources, and de-at matches de- and gives de.
            if (locale.Contains("zh-tw") || locale.Contains("zh-hant") || locale.Contains("zh-hk"))
            {
                shortcut = "zh-TW";
            }
            else if (locale.Contains("de-") || locale.Equals("de"))
            {
                shortcut = "de";
            }
            else if (locale.Contains("es-") || locale.Equals("es"))
            {
                shortcut = "es";
            }
            else if (locale.Contains("fr-") || locale.Equals("fr"))
            {
                shortcut = "fr";
            }
            else if (locale.Contains("ja-") || locale.Equals("ja"))
            {
                shortcut = "ja";
            }
            else if (locale.Contains("ko-") || locale.Equals("ko"))
            {
                shortcut = "ko";
            }
            else if (locale.Contains("pt-") || locale.Equals("pt"))
            {
                shortcut = "pt";
            }
            else if (locale.Contains("ru-") || locale.Equals("ru"))
            {
                shortcut = "ru";
            }
            else if (locale.Contains("tr-") || locale.Equals("tr"))
            {
                shortcut = "tr";
            }
            else if (locale.Contains("zh-cn") || locale.Contains("zh-hans"))
            {
                shortcut = "zh-CN";
            }
            else
            {
                // Any locale that matches none of the checks, such as it-it, falls back to
                // English.
                shortcut = "en-US";
            }


            //這行可使底層偵測到系統預設的語言
            recoverx.Resources.Resources.Culture = new CultureInfo(shortcut);
            //set the starting language
            CulturesHelper.ChangeCulture(new CultureInfo(shortcut));


            // The two menu link names are set here because they come from the resource culture
            // just chosen.
            aboutLink.DisplayName = recoverx.Resources.Resources.strAbout;
            HelpLink.DisplayName = recoverx.Resources.Resources.strHelp;

        }

        ///<summary>
        ///取得執行檔本機版本號
        ///</summary>
        private string getAppVersion()
        {
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            //always save test version first
            int lastDot = version.LastIndexOf('.');
            version = version.Substring(0, lastDot);

            int lastPart = int.Parse(version.Substring(version.LastIndexOf('.') + 1));
            if (lastPart == 0)
            {
                version = version.Substring(0, version.LastIndexOf('.'));
            }

            return version;

        }

        /// <summary>
        /// Named after the assembly's CodeBase, so copies started from the same path share one
        /// mutex. It is created when the class is first used, before the constructor checks it.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().CodeBase);
        /// <summary>
        /// Starts the update worker only once the window has loaded.
        /// </summary>
        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBoxUpdate.RunWorkerAsync();
        }
    }
}

namespace recoverx.Properties
{
    /// <summary>
    /// Looks up resources for recoverx.Properties.Resources. Setting Culture overrides the thread's
    /// UI culture for lookups through this class.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use and then kept for later lookups.
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("recoverx.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   針對使用這個強類型資源類別的所有資源查閱，
        ///   覆寫目前執行緒的 CurrentUICulture 屬性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                // Null until set, and then the manager uses the current thread's UI culture.
                return resourceCulture;
            }
            set
            { 
                resourceCulture = value;
            }
        }
       
    }
}



namespace recoverx.Properties
{


    /// <summary>
    /// Per-user settings for the program, read and written through the Default instance.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Synchronized wraps the one shared instance so several threads can use it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// A user-scoped culture with a default of en-US, kept per user once the settings are
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public global::System.Globalization.CultureInfo DefaultCulture
        {
            get
            {
                return ((global::System.Globalization.CultureInfo)(this["DefaultCulture"]));
            }
            set
            {
                this["DefaultCulture"] = value;
            }
        }

        /// <summary>
        /// A user-scoped string setting kept per user once the settings are saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CountryCode
        {
            get
            {
                return ((string)(this["CountryCode"]));
            }
            set
            {
                this["CountryCode"] = value;
            }
        }
    }
}
