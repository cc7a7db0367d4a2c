/*
 * Shows and edits the padding mode stored for one SD card entry through three radio buttons,
 * holding the modes as the strings "1", "2" and "3". RefreshGame reads the stored mode through
 * SdCardService, checks the matching button and marks the game's recommended mode in the button
 * labels. Checking a button writes the chosen mode back with SetPaddingMode.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.Properties;
using HyperFlasher.SdManager.Service;

namespace HyperFlasher.SdManager.Controls
{
    public partial class PaddingModeControl : UserControl
    {
        private readonly SdCardService _sdCardService;
        private DriveInfo _currentDriveInfo;
        private string _name;

        public PaddingModeControl()
        {
            _sdCardService = new SdCardService();
            InitializeComponent();
        }

        public void RefreshGame(DriveInfo currentDriveInfo, string name, Game game)
        {
            // The drive and name are stored before the buttons are updated, so a Checked event
            // raised by SetPaddingModeToUi already targets this entry. When name or game is null,
            // the control is hidden but the previous drive and name are kept.
            if (name != null && game != null)
            {
                _name = name;
                _currentDriveInfo = currentDriveInfo;
                var paddingMode = _sdCardService.GetPaddingMode(currentDriveInfo, name);
                SetPaddingModeToUi(paddingMode);
                SetRecommendedPaddingMode(game?.RecommendedPadMethod);
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Hidden;
            }
        }

        private void SetRecommendedPaddingMode(string recommendedPadMethod)
        {
            // Labels are reset first, so a recommendation suffix from an earlier game neither
            // lingers nor repeats; any value other than "1", "2" or "3" adds no suffix.
            RadioButtonPaddingMode1.Content = Properties.Resources.Text_PaddingMode1;
            RadioButtonPaddingMode2.Content = Properties.Resources.Text_PaddingMode2;
            RadioButtonPaddingMode3.Content = Properties.Resources.Text_PaddingMode3;

            if (recommendedPadMethod == "1")
                RadioButtonPaddingMode1.Content += " (" + Properties.Resources.Text_Recommended + ")";
            else if (recommendedPadMethod == "2")
                RadioButtonPaddingMode2.Content += " (" + Properties.Resources.Text_Recommended + ")";
            else if (recommendedPadMethod == "3")
                RadioButtonPaddingMode3.Content += " (" + Properties.Resources.Text_Recommended + ")";
        }

        private void SetPaddingModeToUi(string paddingMode)
        {
            // An unknown or null stored mode checks nothing and leaves the buttons as they were.
            if (paddingMode == "1")
                RadioButtonPaddingMode1.IsChecked = true;
            if (paddingMode == "2")
                RadioButtonPaddingMode2.IsChecked = true;
            if (paddingMode == "3")
                RadioButtonPaddingMode3.IsChecked = true;
        }

        private void RadioButtonPaddingMode_OnChecked(object sender, RoutedEventArgs e)
        {
            // Checked events raised before the first RefreshGame with a name, including any during
            // InitializeComponent, are ignored because no entry is set yet.
            if (_currentDriveInfo != null && _name != null)
            {
                var paddingMode = GetPaddingModeBySender(sender);
                _sdCardService.SetPaddingMode(_currentDriveInfo, _name, paddingMode);
            }
        }

        private string GetPaddingModeBySender(object sender)
        {
            // Any sender other than the three buttons falls back to "3".
            var paddingMode = "3";
            if (sender == RadioButtonPaddingMode1)
                paddingMode = "1";
            else if (sender == RadioButtonPaddingMode2)
                paddingMode = "2";
            else if (sender == RadioButtonPaddingMode3)
                paddingMode = "3";
            return paddingMode;
        }
    }
}
