/*
 * Draws the Spawning, Monsters and Notes tabs through the example host and checks the printed
 * labels, buttons, textures and fields.
 */
using System.IO;
using Xunit;

namespace MonsterGuide.Tests
{
    /// <summary>
    /// The guide's three tabs, drawn through the plugin as the example host runs it.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void SpawningTabShowsTheRowsChanceAndPacks()
        {
            using (TestGame game = new TestGame())
            {
                game.Start();
                var output = game.Frames("press F6", "click Spawning");
                Assert.Contains("label: 20+", output);
                // "4" appears twice because the 20+ row has 4 level-2 monsters and 4 level-3
                // monsters.
                Assert.Equal(2, output.FindAll(line => line == "label: 4").Count);
                Assert.Contains("label: 5% per level", output);
                Assert.Contains("label: 3x Gnome", output);
            }

            // Removing the only pack record leaves an empty packs list, which shows the
            // placeholder text.
            using (TestGame game = new TestGame(TestGame.SampleData.Replace("{ \"monsterId\": \"gnome\", \"name\": \"Gnome\", \"count\": 3 }", string.Empty)))
            {
                game.Start();
                Assert.Contains("label: No replacement pack records are bundled.", game.Frames("press F6", "click Spawning"));
            }
        }

        [Fact]
        public void MonstersTabSearchesByNameAndShowsTheClickedMonster()
        {
            using TestGame game = new TestGame();
            game.AddPicture("gnome.png", TestGame.Png);
            game.Start();
            // The search ignores case, so "pREd" matches Apex Predator. Each button shows the
            // name, four spaces, then "L" and the danger level.
            var output = game.Frames("press F6", "type MonsterGuideTextInputMonsterSearch pREd");
            Assert.Contains("button: Apex Predator    L2", output);
            Assert.DoesNotContain("button: Gnome    L1", output);
            Assert.Contains("label: No matching monsters.", game.Frames("type MonsterGuideTextInputMonsterSearch vent"));

            // An empty search lists every monster again.
            output = game.Frames("type MonsterGuideTextInputMonsterSearch ", "click Apex Predator    L2");
            // Apex Predator has no picture and no appearance, so the four lines that start at its
            // name show the fallback texts.
            Assert.Equal(new[] { "label: Apex Predator", "label: No image available", "label: Appearance", "label: Unknown" }, output.GetRange(output.IndexOf("label: Apex Predator"), 4));
            output = game.Frames("click Gnome    L1");
            // A loaded picture is named "MonsterGuide_" plus the id, with its 3 by 2 size.
            Assert.Contains("texture: MonsterGuide_gnome 3x2", output);
            Assert.Equal("label: 100", output[output.IndexOf("label: Health") + 1]);
        }

        [Fact]
        public void NotesTabListsNotesOfMissingMonstersAndSearchesByIdToo()
        {
            using TestGame game = new TestGame();
            // The notes file is written before Start so that the plugin loads it.
            Directory.CreateDirectory(Path.GetDirectoryName(game.NotesPath));
            File.WriteAllText(game.NotesPath, "{ \"ghost\": \"Was here\", \"apex-predator\": \"Fast\" }");
            game.Start();
            // "ghost" has a note but no monster record, so its button shows "(missing data)". Both
            // ids here have notes, and both buttons end in "*".
            var output = game.Frames("press F6", "click Notes / My Notes", "click ghost (missing data)  *");
            Assert.Contains("label: This note belongs to a monster id that is not in the current data file. It is kept here so edits to monsters.json do not delete player notes.", output);
            Assert.Contains("field MonsterGuideTextInputNotes: Was here", output);

            // The notes search also matches ids, so "apex-" finds Apex Predator and leaves out
            // ghost.
            output = game.Frames("type MonsterGuideTextInputNotesSearch apex-");
            Assert.Contains("button: Apex Predator  *", output);
            Assert.DoesNotContain("button: ghost (missing data)  *", output);
        }
    }
}
