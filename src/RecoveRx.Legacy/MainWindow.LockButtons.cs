/*
 * Handles the two card-lock buttons of the main window: one sends the typed password to unlock the
 * card and the other sends it to lock the card. Both handlers read the password from
 * passwordTextBox and pass the shared cardInfo array by ref to a CardLock method. They then
 * compare the returned code with CARD_LockOff or CARD_LockOn. The unlock handler redraws the
 * status area itself, choosing between an unlocked layout and an error layout. The lock handler
 * never redraws on success and starts CardLock_Scan_Worker instead. Both handlers end by emptying
 * passwordTextBox and ConfirmPasswordTextBox on every path.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.Controls;

namespace RecoveRx
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Executes Unlock button action
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventsArgs</param>
        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            // A new Language instance supplies the message strings for this click, and every
            // delegate below captures this same instance.
            Language _language = new Language();

            // An empty field skips the card call and only shows the insert-password prompt further
            // down. Any other text, including text made only of spaces, is sent as the password
            // unchanged.
            if (passwordTextBox.Text != "")
            {
                // The reset call is made before any slot is examined, so it runs whatever the
                // slots report. cardInfo is passed by ref, so the call can replace the array, and
                // every slot check below reads it only after the call returns. checkResult is
                // compared only with CARD_LockOff, and any other value leads to the error layout.
                int checkResult = CardLock.SetPwdToResetDevice(ref cardInfo, passwordTextBox.Text);
                // Blocks the calling thread for one second after the reset call and before
                // cardInfo is inspected. Because this runs inside a click handler, the window does
                // not respond to input during that second.
                Thread.Sleep(1000);

                // A slot counts as holding a card when its state equals CARD_IN or its
                // physicalDrive is a non-empty string. Both null and "" fail the second test, and
                // the != "" comparison does not throw on null. Slots 1 and 2 are looked at only
                // when slot 0 fails this test. When slot 0 passes, no status element changes, and
                // control goes straight to clearing the fields. Example: slot 0 has a null
                // physicalDrive and a state other than CARD_IN, and slot 1 has state CARD_IN, so
                // the slot 1 branch runs.
                if (!(cardInfo[0].state == CARD_IN || (cardInfo[0].physicalDrive != "" && cardInfo[0].physicalDrive != null)))
                {
                    // Slot 1 is tested before slot 2, so when both report a card only this branch
                    // runs and slot 2 is never inspected. If neither slot reports a card, nothing
                    // in the status area changes.
                    if (cardInfo[1].state == CARD_IN || (cardInfo[1].physicalDrive != "" && cardInfo[1].physicalDrive != null))
                    {
                        // CARD_LockOff selects the unlocked layout. Every other return code,
                        // whatever it stands for, falls to the error layout in the else branch.
                        if (checkResult == CARD_LockOff)
                        {
                            // Each Dispatcher.Invoke is synchronous: it returns only after its
                            // delegate has run, so these updates take effect one by one in the
                            // written order. The null returned satisfies
                            // DispatcherOperationCallback, and the result is discarded.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                // Lock_PW2Lock replaces whatever message an earlier click left in
                                // messageLabel.
                                messageLabel.Content = _language.Lock_PW2Lock;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                // Hides ErrorImage, which the error layout below makes visible, so
                                // a failed earlier attempt leaves no error image on screen after a
                                // success.
                                ErrorImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            // Of the three card images only SDUnlockImage ends up visible, because
                            // SDImage and SDLockImage are hidden first so the images do not
                            // overlap.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDLockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDUnlockImage.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            // RDF8Image and ReinsertImage are hidden in every layout this handler
                            // draws, success or error, on either slot.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                RDF8Image.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ReinsertImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            // LockButton becomes visible here but is disabled a few steps later.
                            // It therefore shows without accepting clicks until its IsEnabled is
                            // set back to true.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            // UnlockButton is hidden and then disabled, so a second unlock cannot
                            // be started from this layout.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            // Both buttons end up disabled in all four result branches, whatever
                            // visibility each branch gives them.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.IsEnabled = false;
                                return null;
                            }), null);

                            // Disabling UnlockButton as well as hiding it means it stays unusable
                            // even if its visibility is later restored alone.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.IsEnabled = false;
                                return null;
                            }), null);
                            // After a successful unlock the password and confirmation fields stay
                            // visible for the next entry. Their text is still emptied at the end
                            // of this handler.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordLabel.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            // passwordTextBox stays visible here, while the error layout hides it.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordTextBox.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            // ConfirmPasswordLabel and its text box are shown together with the
                            // password pair, so all four fields appear at once.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordLabel.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordTextBox.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            // PassWordmessageLabel and PassWordOKImage are hidden in every branch,
                            // which clears feedback left from an earlier password entry.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordmessageLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordOKImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                        }
                        else
                        {
                            // Error layout: Lock_unlockErr is shown with ErrorImage. All three
                            // card images, both buttons and all password fields are hidden, so no
                            // further lock or unlock can be entered through these controls from
                            // this screen.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                messageLabel.Content = _language.Lock_unlockErr;
                                return null;
                            }), null);

                            // All three card images are hidden here, unlike the success layout,
                            // which keeps SDUnlockImage.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDLockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDUnlockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            // ErrorImage becomes visible only in the error layout, and the success
                            // layout hides it again.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ErrorImage.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                RDF8Image.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ReinsertImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            // Unlike the success layout, LockButton is hidden as well as disabled
                            // here.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.IsEnabled = false;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.IsEnabled = false;
                                return null;
                            }), null);

                            // Both password fields and their labels are hidden in the error
                            // layout, so no password can be retyped until they are shown again.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordTextBox.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordTextBox.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            // These two elements are hidden in the error layout too, matching the
                            // success layout.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordmessageLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordOKImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                        }
                    }
                    else if (cardInfo[2].state == CARD_IN || (cardInfo[2].physicalDrive != "" && cardInfo[2].physicalDrive != null))
                    {
                        // This branch is reached only when neither slot 0 nor slot 1 reports a
                        // card. It repeats the slot 1 handling step for step, so any change to
                        // either layout must be made in both branches to keep the slots
                        // consistent.
                        if (checkResult == CARD_LockOff)
                        {
                            // Same unlocked layout as the slot 1 branch, starting with the
                            // Lock_PW2Lock message.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                messageLabel.Content = _language.Lock_PW2Lock;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ErrorImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDLockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            // Again only SDUnlockImage is left visible among the card images.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDUnlockImage.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                RDF8Image.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ReinsertImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            // As in the slot 1 branch, LockButton is shown here but disabled
                            // below.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.IsEnabled = false;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.IsEnabled = false;
                                return null;
                            }), null);
                            // The password fields stay visible after a successful unlock on this
                            // slot too.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordLabel.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordTextBox.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordLabel.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordTextBox.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);
                            // Hidden in both outcomes, as in the slot 1 branch.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordmessageLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordOKImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                        }
                        else
                        {
                            // Same error layout as the slot 1 branch: error message and
                            // ErrorImage, with everything else hidden.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                messageLabel.Content = _language.Lock_unlockErr;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDLockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                SDUnlockImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            // ErrorImage is made visible after the card images are hidden,
                            // matching the slot 1 order.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ErrorImage.Visibility = System.Windows.Visibility.Visible;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                RDF8Image.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ReinsertImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            // Both buttons are hidden and disabled, so the card cannot be locked
                            // or unlocked again from this screen.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                LockButton.IsEnabled = false;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                UnlockButton.IsEnabled = false;
                                return null;
                            }), null);

                            // Password fields are hidden on failure for this slot as well.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                passwordTextBox.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ConfirmPasswordTextBox.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordmessageLabel.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);

                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                PassWordOKImage.Visibility = System.Windows.Visibility.Hidden;
                                return null;
                            }), null);
                        }
                    }
                }
            }
            else if (passwordTextBox.Text == "")
            {
                // Reached only for an empty password. No card call is made, and no image or button
                // changes, only the prompt message.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    messageLabel.Content = _language.Lock_insertPW;
                    return null;
                }), null);
            }
            // Runs on every path, including the empty-field path and the path where slot 0 reports
            // a card. The typed password is therefore never left in the box after a click.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
                passwordTextBox.Text = "";
                return null;
            }), null);
            // ConfirmPasswordTextBox is only emptied by this handler. Its text is never read,
            // compared or sent to the card here.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
                ConfirmPasswordTextBox.Text = "";
                return null;
            }), null);
        }

        /// <summary>
        /// Executes Lock button action: locks the card with the typed password, as
        /// UnlockButton_Click unlocks it. A lock that reaches the card is followed by a new card
        /// scan, which reads the lock state back and shows the locked screen; otherwise the lock
        /// error is shown. Both password fields are cleared at the end on every path.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventsArgs</param>
        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the unlock handler, this one sets controls directly instead of through
            // Dispatcher.Invoke. It does not pause and does not check which slot holds a card
            // before calling the card.
            Language _language = new Language();

            // An empty field shows the insert-password prompt and makes no card call.
            if (passwordTextBox.Text == "")
            {
                // Only the message changes here, and no image or button is touched.
                messageLabel.Content = _language.Lock_insertPW;
            }
            else if (CardLock.SetPwdToLockDevice(ref cardInfo, passwordTextBox.Text) != CARD_LockOn)
            {
                // The lock call runs inside the preceding condition, so it is made exactly once
                // for each non-empty password before its result is tested. Any return other than
                // CARD_LockOn shows Lock_lockErr and leaves the images and buttons as they were.
                messageLabel.Content = _language.Lock_lockErr;
            }
            else if (!CardLock_Scan_Worker.IsBusy)
            {
                // RunWorkerAsync throws InvalidOperationException if the worker is already
                // running, and the IsBusy test avoids that. A successful lock while a scan is in
                // progress starts no new scan and shows no message.
                CardLock_Scan_Worker.RunWorkerAsync();
            }
            // Clearing happens after every branch, whether the result is the empty prompt, the
            // error message or a started scan.
            passwordTextBox.Text = "";
            // ConfirmPasswordTextBox is emptied here but is never compared with passwordTextBox or
            // sent to the card.
            ConfirmPasswordTextBox.Text = "";
        }
    }
}
