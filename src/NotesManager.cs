/*
 * Keeps the player's notes: one JSON file holding an object of monster id to note text, read when
 * the store is created and written by Save. Ids are compared ignoring case, as the guide compares
 * them, and notes for ids that monsters.json no longer holds are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;
using Newtonsoft.Json;

namespace EvreVan.REPO.MonsterGuide
{
    internal sealed class NotesManager
    {
        private readonly string _path;
        private readonly ManualLogSource _logger;
        /// <summary>
        /// Holds only non-blank notes, so a stored id always has a note.
        /// </summary>
        private readonly Dictionary<string, string> _notes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing file means no notes; a file that can't be read or parsed is logged as a
        /// warning and also means no notes.
        /// </summary>
        internal NotesManager(string path, ManualLogSource logger)
        {
            _path = path;
            _logger = logger;
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                Dictionary<string, string> stored = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
                foreach (KeyValuePair<string, string> note in stored ?? new Dictionary<string, string>())
                {
                    SetNote(note.Key, note.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[MonsterGuide] Could not read notes from {path}: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the note's text, or an empty string when the id has none.
        /// </summary>
        internal string GetNote(string monsterId)
        {
            return _notes.TryGetValue(monsterId, out string note) ? note : string.Empty;
        }

        /// <summary>
        /// Stores the text in memory only, until Save; blank or whitespace-only text removes the
        /// note.
        /// </summary>
        internal void SetNote(string monsterId, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                _notes.Remove(monsterId);
            }
            else
            {
                _notes[monsterId] = text;
            }
        }

        internal bool HasNote(string monsterId)
        {
            return _notes.ContainsKey(monsterId);
        }

        /// <summary>
        /// The ids that have notes, including ids that the data no longer holds.
        /// </summary>
        internal IEnumerable<string> GetKnownMonsterIds()
        {
            return _notes.Keys;
        }

        /// <summary>
        /// Writes every note to the file, creating its folder. A failure is logged as a warning
        /// and not thrown, so the notes stay in memory for the next save.
        /// </summary>
        internal void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(_notes, Formatting.Indented), new System.Text.UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[MonsterGuide] Could not save notes to {_path}: {ex.Message}");
            }
        }
    }
}
