/*
 * Builds a preview of how an icon read from the SD card looks on the card's default label inside a
 * frame, and lets the user pick or import a replacement icon. ShowIconFromSdCard loads the named
 * icon's bytes. ShowIcon then decodes them, stamps them onto the default label bitmap, wraps the
 * result in the frame image and shows it in ImageIconPreview. The buttons change nothing
 * themselves: they pass new icon bytes to the IChangeIconHandler given through
 * SetChangeIconHandler, so clicks have no effect until that handler is set.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Model;
using HyperFlasher.Common.Util;
using HyperFlasher.SdManager.Converter;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;

using DrawingBitmap = System.Drawing.Bitmap;
using WpfBitmap = System.Windows.Media.Imaging.BitmapImage;

namespace HyperFlasher.SdManager.Controls
{
    public partial class IconPreviewUserControl : UserControl
    {
        private readonly SdCardService _sdCardService;
        private readonly BinaryIconToBitmapConverter _binaryIconToBitmapConverter;
        private readonly BinaryLabelToBitmapConverter _binaryLabelToBitmapConverter;
        private readonly OpenAssetService _openAssetService;

        /// <summary>
        /// Stays null until SetChangeIconHandler is called; both button handlers use a
        /// null-conditional call, so clicks before then are silently dropped.
        /// </summary>
        private IChangeIconHandler _changeIconHandler;

        public IconPreviewUserControl()
        {
            // The services and converters are created before InitializeComponent, so they already
            // exist before any handler wired in the XAML can run.
            _sdCardService = new SdCardService();
            _binaryIconToBitmapConverter = new BinaryIconToBitmapConverter();
            _binaryLabelToBitmapConverter = new BinaryLabelToBitmapConverter();
            _openAssetService = new OpenAssetService();
            InitializeComponent();
        }

        public void SetChangeIconHandler(IChangeIconHandler changeIconHandler)
        {
            _changeIconHandler = changeIconHandler;
        }

        public void ShowIconFromSdCard(DriveInfo driveInfo, string name)
        {
            // A null name hides the whole control; the image shown before stays assigned but is
            // invisible.
            if (name == null)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                var iconBytes = _sdCardService.LoadIconBytes(driveInfo, name);
                ShowIcon(iconBytes, driveInfo);
            }
        }

        private void ShowIcon(byte[] iconBytes, DriveInfo driveInfo)
        {
            // If either argument is null nothing changes: the control keeps its current visibility
            // and its previous image.
            if (iconBytes != null && driveInfo != null)
            {
                Visibility = Visibility.Visible;
                var iconBitmap = _binaryIconToBitmapConverter.ConvertToBitmap(iconBytes);
                // The icon is placed on the label first, and the frame is then built around the
                // combined bitmap, which AddFrame positions at 56,52.
                var iconOnLabelBitmap = MergeIconWithDefaultLabel(iconBitmap, driveInfo);
                var iconOnLabelBitmapWithFrame = AddFrame(iconOnLabelBitmap);
                var bitmapImage = ImageUtil.GetBitmapImageFromBitmap(iconOnLabelBitmapWithFrame);
                ImageIconPreview.Source = bitmapImage;
            }
        }

        private DrawingBitmap MergeIconWithDefaultLabel(DrawingBitmap iconBitmap, DriveInfo driveInfo)
        {
            if (iconBitmap != null && driveInfo != null)
            {
                // The label always comes from the card's default programming file, not from the
                // named entry, so every icon is previewed on the same label.
                var labelBytes = _sdCardService.LoadLabelBytes(driveInfo, DefaultFiles.DefaultProgrammingFileName);
                var defaultLabelBitmap = _binaryLabelToBitmapConverter.ConvertToBitmap(labelBytes);

                // A 16-pixel-wide icon is tiled ten times along y 144: x runs 38, 54, ... up to 38
                // + 9 × 16 = 182, so the copies span x 38 to 197. Any other width is drawn once at
                // 38,144.
                if (iconBitmap.Width == 16)
                {
                    for (var i = 0; i < 10; i++)
                    {
                        defaultLabelBitmap = ImageUtil.Superimpose(defaultLabelBitmap, iconBitmap, 38 + i * 16, 144);
                    }
                }
                else
                {
                    defaultLabelBitmap = ImageUtil.Superimpose(defaultLabelBitmap, iconBitmap, 38, 144);
                }

                return defaultLabelBitmap;
            }

            return null;
        }

        /// <summary>
        /// Draws the preview at 56,52 on a blank canvas the size of the frame resized to 346 by
        /// 325, then lays the frame over it at 0,0 with SuperimposeTransparent. A null preview
        /// returns null.
        /// </summary>
        private DrawingBitmap AddFrame(DrawingBitmap previewBitmap)
        {
            if (previewBitmap != null)
            {
                // The path is relative to the executable's folder, whatever the working directory.
                using (var loadedFrameBitmap = new DrawingBitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources/Images/Frame.bmp")))
                using (var frameBitmap = ImageUtil.ResizeBitmap(loadedFrameBitmap, 346, 325))
                using (var frameCanvasBitmap = new DrawingBitmap(frameBitmap.Width, frameBitmap.Height))
                using (var labelWithPreviewImageBitmap = ImageUtil.Superimpose(frameCanvasBitmap, previewBitmap, 56, 52))
                {
                    // When this returns, the using blocks dispose the loaded frame, the resized
                    // frame, the canvas and the intermediate composite.
                    return ImageUtil.SuperimposeTransparent(labelWithPreviewImageBitmap, frameBitmap, 0, 0);
                }
            }

            return null;
        }

        private void ButtonImportIcon_OnClick(object sender, EventArgs e)
        {
            // The dialog is modal; if IconBytes is still null after it closes, nothing is
            // forwarded to the handler.
            var importIconDialog = new ImportIconDialog(ImportDialogMode.Import);
            importIconDialog.ShowDialog();

            if (importIconDialog.IconBytes != null)
                _changeIconHandler?.ChangeCurrentIcon(importIconDialog.IconBytes);
        }

        private void ButtonChooseIcon_OnClick(object sender, EventArgs e)
        {
            var iconBytes = _openAssetService.GetIconFromFileDialog();
            if (iconBytes != null)
                _changeIconHandler?.ChangeCurrentIcon(iconBytes);
        }
    }
}
