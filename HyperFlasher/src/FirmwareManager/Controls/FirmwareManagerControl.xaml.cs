/*
 * A WPF control that runs one firmware update at a time. A button click records a mode, disables
 * the buttons and starts discovery of the device. Discovery callbacks store its version and COM
 * port, and then lead either to an online version check or straight to flashing a chosen local hex
 * file through the AvrDude service. The fields for mode, version, port, firmware info and manual
 * path carry state between these steps, so every run begins in StartHyperFlashDiscovery. Each
 * state change is shown on the status text and also sent to the log handler if one is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Controls;
using HyperFlasher.Common.Handler;
using HyperFlasher.Common.Model;
using HyperFlasher.Common.Service;
using HyperFlasher.Common.Util;
using HyperFlasher.FirmwareManager.Handler;
using HyperFlasher.FirmwareManager.Model;
using HyperFlasher.FirmwareManager.Service;
using HyperFlasher.Properties;
using Microsoft.Win32;

namespace HyperFlasher.FirmwareManager.Controls
{
    public partial class FirmwareManagerControl : UserControl, IFlashStateChangedHandler, IHyperFlashDiscoveryHandler,
        IFirmwareDownloadHandler
    {
        private readonly AvrDudeService _avrDudeService;

        private readonly HyperFlashDiscoveryService _hyperFlashDiscoveryService;
        private readonly FirmwareDownloadService _firmwareDownloadService;

        private readonly FtdiDetectionService _ftdiDetectionService;

        /// <summary>
        /// Version and COM port of the discovered device; both are null from the start of discovery
        /// until OnHyperFlashFound fills them in.
        /// </summary>
        private string _hyperFlashVersion;
        private string _hyperFlashComPort;
        private FirmwareInfo _firmwareInfo;

        /// <summary>
        /// Set by whichever button was clicked; the callbacks read it later to choose between
        /// reporting, downloading and flashing a local file.
        /// </summary>
        private FirmwareUpdateMode _firmwareUpdateMode = FirmwareUpdateMode.Idle;

        /// <summary>
        /// Null until SetLogHandler runs; it must be set before any button click, because the click
        /// handlers call ClearLog on it directly.
        /// </summary>
        private ILogOutputHandler _logOutputHandler;

        /// <summary>
        /// Path returned by the file dialog, which is a file inside the tempFirmware folder when a
        /// zip was chosen.
        /// </summary>
        private string _manualFirmwareFilePath;

        public FirmwareManagerControl()
        {
            _avrDudeService = new AvrDudeService(this);
            _hyperFlashDiscoveryService = new HyperFlashDiscoveryService(this);
            _firmwareDownloadService = new FirmwareDownloadService(this);
            _ftdiDetectionService = new FtdiDetectionService();

            // TextBlockFlashStatus exists only after InitializeComponent, so the Idle status below
            // must come after this call.
            InitializeComponent();

            _ftdiDetectionService.IsDriverInstalled();

            // The log handler is still null at this point, so the Idle status only clears the text
            // block and logs nothing.
            SetFirmwareUpdateState(FirmwareUpdateState.Idle);
        }

        /// <summary>
        /// The same handler is passed to the flashing and discovery services so their output lands
        /// in the same log as the status lines.
        /// </summary>
        public void SetLogHandler(ILogOutputHandler logOutputHandler)
        {
            _logOutputHandler = logOutputHandler;
            _avrDudeService.SetLogOutputHandler(_logOutputHandler);
            _hyperFlashDiscoveryService.SetLogHandler(_logOutputHandler);
        }

        /// <summary>
        /// Maps a state to its status text and log type; a state with no branch is shown as the
        /// status prefix followed by the enum name. FoundHyperFlash formats version and port, and
        /// NewerVersionFoundOnline formats the online version before the device version, so
        /// _firmwareInfo must be non-null for that state.
        /// </summary>
        private void SetFirmwareUpdateState(FirmwareUpdateState updateState)
        {
            if (updateState == FirmwareUpdateState.Idle)
            {
                DisplayStatus(string.Empty);
            }
            else if (updateState == FirmwareUpdateState.SearchingForHyperFlash)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_SearchingForHyperFlash);
            }
            else if (updateState == FirmwareUpdateState.FoundHyperFlash)
            {
                DisplayStatus(string.Format(HyperFlasher.Properties.Resources.Text_FoundHyperflash, _hyperFlashVersion, _hyperFlashComPort),
                    LogType.Success);
            }
            else if (updateState == FirmwareUpdateState.NoHyperFlashFound)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_NoHyperFlashFound, LogType.Error);
            }
            else if (updateState == FirmwareUpdateState.AlreadyUpToDate)
            {
                DisplayStatus(string.Format(HyperFlasher.Properties.Resources.Text_HyperFlashIsUpToDate, _hyperFlashVersion));
            }
            else if (updateState == FirmwareUpdateState.NoVersionFoundOnline)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_UpdateFailed);
            }
            else if (updateState == FirmwareUpdateState.NewerVersionFoundOnline)
            {
                DisplayStatus(string.Format(HyperFlasher.Properties.Resources.Text_NewFirmwareVersionAvailable, _firmwareInfo.Version,
                    _hyperFlashVersion));
            }
            else if (updateState == FirmwareUpdateState.DownloadingFirmware)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_DownloadingUpdate);
            }
            else if (updateState == FirmwareUpdateState.DownloadFailed)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_UpdateFailed);
            }
            else if (updateState == FirmwareUpdateState.InitializingFlash)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_InitializingUpdate);
            }
            else if (updateState == FirmwareUpdateState.Flashing)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_UpdatingFirmware, LogType.Warning);
            }
            else if (updateState == FirmwareUpdateState.VerifyingFlash)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_VerifiyingUpdate);
            }
            else if (updateState == FirmwareUpdateState.FlashSuccessful)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_UpdateSuccessful, LogType.Success);
            }
            else if (updateState == FirmwareUpdateState.FlashFailed)
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_UpdateFailed, LogType.Error);
            }
            else
            {
                DisplayStatus(HyperFlasher.Properties.Resources.Text_Status + updateState);
            }
        }

        /// <summary>
        /// Every status goes to both outputs; an empty text clears the UI line but is still passed
        /// to the log as an empty line.
        /// </summary>
        private void DisplayStatus(string text, LogType logType = LogType.None)
        {
            UpdateStatusOnUi(text);
            AddStatusToLog(text, logType);
        }

        private void AddStatusToLog(string text, LogType logType)
        {
            _logOutputHandler?.LogLine(text, logType);
        }

        private void UpdateStatusOnUi(string text)
        {
            // The status prefix is added only to visible text, so Idle leaves the text block fully
            // empty.
            if (!string.IsNullOrWhiteSpace(text))
            {
                TextBlockFlashStatus.Text = HyperFlasher.Properties.Resources.Text_Status + text;
            }
            else
            {
                TextBlockFlashStatus.Text = string.Empty;
            }
        }

        private void ButtonUpdateFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            // Update mode downloads only when the online version is newer than the device version.
            _firmwareUpdateMode = FirmwareUpdateMode.Update;
            _logOutputHandler.ClearLog();
            LockUi();
            StartHyperFlashDiscovery();
        }

        private void ButtonUpdateAnywayFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            // UpdateAnyway downloads the online firmware even when the device already reports the
            // same or a newer version.
            _firmwareUpdateMode = FirmwareUpdateMode.UpdateAnyway;
            _logOutputHandler.ClearLog();
            LockUi();
            StartHyperFlashDiscovery();
        }

        private void ButtonUpdateFirmwareFromFile_OnClick(object sender, RoutedEventArgs e)
        {
            // If the dialog is cancelled or yields no path, nothing changes: the mode stays as it
            // was and the UI stays unlocked.
            _manualFirmwareFilePath = GetFirmwareFromFileDialog();

            if (_manualFirmwareFilePath != null)
            {
                _firmwareUpdateMode = FirmwareUpdateMode.UpdateFromFile;
                _logOutputHandler.ClearLog();
                LockUi();
                StartHyperFlashDiscovery();
            }
        }

        /// <summary>
        /// Returns a .hex path, the first top-level .hex file extracted from a chosen zip, or null.
        /// The folder name is relative, so Path.GetFullPath resolves it against the current working
        /// directory.
        /// </summary>
        private static string GetFirmwareFromFileDialog()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Firmware File (*.hex;.zip)|*.hex;*.zip"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                if (!File.Exists(openFileDialog.FileName))
                {
                    return null;
                }

                if (Path.GetExtension(openFileDialog.FileName) == ".zip")
                {
                    // The folder is emptied first because ZipFile.ExtractToDirectory throws when a
                    // target file already exists; the extraction goes into that same folder.
                    FileUtil.EnsureEmptyDirectoryExists("tempFirmware");
                    var directoryName = Path.GetFullPath("tempFirmware");
                    System.IO.Compression.ZipFile.ExtractToDirectory(openFileDialog.FileName, directoryName);
                    // Directory.GetFiles does not search subfolders, so a hex file nested inside
                    // the zip gives null, and the click handler then does nothing.
                    return Directory.GetFiles(directoryName).FirstOrDefault(x => Path.GetExtension(x) == ".hex");
                }
                else
                {
                    return openFileDialog.FileName;
                }
            }

            return null;
        }

        private void ButtonCheckFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            // Check mode only reports the comparison result and never downloads or flashes.
            _firmwareUpdateMode = FirmwareUpdateMode.Check;
            _logOutputHandler.ClearLog();
            LockUi();
            StartHyperFlashDiscovery();
        }

        /// <summary>
        /// Disables the four buttons so that a second run cannot start while shared fields are in
        /// use; UnlockUi is called on the paths that end a run.
        /// </summary>
        private void LockUi()
        {
            ButtonUpdateFirmware.IsEnabled = false;
            ButtonUpdateAnywayFirmware.IsEnabled = false;
            ButtonUpdateFirmwareFromFile.IsEnabled = false;
            ButtonCheckFirmware.IsEnabled = false;
            UpdateSpinner.IsEnabled = true;
        }

        private void UnlockUi()
        {
            ButtonUpdateFirmware.IsEnabled = true;
            ButtonUpdateAnywayFirmware.IsEnabled = true;
            ButtonUpdateFirmwareFromFile.IsEnabled = true;
            ButtonCheckFirmware.IsEnabled = true;
            UpdateSpinner.IsEnabled = false;
        }

        private void StartHyperFlashDiscovery()
        {
            // Clearing these keeps a previous run's device from showing up in messages or being
            // used as the flash port.
            _hyperFlashVersion = null;
            _hyperFlashComPort = null;

            SetFirmwareUpdateState(FirmwareUpdateState.SearchingForHyperFlash);
            _hyperFlashDiscoveryService.StartDiscovery();
        }

        public void OnFlashStateChanged(FirmwareUpdateState updateState)
        {
            // The services may call this from another thread, so the work is queued onto the UI
            // dispatcher before it touches controls.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetFirmwareUpdateState(updateState);
                HandleFlashCompleted(updateState);
            }));
        }

        private void HandleFlashCompleted(FirmwareUpdateState updateState)
        {
            // Only the two final flash states end a run; the intermediate states leave the buttons
            // disabled.
            if (updateState == FirmwareUpdateState.FlashFailed || updateState == FirmwareUpdateState.FlashSuccessful)
            {
                UnlockUi();
            }
        }

        public void OnHyperFlashFound(string comPort)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The version and port are read from the discovery service's properties inside the
                // queued action.
                _hyperFlashVersion = _hyperFlashDiscoveryService.HyperFlashVersion;
                _hyperFlashComPort = _hyperFlashDiscoveryService.HyperFlashComPort;
                SetFirmwareUpdateState(FirmwareUpdateState.FoundHyperFlash);

                GetFirmwareFile();
            }));
        }

        private void GetFirmwareFile()
        {
            if (_firmwareUpdateMode == FirmwareUpdateMode.Update ||
                _firmwareUpdateMode == FirmwareUpdateMode.Check ||
                _firmwareUpdateMode == FirmwareUpdateMode.UpdateAnyway)
            {
                CheckOnlineVersion();
            }
            else if (_firmwareUpdateMode == FirmwareUpdateMode.UpdateFromFile && _manualFirmwareFilePath != null &&
                     File.Exists(_manualFirmwareFilePath))
            {
                UpdateFirmware(_manualFirmwareFilePath);
            }
            else
            {
                // The chosen file is gone: the run ends as a failed flash and the UI is unlocked.
                SetFirmwareUpdateState(FirmwareUpdateState.FlashFailed);
                UnlockUi();
            }
        }

        private void CheckOnlineVersion()
        {
            _firmwareDownloadService.GetLatestFirmwareVersion();
        }

        private void HandleFirmwareAlreadyUpToDate()
        {
            // For UpdateAnyway an up-to-date device still gets the online firmware; otherwise the
            // Update button is swapped for Update Anyway.
            if (_firmwareUpdateMode == FirmwareUpdateMode.UpdateAnyway)
            {
                DownloadNewVersion();
            }
            else
            {
                SetFirmwareUpdateState(FirmwareUpdateState.AlreadyUpToDate);
                ButtonUpdateAnywayFirmware.Visibility = Visibility.Visible;
                ButtonUpdateFirmware.Visibility = Visibility.Collapsed;

                UnlockUi();
            }
        }

        private void HandleNewerVersionFoundOnline()
        {
            SetFirmwareUpdateState(FirmwareUpdateState.NewerVersionFoundOnline);

            // Update and UpdateAnyway go on to download; Check stops and offers the Update button;
            // any other mode ends as if no version was found online.
            if (_firmwareUpdateMode == FirmwareUpdateMode.Update || _firmwareUpdateMode == FirmwareUpdateMode.UpdateAnyway)
            {
                DownloadNewVersion();
            }
            else if (_firmwareUpdateMode == FirmwareUpdateMode.Check)
            {
                UnlockUi();
                ButtonUpdateFirmware.Visibility = Visibility.Visible;
                ButtonUpdateAnywayFirmware.Visibility = Visibility.Collapsed;
            }
            else
            {
                OnDownloadFirmwareInfoFileFailed();
            }
        }

        private void DownloadNewVersion()
        {
            SetFirmwareUpdateState(FirmwareUpdateState.DownloadingFirmware);
            // Relies on _firmwareInfo set by OnDownloadFirmwareInfoFileCompleted earlier in the
            // same run.
            _firmwareDownloadService.DownloadFirmware(_firmwareInfo.Address);
        }

        public void OnHyperFlashNotFound()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _hyperFlashVersion = null;
                _hyperFlashComPort = null;
                SetFirmwareUpdateState(FirmwareUpdateState.NoHyperFlashFound);

                UnlockUi();
            }));
        }

        /// <summary>
        /// The downloaded file is flashed on the COM port recorded during discovery; unlike the
        /// discovery and flash callbacks, this one does not go through the dispatcher.
        /// </summary>
        public void OnDownloadFirmwareFileCompleted(string filePath)
        {
            UpdateFirmware(filePath);
        }

        private void UpdateFirmware(string filePath)
        {
            _avrDudeService.UpdateFirmware(_hyperFlashComPort, filePath);
        }

        public void OnDownloadFirmwareInfoFileCompleted(FirmwareInfo firmwareInfo)
        {
            _firmwareInfo = firmwareInfo;

            // A null info counts as no version found; otherwise the versions are compared. For
            // example, online "1.12" against device "1.9" gives 1012 > 1009, so the firmware is
            // treated as newer.
            if (_firmwareInfo == null)
            {
                HandleNoVersionFoundOnline();
            }
            else if (_firmwareInfo != null && IsNewerVersion(_firmwareInfo.Version, _hyperFlashVersion))
            {
                HandleNewerVersionFoundOnline();
            }
            else
            {
                HandleFirmwareAlreadyUpToDate();
            }

            // The from-file button is made visible after any result of the info download.
            ButtonUpdateFirmwareFromFile.Visibility = Visibility.Visible;
        }

        private bool IsNewerVersion(string newVersion, string oldVersion)
        {
            return GetVersionAsNumber(newVersion) > GetVersionAsNumber(oldVersion);
        }

        /// <summary>
        /// Only the first two dot-separated parts count, so "2.3.4" gives 2003. The order holds
        /// only while the minor part stays below 1000. A version with one part throws
        /// IndexOutOfRangeException, a non-numeric part throws FormatException, and a null version
        /// throws NullReferenceException.
        /// </summary>
        private int GetVersionAsNumber(string version)
        {
            var arr = version.Split('.');
            return int.Parse(arr[0]) * 1000 + int.Parse(arr[1]);
        }

        public void OnDownloadFirmwareInfoFileFailed()
        {
            HandleNoVersionFoundOnline();
        }

        private void HandleNoVersionFoundOnline()
        {
            UnlockUi();
            SetFirmwareUpdateState(FirmwareUpdateState.NoVersionFoundOnline);
            // Clearing the info keeps a later run from downloading from a stale address.
            _firmwareInfo = null;
        }

        public void OnDownloadFirmwareFileFailed()
        {
            // A failed firmware download ends the run here; no flash is attempted.
            UnlockUi();
            SetFirmwareUpdateState(FirmwareUpdateState.DownloadFailed);
        }
    }
}
