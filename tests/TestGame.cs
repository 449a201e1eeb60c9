using System;
using System.Collections.Generic;
using System.IO;
using EvreVan.REPO.MonsterGuide;
using MonsterGuide.Example;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MonsterGuide.Tests
{
    /// <summary>
    /// A game folder of its own, and data and pictures beside the add-on's dll, for one test; the
    /// host started on it is stopped and all of them are removed afterwards.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        internal const string SampleData = """
            {
              "source": { "name": "Test data" },
              "spawning": {
                "level3ReplacementChance": "5% per level",
                "rows": [
                  { "level": "1-2", "level1Monsters": 1, "level2Monsters": 0, "level3Monsters": 1 },
                  { "level": "20+", "level1Monsters": 3, "level2Monsters": 4, "level3Monsters": 4 }
                ],
                "replacementPacks": [ { "monsterId": "gnome", "name": "Gnome", "count": 3 } ]
              },
              "monsters": [
                { "id": "gnome", "name": "Gnome", "dangerLevel": "1", "health": "100" },
                { "id": "apex-predator", "name": "Apex Predator", "dangerLevel": "2" }
              ]
            }
            """;
        /// <summary>
        /// A 3 by 2 PNG and a 5 by 2 JPEG.
        /// </summary>
        internal static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAI0lEQVR4XmNmUPXKn7J855l7H5mnMex5yKYdUDpr/xNOvWAAlSALZJrST4YAAAAASUVORK5CYII=");
        internal static readonly byte[] Jpeg = Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2wCEABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2MBERISGBUYLxoaL2NCOEJjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY//AABEIAAIABQMBIgACEQEDEQH/xAGiAAABBQEBAQEBAQAAAAAAAAAAAQIDBAUGBwgJCgsQAAIBAwMCBAMFBQQEAAABfQECAwAEEQUSITFBBhNRYQcicRQygZGhCCNCscEVUtHwJDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2drh4uPk5ebn6Onq8fLz9PX29/j5+gEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoLEQACAQIEBAMEBwUEBAABAncAAQIDEQQFITEGEkFRB2FxEyIygQgUQpGhscEJIzNS8BVictEKFiQ04SXxFxgZGiYnKCkqNTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqCg4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2dri4+Tl5ufo6ery8/T19vf4+fr/2gAMAwEAAhEDEQA/AKMrFbaMAkAPjj/rnHUG9/7zfnU0/wDx7J/v/wDtOOq9dUdjCr8b9T//2Q==");
        internal static readonly string DllFolder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        internal readonly string Folder = Directory.CreateTempSubdirectory("monsterguide-").FullName;
        internal string NotesPath => Path.Combine(Folder, "BepInEx", "config", "MonsterGuide.notes.json");
        private Host _host;

        /// <summary>
        /// Writes the data file beside the dll; null leaves it missing.
        /// </summary>
        internal TestGame(string data = SampleData)
        {
            if (data != null)
            {
                Directory.CreateDirectory(Path.Combine(DllFolder, "Data"));
                File.WriteAllText(Path.Combine(DllFolder, "Data", "monsters.json"), data);
            }
        }

        internal void AddPicture(string fileName, byte[] bytes)
        {
            Directory.CreateDirectory(Path.Combine(DllFolder, "Images"));
            File.WriteAllBytes(Path.Combine(DllFolder, "Images", fileName), bytes);
        }

        /// <summary>
        /// Starts the plugin as the example host does, stopping the last one first.
        /// </summary>
        internal void Start()
        {
            Stop();
            _host = new Host(Folder);
        }

        /// <summary>
        /// Runs a frame for each line and returns what the last one printed.
        /// </summary>
        internal List<string> Frames(params string[] lines)
        {
            List<string> output = null;
            foreach (string line in lines)
            {
                output = _host.Frame(line);
            }

            return output;
        }

        internal static bool IsOpen(List<string> output)
        {
            return output[0].EndsWith("(open) ---", StringComparison.Ordinal);
        }

        /// <summary>
        /// An empty frame first, so that no key is left held for the next test.
        /// </summary>
        internal void Stop()
        {
            _host?.Frame(string.Empty);
            _host?.Stop();
            _host = null;
        }

        public void Dispose()
        {
            Stop();
            foreach (string folder in new[] { Path.Combine(DllFolder, "Data"), Path.Combine(DllFolder, "Images"), Folder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
