/*
 * Tests the game library, the stored configuration and the firmware info reader against the
 * working directory that SdCardFixture fills with the shipped defaults. Games are created from ROM
 * files and matched first by a content identifier and then by a serial read near the file's end.
 * Labels and icons are kept as files named by their identifier and linked to a game. One test
 * repeats game creation in a separate AppDomain whose config turns admin mode off, and expects
 * nothing to be written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HyperFlasher.Common.Extension;
using HyperFlasher.Config.Service;
using HyperFlasher.FirmwareManager.Serializer;
using HyperFlasher.GameLibrary.Service;
using Xunit;

namespace HyperFlasher.Tests
{
    public class GameLibraryTests : SdCardFixture
    {
        /// <summary>
        /// A fresh service per test; the fixture has already moved the working directory to a new
        /// copy of the defaults, so the library starts out empty.
        /// </summary>
        private readonly GameLibraryService _gameLibraryService = new GameLibraryService();

        [Fact]
        public void GetOrCreateGame_FindsByContentHash_ThenBySerial_ElseAddsANewGame()
        {
            var original = Bytes(2048, 1);
            // The name comes from the file name without its extension, the Id from the bytes'
            // identifier, and a new game gets padding method 3.
            var game = _gameLibraryService.GetOrCreateGame(WriteFile(Folder.File("Racer.vb"), original));
            Assert.Equal("Racer", game.Name);
            Assert.Equal(original.GetIdentifier(), game.Id);
            Assert.Equal("3", game.RecommendedPadMethod);

            Assert.Equal(game.Id, _gameLibraryService.GetOrCreateGame(WriteFile(Folder.File("copy.vb"), original)).Id);

            // Another dump of the same game: other bytes, same serial 544 bytes before the end.
            var redump = (byte[])original.Clone();
            // Flipping only the first byte changes the content identifier, so the match that
            // follows can only come from the serial.
            redump[0] ^= 0xFF;
            Assert.Equal(game.Id, _gameLibraryService.GetOrCreateGame(WriteFile(Folder.File("Racer (redump).vb"), redump)).Id);

            var other = _gameLibraryService.GetOrCreateGame(WriteFile(Folder.File("Other.vb"), Bytes(2048, 2)));
            Assert.NotEqual(game.Id, other.Id);
            // The copy and the redump added nothing, so only Racer and Other are stored.
            Assert.Equal(2, _gameLibraryService.GetAllGames().Count);
            Assert.Null(_gameLibraryService.GetOrCreateGame(Folder.File("missing.vb")));
        }

        [Fact]
        public void AddLabelAndIcon_StoreFileEntryAndLink_FirstBecomesDefault_UnknownIdsAreDropped()
        {
            var game = _gameLibraryService.GetOrCreateGame(WriteFile(Folder.File("Racer.vb"), Bytes(2048, 1)));
            var label1 = Bytes(11616, 2);
            var label2 = Bytes(11616, 3);
            var icon = Bytes(32, 4);

            _gameLibraryService.AddLabel(game.Id, label1);
            _gameLibraryService.AddLabel(game.Id, label2);
            // Adding label1 a second time leaves the list unchanged, and the first label added
            // stays the default.
            _gameLibraryService.AddLabel(game.Id, label1);
            _gameLibraryService.AddIcon(game.Id, icon);

            game = _gameLibraryService.GetGameById(game.Id);
            Assert.Equal(new List<string> { label1.GetIdentifier(), label2.GetIdentifier() }, game.LabelIds);
            Assert.Equal(label1.GetIdentifier(), game.DefaultLabelId);
            Assert.Equal(icon.GetIdentifier(), game.DefaultIconId);
            Assert.True(File.Exists(Path.Combine(@"Resources\GameLibrary", "Remote", "labels", label2.GetIdentifier() + ".label")));
            // Lookups keep the order of the requested ids and skip ids that are not in the
            // library.
            Assert.Equal(new List<byte[]> { label2, label1 }, _gameLibraryService.GetLabels(new List<string> { label2.GetIdentifier(), "unknown", label1.GetIdentifier() }));
            Assert.Equal(new List<byte[]> { icon }, _gameLibraryService.GetIcons(new List<string> { "unknown", icon.GetIdentifier() }));
            Assert.Null(_gameLibraryService.GetLabelBytes("unknown"));
        }

        /// <summary>
        /// Admin mode is read from the config file, so the check runs in an AppDomain of its own
        /// whose config turns it off.
        /// </summary>
        [Fact]
        public void OutsideAdminMode_NothingIsWritten()
        {
            var config = Folder.File("non-admin.config");
            // Every "true" in the current config becomes "false", and that is how admin mode gets
            // switched off in the new domain.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"true\"", "\"false\""));
            var domain = AppDomain.CreateDomain("non-admin", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.SetData("rom", WriteFile(Folder.File("Racer.vb"), Bytes(2048, 1)));
                domain.DoCallBack(CreateGameOutsideAdminMode);

                Assert.Equal("Racer", domain.GetData("name"));
                Assert.Equal(0, domain.GetData("count"));
                Assert.False(Directory.Exists(@"Resources\GameLibrary"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so the callback delegate has no target object to carry into the other domain;
        /// data goes in and out only through SetData and GetData.
        /// </summary>
        private static void CreateGameOutsideAdminMode()
        {
            var domain = AppDomain.CurrentDomain;
            var service = new GameLibraryService();
            domain.SetData("name", service.GetOrCreateGame((string)domain.GetData("rom")).Name);
            domain.SetData("count", service.GetAllGames().Count);
        }

        [Fact]
        public void LastUsedComPort_SurvivesARestart()
        {
            Assert.Null(new ConfigurationService().GetLastUsedComPort());

            new ConfigurationService().UpdateLastUsedComPort("COM7");

            // Each call uses a new ConfigurationService, so the port read back must come from what
            // was stored and not from an instance field.
            Assert.Equal("COM7", new ConfigurationService().GetLastUsedComPort());
        }

        [Fact]
        public void FirmwareInfoDeserializer_ReadsTheInfoFile_AndGivesNullForAMissingOne()
        {
            var path = Folder.File("firmwareinfo.xml");
            File.WriteAllText(path, "<FirmwareInfo><Version>2.15</Version><Address>https://firmware.example/fw.zip</Address></FirmwareInfo>");

            var info = new FirmwareInfoDeserializer().Deserialize(path);

            Assert.Equal("2.15", info.Version);
            Assert.Equal("https://firmware.example/fw.zip", info.Address);
            // A missing file gives null rather than an exception.
            Assert.Null(new FirmwareInfoDeserializer().Deserialize(Folder.File("missing.xml")));
        }
    }
}
