/*
 * Checks user input for the main window on timers and keeps the lock controls in step with it. The
 * two TextChanged handlers copy the password boxes into PW and ComPW. The password timer tick
 * reads those fields, tests their lengths against the 8 to 32 range and their characters through
 * CheckPassword, then enables or disables LockButton and UnlockButton, shows or hides
 * PassWordOKImage and picks a message from a Language instance. Every control write goes through
 * the window's Dispatcher with Invoke. A second timer tick trims the volume label one disallowed
 * character at a time behind a modal warning guarded by isLabelWarningShown, and the About button
 * handlers open the about dialog and tint the button on hover.
 */
namespace RecoveRx
{
    using MahApps.Metro.Controls;
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Re-derives the whole control state from PW and ComPW on every tick, so nothing depends
        /// on earlier ticks. ConfirmPasswordLabel's visibility picks the mode. When it is visible
        /// the two fields are compared for setting a password, and only LockButton can end up
        /// enabled. Otherwise only PW is checked, and only UnlockButton can end up enabled. PW must
        /// be non-null on every tick, and ComPW too in the confirm mode, because their Length is
        /// read.
        /// </summary>
        private void passwordCheckTimer_Tick(object sender, EventArgs e)
        {
            // A fresh Language is built on each tick, and only its message properties are read.
            Language language = new Language();
            // Reveals the message label once the password box is visible; nothing in this method
            // hides it again.
            if ((PassWordmessageLabel.Visibility != Visibility.Visible) && (passwordTextBox.Visibility == Visibility.Visible))
            {
                // 輸入密碼
                base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Visibility = Visibility.Visible; return null; }), null);
            }
            if (ConfirmPasswordLabel.Visibility == Visibility.Visible)
            {
                // 有兩欄、兩的都正確
                if ((PW == ComPW) && ((PW.Length <= 32) && (PW.Length >= 8)))
                {
                    // Equal and in range is not enough, because CheckPassword must also accept
                    // every character. For example, 'abcd1234' passes, but 'abcd-1234' falls to
                    // Lock_PWLimit with both buttons off.
                    if (this.CheckPassword(PW))
                    {
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = true; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Visible; return null; }), null);
                        // The label is written only when its current Content is not the same
                        // object as the message, so an unchanged message is not reassigned on
                        // every tick.
                        if (PassWordmessageLabel.Content != language.Lock_ComPWOk)
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_ComPWOk; return null; }), null);
                        }
                    }
                    else
                    {
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                        if (PassWordmessageLabel.Content != language.Lock_PWLimit)
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                        }
                    }
                }
                else
                {
                    // 兩欄其中一欄不夠長
                    if ((PW.Length > 32) || (PW.Length < 8))
                    {
                        // Here PW itself is too short or too long, so both buttons go off whatever
                        // ComPW holds. The message still tells length apart from bad characters:
                        // 'abc' gives Lock_insertLength and 'ab#' gives Lock_PWLimit.
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                        if (this.CheckPassword(PW))
                        {
                            if (PassWordmessageLabel.Content != language.Lock_insertLength)
                            {
                                base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertLength; return null; }), null);
                            }
                        }
                        else
                        {
                            if (PassWordmessageLabel.Content != language.Lock_PWLimit)
                            {
                                base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                            }
                        }
                    }
                    else
                    {
                        // PW is in range but ComPW is not, which covers a confirmation still being
                        // typed. Contains is a substring test, and an empty ComPW is contained in
                        // any PW, so a blank confirmation box with a valid PW shows
                        // Lock_insertComPW.
                        if ((ComPW.Length > 32) || (ComPW.Length < 8))
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                            if (this.CheckPassword(ComPW))
                            {
                                if (PW.Contains(ComPW))
                                {
                                    if (PassWordmessageLabel.Content != language.Lock_insertComPW)
                                    {
                                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertComPW; return null; }), null);
                                    }
                                }
                                else
                                {
                                    if (PassWordmessageLabel.Content != language.Lock_insertNotMatch)
                                    {
                                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertNotMatch; return null; }), null);
                                    }
                                }
                            }
                            else
                            {
                                // Unlike the other message writes, this one has no Content
                                // comparison in front of it, so it runs on every tick while ComPW
                                // holds a disallowed character.
                                base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                            }
                        }
                        else
                        {
                            // Both lengths are in range, but the strings differ. A PW that
                            // strictly contains ComPW is treated as a confirmation in progress.
                            // For example, PW 'abcd1234efgh' with ComPW '1234efgh' gives
                            // Lock_insertComPW even though ComPW is not a prefix. Equal lengths or
                            // no containment give Lock_insertNotMatch.
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                            if (this.CheckPassword(PW) && this.CheckPassword(ComPW))
                            {
                                if (PW.Contains(ComPW) && (PW.Length > ComPW.Length))
                                {
                                    if (PassWordmessageLabel.Content != language.Lock_insertComPW)
                                    {
                                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertComPW; return null; }), null);
                                    }
                                }
                                else
                                {
                                    if (PassWordmessageLabel.Content != language.Lock_insertNotMatch)
                                    {
                                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertNotMatch; return null; }), null);
                                    }
                                }
                            }
                            else
                            {
                                if (PassWordmessageLabel.Content != language.Lock_PWLimit)
                                {
                                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without the confirm field only PW matters, and LockButton is disabled on every
                // path of this branch.
                if ((PW.Length > 32) || (PW.Length < 8))
                {
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                    if (this.CheckPassword(PW))
                    {
                        if (PassWordmessageLabel.Content != language.Lock_insertLength)
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_insertLength; return null; }), null);
                        }
                    }
                    else
                    {
                        if (PassWordmessageLabel.Content != language.Lock_PWLimit)
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                        }
                    }
                }
                else
                {
                    // 輸入正確密碼
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { LockButton.IsEnabled = false; return null; }), null);
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordOKImage.Visibility = Visibility.Hidden; return null; }), null);
                    // An in-range PW made only of ASCII letters and digits enables UnlockButton
                    // and clears the message. Any other character keeps UnlockButton off and shows
                    // Lock_PWLimit.
                    if (this.CheckPassword(PW))
                    {
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = true; return null; }), null);
                        if (PassWordmessageLabel.Content != "")
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = ""; return null; }), null);
                        }
                    }
                    else
                    {
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { UnlockButton.IsEnabled = false; return null; }), null);
                        if (PassWordmessageLabel.Content != language.Lock_PWLimit)
                        {
                            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 => { PassWordmessageLabel.Content = language.Lock_PWLimit; return null; }), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the box text into PW on every edit. The password timer reads this field rather
        /// than the box, so an edit is only judged on the next tick.
        /// </summary>
        private void passwordTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            
            PW =  passwordTextBox.Text;
        }

        /// <summary>
        /// Keeps ComPW in step with the confirmation box; only the confirm mode of the password
        /// tick reads it.
        /// </summary>
        private void ConfirmPasswordTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            ComPW = ConfirmPasswordTextBox.Text;
        }

        /// <summary>
        /// Returns false at the first character outside ASCII '0'-'9', 'A'-'Z' and 'a'-'z', and
        /// true otherwise. An empty string has no characters and returns true. A null argument
        /// throws on ToCharArray.
        /// </summary>
        private bool CheckPassword(string Password)
        {
            char[] array = Password.ToCharArray();
            foreach (char ch in array)
            {
                // A character is rejected only when it lies outside all three ranges. '/' and ':'
                // bound the digits, '@' and '[' the capitals, and '`' and '{' the small letters.
                // So '_' (between 'Z' and 'a'), spaces and any non-ASCII letter all fail.
                if (((ch <= '/') || (ch >= ':')) && (((ch <= '@') || (ch >= '[')) && ((ch <= '`') || (ch >= '{'))))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// True while the label warning is open. Ticks go on inside its modal loop and leave the
        /// label alone until it is dismissed.
        /// </summary>
        private bool isLabelWarningShown;

        /// <summary>
        /// Scans the volume label box with the same character bounds as CheckPassword and reacts
        /// only to the first bad character. After the warning closes, that one character is removed
        /// and the tick returns. So 'AB-C_D' becomes 'ABC_D' on one tick and 'ABCD' on a later one,
        /// with a warning each time.
        /// </summary>
        private void CheckDiskLabelTimer_Tick(object sender, EventArgs e)
        {
            if (isLabelWarningShown)
                return;
            Language language = new Language();
            char[] array = this.volumnLabelTextBox.Text.ToCharArray();
            if (volumnLabelTextBox.Text.Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (((array[i] <= '/') || (array[i] >= ':')) && (((array[i] <= '@') || (array[i] >= '[')) && ((array[i] <= '`') || (array[i] >= '{'))))
                    {
                        isLabelWarningShown = true;
                        MessageBox.Show(language.For_labelErr, language.Main_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        isLabelWarningShown = false;
                        // Invoke runs synchronously and the method returns right after it, so the
                        // captured loop variable i still holds the failing index when Remove runs.
                        base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (DispatcherOperationCallback)(param0 =>
                        {
                            this.volumnLabelTextBox.Text = this.volumnLabelTextBox.Text.Remove(i, 1); return null;
                        }), null);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks this handler until the about window closes; the main window is handed
        /// to the about window's constructor.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow myAboutWindow = new AboutWindow(this);
            myAboutWindow.ShowDialog();
        }

        private void AboutButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A new opaque brush is built on each enter. The sender must be a Button, or the cast
            // throws.
            SolidColorBrush HoverBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 95, 108));
            ((Button)sender).Background = HoverBrush;
        }

        /// <summary>
        /// Sets the local Background to null rather than to a saved brush, so after the pointer
        /// leaves, the button has no background brush of its own.
        /// </summary>
        private void AboutButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Background = null;
        }
    }
}
