/*
 * Quick-formats a removable drive as FAT32 by running the Windows format utility as a hidden child
 * process and streaming its output to an optional log handler. FormatDrive first requires a ready,
 * removable drive. It then either finds the drive empty, ignoring System Volume Information, or
 * asks the user through a dialog. If that check fails, the format handler is told formatting was
 * canceled. Output lines, error lines and the exit event arrive off the UI thread, so every log
 * line and the completion callback are queued to the WPF dispatcher. Until SetLogOutputHandler is
 * called, log lines go nowhere.
 */
using HyperFlasher.Common.Handler;
using HyperFlasher.Common.Model;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Handler;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace HyperFlasher.SdManager.Service
{
    internal class Fat32FormatService
    {
        private readonly IFormatSdCardHandler _formatSdCardHandler;
        private ILogOutputHandler _logOutputHandler;

        public Fat32FormatService(IFormatSdCardHandler formatSdCardHandler)
        {
            _formatSdCardHandler = formatSdCardHandler;
        }

        public void SetLogOutputHandler(ILogOutputHandler logOutputHandler)
        {
            _logOutputHandler = logOutputHandler;
        }

        public void FormatDrive(DriveInfo driveInfo)
        {
            if (IsFormattingAllowed(driveInfo))
            {
                var processStartInfo = GetProcessStartInfo(driveInfo);
                StartProcess(processStartInfo);
            }
            else
            {
                _formatSdCardHandler.HandleFormattingCanceled();
            }
        }

        private bool IsFormattingAllowed(DriveInfo driveInfo)
        {
            // The checks short-circuit: a drive that is not ready or not removable is rejected
            // without listing its files, and the dialog appears only when the drive has entries.
            return IsRemovableDrive(driveInfo) && (IsEmptyDrive(driveInfo) || IsUserOkWithFormatting(driveInfo));
        }

        private static bool IsEmptyDrive(DriveInfo driveInfo)
        {
            // Only top-level entries are listed, and any entry whose path starts with, e.g.,
            // "E:\System Volume Information" is skipped. A card holding only that folder therefore
            // counts as empty.
            var allFilesAndFolders =
                Directory.GetFileSystemEntries(driveInfo.Name, "*", SearchOption.TopDirectoryOnly).Where(x =>
                    !x.StartsWith(Path.Combine(driveInfo.Name, "System Volume Information")));
            return !allFilesAndFolders.Any();
        }

        private bool IsUserOkWithFormatting(DriveInfo driveInfo)
        {
            var dialog = new DeleteFilesDuringFormatDialog();
            dialog.SetData(driveInfo);
            dialog.ShowDialog();
            // Closing the dialog without pressing OK yields false, which FormatDrive treats as a
            // cancel.
            return dialog.OkPressed;
        }

        private static bool IsRemovableDrive(DriveInfo driveInfo)
        {
            return driveInfo.IsReady && driveInfo.DriveType == DriveType.Removable;
        }

        private static ProcessStartInfo GetProcessStartInfo(DriveInfo driveInfo)
        {
            // Remove(2) keeps only the drive letter and colon, so "E:\" becomes "E:".
            // UseShellExecute must be false for the three standard streams to be redirected.
            return new ProcessStartInfo
            {
                FileName = @"C:\Windows\System32\format.com",
                Arguments = "/fs:FAT32 /v:HYPERFLASH /q " + driveInfo.Name.Remove(2),
                UseShellExecute = false,
                CreateNoWindow = true,

                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
        }

        private void StartProcess(ProcessStartInfo startInfo)
        {
            var formatProcess = new Process {StartInfo = startInfo};
            // Without this the Exited handler is never raised, and HandleFormattingDone would
            // never be called.
            formatProcess.EnableRaisingEvents = true;
            formatProcess.OutputDataReceived += Process_OutputDataReceived;
            formatProcess.ErrorDataReceived += Process_ErrorDataReceived;
            formatProcess.Exited += Process_Exited;
            formatProcess.Start();
            // Sends Enter to the utility's prompt so formatting proceeds without anyone at the
            // console.
            formatProcess.StandardInput.Write("\r\n");
            // Asynchronous reads start only after Start; each line then raises the matching
            // DataReceived handler on a background thread.
            formatProcess.BeginOutputReadLine();
            formatProcess.BeginErrorReadLine();
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // Waits for the last output lines before the process and its pipes are released.
            var formatProcess = (Process)sender;
            formatProcess.WaitForExit();
            formatProcess.Dispose();
            LogText("Formatting done");
            // Queued after the "Formatting done" log line, so the handler is called on the UI
            // thread once that line has been queued.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _formatSdCardHandler.HandleFormattingDone();
            }));
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // When the stream closes, e.Data is null, and that value is passed on to LogText
            // unchanged.
            LogText(e.Data);
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            LogText(e.Data);
        }

        private void LogText(string text)
        {
            // BeginInvoke queues the call and returns, so the process reader threads never wait on
            // the UI.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _logOutputHandler?.LogLine(text, LogType.None);
            }));
        }
    }
}
