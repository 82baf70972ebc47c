using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DeviceNet.Channels.MTP;
using DeviceNet.Devices;
using DeviceNet.Devices.GCQ;
using GCQuad_Firmware_Upgrader.Properties;
using System.Threading;
using System.Windows.Threading;

namespace GCQuad_Firmware_Upgrader
{
    public partial class MainWindow : Window
    {
        #region Member Variables

        DeviceManager manager;
        GCQuad gcq;

        /// <summary>
        /// Shown until the first connect. IsConnected compares against it, so it must hold the
        /// connected device's serial.
        /// </summary>
        string mSerialNumber = "0000";
        GCQVersionData mOldVersion = new GCQVersionData();
        GCQVersionData mNewVersion = new GCQVersionData();
        string mWarning = "";
        string mDetails = "";
        string mNotice = "";

        /// <summary>
        /// Starts at 1 and advances once per stage. Stage n of d covers (n-1)/d to n/d of the bar.
        /// </summary>
        byte mProgressBarCount = 1;
        /// <summary>
        /// 24 ticks per second gives a timer interval of 1000/24, about 41.7 ms.
        /// mThreadPause_milliseconds (41) is roughly one tick.
        /// </summary>
        const double mProgressBarFramerate = 24; // ticks per second
        double mProgressBarDuration_seconds = 0;
        double mProgressStartingPercentage = 0;
        double mProgressMaxPercentage = 100;
        const double mConnectPollingInterval_seconds = 2;
        const int mThreadPause_milliseconds = 41;
        const int mUtilityTimeout_milliseconds = 3000;
        /// <summary>
        /// Doubled (120 s) as the give-up limit in RestartWait and in the radio polling loop.
        /// </summary>
        const int mGCQRestartNag_milliseconds = 60000;
        DispatcherTimer mConnectionTimer = new DispatcherTimer();
        DispatcherTimer mProgressTimer = new DispatcherTimer();
        Stopwatch mStopwatch = new Stopwatch();
        Thread mUpgradeThread;

        int mProgress = 0;
        enum UploadResult
        {
            UPLOAD_SUCCEEDED = 0,
            UPLOAD_FAILED
        };
        /// <summary>
        /// NagUser sets this and MainButtonClick clears it. The worker thread stays blocked until
        /// it is cleared.
        /// </summary>
        bool mMessageAcknowledgmentPending = false;

        private delegate void CompletionDelegate();

        #endregion

        #region Constructor

        public MainWindow()
        {
            InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(WindowClosing);

            manager = new DeviceManager(() => { return new MTPChannel(); });

            GetUpgradeInfo();

            this.SerialNumber.Content = mSerialNumber;
            this.OldVersion.Content = mOldVersion.TivaVersion;
            this.NewVersion.Content = mNewVersion.TivaVersion;
            this.Details.Content = mDetails;
            // The cast truncates, so 90.7 shows as "90 seconds".
            this.EstimatedTime.Content = ((int)mProgressBarDuration_seconds).ToString() + " seconds";

            this.StartConnectionPolling();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Cleanup();
        }

        #endregion

        #region Button Event Handlers

        private async void StartButtonClick(object sender, RoutedEventArgs e)
        {
            await StartUpgrade();
        }

        private void MainButtonClick(object sender, RoutedEventArgs e)
        {
            // While a nag is pending, the button only releases the waiting worker and must not
            // close the app.
            if (mMessageAcknowledgmentPending)
            {
                mMessageAcknowledgmentPending = false;
                return;
            }
            

            this.Cleanup();

            // Ends the process, including any worker still running.
            Environment.Exit(0);
        }

        #endregion

        #region ShowX Functions

        private void ShowConnectionStatus()
        {
            this.SerialNumber.Content = mSerialNumber;
            this.OldVersion.Content = mOldVersion.TivaVersion;

            if (IsConnected())
            {
                ShowFirmware();
            }
            else
            {
                this.skpStart.Visibility = System.Windows.Visibility.Hidden;

                mWarning = "PLEASE CONNECT A DEVICE";
                ShowWarning();
            }
        }

