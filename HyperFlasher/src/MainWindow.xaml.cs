using System.Windows;
using HyperFlasher.Common.Window;
using HyperFlasher.General.About.Dialog;
using HyperFlasher.General.ApplicationUpdate.Window;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Model;

namespace HyperFlasher
{
    /// <summary>
    /// Hosts the firmware, USB and SD card views and hands each the one log window before any of
    /// their buttons can be pressed.
    /// </summary>
    public partial class MainWindow
    {
        private readonly LogWindow _logWindow;

        public MainWindow()
        {
            InitializeComponent();

            _logWindow = new LogWindow { Title = "Log" };
            FirmwareManagerControl.SetLogHandler(_logWindow);
            UsbManagerControl.SetLogHandler(_logWindow);
            SdCardManagerControl.SetLogHandler(_logWindow);
        }

        private void MenuItemConvertLabel_OnClick(object sender, RoutedEventArgs e)
        {
            new ImportLabelDialog(ImportDialogMode.Convert) { Owner = this }.ShowDialog();
        }

        private void MenuItemConvertIcon_OnClick(object sender, RoutedEventArgs e)
        {
            new ImportIconDialog(ImportDialogMode.Convert) { Owner = this }.ShowDialog();
        }

        private void MenuItemShowLog_OnClick(object sender, RoutedEventArgs e)
        {
            _logWindow.ShowLog();
        }

        private void MenuItemUpdateApplication_OnClick(object sender, RoutedEventArgs e)
        {
            new UpdateApplicationWindow { Owner = this }.ShowDialog();
        }

        private void MenuItemAbout_OnClick(object sender, RoutedEventArgs e)
        {
            new AboutDialog { Owner = this }.ShowDialog();
        }
    }
}
