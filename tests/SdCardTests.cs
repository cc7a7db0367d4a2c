/*
 * Runs the card service on a bind-mounted folder that SdCardFixture presents as a drive, together
 * with the game library in the fixture's working directory. Initial setup gives the card LABEL and
 * ICON folders with default files, and ROM/Padding.txt keeps one name.vb,mode line per game.
 * AddGameAsTheScreenDoes repeats the per-file steps of adding a game, so the tests cover how
 * names, library labels, icons and padding reach the card; the last test goes the other way, from
 * card to library.
 */
using System.IO;
using System.Linq;
using HyperFlasher.Common.Constants;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.GameLibrary.Service;
using HyperFlasher.SdManager.Model;
using HyperFlasher.SdManager.Service;
using Xunit;

namespace HyperFlasher.Tests
{
    public class SdCardTests : SdCardFixture
    {
        private readonly SdCardService _sdCardService = new SdCardService();
        private readonly GameLibraryService _gameLibraryService = new GameLibraryService();

        private string CardFile(params string[] parts) => Path.Combine(CardRoot, Path.Combine(parts));

        /// <summary>
        /// The steps of SdCardManagerControl.HandleAddGames for one file.
        /// </summary>
        private string AddGameAsTheScreenDoes(string filePath)
        {
            // AddGame returns the card path of the copied file, or null when the source is
            // missing; that path then drives the library lookup.
            var gameName = _sdCardService.AddGame(Card, filePath);
            var game = _gameLibraryService.GetOrCreateGame(gameName);
            var name = Path.GetFileNameWithoutExtension(gameName);
            if (game?.DefaultLabelId != null)
                _sdCardService.UpdateLabel(Card, name, _gameLibraryService.GetLabelBytes(game.DefaultLabelId));
            if (game?.DefaultIconId != null)
                _sdCardService.UpdateIcon(Card, name, _gameLibraryService.GetIconBytes(game.DefaultIconId));
            // Padding falls back to 3 when the copy failed or the library has no game for it.
            _sdCardService.SetPaddingMode(Card, name, File.Exists(gameName) && game != null ? game.RecommendedPadMethod : "3");
            return name;
        }

        [Fact]
        public void InitialSetup_CopiesTheShippedDefaults_AndGamesAreTheRomFolderVbFiles()
        {
            Assert.Equal(CardRoot, Card.RootDirectory.FullName);
            Assert.False(_sdCardService.IsSdCardSetupComplete(Card));
            // A null drive reads as no card present.
            Assert.Equal(SdCardState.NotPresent, _sdCardService.GetSdCardState(null));

            _sdCardService.ExecuteInitialSdCardSetup(Card);

            Assert.True(_sdCardService.IsSdCardSetupComplete(Card));
            // Setup copies a default label of label size and a default icon of icon size.
            Assert.Equal(11616, File.ReadAllBytes(CardFile("LABEL", DefaultFiles.DefaultProgrammingFileName)).Length);
            Assert.Equal(32, File.ReadAllBytes(CardFile("ICON", "default.icon")).Length);
            Assert.True(Directory.Exists(CardFile("RAM_READ")) && Directory.Exists(CardFile("ROM_READ")));
            // The card's own file system is not FAT32, so the screen would offer formatting.
            Assert.Equal(SdCardState.NotFormatted, _sdCardService.GetSdCardState(Card));

            WriteFile(CardFile("ROM", "b.vb"), new byte[1]);
            WriteFile(CardFile("ROM", "a.vb"), new byte[1]);
            WriteFile(CardFile("ROM", "notes.txt"), new byte[1]);
            // Only .vb files under ROM are listed, sorted by name.
            Assert.Equal(new[] { CardFile("ROM", "a.vb"), CardFile("ROM", "b.vb") }, _sdCardService.GetAllGames(Card));
        }

        [Fact]
        public void AddingGames_CutsLongNames_NumbersTakenOnes_AndCarriesTheLibraryLabelIconAndPadding()
        {
            _sdCardService.ExecuteInitialSdCardSetup(Card);
            var rom = WriteFile(Folder.File("in", "A Very Long Game Title Of 30.vb"), Bytes(2048, 1));
            var label = Bytes(11616, 2);
            var icon = Bytes(32, 3);
            var game = _gameLibraryService.GetOrCreateGame(rom);
            _gameLibraryService.AddLabel(game.Id, label);
            _gameLibraryService.AddIcon(game.Id, icon);
            game = _gameLibraryService.GetGameById(game.Id);
            game.RecommendedPadMethod = "1";
            _gameLibraryService.AddOrUpdateGame(game);

            // The same ROM is added three times; each add goes through the library, which finds
            // the same game by its content.
            var names = Enumerable.Range(0, 3).Select(x => AddGameAsTheScreenDoes(rom)).ToList();

            // The long name is shortened, and names already on the card get 1, then 2 appended.
            Assert.Equal(new[] { "A Very Long Game Title Of", "A Very Long Game Title Of1", "A Very Long Game Title Of2" }, names);
            Assert.Equal(label, File.ReadAllBytes(CardFile("LABEL", names[1] + ".label")));
            Assert.Equal(icon, _sdCardService.LoadIconBytes(Card, names[2]));
            // The padding set in the library, 1, reaches the card in place of the default 3.
            Assert.Equal("1", _sdCardService.GetPaddingMode(Card, names[0]));
            Assert.Null(_sdCardService.AddGame(Card, Folder.File("in", "missing.vb")));

            _sdCardService.RemoveGame(Card, names[1]);

            Assert.False(File.Exists(CardFile("ROM", names[1] + ".vb")));
            Assert.False(File.Exists(CardFile("LABEL", names[1] + ".label")));
            Assert.False(File.Exists(CardFile("ICON", names[1] + ".icon")));
            // Removing a game deletes its ROM, label and icon files and its padding line, keeping
            // the other lines in order.
            Assert.Equal(new[] { names[0] + ".vb,1", names[2] + ".vb,1" }, File.ReadAllLines(CardFile("ROM", "Padding.txt")));
        }

