/*
 * Code-behind for a WPF control that finds a HyperFlash device on a serial port, connects to it
 * and sends typed or preset commands, echoing device replies into a shared log. Clicking connect
 * disables the button and starts discovery. The discovery service answers through
 * OnHyperFlashFound or OnHyperFlashNotFound, and both move onto the dispatcher before touching the
 * UI. The connection state then decides whether the manager panel or the not-connected panel is
 * shown. SetLogHandler must come before sending commands or receiving data, because those paths
 * use the log handler without a null check.
 */
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Handler;
using HyperFlasher.Common.Service;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Model;
using HyperFlasher.Common.Util;

namespace HyperFlasher.UsbManager.Controls
{
    public partial class UsbManagerControl : ISerialDataReceivedHandler, IHyperFlashDiscoveryHandler
    {
        #region Fields

        private SerialConnectionService _serialConnectionService;
        private readonly HyperFlashDiscoveryService _hyperFlashDiscoveryService;
        private ILogOutputHandler _logOutputHandler;

        #endregion

        #region Init

        public UsbManagerControl()
        {
            // Passes this control as the callback target, so discovery results come back through
            // the two OnHyperFlash methods.
            _hyperFlashDiscoveryService = new HyperFlashDiscoveryService(this);
            InitializeComponent();
            SetupConnectionService();
        }

        public void SetLogHandler(ILogOutputHandler logOutputHandler)
        {
            _logOutputHandler = logOutputHandler;
            _hyperFlashDiscoveryService.SetLogHandler(_logOutputHandler);
        }

        public void SetupConnectionService()
        {
            _serialConnectionService = new SerialConnectionService();
            // Registering this control routes every incoming text from the device to
            // HandleDataReceived.
            _serialConnectionService.RegisterDataReceivedHandler(this);
        }

        #endregion

        #region Disconnect

        private void ButtonDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        public void Disconnect()
        {
            _serialConnectionService.Disconnect();
            // Refreshes the panels from the service's reported state instead of assuming the
            // disconnect worked.
            SyncUiWithConnectionState();
        }

        #endregion

        #region Send Command

        private void ButtonSendCommand_Click(object sender, RoutedEventArgs e)
        {
            // The log is shown before sending so that the device's reply is visible as it arrives.
            _logOutputHandler.ShowLog();
            _serialConnectionService.SendText(GetCommand());
        }

        private string GetCommand()
        {
            var command = TextBoxCommand.Text;

            // Wraps the typed text in angle brackets only where missing. "DIR_" becomes "<DIR_>",
            // "<DIR_" becomes "<DIR_>", "<DIR_>" is unchanged, and empty text becomes "<>".
            if (!command.StartsWith("<"))
            {
                command = "<" + command;
            }

            if (!command.EndsWith(">"))
            {
                command = command + ">";
            }

            return command;
        }

        public void HandleDataReceived(string data)
        {
            // Received text is queued to the dispatcher so the log is updated on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _logOutputHandler.LogText(data, LogType.None);
            }));
        }

        #endregion

        #region Connect to Hyperflash Data

        private void LockConnectButton()
        {
            ButtonConnectToHyperFlash.IsEnabled = false;
        }

        private void UnlockConnectButton()
        {
            ButtonConnectToHyperFlash.IsEnabled = true;
        }

        private void ButtonConnectToHyperFlash_OnClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the not-connected path re-enables it; a successful
            // connection leaves it disabled.
            LockConnectButton();
            _hyperFlashDiscoveryService.StartDiscovery();
        }

        public void OnHyperFlashFound(string comPort)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectToHyperFlash(comPort);
            }));
        }

        public void OnHyperFlashNotFound()
        {
            // Not-found is handled the same way as a failed connect, so the warning is shown and
            // the connect button is enabled again.
            Application.Current.Dispatcher.BeginInvoke(new Action(ShowNotConnectedWarning));
        }

        private void ShowNotConnectedWarning()
        {
            StackPanelUsbManager.Visibility = Visibility.Collapsed;
            StackPanelNotConnected.Visibility = Visibility.Visible;

            TextBlockNoHyperFlashFound.Visibility = Visibility.Visible;
            _logOutputHandler?.HideLog();
            UnlockConnectButton();
        }

        private void ConnectToHyperFlash(string comPort)
        {
            // If the connect attempt leaves the service disconnected, SyncUiWithConnectionState
            // shows the warning and re-enables the button.
            _serialConnectionService.Connect(comPort);
            SyncUiWithConnectionState();
        }

        private void SyncUiWithConnectionState()
        {
            if (_serialConnectionService.IsConnected())
            {
                ShowUsbManager();
            }
            else
            {
                ShowNotConnectedWarning();
            }
        }

        private void ShowUsbManager()
        {
            StackPanelUsbManager.Visibility = Visibility.Visible;
            StackPanelNotConnected.Visibility = Visibility.Collapsed;
            // Each successful connection starts with an empty log.
            _logOutputHandler.ClearLog();
        }

        #endregion

        #region Command presets

        private void ButtonSetCommand_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Each preset button's Tag holds a command. Tags are stripped for display, and
                // GetCommand puts the brackets back when the command is sent.
                TextBoxCommand.Text = HyperFlashCommandUtil.RemoveTags(button.Tag.ToString());
            }
        }

        private void ButtonSetPrintCommand_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // A print command is the tag-stripped DIR_ prefix followed directly by the
                // button's Tag.
                TextBoxCommand.Text = $"{HyperFlashCommandUtil.RemoveTags("<DIR_/>")}{button.Tag}";
            }
        }

        #endregion
    }
}
