/*
 * Checks the add-on's loading and input helpers by calling them directly, each against its own
 * temporary folder. The data loader is expected to fill in blank names and images from the id.
 * When the data file is missing it should use the embedded data and write that file, and when the
 * file is bad it should use the embedded data and leave the file alone. The image loader's counts
 * and null results are checked, along with the held-key and text-field logic of HotkeyInput. The
 * last test shows another assembly's hotkey method being blocked only while the guide is open and
 * until Unpatch is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using EvreVan.REPO.MonsterGuide;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MonsterGuide.Tests
{
    /// <summary>
    /// MonsterDataLoader, ImageLoader, HotkeyInput and InputBlocker, called as Plugin calls them.
    /// </summary>
    public class LoadingAndInputTests
    {
        /// <summary>
        /// One log source is shared by every loader built in these tests.
        /// </summary>
        private static readonly ManualLogSource Logger = new ManualLogSource("test");

        /// <summary>
        /// Paths.PluginPath and the loader's folder both point at the test's temporary folder, so
        /// each call reads and writes only there.
        /// </summary>
        private static MonsterGuideData Load(string folder)
        {
            Paths.PluginPath = folder;
            return new MonsterDataLoader(folder, Logger).Load();
        }

        [Fact]
        public void ValidFileIsUsedWithBlankNamesAndImagesFilledFromTheId()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            // Blanking the second monster's name checks that a blank name is replaced by its id,
            // "apex-predator", and that its image becomes "apex-predator.png".
            File.WriteAllText(Path.Combine(folder, "Data", "monsters.json"), TestGame.SampleData.Replace("\"Apex Predator\"", "\"\""));

            MonsterGuideData data = Load(folder);
            Assert.Equal("Test data", data.source.name);
            Assert.Equal(new[] { "Gnome", "apex-predator" }, data.monsters.ConvertAll(monster => monster.name));
            Assert.Equal("apex-predator.png", data.monsters[1].image);
            Assert.Single(data.spawning.replacementPacks);
        }

        [Fact]
        public void MissingFileGivesTheEmbeddedDataAndWritesIt()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            MonsterGuideData data = Load(folder);

            // With no file, the embedded data is used, and it holds 18 monsters and 6 spawn rows.
            Assert.Equal(18, data.monsters.Count);
            Assert.Equal(6, data.spawning.rows.Count);
            // The second load finds the file the first one wrote, and reading it gives the same 18
            // monsters.
            Assert.Equal(18, Load(folder).monsters.Count);
            Assert.Contains("\"shadow-child\"", File.ReadAllText(Path.Combine(folder, "Data", "monsters.json")));
        }

        /// <summary>
        /// The first case is truncated JSON, and the second is parseable JSON whose only monster
        /// has no id.
        /// </summary>
        [Theory]
        [InlineData("{ \"monsters\": [ { \"id\": ")]
        [InlineData("{ \"spawning\": { \"rows\": [ { \"level\": \"1\" } ] }, \"monsters\": [ { \"name\": \"No id\" } ] }")]
        public void MalformedOrEmptyFileGivesTheEmbeddedDataAndIsLeftUnchanged(string content)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Data")).FullName, "monsters.json");
            File.WriteAllText(path, content);

            Assert.Equal(18, Load(folder).monsters.Count);
            // The bad file must not be overwritten with the embedded data.
            Assert.Equal(content, File.ReadAllText(path));
        }

        [Fact]
        public void ImagesLoadWithTheirSizeAndUnreadableOrUnsafeOnesGiveNull()
        {
            // The unsafe image files are set up like this: x.png lies outside the Images folder,
            // so "../x.png" escapes it, and x.gif holds valid PNG bytes but has a .gif name.
            string parent = Directory.CreateTempSubdirectory().FullName;
            string folder = Directory.CreateDirectory(Path.Combine(parent, "Images")).FullName;
            File.WriteAllBytes(Path.Combine(folder, "gnome.png"), TestGame.Png);
            File.WriteAllBytes(Path.Combine(folder, "robe.jpg"), TestGame.Jpeg);
            File.WriteAllBytes(Path.Combine(folder, "broken.png"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(parent, "x.png"), TestGame.Png);
            File.WriteAllBytes(Path.Combine(folder, "x.gif"), TestGame.Png);
            ImageLoader images = new ImageLoader(folder, Logger);
            List<MonsterRecord> monsters = new List<MonsterRecord>
            {
                new MonsterRecord { id = "gnome" },
                new MonsterRecord { id = "robe", image = "robe.jpg" },
                new MonsterRecord { id = "broken" },
                new MonsterRecord { id = "missing" },
                new MonsterRecord { id = "up", image = "../x.png" },
                new MonsterRecord { id = "gif", image = "x.gif" }
            };

            images.Preload(monsters);
            // Each of the 6 monsters is expected to have one image. Only gnome (by default id plus
            // ".png") and robe.jpg load, which leaves 4 missing.
            Assert.Equal((6, 2, 4), (images.ExpectedCount, images.LoadedCount, images.MissingCount));
            Assert.Equal((3, 2), (images.GetTexture(monsters[0]).width, images.GetTexture(monsters[0]).height));
            Assert.Equal((5, 2), (images.GetTexture(monsters[1]).width, images.GetTexture(monsters[1]).height));
            // GetRange(2, 4) covers broken, missing, up and gif.
            Assert.All(monsters.GetRange(2, 4), monster => Assert.Null(images.GetTexture(monster)));
        }

        [Fact]
        public void HeldKeyIsOnePressAndAFocusedGameFieldIsSeenAfterTheScanInterval()
        {
            List<bool> presses = new List<bool>();
            // K is held for three frames, released for one and pressed again, so only the first
            // frame and the last frame count as presses.
            foreach (KeyCode[] down in new[] { new[] { KeyCode.K }, new[] { KeyCode.K }, new[] { KeyCode.K }, new KeyCode[0], new[] { KeyCode.K } })
            {
                Input.SetKeysDown(down);
                presses.Add(HotkeyInput.GetKeyDown(KeyCode.K));
            }

            Assert.Equal(new[] { true, false, false, false, true }, presses);

            // Moving the clock on by a second makes sure the first text-field scan below is a
            // fresh one.
            Time.unscaledTime += 1f;
            Assert.True(HotkeyInput.NoTextInputActive());
            InputField field = new GameObject("chat").AddComponent<InputField>();
            field.isFocused = true;
            // The field is focused, but the result is still true because it is cached until the
            // next scan is due.
            Assert.True(HotkeyInput.NoTextInputActive());
            Time.unscaledTime += 0.2f;
            // After 0.2 s the scan runs again and finds the focused field.
            Assert.False(HotkeyInput.NoTextInputActive());
            UnityEngine.Object.Destroy(field);
            Time.unscaledTime += 0.2f;
            Assert.True(HotkeyInput.NoTextInputActive());
        }

        [Fact]
        public void AnotherAssemblysHotkeyReaderIsBlockedWhileOpenUntilUnpatched()
        {
            // Patching applies to the method below in this test assembly, which always returns
            // true, so any false comes from the blocker.
            InputBlocker.Init(Logger);
            InputBlocker.PatchAvailableHotkeyReaders();
            Plugin.GuideOpen = true;
            Assert.False(OtherAddOn.HotkeyInput.GetKeyDown(KeyCode.G));
            Plugin.GuideOpen = false;
            Assert.True(OtherAddOn.HotkeyInput.GetKeyDown(KeyCode.G));

            InputBlocker.Unpatch();
            Plugin.GuideOpen = true;
            // After Unpatch the method runs unchanged even while the guide is open.
            Assert.True(OtherAddOn.HotkeyInput.GetKeyDown(KeyCode.G));
            // The guide is reset to closed so later tests start from that state.
            Plugin.GuideOpen = false;
        }
    }
}

namespace MonsterGuide.Tests.OtherAddOn
{
    /// <summary>
    /// Another add-on's hotkey reader, in this test assembly.
    /// </summary>
    internal static class HotkeyInput
    {
        /// <summary>
        /// NoInlining keeps every call going through the method itself, so a patch on it reaches
        /// the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetKeyDown(KeyCode key)
        {
            return true;
        }
    }
}
