/*
 * The add-on's entry point, which the mod loader starts. Awake loads the monster data, pictures and
 * notes from beside the dll and the config folder, builds the guide's window and blocks other
 * add-ons' hotkey readers while the guide is open. Update opens and closes the guide with the
 * configured key and Esc, and OnGUI draws it while it is open.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace EvreVan.REPO.MonsterGuide
{
    [BepInPlugin("weltanex.MonsterGuide", "MonsterGuide", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// True while the guide is shown; InputBlocker then makes other add-ons' hotkey readers
        /// return false.
        /// </summary>
        internal static bool GuideOpen;

        private ConfigEntry<KeyCode> _toggleKey;
        private ImageLoader _images;
        private MonsterGuideUI _ui;
        private bool _cursorWasVisible;
        private CursorLockMode _cursorLockBeforeOpen;

        /// <summary>
        /// Data and pictures come from the folder of the add-on's dll, notes from the loader's
        /// config folder.
        /// </summary>
        private void Awake()
        {
            _toggleKey = Config.Bind("General", "ToggleKey", KeyCode.F6, "Key that opens and closes the monster guide.");
            string pluginDirectory = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
            MonsterGuideData data = new MonsterDataLoader(pluginDirectory, Logger).Load();
            _images = new ImageLoader(Path.Combine(pluginDirectory, "Images"), Logger);
            _images.Preload(data.monsters);
            NotesManager notes = new NotesManager(Path.Combine(Paths.ConfigPath, "MonsterGuide.notes.json"), Logger);
            _ui = new MonsterGuideUI(data, notes, _images, Logger, CloseGuide, () => _toggleKey.Value);
            InputBlocker.Init(Logger);
            InputBlocker.PatchAvailableHotkeyReaders();
        }

        /// <summary>
        /// Both keys are polled on every frame, so each press is seen once. The toggle key opens
        /// the guide only while no game text field has focus, and closes it only while no guide
        /// text field has focus; Esc always closes it.
        /// </summary>
        private void Update()
        {
            bool togglePressed = HotkeyInput.GetKeyDown(_toggleKey.Value);
            bool escapePressed = HotkeyInput.GetKeyDown(KeyCode.Escape);
            if (!GuideOpen)
            {
                if (togglePressed && HotkeyInput.NoTextInputActive())
                {
                    OpenGuide();
                }
            }
            else if ((togglePressed && !_ui.TextInputFocused) || escapePressed)
            {
                CloseGuide();
            }

            _ui.Update();
        }

        private void OnGUI()
        {
            if (GuideOpen)
            {
                _ui.Draw();
            }
        }

        private void OnDestroy()
        {
            _ui?.FlushNotes();
            InputBlocker.Unpatch();
            _images?.DestroyAll();
            GuideOpen = false;
        }

        /// <summary>
        /// Patches hotkey readers of add-ons loaded since the last scan, and shows and frees the
        /// cursor, remembering how it was.
        /// </summary>
        private void OpenGuide()
        {
            GuideOpen = true;
            InputBlocker.PatchAvailableHotkeyReaders();
            _ui.OnOpened();
            _cursorWasVisible = Cursor.visible;
            _cursorLockBeforeOpen = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Saves a pending note and puts the cursor back as it was before opening.
        /// </summary>
        private void CloseGuide()
        {
            GuideOpen = false;
            _ui.FlushNotes();
            Cursor.visible = _cursorWasVisible;
            Cursor.lockState = _cursorLockBeforeOpen;
        }
    }
}
