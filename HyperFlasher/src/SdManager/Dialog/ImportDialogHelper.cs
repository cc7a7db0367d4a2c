/*
 * Supports the icon import dialog with file picking and image preparation. GetImageFromFileDialog
 * lets the user choose one image, copies it into a relative tempImage folder under a time-stamped
 * name, and loads the copy as a Bitmap. CreateBitmap then draws that image as 24-bit onto a white
 * canvas of the requested size. EnsureTempDirectoryExists has to run before any copy, since
 * File.Copy needs the folder.
 */
using System;
using System.Drawing;
using System.IO;
using HyperFlasher.Common.Util;
using IoPath = System.IO.Path;
using Microsoft.Win32;
using HyperFlasher.SdManager.Model;

namespace HyperFlasher.SdManager.Dialog;

public class ImportDialogHelper
{
    /// <summary>
    /// Relative path, so the folder is created under the process's current working directory.
    /// </summary>
    private const string ImageTempDirectoryPath = "tempImage";

    public void EnsureTempDirectoryExists()
    {
        FileUtil.EnsureDirectoryExists(ImageTempDirectoryPath);
    }

    public TempImage? GetImageFromFileDialog()
    {
        var fileDialog = new OpenFileDialog
        {
            Multiselect = false,
            Filter = "Image files|*.bmp;*.jpg;*.jpeg;*.png"
        };
        var dialogResult = fileDialog.ShowDialog();
        // A cancelled dialog, or a file that no longer exists, returns null.
        if (dialogResult == true && File.Exists(fileDialog.FileName))
        {
            var name = IoPath.GetFileNameWithoutExtension(fileDialog.FileName);
            var image = OpenCopy(fileDialog.FileName);
            return new TempImage(name, image);
        }

        return null;
    }
        
    /// <summary>
    /// Loading from a copy leaves the user's file free, since a GDI+ Bitmap built from a path keeps
    /// that file open while the Bitmap lives.
    /// </summary>
    private Bitmap OpenCopy(string filePath)
    {
        var tempFilePath = GetTempFilePath(filePath);
        File.Copy(filePath, tempFilePath);
        return new Bitmap(tempFilePath);
    }
        
    private string GetTempFilePath(string filePath)
    {
        var fileName = IoPath.GetFileName(filePath);
        // Prefixes the name with a yyyy.MM.dd_HH.mm.ss_ timestamp. Picking the same file name
        // twice within one second yields the same path, and File.Copy without overwrite throws in
        // that case.
        var randomFilename = $"{DateTime.Now:yyyy.MM.dd_HH.mm.ss_}{fileName}";
        return IoPath.Combine(ImageTempDirectoryPath, randomFilename);
    }
        
    public Bitmap? CreateBitmap(Bitmap image, int width, int height)
    {
        if (image != null)
        {
            // The white background means any area the image does not cover counts as white pixels
            // when the bitmap is later thresholded into icon bits.
            var emptyImage = GetEmptyBitmap(width, height);
            var image24 = VbCommon.ImageUtil.Create24BppBitmap(image);
            return ImageUtil.Superimpose(emptyImage, image24, 0, 0);
        }

        return null;
    }
        
    private static Bitmap GetEmptyBitmap(int width, int height)
    {
        var emptyImage = new Bitmap(width, height);
        using (var gfx = Graphics.FromImage(emptyImage))
        {
            var rect = new Rectangle(0, 0, emptyImage.Width, emptyImage.Height);
            gfx.FillRectangle(Brushes.White, rect);
        }

        return emptyImage;
    }
}
