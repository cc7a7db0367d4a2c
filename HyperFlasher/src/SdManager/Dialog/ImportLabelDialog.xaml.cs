/*
 * Lets the user pick a picture, draws it onto a 264x176 white canvas, reduces it to four colours
 * with the tolerance from the slider, and encodes it to label bytes. A preview decodes those bytes
 * back to a bitmap, so it shows the stored form. The canvas kept in _currentImage is the shared
 * state: every preview, Add and Convert starts again from it and reads the slider at that moment.
 * In Import mode, Add leaves the bytes in LabelBytes and closes, while Cancel clears them. In
 * Convert mode, each Convert writes the bytes to a chosen file and the dialog stays open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Converter.ImageConverters.Result;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Util;
using HyperFlasher.SdManager.Converter;
using HyperFlasher.SdManager.Dialog;
using Microsoft.Win32;
using IoPath = System.IO.Path;
using HyperFlasher.SdManager.Model;

namespace HyperFlasher.SdManager.Dialog;

/// <summary>
/// Logik für BitmapSrcDialog.xaml
/// </summary>
public partial class ImportLabelDialog
{
    /// <summary>
    /// Used only for the four-colour reduction, with a fresh configuration built on each
    /// conversion.
    /// </summary>
    private readonly ConfiguredImageConverter _imageConverter;
    private readonly BitmapLabelToBinaryConverter _bitmapLabelToBinaryConverter;
    private readonly BinaryLabelToBitmapConverter _binaryLabelToBitmapConverter;
    private readonly ImportDialogMode _mode;
    private readonly ImportDialogHelper _importDialogHelper;
    /// <summary>
    /// The white canvas with the chosen picture drawn on it. It is null until a picture is chosen,
    /// which the slider handler checks before redrawing the preview.
    /// </summary>
    private Bitmap _currentImage;
    /// <summary>
    /// File name of the last chosen picture without its extension. It pre-fills the save dialog,
    /// which falls back to "default" while this is null.
    /// </summary>
    private string? _lastFilename;

    /// <summary>
    /// Null until Add or Convert sets it. Closing the window by other means leaves it as it was, so
    /// in Import mode a caller sees null unless Add was pressed.
    /// </summary>
    public byte[] LabelBytes { get; private set; }

    /// <summary>
    /// The buttons and title depend on the mode, so they are set only after InitializeComponent has
    /// created the controls.
    /// </summary>
    public ImportLabelDialog(ImportDialogMode mode = ImportDialogMode.Import)
    {
        _mode = mode;
        _imageConverter = new ConfiguredImageConverter();
        _bitmapLabelToBinaryConverter = new BitmapLabelToBinaryConverter();
        _binaryLabelToBitmapConverter = new BinaryLabelToBitmapConverter();
        _importDialogHelper = new ImportDialogHelper();
        InitializeComponent();
        SetButtonVisibility();
        SetTitle();
    }

    private void SetTitle()
    {
        switch (_mode)
        {
            case ImportDialogMode.Import:
                Title = Properties.Resources.Text_ImportLabel;
                break;
            case ImportDialogMode.Convert:
                Title = Properties.Resources.Text_ConvertToLabel;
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
        // Labels are always drawn onto a 264x176 white canvas, cropping larger pictures.
        _currentImage = _importDialogHelper.CreateBitmap(image, 264, 176)!;
        if (_currentImage != null)
        {
            ShowMainView();
            ShowOriginalImage(_currentImage);
            ShowConvertedImage(_currentImage);
        }
    }
        
    private void ShowConvertedImage(Bitmap image)
    {
        var convertedBitmapImage = GetConvertedBitmapImage(image);
        ImageConverted.Source = convertedBitmapImage;
    }
        

    /// <summary>
    /// The decoded bitmap is disposed when this method returns, after it has been turned into the
    /// BitmapImage shown in ImageConverted.
    /// </summary>
    private BitmapImage GetConvertedBitmapImage(Bitmap image)
    {
        using (var convertedBitmap = ConvertBitmap(image))
        {
            return ImageUtil.GetBitmapImageFromBitmap(convertedBitmap);
        }
    }

    /// <summary>
    /// Round trip of canvas to four colours to bytes to bitmap. Any loss from the colour reduction
    /// or the encoding shows up in the preview.
    /// </summary>
    private Bitmap ConvertBitmap(Bitmap image)
    {
        var bytes = ConvertToLabelBytes(image);
        return _binaryLabelToBitmapConverter.ConvertToBitmap(bytes);
    }

    private byte[] ConvertToLabelBytes(Bitmap image)
    {
        if (image != null)
        {
            // Only the intermediate four-colour bitmap is disposed here. The canvas passed in
            // stays alive for later conversions.
            using (var convertedImage = ConvertedToFourColorsBitmap(image))
            {
                return _bitmapLabelToBinaryConverter.ConvertToBytes(convertedImage);
            }
        }

        return null;
    }

    private Bitmap ConvertedToFourColorsBitmap(Bitmap bitmap)
    {
        // Fuzzyness comes from the slider on every call, so moving the slider changes the next
        // preview and the next saved bytes.
        var conversionConfig = new ImageConversionConfig
        {
            ConverterType = ImageConverterType.FourColors,
            FourColorsConfig = new FourColorsConfig
            {
                Fuzzyness = GetTolerance()
            }
        };
        var result = _imageConverter.Convert(bitmap, conversionConfig);
        // Only the first result of the conversion is used.
        return result[0].ConvertedBitmap.Bitmap;
    }

    /// <summary>
    /// SliderTolerance is null while InitializeComponent is still running, because the slider's
    /// initial Value of 25 raises ValueChanged before the field is assigned; 25 matches that XAML
    /// default.
    /// </summary>
    private int GetTolerance()
    {
        if (SliderTolerance != null)
        {
            return (int) SliderTolerance.Value;
        }
        else
        {
            return 25;
        }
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

    /// <summary>
    /// Creates the temp folder that a chosen picture is copied into before it is opened.
    /// </summary>
    private void ImportLabelDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        _importDialogHelper.EnsureTempDirectoryExists();
    }

    private void ButtonAdd_OnClick(object sender, RoutedEventArgs e)
    {
        // The tolerance in effect at the moment of the click is applied, not the one shown at the
        // last preview if the slider has moved since.
        LabelBytes = ConvertToLabelBytes(_currentImage);
        Close();
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        LabelBytes = null;
        Close();
    }

    private void SliderTolerance_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Guards against the ValueChanged raised during InitializeComponent and against slider
        // moves before any picture is chosen.
        if (ImageOriginal != null && _currentImage != null)
        {
            ShowConvertedImage(_currentImage);
        }
    }

    private void ButtonConvert_OnClick(object sender, RoutedEventArgs e)
    {
        var savePath = GetSaveFilePath();
        if (savePath != null)
        {
            // Converted again with the current tolerance rather than reusing the preview.
            LabelBytes = ConvertToLabelBytes(_currentImage);
            File.WriteAllBytes(savePath, LabelBytes);
        }
    }

    private string? GetSaveFilePath()
    {
        // The filter and the suggested name share BuildLabelExtension, so the saved file carries
        // the label extension. For example, a picture named logo is offered as logo followed by
        // that extension.
        var fileDialog = new SaveFileDialog
        {
            Filter = "Label files (*" + FileExtensions.BuildLabelExtension + ")|*" + FileExtensions.BuildLabelExtension,
            FileName = (_lastFilename ?? "default") + FileExtensions.BuildLabelExtension
        };
        var dialogResult = fileDialog.ShowDialog();
        if (dialogResult == true)
        {
            return fileDialog.FileName;
        }

        return null;
    }
}
