/*
 * Keeps lists of Id-keyed records as JSON, with related binary files, under
 * Resources\GameLibrary\Remote relative to the current directory. A list lives in <path>.json, and
 * its binaries sit in a <path> folder beside it. Reads work in every build. Every write, including
 * AddOrUpdateEntry, is skipped unless the EnableUnsafeMemoryAccess setting is true. Nothing is
 * cached, so each call reads or rewrites the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HyperFlasher.GameLibrary.Model;
using HyperFlasher.Common.Util;
using Newtonsoft.Json;

namespace HyperFlasher.GameLibrary.Client
{
    class GameLibraryClient<T> where T : IdItem
    {
        private const string LocalPath = "Local";
        private const string RemotePath = "Remote";
        private const string GameLibraryPath = @"Resources\GameLibrary";

        public List<T> GetList(string path)
        {
            var filePath = GetFilePath(path);
            if (File.Exists(filePath))
            {
                var fileContent = File.ReadAllText(filePath);
                return JsonConvert.DeserializeObject<List<T>>(fileContent);
            }

            // A missing list file yields an empty list rather than null.
            return new List<T>();
        }

		string GetFilePath(string path)
        {
            // For path "games" this gives Resources\GameLibrary\Remote\games.json.
            return Path.Combine(GameLibraryPath, RemotePath, path + ".json");
        }

        public byte[] GetBinary(string path, string fileName)
        {
            return GetBinaryData(path, fileName);
        }

        private byte[] GetBinaryData(string path, string fileName)
        {
            var filePath = GetBinaryFilePath(path, fileName);

            if (File.Exists(filePath))
            {
                return File.ReadAllBytes(filePath);
            }

            // Null means the binary file does not exist.
            return null;
        }

        private string GetBinaryFilePath(string path, string filename)
        {
            return Path.Combine(GameLibraryPath, RemotePath, path, filename);
        }

        public void SaveList(List<T> items, string path)
        {
            // IsAdmin rereads appSettings on each save and throws if the key is missing.
            if (BuildTypeUtil.IsAdmin())
            {
                var filePath = GetFilePath(path);

                EnsureDirectoryExists(filePath);

                var jsonString = JsonConvert.SerializeObject(items, Formatting.Indented);
                File.WriteAllText(filePath, jsonString);
            }
        }

        private static void EnsureDirectoryExists(string filePath)
        {
            string path = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void SaveBinary(string name, string path, byte[] dataBytes)
        {
            if (BuildTypeUtil.IsAdmin())
            {
                var filePath = GetBinaryFilePath(path, name);

                EnsureDirectoryExists(filePath);

                File.WriteAllBytes(filePath, dataBytes);
            }
        }

        public T AddOrUpdateEntry(string path, T entry)
        {
            if (BuildTypeUtil.IsAdmin())
            {
                var items = GetList(path);
                // Only the first item with the same Id is removed, and the new entry is appended.
                // So updating B in [A, B, C] gives [A, C, B].
                var ingameEntry = items.FirstOrDefault(x => x.Id == entry.Id);
                if (ingameEntry != null)
                {
                    items.Remove(ingameEntry);
                }

                items.Add(entry);
                SaveList(items, path);

                return items.FirstOrDefault(x => x.Id == entry.Id);
            }

            // Outside admin mode the entry is returned unchanged and nothing is written.
            return entry;
        }
    }
}
