/*
 * Lists the label images available for the current game and lets the user pick one. The list holds
 * the labels stored in the game library under the game's label ids, followed by the SD card's
 * default label. RefreshLabels stores the drive, name and game that later selection handling
 * needs, rebuilds the list and collapses the control when there is no game. On each selection
 * change, a "use" button appears only on the selected item, and only when that label differs by
 * identifier from the label currently on the card. Labels chosen from a file or imported go to the
 * add handler, while the use button goes to the change handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Extension;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Converter;
using HyperFlasher.SdManager.Dialog;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;
using HyperFlasher.SdManager.ViewModel;
using Microsoft.Win32;

namespace HyperFlasher.SdManager.Controls;
public partial class LabelSelectorControl : UserControl
{
    private readonly BinaryLabelToBitmapConverter _binaryLabelToBitmapConverter;
    private readonly GameLibraryService _gameLibraryService;
    private readonly SdCardService _sdCardService;
    private readonly OpenAssetService _openAssetService;
    private IChangeLabelHandler _changeLabelHandler;
    private IAddNewLabelHandler _addNewLabelHandler;

    /// <summary>
    /// Set by RefreshLabels and read on every selection change to find the label currently on the
    /// card.
    /// </summary>
    private DriveInfo _driveInfo;
    private Game _currentGame;
    private string _name;

    /// <summary>
    /// Settable from XAML; its default is 0.
    /// </summary>
    public static readonly DependencyProperty LabelWidthProperty =
        DependencyProperty.Register("LabelWidth", typeof(int), typeof(LabelSelectorControl), new PropertyMetadata(default(int)));

    public int LabelWidth
    {
        get => (int)GetValue(LabelWidthProperty);
        set => SetValue(LabelWidthProperty, value);
    }

    public LabelSelectorControl()
    {
        _gameLibraryService = new GameLibraryService();
        _sdCardService = new SdCardService();
        _binaryLabelToBitmapConverter = new BinaryLabelToBitmapConverter();
        _openAssetService = new OpenAssetService();
        InitializeComponent();
    }

    public void SetChangeLabelHandler(IChangeLabelHandler changeLabelHandler)
    {
        _changeLabelHandler = changeLabelHandler;
    }

    public void SetAddNewLabelHandler(IAddNewLabelHandler addNewLabelHandler)
    {
        _addNewLabelHandler = addNewLabelHandler;
    }

    public void RefreshLabels(DriveInfo driveInfo, string name, Game game)
    {
        _name = name;
        _currentGame = game;
        _driveInfo = driveInfo;

        // Library labels are added first and the default label last, so the default always ends
        // the list.
        ListViewLabels.Items.Clear();
        LoadLabelsToListView(game);
        AddDefaultLabel(game, driveInfo);
        SetControlVisibility(game);
    }

    private void AddDefaultLabel(Game game, DriveInfo driveInfo)
    {
        // With a null game or drive no default is added, so the list stays empty and
        // SetControlVisibility collapses the control.
        if (game != null && driveInfo != null)
        {
            var defaultLabel = _sdCardService.LoadDefaultLabelBytes(driveInfo);
            var selectLabelViewModel = CreateSelectLabelItemViewModel(defaultLabel);
            ListViewLabels.Items.Add(selectLabelViewModel);
        }
    }

    private void LoadLabelsToListView(Game game)
    {
        if (game != null)
        {
            var labels = _gameLibraryService.GetLabels(game.GetLabelIds());
            // Each label's image is rendered up front when its view model is created.
            var viewModels = labels.Select(CreateSelectLabelItemViewModel).ToList();
            viewModels.ForEach(x => ListViewLabels.Items.Add(x));  
        }
    }

    private void SetControlVisibility(Game game)
    {
        Visibility = game != null ? Visibility.Visible : Visibility.Collapsed;
    }

    private SelectLabelItemViewModel CreateSelectLabelItemViewModel(byte[] labelBytes)
    {
        var labelImage = _binaryLabelToBitmapConverter.ConvertToBitmapImage(labelBytes);
        return new SelectLabelItemViewModel
        {
            LabelImage = labelImage,
            LabelBytes = labelBytes
        };
    }

    private void ListViewLabels_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Hiding the button on all items before showing it on one means that at most one item
        // shows it at a time.
        HideUseLabelButtonOnAllItems();
        ShowUseLabelButtonOnCurrentItem();
    }

    private void ShowUseLabelButtonOnCurrentItem()
    {
        if (ListViewLabels.SelectedItem is SelectLabelItemViewModel selectLabelVm && _currentGame != null && _driveInfo != null)
        {
            // Reads the card's label again on every selection. If the card has no label for this
            // name, currentLabel is null and so is its identifier, so any selected item counts as
            // different and shows the button.
            var currentLabel = _sdCardService.LoadLabelBytes(_driveInfo, _name);
            var currentLabelIdentifier = currentLabel?.GetIdentifier();
            var currentItemIdentifier = selectLabelVm.LabelBytes.GetIdentifier();

            // Labels are compared by identifier rather than byte by byte.
            if (currentLabelIdentifier != currentItemIdentifier)
            {
                SetUseLabelButtonVisibility(ListViewLabels.SelectedItem, Visibility.Visible);
            }
        }
    }

    private void HideUseLabelButtonOnAllItems()
    {
        foreach (var item in ListViewLabels.Items)
        {
            SetUseLabelButtonVisibility(item, Visibility.Collapsed);
        }
    }

    private static void SetUseLabelButtonVisibility(object item, Visibility visibility)
    {
        if (item is SelectLabelItemViewModel selectLabelVm)
        {
            selectLabelVm.UseButtonVisibility = visibility;
        }
    }

    public void Unselect()
    {
        // Clearing the selection raises SelectionChanged, which hides every use button.
        ListViewLabels.SelectedItem = null;
    }

    public byte[] GetSelectedLabel()
    {
        if (ListViewLabels.SelectedItem is SelectLabelItemViewModel selectLabelVm)
        {
            return selectLabelVm.LabelBytes;
        }

        return null;
    }

    private void ButtonUseLabel_OnClick(object sender, RoutedEventArgs e)
    {
        var label = GetSelectedLabel();
        // Passes the selected item's bytes, or null when nothing is selected.
        _changeLabelHandler?.ChangeCurrentLabel(label);
    }

    public void SelectLabel(byte[] labelBytes)
    {
        var identifier = labelBytes.GetIdentifier();
        // The cast holds because every item this class adds is a SelectLabelItemViewModel. When no
        // identifier matches, the current selection is left unchanged.
        var labelViewModel = ListViewLabels.Items.Cast<SelectLabelItemViewModel>()
            .FirstOrDefault(x => x.LabelBytes.GetIdentifier() == identifier);

        if (labelViewModel != null)
        {
            ListViewLabels.SelectedItem = labelViewModel;
        }
    }

    private void ButtonChooseLabel_OnClick(object sender, EventArgs e)
    {
        var label = _openAssetService.GetLabelFromFileDialog();
        if (label != null)
        {
            // Unlike LabelPreviewControl, new labels here go to the add handler rather than
            // replacing the current label.
            _addNewLabelHandler?.AddNewLabel(label);
        }
    }

    private void ButtonImportLabel_OnClick(object sender, EventArgs e)
    {
        var importLabelDialog = new ImportLabelDialog(ImportDialogMode.Import);
        importLabelDialog.ShowDialog();

        if (importLabelDialog.LabelBytes != null)
        {
            _addNewLabelHandler?.AddNewLabel(importLabelDialog.LabelBytes);
        }
    }
}
