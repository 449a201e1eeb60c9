/*
 * Runs the plugin through the example host, one frame per line, and reads the printed output of
 * the last frame. Covers opening and closing, rebinding the toggle key, notes being saved after a
 * pause and blocking another add-on's hotkey while the guide is open.
 */
using System.IO;
using Xunit;

namespace MonsterGuide.Tests
{
    /// <summary>
    /// The plugin as the loader starts it and a player uses it, through the example host.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void StartsClosedAndTheToggleKeyOpensItOnTheLoadedData()
        {
            using TestGame game = new TestGame();
            game.Start();
            Assert.False(TestGame.IsOpen(game.Frames("")));

            var output = game.Frames("press F6");
            Assert.True(TestGame.IsOpen(output));
            Assert.Contains("label: Toggle F6 | Esc closes", output);
            // The counts come from SampleData: 2 monsters and 2 rows, with 0 images because no
            // picture was added.
            Assert.Contains("label: Loaded 2 monsters | 2 spawn rows | 0 images", output);
        }

        [Fact]
        public void ToggleKeyEscAndCloseButtonCloseUnlessATextFieldHasFocus()
        {
            using TestGame game = new TestGame();
            game.Start();
            // The empty frame releases F6, so the second press is a new key-down rather than a
            // held key.
            Assert.False(TestGame.IsOpen(game.Frames("press F6", "", "press F6")));
            Assert.False(TestGame.IsOpen(game.Frames("press F6", "press Escape")));
            Assert.False(TestGame.IsOpen(game.Frames("press F6", "click Close")));

            // The 0.2 s wait lets the text-field scan see the change before F6 is pressed, so F6
            // is ignored while the field has focus.
            Assert.False(TestGame.IsOpen(game.Frames("field on", "wait 0.2", "press F6")));
            Assert.True(TestGame.IsOpen(game.Frames("field off", "wait 0.2", "press F6")));
            // After typing in the guide's own notes field, F6 leaves the guide open, but Escape
            // still closes it.
            Assert.True(TestGame.IsOpen(game.Frames("type MonsterGuideTextInputNotes Loud", "press F6")));
            Assert.False(TestGame.IsOpen(game.Frames("press Escape")));

            // After rebinding to F8, F6 no longer opens the guide.
            Assert.False(TestGame.IsOpen(game.Frames("key F8", "press F6")));
            var output = game.Frames("press F8");
            Assert.True(TestGame.IsOpen(output));
            Assert.Contains("label: Toggle F8 | Esc closes", output);
            Assert.False(TestGame.IsOpen(game.Frames("click Spawning", "press F8")));
        }

        [Fact]
        public void NotesAreSavedAfterATypingPauseAndShownAfterARestart()
        {
            using TestGame game = new TestGame();
            game.Start();
            game.Frames("press F6", "type MonsterGuideTextInputNotes Hides in vents", "");
            // A note is not written the moment it is typed.
            Assert.False(File.Exists(game.NotesPath));

            // A 0.6 s pause followed by one more frame lets the save go through.
            game.Frames("wait 0.6", "");
            Assert.Contains("Hides in vents", File.ReadAllText(game.NotesPath));

            game.Start();
            Assert.Contains("field MonsterGuideTextInputNotes: Hides in vents", game.Frames("press F6"));
        }

        [Fact]
        public void AnotherAddOnsHotkeyReaderIsBlockedOnlyWhileOpen()
        {
            using TestGame game = new TestGame();
            game.Start();
            // The empty frame releases F6 before G is pressed.
            Assert.Contains("other add-on saw G: False", game.Frames("press F6", "", "press G"));
            Assert.Contains("other add-on saw G: True", game.Frames("press Escape", "", "press G"));
        }
    }
}
