/*
 * Shows the label stored on the SD card for a game, drawn inside a frame image.
 * ShowLabelFromSdCard loads the game's label bytes, falling back to the card's default label file.
 * It converts them to a bitmap, places it on a blank canvas the size of the frame and overlays the
 * frame, then shows the result in the image control. Choosing a label from a file or importing one
 * only passes the bytes to the change handler. The preview changes only when ShowLabelFromSdCard
 * is called again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Converter;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;
using Microsoft.Win32;

namespace HyperFlasher.SdManager.Controls;

public partial class LabelPreviewControl : UserControl
{
    private readonly SdCardService _sdCardService;
    private readonly BinaryLabelToBitmapConverter _binaryLabelToBitmapConverter;
    private readonly OpenAssetService _openAssetService;
    /// <summary>
    /// Optional. While it is null, chosen or imported labels are dropped without notice.
    /// </summary>
    private IChangeLabelHandler _changeLabelHandler;

    public LabelPreviewControl()
    {
        _sdCardService = new SdCardService();
        _binaryLabelToBitmapConverter = new BinaryLabelToBitmapConverter();
        _openAssetService = new OpenAssetService();
        InitializeComponent();
    }

    public void SetChangeLabelHandler(IChangeLabelHandler changeLabelHandler)
    {
        _changeLabelHandler = changeLabelHandler;
    }

    public void ShowLabelFromSdCard(DriveInfo driveInfo, string name)
    {
        if (name != null)
        {
            var labelBytes = GetLabelBytes(driveInfo, name);
            ShowLabel(labelBytes);
            // Labels read from the card are shown with the button panel collapsed.
            SetUseLabelButtonsVisibility(false);
        }
        else
        {
            // A null name collapses the whole control.
            Visibility = Visibility.Collapsed;
        }
    }

    private void ShowLabel(byte[] labelBytes)
    {
        // If neither the game's label nor the default label exists, the control keeps its previous
        // visibility and image.
        if (labelBytes != null)
        {
            Visibility = Visibility.Visible;

            using (var bitmap = _binaryLabelToBitmapConverter.ConvertToBitmap(labelBytes))
            using (var framedBitmap = AddFrame(bitmap))
            {
                // The image is built inside the using blocks because both bitmaps are disposed
                // when the blocks end.
                var bitmapImage = framedBitmap.GetBitmapImageFromBitmap();
                ImageLabelPreview.Source = bitmapImage;
            }
        }
    }

    private void SetUseLabelButtonsVisibility(bool showButtons)
    {
        StackPanelLabelPreviewButtons.Visibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
    }

    private byte[] GetLabelBytes(DriveInfo driveInfo, string name)
    {
        var labelBytes = _sdCardService.LoadLabelBytes(driveInfo, name);
        if (labelBytes == null)
        {
            // Fallback to the card-wide default label when the game has no label file of its own.
            labelBytes = _sdCardService.LoadLabelBytes(driveInfo, DefaultFiles.DefaultLabelFileName);
        }

        return labelBytes;
    }

    private Bitmap AddFrame(Bitmap previewBitmap)
    {
        if (previewBitmap != null)
        {
            // The path is relative to the executable's folder, whatever the working directory.
            using (var loadedFrameBitmap = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Images/Frame.bmp")))
            using (var labelFrameBitmap = loadedFrameBitmap.ResizeBitmap(346, 325))
            using (var background = new Bitmap(labelFrameBitmap.Width, labelFrameBitmap.Height))
            using (var superimposeBitmap = background.Superimpose(previewBitmap, 56, 52))
            {
                // The returned bitmap is disposed by the using block in ShowLabel.
                return superimposeBitmap.SuperimposeTransparent(labelFrameBitmap, 0,0);
            }
        }

        return null;
    }

    private void ButtonChooseLabel_OnClick(object sender, EventArgs e)
    {
        var label = _openAssetService.GetLabelFromFileDialog();
        if (label != null)
        {
            _changeLabelHandler?.ChangeCurrentLabel(label);
        }
    }

    private void ButtonImportLabel_OnClick(object sender, EventArgs e)
    {
        var importLabelDialog = new ImportLabelDialog(ImportDialogMode.Import);
        // ShowDialog blocks until the dialog closes. LabelBytes stays null when nothing was
        // imported, and in that case the handler is not called.
        importLabelDialog.ShowDialog();

        if (importLabelDialog.LabelBytes != null)
        {
            _changeLabelHandler?.ChangeCurrentLabel(importLabelDialog.LabelBytes);
        }
    }
}
