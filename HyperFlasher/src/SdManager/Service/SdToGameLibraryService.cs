/*
 * Copies games found on a drive into the game library. Files ending in ".vb" in the drive's ROM
 * folder are matched by file name without extension against existing game names. For each
 * unmatched file a game is fetched or created, then label, icon and padding data are attached in
 * turn. Each step writes through the library service and re-reads the game by Id, so the next step
 * works on the stored state. Games whose names already exist are skipped entirely, so their
 * labels, icons and padding are never refreshed here.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HyperFlasher.Common.Extension;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;

namespace HyperFlasher.SdManager.Service
{
    class SdToGameLibraryService
    {
        private readonly GameLibraryService _gameLibraryService;

        public SdToGameLibraryService()
        {
            _gameLibraryService = new GameLibraryService();
        }

        public void SyncSdToGameLibrary(DriveInfo driveInfo)
        {
            var allRomPaths = GetAllRomPaths(driveInfo);
            // Read once before the loop, so games created during this sync are not in this list.
            var allGames = _gameLibraryService.GetAllGames();

            foreach (var romPath in allRomPaths)
            {
                // Exact, case-sensitive name comparison: "Mario" and "mario" count as different
                // games.
                if (allGames.All(x => x.Name != Path.GetFileNameWithoutExtension(romPath)))
                {
                    var game = SyncRomToGameLibrary(romPath);
                    game = SyncLabelToGameLibrary(romPath, driveInfo, game);
                    game = SyncIconToGameLibrary(romPath, driveInfo, game);
                    game = SyncPaddingMode(game, driveInfo);
                }
            }
        }

        private Game SyncPaddingMode(Game game, DriveInfo driveInfo)
        {
            var paddingFilePath = Path.Combine(driveInfo.RootDirectory.FullName, "ROM", "Padding.txt");
            if (File.Exists(paddingFilePath))
            {
                // The ".vb" suffix keeps game "Mario" from matching a "Mario2.vb,..." line.
                var paddingLine = File.ReadAllLines(paddingFilePath).FirstOrDefault(x => x.StartsWith(game.Name + ".vb"));
                if (!string.IsNullOrWhiteSpace(paddingLine) && paddingLine.Contains(","))
                {
                    // Takes the second comma field: "Mario.vb,Fast,x" gives "Fast"; later fields
                    // are ignored.
                    var paddingMode = paddingLine.Split(',')[1];
                    game.RecommendedPadMethod = paddingMode;
                    _gameLibraryService.AddOrUpdateGame(game);
                }
            }

            return _gameLibraryService.GetGameById(game.Id);
        }

        private Game SyncLabelToGameLibrary(string romPath, DriveInfo driveInfo, Game game)
        {
            var labelName = Path.GetFileNameWithoutExtension(romPath) + ".label";
            var labelPath = Path.Combine(driveInfo.RootDirectory.FullName, "LABEL", labelName);
            if (File.Exists(labelPath))
            {
                var labelData = File.ReadAllBytes(labelPath);
                // Compares an identifier derived from the bytes with those already attached, so
                // identical label data is not added twice.
                if (game.LabelIds.Contains(labelData.GetIdentifier()) == false)
                {
                    _gameLibraryService.AddLabel(game.Id, labelData);
                }
            }

            return _gameLibraryService.GetGameById(game.Id);
        }

        private Game SyncIconToGameLibrary(string romPath, DriveInfo driveInfo, Game game)
        {
            var iconName = Path.GetFileNameWithoutExtension(romPath) + ".icon";
            var iconPath = Path.Combine(driveInfo.RootDirectory.FullName, "ICON", iconName);
            if (File.Exists(iconPath))
            {
                var iconData = File.ReadAllBytes(iconPath);
                if (game.IconIds.Contains(iconData.GetIdentifier()) == false)
                {
                    _gameLibraryService.AddIcon(game.Id, iconData);
                }
            }

            return _gameLibraryService.GetGameById(game.Id);
        }

        private Game SyncRomToGameLibrary(string romPath)
        {
            return _gameLibraryService.GetOrCreateGame(romPath);
        }

        /// <summary>
        /// Lists only the top level of ROM, as full paths. A missing ROM folder gives an empty
        /// list, so the sync does nothing.
        /// </summary>
        private List<string> GetAllRomPaths(DriveInfo driveInfo)
        {
            var romDirectory = Path.Combine(driveInfo.RootDirectory.FullName, "ROM");
            if (Directory.Exists(romDirectory))
            {
                return Directory.GetFiles(romDirectory).Where(x => x.EndsWith(".vb")).ToList();
            }

            return new List<string>();
        }
    }
}
