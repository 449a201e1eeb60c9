/*
 * Saves notes with NotesManager and reloads them from a fresh instance. Lookups ignore case, a
 * blank note removes the entry, and a malformed file gives no notes.
 */
using System.IO;
using BepInEx.Logging;
using EvreVan.REPO.MonsterGuide;
using Xunit;

namespace MonsterGuide.Tests
{
    public class NotesManagerTests
    {
        private static readonly ManualLogSource Logger = new ManualLogSource("test");

        [Fact]
        public void NotesAreReadBackIgnoringCaseAndABlankNoteIsRemoved()
        {
            // The config folder doesn't exist yet, so the reload below only works if Save creates
            // it.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "config", "MonsterGuide.notes.json");
            NotesManager notes = new NotesManager(path, Logger);
            notes.SetNote("gnome", "Small but many");
            // The id "ghost" isn't in any monster data, but its note is still kept and listed.
            notes.SetNote("ghost", "Not in the data");
            notes.SetNote("robe", "Gone soon");
            notes.Save();

            NotesManager reloaded = new NotesManager(path, Logger);
            Assert.Equal("Small but many", reloaded.GetNote("GNOME"));
            Assert.Contains("ghost", reloaded.GetKnownMonsterIds());
            // A whitespace-only note under a differently cased id removes the stored "robe" note.
            reloaded.SetNote("Robe", "  ");
            Assert.False(reloaded.HasNote("robe"));
            reloaded.Save();
            Assert.Equal(string.Empty, new NotesManager(path, Logger).GetNote("robe"));
        }

        [Fact]
        public void MalformedFileGivesNoNotes()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "MonsterGuide.notes.json");
            // The JSON is truncated, so loading it should give an empty set of notes rather than
            // an error.
            File.WriteAllText(path, "{ \"gnome\": ");

            Assert.Empty(new NotesManager(path, Logger).GetKnownMonsterIds());
        }
    }
}
