/*
 * Drives the main window's three tabs: formatting a removable card, locking a card and a
 * step-by-step file recovery wizard. Switching tabs starts the scan worker that tab needs and
 * stops the other tab's refresh timer. The recover tab moves through a recoveryStep value from 0
 * to 2, shown by Step1_Grid to Step4_Grid: pick a disk and partition, choose file types and a save
 * folder, run the recovery, then view the results. Disk and partition rows share one list view, so
 * a few fields record which disk is expanded and where its partition rows begin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Management;
using RecoveRx;
using System.Threading;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.Windows.Interop;
using recoverx.Pages;

namespace RecoveRx
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
  
    public partial class MainWindow : MetroWindow
    {
        #region   TabControl
        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Supplies the localized strings for labels and the "select a disk" prompt used in the
            // branches below.
            Language language = new Language();
            // SelectionChanged also bubbles up from lists and combo boxes inside the tabs, so it
            // is marked handled here, and only the tab control's own change runs the branches
            // below, which compare the selected item to the tab items.
            e.Handled = true;
            if (e.OriginalSource != tabControl)
                return;
            if (((TabControl)sender).SelectedItem == FormatTabItem)
            {
                // Only one refresh timer runs at a time. The format tab uses diskLabelTimer, the
                // card lock tab uses passwordCheckTimer, and the recover tab stops both.
                if (passwordCheckTimer.IsEnabled)
                    passwordCheckTimer.Stop();

                if (!diskLabelTimer.IsEnabled)
                    diskLabelTimer.Start();
                
                // Dispatcher.Invoke runs the delegate on the UI thread and waits for it, so the
                // labels are hidden before the form reset and the device query below.
                this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                {
                    volumeLabel.Visibility = Visibility.Hidden;
                    sizeLabel.Visibility = Visibility.Hidden;
                    return null;
                }, null);

                // Puts the format form back to its first step: only the disk prompt is shown, no
                // card type is chosen, the volume label is set to its default text, quick format
                // is selected and the format button is disabled until a card type is picked.
                this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                {
                    diskSizeLabel.Content = language.For_selectDisk;
                    Grid2.Visibility = Visibility.Hidden;
                    Grid3.Visibility = Visibility.Hidden;
                    Grid4.Visibility = Visibility.Hidden;
                    SDRadioButton.IsChecked = false;
                    CFRadioButton.IsChecked = false;
                    MMCRadioButton.IsChecked = false;
                    volumnLabelTextBox.Text = "ZYLORA";
                    // Checking this button raises OptRadioButton_Checked, so the format flags
                    // follow the reset too.
                    OptRadioButton.IsChecked = true;
                    ComRadioButton.IsChecked = false;
                    formatButton.IsEnabled = false;
                    formatProgressBar.Value = 0;
                    percentLabel.Content = "0%";
                    return null;
                }, null);
                
                // Runs after the form reset, so the disk list it fills starts from a cleared form.
                GetUSBStorage();
                
            }
            else if (((TabControl)sender).SelectedItem == CardLockTabItem)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                {
                    passwordTextBox.Text = "";
                    return null;
                }, null);
                this.Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
                {
                    ConfirmPasswordTextBox.Text = "";
                    return null;
                }, null);
                // The scan starts only when the worker is idle. The timers are switched only in
                // that case, so a scan already running keeps its current timer state.
                if (!CardLock_Scan_Worker.IsBusy)
                {
                    CardLock_Scan_Worker.RunWorkerAsync();
                    if (diskLabelTimer.IsEnabled)
                        diskLabelTimer.Stop();
                    if (!passwordCheckTimer.IsEnabled)
                        passwordCheckTimer.Start();
                }
                }
            else if (((TabControl)sender).SelectedItem == RecoverTabItem)
            {
                if (diskLabelTimer.IsEnabled)
                    diskLabelTimer.Stop();
                if (passwordCheckTimer.IsEnabled)
                    passwordCheckTimer.Stop();

                //next to scan info
                if (!Recovery_Scan_Worker.IsBusy)
                {
                    // An idle worker rescans on each visit to the recover tab. A scan that is
                    // already running is left alone.
                    Recovery_Scan_Worker.RunWorkerAsync();
                }
                }

            // Stores the index of the tab control's current tab.
            if (((TabControl)sender) == tabControl)
                selectedTabIndex = tabControl.SelectedIndex;

        }
        #endregion


        #region      formatTabItem

        private void DiskComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the event handled so it does not bubble up to TabControl_SelectionChanged_1 as
            // a tab change.
            e.Handled = true;
            // A SelectedIndex of -1 means nothing is selected, for example after the list is
            // cleared, and nothing is shown for it.
            if (DiskComboBox.SelectedIndex >= 0)
            {
                volumeLabel.Visibility = Visibility.Visible;
                sizeLabel.Visibility = Visibility.Visible;

                // The combo box order matches USBVolumeList, so the selected index picks that
                // volume's byte size. Sizes under 1 GiB (1073741824 bytes) are shown in MB and
                // larger ones in GB, both with two decimals. For example, 524288000 bytes shows as
                // 500.00MB and 8000000000 bytes as 7.45GB.
                if (USBVolumeList[DiskComboBox.SelectedIndex].size < 1024 * 1024 * 1024)
                    diskSizeLabel.Content = (USBVolumeList[DiskComboBox.SelectedIndex].size / 1024.0 / 1024.0).ToString("F2") + "MB";
                else
                    diskSizeLabel.Content = (USBVolumeList[DiskComboBox.SelectedIndex].size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";
                // Shows the next step of the form, the card type choice.
                Grid2.Visibility = Visibility.Visible;
            }
            
        }


        /// <summary>
        /// Shared by the SD, CF and MMC buttons. Picking any card type shows the remaining options
        /// and enables formatting, because formatButton_Click needs a card type to be chosen.
        /// </summary>
        private void CardTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            iconNext0.Visibility = Visibility.Hidden;
            Grid3.Visibility = Visibility.Visible;
            Grid4.Visibility = Visibility.Visible;
            formatButton.IsEnabled = true;

        }

        /// <summary>
        /// Quick (optimized) format is chosen, also when a tab visit or a device change resets the
        /// form: the format flags follow the radio buttons, as formatButton_Click sets them.
        /// </summary>
        private void OptRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            isOptimizedFormat = true;
            isCompleteFormat = false;
        }

       #endregion

        #region     RecoverTabItem

        /// <summary>
        /// Number of partition rows inserted under the expanded disk. It is zero when no disk is
        /// expanded.
        /// </summary>
        private int partitionCount = 0;
        /// <summary>
        /// List position of the first inserted partition row, or -1.
        /// partitionItem_PreviewMouseLeftButtonUp subtracts it from the selected row to get a
        /// PartitionList index.
        /// </summary>
        private int expandIndex = -1;
        /// <summary>
        /// The disk row whose partitions are shown, or null. Its arrow polygon points down while it
        /// is expanded.
        /// </summary>
        private DiskListItem expandItem = null;
        /// <summary>
        /// Works like a tree inside one flat list. Any expanded disk is collapsed first, then the
        /// clicked disk is expanded with its partitions inserted right after it. Next stays
        /// disabled until a partition row is clicked.
        /// </summary>
        private void DiskListItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DiskListItem item = (DiskListItem)sender;
            
            // Changing the expansion removes any partition that was chosen, so a partition must be
            // clicked again before moving on.
            NextButton.IsEnabled = false;
            try
            {
                if (expandItem != null)
                {
                    // Turns the arrow back to a right-pointing triangle, showing the disk as
                    // collapsed.
                    expandItem.polygon.Points.Clear();
                    expandItem.polygon.Points.Add(new Point(0, 0));
                    expandItem.polygon.Points.Add(new Point(0, 12));
                    expandItem.polygon.Points.Add(new Point(12, 6));
                    // Each removal moves the next partition row into expandIndex, so removing at
                    // the same index partitionCount times deletes the whole block.
                    for (int i = 0; i < partitionCount; i++)
                    {
                        DiskListView.Items.RemoveAt(expandIndex);
                    }
                }
            }
            catch
            {
                // When the first removal attempt throws, the handler waits one second and tries
                // once more. A second failure is ignored.
                Thread.Sleep(1000);
                try
                {
                    if (expandItem != null)
                    {
                        expandItem.polygon.Points.Clear();
                        expandItem.polygon.Points.Add(new Point(0, 0));
                        expandItem.polygon.Points.Add(new Point(0, 12));
                        expandItem.polygon.Points.Add(new Point(12, 6));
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

            // Clicking the disk that was already expanded only collapses it. Either way the
            // collapsed disk no longer counts as expanded, so the next click expands again and a
            // disk without partitions leaves nothing to collapse.
            bool isCollapseOnly = expandItem == item;
            expandItem = null;
            expandIndex = -1;
            partitionCount = 0;
            if (isCollapseOnly)
            {
                return;
            }

            // The partition rows go directly below the clicked disk row.
            int insertIndex = DiskListView.Items.IndexOf(item) + 1;
            if (DiskListView.SelectedIndex >= 0 && DiskList.Count > 0)
            {
                // After ScanPartition runs for the selected disk, PartitionList is read for that
                // disk's partitions.
                ScanPartition(DiskList[DiskListView.SelectedIndex]);

                if (PartitionList.Count > 0)
                {
                    // Turns the arrow into a downward-pointing triangle, showing the disk as
                    // expanded.
                    item.polygon.Points.Clear();
                    item.polygon.Points.Add(new Point(0, 0));
                    item.polygon.Points.Add(new Point(12, 0));
                    item.polygon.Points.Add(new Point(6, 12));

                    currentDisk = DiskList[DiskListView.SelectedIndex];
                    Console.Write("currentDisk index: " + DiskListView.SelectedIndex + "\n");

                    // Expansion state is recorded only when partitions were found, so a disk
                    // without partitions is never marked as expanded.
                    partitionCount = PartitionList.Count;
                    expandIndex = insertIndex;
                    expandItem = item;
                    for (int i = 0; i < PartitionList.Count; i++)
                    {
                        DiskListItem listItem = new DiskListItem();
                        listItem.typeImage.Visibility = Visibility.Hidden;
                        listItem.canvus.Visibility = Visibility.Hidden;
                        listItem.formatLabel.Visibility = Visibility.Visible;
                        // An empty file system name shows "No Name", unless GetVolumnName returns
                        // a non-empty volume label for this disk and partition.
                        if (PartitionList[i].fsname == "")
                        {
                            listItem.nameLabel.Content = "No Name";
                            
                            String volumeLabel = GetVolumnName(DiskListView.SelectedIndex, i);
                            if(volumeLabel != "")
                                listItem.nameLabel.Content = volumeLabel;    
                        }
                        else
                        {
                            listItem.nameLabel.Content = PartitionList[i].fsname;
                        }

                        // Uses the same MB/GB rule as the format tab: for example, 2147483648
                        // bytes is 1 GiB or more and shows as 2.00GB.
                        if (PartitionList[i].part_size < 1024 * 1024 * 1024)
                            listItem.diskSizeLabel.Content = (PartitionList[i].part_size / 1024.0 / 1024.0).ToString("F2") + "MB";
                        else
                            listItem.diskSizeLabel.Content = (PartitionList[i].part_size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";


                        // Only the text before the first comma of info is shown as the format. For
                        // example, "FAT32, extra" shows as "FAT32". Empty info shows "Unknown".
                        if (PartitionList[i].info != "")
                            listItem.formatLabel.Content = PartitionList[i].info.Substring(0, PartitionList[i].info.IndexOf(','));
                        else
                            listItem.formatLabel.Content = "Unknown";
                        // Partition rows get their own click handler, so a click on a partition
                        // row does not expand or collapse a disk.
                        listItem.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(partitionItem_PreviewMouseLeftButtonUp);
                        // The post-increment keeps each partition in the same order as
                        // PartitionList, directly below the one before it.
                        DiskListView.Items.Insert(insertIndex++, listItem);
                    }
                }
            }
        }

        void partitionItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Partition rows start at expandIndex, so the offset of the selected row gives the
            // partition index. For example, with expandIndex 3, row 5 selects PartitionList[2].
            currentPartition = PartitionList[DiskListView.SelectedIndex - expandIndex];
            Console.Write("currentPartition index: " + (DiskListView.SelectedIndex - expandIndex).ToString() + "\n");
            NextButton.IsEnabled = true;
        }

        #endregion

        #region  RecoveryProcess

        /// <summary>
        /// Moves the wizard forward based on recoveryStep: from 0 (disk and partition) to 1
        /// (options), from 1 to 2 (recovery, started right away), and from the results view back to
        /// 0.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Language language = new Language();
            switch (recoveryStep)
            {
                case 0:
                    Step1_Grid.Visibility = Visibility.Hidden;
                    Step2_Grid.Visibility = Visibility.Visible;
                    recoveryStep = 1;
                    CheckBox_Grid.Visibility = Visibility.Visible;
                    TitleLabel.Content = language.Rec_step2Msg;
                    PreviousButton.Visibility = Visibility.Visible;
                    break;
                case 1:
                    // The save folder must be given and must exist before the file type and save
                    // path checks run.
                    if (savePathTextBox.Text == "" || !Directory.Exists(savePathTextBox.Text))
                    {
                        MessageBox.Show(language.Rec_save, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
               
                    // At least one file type must be chosen, then CheckSavePath must accept the
                    // folder. Each failure shows its own warning and leaves the wizard on step 1.
                    if (recoveryOption.CheckSelectItems())
                    {
                        if (CheckSavePath())
                        {
                            Step2_Grid.Visibility = Visibility.Hidden;
                            Step3_Grid.Visibility = Visibility.Visible;
                            recoveryStep = 2;

                            // The summary uses the disk and partition chosen by the two click
                            // handlers above.
                            diskNameLabel.Content = currentDisk.model;
                            if (currentPartition.fsname != "")
                                partitionNameLabel.Content = currentPartition.fsname;
                            else
                                partitionNameLabel.Content = "No Name";
                            savingPathLabel.Content = savePathTextBox.Text;
                            TitleLabel.Content = language.Rec_step3Msg;
                            NextButton.Visibility = System.Windows.Visibility.Hidden;
                            StartButton.Visibility = System.Windows.Visibility.Visible;
                            
                            PRing.IsActive = true;
                            // The disk and partition rows are removed while the recovery runs. The
                            // recover tab's scan worker fills the list again later.
                            DiskListView.Items.Clear();
                            this.Show();
                            // Runs the start logic at once instead of waiting for a Start click.
                            // The button still says Start here, so StartButton_Click takes its
                            // start branch.
                            StartButton_Click(sender, e);
                        }
                        else
                        {
                            MessageBox.Show(language.Rec_savePathError, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }

                      
                        
                    }
                    else
                    {
                        MessageBox.Show(language.Rec_fileTypeError, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    break;
                // Reached from the results view that RecoveryStop shows. The disks are rescanned
                // and the wizard returns to its first step with Next labeled again.
                case 2:

                    //next to scan info
                    if (!Recovery_Scan_Worker.IsBusy)
                    {
                        Recovery_Scan_Worker.RunWorkerAsync();
                    }


                    Step4_Grid.Visibility = Visibility.Hidden;
                    Step1_Grid.Visibility = Visibility.Visible;
                    recoveryStep = 0;
                    TitleLabel.Content = language.Rec_step1Msg;
                    NextButton.Content = "";
                    NextButton.Content = language.Rec_next;
                    NextButton.Visibility = System.Windows.Visibility.Visible;
                    PreviousButton.Visibility = System.Windows.Visibility.Hidden;
                    ExitButton.Visibility = System.Windows.Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Goes back one step. There is no case 0, so Back does nothing on the first step.
        /// </summary>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            Language language = new Language();
            switch (recoveryStep)
            {
                case 1:
                    Step1_Grid.Visibility = Visibility.Visible;
                    Step2_Grid.Visibility = Visibility.Hidden;
                    recoveryStep = 0;
                    TitleLabel.Content = language.Rec_step1Msg;
                    PreviousButton.Visibility = Visibility.Hidden;
                    break;
                // Shows the Next button again and hides the Start button, so the options can be
                // changed and checked again.
                case 2:
                    Step2_Grid.Visibility = Visibility.Visible;
                    Step3_Grid.Visibility = Visibility.Hidden;
                    recoveryStep = 1;
                    CheckBox_Grid.Visibility = Visibility.Visible;
                    NextButton.Visibility = System.Windows.Visibility.Visible;
                    StartButton.Visibility = System.Windows.Visibility.Hidden;
                    TitleLabel.Content = language.Rec_step2Msg;
                    break;
                default:
                    break;
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process at once with the current Environment.ExitCode.
            System.Environment.Exit(Environment.ExitCode);
        }


        /// <summary>
        /// Places the default and advanced panels, centered in a 760-unit width. In default mode
        /// they sit around the vertical middle and the file type grid is hidden. In advanced mode
        /// both panels move up to make room for the grid. For example, a panel 400 wide gets a left
        /// margin of (760 - 400) / 2 = 180.
        /// </summary>
        private void settingGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RadioButton rb = (RadioButton)sender;
            if (rb == defaultRadioButton)
            {
                defaultDialog.Margin = new Thickness((760 - defaultDialog.ActualWidth)/2, Step2_Grid.ActualHeight / 2 - 30 - defaultDialog.ActualHeight, defaultDialog.Margin.Right, defaultDialog.Margin.Bottom);
                advancedDialog.Margin = new Thickness((760 - advancedDialog.ActualWidth) / 2, Step2_Grid.ActualHeight / 2 + 30, advancedDialog.Margin.Right, advancedDialog.Margin.Bottom);
                // Each radio button sits 20 units left of its panel and 5 units above its top
                // edge, so it follows the panel in both modes.
                defaultRadioButton.Margin = new Thickness(defaultDialog.Margin.Left - 20, defaultDialog.Margin.Top - defaultRadioButton.ActualHeight - 5, defaultRadioButton.Margin.Right, defaultRadioButton.Margin.Bottom);
                advancedRadioButton.Margin = new Thickness(advancedDialog.Margin.Left - 20, advancedDialog.Margin.Top - advancedRadioButton.ActualHeight - 5, advancedRadioButton.Margin.Right, advancedRadioButton.Margin.Bottom);
                CheckBox_Grid.Visibility = Visibility.Hidden;
            }
            else if(rb == advancedRadioButton)
            {
                defaultDialog.Margin = new Thickness((760 - defaultDialog.ActualWidth) / 2, Step2_Grid.ActualHeight / 2 - 100 - defaultDialog.ActualHeight, defaultDialog.Margin.Right, defaultDialog.Margin.Bottom);
                advancedDialog.Margin = new Thickness((760 - advancedDialog.ActualWidth) / 2, Step2_Grid.ActualHeight / 2 - 60, advancedDialog.Margin.Right, advancedDialog.Margin.Bottom);
                defaultRadioButton.Margin = new Thickness(defaultDialog.Margin.Left - 20, defaultDialog.Margin.Top - defaultRadioButton.ActualHeight - 5, defaultRadioButton.Margin.Right, defaultRadioButton.Margin.Bottom);
                advancedRadioButton.Margin = new Thickness(advancedDialog.Margin.Left - 20, advancedDialog.Margin.Top - advancedRadioButton.ActualHeight - 5, advancedRadioButton.Margin.Right, advancedRadioButton.Margin.Bottom);
                CheckBox_Grid.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Highlights the chosen category in solid gray and makes the other categories transparent.
        /// It then rebuilds OptionListView from that category's options in recoveryOption.all,
        /// keeping the array order so that row i matches option i.
        /// </summary>
        private void FileTyeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            for (int i = 0; i < FileTyeListBox.Items.Count; i++)
            {
                if (i == FileTyeListBox.SelectedIndex)
                {
                    ((ListBoxItem)FileTyeListBox.Items[i]).Background = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
                }
                else
                {
                    ((ListBoxItem)FileTyeListBox.Items[i]).Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                }
            }

                OptionListView.Items.Clear();
                // Also called by defaultButton_Click with a null event argument, just to redraw
                // the list after the defaults are reloaded.
                for (int i = 0; i < recoveryOption.all[FileTyeListBox.SelectedIndex].Length; i++)
                {
                    FileTypeListItem fileTypeListItem = new FileTypeListItem();
                    fileTypeListItem.TypeCheckBox.Content = recoveryOption.all[FileTyeListBox.SelectedIndex][i].name;
                    fileTypeListItem.TypeCheckBox.IsChecked = recoveryOption.all[FileTyeListBox.SelectedIndex][i].IsChecked;
                    // The handlers are attached after IsChecked is set, so filling in the starting
                    // state does not write back to recoveryOption.
                    fileTypeListItem.TypeCheckBox.Checked += new RoutedEventHandler(TypeCheckBox_Checked);
                    fileTypeListItem.TypeCheckBox.Unchecked += new RoutedEventHandler(TypeCheckBox_Unchecked);
                    fileTypeListItem.CaptionLabel.Content = recoveryOption.all[FileTyeListBox.SelectedIndex][i].caption;
                    OptionListView.Items.Add(fileTypeListItem);
                }
        }

        /// <summary>
        /// The category list only picks which options OptionListView shows, so no command (such
        /// as the list's Ctrl+A select all) runs on it.
        /// </summary>
        private void FileTyeListBox_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        void TypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The check box sits in a Grid inside a FileTypeListItem. Selecting that row makes
            // OptionListView.SelectedIndex equal to the option index, which then updates the
            // option under the current category.
            OptionListView.SelectedItem = (FileTypeListItem)((Grid)((CheckBox)sender).Parent).Parent;
            recoveryOption.all[FileTyeListBox.SelectedIndex][OptionListView.SelectedIndex].IsChecked = false;
        }

        void TypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            OptionListView.SelectedItem = (FileTypeListItem)((Grid)((CheckBox)sender).Parent).Parent;
            recoveryOption.all[FileTyeListBox.SelectedIndex][OptionListView.SelectedIndex].IsChecked = true;
        }

        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            // The options are reset first, then the current category's list is rebuilt so the
            // check boxes show the defaults. With no category selected, the index is -1, the call
            // throws and the exception is swallowed.
            recoveryOption.LoadDefault();
            try
            {
                FileTyeListBox_SelectionChanged(FileTyeListBox.Items[FileTyeListBox.SelectedIndex], null);
            }
            catch { }
    
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            Language language = new Language();
            try { 
                bool isSelect;
                // The same handler serves the select all and clear all buttons. Any other sender
                // does nothing.
                if ((Button)sender == selectAllButton)
                {
                    isSelect = true;
                }
                else if ((Button)sender == clearAllButton)
                {
                    isSelect = false;
                }
                else
                {
                    return;
                }
                for (int i = 0; i < recoveryOption.all[FileTyeListBox.SelectedIndex].Length; i++)
                {
                    // The model is updated directly, and the row's check box is set to match. That
                    // change also raises the check box handlers, which write the same value back.
                    recoveryOption.all[FileTyeListBox.SelectedIndex][i].IsChecked = isSelect;
                    ((FileTypeListItem)OptionListView.Items[i]).TypeCheckBox.IsChecked = isSelect;
                }
            }
            catch
            {
                // Any failure, such as having no category selected, shows the file type warning.
                System.Windows.MessageBox.Show(language.Rec_fileTypeError, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }


            
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms folder picker. The tooltip shows the full path in case it is too
            // long for the text box.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                savePathTextBox.Text = folderBrowserDialog.SelectedPath;
                savePathTextBox.ToolTip = savePathTextBox.Text;
            }
        }

        #endregion

        #region   FormatProcess

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            Language language = new Language();
            // The button works as a toggle and reads its state from its own text. The localized
            // start text or the literal "Start" begins a recovery, and any other text stops it.
            if (StartButton.Content.ToString() == language.Rec_start || StartButton.Content.ToString() == "Start")
            {
                TitleLabel.Content = language.Rec_step3Msg;
                StartButton.Content = language.Rec_stop;
                PreviousButton.Visibility = System.Windows.Visibility.Hidden;
                estimeteTimeLabel.Content = "00:00:00";
                elapsedTimeLabel.Content = "00:00:00";
                readingSectorLabel.Content = "";
                PRing.IsActive = true;
                // The other tabs are disabled while the recovery runs. RecoveryStop enables them
                // again.
                FormatTabItem.IsEnabled = false;
                CardLockTabItem.IsEnabled = false;
                recoveredListBox.Items.Clear();

                // The "start" and "end" calls bracket a run. RecoveryStop makes the "end" call and
                // then shows recoveryDirectory.
                CalculateRecoveryFiles("start");


                // A new dictionary is created for each run, so counts from a previous run do not
                // carry over.
                RecoveryFiles = new Dictionary<string, int>();
                if (!RecoveryWorker.IsBusy)
                {

                    // The worker gets the save folder with a trailing backslash, ready for file
                    // names to be appended.
                    RecoveryWorker.RunWorkerAsync(savePathTextBox.Text + "\\");
                }
                else
                {
                    MessageBox.Show(language.Main_restartRec, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // The message is shown first, then the whole process ends with the current
                    // exit code.
                    System.Environment.Exit(Environment.ExitCode);
                }

            }
            else
            {
                RecoveryStop();
            }

        }

        #endregion

        #region   Stop Recovery

        /// <summary>
        /// Ends a recovery and shows the results step. The tabs are enabled again, TestDisk is told
        /// to stop and the disk list is rescanned. Next is relabeled to restart the wizard, which
        /// NextButton_Click handles as step 2.
        /// </summary>
        private void RecoveryStop()
        {
            Language language = new Language();

            PRing.IsActive = false;
            FormatTabItem.IsEnabled = true;
            CardLockTabItem.IsEnabled = true;

            // Called before the results are calculated, so the summary covers only what was
            // recovered up to this point.
            TestDisk.stopRecovery();

            if (!Recovery_Scan_Worker.IsBusy)
            {
                Recovery_Scan_Worker.RunWorkerAsync();
            }

             StartButton.Content = language.Rec_start;
            StartButton.Visibility = System.Windows.Visibility.Hidden;
            estimeteTimeLabel.Content = "00:00:00";
            readingSectorLabel.Content = "";
            PRing.IsActive = false;
            FormatTabItem.IsEnabled = true;
            CardLockTabItem.IsEnabled = true;

            TitleLabel.Content = language.Rec_result;
            NextButton.Content = language.Rec_restart;

            CalculateRecoveryFiles("end");
            RecoveryDirectoryLabel.Content = recoveryDirectory;

           

            NextButton.Visibility = System.Windows.Visibility.Visible;
            PreviousButton.Visibility = System.Windows.Visibility.Hidden;
            ExitButton.Visibility = System.Windows.Visibility.Visible;
            Step3_Grid.Visibility = Visibility.Hidden;
            Step4_Grid.Visibility = Visibility.Visible;
        }

        #endregion

        #region  FormatVolume


        private void formatButton_Click(object sender, RoutedEventArgs e)
        {

            // Passes the drive text and the new volume label to the format worker as its argument.
            String[] formatArguments = { DiskComboBox.Text, volumnLabelTextBox.Text };

            // The flags are read again from the radio buttons, because OptRadioButton_Checked sets
            // them only when quick format is checked.
            if (ComRadioButton.IsChecked == true)
                isCompleteFormat = true;
            else
                isCompleteFormat = false;

            if (OptRadioButton.IsChecked == true)
                isOptimizedFormat = true;
            else
                isOptimizedFormat = false;
            // The first checked card type wins. CardTypeRadioButton_Checked enables this button
            // only after a type is checked.
            if (SDRadioButton.IsChecked == true)
                formatCardType = SD_CARD;
            else
                if (CFRadioButton.IsChecked == true)
                    formatCardType = CF_CARD;
                else
                    if (MMCRadioButton.IsChecked == true)
                    formatCardType = MMC_CARD;
           
            // The format controls are switched before the worker starts, while the format runs.
            FormatUISetting(false);
            FormatWorker.RunWorkerAsync(formatArguments);
        }

        /// <summary>
        /// Limits the volume label to 11 bytes in the system's default ANSI encoding. Editing and
        /// cursor keys always pass. Any other key is blocked when the text, not counting the
        /// selection that typing would replace, already fills 11 bytes. For example, 11 bytes with
        /// 3 selected leaves 8, so typing is allowed.
        /// </summary>
        private void volumnLabelTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // allow BackSpace & Delete
            if(e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Home || e.Key == Key.End )
                return;

            Console.Write(e.Key + "\n");

            // len - len(selected) >= 11
           byte[] labelByte = Encoding.Default.GetBytes(volumnLabelTextBox.Text.ToCharArray());
            int labelCount = labelByte.Length;

            byte[] selectedByte = Encoding.Default.GetBytes(volumnLabelTextBox.SelectedText.ToCharArray());
            int selectedCount = selectedByte.Length;
      
            // The check runs before the key takes effect, so typing stops once the remaining
            // length reaches 11 bytes.
            if(labelCount - selectedCount >= 11)
                e.Handled = true;
        }
        #endregion

    }

}
