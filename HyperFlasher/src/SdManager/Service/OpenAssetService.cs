/*
 * Lets the user pick one label or icon file through the standard open dialog and returns its raw
 * bytes. It returns null when the dialog is canceled or the chosen path no longer exists.
 */
using HyperFlasher.Common.Constants;
using Microsoft.Win32;
using System.IO;

namespace HyperFlasher.SdManager.Service
{
    internal class OpenAssetService
    {
        public byte[] GetLabelFromFileDialog()
        {
            var openFileDialog = new OpenFileDialog() {  Multiselect = false, Filter = $"Label files (*{FileExtensions.BuildLabelExtension})|*{FileExtensions.BuildLabelExtension}" };
            var dialogResult = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, and only true counts as a confirmed choice.
            if (dialogResult == true && File.Exists(openFileDialog.FileName))
            {
                return File.ReadAllBytes(openFileDialog.FileName);
            }

            return null;
        }

        public byte[] GetIconFromFileDialog()
        {
            // The filter matches the ".icon" extension that the SD card layout uses for icon
            // files.
            var openFileDialog = new OpenFileDialog() { Multiselect = false, Filter = "Icon files (*.icon)|*.icon" };
            var dialogResult = openFileDialog.ShowDialog();

            if (dialogResult == true && File.Exists(openFileDialog.FileName))
            {
                return File.ReadAllBytes(openFileDialog.FileName);
            }

            return null;
        }
    }
}
