/*
 * Declares callbacks for selecting a game, adding games from files, and removing one.
 */
namespace HyperFlasher.SdManager.Handler
{
    public interface IGameSelectionHandler
    {
        void HandleGameSelected(string name);

        void HandleAddGames(string[] vbFilePaths);

        void HandleRemoveGame();
    }
}
