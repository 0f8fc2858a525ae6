using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LaunchPad.Properties;

namespace LaunchPad
{
    /// <summary>
    /// Describes the basic dimensions and layout of the form
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Values start at 1, so the default of currentState (0) matches neither state and the
        /// first setFormState call always applies its layout.
        /// </summary>
        private enum FormState { Downloading = 1, SelectVersion = 2 };

        /// <summary>
        /// The application version selected to run
        /// </summary>
        private MAPSApplication selectedApplication;

        /// <summary>
        /// List of available application versions to run
        /// </summary>
        private List<MAPSApplication> availableApplicationVersions;

        /// <summary>
        /// Metadata describing the executable specified by the user (used for launching application
        /// after download is complete, or if one is cached)
        /// </summary>
        private AppLaunchInfo appLaunchInfo;

        /// <summary>
        /// Client used to communicate with the MAPS server
        /// </summary>
        private MWClient mapsClient;

        /// <summary>
        /// Current state of the form
        /// </summary>
        private FormState currentState;

        /// <summary>
        /// The version list is kept as given because list box indexes are mapped back onto it by
        /// position. The client's download events are handled by this form from here on.
        /// </summary>
        public MainForm(AppLaunchInfo appLaunchInfo, List<MAPSApplication> availableApplicationVersions, MWClient mwc)
        {
            InitializeComponent();

            this.mapsClient = mwc;
            this.mapsClient.DownloadProgressChanged += new MWClient.DownloadProgressChangedHandler(mwc_DownloadProgressChanged);
            this.mapsClient.DownloadComplete += new MWClient.DownloadCompleteHandler(mwc_DownloadComplete);
            this.mapsClient.DownloadFailed += new MWClient.DownloadFailedHandler(mwc_DownloadFailed);
            this.appLaunchInfo = appLaunchInfo;
            this.availableApplicationVersions = availableApplicationVersions;
        }

        /// <summary>
        /// A single version skips the selector and goes straight to validation or download. Any
        /// other count, zero included, shows the selector.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            appNameLabel.Text = appLaunchInfo.ApplicationName;

            updateIcon();

