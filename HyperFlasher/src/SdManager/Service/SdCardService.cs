/*
 * Manages a fixed layout on the SD card: ICON, LABEL, ROM, RAM_READ and ROM_READ folders under the
 * root, with default files copied from the Resources\Defaults folder. Callers list removable
 * drives, read a card's state and run the initial setup. They then list .vb games and read or
 * write each game's label, icon and padding entry, all keyed by the game's base name. Label and
 * icon reads fall back to the card's default files. Padding modes are "name.vb,mode" lines in
 * ROM\Padding.txt, which is read and rewritten whole on every change. No state is kept between
 * calls, so each method works only from the DriveInfo it is given.
 */
using HyperFlasher.Common.Constants;
using HyperFlasher.SdManager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HyperFlasher.SdManager.Service
{
    public class SdCardService
    {
        #region Get Drive

        public List<DriveInfo> GetRelevantSdDrives()
        {
            // The removable filter runs first, so only removable drives are probed by
            // IsAccessible.
            var drives = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable).Where(IsAccessible);

            return drives.ToList();
        }

        private bool IsAccessible(DriveInfo driveInfo)
        {
            try
            {
                // Reading VolumeLabel throws for a drive with no media or one that is not ready,
                // such as an empty card reader slot. The catch turns that into false, so such
                // drives are left out.
                var volumeLabel = driveInfo.VolumeLabel;
                return volumeLabel != null;
            }
            catch (Exception)
            {
                // drive inaccessible
                return false;
            }
        }

        #endregion

        #region Get State
        public SdCardState GetSdCardState(DriveInfo driveInfo)
        {
            // Checks run in order. A null drive is NotPresent, and a non-FAT32 drive is
            // NotFormatted whatever its folders hold. Only a FAT32 drive is checked against the
            // full folder and file layout.
            var sdCardState = SdCardState.NotPresent;

            if (driveInfo == null)
            {
                sdCardState = SdCardState.NotPresent;
            }
            else if (!IsFat32(driveInfo))
            {
                sdCardState = SdCardState.NotFormatted;
            }
            else if (!IsSdCardSetupComplete(driveInfo))
            {
                sdCardState = SdCardState.NotInitialized;
            }
            else if (IsSdCardSetupComplete(driveInfo))
            {
                sdCardState = SdCardState.Initialized;
            }
            return sdCardState;
        }

        private bool IsFat32(DriveInfo driveInfo)
        {
            // This is an exact, case-sensitive match, so exFAT, NTFS or FAT16 cards all report
            // NotFormatted.
            return driveInfo.DriveFormat == "FAT32";
        }

        public bool IsSdCardSetupComplete(DriveInfo driveInfo)
        {
            if (driveInfo != null)
            {
                var rootDirectory = driveInfo.RootDirectory.FullName;
                // All five folders and all five files must exist, and any one missing makes the
                // card NotInitialized. This list matches what ExecuteInitialSdCardSetup creates,
                // so the two must change together.
                return Directory.Exists(Path.Combine(rootDirectory, "ICON"))
                       && Directory.Exists(Path.Combine(rootDirectory, "LABEL"))
                       && Directory.Exists(Path.Combine(rootDirectory, "ROM"))
                       && Directory.Exists(Path.Combine(rootDirectory, "RAM_READ"))
                       && Directory.Exists(Path.Combine(rootDirectory, "ROM_READ"))
                       && File.Exists(Path.Combine(rootDirectory, "ICON", "default.icon"))
                       && File.Exists(Path.Combine(rootDirectory, "LABEL", DefaultFiles.DefaultLabelFileName))
                       && File.Exists(Path.Combine(rootDirectory, "LABEL", DefaultFiles.DefaultProgrammingFileName))
                       && File.Exists(Path.Combine(rootDirectory, "LABEL", "SpecialThanks.label"))
                       && File.Exists(Path.Combine(rootDirectory, "ROM", "Padding.txt"));
            }
            return false;
        }

        #endregion

        #region Setup
        public void ExecuteInitialSdCardSetup(DriveInfo driveInfo)
        {
            // A null drive or a root that cannot be found makes setup return without doing
            // anything.
            if (driveInfo == null || !Directory.Exists(driveInfo.RootDirectory.FullName))
            {
                return;
            }

            var rootDirectory = driveInfo.RootDirectory.FullName;

            var iconDirectory = Path.Combine(rootDirectory, "ICON");
            var labelDirectory = Path.Combine(rootDirectory, "LABEL");
            var romDirectory = Path.Combine(rootDirectory, "ROM");
            var ramDirectory = Path.Combine(rootDirectory, "RAM_READ");
            var romReadDirectory = Path.Combine(rootDirectory, "ROM_READ");

            // CreateDirectory does nothing for folders that already exist, so running setup again
            // on a set-up card is harmless.
            Directory.CreateDirectory(iconDirectory);
            Directory.CreateDirectory(labelDirectory);
            Directory.CreateDirectory(romDirectory);
            Directory.CreateDirectory(ramDirectory);
            Directory.CreateDirectory(romReadDirectory);

            // Existing files on the card are never overwritten; only missing ones are filled in
            // from the defaults.
            EnsureDefaultFileExists("default.icon", iconDirectory);
            EnsureDefaultFileExists(DefaultFiles.DefaultLabelFileName, labelDirectory);
            EnsureDefaultFileExists(DefaultFiles.DefaultProgrammingFileName, labelDirectory);
            EnsureDefaultFileExists("SpecialThanks.label", labelDirectory);
            EnsureDefaultFileExists("Padding.txt", romDirectory);
        }

        private void EnsureDefaultFileExists(string fileName, string targetDirectory)
        {
            // This relative path resolves against the process's current directory. If the default
            // file is not found, nothing is copied and IsSdCardSetupComplete keeps returning
            // false.
            var defaultFilePath = Path.Combine("Resources", "Defaults", fileName);

            var targetPath = Path.Combine(targetDirectory, fileName);

            if (!File.Exists(targetPath) && File.Exists(defaultFilePath))
            {
                File.Copy(defaultFilePath, targetPath, true);
            }
        }

        #endregion

        #region Get List of games
        public List<string> GetAllGames(DriveInfo driveInfo)
        {
            var fileList = new List<string>();

            if (driveInfo != null)
            {
                var romDirectory = Path.Combine(driveInfo.RootDirectory.FullName, "ROM");
                if (Directory.Exists(romDirectory))
                {
                    // Full paths are returned, sorted with the default string comparer. The ".vb"
                    // match is case-sensitive, so a file named "GAME.VB" is not listed.
                    fileList = Directory.GetFiles(romDirectory).Where(x => x.EndsWith(".vb")).OrderBy(x => x).ToList();
                }
            }
            return fileList;
        }
        #endregion

        #region Load Label Data
        public byte[] LoadLabelBytes(DriveInfo driveInfo, string name)
        {
            // Falls back to the card's default label when the game has none. The result is null
            // for a null drive, or when the default label is missing too.
            var bytes = LoadLabelBytesFromSd(driveInfo, name);
            if (bytes == null)
            {
                bytes = LoadDefaultLabelBytes(driveInfo);
            }
            return bytes;
        }

        public byte[] LoadDefaultLabelBytes(DriveInfo driveInfo)
        {
            return LoadLabelBytesFromSd(driveInfo, DefaultFiles.DefaultLabelFileName);
        }

        private byte[] LoadLabelBytesFromSd(DriveInfo driveInfo, string name)
        {
            byte[] bytes = null;
            if (driveInfo != null)
            {
                var path = GetLabelPath(driveInfo, name);
                if (File.Exists(path))
                {
                    bytes = File.ReadAllBytes(path);
                }
            }
            return bytes;
        }
        #endregion

        #region Load Icon Data

        public byte[] LoadIconBytes(DriveInfo driveInfo, string name)
        {
            // Uses the same fallback as labels: the game's icon, else default.icon, else null.
            var bytes = LoadIconBytesFromSd(driveInfo, name);
            if (bytes == null)
            {
                bytes = LoadDefaultIconBytes(driveInfo);
            }
            return bytes;
        }

        public byte[] LoadDefaultIconBytes(DriveInfo driveInfo)
        {
            return LoadIconBytesFromSd(driveInfo, "default.icon");
        }

        private byte[] LoadIconBytesFromSd(DriveInfo driveInfo, string name)
        {
            byte[] bytes = null;
            if (driveInfo != null)
            {
                var path = GetIconPath(driveInfo, name);
                if (File.Exists(path))
                {
                    bytes = File.ReadAllBytes(path);
                }
            }
            return bytes;
        }
        #endregion

        #region Paths
        private string GetLabelPath(DriveInfo driveInfo, string name)
        {
            // The extension is appended only if it is not already there, so a name may be passed
            // with or without it.
            var fileName = AppendExtension(name, FileExtensions.BuildLabelExtension);
            return Path.Combine(driveInfo.RootDirectory.FullName, "LABEL", fileName);
        }

        private string GetIconPath(DriveInfo driveInfo, string name)
        {
            var fileName = AppendExtension(name, ".icon");
            return Path.Combine(driveInfo.RootDirectory.FullName, "ICON", fileName);
        }

        private string AppendExtension(string name, string extension)
        {
            // For example, "Tetris" becomes "Tetris.icon" while "Tetris.icon" is left as is. The
            // match is case-sensitive, so "Tetris.ICON" becomes "Tetris.ICON.icon".
            if (!name.EndsWith(extension))
            {
                return name + extension;
            }
            return name;
        }
        #endregion

        #region Update Label
        public void UpdateLabel(DriveInfo driveInfo, string name, byte[] labelBytes)
        {
            // Any null argument makes this a no-op; otherwise an existing label file of that name
            // is overwritten.
            if (driveInfo != null && labelBytes != null && name != null)
            {
                var path = GetLabelPath(driveInfo, name);
                File.WriteAllBytes(path, labelBytes);
            }
        }
        #endregion

        #region Add and set game
        public string AddGame(DriveInfo driveInfo, string vbGamePath)
        {
            if (driveInfo != null && vbGamePath != null && File.Exists(vbGamePath))
            {
                // Determine available name for the new vb file
                var targetPath = GetAvailableRomPath(driveInfo, vbGamePath);

                // Copy game to sd card
                File.Copy(vbGamePath, targetPath, true);
                // The full path of the copy on the card is returned; null means nothing was
                // copied.
                return targetPath;
            }
            return null;
        }

        private string GetAvailableRomPath(DriveInfo driveInfo, string vbGamePath)
        {
            var postfix = 0;

            var name = Path.GetFileNameWithoutExtension(vbGamePath);

            // Names longer than 27 characters are cut to their first 25. A 30-character name keeps
            // 25, while names of 26 or 27 characters are kept whole.
            name = name.Length > 27 ? name.Substring(0, 25) : name;
            var targetPath = GetGamePath(driveInfo, name);

            // A numeric suffix is added after the truncated name until the path is free. If
            // "Tetris.vb" exists, "Tetris1.vb" is tried, then "Tetris2.vb", and so on.
            while (File.Exists(targetPath))
            {
                postfix++;
                targetPath = GetGamePath(driveInfo, name + postfix.ToString());
            }

            return targetPath;
        }

        public string GetPaddingMode(DriveInfo driveInfo, string name)
        {
            // "3" is returned when the game has no line, the line has no value after the comma, or
            // the value is not 1, 2 or 3. A missing Padding.txt makes ReadAllLines throw.
            var paddingMode = "3";
            var paddingFilePath = Path.Combine(driveInfo.Name, "ROM", "Padding.txt");

            var lines = File.ReadAllLines(paddingFilePath).ToList();

            // Matching on "name.vb," keeps "Tetris" from matching a "Tetris2.vb,1" line, and the
            // first matching line wins. For example, "Tetris.vb, 2" yields "2" after Trim, while
            // "Tetris.vb,5" leaves the default "3".
            var paddingConfig = lines.FirstOrDefault(x => x.StartsWith(name + ".vb,"));
            if (paddingConfig != null && paddingConfig.Contains(","))
            {
                var parts = paddingConfig.Split(',');
                var paddingModeCandidate = parts[1].Trim();
                if (paddingModeCandidate == "1" || paddingModeCandidate == "2" || paddingModeCandidate == "3")
                {
                    paddingMode = paddingModeCandidate;
                }
            }

            return paddingMode;
        }

        public void SetPaddingMode(DriveInfo driveInfo, string name, string paddingMode)
        {
            // Any old entry is removed first so the game ends up with one line. The new line is
            // then added and the whole file is rewritten in sorted order.
            RemovePaddingMode(driveInfo, name);
            var paddingFilePath = GetPaddingFilePath(driveInfo);

            var paddingConfig = File.ReadAllLines(paddingFilePath).ToList();
            paddingConfig.Add(name + ".vb," + paddingMode);
            paddingConfig.Sort();

            UpdatePaddingFile(driveInfo, paddingConfig);
        }

        public void RemovePaddingMode(DriveInfo driveInfo, string name)
        {
            var paddingFilePath = GetPaddingFilePath(driveInfo);

            var paddingConfig = File.ReadAllLines(paddingFilePath).ToList();
            // RemoveAll drops every line for the game, including duplicates.
            paddingConfig.RemoveAll(x => x.StartsWith(name + ".vb,"));

            UpdatePaddingFile(driveInfo, paddingConfig);
        }

        private static void UpdatePaddingFile(DriveInfo driveInfo, List<string> paddingConfig)
        {
            var paddingFilePath = GetPaddingFilePath(driveInfo);
            // WriteAllLines replaces the whole file with the given lines.
            File.WriteAllLines(paddingFilePath, paddingConfig);
        }

        private static string GetPaddingFilePath(DriveInfo driveInfo)
        {
            return Path.Combine(driveInfo.Name, "ROM", "Padding.txt");
        }

        private string GetGamePath(DriveInfo driveInfo, string name)
        {
            var fileName = AppendExtension(name, ".vb");
            return Path.Combine(driveInfo.RootDirectory.FullName, "ROM", fileName);
        }
        #endregion

        #region Edit icon

        public void UpdateIcon(DriveInfo driveInfo, string name, byte[] iconBytes)
        {
            if (driveInfo != null && iconBytes != null && name != null)
            {
                var path = GetIconPath(driveInfo, name);
                File.WriteAllBytes(path, iconBytes);
            }
        }

        #endregion

        #region Delete game
        public void RemoveGame(DriveInfo driveInfo, string name)
        {
            // The rom, label and icon paths all come from the same base name. Missing files are
            // skipped, so a game without its own label or icon can still be removed, and its
            // padding line is removed last.
            var gamePath = GetGamePath(driveInfo, name);
            var labelPath = GetLabelPath(driveInfo, name);
            var iconPath = GetIconPath(driveInfo, name);

            DeleteFile(gamePath);
            DeleteFile(labelPath);
            DeleteFile(iconPath);

            RemovePaddingMode(driveInfo, name);
        }

        public void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        #endregion
    }
}
