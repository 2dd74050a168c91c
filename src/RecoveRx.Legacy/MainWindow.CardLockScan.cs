using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using System.Runtime.Remoting.Lifetime;
using System.Threading;

namespace RecoveRx
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region - BackgroundWorker Finished - **************************************************************************************
        // When your background (CardLock test) finish completely 
        private void CardLock_Scan_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // One Language instance supplies the message for whichever block runs below, and the
            // delegates capture it.
            Language language = new Language();
            // Unboxes the worker's result, so the worker must set it to a boxed int. If the worker
            // threw, reading e.Result rethrows that error instead of returning a value. If Result
            // was never set it is null, and the cast throws.
            int result = (int)e.Result;
            // A result of 1 shows only the green card image with no lock controls. A result of 2
            // or more leads to the drive count and status check below.
            if (result == CARD_READER_IN)
            {
                // Every full screen block sets each image, button and password control explicitly,
                // because anything left unset keeps its state from an earlier scan. Invoke waits
                // for the delegate to run, so the blocks in this method take effect in the order
                // written.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    // print the message
                    messageLabel.Content = language.Lock_cardIn;
                    // Show the Green SD card without error
                    SDImage.Visibility = Visibility.Visible;
                    // Hide the Locked SD card
                    SDLockImage.Visibility = Visibility.Hidden;
                    // Hide the Unlocked SD card
                    SDUnlockImage.Visibility = Visibility.Hidden;
                    // Hide Red SD Error card
                    ErrorImage.Visibility = Visibility.Hidden;
                    // Hide the RDF8 Error card
                    RDF8Image.Visibility = Visibility.Hidden;
                    //Hide the ReInsert Card Image
                    ReinsertImage.Visibility = Visibility.Hidden;
                    // Hide the Lock Button
                    LockButton.Visibility = Visibility.Hidden;
                    // Hide the Unlock button
                    UnlockButton.Visibility = Visibility.Hidden;
                    // Lock button cannot use
                    LockButton.IsEnabled = false;
                    // Unlock button cannot use
                    UnlockButton.IsEnabled = false;
                    // Hide the password label
                    passwordLabel.Visibility = Visibility.Hidden;
                    //Hide the password input box
                    passwordTextBox.Visibility = Visibility.Hidden;
                    // Hide the confirm password label
                    ConfirmPasswordLabel.Visibility = Visibility.Hidden;
                    //Hide the confirm password input box
                    ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
                    //Hide the password message
                    PassWordmessageLabel.Visibility = Visibility.Hidden;
                    //Hide the password ok image
                    PassWordOKImage.Visibility = Visibility.Hidden;
                    // DispatcherOperationCallback must return an object, and the value returned
                    // here is not used.
                    return null;
                }));
            }// If card is inserted
            else if (result >= CARD_IN)
            {
                // Counts every cardInfo entry that has a physical drive. Zero cards also takes the
                // single-card branch below. That branch reads cardInfo[0], [1] and [2], so on this
                // path the array must hold at least three entries.
                int present_SD = 0;
                for (int i = 0; i < cardInfo.Length; i++)
                {
                    // Null and empty both count as no drive. The string != operator handles null,
                    // so neither comparison throws.
                    if (cardInfo[i].physicalDrive != "" && cardInfo[i].physicalDrive != null)
                    {
                        present_SD++;
                    }
                }
                // when only one Card is assert
                if (present_SD <= 1)
                {
                    // do something when SD card in Drive B (0) is error
                    if (cardInfo[0].state == CARD_IN || (cardInfo[0].physicalDrive != "" && cardInfo[0].physicalDrive != null))
                    {
                        // Slot 0 in state 2, or slot 0 holding a drive, shows the error screen.
                        // The next check is not an else, so both blocks can run in turn, and the
                        // later status screens then overwrite this one.
                        this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                        {
                            // print the message
                            messageLabel.Content = language.Lock_blockCF;
                            // Hide the Green SD card without error
                            SDImage.Visibility = Visibility.Hidden;
                            // Hide the Locked SD card
                            SDLockImage.Visibility = Visibility.Hidden;
                            // Hide the Unlocked SD card
                            SDUnlockImage.Visibility = Visibility.Hidden;
                            // Show Red SD Error card
                            ErrorImage.Visibility = Visibility.Visible;
                            // Hide the RDF8 Error card
                            RDF8Image.Visibility = Visibility.Hidden;
                            //Hide the ReInsert Card Image
                            ReinsertImage.Visibility = Visibility.Hidden;
                            // Hide the Lock Button
                            LockButton.Visibility = Visibility.Hidden;
                            // Hide the Unlock button
                            UnlockButton.Visibility = Visibility.Hidden;
                            // Lock button cannot use
                            LockButton.IsEnabled = false;
                            // Unlock button cannot use
                            UnlockButton.IsEnabled = false;
                            // Hide the password label
                            passwordLabel.Visibility = Visibility.Hidden;
                            //Hide the password input box
                            passwordTextBox.Visibility = Visibility.Hidden;
                            // Hide the confirm password label
                            ConfirmPasswordLabel.Visibility = Visibility.Hidden;
                            //Hide the confirm password input box
                            ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
                            //Hide the password message
                            PassWordmessageLabel.Visibility = Visibility.Hidden;
                            //Hide the password ok image
                            PassWordOKImage.Visibility = Visibility.Hidden;
                            return null;
                        }));
                    } 
                    // do something when the SD card inserted is not show in device management(error!), or E random Drive is present
                    if (cardInfo[1].state == CARD_IN || ((cardInfo[1].physicalDrive != "" && cardInfo[1].physicalDrive != null) || (cardInfo[2].state == CARD_IN || (cardInfo[2].physicalDrive != "" && cardInfo[2].physicalDrive != null))))
                    {
                        // Only the green image is hidden here. The rest of the screen is set by
                        // the locked or unlocked block below. If GetSDCardStatus returns anything
                        // other than 1 or 2, nothing further changes and the screen keeps what was
                        // set before. The status call runs inside this handler, after the worker
                        // has finished, and ref lets it replace the cardInfo array.
                        this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                        {
                            // Hide the Green SD card without error
                            SDImage.Visibility = Visibility.Hidden;
                            return null;
                        }));
                        // when card have finish scanning,check the result of the card which is inserted
                        int sdStatus = CardLock.GetSDCardStatus(ref cardInfo);
                        // Give the result to user and allow user decisions
                        // result can be 0-not lock not rdf8. 1-locked,2-unlocked,3-separate
                        if (sdStatus == CARD_LockOn)// card has been locked
                        {
                            // Locked: only the unlock button and a single password field are
                            // shown. Both buttons stay disabled, and nothing in this method
                            // enables them.
                            this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                // print the message
                                messageLabel.Content = language.Lock_PW2Unlock;
                                // Hide the Green SD card without error
                                SDImage.Visibility = Visibility.Hidden;
                                // Show the Locked SD card
                                SDLockImage.Visibility = Visibility.Visible;
                                // Hide the Unlocked SD card
                                SDUnlockImage.Visibility = Visibility.Hidden;
                                // Hide Red SD Error card
                                ErrorImage.Visibility = Visibility.Hidden;
                                // Hide the RDF8 Error card
                                RDF8Image.Visibility = Visibility.Hidden;
                                //Hide the ReInsert Card Image
                                ReinsertImage.Visibility = Visibility.Hidden;
                                // Hide the Lock Button
                                LockButton.Visibility = Visibility.Hidden;
                                // Show the Unlock button
                                UnlockButton.Visibility = Visibility.Visible;
                                // Lock button cannot use
                                LockButton.IsEnabled = false;
                                // Unlock button cannot use
                                UnlockButton.IsEnabled = false;
                                // Show the password label
                                passwordLabel.Visibility = Visibility.Visible;
                                //Show the password input box
                                passwordTextBox.Visibility = Visibility.Visible;
                                // Hide the confirm password label
                                ConfirmPasswordLabel.Visibility = Visibility.Hidden;
                                //Hide the confirm password input box
                                ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
                                //Hide the password message
                                PassWordmessageLabel.Visibility = Visibility.Hidden;
                                //Hide the password ok image
                                PassWordOKImage.Visibility = Visibility.Hidden;
                                return null;
                            }));
                        }
                        else if (sdStatus == CARD_LockOff)// card has been unlocked
                        {
                            // Unlocked: the lock button is shown together with the password and
                            // confirm password fields. Both buttons stay disabled here as well.
                            this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                // print the message
                                messageLabel.Content = language.Lock_PW2Lock;
                                // Hide the Green SD card without error
                                SDImage.Visibility = Visibility.Hidden;
                                // Hide the Locked SD card
                                SDLockImage.Visibility = Visibility.Hidden;
                                // Show the Unlocked SD card
                                SDUnlockImage.Visibility = Visibility.Visible;
                                // Hide Red SD Error card
                                ErrorImage.Visibility = Visibility.Hidden;
                                // Hide the RDF8 Error card
                                RDF8Image.Visibility = Visibility.Hidden;
                                //Hide the ReInsert Card Image
                                ReinsertImage.Visibility = Visibility.Hidden;
                                // Show the Lock Button
                                LockButton.Visibility = Visibility.Visible;
                                // Hide the Unlock button
                                UnlockButton.Visibility = Visibility.Hidden;
                                // Lock button cannot use
                                LockButton.IsEnabled = false;
                                // Unlock button cannot use
                                UnlockButton.IsEnabled = false;
                                // Show the password label
                                passwordLabel.Visibility = Visibility.Visible;
                                //Show the password input box
                                passwordTextBox.Visibility = Visibility.Visible;
                                // Show the confirm password label
                                ConfirmPasswordLabel.Visibility = Visibility.Visible;
                                //Show the confirm password input box
                                ConfirmPasswordTextBox.Visibility = Visibility.Visible;
                                //Hide the password message
                                PassWordmessageLabel.Visibility = Visibility.Hidden;
                                //Hide the password ok image
                                PassWordOKImage.Visibility = Visibility.Hidden;
                                return null;
                            }));
                        }
                    }
                }
                else // more than one SD card is detected 
                {
                    // Two or more cards with a drive: the error image and the Lock_oneCard message
                    // are shown, and every lock and password control is hidden.
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                    {
                        // print the message
                        messageLabel.Content = language.Lock_oneCard;
                        // Hide the Green SD card without error
                        SDImage.Visibility = Visibility.Hidden;
                        // Hide the Locked SD card
                        SDLockImage.Visibility = Visibility.Hidden;
                        // Hide the Unlocked SD card
                        SDUnlockImage.Visibility = Visibility.Hidden;
                        // Show Red SD Error card
                        ErrorImage.Visibility = Visibility.Visible;
                        // Hide the RDF8 Error card
                        RDF8Image.Visibility = Visibility.Hidden;
                        //Hide the ReInsert Card Image
                        ReinsertImage.Visibility = Visibility.Hidden;
                        // Hide the Lock Button
                        LockButton.Visibility = Visibility.Hidden;
                        // Hide the Unlock button
                        UnlockButton.Visibility = Visibility.Hidden;
                        // Lock button cannot use
                        LockButton.IsEnabled = false;
                        // Unlock button cannot use
                        UnlockButton.IsEnabled = false;
                        // Hide the password label
                        passwordLabel.Visibility = Visibility.Hidden;
                        //Hide the password input box
                        passwordTextBox.Visibility = Visibility.Hidden;
                        // Hide the confirm password label
                        ConfirmPasswordLabel.Visibility = Visibility.Hidden;
                        //Hide the confirm password input box
                        ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
                        //Hide the password message
                        PassWordmessageLabel.Visibility = Visibility.Hidden;
                        //Hide the password ok image
                        PassWordOKImage.Visibility = Visibility.Hidden;
                        return null;
                    }));
                }
            }
            else// when card is not locked and rdf8
            {
                // Reached for a result of 0 or any negative value. Shows the RDF8 image with all
                // lock and password controls hidden.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    // print the message
                    messageLabel.Content = language.Lock_RDF8;
                    // Hide the Green SD card without error
                    SDImage.Visibility = Visibility.Hidden;
                    // Hide the Locked SD card
                    SDLockImage.Visibility = Visibility.Hidden;
                    // Hide the Unlocked SD card
                    SDUnlockImage.Visibility = Visibility.Hidden;
                    // Hide Red SD Error card
                    ErrorImage.Visibility = Visibility.Hidden;
                    // Show the RDF8 Error card
                    RDF8Image.Visibility = Visibility.Visible;
                    //Hide the ReInsert Card Image
                    ReinsertImage.Visibility = Visibility.Hidden;
                    // Hide the Lock Button
                    LockButton.Visibility = Visibility.Hidden;
                    // Hide the Unlock button
                    UnlockButton.Visibility = Visibility.Hidden;
                    // Lock button cannot use
                    LockButton.IsEnabled = false;
                    // Unlock button cannot use
                    UnlockButton.IsEnabled = false;
                    // Hide the password label
                    passwordLabel.Visibility = Visibility.Hidden;
                    //Hide the password input box
                    passwordTextBox.Visibility = Visibility.Hidden;
                    // Hide the confirm password label
                    ConfirmPasswordLabel.Visibility = Visibility.Hidden;
                    //Hide the confirm password input box
                    ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
                    //Hide the password message
                    PassWordmessageLabel.Visibility = Visibility.Hidden;
                    //Hide the password ok image
                    PassWordOKImage.Visibility = Visibility.Hidden;
                    return null;
                }));
            }
        }
        #endregion
    }
}
