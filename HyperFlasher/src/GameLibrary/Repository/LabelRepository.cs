/*
 * Manages label records and image files. Labels for black-white-red builds go in a separate
 * "labels_bwr" list and folder, and other builds use "labels".
 */
using System.Collections.Generic;
using HyperFlasher.Common.Extension;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Util;
using HyperFlasher.GameLibrary.Client;
using HyperFlasher.GameLibrary.Model;

namespace HyperFlasher.GameLibrary.Repository
{
    class LabelRepository
    {
        private readonly GameLibraryClient<Label> _gameLibraryClient;
        
        private const string GreyLabelsPath = "labels";
        private const string BwrLabelsPath = "labels_bwr";

        /// <summary>
        /// Evaluated on every access, so the build mode is reread from appSettings each time.
        /// </summary>
        private static string LabelsPath
        {
            get
            {
                if (BuildTypeUtil.GetCurrentBuildType() != BuildType.BlackWhiteRed)
                {
                    return GreyLabelsPath;
                }

                return BwrLabelsPath;
            }
        }

        public LabelRepository()
        {
            _gameLibraryClient = new GameLibraryClient<Label>();

        }

        public IList<Label> GetAllLabels()
        {
            return _gameLibraryClient.GetList(LabelsPath);
        }

        public byte[] GetLabelBytes(string fileName)
        {
            return _gameLibraryClient.GetBinary(LabelsPath, fileName);
        }

        public string AddLabelBinaries(byte[] labelBytes)
        {
            var id = labelBytes.GetIdentifier();

            // As with icons, the name is the content digest plus an extension, so identical label
            // images share one file.
            var name = id + FileExtensions.BuildLabelExtension;
            _gameLibraryClient.SaveBinary(name, LabelsPath,
                labelBytes);

            // Label.FileName stores the returned name, and GetLabelBytes later receives it.
            return name;
        }

        public Label AddOrUpdateLabel(Label label)
        {
            // Saved only in admin mode.
            return _gameLibraryClient.AddOrUpdateEntry(LabelsPath, label);
        }
    }
}