        private void ShowFirmware()
        {
            this.Details.Content = mDetails;

            // Negative means the bundled version is older than the device's, and zero means they
            // are equal.
            int result = mNewVersion.TivaVersionCompareTo(mOldVersion);
            if (result < 0)
                StartButton.Content = "ROLLBACK";
            else if (result == 0)
                StartButton.Content = "OVERWRITE";
            else
                StartButton.Content = "UPGRADE";

            this.skpVersion.Visibility = System.Windows.Visibility.Visible;
            this.Details.Visibility = System.Windows.Visibility.Visible;
            this.skpStart.Visibility = System.Windows.Visibility.Visible;
            this.Warning.Visibility = System.Windows.Visibility.Hidden;
            this.skpProgress.Visibility = System.Windows.Visibility.Hidden;
            this.skpUnplugWarning.Visibility = System.Windows.Visibility.Hidden;
            this.skpSuccess.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowProgressBar()
        {
            this.skpProgress.Visibility = System.Windows.Visibility.Visible;
            this.skpUnplugWarning.Visibility = System.Windows.Visibility.Visible;
            this.skpVersion.Visibility = System.Windows.Visibility.Hidden;
            this.Details.Visibility = System.Windows.Visibility.Hidden;
            this.skpStart.Visibility = System.Windows.Visibility.Hidden;
            this.skpSuccess.Visibility = System.Windows.Visibility.Hidden;

            this.prgProgress.Value = 0;
            this.lblProgress.Content = 0 + "%";
        }

        private void ShowResult()
        {
            this.Notice.Content = mNotice;

            this.skpSuccess.Visibility = System.Windows.Visibility.Visible;
            this.MainButton.Content = "CLOSE";
            this.MainButton.Visibility = System.Windows.Visibility.Visible;
            this.skpVersion.Visibility = System.Windows.Visibility.Hidden;
            this.Details.Visibility = System.Windows.Visibility.Hidden;
            this.skpStart.Visibility = System.Windows.Visibility.Hidden;
            this.skpUnplugWarning.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowWarning()
        {
            this.Warning.Content = mWarning;

            this.Warning.Visibility = System.Windows.Visibility.Visible;
            this.skpVersion.Visibility = System.Windows.Visibility.Hidden;
            this.Details.Visibility = System.Windows.Visibility.Hidden;
            this.skpProgress.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowNotice()
        {
            this.Notice.Content = mNotice;
            this.MainButton.Content = "OK";
            this.MainButton.Visibility = System.Windows.Visibility.Visible;
            this.skpStart.Visibility = System.Windows.Visibility.Hidden;
            this.skpUnplugWarning.Visibility = System.Windows.Visibility.Hidden;
            this.skpSuccess.Visibility = System.Windows.Visibility.Visible;
        }

        private void ShowMessage()
        {
            this.StatusMessage.Content = mNotice;
            this.MainButton.Visibility = System.Windows.Visibility.Hidden;
            this.skpStart.Visibility = System.Windows.Visibility.Hidden;
            this.skpSuccess.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Upgrade Functions

        /// <summary>
        /// Read information from the info text file. The first information is the 
        /// version of the file, the second is the text for the firmware description,
        /// and the third is the estimated time, which we use to display a progress bar.
        /// 
        /// Connect attempts to connect to the GCQuad device (If not already connected) and 
        /// extract the serial number and firmware version for display.
        /// </summary>
        private void GetUpgradeInfo()
        {
            Connect();
            this.ShowConnectionStatus();

            // RemoveEmptyEntries keeps "\r\n" pairs and blank lines from shifting the indices. The
            // resource needs at least three non-empty lines, or the indexing below throws.
            var infoLines = Properties.Resources.INFO.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            mNewVersion.TivaVersion = infoLines[0];

            mDetails = infoLines[1];

            // Invariant culture parses "90.5" the same way on every locale.
            mProgressBarDuration_seconds = Convert.ToDouble(infoLines[2], System.Globalization.CultureInfo.InvariantCulture);

            mNewVersion.RadioVersion = Properties.Resources.RedpineFW;
        }
        #endregion

        #region Cleanup Functions

        /// <summary>
        /// Cleanup any resources used by the Upgrader.
        /// </summary>
        void Cleanup()
        {
            mProgressTimer.Stop();
            mConnectionTimer.Stop();
            mStopwatch.Stop();
            StopUpgrade();
        }
        #endregion

        #region Do Upgrade Functions

        /// <summary>
        /// Start the firmware upgrade. Firmware upgrading when done on the main thread freezes 
        /// the app making it appear that it is hung. Performing the upgrade in a new task 
        /// alleviates this issue.
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task StartUpgrade()
        {
            // UpgradeFirmware runs on a pool thread, so every UI change inside it goes through
            // Dispatcher. Nothing after the await needs the UI thread.
            await System.Threading.Tasks.Task.Run(() => {
                this.UpgradeFirmware();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stop the upgrade process.
        /// </summary>
        /// <returns>true if the upgrade thread was successfully aborted</returns>
        bool StopUpgrade()
        {
            if(mUpgradeThread != null)
            {
                mUpgradeThread.Abort();
            }
            return true;
        }


        /// <summary>
        /// Upgrade the firmware on the connected device.
        /// </summary>
        private void UpgradeFirmware()
        {
            MainWindow.UploadResult result = MainWindow.UploadResult.UPLOAD_FAILED;

            // true if the version of firmware being replaced/upgraded is lower than 1.1 NOT including release stage or build number
            bool tivaRequiresPreUpdate = mOldVersion.TivaVersionCompareTo(1, 1, mOldVersion.TivaReleaseVersion, mOldVersion.TivaBuildNumber) < 0;
            // true if the new common firmware is at least version 1.3.XX.XX
            bool tivaWillThenRequireRF = mNewVersion.TivaVersionCompareTo(1, 3, mNewVersion.TivaReleaseVersion, mNewVersion.TivaBuildNumber) >= 0;
            // true if the old and new radio versions do not match and the new common firmware will require the new version of the RF
            bool radioRequiresUpdate = ((mOldVersion.RadioVersionCompareTo(mNewVersion) != 0) & tivaWillThenRequireRF);

            // One to three stages. With both the pre-update and the radio stage, each takes a
            // third of the bar.
            byte numberProgressBarSections = (byte)(1 + (tivaRequiresPreUpdate ? 1 : 0) + (radioRequiresUpdate ? 1 : 0));

                #region Begin By Updating Tiva's Common Firmware if Running Version Pre 1.1 (Version 0.X)

                /*
                 * If Tiva Version Pre 1.1 (ie Version 1.0 or lower)
                */
                if (tivaRequiresPreUpdate)
                {
                    StartNextProgressBarSection(numberProgressBarSections);
                    try
                    {
                        Connect();

                        gcq.SendFile(Properties.Resources.TIVAIntermediate, "TIVA.bin");
                        gcq.SendFile(Properties.Resources.DSPIntermediate, "DSP.bin");
                        RestartWait();

                        result = MainWindow.UploadResult.UPLOAD_SUCCEEDED;
                    }
                    catch
                    {
                        // Swallow Exception
                    }
                }
                #endregion

                #region Upgrade Tiva's Common Firmware

                /*
                 * If The Previous Update Failed, Do Not Attempt to Update Now
                */
                if (!tivaRequiresPreUpdate || result == MainWindow.UploadResult.UPLOAD_SUCCEEDED)
                {
                    // Runs when no pre-update is needed or the pre-update succeeded.
                    StartNextProgressBarSection(numberProgressBarSections);

                    // Reset so that a pre-update success does not count for this stage.
                    result = MainWindow.UploadResult.UPLOAD_FAILED;
                    try
                    {
                        Connect();

                        gcq.SendFile(Properties.Resources.TIVA, "TIVA.bin");
                        gcq.SendFile(Properties.Resources.DSP, "DSP.bin");
                        gcq.SendFile(Properties.Resources.DBOOT, "DBOOT.bin");
                        RestartWait();
                        
                        // RestartWait reconnects through Connect, which re-reads mOldVersion from
                        // the restarted device. Success therefore means the device now reports the
                        // new version.
                        if (mOldVersion.TivaVersionCompareTo(mNewVersion) == 0)
                        {
                            result = MainWindow.UploadResult.UPLOAD_SUCCEEDED;
                        }
                    }
                    catch
                    {
                        // Swallow Exception
                    }
                }
                #endregion

                #region Update Radio Version 1.X

                /* Update Radio Compliant Versions */
                if (radioRequiresUpdate && result == MainWindow.UploadResult.UPLOAD_SUCCEEDED)
                {
                    StartNextProgressBarSection(numberProgressBarSections);

                    // Checked again because mOldVersion was re-read after the last restart.
                    if (mOldVersion.RadioVersionCompareTo(mNewVersion) != 0)
                    {
                        result = MainWindow.UploadResult.UPLOAD_FAILED;
                        try
                        {
                            Connect();

                            gcq.SendFile(Properties.Resources.redpine, "redpine.bin");
                            // busy wait until the radio finishes updating or until it times out
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            // Polls once a second for up to 120 s, and leaves early once the radio
                            // version matches.
                            while (sw.ElapsedMilliseconds < (mGCQRestartNag_milliseconds * 2))
                            {
                                mOldVersion = gcq.RetrieveVersionData();
                                if (mOldVersion.RadioVersionCompareTo(mNewVersion) == 0)
                                    break;
                                Thread.Sleep(1000); // let it sleep for a second before asking again
                            }
                            sw.Stop();
                            RestartWait();

                            if (mOldVersion != null && mOldVersion.RadioVersionCompareTo(mNewVersion) == 0)
                            {
                                result = MainWindow.UploadResult.UPLOAD_SUCCEEDED;
                            }
                        }
                        catch
                        {
                            // Swallow Exception
                        }
                    }
                }
                #endregion

                #region Show Result Summary

                // The bar is frozen where it stands. A fresh connect tells a lost device apart
                // from one that answers but failed.
                if (result == MainWindow.UploadResult.UPLOAD_FAILED)
                {
                    this.StopProgressBar();

                    this.Connect();
                    if (!this.IsConnected())
                    {
                        this.mWarning = "CONNECTION FAILURE";
                        this.Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowWarning), null);
                        this.mNotice = "YOU MAY NEED TO POWER CYCLE YOUR DEVICE";
                    }
                    else 
                    {
                        this.mWarning = "DEVICE ERROR";
                        this.Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowWarning), null);
                        this.mNotice = "FIRMWARE VERSION " + this.mNewVersion.TivaVersion + " FAILED";
                    }

                    this.Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowResult), null);
                }
                else
                {
                    // Waits until the time-driven bar reaches 100, so the result is not shown over
                    // a partly filled bar. This only happens once elapsed time covers the whole
                    // estimated duration.
                    while (this.ProgressBarPercentage < 100)
                    {
                        Thread.Sleep(mThreadPause_milliseconds);
                    }

                    if (result == MainWindow.UploadResult.UPLOAD_SUCCEEDED)
                        this.mNotice = "FIRMWARE VERSION " + this.mNewVersion.TivaVersion + " INSTALLED";
                    else
                        this.mNotice = "FIRMWARE VERSION " + this.mNewVersion.TivaVersion + " FAILED";
                    this.Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowResult), null);
                }
                #endregion
        }

