/*
 * Runs one recovery and tracks it until it ends. The constructor records which TSRecoveRx.*
 * folders already exist, starts the engine's Recovery() on its own thread and then polls the
 * engine once a second on the UI thread. A run ends in one of three ways: a failed start, the
 * engine reporting completion, or the user confirming Stop. Each of these halts the polling timer,
 * turns the last found-files string into per-category counts in GlobalValues and starts the
 * background worker. That worker repairs container files in the folders the run created, sends one
 * statistics event per counted file, and then replaces the page content with the result page.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using recoverx.Common;
using recoverx.Resources;
using recoverx.Main;
using System.Collections.Generic;

namespace recoverx.Pages
{
    public partial class RecoverProcess : UserControl
    {
        /// <summary>
        /// Polls the engine every second; whether it is still enabled tells the Stop handler if the
        /// run has already ended.
        /// </summary>
        DispatcherTimer progressTimer;
        
        /// <summary>
        /// True when the run ended by the user stopping or by a failed start, false when the engine
        /// reported completion; the completion handler picks the "T" or "F" result argument from
        /// it.
        /// </summary>
        public bool stopflag { get; set; }
        /// <summary>
        /// Runs the repair and the statistics loop off the UI thread; calling RunWorkerAsync while
        /// it is busy throws, so only one end path may start it.
        /// </summary>
        private readonly BackgroundWorker GA4trackCountWorker = new BackgroundWorker();
        /// <summary>
        /// Folder paths are compared case-insensitively, matching how Windows treats paths; the
        /// constructor fills this before the engine starts.
        /// </summary>
        private HashSet<string> preExistingRecupDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public RecoverProcess()
        {
            InitializeComponent();
            // Snapshot existing TSRecoveRx.* folders BEFORE launching
            // TestDisk.Recovery(), so RepairRecoveredOfficeFiles() can restrict
            // its scan to only the folder(s) the current run produces.
            preExistingRecupDirs = SnapshotRecupDirs(TestDisk.mSavePath);

            // Recovery() runs on a plain thread so the UI thread stays free for the timer ticks; a
            // true return leaves the end of the run to the tick handler or the Stop button.
            Thread recoveryThread = new Thread(() =>
            {
                // A run that never started ends as a stop with nothing found, instead of waiting
                // for the engine.
                if (!TestDisk.Recovery())
                {
                    // Dispatcher.Invoke moves this end path onto the UI thread, where the timer,
                    // the static fileFindType and the other worker starts are handled.
                    Dispatcher.Invoke(() =>
                    {
                        stopflag = true;
                        progressTimer.Stop();
                        // Clearing the found-types string makes every category count zero: ""
                        // splits into one empty entry with no colon, so CalculateFileCount adds
                        // nothing.
                        fileFindType = "";
                        CalculateFileCounts();
                        // Starting the worker from the UI thread means RunWorkerCompleted is
                        // raised back on the UI thread, where it can swap the page content.
                        GA4trackCountWorker.RunWorkerAsync();
                    });
                }
            });
            recoveryThread.Start();

            progressTimer = new DispatcherTimer();
            // One-second interval; each tick reads the engine's status buffers once.
            progressTimer.Interval = new TimeSpan(0, 0, 1);
            progressTimer.Tick += progressTimer_Tick;
            progressTimer.Start();

            // Shows the static diskname as it stands when the page is built; later changes to it
            // are not shown.
            DiskName.Content = RecoverProcess.diskname;
            // Marks a run in progress; the result page shows its counts only while this is true,
            // and its Done button clears it.
            global_var.isRecovering = true;

            // The worker repairs files and sends per-file statistics off the UI thread; it is
            // started from only one place per run: the stop path, the completion path or a failed
            // start.
            GA4trackCountWorker.DoWork += new DoWorkEventHandler(GA4trackCountWorker_DoWork);
            GA4trackCountWorker.WorkerReportsProgress = true;
            GA4trackCountWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GA4trackCountWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on a pool thread, so the Stop button is disabled through the dispatcher because
        /// controls may only be touched on the UI thread; the repair finishes before any counts are
        /// sent.
        /// </summary>
        private void GA4trackCountWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                BtnStop.IsEnabled = false;
            });
            // The repair catches all its own errors, so a repair failure never skips the
            // statistics below.
            RepairRecoveredOfficeFiles();
            try
            {
                // Sends one event per recovered file of each category. A count of 3 sends 3
                // events, and a count of 0 sends none.
                for (int i = 0; i < GlobalValues.pic_count; ++i)
                {
                    // All five loops share one try, so an exception from any call ends the
                    // remaining events and is only written to the console.
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryfiletypecount, RecoveryFiletypeCount.piccount }
                        });
                }
                for (int i = 0; i < GlobalValues.video_count; ++i)
                {
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryfiletypecount, RecoveryFiletypeCount.videocount }
                        });
                }
                for (int i = 0; i < GlobalValues.doc_count; ++i)
                {
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryfiletypecount, RecoveryFiletypeCount.doccount }
                        });
                }
                for (int i = 0; i < GlobalValues.other_count; ++i)
                {
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryfiletypecount, RecoveryFiletypeCount.othercount }
                        });
                }
                for (int i = 0; i < GlobalValues.apple_count; ++i)
                {
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryfiletypecount, RecoveryFiletypeCount.applecount }
                        });
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// Runs back on the UI thread after DoWork; it re-enables Stop and replaces this control's
        /// whole content with the shared result page, passing "T" for a stopped run and "F" for a
        /// completed one.
        /// </summary>
        private void GA4trackCountWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BtnStop.IsEnabled = true;
            if (stopflag)
            {
                this.Content = RecoverResult.getRecoverResult("T");
            }
            else
            {
                this.Content = RecoverResult.getRecoverResult("F");
            }
        }


        /// <summary>
        /// Only asks for confirmation; the dialog is opened with Show rather than ShowDialog, so
        /// polling continues while it is open and the run can finish before OK is pressed.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            MsgDialog msgPage = new MsgDialog();
            var dialog = new ModernDialog();
            Button okButton = new Button()
            {
                Content = recoverx.Resources.Resources.strConfirm,
                Style = new Style(typeof(Button), this.FindResource("PawButton") as Style)
            };
            Button cancelButton = new Button()
            {
                Content = recoverx.Resources.Resources.strCancel,
                Style = new Style(typeof(Button), this.FindResource("PawButton") as Style)
            };
            dialog.Buttons = new Button[] { okButton, cancelButton };
            msgPage.MsgIcon.Data = System.Windows.Media.Geometry.Parse(global_var.WrnIconData);
            System.Windows.Media.Color color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ceced2");
            msgPage.MsgIcon.Fill = new System.Windows.Media.SolidColorBrush(color);
            dialog.Title = recoverx.Resources.Resources.recover;
            dialog.Content = msgPage;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            msgPage.MsgText.Text = recoverx.Resources.Resources.msg_confirm_stop_recovering;
            // OK follows the same order as the other end paths: halt the engine, mark a user stop,
            // stop polling, then count and start the worker.
            okButton.Click += (ss, ee) => {
                dialog.Close();
                // A halted timer means the run already ended and started the worker itself.
                if (!progressTimer.IsEnabled) return;
                TestDisk.stopRecover();
                stopflag = true;
                progressTimer.Stop();
                try
                {
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryresult, RecoveryResult.cancel }
                        });//tracking only act like logging
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.ToString());
                }
                // Disabled at once on the UI thread; DoWork disables it again from the worker, and
                // RunWorkerCompleted re-enables it.
                BtnStop.IsEnabled = false;
                //calculate count
                CalculateFileCounts();
                GA4trackCountWorker.RunWorkerAsync();
            };

            cancelButton.Click += (ss, ee) => { dialog.Close(); };
            dialog.Show();
        }

        /// <summary>
        /// Enumerate every <c>TSRecoveRx.*</c> subfolder that already exists
        /// under <paramref name="savePath"/>, so that
        /// <see cref="RepairRecoveredOfficeFiles"/> can tell which folders the
        /// current run produced. Errors are logged and an empty set is returned.
        /// </summary>
        private static HashSet<string> SnapshotRecupDirs(string savePath)
        {
            HashSet<string> snapshot = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!String.IsNullOrEmpty(savePath) && Directory.Exists(savePath))
                {
                    // Only direct children whose names start with "TSRecoveRx." are matched, and
                    // their full paths are what the later diff compares.
                    foreach (string dir in Directory.GetDirectories(savePath, "TSRecoveRx.*"))
                    {
                        snapshot.Add(dir);
                    }
                }
            }
            catch (Exception snapErr)
            {
                Console.WriteLine("SnapshotRecupDirs exception: " + snapErr.ToString());
            }
            return snapshot;
        }

        /// <summary>
        /// Validate and in-place-repair the office/zip container files
        /// recovered into this run's TSRecoveRx.* folder(s). Only folders that
        /// did not exist before the run are scanned. All errors are logged
        /// and swallowed.
        /// </summary>
        private void RepairRecoveredOfficeFiles()
        {
            try
            {
                string savePath = TestDisk.mSavePath;
                // No save path or a missing folder leaves nothing to repair, and the pre-run
                // snapshot would have been empty as well.
                if (String.IsNullOrEmpty(savePath) || !Directory.Exists(savePath))
                {
                    return;
                }

                // Diff against the pre-run snapshot to find ONLY the folder(s)
                // this run produced. ExceptWith leaves us with the new entries.
                HashSet<string> currentRecupDirs = SnapshotRecupDirs(savePath);
                // For example, with TSRecoveRx.1 present before the run and TSRecoveRx.1 and
                // TSRecoveRx.2 present now, only TSRecoveRx.2 is left.
                currentRecupDirs.ExceptWith(preExistingRecupDirs);

                if (currentRecupDirs.Count == 0)
                {
                    return;
                }

                // Check every supported container file in the new folders.
                foreach (string recupDir in currentRecupDirs)
                {
                    // Recurses into every subfolder; GetExtension returns the dotted form (".DOCX"
                    // for "Report.DOCX"), which is lower-cased to ".docx" before the lookup in
                    // SupportedExtensions.
                    IEnumerable<string> officeFiles = Directory
                        .EnumerateFiles(recupDir, "*.*", SearchOption.AllDirectories)
                        .Where(f => ZipRepair.SupportedExtensions.Contains(
                                       System.IO.Path.GetExtension(f).ToLowerInvariant()));

                    foreach (string filePath in officeFiles)
                    {
                        try
                        {
                            ZipRepair.ValidateAndRepairInPlace(filePath);
                        }
                        catch (Exception repairErr)
                        {
                            // Per-file failure shouldn't kill the rest of the
                            // batch — log and continue.
                            Console.WriteLine("ZipRepair failed for " + filePath + ": " + repairErr.ToString());
                        }
                    }
                }
            }
            catch (Exception repairOuterErr)
            {
                Console.WriteLine("ZipRepair exception: " + repairOuterErr.ToString());
            }
        }
        /// <summary>
        /// Last found-files string from the engine, as comma-separated name:count pairs; being
        /// static, it carries over between pages and runs until rewritten.
        /// </summary>
        public static string fileFindType = "";

        /// <summary>
        /// For each category list in the recovery options, sums the counts of the found types whose
        /// names match, and writes the results to GlobalValues for the worker and the result page.
        /// </summary>
        private void CalculateFileCounts()
        {
            RecoveryOption recoveryOption = RecoveryOption.getRecoveryOptionInstance();
            string[] foundTypes = fileFindType.Split(',');
            GlobalValues.pic_count = CalculateFileCount(recoveryOption.picture, foundTypes);
            GlobalValues.video_count = CalculateFileCount(recoveryOption.video, foundTypes);
            GlobalValues.doc_count = CalculateFileCount(recoveryOption.document, foundTypes);
            GlobalValues.other_count = CalculateFileCount(recoveryOption.others, foundTypes);
            GlobalValues.apple_count = CalculateFileCount(recoveryOption.apple, foundTypes);
        }

        /// <summary>
        /// fileArray is dynamic, so each item only needs a name property at run time. With
        /// foundTypes {"jpg:3", "png:2", "mp4:1"} and a picture list holding entries named jpg and
        /// png, the result is 3 + 2 = 5; an entry without a colon is skipped, and a name that is a
        /// string is matched case-sensitively.
        /// </summary>
        private int CalculateFileCount(dynamic fileArray, string[] foundTypes)
        {
            int count = 0;
            foreach (var file in fileArray)
            {
                foreach (var str in foundTypes)
                {
                    var parts = str.Split(':');
                    if (parts.Length >= 2 && file.name.Equals(parts[0]))
                    {
                        count += int.Parse(parts[1]);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Each tick fills fixed-size byte buffers from the engine, turns them into text and
        /// updates the labels; nResult is the engine's finish code.
        /// </summary>
        private void progressTimer_Tick(object sender, EventArgs e)
        {
            byte[] bElapsedTime = new byte[16];
            byte[] bEstimatedTime = new byte[16];
            byte[] bProgressStatus = new byte[16];
            byte[] bReadingSector = new byte[48];
            byte[] bFileFound = new byte[512];
            int nResult = TestDisk.getInformation(bElapsedTime, bEstimatedTime, bProgressStatus, bReadingSector, bFileFound);

            string elapsedTime = ConvertDllData(bElapsedTime);
            string estimatedTime = ConvertDllData(bEstimatedTime);
            string progressStatus = ConvertDllData(bProgressStatus);
            string readingSector = ConvertDllData(bReadingSector);
            string fileFound = ConvertDllData(bFileFound);

            // An empty elapsed time is taken as no data yet, so the whole tick is skipped,
            // including the finish check.
            if (elapsedTime.Length > 0)
            {
                Console.WriteLine("Timer Elapsed_time " + elapsedTime);
                Console.WriteLine("Timer Estimated_time " + estimatedTime);
                Console.WriteLine("Timer percent " + progressStatus);
                Console.WriteLine("Timer ReadingSector " + readingSector);
                Console.WriteLine("Timer FileFound " + fileFound);
                Console.WriteLine("Timer Finish " + nResult.ToString());

                try
                {
                    // A percentage outside 0–100 shows 0% and leaves fileFindType as it was; a
                    // non-numeric one throws and is reported as a failure in the catch below.
                    if ((int.Parse(progressStatus) > 100) || (int.Parse(progressStatus) < 0))
                    {
                        progress.Content = "0%";
                        this.Elapsedtime.Content = elapsedTime;
                    }
                    else
                    {
                        progress.Content = int.Parse(progressStatus).ToString() + "%";
                        this.Elapsedtime.Content = elapsedTime;
                        // Only in-range ticks update the found-types string, so it holds the
                        // latest list the engine gave together with a valid percentage.
                        fileFindType = fileFound; //for each file seperation
                    }

                    // 1 == done
                    if (nResult == 1)
                    {
                        // On completion, stopflag false selects the "F" result, and fileFindType
                        // is set again so the counts use this tick's string even when the
                        // percentage was out of range.
                        stopflag = false;
                        fileFindType = fileFound;
                        // Stopping the timer also shuts off the Stop button's path, since that
                        // handler returns when the timer is not enabled.
                        progressTimer.Stop();
                        //calculate count
                        CalculateFileCounts();
                        GA4trackCountWorker.RunWorkerAsync();
                        try
                        {
                            GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                                new Dictionary<string, string>()
                                {
                                {EventParameter.recoveryresult, RecoveryResult.success }
                                });
                        }
                        catch (Exception exp)
                        {
                            Console.WriteLine(exp.ToString());
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any exception from parsing or from the completion steps is reported as a
                    // failed result together with its message.
                    GlobalValues.GA4tracker.trackEventAsync(EventName.result, ref GlobalValues.parameters, GlobalValues.user,
                        new Dictionary<string, string>()
                        {
                            {EventParameter.recoveryresult, RecoveryResult.fail },
                            {EventParameter.exceptionreason, "Recoverexception:  " + exp.Message}
                        });
                }
            }
        }

        /// <summary>
        /// Disk label shown by the constructor; it is static and read once per page.
        /// </summary>
        public static string diskname = "";

        /// <summary>
        /// Each byte becomes the char with the same code, so the text is read as single-byte
        /// Latin-1. Every NUL is removed wherever it occurs, and newlines are trimmed from both
        /// ends, so "42\0\0" gives "42".
        /// </summary>
        private static string ConvertDllData(byte[] data)
        {
            return new string(data.Select(b => (char)b).ToArray()).Replace("\0", string.Empty).Trim('\n');
        }
    }
}
