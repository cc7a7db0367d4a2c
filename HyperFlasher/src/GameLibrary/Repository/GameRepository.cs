/*
 * Reads and saves Game records in the "games" JSON list through GameLibraryClient.
 */
using System.Collections.Generic;
using System.Linq;
using HyperFlasher.Common.Extension;
using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Client;
using HyperFlasher.GameLibrary.Model;

namespace HyperFlasher.GameLibrary.Repository
{
    class GameRepository
    {
        private readonly GameLibraryClient<Game> _gameLibraryClient;

        private const string GamesPath = "games";

        public GameRepository()
        {
            _gameLibraryClient = new GameLibraryClient<Game>();
        }

        public IList<Game> GetAllGames()
        {
            return _gameLibraryClient.GetList(GamesPath);
        }

        public Game GetGame(string id)
        {
            // Loads the whole list from disk on each call, and returns null when no game has this
            // Id.
            return GetAllGames().FirstOrDefault(x => x.Id == id);
        }

        public Game AddOrUpdateGame(Game game)
        {
            // Saves only in admin mode; otherwise the game is returned unsaved.
            return _gameLibraryClient.AddOrUpdateEntry(GamesPath, game);
        }
    }
}
