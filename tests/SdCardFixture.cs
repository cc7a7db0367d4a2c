using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The program's services work on the process's working directory and on a mounted card, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HyperFlasher.Tests
{
    /// <summary>
    /// SD card stand-in: under Mono a DriveInfo is the mount point of its path, so a temporary
    /// folder is bind-mounted onto another (mount --bind, as root) and becomes a drive of its own,
    /// with Name and RootDirectory = that folder. It is unmounted on Dispose. The working directory
    /// moves to a fresh folder holding the shipped Resources/Defaults, where the program keeps its
    /// config and game library.
    /// </summary>
    public class SdCardFixture : IDisposable
    {
        private readonly string _previousDirectory = Environment.CurrentDirectory;
        protected readonly TempFolder Folder = new TempFolder();
        protected readonly string CardRoot;
        protected readonly DriveInfo Card;

        protected SdCardFixture()
        {
            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Defaults"), Folder.File("work", "Resources", "Defaults"));
            Environment.CurrentDirectory = Folder.File("work");

            Directory.CreateDirectory(Folder.File("card-data"));
            CardRoot = Folder.File("card");
            Directory.CreateDirectory(CardRoot);
            Run("mount", $"--bind \"{Folder.File("card-data")}\" \"{CardRoot}\"");
            Card = new DriveInfo(CardRoot);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousDirectory;
            Run("umount", $"\"{CardRoot}\"");
            Folder.Dispose();
        }

        protected string WriteFile(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        protected static byte[] Bytes(int length, int seed)
        {
            var bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }

        private static void Run(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
