/*
 * Shows the outcome of a recovery run. One shared instance, reached through getRecoverResult,
 * fills its labels from the GlobalValues counts and the destination path when it loads while a run
 * is marked in progress. Done clears that mark and raises OnHomeClick, and Open Disk starts the
 * file explorer on the destination path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using recoverx.Common;
using recoverx.Pages;
using System.Windows.Threading;
using recoverx.Resources;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Win32;
using recoverx.Main;
using System.Diagnostics;

namespace recoverx.Pages
{
    public partial class RecoverResult : UserControl
    {
        private const string strOpenForUser = "explorer.exe";
        public event EventHandler OnHomeClick;

        public RecoverResult()
        {
            InitializeComponent();
            // The constructor stores itself as the shared instance, so a page built directly also
            // becomes the one getRecoverResult returns.
            recoverResult = this;
        }
        private static RecoverResult recoverResult;

        /// <summary>
        /// Creates the page only on the first call; every later call returns that same instance.
        /// </summary>
        public static RecoverResult getRecoverResult(String isUserStop = "F")
        {
            if (recoverResult == null)
            {
                recoverResult = new RecoverResult();
            }
            return recoverResult;
        }

        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            global_var.isRecovering = false;
            if (OnHomeClick != null)
                OnHomeClick(this, e);
        }

        private void BtnOpenDisk_Click(object sender, RoutedEventArgs e)
        {
            using (Process explorer = new Process())
            {
                explorer.StartInfo.FileName = strOpenForUser;
                // The path is quoted, so explorer takes a comma or space in it as part of the path.
                explorer.StartInfo.Arguments = "\"" + global_var.destination_path + "\"";
                explorer.Start();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a run in progress the labels keep their previous values; Done clears the
            // flag, so after it the counts are not refreshed.
            if (!global_var.isRecovering)
                return;

            photoCount.Content = GlobalValues.pic_count.ToString();
            videoCount.Content = GlobalValues.video_count.ToString();
            documentCount.Content = GlobalValues.doc_count.ToString();
            othersCount.Content = GlobalValues.other_count.ToString();
            appleCount.Content = GlobalValues.apple_count.ToString();
            folderPath.Content = global_var.destination_path;
            
        }
    }
}