        [Fact]
        public void GameWithoutLibraryAssets_GetsDefaultPaddingAndKeepsTheCardDefaults()
        {
            _sdCardService.ExecuteInitialSdCardSetup(Card);

            var name = AddGameAsTheScreenDoes(WriteFile(Folder.File("in", "Plain.vb"), Bytes(1024, 4)));

            Assert.Equal("3", _sdCardService.GetPaddingMode(Card, name));
            // Without a library label no game label is written, so reading it falls back to the
            // card's default label.
            Assert.False(File.Exists(CardFile("LABEL", "Plain.label")));
            Assert.Equal(File.ReadAllBytes(CardFile("LABEL", DefaultFiles.DefaultLabelFileName)), _sdCardService.LoadLabelBytes(Card, name));
        }

        [Fact]
        public void PaddingFile_SetReadReplaceRemove_AndUnknownModesReadAsThree()
        {
            _sdCardService.ExecuteInitialSdCardSetup(Card);

            _sdCardService.SetPaddingMode(Card, "Game", "2");
            // Game1 shares the prefix Game, so the lookups and replacements must match whole
            // names.
            _sdCardService.SetPaddingMode(Card, "Game1", "2");
            Assert.Equal("2", _sdCardService.GetPaddingMode(Card, "Game"));

            _sdCardService.SetPaddingMode(Card, "Game", "1");
            // Replacing a mode rewrites the line in place rather than adding another one.
            Assert.Equal(new[] { "Game.vb,1", "Game1.vb,2" }, File.ReadAllLines(CardFile("ROM", "Padding.txt")));

            _sdCardService.RemovePaddingMode(Card, "Game");
            Assert.Equal("3", _sdCardService.GetPaddingMode(Card, "Game"));
            Assert.Equal("2", _sdCardService.GetPaddingMode(Card, "Game1"));

            File.AppendAllText(CardFile("ROM", "Padding.txt"), "Odd.vb,7\n");
            // An unknown mode such as 7 reads back as the default 3.
            Assert.Equal("3", _sdCardService.GetPaddingMode(Card, "Odd"));
        }

        [Fact]
        public void LabelsAndIcons_ReadTheGamesOwnFileElseTheDefault()
        {
            _sdCardService.ExecuteInitialSdCardSetup(Card);
            var defaultLabel = File.ReadAllBytes(CardFile("LABEL", DefaultFiles.DefaultLabelFileName));
            Assert.Equal(defaultLabel, _sdCardService.LoadLabelBytes(Card, "Game"));
            // With no icon file the result is 32 zero bytes.
            Assert.Equal(new byte[32], _sdCardService.LoadIconBytes(Card, "Game"));

            var label = Bytes(11616, 5);
            var icon = Bytes(320, 6);
            _sdCardService.UpdateLabel(Card, "Game", label);
            _sdCardService.UpdateIcon(Card, "Game", icon);
            // A null label leaves the stored one in place.
            _sdCardService.UpdateLabel(Card, "Game", null);

            Assert.Equal(label, _sdCardService.LoadLabelBytes(Card, "Game"));
            // The icon lookup also accepts the name with its .icon extension.
            Assert.Equal(icon, _sdCardService.LoadIconBytes(Card, "Game.icon"));
            Assert.Equal(defaultLabel, _sdCardService.LoadDefaultLabelBytes(Card));
        }

        [Fact]
        public void SyncSdToGameLibrary_BringsTheCardsRomLabelIconAndPaddingIntoTheLibrary()
        {
            _sdCardService.ExecuteInitialSdCardSetup(Card);
            var label = WriteFile(CardFile("LABEL", "Quest.label"), Bytes(11616, 7));
            var icon = WriteFile(CardFile("ICON", "Quest.icon"), Bytes(32, 8));
            WriteFile(CardFile("ROM", "Quest.vb"), Bytes(4096, 9));
            _sdCardService.SetPaddingMode(Card, "Quest", "2");

            // The sync finds the ROM, creates its library game and imports the card's label, icon
            // and padding mode as its defaults.
            new SdToGameLibraryService().SyncSdToGameLibrary(Card);

            var game = _gameLibraryService.GetAllGames().Single();
            Assert.Equal("Quest", game.Name);
            Assert.Equal("2", game.RecommendedPadMethod);
            Assert.Equal(File.ReadAllBytes(label), _gameLibraryService.GetLabelBytes(game.DefaultLabelId));
            Assert.Equal(File.ReadAllBytes(icon), _gameLibraryService.GetIconBytes(game.DefaultIconId));
        }
    }
}
