/*
 * Main window of a WPF tool with three tabs, for recovering files from removable disks, formatting
 * them and locking memory cards, that reacts whenever a disk drive is attached or removed. The
 * constructor wires four BackgroundWorkers and two one-second DispatcherTimers, then starts a WMI
 * watcher on Win32_DiskDrive instance events. OnWMIEvent runs off the UI thread and uses the
 * selected tab index to decide which worker rescans and which timer runs. Control changes from
 * that thread go through Dispatcher.Invoke. The workers' DoWork methods call into TestDisk,
 * CardLock and the format routine, and their completion handlers then update the window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Management;

namespace RecoveRx
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        //USB Device Detect from Message
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        private const int WM_FILE_RECOVER = 28673;
        private const int WM_RECOVERY_INFO = 28674;
        private const int WM_FINISH = 28675;
        private const int WM_FIND_BLOCKSIZE = 28676;

        //Supported USB Memory Type
        private const int SD_CARD = 0;
        private const int CF_CARD = 1;
        private const int MMC_CARD = 2;

        //USB Event Type
        private const int CARD_READER_IN = 1; //for reader
        private const int CARD_IN = 2;

        //Status
        private const int CARD_LockOnErr = -2;
        private const int CARD_LockOffErr = -1;
        private const int CARD_Leave = 0;
        private const int CARD_LockOn = 1;
        private const int CARD_LockOff = 2;
        private const int CARD_Unlock = 3;
        private const int CARD_NotSupport = 4;

        //Variable for Recovery
        private List<VolumeInfo> USBVolumeList;
        private List<TestDisk.disk_t> DiskList;
        private List<TestDisk.device_type> WMIDiskList;
        private List<TestDisk.partition_t> PartitionList;
        /// <summary>
        /// These hold the user's chosen disk and partition, and RecoveryWorker_DoWork passes them
        /// straight to TestDisk.Recovery, so both must be set before that worker starts.
        /// </summary>
        private TestDisk.disk_t currentDisk;
        private TestDisk.partition_t currentPartition;
        private RecoveryOption recoveryOption;
        private ManagementEventWatcher wmiEvent;
        private int[] CalculateRecoveryResult;
        private Dictionary<string, int> RecoveryFiles = new Dictionary<string, int>();
        private int recoveryStep; //Step mangement
        private int formatCardType;
        /// <summary>
        /// Read by OnWMIEvent on the WMI thread: 0 triggers the recovery rescan, 1 the format-tab
        /// reset and 2 the card-lock scan.
        /// </summary>
        private int selectedTabIndex;
        private bool isOptimizedFormat;
        private bool isCompleteFormat;
        private bool isFindBlockSize;
        private string recoveryDirectory;
        private List<String> recoveryDirectoryPreArray;
        private List<String> recoveryDirectoryArray;
        /// <summary>
        /// The workers are created with the window, but their handlers are attached only in the
        /// constructor, so nothing may start them before the constructor finishes.
        /// </summary>
        private BackgroundWorker RecoveryWorker = new BackgroundWorker();
        private BackgroundWorker FormatWorker = new BackgroundWorker();
        private BackgroundWorker Recovery_Scan_Worker = new BackgroundWorker();
        private BackgroundWorker CardLock_Scan_Worker = new BackgroundWorker();

        /// <summary>
        /// Three slots that CardLock.CheckCardReaderIn fills in place through a ref argument, on
        /// the card-lock worker thread.
        /// </summary>
        private CardLock.CardInfo[] cardInfo = new CardLock.CardInfo[3];
        private string PW = "";
        private string ComPW = "";
        /// <summary>
        /// Both timers tick once a second after the constructor sets their Interval, and OnWMIEvent
        /// switches between them according to the active tab.
        /// </summary>
        private DispatcherTimer passwordCheckTimer = new DispatcherTimer();
        private DispatcherTimer diskLabelTimer = new DispatcherTimer();

        private Grid[] recovery_step_grid;

        /// <summary>
        /// P/Invoke binding to RtlZeroMemory in Kernel32, which sets size bytes starting at dest to
        /// zero.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory")]
        static extern void ZeroMemory(IntPtr dest, int size);

        public MainWindow()
        {
            // InitializeComponent must run first, because every later step touches named controls
            // defined in the XAML.
            InitializeComponent();
            USBVolumeList = new List<VolumeInfo>();
            DiskList = new List<TestDisk.disk_t>();
            PartitionList = new List<TestDisk.partition_t>();
            // The duplicate-instance check runs before the folder is created and the WMI watcher
            // starts, so a second copy exits before doing either.
            ScanProcess();
            CreateRecoveredFolder();
            expandIndex = -1;
            recoveryStep = 0;
            recovery_step_grid = new Grid[5];
            recovery_step_grid[0] = Step1_Grid;
            recovery_step_grid[1] = Step2_Grid;
            recoveryOption = new RecoveryOption();
            recoveryOption.LoadDefault();
            RecoveryWorker.DoWork += new DoWorkEventHandler(RecoveryWorker_DoWork);
            RecoveryWorker.WorkerSupportsCancellation = true;
            FormatWorker.DoWork += new DoWorkEventHandler(FormatWorker_DoWork);
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and ProgressChanged is what drives the format progress bar.
            FormatWorker.WorkerReportsProgress = true;
            FormatWorker.ProgressChanged += new ProgressChangedEventHandler(FormatWorker_ProgressChanged);
            FormatWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FormatWorker_RunWorkerCompleted);
            CardLock_Scan_Worker.DoWork += new DoWorkEventHandler(CardLock_Scan_Worker_DoWork);
            CardLock_Scan_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CardLock_Scan_Worker_RunWorkerCompleted);
            CardLock_Scan_Worker.WorkerSupportsCancellation = true;
            Recovery_Scan_Worker.DoWork += new DoWorkEventHandler(Recovery_Scan_Worker_DoWork);
            Recovery_Scan_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Recovery_Scan_Worker_RunWorkerCompleted);
            passwordCheckTimer.Tick += new EventHandler(passwordCheckTimer_Tick);
            passwordCheckTimer.Interval = new TimeSpan(0, 0, 1);
            diskLabelTimer.Tick += new EventHandler(CheckDiskLabelTimer_Tick);
            diskLabelTimer.Interval = new TimeSpan(0, 0, 1);
            wmiEvent = new ManagementEventWatcher();
            // __InstanceOperationEvent covers the creation, deletion and modification of any
            // Win32_DiskDrive instance. "within 1" makes WMI poll every second, so an arrival or
            // removal can be noticed up to about a second late.
            WqlEventQuery query = new WqlEventQuery("select * from __InstanceOperationEvent within 1 where TargetInstance isa 'Win32_DiskDrive'");
            wmiEvent.EventArrived += new EventArrivedEventHandler(OnWMIEvent);
            wmiEvent.Query = query;
            // Start delivers events asynchronously, and EventArrived is raised on a thread-pool
            // thread, which is why OnWMIEvent marshals its UI work through the Dispatcher.
            wmiEvent.Start();
            // The captions are replaced with strings from a fresh Language instance before the
            // window is shown, so the XAML text never appears once the window is visible.
            MultiLanguage();
            this.Show();
        }

        private void MultiLanguage()
        {
            Language language = new Language();
            RecoverTabItem.Header = language.Main_recovery;
            FormatTabItem.Header = language.Main_format;
            CardLockTabItem.Header = language.Main_lockSD;
            ExitButton.Content = language.Rec_exit;
            NextButton.Content = language.Rec_next;
            PreviousButton.Content = language.Rec_back;
            TitleLabel.Content = language.Rec_step1Msg;
            step3_message_Label.Content = language.Rec_savePathMsg;
            selectAllButton.Content = language.Rec_selectAll;
            clearAllButton.Content = language.Rec_clearAll;
            defaultButton.Content = language.Rec_selectDefault;
            PhotoListBoxItemText.Text = language.Rec_photo;
            VideoListBoxItemText.Text = language.Rec_video;
            DocumentListBoxItemText.Text = language.Rec_document;
            OthersListBoxItemText.Text = language.Rec_others;
            step4_title_label4.Content = language.Rec_parName;
            step4_title_label1.Content = language.Rec_elapTime;
            step4_title_label2.Content = language.Rec_estiTime;
            step4_title_label5.Content = language.Rec_savePath;
            volumeLabel.Content = language.For_disk;
            sizeLabel.Content = language.For_size;
            diskLabel.Content = language.For_label;
            OptRadioButton.Content = language.For_opt;
            ComRadioButton.Content = language.For_com;
            formatButton.Content = language.For_format;
            passwordLabel.Content = language.Lock_PW;
            ConfirmPasswordLabel.Content = language.Lock_ComPW;
        }

        //Scanning Process Instance for Err Msg
        private void ScanProcess()
        {
            Language language = new Language();
            int count = 0;
            Process[] p = Process.GetProcesses();
            foreach (Process proc in p)
            {
                // Process.GetProcesses includes the current process, so one match is expected.
                // Example: with two copies running, the first match takes count from 0 to 1 and
                // the second sees count 1 > 0, shows the warning and exits. Names containing
                // vshost are skipped so a debugger host process is not counted.
                if (proc.ProcessName.Contains("RecoveRx") && !(proc.ProcessName.Contains("vshost")))
                {
                    if (count > 0)
                    {
                        MessageBox.Show(language.Main_open,
                                        language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        // Environment.Exit ends the process at once, so the constructor never
                        // continues past ScanProcess in a duplicate instance.
                        Environment.Exit(Environment.ExitCode);
                    }
                    count++;
                }
            }
        }

        private void CreateRecoveredFolder()
        {
            // Windows paths are case-insensitive, so the checked path and the created path name
            // the same folder. The folder is created only when it is missing.
            if (!Directory.Exists(@"C:\Recovered Files"))
            {
                Directory.CreateDirectory(@"c:\Recovered Files");
            }
        }
 
        //WMI Event Detect
        public void OnWMIEvent(object sender, EventArrivedEventArgs e)
        {
            // Any event that carries a TargetInstance triggers a rescan; arrival, removal and
            // modification are treated alike.
            PropertyData pd = e.NewEvent.Properties["TargetInstance"];
            if (pd != null)
            {
                // The IsBusy check drops events that arrive while a scan is still running, because
                // calling RunWorkerAsync on a busy worker throws InvalidOperationException.
                if (!CardLock_Scan_Worker.IsBusy && selectedTabIndex == 2)
                {
                    // On the card-lock tab, the card scan starts, the disk-label timer stops and
                    // the password-check timer is made to run.
                    CardLock_Scan_Worker.RunWorkerAsync();
                    if (diskLabelTimer.IsEnabled)
                    { 
                        diskLabelTimer.Stop();
                    }
                    if (!passwordCheckTimer.IsEnabled)
                    {
                        passwordCheckTimer.Start();
                    }
                }
                // On the recovery tab, both timers stop before the disk rescan starts, so neither
                // tick handler runs during recovery.
                if (!Recovery_Scan_Worker.IsBusy && selectedTabIndex == 0)
                {
                    if (diskLabelTimer.IsEnabled)
                    {
                        diskLabelTimer.Stop();
                    }
                    if (passwordCheckTimer.IsEnabled)
                    {
                        passwordCheckTimer.Stop();
                    }
                    Recovery_Scan_Worker.RunWorkerAsync();
                }
                // On the format tab, the form goes back to its initial state: no card type chosen,
                // optimized format selected, default label text, Format button disabled and
                // progress at 0%.
                if (!FormatWorker.IsBusy && selectedTabIndex == 1)
                {
                    if (passwordCheckTimer.IsEnabled)
                    {
                        passwordCheckTimer.Stop();
                    }
                    if (!diskLabelTimer.IsEnabled)
                    {
                        diskLabelTimer.Start();
                    }
                    // Each change is a separate synchronous Dispatcher.Invoke at Background
                    // priority, so this WMI thread waits for each one to run on the UI thread in
                    // turn, in the order written.
                    Language language = new Language();
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        volumeLabel.Visibility = Visibility.Hidden;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        sizeLabel.Visibility = Visibility.Hidden;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        diskSizeLabel.Content = language.For_selectDisk;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        Grid2.Visibility = Visibility.Hidden;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        Grid3.Visibility = Visibility.Hidden;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        Grid4.Visibility = Visibility.Hidden;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        SDRadioButton.IsChecked = false;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        CFRadioButton.IsChecked = false;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        MMCRadioButton.IsChecked = false;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        volumnLabelTextBox.Text = "GALVONIA";
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        OptRadioButton.IsChecked = true;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        ComRadioButton.IsChecked = false;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        formatButton.IsEnabled = false;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        formatProgressBar.Value = 0;
                        return null;
                    }, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        percentLabel.Content = "0%";
                        return null;
                    }, null);
                    // GetUSBStorage runs last, on the UI thread, after the reset has finished, so
                    // the disk list is refilled into an already cleared form.
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                    {
                        GetUSBStorage();
                        return null;
                    }, null);
                }
            }
        }

        /// <summary>
        /// This runs on a worker thread. The list is cleared and disabled through the Dispatcher
        /// before ScanDisk, so no stale entry can be picked while the scan is in progress.
        /// </summary>
        private void Recovery_Scan_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate { DiskListView.Items.Clear(); return null; }), null);
            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate { DiskListView.IsEnabled = false; return null; }), null);
            ScanDisk();

        }

        /// <summary>
        /// RunWorkerCompleted is raised on the UI thread because the worker was created there. The
        /// list is re-enabled only after AddDiskToDiskListView has refilled it.
        /// </summary>
        private void Recovery_Scan_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddDiskToDiskListView();
            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate { DiskListView.IsEnabled = true; return null; }), null);
        }

        private void FormatWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            formatProgressBar.Value = e.ProgressPercentage;
            // The percentage is taken relative to the bar's Maximum and truncated by the int cast.
            // Example: Maximum 100 and value 37 give "37%"; Maximum 200 and value 75 give 37.5,
            // shown as "37%".
            percentLabel.Content = (int)(formatProgressBar.Value / formatProgressBar.Maximum * (100)) + "%";
        }

        private void FormatWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Argument must be a string array with at least two elements. FormatMain's bool
            // result becomes e.Result for the completion handler.
            string[] formatArguments = (string[])e.Argument;
            e.Result = FormatMain(formatArguments[0], formatArguments[1]);
        }

        private void FormatWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            Language language = new Language();
            // e.Result is unboxed as the bool set in FormatWorker_DoWork. MessageBox.Show blocks,
            // so FormatUISetting(true) runs only after the user dismisses the message.
            bool result = (bool)e.Result;
            if (result)
            {
                System.Windows.MessageBox.Show(language.For_success, language.For_title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                System.Windows.MessageBox.Show(language.For_fail, language.For_title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            FormatUISetting(true);
        }

        private void RecoveryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Step2 Argument
            recoveryDirectory = (string)e.Argument;
            // SetOption fills this 37-byte buffer through a ref argument from the current options.
            // TestDisk.Recovery then blocks this worker thread until it returns.
            byte[] settings = new byte[37];
            SetOption(ref settings);
            TestDisk.Recovery(currentDisk, currentPartition, recoveryDirectory, settings);
        }

        private void RecoveryWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void CardLock_Scan_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // cardInfo is filled in place, and the integer status is passed back through e.Result
            // to the completion handler on the UI thread.
            int result = CardLock.CheckCardReaderIn(ref cardInfo);
            e.Result = result;
        }
    }
}
