/*
 * Lists the candidate icons for one game and lets the user apply one of them to the current SD
 * card entry or add new ones. RefreshIcons stores the drive, entry name and game, then fills
 * ListViewIcons with the game's library icons followed by the card's default icon, and collapses
 * the control when there is no game. On each selection change, a Use button is shown only on the
 * selected item, and only when its bytes differ by identifier from the icon currently stored for
 * the entry. Applying an icon goes to the IChangeIconHandler, while importing or choosing a file
 * goes to the IAddNewIconHandler; both handlers are optional.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using HyperFlasher.Common.Extension;
using System.Windows.Controls;
using DrawingBitmap = System.Drawing.Bitmap;

using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Converter;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;
using HyperFlasher.SdManager.ViewModel;

namespace HyperFlasher.SdManager.Controls
{
    public partial class IconSelectorControl : UserControl
    {
        /// <summary>
        /// Registered with a default of 0, so it reads 0 until it is set from XAML or code.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(int), typeof(IconSelectorControl), new PropertyMetadata(0));

        public int IconWidth
        {
            get => (int)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        private readonly GameLibraryService _gameLibraryService;
        private readonly BinaryIconToBitmapConverter _binaryIconToBitmapConverter;
        private readonly SdCardService _sdCardService;
        private readonly OpenAssetService _openAssetService;

        /// <summary>
        /// Set only by RefreshIcons and read on later selection changes. Until the first refresh
        /// they are null, and the Use button is never shown.
        /// </summary>
        private DriveInfo _driveInfo;
        private Game _currentGame;
        private IChangeIconHandler _changeIconHandler;
        private IAddNewIconHandler _addNewIconHandler;
        private string _name;

        public IconSelectorControl()
        {
            _sdCardService = new SdCardService();
            _gameLibraryService = new GameLibraryService();
            _binaryIconToBitmapConverter = new BinaryIconToBitmapConverter();
            _openAssetService = new OpenAssetService();
            InitializeComponent();
        }

        public void SetChangeIconHandler(IChangeIconHandler changeIconHandler)
        {
            _changeIconHandler = changeIconHandler;
        }

        /// <summary>
        /// The list is cleared first so that repeated refreshes don't stack items. Library icons
        /// are added before the default icon, so when the default icon is present it is the last
        /// item.
        /// </summary>
        public void RefreshIcons(DriveInfo driveInfo, string name, Game game)
        {
            _name = name;
            _currentGame = game;
            _driveInfo = driveInfo;
            ListViewIcons.Items.Clear();
            LoadIconsToListView(game);
            AddDefaultIcon(game, driveInfo);
            SetControlVisibility(game);
        }

        public void SetAddNewIconHandler(IAddNewIconHandler addNewIconHandler)
        {
            _addNewIconHandler = addNewIconHandler;
        }
        
        private void AddDefaultIcon(Game game, DriveInfo driveInfo)
        {
            // Without a game or a drive no default icon is added; a refresh with a game but no
            // drive lists only the library icons.
            if (game == null || driveInfo == null) return;

            var iconBytes = _sdCardService.LoadDefaultIconBytes(driveInfo);
            var selectIconItemViewModel = CreateSelectIconItemViewModel(iconBytes);
            ListViewIcons.Items.Add(selectIconItemViewModel);
        }

        private void LoadIconsToListView(Game game)
        {
            if (game == null) return;

            // GetIcons receives the game's IconIds, and each returned byte array becomes one list
            // item, in the order returned.
            var iconBytes = _gameLibraryService.GetIcons(game.IconIds);
            var selectIconItemViewModelList = iconBytes.Select(CreateSelectIconItemViewModel).ToList();
            selectIconItemViewModelList.ForEach(x => { ListViewIcons.Items.Add(x); });
        }

        private SelectIconItemViewModel CreateSelectIconItemViewModel(byte[] iconBytes)
        {
            // Each item keeps the rendered image for display and also the raw bytes, which are
            // used for identifier comparison and are what gets applied or selected.
            var bitmap = _binaryIconToBitmapConverter.ConvertToBitmap(iconBytes);
            var bitmapImage = ImageUtil.GetBitmapImageFromBitmap(bitmap);
            return new SelectIconItemViewModel
            {
                IconImage = bitmapImage,
                IconBytes = iconBytes,
            };
        }

        private void SetControlVisibility(Game game)
        {
            // Collapsed frees the layout space, unlike the Hidden state used by the preview and
            // padding controls.
            Visibility = game == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ButtonUseIcon_OnClick(object sender, RoutedEventArgs e)
        {
            var iconBytes = GetSelectedIcon();
            // GetSelectedIcon returns null when nothing is selected, and that null is still passed
            // on to the handler.
            _changeIconHandler?.ChangeCurrentIcon(iconBytes);
        }

        private void ListViewIcons_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hiding the button on every item first keeps at most one Use button visible; when the
            // selection is cleared, only the hide step has any effect.
            HideUseIconButtonOnAllItems();
            ShowUseIconButtonOnCurrentItem();
        }

        private void ShowUseIconButtonOnCurrentItem()
        {
            var selectedItem = ListViewIcons.SelectedItem as SelectIconItemViewModel;

            if (selectedItem != null && _currentGame != null && _driveInfo != null)
            {
                // The current icon is re-read from the card on every selection change, so icons
                // applied since the last refresh are taken into account; selecting the icon
                // already on the entry shows no button.
                var iconBytes = _sdCardService.LoadIconBytes(_driveInfo, _name);
                // If the card returns no icon, iconBytes is null and the identifier becomes null
                // instead of throwing.
                var currentIconIdentifier = iconBytes?.GetIdentifier();
                var selectedItemIdentifier = selectedItem.IconBytes.GetIdentifier();

                if (currentIconIdentifier != selectedItemIdentifier)
                {
                    SetUseIconButtonVisibility(ListViewIcons.SelectedItem, Visibility.Visible);
                }
            }
        }

        private void HideUseIconButtonOnAllItems()
        {
            foreach (var item in ListViewIcons.Items)
            {
                SetUseIconButtonVisibility(item, Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Anything that isn't a SelectIconItemViewModel is skipped. Visibility is set on the view
        /// model, not directly on a control.
        /// </summary>
        private static void SetUseIconButtonVisibility(object item, Visibility visibility)
        {
            if (item is SelectIconItemViewModel selectedItem)
            {
                selectedItem.UseButtonVisibility = visibility;
            }
        }

        public byte[] GetSelectedIcon()
        {
            if (ListViewIcons.SelectedItem is SelectIconItemViewModel selectedItem)
            {
                return selectedItem.IconBytes;
            }

            return null;
        }

        public void Unselect()
        {
            ListViewIcons.SelectedItem = null;
        }

        /// <summary>
        /// Unlike the preview control, new icons here go to the add handler, not the change
        /// handler.
        /// </summary>
        private void ButtonImportIcon_OnClick(object sender, EventArgs e)
        {
            var importIconDialog = new ImportIconDialog(ImportDialogMode.Import);
            importIconDialog.ShowDialog();

            if (importIconDialog.IconBytes != null)
                _addNewIconHandler?.AddNewIcon(importIconDialog.IconBytes);
        }

        private void ButtonChooseIcon_OnClick(object sender, EventArgs e)
        {
            var iconBytes = _openAssetService.GetIconFromFileDialog();
            if (iconBytes != null)
                _addNewIconHandler?.AddNewIcon(iconBytes);
        }

        /// <summary>
        /// Matches by identifier rather than by reference, so a fresh copy of the same bytes still
        /// finds its item. The first match wins, and no match leaves the selection as it was. The
        /// Cast holds because only SelectIconItemViewModel items are ever added, and a changed
        /// SelectedItem raises SelectionChanged, which updates the Use buttons.
        /// </summary>
        public void SelectIcon(byte[] iconBytes)
        {
            var identifier = iconBytes.GetIdentifier();
            var item = ListViewIcons.Items.Cast<SelectIconItemViewModel>().FirstOrDefault(x => x.IconBytes.GetIdentifier() == identifier);
            if (item != null) ListViewIcons.SelectedItem = item;
        }
    }
}
