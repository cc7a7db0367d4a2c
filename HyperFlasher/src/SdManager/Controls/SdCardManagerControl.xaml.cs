/*
 * Runs the SD card manager view: it finds the drives the card service reports, keeps the chosen
 * one in _currentDriveInfo, and shows only the panels that fit that card's state, such as absent,
 * unformatted, not set up or set up. The control is the handler for its child controls' game,
 * label and icon events and for the FAT32 formatter, so their calls come back here and go on to
 * SdCardService and GameLibraryService. Adding games writes each file to the card and applies the
 * library's default label, icon and padding mode. Formatting locks the drive choice until the
 * formatter reports done or canceled; the drive info is then read again, and after a finished
 * format the card is set up.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HyperFlasher.Common.Handler;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;
using UserControl = System.Windows.Controls.UserControl;

namespace HyperFlasher.SdManager.Controls
{
    /// <summary>
    /// Interaction logic for SdCardManagerControl.xaml
    /// </summary>
    public partial class SdCardManagerControl : UserControl, IGameSelectionHandler, IChangeLabelHandler,
        IChangeIconHandler, IAddNewIconHandler, IAddNewLabelHandler, IFormatSdCardHandler
    {
        private readonly SdCardService _sdCardService;
        private readonly GameLibraryService _gameLibraryService;
        private readonly Fat32FormatService _fat32FormatService;
        /// <summary>
        /// The drive that every card operation targets; it may be null and is passed to the
        /// services as it is.
        /// </summary>
        private          DriveInfo?        _currentDriveInfo;


        public SdCardManagerControl()
        {
            _sdCardService       = new SdCardService();
            // The formatter is given this control as its IFormatSdCardHandler, so it can call
            // HandleFormattingDone or HandleFormattingCanceled when it ends.
            _fat32FormatService  = new Fat32FormatService(this);
            _gameLibraryService  = new GameLibraryService();

            InitializeComponent();
            // The handlers must be set after InitializeComponent, because the named child controls
            // exist only from then on.
            SetHandlers();

            HandleSdCardState();
        }

        private void SetHandlers()
        {
            GameSelectorControl.SetGameSelectionHandler(this);

            LabelSelectorControl.SetAddNewLabelHandler(this);
            LabelSelectorControl.SetChangeLabelHandler(this);
            LabelPreviewControl.SetChangeLabelHandler(this);

            IconSelectorControl.SetAddNewIconHandler(this);
            IconSelectorControl.SetChangeIconHandler(this);
            IconPreviewUserControl.SetChangeIconHandler(this);
        }

        public void SetLogHandler(ILogOutputHandler logOutputHandler)
        {
            _fat32FormatService.SetLogOutputHandler(logOutputHandler);
        }

        public void HandleSdCardState()
        {
            RefreshSdCardSelectionControl();
            RefreshSdManagerVisibility();
        }

        private void RefreshSdCardSelectionControl()
        {
            List<DriveInfo> removableDrives = _sdCardService.GetRelevantSdDrives();
            // With one drive, the combo box is hidden and the drive is chosen directly. With
            // several, the list is filled and the first item is selected, which raises
            // SelectionChanged and makes that item current. With none, neither branch runs, so
            // _currentDriveInfo keeps its earlier value and only the visibility refresh reacts.
            if (removableDrives.Count == 1)
            {
                ComboBoxSdCards.Visibility = Visibility.Hidden;
                HandleDriveSelection(removableDrives[0]);
            }
            else if (removableDrives.Count > 1)
            {
                RefreshSdCardComboBox(removableDrives);
            }
        }

        private void RefreshSdCardComboBox(List<DriveInfo> removableDrives)
        {
            ComboBoxSdCards.Visibility = Visibility.Visible;
            ComboBoxSdCards.Items.Clear();
            FillSdCardComboBox(removableDrives);
            SetSdCardComboBoxDefaultSelectedItem();
        }

        private void FillSdCardComboBox(List<DriveInfo> removableDrives)
        {
            foreach (DriveInfo di in removableDrives)
            {
                var comboBoxItem = new ComboBoxItem { Content = GetSdCardName(di), Tag = di };
                ComboBoxSdCards.Items.Add(comboBoxItem);
            }
        }

        private void SetSdCardComboBoxDefaultSelectedItem()
        {
            if (ComboBoxSdCards.Items.Count > 0)
            {
                ComboBoxSdCards.SelectedItem = ComboBoxSdCards.Items[0];
            }
            else
            {
                ComboBoxSdCards.SelectedItem = null;
            }
        }

        private string GetSdCardName(DriveInfo? driveInfo)
        {
            if (driveInfo != null)
            {
                // Gives the drive name with the volume label in brackets, for example "E:\
                // (GAMES)".
                return $"{driveInfo.Name} ({driveInfo.VolumeLabel})";
            }

            return string.Empty;
        }


        private void RefreshSdManagerVisibility()
        {
            // Each panel shows for exactly one state, except the drive selection panel, which
            // shows for every state other than NotPresent.
            SdCardState sdCardState = _sdCardService.GetSdCardState(_currentDriveInfo);
            StackPanelNoSdWarning.Visibility     = sdCardState == SdCardState.NotPresent ? Visibility.Visible : Visibility.Collapsed;
            StackPanelFormatSdCard.Visibility    = sdCardState == SdCardState.NotFormatted ? Visibility.Visible : Visibility.Collapsed;
            ButtonSetupSdCard.Visibility         = sdCardState == SdCardState.NotInitialized ? Visibility.Visible : Visibility.Collapsed;
            GameSelectorControl.Visibility       = sdCardState == SdCardState.Initialized ? Visibility.Visible : Visibility.Collapsed;
            StackPanelGameInfo.Visibility        = sdCardState == SdCardState.Initialized ? Visibility.Visible : Visibility.Collapsed;
            StackPanelSdCardSelection.Visibility = sdCardState != SdCardState.NotPresent ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ComboBoxSdCards_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each item's Tag holds its DriveInfo; RefreshDriveInfo may replace it, even with
            // null, so a null selection or Tag leads to no current drive.
            DriveInfo? driveInfo = (ComboBoxSdCards.SelectedItem as ComboBoxItem)?.Tag as DriveInfo;
            HandleDriveSelection(driveInfo);
            RefreshSdManagerVisibility();
        }

        private void HandleDriveSelection(DriveInfo? driveInfo)
        {
            _currentDriveInfo = driveInfo;
            SetSdCardInfo();
            // Games are loaded only for a set-up card; in other states the game selector is hidden
            // by RefreshSdManagerVisibility.
            if (_sdCardService.GetSdCardState(_currentDriveInfo) == SdCardState.Initialized)
            {
                GameSelectorControl.LoadGames(driveInfo);
            }
        }

        private void SetSdCardInfo()
        {
            if (_currentDriveInfo != null)
            {
                TextBlockSdInfo.Text = $"Name: {_currentDriveInfo.VolumeLabel}\n" +
                                       $"Root Directory: {_currentDriveInfo.RootDirectory.FullName}\n" +
                                       $"File System: {_currentDriveInfo.DriveFormat}\n" +
                                       $"Size: {GetReadableSize(_currentDriveInfo.TotalSize)}";
            }
            else
            {
                TextBlockSdInfo.Text = "";
            }
        }

        private void ButtonSetupSdCard_OnClick(object sender, RoutedEventArgs e)
        {
            ExecuteInitialSdCardSetup();
        }

        private void ExecuteInitialSdCardSetup()
        {
            _sdCardService.ExecuteInitialSdCardSetup(_currentDriveInfo);
            // Runs the full scan again, so the panels switch to the card's new state after setup.
            HandleSdCardState();
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the unit reaches TB, for example
        /// 31,914,983,424 bytes gives 29.72 GB; the "0.##" format drops trailing zeros, so 1024
        /// bytes shows as "1 KB".
        /// </summary>
        private string GetReadableSize(long lengthInBytes)
        {
            double length            = lengthInBytes;
            string[] unitArray       = { "B", "KB", "MB", "GB", "TB" };
            int      unitArrayIndex  = 0;

            while (length >= 1024 && unitArrayIndex < unitArray.Length - 1)
            {
                unitArrayIndex++;
                length /= 1024.0;
            }

            return $"{length:0.##} {unitArray[unitArrayIndex]}";
        }

        public void HandleAddGames(string[] filePaths)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            string? lastAddedGame = null;
            foreach (string filePath in filePaths)
            {
                // AddGame returns null for a file it did not add; such files get no label, icon or
                // padding mode.
                string? gameName = _sdCardService.AddGame(_currentDriveInfo, filePath);
                if (gameName != null)
                {
                    Game game = _gameLibraryService.GetOrCreateGame(gameName);
                    UpdateLabel(gameName, game);
                    UpdateIcon(gameName, game);
                    UpdatePaddingMode(gameName, game);

                    // The last file added successfully becomes the selection after the single
                    // reload below; if none was added, null is passed.
                    lastAddedGame = Path.GetFileNameWithoutExtension(gameName);
                }
            }

            GameSelectorControl.LoadGames(_currentDriveInfo, lastAddedGame);
            Mouse.OverrideCursor = null;
        }

        public void HandleRemoveGame()
        {
            string? gameName = GameSelectorControl.GetCurrentGameName();
            if (gameName != null)
            {
                _sdCardService.RemoveGame(_currentDriveInfo, gameName);
                GameSelectorControl.LoadGames(_currentDriveInfo);
            }
        }

        private void UpdatePaddingMode(string filePath, Game? game)
        {
            string gameName              = Path.GetFileNameWithoutExtension(filePath);
            // The mode comes from the library game only when the given path exists as a file and a
            // game was found; otherwise "3" is used.
            string recommendedPaddingMode = GetRecommendedPaddingMode(filePath, game);
            _sdCardService.SetPaddingMode(_currentDriveInfo, gameName, recommendedPaddingMode);
        }

        private void UpdateLabel(string filePath, Game? game)
        {
            string gameName = Path.GetFileNameWithoutExtension(filePath);
            // A label is written to the card only when the library game has a default label id;
            // otherwise the card is left as AddGame wrote it.
            if (game?.DefaultLabelId != null)
            {
                byte[] labelBytes = _gameLibraryService.GetLabelBytes(game.DefaultLabelId);
                _sdCardService.UpdateLabel(_currentDriveInfo, gameName, labelBytes);
            }
        }

        private void UpdateIcon(string filePath, Game? game)
        {
            string gameName = Path.GetFileNameWithoutExtension(filePath);
            if (game?.DefaultIconId != null)
            {
                byte[] iconBytes = _gameLibraryService.GetIconBytes(game.DefaultIconId);
                _sdCardService.UpdateIcon(_currentDriveInfo, gameName, iconBytes);
            }
        }

        private string GetRecommendedPaddingMode(string filePath, Game? game)
        {
            if (File.Exists(filePath) && game != null)
            {
                return game.RecommendedPadMethod;
            }

            return "3";
        }

        /// <summary>
        /// The previews show what is stored on the card, while the selectors and the padding mode
        /// control are filled from the library game, which may be null.
        /// </summary>
        public void HandleGameSelected(string name)
        {
            LabelPreviewControl.ShowLabelFromSdCard(_currentDriveInfo, name);
            IconPreviewUserControl.ShowIconFromSdCard(_currentDriveInfo, name);

            Game? game = GameSelectorControl.GetCurrentGame();
            LabelSelectorControl.RefreshLabels(_currentDriveInfo, name, game);
            IconSelectorControl.RefreshIcons(_currentDriveInfo, name, game);
            PaddingModeControl.RefreshGame(_currentDriveInfo, name, game);
        }
        
        public void ChangeCurrentLabel(byte[] labelBytes)
        {
            string? gameName = GameSelectorControl.GetCurrentGameName();
            // After writing to the card, the preview is read back from the card, so it shows what
            // was saved, and the selector's choice is cleared.
            _sdCardService.UpdateLabel(_currentDriveInfo, gameName, labelBytes);
            ResetToLabelFromSd();
        }

        private void ResetToLabelFromSd()
        {
            string? gameName = GameSelectorControl.GetCurrentGameName();
            LabelPreviewControl.ShowLabelFromSdCard(_currentDriveInfo, gameName);
            LabelSelectorControl.Unselect();
        }

        /// <summary>
        /// Does nothing without a current library game; otherwise the game is fetched again after
        /// the label is added, so the refreshed list holds the new label before it is selected.
        /// </summary>
        public void AddNewLabel(byte[] labelBytes)
        {
            Game? game = GameSelectorControl.GetCurrentGame();
            if (game != null)
            {
                _gameLibraryService.AddLabel(game.Id, labelBytes);
                game = _gameLibraryService.GetGameById(game.Id);
                LabelSelectorControl.RefreshLabels(_currentDriveInfo, game.Name, game);
                LabelSelectorControl.SelectLabel(labelBytes);
            }
        }

        public void ChangeCurrentIcon(byte[] iconBytes)
        {
            string? gameName = GameSelectorControl.GetCurrentGameName();
            _sdCardService.UpdateIcon(_currentDriveInfo, gameName, iconBytes);
            ResetToIconFromSd();
        }

        private void ResetToIconFromSd()
        {
            string? gameName = GameSelectorControl.GetCurrentGameName();
            IconPreviewUserControl.ShowIconFromSdCard(_currentDriveInfo, gameName);
            IconSelectorControl.Unselect();
        }

        private void ButtonSearchForSd_OnClick(object sender, RoutedEventArgs e)
        {
            HandleSdCardState();
        }

        private void ButtonFormatSdCard_OnClick(object sender, RoutedEventArgs e)
        {
            // Stays disabled until the formatter calls HandleFormattingDone or
            // HandleFormattingCanceled, and so does the drive choice, so the card being formatted
            // stays the current one.
            ButtonFormatSdCard.IsEnabled = false;
            ComboBoxSdCards.IsEnabled = false;
            FormatSpinner.IsEnabled = true;
            _fat32FormatService.FormatDrive(_currentDriveInfo);
        }

        /// <summary>
        /// The drive info is read again first, because formatting changes its label and file
        /// system, and then the card is set up, which also rescans drives and panels.
        /// </summary>
        public void HandleFormattingDone()
        {
            RefreshDriveInfo();
            ButtonFormatSdCard.IsEnabled = true;
            ComboBoxSdCards.IsEnabled = true;
            FormatSpinner.IsEnabled = false;
            ExecuteInitialSdCardSetup();
        }

        public void HandleFormattingCanceled()
        {
            RefreshDriveInfo();
            ButtonFormatSdCard.IsEnabled = true;
            ComboBoxSdCards.IsEnabled = true;
            FormatSpinner.IsEnabled = false;
        }

        private void RefreshDriveInfo()
        {
            // The drive is matched by name, for example "E:\"; if no such drive is found after
            // formatting, the current drive becomes null.
            DriveInfo? refreshedDriveInfo = _sdCardService.GetRelevantSdDrives().FirstOrDefault(x => x.Name == _currentDriveInfo.Name);

            // When drive was changed in the meantime, then set the new drive info.
            if (ComboBoxSdCards.SelectedItem is ComboBoxItem item)
            {
                item.Tag = refreshedDriveInfo;
            }

            _currentDriveInfo = refreshedDriveInfo;
            SetSdCardInfo();
        }

        /// <summary>
        /// Works like AddNewLabel: with no current game nothing happens; otherwise the refetched
        /// game supplies the icon list that now holds the new icon.
        /// </summary>
        public void AddNewIcon(byte[] iconBytes)
        {
            Game? game = GameSelectorControl.GetCurrentGame();
            if (game != null)
            {
                _gameLibraryService.AddIcon(game.Id, iconBytes);
                game = _gameLibraryService.GetGameById(game.Id);
                IconSelectorControl.RefreshIcons(_currentDriveInfo, game.Name, game);
                IconSelectorControl.SelectIcon(iconBytes);
            }
        }
    }
}
