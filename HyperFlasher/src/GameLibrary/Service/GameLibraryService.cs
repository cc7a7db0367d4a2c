/*
 * Links game files to library records and attaches label and icon images to games. GetOrCreateGame
 * hashes a game file and looks the digest up as a game Id. If that fails it matches on the Serial
 * excerpt, and only then creates and saves a new game. Adding a label or icon saves the image
 * under its digest, upserts its record, adds the record's Id to the game, and makes it the default
 * if none is set. All state lives in the library files, which every call rereads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HyperFlasher.Common.Extension;
using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Repository;

namespace HyperFlasher.GameLibrary.Service
{
    class GameLibraryService
    {
        private readonly GameRepository _gameRepository;
        private readonly LabelRepository _labelRepository;
        private readonly IconRepository _iconRepository;

        public GameLibraryService()
        {
            _gameRepository = new GameRepository();
            _labelRepository = new LabelRepository();
            _iconRepository = new IconRepository();
        }

        /// <summary>
        /// Returns null when no file exists at gamePath; otherwise the whole file is read into
        /// memory for hashing.
        /// </summary>
        public Game GetOrCreateGame(string gamePath)
        {
            if (File.Exists(gamePath))
            {
                var gameBytes = File.ReadAllBytes(gamePath);
                var gameId = gameBytes.GetIdentifier();

                var ingameEntry = GetGameById(gameId);

                // Each step passes a found game through unchanged. So the serial lookup runs only
                // after the Id lookup misses, and creation happens only after both miss.
                ingameEntry = GetGameBySerialIfNeeded(gameBytes, ingameEntry);
                ingameEntry = CreateGameIfNeeded(gameBytes, gamePath, ingameEntry);

                return ingameEntry;
            }

            return null;
        }

        public Game GetGameById(string id)
        {
            return _gameRepository.GetGame(id);
        }

        public IList<Game> GetAllGames()
        {
            return _gameRepository.GetAllGames();
        }

        public Game AddOrUpdateGame(Game game)
        {
            return _gameRepository.AddOrUpdateGame(game);
        }

        private Game GetGameBySerialIfNeeded(byte[] gameBytes, Game game)
        {
            if (game == null)
            {
                var gameSerial = gameBytes.GetSerial();
                return _gameRepository.GetAllGames()
                    .FirstOrDefault(x => x.Serial == gameSerial);
            }

            return game;
        }

        private Game CreateGameIfNeeded(byte[] gameBytes, string gamePath, Game game)
        {
            if (game == null)
            {
                return CreateGame(gameBytes, gamePath);
            }

            return game;
        }

        private Game CreateGame(byte[] gameBytes, string gamePath)
        {
            // The name comes from the file name, so "roms\Puzzle.gb" becomes "Puzzle".
            var game = new Game()
            {
                Id = gameBytes.GetIdentifier(),
                Serial = gameBytes.GetSerial(),
                Name = Path.GetFileNameWithoutExtension(gamePath),
                RecommendedPadMethod = "3"
            };

            // Outside admin mode this returns the new game without saving it, so a later call for
            // the same file creates it again.
            return _gameRepository.AddOrUpdateGame(game);
        }

        public List<byte[]> GetLabels(List<string> ids)
        {
            var allLabels = _labelRepository.GetAllLabels();

            // Ids with no record are skipped, and the rest keep the order of ids. For ids [a, x,
            // b] with x unknown, the result is a then b.
            var labels = ids
                .Select(x => allLabels.FirstOrDefault(y => y.Id == x))
                .Where(x => x != null)
                .ToList();

            // An entry is null when a record's binary file is missing.
            return labels
                .Select(x => _labelRepository.GetLabelBytes(x.FileName))
                .ToList();
        }

        public void AddLabel(string gameId, byte[] labelBytes)
        {
            // The binary is saved first so its name can go into the record, and the record then
            // supplies the Id attached to the game.
            var labelFileName = _labelRepository.AddLabelBinaries(labelBytes);
            var label = AddLabelEntry(labelBytes, labelFileName);
            AddLabelToGame(gameId, label);
        }

        private void AddLabelToGame(string gameId, Label label)
        {
            // gameId must name a stored game, since the result is dereferenced directly.
            var game = GetGameById(gameId);
            // A label that is already attached leaves the game untouched and unsaved, and the
            // first label attached becomes the default.
            if (!game.GetLabelIds().Contains(label.Id))
            {
                game.AddLabelId(label.Id);

                if (game.DefaultLabelId == null)
                {
                    game.DefaultLabelId = label.Id;
                }

                _gameRepository.AddOrUpdateGame(game);
            }
        }

        private Label AddLabelEntry(byte[] labelBytes, string labelFileName)
        {
            var label = new Label()
            {
                Id = labelBytes.GetIdentifier(),
                FileName = labelFileName,
            };

            return _labelRepository.AddOrUpdateLabel(label);
        }

        public byte[] GetLabelBytes(string labelId)
        {
            var allLabels = _labelRepository.GetAllLabels();

            var label = allLabels
                .FirstOrDefault(x => x.Id == labelId);

            // Null when the id has no record or its file is missing.
            if (label != null)
            {
                return _labelRepository.GetLabelBytes(label.FileName);
            }

            return null;
        }

        public List<byte[]> GetIcons(List<string> ids)
        {
            var allIcons = _iconRepository.GetAllIcons();

            var icons = ids
                .Select(x => allIcons.FirstOrDefault(y => y.Id == x))
                .Where(x => x != null)
                .ToList();

            // Works the same way as GetLabels: unknown ids are skipped, and missing files give
            // null entries.
            return icons
                .Select(x => _iconRepository.GetIconBytes(x.FileName))
                .ToList();
        }

        public void AddIcon(string gameId, byte[] iconBytes)
        {
            var iconFileName = _iconRepository.AddIconBinaries(iconBytes);
            var icon = AddIconEntry(iconBytes, iconFileName);
            AddIconToGame(gameId, icon);
        }

        private void AddIconToGame(string gameId, Icon icon)
        {
            var game = GetGameById(gameId);
            // Icons use the game's single IconIds list whatever the build type, unlike labels.
            if (!game.IconIds.Contains(icon.Id))
            {
                game.IconIds.Add(icon.Id);

                if (game.DefaultIconId == null)
                {
                    game.DefaultIconId = icon.Id;
                }

                _gameRepository.AddOrUpdateGame(game);
            }
        }

        private Icon AddIconEntry(byte[] iconBytes, string iconFileName)
        {
            var icon = new Icon()
            {
                Id = iconBytes.GetIdentifier(),
                FileName = iconFileName
            };

            return _iconRepository.AddOrUpdateIcon(icon);
        }

        public byte[] GetIconBytes(string iconId)
        {
            var allIcons = _iconRepository.GetAllIcons();

            var icon = allIcons
                .FirstOrDefault(x => x.Id == iconId);

            if (icon != null)
            {
                return _iconRepository.GetIconBytes(icon.FileName);
            }

            return null;
        }
    }
}
