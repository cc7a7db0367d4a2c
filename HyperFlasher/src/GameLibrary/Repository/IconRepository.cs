/*
 * Manages icon records in the "icons" JSON list and keeps their image files in the icons folder
 * beside it.
 */
using System.Collections.Generic;
using HyperFlasher.Common.Extension;
using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Client;
using HyperFlasher.GameLibrary.Model;

namespace HyperFlasher.GameLibrary.Repository
{
    class IconRepository
    {
        private readonly GameLibraryClient<Icon> _gameLibraryClient;

        private const string IconsPath = "icons";

        public IconRepository()
        {
            _gameLibraryClient = new GameLibraryClient<Icon>();
        }

        public IList<Icon> GetAllIcons()
        {
            return _gameLibraryClient.GetList(IconsPath);
        }

        public byte[] GetIconBytes(string fileName)
        {
            return _gameLibraryClient.GetBinary(IconsPath, fileName);
        }

        public string AddIconBinaries(byte[] iconBytes)
        {
            // The file name is the content digest plus ".icon". Identical images therefore map to
            // one file, and saving one again overwrites it.
            var id = iconBytes.GetIdentifier();

            var name = id + ".icon";
            _gameLibraryClient.SaveBinary(name, IconsPath, iconBytes);

            // Icon.FileName stores the returned name, and GetIconBytes takes it.
            return name;
        }

        public Icon AddOrUpdateIcon(Icon icon)
        {
            return _gameLibraryClient.AddOrUpdateEntry(IconsPath, icon);
        }
    }
}
