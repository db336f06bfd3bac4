/*
 * Wraps one LannoRex Update controller that checks for, downloads and applies updates in the
 * background, and publishes progress through the Status property and the StatusChanged event. The
 * private constructor runs only through GetUpdater. It sets the controller's location, signing key
 * and proxy from settings, and it keeps the proxy in step by listening for settings changes. A
 * check started by InitiateBackgroundCheck ends in the check-completed handler: a startup check
 * starts downloading at once, while a manual check waits for StartDownload. Before that, the
 * UpdateFound handler narrows the chosen release by license state. Download progress and
 * completion feed the kilobyte counters, the notify icon and the tray window, and ApplyUpdate
 * hands over to the controller only once the status is ReadyToApply.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.Net;
using Ralbevio.LannoRex.Update.Controller;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// This is a singleton class used to manage all update-related activities.  UI elements in the application
    /// subscribe for events to update their display using the StatusChanged event.
    /// </summary>
    internal class Updater : IDisposable
    {
        #region instance member fields

        // constants
        private static string mProxySecret = "PROXY_SECRET_PLACEHOLDER";

        // singleton instance
        private static Updater mUpdater;

        // controller used to check for and download updates in the background.
        private UpdateController mUpdateController;

        // current update status
        private UpdateStatus mStatus;

        // error that occurred while performing operations
        private Exception mError;

        // notification icon that displays status of updates on the task bar
        private NotifyIcon mNotifyIcon;
        /// <summary>
        /// Set by InitiateBackgroundCheck and read by the check-completed handler to decide whether
        /// to start downloading without waiting for the user.
        /// </summary>
        private bool mIsStartupCheck;

        // reference to UI window if it exists - lets us manage what happens with multiple clicks
        private UpdateWindowTray mTrayUI;

        // container required to use message boxes, notify icons
        private IContainer mContainer = new Container();
        /// <summary>
        /// Supplied through the Context setter; ApplyUpdate and the update-starting handler call
        /// into it, so it must be set before an update is applied.
        /// </summary>
        private ApplicationContext mContext;

        // progress display variables
        private int mPercentComplete;
        /// <summary>
        /// Kilobytes here are whole thousands of bytes, produced by integer division in the
        /// progress and check handlers.
        /// </summary>
        private long mKbytesDownloaded;
        private long mKbytesTotal;
        /// <summary>
        /// Time the current download was started by StartDownload; with mInitialKbytes it forms the
        /// baseline for EstimatedTimeRemaining.
        /// </summary>
        private DateTime mInitialTime;
        /// <summary>
        /// First kilobyte count reported after the download started; zero means no baseline yet,
        /// and download completion resets it to zero.
        /// </summary>
        private long mInitialKbytes;
        /// <summary>
        /// Backing delegate for the StatusChanged event, invoked by the Status setter.
        /// </summary>
        private EventHandler mStatusChanged;
        /// <summary>
        /// Cache used by EstimatedTimeRemaining so the estimate changes at most once per whole
        /// elapsed second.
        /// </summary>
        private int mLastElapsedTime;
        private int mLastEstimatedTimeRemaining;

        // dispose flag to prevent multiple disposal.
        private bool mDisposed;
        #endregion

        #region Construction

        /// <summary>
        /// Hide constructor.  Sets up update manager and event handlers.
        /// </summary>
        private Updater()
        {
            // When the flag is set, settings from a previously installed version are copied
            // forward, and the flag is then cleared so later starts skip the copy.
            if (Properties.Settings.Default.Updater_UpgradeSettings)
            {
                Properties.Settings.Default.Upgrade();            // upgrade settings from older version.

                // do not upgrade these settings anymore.
                Properties.Settings.Default.Updater_UpgradeSettings = false;
            }

            // assign the proxy options.
            Properties.Settings.Default.PropertyChanged +=
                new PropertyChangedEventHandler(Default_PropertyChanged);

            // create an update controller
            mUpdateController = new UpdateController();
            // The controller's Version, which UpdateFound compares release numbers against, is
            // read back from the controller after these settings are applied.
            mUpdateController.ApplicationId = new Guid("00000000-0000-0000-0000-000000000000");
            mUpdateController.UseHostAssemblyVersion = true;
            mUpdateController.EnableAutoChaining = true;
            try
            {
                // A file named testerupdatelocation.txt in the working directory overrides the
                // update location. Line one gives the location, and lines two to four give the
                // user name, password and domain.
                if (File.Exists("testerupdatelocation.txt"))
                {
                    string[] s = File.ReadAllLines("testerupdatelocation.txt");
                    if (s != null && s.Length > 0)
                    {
                        mUpdateController.UpdateLocation = s[0].Trim();
                    }
                    // Credentials are read only when at least four lines exist, so a file with two
                    // or three lines changes the location but sets no credentials.
                    if (s != null && s.Length > 3)
                    {
                        mUpdateController.UpdateLocationUserName = s[1].Trim();
                        mUpdateController.UpdateLocationPassword = s[2].Trim();
                        mUpdateController.UpdateLocationDomain = s[3].Trim();
                    }
                }
                else
                {
                    // Without the override file, the fixed release location is used.
                    mUpdateController.UpdateLocation = "http://updates.example/updates/lannorexsketch";
                }
            }
            catch (IOException)
            {
                // An I/O or security failure while reading the override leaves the update location
                // empty; any other exception is swallowed and keeps whatever location was assigned
                // before it.
                mUpdateController.UpdateLocation = "";
            }
            catch (SecurityException)
            {
                mUpdateController.UpdateLocation = "";
            }
            catch (Exception)
            {
            }
            // The RSA public key, given as key XML, is handed to the controller; nothing else in
            // this class reads it.
            mUpdateController.PublicKeyToken = "<RSAKeyValue><Modulus>qxlgyY/F4QBx3mUR0PQhaDFEf5CluUZdkmTgUbXCIm4kMJBrpFbJSnjqV2NuabxilT6VE4WKyg1I31+Gbv/W/0ImzVYb+inhSTNZsskddkikXEGY15UP6G4DYNA/lnECY3v9rm57EWv1js/xuRwrxx4gxm+Z2U0pbIAGxrX0bLE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            // Any elevation the update needs is requested through UAC.
            mUpdateController.ElevationType = UpdateElevationType.UAC;

            // proxy options.
            mUpdateController.AutoDetectProxy = Properties.Settings.Default.Proxy_AutoDetect;
            // The proxy address is parsed by setProxyUri; text that fails to parse leaves the
            // controller's proxy address as it was.
            setProxyUri();

            mUpdateController.BypassProxyOnLocal = Properties.Settings.Default.Proxy_BypassLocal;
            mUpdateController.ProxyUseDefaultCredentials = Properties.Settings.Default.Proxy_UseDefaultCredentials;
            mUpdateController.ProxyUserName = Properties.Settings.Default.Proxy_UserName;
            // The stored proxy password is kept encrypted with mProxySecret and is decrypted here;
            // GetProxy and the password-changed case decrypt it the same way.
            mUpdateController.ProxyPassword = new SymmetricEncryption(mProxySecret).Decrypt(Properties.Settings.Default.Proxy_Password);
            mUpdateController.ProxyDomain = Properties.Settings.Default.Proxy_Domain;
            // These controller events drive the status changes: check completion, download
            // progress and completion, update start, and update selection.
            mUpdateController.CheckForUpdateCompleted +=
                new CheckForUpdateCompletedEventHandler(mUpdateController_CheckForUpdateCompleted);
            mUpdateController.DownloadUpdateProgressChanged +=
                new DownloadUpdateProgressChangedEventHandler(
                    mUpdateController_DownloadUpdateProgressChanged);
            mUpdateController.DownloadUpdateCompleted +=
                new AsyncCompletedEventHandler(mUpdateController_DownloadUpdateCompleted);

            // shut down the host application when the application is ready to apply updates.
            mUpdateController.UpdateStarting += new UpdateStartingEventHandler(mUpdateController_UpdateStarting);

            // set the selected update to the one that is for our version.
            mUpdateController.UpdateFound += new UpdateFoundEventHandler(mUpdateController_UpdateFound);
        }

        /// <summary>
        /// this function converts the proxy string to a uri for the update library.
        /// </summary>
        private void setProxyUri()
        {
            // A blank address clears the proxy. A null address, or text that Uri.TryCreate
            // rejects, leaves the previous ProxyAddress in place.
            Uri uri;
            if (Uri.TryCreate(getProxyAddress(), UriKind.RelativeOrAbsolute, out uri))
            {
                mUpdateController.ProxyAddress = uri.IsAbsoluteUri ? uri : null;
            }
        }

        /// <summary>
        /// Reads the proxy address setting; a bare host, with or without a port, gets "http://" in
        /// front, as WebProxy reads one.
        /// </summary>
        private static string getProxyAddress()
        {
            string address = Properties.Settings.Default.Proxy_Address;
            if (!string.IsNullOrEmpty(address) && address.IndexOf("://", StringComparison.Ordinal) < 0)
            {
                address = "http://" + address;
            }
            return address;
        }

        /// <summary>
        /// Copies one changed proxy setting at a time to the controller, matched by property name;
        /// any other setting name is ignored.
        /// </summary>
        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Proxy_AutoDetect":
                    mUpdateController.AutoDetectProxy = Properties.Settings.Default.Proxy_AutoDetect;
                    break;
                case "Proxy_Address":
                    setProxyUri();
                    break;
                case "Proxy_BypassLocal":
                    mUpdateController.BypassProxyOnLocal = Properties.Settings.Default.Proxy_BypassLocal;
                    break;
                case "Proxy_UseDefaultCredentials":
                    mUpdateController.ProxyUseDefaultCredentials =
                        Properties.Settings.Default.Proxy_UseDefaultCredentials;
                    break;
                case "Proxy_UserName":
                    mUpdateController.ProxyUserName = Properties.Settings.Default.Proxy_UserName;
                    break;
                case "Proxy_Password":
                    mUpdateController.ProxyPassword =
                        new SymmetricEncryption(mProxySecret).Decrypt(Properties.Settings.Default.Proxy_Password);
                    break;
                case "Proxy_Domain":
                    mUpdateController.ProxyDomain = Properties.Settings.Default.Proxy_Domain;
                    break;
            }
        }

        /// <summary>
        /// This function gets the proxy that should be assigned to a web request.
        /// </summary>
        static internal IWebProxy GetProxy()
        {
            // Builds a proxy for web requests made outside the controller from the same settings;
            // with auto-detect on, the system default proxy is returned and no other proxy setting
            // is read.
            if (Properties.Settings.Default.Proxy_AutoDetect)
            {
                return System.Net.WebRequest.DefaultWebProxy;
            }

            WebProxy proxy = new WebProxy();
            // A blank address leaves no proxy.
            Uri uri;
            if (Uri.TryCreate(getProxyAddress(), UriKind.Absolute, out uri))
            {
                proxy.Address = uri;
            }
            proxy.BypassProxyOnLocal = Properties.Settings.Default.Proxy_BypassLocal;
            proxy.UseDefaultCredentials = Properties.Settings.Default.Proxy_UseDefaultCredentials;
            // Explicit credentials are attached only when default credentials are off, and the
            // password is decrypted the same way as for the controller.
            if (!proxy.UseDefaultCredentials)
            {
                NetworkCredential credential = new NetworkCredential();
                credential.UserName = Properties.Settings.Default.Proxy_UserName;
                credential.Password =
                    new SymmetricEncryption(mProxySecret).Decrypt(Properties.Settings.Default.Proxy_Password);
                credential.Domain = Properties.Settings.Default.Proxy_Domain;
                proxy.Credentials = credential;
            }
            return proxy;
        }

        /// <summary>
        /// Gets the updater object corresponding to the application.
        /// </summary>
        /// <returns>The updater.</returns>
        public static Updater GetUpdater()
        {
            // Creates the instance on first use and again after the previous one was disposed, so
            // a caller after Dispose gets a freshly configured controller with no stored error.
            if (mUpdater == null || mUpdater.mDisposed)
            {
                mUpdater = new Updater();
            }

            return mUpdater;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Exposes whether the mUpdateController is busy.
        /// </summary>
        public bool IsBusy
        {
            // Reports false instead of throwing when there is no controller.
            get { return mUpdateController == null ? false : mUpdateController.IsBusy; }
        }

        /// <summary>
        /// Exposes any error that occurred if mStatus is Error
        /// </summary>
        public Exception Error
        {
            get { return mError; }
        }

        /// <summary>
        /// Sets the application context.  This object is used for displaying message boxes and to access
        /// commands from the application.
        /// </summary>
        public ApplicationContext Context
        {
            set { mContext = value; }
        }

        /// <summary>
        /// Gets the appropriate status string given the status.
        /// </summary>
        public string StatusText
        {
            // Any recorded error replaces the status text, so a failed download reads as an error
            // even though its status stays Downloading. Statuses not listed, such as
            // ApplyUpdateInitiated, give an empty string.
            get
            {
                string retVal = "";
                switch (mStatus)
                {
                    case UpdateStatus.Idle:
                        retVal = Properties.Resources.Updater_Status_Idle;
                        break;
                    case UpdateStatus.Checking:
                        retVal = Properties.Resources.Updater_Status_Checking;
                        break;
                    case UpdateStatus.NoUpdate:
                        retVal = Properties.Resources.Updater_Status_NoUpdate;
                        break;
                    case UpdateStatus.UpdateAvailableForDownload:
                        retVal = Properties.Resources.Updater_Status_UpdateAvailableForDownload;
                        break;
                    case UpdateStatus.Downloading:
                        retVal = Properties.Resources.Updater_Status_Downloading;
                        break;
                    case UpdateStatus.DownloadPaused:
                        retVal = Properties.Resources.Updater_Status_DownloadPaused;
                        break;
                    case UpdateStatus.ReadyToApply:
                        retVal = Properties.Resources.Updater_Status_ReadyToApply;
                        break;
                }
                if (mError != null)
                {
                    retVal = Properties.Resources.Updater_Status_Error;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets information about the update
        /// </summary>
        public UpdateInformation CurrentUpdate
        {
            get { return mUpdateController.CurrentUpdate; }
        }

        /// <summary>
        /// Gets the current version of the application that the update controller is querying.
        /// </summary>
        public System.Version Version
        {
            get { return mUpdateController.Version; }
        }

        /// <summary>
        /// Gets the update status.
        /// </summary>
        /// <value>The status.</value>
        public UpdateStatus Status
        {
            get { return mStatus; }
            // Every assignment raises StatusChanged, even when the value is unchanged, and the
            // handlers run synchronously on the thread that set the status.
            private set
            {
                mStatus = value;
                if (mStatusChanged != null)
                {
                    mStatusChanged(this, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Gets how many KBs have currently been downloaded.
        /// </summary>
        public long KBytesDownloaded
        {
            get { return mKbytesDownloaded; }
        }

        /// <summary>
        /// Gets how many total KBs are in the update file.
        /// </summary>
        public long KBytesTotal
        {
            get { return mKbytesTotal; }
        }

        /// <summary>
        /// Gets the estimated time remaining (as a timespan)
        /// </summary>
        public TimeSpan EstimatedTimeRemaining
        {
            // Estimate = kilobytes still to come / kilobytes gained since the baseline × whole
            // seconds elapsed. For example, with 2000 KB total, 600 KB downloaded, a 100 KB
            // baseline and 10 s elapsed: (1400 / 500) × 10 = 28 s.
            get
            {
                // only recalculate the estimation every second or it will jump all over the place.
                TimeSpan elapsed = DateTime.Now.Subtract(mInitialTime);
                // Truncating to whole seconds keeps the estimate unchanged until the second
                // counter moves past the one last used.
                int elapsedSeconds = (int)elapsed.TotalSeconds;
                if (elapsedSeconds != mLastElapsedTime)
                {
                    long downloadSizeChange = KBytesDownloaded - mInitialKbytes;
                    int remaining = 0;
                    // With no growth since the baseline the estimate is zero, which also avoids
                    // dividing by zero.
                    if (downloadSizeChange > 0)
                    {
                        remaining =
                            (int)
                            ((Convert.ToDouble(mKbytesTotal - KBytesDownloaded) / Convert.ToDouble(downloadSizeChange)) *
                             elapsedSeconds);
                    }
                    mLastEstimatedTimeRemaining = remaining;
                    mLastElapsedTime = elapsedSeconds;
                }
                // The days, hours and minutes are zero and only seconds are set, so the TimeSpan
                // normalises the count, e.g. 125 becomes 2 minutes 5 seconds.
                return new TimeSpan(0, 0, 0, mLastEstimatedTimeRemaining);
            }
        }

        /// <summary>
        /// Exposes the percent download complete.
        /// </summary>
        public int PercentComplete
        {
            get { return mPercentComplete; }
        }
        #endregion

        #region public methods
        
        /// <summary>
        /// Initiates a background check for updates.
        /// </summary>
        /// <param name="startup">If set to <c>true</c>, this will
        /// possibly automatically start download of updates.</param>
        public void InitiateBackgroundCheck(bool startup)
        {
            // A startup check respects the check-on-startup setting and is skipped when another
            // process with the same name is running; a manual check skips both tests.
            if (startup && !Properties.Settings.Default.Updater_CheckOnStartup)
            {
                return;
            }

            // ensure that this isn't the second instance of the application
            if (startup && Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                return;
            }

            // A check may start only from Idle, UpdateAvailableForDownload, Error or NoUpdate, so
            // a running check, a download, a paused download or a ready update is never
            // interrupted.
            if (mStatus != UpdateStatus.Idle && mStatus != UpdateStatus.UpdateAvailableForDownload &&
                mStatus != UpdateStatus.Error && mStatus != UpdateStatus.NoUpdate)
            {
                // don't check when we are downloading or checking or ready to update.
                return;
            }
            mIsStartupCheck = startup;
            // Clearing the old error lets StatusText show the checking text again instead of the
            // error text.
            mError = null;
            mUpdateController.CheckForUpdateAsync();
            Status = UpdateStatus.Checking;
        }

        /// <summary>
        /// Applies an update that has already been downloaded.
        /// </summary>
        internal void ApplyUpdate()
        {
            // Only a fully downloaded update can be applied; calls in any other status do nothing.
            if (mStatus != UpdateStatus.ReadyToApply)
            {
                return;
            }

            // ApplyUpdateInitiated lets the update-starting handler return to ReadyToApply if the
            // user refuses to close the open set. mNotifyIcon exists here because ReadyToApply is
            // reached only after StartDownload created it.
            Status = UpdateStatus.ApplyUpdateInitiated;
            mNotifyIcon.Visible = false;
            try
            {
                // apply the update.
                mUpdateController.ApplyUpdate(ApplyUpdateOptions.StartBeforeUpgrade);
            }
            catch (InstanceShutdownException)
            {
                // Failures raised by the controller are shown through the context's message box
                // instead of propagating to the caller.
                mContext.MessageBox(Properties.Resources.Update_Error_InstanceShutdown);
                // Nothing was started, so the update can be applied again once the user has closed
                // the other copy.
                Status = UpdateStatus.ReadyToApply;
            }
            catch (UpdateException)
            {
                mContext.MessageBox(Properties.Resources.Update_Error_General);
            }
        }

        /// <summary>
        /// Cancels asynchronous operations as necessary.
        /// </summary>
        /// <param name="endProcess">If set to <c>true</c>, ends the download/check process, otherwise
        /// just pauses the process</param>
        internal void CancelAsync(bool endProcess)
        {
            // Only a running check or download is cancelled: a download becomes DownloadPaused and
            // a check returns to Idle, while every other status is left unchanged.
            if (mStatus == UpdateStatus.Downloading || mStatus == UpdateStatus.Checking)
            {
                mUpdateController.CancelAsync();

                if (mStatus == UpdateStatus.Downloading)
                {
                    Status = UpdateStatus.DownloadPaused;
                }
                else
                {
                    Status = UpdateStatus.Idle;
                }
            }

            // Ending also hides the notify icon and closes the tray window, so both must already
            // exist when endProcess is true.
            if (endProcess)
            {
                mNotifyIcon.Visible = false;
                mTrayUI.Close();
            }
        }

        /// <summary>
        /// Decides which available update the controller downloads. The controller's pick is kept
        /// when it shares the running Major.Minor. Otherwise, an activated user keeps the pick if
        /// it was posted within 365 days of the license purchase, else gets the first available
        /// update inside that window, else none. A user who isn't activated gets the first update
        /// sharing Major.Minor, or none.
        /// </summary>
        void mUpdateController_UpdateFound(object sender, UpdateFoundEventArgs e)
        {
            // manage different releases:

            // same Major/Minor version - keep the selected update
            Version appVer = Version;
            if (e.SelectedUpdate.Version.Major == appVer.Major &&
                e.SelectedUpdate.Version.Minor == appVer.Minor)
            {
                return;
            }

            // is the user activated?
            if (ProductActivator.IsActivated)
            {
                // user has purchased - get the license file, check the
                // date of the purchase.
                DateTime licenseDateUtc = LicenseUtility.LicensePurchaseDate.UtcDateTime;

                // updates posted within a year of the purchase date are allowed.
                DateTime appUpdate = e.SelectedUpdate.PostedDateUtc;
                TimeSpan ts = appUpdate.Subtract(licenseDateUtc);
                // TimeSpan.Days truncates toward zero, so 365 days and 23 hours still passes, and
                // an update posted before the purchase date gives a negative value that also
                // passes.
                if (ts.Days <= 365)
                {
                    return;
                }

                // find the application bounded by a year of the purchase date.
                e.SelectedUpdate = null;
                // The order of AvailableUpdates decides the outcome, because the first update
                // inside the window is taken and the loop stops there.
                for(int i = 0; i < e.AvailableUpdates.Count; ++i)
                {
                    DateTime appUpdateAv = e.AvailableUpdates[i].PostedDateUtc;
                    if (appUpdateAv.Subtract(licenseDateUtc).Days <= 365)
                    {
                        e.SelectedUpdate = e.AvailableUpdates[i];
                        return;
                    }
                }
            
                // if we make it hear there are no updates, but demand that the app not update
                // beyond purchase date.
                return;
            }

            // for not purchased products, only update to same release version.
            e.SelectedUpdate = null;
            // Again the first match in list order wins; with no match, SelectedUpdate stays null.
            for (int i = 0; i < e.AvailableUpdates.Count; ++i)
            {
                if (e.AvailableUpdates[i].Version.Major == appVer.Major &&
                    e.AvailableUpdates[i].Version.Minor == appVer.Minor)
                {
                    e.SelectedUpdate = e.AvailableUpdates[i];
                    return;
                }
            }
        }

        void mUpdateController_ShutdownRequested(object sender, CancelEventArgs e)
        {
            // need to make sure we save any state documentation first.
            System.Windows.Application.Current.MainWindow.Activate();
            e.Cancel = !mContext.CloseMockupSet();
            if (e.Cancel && mStatus == UpdateStatus.ApplyUpdateInitiated)
            {
                Status = UpdateStatus.ReadyToApply;
            }
        }

        /// <summary>
        /// Before the controller starts the update, the main window is brought forward and the
        /// context is asked to close the open set. If closing is refused, the update is cancelled,
        /// and a status of ApplyUpdateInitiated returns to ReadyToApply so ApplyUpdate can be
        /// called again.
        /// </summary>
        void mUpdateController_UpdateStarting(object sender, UpdateStartingEventArgs e)
        {
            // need to make sure we save any state documentation first.
            System.Windows.Application.Current.MainWindow.Activate();
            if (!mContext.CloseMockupSet())
            {
                e.Response = UpdateStartingResponse.CancelUpdate;
                if (mStatus == UpdateStatus.ApplyUpdateInitiated)
                {
                    Status = UpdateStatus.ReadyToApply;
                }
            }
        }

        /// <summary>
        /// completion of download of an update - display UI or apply the update.
        /// </summary>
        void mUpdateController_DownloadUpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A download error is stored for StatusText and Error, and the status is left as it
            // was.
            if (e.Error != null)
            {
                mError = e.Error;
            }
            else
            {
                // A cancelled download keeps the status CancelAsync gave it, and only an open tray
                // window is refreshed.
                if (!e.Cancelled)
                {
                    Status = UpdateStatus.ReadyToApply;

                    // Update tray UI with ready to update string
                    mNotifyIcon.Text = Properties.Resources.Update_Notification_UpdateReady;
                    // On success the tray window opens by itself unless it is already showing. The
                    // notify icon exists, since StartDownload created it.
                    if (mTrayUI == null)
                    {
                        ShowTrayUI();
                    }
                }

                if (mTrayUI != null)
                {
                    mTrayUI.UpdateUI();
                }
            }

            // reset initial byte calculation.
            mInitialKbytes = 0;
        }

        /// <summary>
        /// updates progress status of download, displaying indication on the notification icon for user awareness.
        /// </summary>
        void mUpdateController_DownloadUpdateProgressChanged(object sender, DownloadUpdateProgressChangedEventArgs e)
        {
            // Bytes become kilobytes by integer division by 1000, e.g. 1,234,567 bytes gives 1234
            // KB.
            mKbytesDownloaded = e.DownloadedBytes / 1000;

            // set the initial number of kilobytes to use when calculating estimated time to completion.
            if (mInitialKbytes == 0)
            {
                // The first nonzero count becomes the baseline. A report of 0 KB leaves the
                // baseline at zero, so a later report sets it instead.
                mInitialKbytes = mKbytesDownloaded;
            }

            // update the progress bar and estimated time remaining.
            mPercentComplete = e.ProgressPercentage;
            if (mTrayUI != null)
            {
                mTrayUI.UpdateUI();
            }
        }

        /// <summary>
        /// Completion of an async check for updates - initiate download or show UI that no new updates found.
        /// </summary>
        void mUpdateController_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            // An error ends the check in the Error status, and the exception is kept for
            // StatusText and the Error property.
            if (e.Error != null)
            {
                mError = e.Error;
                Status = UpdateStatus.Error;
                return;
            }
            if (e.Result)
            {
                // The total size is fixed here, before any download, from the selected update's
                // file size in thousand-byte units, e.g. 5,250,000 bytes gives 5250 KB.
                mKbytesTotal = mUpdateController.CurrentUpdate.FileSize / 1000;

                // don't go ask the user about an update, just start downloading 
                // without even telling the user.
                if (mIsStartupCheck)
                {
                    showNotifyIcon();
                    StartDownload();
                }
                else
                {
                    Status = UpdateStatus.UpdateAvailableForDownload;
                }
            }
            else // no error and no result
            {
                // e.Error is already known to be null here, so every check that finds no update
                // ends in NoUpdate.
                if (e.Error == null)
                {
                    Status = UpdateStatus.NoUpdate;
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts the download.
        /// </summary>
        internal void StartDownload()
        {
            // The start time is taken for each call, so after a pause and restart the time
            // estimate measures only the new session.
            showNotifyIcon();
            mUpdateController.DownloadUpdateAsync();
            Status = UpdateStatus.Downloading;
            mInitialTime = DateTime.Now;		// used to calculate estimated time remaining
        }

        /// <summary>
        /// Shows the detailed UX.
        /// </summary>
        internal void ShowDetailedUI()
        {
            (new UpdateWindowDetails(CurrentUpdate) { Owner = System.Windows.Application.Current.MainWindow }).Show();
        }

        /// <summary>
        /// creates the tray UI
        /// </summary>
        internal void ShowTrayUI()
        {
            // possible that the UI is no longer around after clicking OK
            if (mStatus == UpdateStatus.Idle ||
                mStatus == UpdateStatus.Checking)
            {
                // Idle and Checking have no update to show. Every other status opens the window,
                // which reads CurrentUpdate's version.
                return;
            }

            // There is only one tray window at a time: repeated clicks reuse it, and the Closing
            // handler clears the field so the next call builds a new window.
            if (mTrayUI == null)
            {
                mTrayUI = new UpdateWindowTray(this);
                mTrayUI.Topmost = true;
                mTrayUI.NewVersion = mUpdateController.CurrentUpdate.Version.ToString();
                mTrayUI.Closing += new CancelEventHandler(mTrayUI_Closing);
            }
            mTrayUI.UpdateUI();
            mTrayUI.Show();
        }


        void mTrayUI_Closing(object sender, CancelEventArgs e)
        {
            // this will be garbage collected (eventually) so we need to detach the event handler
            // to avoid memory leaks
            mTrayUI.Closing -= mTrayUI_Closing;
            mTrayUI.Dispose();
            mTrayUI = null;
        }

        /// <summary>
        /// Shows the notification tray icon.
        /// </summary>
        private void showNotifyIcon()
        {
            // The icon is created once and added to mContainer, which disposes it together with
            // the container.
            if (mNotifyIcon == null)
            {
                mNotifyIcon = new NotifyIcon(mContainer);
            }
            mNotifyIcon.Icon = Properties.Resources.ApplicationIcon;
            mNotifyIcon.Text = Properties.Resources.Update_Notification_Downloading;
            mNotifyIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(mNotifyIcon_MouseUp);
            mNotifyIcon.Visible = true;
        }

        /// <summary>
        /// Child window => show popup regardless of mouse button
        /// </summary>
        void mNotifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            ShowTrayUI();
        }

        /// <summary>
        /// Gets triggered when the status of this object changed.
        /// </summary>
        internal event EventHandler StatusChanged
        {
            // Subscribers are stored in mStatusChanged and called by the Status setter.
            add { mStatusChanged += value; }
            remove { mStatusChanged -= value; }
        }

        #region Dispose

        /// <summary>
        /// Public dispose function.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Private dispose function
        /// </summary>
        /// <param name="disposing">Whether the object is being disposed explicitly</param>
        private void Dispose(bool disposing)
        {
            // Runs its work only once. Only explicit disposal releases anything, and mDisposed is
            // set only on that path, which is also what makes GetUpdater build a new instance.
            if (!mDisposed)
            {
                if (disposing)
                {
                    // dispose controls
                    Properties.Settings.Default.PropertyChanged -= Default_PropertyChanged;


                    if (mUpdateController != null)
                    {
                        mUpdateController.CheckForUpdateCompleted -= mUpdateController_CheckForUpdateCompleted;
                        mUpdateController.DownloadUpdateProgressChanged -= mUpdateController_DownloadUpdateProgressChanged;
                        mUpdateController.DownloadUpdateCompleted -= mUpdateController_DownloadUpdateCompleted;
                        mUpdateController.UpdateStarting -= mUpdateController_UpdateStarting;
                        mUpdateController.Dispose();
                    }
                    // Disposing the container also disposes the components added to it, including
                    // the notify icon, before the explicit icon disposal below.
                    mContainer.Dispose();
                    // Closing the tray window disposes it (mTrayUI_Closing); left open, it would
                    // keep the program running after the main window has closed.
                    if (mTrayUI != null)
                    {
                        mTrayUI.Close();
                    }
                    if (mNotifyIcon != null)
                    {
                        mNotifyIcon.Dispose();
                    }
                    mDisposed = true;
                }
            }
        }
        #endregion
    }
}
