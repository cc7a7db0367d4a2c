/*
 * Window that turns a user-chosen picture into a 1-bit icon. In Import mode it hands the bytes
 * back to the caller; in Convert mode it saves them to a .icon file. The mode is fixed at
 * construction and decides the title and which buttons show. Choosing an image copies and loads it
 * through ImportDialogHelper and fits it onto a white canvas 16 or 160 pixels wide and 16 high.
 * The dialog then previews both the fitted picture and its round trip through bytes, and Add or
 * Convert produces the bytes again from _currentImage.
 */
using System;
using System.Drawing;
using System.Windows;
using HyperFlasher.SdManager.Converter;
using Microsoft.Win32;
using IoPath = System.IO.Path;
using File = System.IO.File;
using HyperFlasher.SdManager.Model;
using System.Windows.Media.Imaging;
using HyperFlasher.Common.Util;

namespace HyperFlasher.SdManager.Dialog;
/// <summary>
/// Logik für IconSrcDialog.xaml
/// </summary>
public partial class ImportIconDialog
{
    private readonly ImportDialogHelper _importDialogHelper;
    private readonly BinaryIconToBitmapConverter _binaryIconToBitmapConverter;
    private readonly BitmapIconToBinaryConverter _bitmapIconToBinaryConverter;
    private readonly ImportDialogMode _mode;
    /// <summary>
    /// Holds the fitted canvas, not the original file image; it stays null until an image has been
    /// chosen.
    /// </summary>
    private Bitmap _currentImage;
    /// <summary>
    /// Name of the picked file without extension, used to suggest the .icon file name.
    /// </summary>
    private string? _lastFilename;

    /// <summary>
    /// Set by Add, Convert and Cancel; it is null after Cancel, or after Add when no image was
    /// chosen.
    /// </summary>
    public byte[] IconBytes { get; private set; }

    public ImportIconDialog(ImportDialogMode mode = ImportDialogMode.Import)
    {
        _mode = mode;
        _importDialogHelper = new ImportDialogHelper();
        _binaryIconToBitmapConverter = new BinaryIconToBitmapConverter();
        _bitmapIconToBinaryConverter = new BitmapIconToBinaryConverter();
        InitializeComponent();
        // Must follow InitializeComponent, because it sets properties on the buttons created
        // there.
        SetButtonVisibility();
        SetTitle();
    }

    private void SetTitle()
    {
        switch (_mode)
        {
            case ImportDialogMode.Import:
                Title = Properties.Resources.Text_ImportIcon;
                break;
            case ImportDialogMode.Convert:
                Title = Properties.Resources.Text_ConvertToIcon;
                break;
        }
    }

    private void SetButtonVisibility()
    {
        switch (_mode)
        {
            case ImportDialogMode.Import:
                ButtonAdd.Visibility = Visibility.Visible;
                ButtonCancel.Visibility = Visibility.Visible;
                ButtonConvert.Visibility = Visibility.Hidden;
                break;
            case ImportDialogMode.Convert:
                ButtonAdd.Visibility = Visibility.Hidden;
                ButtonCancel.Visibility = Visibility.Hidden;
                ButtonConvert.Visibility = Visibility.Visible;
                break;
        }
    }

    private void ImportIconDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Creates the temp folder before the first image pick copies into it.
        _importDialogHelper.EnsureTempDirectoryExists();
    }
        
    private void ButtonChooseImage_OnClick(object sender, RoutedEventArgs e)
    {
        var tempImage = _importDialogHelper.GetImageFromFileDialog();
        if (tempImage?.Image != null)
        {
            _lastFilename = tempImage.Name;
            ReloadImage(tempImage.Image);
        }
    }

    private void ReloadImage(Bitmap image)
    {
        // Any picture at least 160 pixels wide becomes a long icon and anything narrower a
        // 16-pixel one; e.g. a 100x100 picture goes onto a 16x16 canvas.
        var width = image.Width >= 160 ? 160 : 16;
        _currentImage = _importDialogHelper.CreateBitmap(image, width, 16)!;
        if (_currentImage != null)
        {
            ShowMainView();
            ShowOriginalImage(_currentImage);
            ShowConvertedImage(_currentImage);
        }
    }
        
    private void ShowConvertedImage(Bitmap image)
    {
        // The preview decodes the bytes just produced, so it shows exactly the black-and-white
        // result that would be stored.
        var convertedBitmapImage = GetConvertedBitmapImage(image);
        ImageConverted.Source = convertedBitmapImage;
    }
        

    private BitmapImage GetConvertedBitmapImage(Bitmap image)
    {
        var convertedBitmap = ConvertBitmap(image);
        return ImageUtil.GetBitmapImageFromBitmap(convertedBitmap);
    }

    private Bitmap ConvertBitmap(Bitmap image)
    {
        var bytes = ConvertToIconBytes(image);
        return _binaryIconToBitmapConverter.ConvertToBitmap(bytes);
    }

    private byte[] ConvertToIconBytes(Bitmap image)
    {
        if (image != null)
        {
            return _bitmapIconToBinaryConverter.ConvertToBytes(image);
        }

        return null;
    }
        
    private void ShowOriginalImage(Bitmap image)
    {
        BitmapImage? bitmapImage = ImageUtil.GetBitmapImageFromBitmap(image);
        ImageOriginal.Source = bitmapImage;
    }
        
    private void ShowMainView()
    {
        GridMainConversionScreen.Visibility = Visibility.Visible;
        ButtonChooseImage.Visibility = Visibility.Hidden;
    }

    private void ButtonAdd_OnClick(object sender, RoutedEventArgs e)
    {
        // Recomputes the bytes from the fitted canvas instead of reusing the preview's bytes.
        IconBytes = ConvertToIconBytes(_currentImage);
        Close();
    }

    private void ButtonConvert_OnClick(object sender, RoutedEventArgs e)
    {
        // The window stays open after saving, so several files can be written; a cancelled save
        // dialog writes nothing.
        var savePath = GetSaveFilePath();
        if (savePath != null)
        {
            IconBytes = ConvertToIconBytes(_currentImage);
            File.WriteAllBytes(savePath, IconBytes);
        }
    }

    private string? GetSaveFilePath()
    {
        var fileDialog = new SaveFileDialog
        {
            Filter = "Icon files (*.icon)|*.icon",
            FileName = (_lastFilename ?? "default") + ".icon"
        };
        var dialogResult = fileDialog.ShowDialog();
        if (dialogResult == true)
        {
            return fileDialog.FileName;
        }

        return null;
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        IconBytes = null;
        Close();
    }
}