        /// <summary>
        /// Restarts the device and waits for it to reenumerate.
        /// </summary>
        private void RestartWait()
        {
            try
            {
                // Waits 1 s after the reset before polling for reconnection.
                gcq.Reset();
                Thread.Sleep(1000);
            }
            catch
            {
                // Blocks this worker until the user presses OK.
                NagUser("AUTO-RESTART FAILED");
                mNotice = "PLEASE TURN OFF YOUR DEVICE";
                Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowMessage), null);
                while (this.IsConnected())
                {
                    this.Connect();
                    Thread.Sleep(1000);
                }

                mNotice = "PLEASE RESTART YOUR DEVICE";
                Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowMessage), null);
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool userNagged = false;
            while (!this.IsConnected())
            {
                if (sw.ElapsedMilliseconds >= mGCQRestartNag_milliseconds && !userNagged)
                {
                    mNotice = "PLEASE RESTART YOUR DEVICE";
                    Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowMessage), null);
                    userNagged = true;
                }
                
                // After 120 s the user is offered shutdown. Invoke blocks the worker until the
                // dialog closes, and Cancel keeps waiting.
                if(sw.ElapsedMilliseconds > (mGCQRestartNag_milliseconds*2))
                { // increased Min Time to 2 minutes from mGCQRestartNag_milliseconds
                    Dispatcher.Invoke(new Action(() => {
                        if (MessageBox.Show("Could not restart or reconnect to device. Application will now close!", "Firmware Upgrader", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                        {
                            Application.Current.Shutdown();
                        }
                    }));
                }
                this.Connect();
                Thread.Sleep(1000);
            }
        }

        #endregion

        #region Progress Bar Functions
        
        /// <summary>
        /// Show the Progress Bar and Initialize it to 0
        /// </summary>
        private void StartProgressBar()
        {
            this.ShowProgressBar();

            this.mConnectionTimer.Stop();
                       
            StatusMessage.Content = "PLEASE DO NOT UNPLUG DEVICE";

            // 1000 / 24 gives an interval of about 41.67 ms.
            mProgressTimer.Interval = TimeSpan.FromMilliseconds(1000.0d / mProgressBarFramerate);
            mProgressTimer.Tick += new EventHandler(ProgressBarTimerTick);
            mProgressTimer.Start();
            
            mStopwatch.Reset();
            mStopwatch.Start();
        }

        /// <summary>
        /// Advance the progress bar to its next section.
        /// </summary>
        private void StartNextProgressBarSection(byte divisor)
        {
            // With divisor 3 and mProgressBarCount 2, the stage spans 33.3 % to 66.7 %. Any
            // divisor other than 2 or 3 uses the whole bar.
            double progressMaximumPercentage = (100.0d / divisor);

            switch (divisor)
            {
                case 2:
                case 3:
                    mProgressStartingPercentage = (mProgressBarCount - 1) * progressMaximumPercentage;
                    mProgressMaxPercentage = mProgressBarCount * progressMaximumPercentage;
                    break;
                default:
                    mProgressStartingPercentage = 0;
                    mProgressMaxPercentage = 100;
                    break;
            }
            
            // Advanced after the bounds are computed, so the first stage uses count 1.
            mProgressBarCount++;
            // Synchronous, so the timer is running before the stage's work starts. The timer and
            // the controls belong to the UI thread.
            Dispatcher.Invoke(new Action(StartProgressBar));
        }

        /// <summary>
        /// Updates the progress bar once per framerate.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressBarTimerTick(object sender, EventArgs e)
        {
            // mProgressBarDuration_seconds estimates the whole upgrade, not one stage. For
            // example, with 90 s, a start of 33.3 and 45 s elapsed, this gives 83, which is then
            // held at the stage maximum.
            int progress = (int)Math.Round(((0.001d * mStopwatch.ElapsedMilliseconds) / mProgressBarDuration_seconds * 100.0d) + mProgressStartingPercentage);
            if (progress >= mProgressMaxPercentage)
            {
                // The timer stops only when the raw value reaches 100. Before that the bar holds
                // at the stage maximum, and the cast truncates 66.67 to 66.
                if (progress >= 100)
                {
                    StopProgressBar();
                    // In the last stage the maximum is 100, which releases the wait in
                    // UpgradeFirmware.
                    ProgressBarPercentage = (int)mProgressMaxPercentage;
                    StatusMessage.Content = "VALIDATING - DO NOT UNPLUG DEVICE";
                }
                else
                {
                    ProgressBarPercentage = (int)mProgressMaxPercentage;
                }
            }
            else
            {
                ProgressBarPercentage = progress;
            }
        }

        /// <summary>
        /// Stops the progress bar and resets it.
        /// </summary>
        private void StopProgressBar()
        {
            if (mProgressTimer != null)
                mProgressTimer.Stop();
            if (mStopwatch != null)
                mStopwatch.Stop();
        }
        /// <summary>
        /// Getter and Setter for percentage based next completed bar.
        /// </summary>
        public int ProgressBarPercentage
        {
            get
            {
                return mProgress;
            }
            set
            {
                // Sets controls directly, so this setter must run on the UI thread.
                prgProgress.Value = mProgress = value;
                lblProgress.Content = string.Format("{0}%", mProgress);
            }
        }

        #endregion

       #region Connection Functions

        /// <summary>
        /// Attempts to connect to the device. If it is already connected
        /// it will not change the variables. This function keeps the state of the app
        /// connection and the device connection isolated to each other with respect to 
        /// their connection states.
        /// 
        /// It also allows for the update of variables in the GUI, so cleanly informing
        /// the user that they have connected properly.
        /// </summary>
        private void Connect()
        {
            try
            {
                // While the same device still answers, gcq and mOldVersion keep their values.
                if (IsConnected())
                    return;

                manager.FindAllDevices();

                if (manager.Devices.Count > 0)
                {
                    // The first device found is adopted. After that, only a device with the same
                    // serial is accepted, so another unit plugged in is ignored.
                    if (gcq == null)
                    {
                        // There is only ever one GCQuad connected to the computer at once. 
                        GCQuad tmp = manager.Devices[0];
                        GCQDeviceInfo deviceInfo = tmp.RetrieveDeviceInfo();
                        GCQVersionData version = GetFWVersion(tmp);

                        // Fields are assigned only after both reads succeed. If a read throws, the
                        // catch below leaves the previous state in place.
                        gcq = tmp;
                        mSerialNumber = deviceInfo.SerialNumber;
                        mOldVersion = version;
                    }
                    else
                    {
                        GCQuad tmp = manager.Devices.FirstOrDefault(x => x.RetrieveDeviceInfo().SerialNumber == this.mSerialNumber);
                        if (tmp != null)
                        {
                            GCQVersionData version = GetFWVersion(tmp);

                            gcq = tmp;
                            mOldVersion = version;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Continues asking the device for version data for a specified time until the
        /// radio version number is not 0. This is intended to handle the case where version data is requested
        /// when the device is dormant and the returned data is invalid.
        /// </summary>
        /// <param name="q">The device</param>
        /// <returns>The device's response</returns>
        private GCQVersionData GetFWVersion(GCQuad q)
        {
            // Retries for up to 10 s until the radio firmware version is nonzero. On timeout it
            // returns the last response, which may be null or zero.
            GCQVersionData tmp;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                tmp = q.RetrieveVersionData();
                if (tmp != null && tmp.RadioFirmwareVersion != 0)
                    break;
            } while (sw.ElapsedMilliseconds < 10000);
            sw.Stop();

            return tmp;
        }

        /// <summary>
        /// Starts a timer which handles the initial and reestablishing of the device connection.
        /// </summary>
        private void StartConnectionPolling()
        {
            this.ShowConnectionStatus();

            // Ticks every 100 ms, but ConnectionTimerTick reconnects only every 2 s.
            mConnectionTimer.Interval = TimeSpan.FromMilliseconds(100);
            mConnectionTimer.Tick += new EventHandler(ConnectionTimerTick);
            mConnectionTimer.Start();
            mStopwatch.Reset();
            mStopwatch.Start();
        }

        /// <summary>
        /// Every time an interval hits a polling interval the connection is updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionTimerTick(object sender, EventArgs e)
        {
            if ((mStopwatch.ElapsedMilliseconds * 0.001d) >= mConnectPollingInterval_seconds)
            {
                Connect();
                ShowConnectionStatus();
                mStopwatch.Reset();
                mStopwatch.Start();
            }
        }

        /// <summary>
        /// Checks to see if the device is actually connected. This can sometimes be
        /// out of sync if a device is unplugged and attempts a data transfer. This function
        /// is primarily designed to handle the case where we believe we are connected but we
        /// are not.
        /// </summary>
        /// <returns></returns>
        private bool IsConnected()
        {
            if (gcq == null)
                return false;

            try
            {
                // Any exception, or a different serial, counts as not connected.
                return gcq.RetrieveDeviceInfo().SerialNumber == mSerialNumber;
            }
            catch
            {
                return false;
            }
        }
        #endregion


        #region User Interface

        /// <summary>
        /// Displays a message to the user. Any work the had previously been done before this function
        /// is permanent. This function servers to tell the user that they need to
        /// take an action in order for the program flow to continue. This message cannot be ended
        /// unless the user takes that action. Such actions are handled in UI manners and take place
        /// in the MainButtonClick function.
        /// </summary>
        /// <param name="message"></param>

        private void NagUser(string message)
        {
            mNotice = message;
            mMessageAcknowledgmentPending = true;
            Dispatcher.BeginInvoke(new CompletionDelegate(this.ShowNotice), null);
            // This busy wait must run off the UI thread. Otherwise MainButtonClick could never run
            // to clear the flag.
            while (mMessageAcknowledgmentPending)
            {
                Thread.Sleep(mThreadPause_milliseconds);
            }
        }
        #endregion
    }
}
