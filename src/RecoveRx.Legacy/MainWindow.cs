using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;


namespace RecoveRx
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// ボリュームラベルに使えない文字があったら元に戻す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void volumnLabelTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Checks the whole text, so a disallowed character anywhere in the label triggers the
            // undo.
            if (volumnLabelTextBox.Text.Contains("\"") ||
                volumnLabelTextBox.Text.Contains("\\") ||
                volumnLabelTextBox.Text.Contains("/") ||
                volumnLabelTextBox.Text.Contains("?") ||
                volumnLabelTextBox.Text.Contains("<") ||
                volumnLabelTextBox.Text.Contains(">") ||
                volumnLabelTextBox.Text.Contains("*") ||
                volumnLabelTextBox.Text.Contains("|") ||
                volumnLabelTextBox.Text.Contains(":")
                )
            {
                // Runs on key up, so the typed character is already in Text; Undo reverts that
                // last edit.
                volumnLabelTextBox.Undo();
            }
            else
            {
                // Each accepted key closes its undo unit, so Undo takes back only the next key.
                volumnLabelTextBox.LockCurrentUndoUnit();
            }
        }

        /// <summary>
        /// ウィンドウが閉じた時に呼び出されるメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Stop the device-change watcher before the process exits.
            wmiEvent.Stop();
            // Exit ends the process even if other foreground threads are still running, passing on
            // the current ExitCode.
            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// なぜかそのままだと動かないので
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiskListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles; marking it handled keeps ancestor handlers from receiving
            // this list's change.
            e.Handled = true;
        }

        /// <summary>
        /// A disk scan clears the list and fills it again, so after a layout pass the expanded disk
        /// row may be gone. Its bookkeeping is then dropped, so that the next click on a disk does
        /// not remove rows of the new list as the old disk's partitions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiskListView_LayoutUpdated(object sender, EventArgs e)
        {
            if (expandItem != null && !DiskListView.Items.Contains(expandItem))
            {
                expandItem = null;
                expandIndex = -1;
            }
        }

        private void volumnLabelTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
        }
    }
}
