/*
 * Checks for a newer build of the application through the static AutoUpdater as soon as the window
 * loads, and installs it when the user asks. The load handler picks the feed address by the
 * current build type, sets up a mandatory asynchronous check without remind-later or skip buttons,
 * and subscribes a handler that removes itself on its first call. That handler shows a failure or
 * the up-to-date status, or stores the check result in _updateArgs and enables the update button.
 * A click downloads from the stored result and shuts the application down when DownloadUpdate
 * returns true, or offers the update again.
 */
using System;
using System.Windows;
using AutoUpdaterDotNET;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Util;
using HyperFlasher.Properties;

namespace HyperFlasher.General.ApplicationUpdate.Window
{
    /// <summary>
    /// Interaction logic for UpdateApplicationWindow.xaml
    /// </summary>
    public partial class UpdateApplicationWindow
    {
        /// <summary>
        /// One update feed per build type; GetUpdateAddress chooses among these three.
        /// </summary>
        private const string            ApplicationInfoUrlProto = "https://updates.example/hf-application-proto-info.xml";
        private const string            ApplicationInfoUrlBwr   = "https://updates.example/hf-application-bwr-info.xml";
        private const string            ApplicationInfoUrlProd  = "https://updates.example/hf-application-prod-info.xml";
        /// <summary>
        /// Set only by EnableUpdate, so it stays null until a check reports an available update,
        /// and the button's click does nothing before then.
        /// </summary>
        private       UpdateInfoEventArgs? _updateArgs;

        public UpdateApplicationWindow()
        {
            InitializeComponent();
        }

        private void UpdateApplicationWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            StartApplicationUpdate();
        }

        private void StartApplicationUpdate()
        {
            TextBlockStatus.Text = Properties.Resources.Text_Status + Properties.Resources.Text_CheckingForUpdates;

            string updateAddress = GetUpdateAddress();

            // Setup Auto-Updater.
            AutoUpdater.Synchronous = false;
            AutoUpdater.Mandatory = true;
            AutoUpdater.ShowRemindLaterButton = false;
            AutoUpdater.ShowSkipButton = false;
            // Subscribed before Start so the result of the check started on the next line reaches
            // this window.
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;
            AutoUpdater.Start(updateAddress);
        }

        /// <summary>
        /// Prototype and BlackWhiteRed builds get their own feeds; any other build type falls back
        /// to the production feed.
        /// </summary>
        private string GetUpdateAddress()
        {
            // Default is production release build.
            string updateAddress = ApplicationInfoUrlProd;

            // Prototype release build.
            if (BuildTypeUtil.GetCurrentBuildType() == BuildType.Prototype)
            {
                updateAddress = ApplicationInfoUrlProto;
            }
            // Black/White/Red release build.
            else if (BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed)
            {
                updateAddress = ApplicationInfoUrlBwr;
            }

            return updateAddress;
        }

        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // The event is static; this window's handler answers one check only.
            AutoUpdater.CheckForUpdateEvent -= AutoUpdater_CheckForUpdateEvent;
            // Tested first, so a failed check shows the failure whatever IsUpdateAvailable holds.
            if (args.Error != null)
            {
                UpdateSpinner.IsEnabled = false;
                TextBlockStatus.Text = Properties.Resources.Text_Status + Properties.Resources.Text_UpdateFailed;
            }
            else if (args.IsUpdateAvailable)
            {
                EnableUpdate(args);
            }
            else
            {
                SetApplicationUpToDateStatus();
            }
        }

        /// <summary>
        /// Also called again from ExecuteUpdate after a download that did not complete, to restore
        /// the ready-to-update state.
        /// </summary>
        private void EnableUpdate(UpdateInfoEventArgs args)
        {
            _updateArgs = args;
            UpdateSpinner.IsEnabled = false;

            ButtonUpdateApplication.IsEnabled = true;
            // The resource text is formatted with the offered version as {0} and the installed
            // version as {1}.
            TextBlockStatus.Text = Properties.Resources.Text_Status +
                                   string.Format(Properties.Resources.Text_NewVersionAvailable,
                                                 args.CurrentVersion,
                                                 args.InstalledVersion);
        }

        private void SetApplicationUpToDateStatus()
        {
            UpdateSpinner.IsEnabled = false;
            ButtonUpdateApplication.IsEnabled = false;
            TextBlockStatus.Text = Properties.Resources.Text_Status + Properties.Resources.Text_NoUpdateAvailable;
        }

        private void ButtonUpdateApplication_OnClick(object sender, RoutedEventArgs e)
        {
            if (_updateArgs != null)
            {
                // The button is disabled before the download starts, so a second click cannot
                // start another download while this one runs.
                UpdateSpinner.IsEnabled = true;
                ButtonUpdateApplication.IsEnabled = false;
                TextBlockStatus.Text = Properties.Resources.Text_Status + Properties.Resources.Text_DownloadingUpdate;
                ExecuteUpdate();
            }
        }

        /// <summary>
        /// Uses the result stored by the last check; the spinner and button are set again here or
        /// in EnableUpdate unless the application shuts down.
        /// </summary>
        private void ExecuteUpdate()
        {
            try
            {
                // If the update is done, stop HyperFlasher to enable overwriting it's own files.
                if (AutoUpdater.DownloadUpdate(_updateArgs))
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    // A cancelled download offers the update again.
                    EnableUpdate(_updateArgs);
                }
            }
            catch (Exception)
            {
                // A failed download or install start shows the failure and lets the user retry.
                UpdateSpinner.IsEnabled = false;
                ButtonUpdateApplication.IsEnabled = true;
                TextBlockStatus.Text = Properties.Resources.Text_Status + Properties.Resources.Text_UpdateFailed;
            }
        }
    }
}
