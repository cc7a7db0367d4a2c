/*
 * Confirmation window warning that the chosen SD drive still contains files. The caller fills in
 * the text with SetData and, after the window closes, reads OkPressed, which is true only if the
 * OK button closed it.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Util;
using HyperFlasher.Properties;

namespace HyperFlasher.SdManager.Dialog;

/// <summary>
/// Logik für DeleteFilesDuringFormatDialog.xaml
/// </summary>
public partial class DeleteFilesDuringFormatDialog
{
    public bool OkPressed { get; set; }

    public DeleteFilesDuringFormatDialog()
    {
        InitializeComponent();
    }

    public void SetData(DriveInfo driveInfo)
    {
        // The drive name (e.g. "E:\") is inserted into the localized warning text via
        // string.Format.
        TextBlockFormatWarning.Text = string.Format(Properties.Resources.Text_SdContainsFilesWarning, driveInfo.Name);
    }

    private void DeleteFilesDuringFormatDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        Window mainWindow = Application.Current.MainWindow;
        // Centers the dialog over the main window on Loaded, because ActualWidth and ActualHeight
        // are only known after layout.
        Left = mainWindow.Left + (mainWindow.Width - ActualWidth) / 2;
        Top = mainWindow.Top + (mainWindow.Height - ActualHeight) / 2;
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        // Closing here leaves OkPressed at its default of false.
        Close();
    }
        
    private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
    {
        OkPressed = true;
        Close();
    }
}
