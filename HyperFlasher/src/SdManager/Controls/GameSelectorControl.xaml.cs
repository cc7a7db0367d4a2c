/*
 * Lists the game files found on an SD card drive in a list view, where each item shows the file
 * name without extension and keeps the full path in its Tag. LoadGames rebuilds the list and then
 * selects either the named game or the first one. Each selection change is passed by display name
 * to the handler set through SetGameSelectionHandler. GetCurrentGame turns the selected path into
 * a library Game only while that file still exists. The add and remove buttons also report to that
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HyperFlasher.Common.Constants;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Handler;
using HyperFlasher.SdManager.Service;
using Microsoft.Win32;

namespace HyperFlasher.SdManager.Controls;

public partial class GameSelectorControl : UserControl
{
    private readonly SdCardService _sdCardService;
    private readonly GameLibraryService _gameLibraryService;
    /// <summary>
    /// Null until SetGameSelectionHandler is called. Selection changes tolerate null, but the add
    /// and remove button handlers call it without a null check.
    /// </summary>
    private IGameSelectionHandler _gameSelectionHandler;

    public GameSelectorControl()
    {
        _sdCardService = new SdCardService();
        _gameLibraryService = new GameLibraryService();
        InitializeComponent();
    }

    public void SetGameSelectionHandler(IGameSelectionHandler gameSelectionHandler)
    {
        _gameSelectionHandler = gameSelectionHandler;
    }

    public void LoadGames(DriveInfo driveInfo, string gameToSelect = null)
    {
        var gamePaths = _sdCardService.GetAllGames(driveInfo);
        SetGamesToListView(gamePaths);
        // Runs after the list is rebuilt so the lookup sees the new items. A name that matches no
        // item leaves nothing selected.
        SetSelectedGame(gameToSelect);
    }

    private void SetSelectedGame(string gameToSelect)
    {
        if (gameToSelect == null)
        {
            SelectFirstGame();
        }
        else
        {
            SelectGame(gameToSelect);
        }
    }

    private void SelectGame(string gameToSelect)
    {
        foreach (ListViewItem listViewGame in ListViewGames.Items)
        {
            // Matches on the display name rather than the path, so "Wario" selects the item for
            // "Wario.vb". If two files in different folders share a name, the first one in list
            // order wins.
            if (listViewGame.Content.ToString() == gameToSelect)
            {
                ListViewGames.SelectedItem = listViewGame;
                return;
            }
        }
    }

    private void SelectFirstGame()
    {
        if (ListViewGames.Items.Count > 0)
        {
            ListViewGames.SelectedItem = ListViewGames.Items[0];
        }
    }

    private void SetGamesToListView(List<string> gamePaths)
    {
        ListViewGames.Items.Clear();
        foreach (var gamePath in gamePaths)
        {
            var item = new ListViewItem
            {
                Content = Path.GetFileNameWithoutExtension(gamePath),
                Tag = gamePath
            };
            ListViewGames.Items.Add(item);
        }
    }

    private void ListViewGames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedGame = GetCurrentGameName();
        _gameSelectionHandler?.HandleGameSelected(selectedGame);
    }

    public string GetCurrentGameName()
    {
        // Returns null when nothing is selected.
        return (ListViewGames.SelectedItem as ListViewItem)?.Content.ToString();
    }

    public Game GetCurrentGame()
    {
        var selectedFullGamePath = (ListViewGames.SelectedItem as ListViewItem)?.Tag.ToString();
        // A file that has left the card since the list was loaded yields null instead of a library
        // lookup.
        if (selectedFullGamePath != null && File.Exists(selectedFullGamePath))
        {
            return _gameLibraryService.GetOrCreateGame(selectedFullGamePath);
        }

        return null;
    }

    private void ButtonAddGame_Clicked(object sender, EventArgs e)
    {
        var gameFilePaths = GetVbGameFromFileDialog();
        // A cancelled dialog returns null and an empty selection is skipped, so the handler only
        // ever receives at least one path.
        if (gameFilePaths != null && gameFilePaths.Any())
        {
            _gameSelectionHandler.HandleAddGames(gameFilePaths);
        }
    }

    private static string[] GetVbGameFromFileDialog()
    {
        var fileDialog = new OpenFileDialog
        {
            Multiselect = true,
            Filter = "Virtual Boy Rom (*.vb)|*.vb"
        };

        // ShowDialog returns a nullable bool that is true only when the user confirms. FileName is
        // the first of the selected FileNames.
        if (fileDialog.ShowDialog() == true && File.Exists(fileDialog.FileName))
        {
            return fileDialog.FileNames;
        }

        return null;
    }

    private void ButtonRemoveGame_Clicked(object sender, EventArgs e)
    {
        _gameSelectionHandler.HandleRemoveGame();
    }
}