            if (availableApplicationVersions.Count == 1)
            {
                selectApplicationVersion(availableApplicationVersions[0]);
            }
            else
            {
                loadVersionSelector();
            }
        }

        /// <summary>
        /// Sets the icon to one related to the requested application name, if available.
        /// Currently supports icons for Argos, Configuration, DataMasque, FormFusion and IntelleCheck
        /// </summary>
        private void updateIcon()
        {
            Icon linkedIcon = null;
            // Only these exact, case-sensitive names get an icon; any other name leaves the
            // picture box empty.
            switch (appLaunchInfo.ApplicationName)
            {
                case "Argos":
                    linkedIcon = Resources.Argos;
                    break;
                case "DataMasque":
                    linkedIcon = Resources.DataMasque;
                    break;
                case "Configuration":
                    linkedIcon = Resources.MAPS;
                    break;
                case "FormFusion":
                    linkedIcon = Resources.FormFusion;
                    break;
                case "IntelleCheck":
                    linkedIcon = Resources.IntelleCheck;
                    break;
            }

            if (linkedIcon != null)
            {
                // The icon is re-created at 48x48 so the size nearest the picture box is used
                // before it is turned into a bitmap.
                appIconPictureBox.Image = new Icon(linkedIcon, 48, 48).ToBitmap();
            }
        }

        /// <summary>
        /// Populates the version listbox and changes the form state to the version selector
        /// </summary>
        private void loadVersionSelector()
        {
            // Items are added in list order, so list box index N is
            // availableApplicationVersions[N].
            foreach (MAPSApplication app in availableApplicationVersions)
            {
                versionListBox.Items.Add(app.Version);
            }

            setFormState(FormState.SelectVersion);
            appVersionLabel.Text = "";
        }

        private void selectApplicationVersion(MAPSApplication app)
        {
            this.selectedApplication = app;
            appVersionLabel.Text = app.Version;
            // The list and button are disabled so a second selection cannot start while files are
            // fetched or downloaded. Nothing in this form enables them again.
            this.versionListBox.Enabled = false;
            this.chooseVersionButton.Enabled = false;

            // An empty file list is treated like a missing one and is requested from the server
            // before validation.
            if (selectedApplication.Files == null || selectedApplication.Files.Count == 0)
            {
                // If the files aren't already set, we have to request them to check if any are
                // out of date
                BackgroundWorker loadFilesAndValidateWorker = new BackgroundWorker();
                loadFilesAndValidateWorker.DoWork += new DoWorkEventHandler(preAppLaunchThread_DoWork);
                loadFilesAndValidateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(preAppLaunchComplete);
                loadFilesAndValidateWorker.RunWorkerAsync();
            }
            else
            {
                // Null arguments mark the direct path; preAppLaunchComplete checks e for null
                // before reading Error.
                preAppLaunchComplete(null, null);
            }
        }

        /// <summary>
        /// Runs on the UI thread once the worker finishes, or directly when files were already
        /// known. A fetch error offers retry or exit. A version that validates launches, and one
        /// that does not is downloaded.
        /// </summary>
        private void preAppLaunchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e != null && e.Error != null)
            {
                DownloadErrorRetryDialog("There was an error communicating with your MAPS server:\n\n" + e.Error.Message + "\n\nIf the problem persists, contact your system administrator.", "Error");
            }
            else
            {
                if (this.selectedApplication.Validate())
                {
                    executeSelectedAppAndClose();
                }
                else
                {
                    this.setFormState(FormState.Downloading);
                    downloadSelectedApplication();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread; an exception from the request arrives in
        /// RunWorkerCompletedEventArgs.Error, not here.
        /// </summary>
        private void preAppLaunchThread_DoWork(object sender, DoWorkEventArgs e)
        {
            selectedApplication.Files = mapsClient.ListFilesForApplicationVersion(selectedApplication.Name, selectedApplication.Version);
        }

        private void setFormState(FormState state)
        {
            // Repeating the current state does nothing, so the panel switch and height animation
            // run only on a change.
            if (state == this.currentState)
            {
                return;
            }

            this.currentState = state;

            switch (state)
            {
                case FormState.Downloading:
                    this.launchStatePanel.Visible = true;
                    this.versionPanel.Visible = false;
                    // The form is resized until its client area ends at the launch panel's bottom.
                    // Switching back to the selector does not restore the height.
                    this.animateHeightTo(this.launchStatePanel.Bottom);
                    break;
                case FormState.SelectVersion:
                    {
                        this.launchStatePanel.Visible = false;
                        this.versionPanel.Visible = true;
                    }
                    break;

            }
        }

        /// <summary>
        /// Steps one pixel at a time and pumps messages after each so every size is drawn. At the
        /// designer sizes the panel bottom is 68 + 79 = 147, so shrinking from 283 takes 136 steps.
        /// Other queued input is also handled during these steps.
        /// </summary>
        private void animateHeightTo(int newHeight)
        {
            Size size = this.ClientSize;
            while (size.Height < newHeight)
            {
                size.Height++;
                this.ClientSize = size;
                Application.DoEvents();
            }

            while (size.Height > newHeight)
            {
                size.Height--;
                this.ClientSize = size;
                Application.DoEvents();
            }
        }

        private void versionListBox_DoubleClick(object sender, EventArgs e)
        {
            if (versionListBox.SelectedIndex > -1)
            {
                // Relies on the list box items being in the same order as
                // availableApplicationVersions.
                MAPSApplication app = availableApplicationVersions[versionListBox.SelectedIndex];
                selectApplicationVersion(app);
            }
        }

        private void chooseVersionButton_Click(object sender, EventArgs e)
        {
            if (versionListBox.SelectedIndex > -1)
            {
                MAPSApplication app = availableApplicationVersions[versionListBox.SelectedIndex];
                selectApplicationVersion(app);
            }
        }

        /// <summary>
        /// Asynchronously downloads the selected application
        /// </summary>
        private void downloadSelectedApplication()
        {
            // Called before every download attempt, including each retry from
            // DownloadErrorRetryDialog.
            this.mapsClient.ResetDownloads();
            try
            {
                ApplicationCache.EnsureDirectoryForAppVersion(this.selectedApplication.Name, this.selectedApplication.Version, this.selectedApplication.ApplicationGuid);
            }
            catch (Exception e)
            {
                MessageBox.Show("An error occured while downloading " + this.selectedApplication.Name + ":\n" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // If the cache directory cannot be prepared, the process ends with exit code 1 and
                // no retry is offered.
                Environment.Exit(1);
            }

            String resourceDirectory = ApplicationCache.getMapClientResourceFolder(this.selectedApplication.Name, this.selectedApplication.Version, this.selectedApplication.ApplicationGuid);

            // Returns before the download finishes; progress, completion and failure arrive
            // through the handlers subscribed in the constructor.
            this.mapsClient.DownloadAppResourceFiles(this.selectedApplication, resourceDirectory);
        }


        /// <summary>
        /// Callback indicating the downloading process has failed
        /// </summary>
        private void mwc_DownloadFailed(object source, MWClient.DownloadFailedArgs e)
        {
            Exception exception = e.GetError();
            DownloadErrorRetryDialog("An error occured while download the application: \n" + exception.Message + "\n\nWould you like to attempt to download it again?", "Download Failed");
        }

        /// <summary>
        /// Callback indicating the download process has completed
        /// </summary>
        private void mwc_DownloadComplete(object source, EventArgs e)
        {
            // The bar is filled and messages pumped so the finished state is drawn before the form
            // closes.
            this.launchProgress.Value = 100;
            this.launchStatusLabel.Text = "Download complete.";
            Application.DoEvents();
            this.executeSelectedAppAndClose();
        }

        /// <summary>
        /// Callback indicating the download process for the selected app has changed in progress; that is, after
        /// a new file has completed downloading
        /// </summary>
        private void mwc_DownloadProgressChanged(object source, MWClient.DownloadProgressChangedArgs e)
        {
            // GetPercent must stay within the bar's 0 to 100 range, or setting Value throws.
            this.launchProgress.Value = e.GetPercent();
            this.launchStatusLabel.Text = "Download " + e.GetPercent().ToString() + "% complete.";
        }

        /// <summary>
        /// Executes the selected app in a separate process, and closes this launcher
        /// </summary>
        public void executeSelectedAppAndClose()
        {
            // Validates again after a download, so files that are still invalid lead to a retry
            // prompt instead of a launch.
            if (this.selectedApplication.Validate())
            {
                this.Close();
                this.selectedApplication.Launch(this.appLaunchInfo);
            }
            else
            {
                DownloadErrorRetryDialog("The selected application did not pass validation and cannot be run.  Would you like to attempt to download it again?", "Validation Error");
            }
        }

        /// <summary>
        /// Common actions for when there is a serious launch failure, with retry and exit options
        /// </summary>
        private void DownloadErrorRetryDialog(String Message, String caption)
        {
            // Retry reruns the whole selection path for the same version, including a fresh file
            // request when the list is empty. Cancel ends the process with exit code 0.
            DialogResult result = MessageBox.Show(Message, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    
            if (result == DialogResult.Retry)
            {
                selectApplicationVersion(this.selectedApplication);
            }
            else
            {
                Environment.Exit(0);
            }
        }

        // updates the state of the 'launch' button
        private void versionListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.chooseVersionButton.Enabled = (this.versionListBox.SelectedIndex > -1);
        }

        // pressing escape closes the launcher
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
