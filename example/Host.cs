/*
 * Plays the mod loader's and the engine's part for MonsterGuide, and no more: it starts the real
 * Plugin as the loader does, then runs one frame for each line of input and returns what the
 * frame printed. A line is one of: press KEY, click TEXT, type CONTROL TEXT, wait SECONDS,
 * field on, field off, key KEY, or empty for a frame with no input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using EvreVan.REPO.MonsterGuide;
using UnityEngine;
using UnityEngine.UI;

namespace MonsterGuide.Example
{
    public sealed class Host
    {
        private readonly GameObject _pluginObject;
        private readonly Plugin _plugin;
        /// <summary>
        /// A game text field, such as the chat, that "field on" focuses.
        /// </summary>
        private readonly InputField _gameField;
        private int _frame;

        /// <summary>
        /// Points the loader's folders into the game folder, then creates the plugin (Awake) and
        /// sends it Start. Nothing has keyboard focus in a new game.
        /// </summary>
        public Host(string gameFolder)
        {
            Paths.PluginPath = Path.Combine(gameFolder, "BepInEx", "plugins");
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            GUI.FocusControl(string.Empty);
            _gameField = new GameObject("Game text field").AddComponent<InputField>();
            _pluginObject = new GameObject("MonsterGuide");
            _plugin = _pluginObject.AddComponent<Plugin>();
            _pluginObject.SendMessage("Start");
        }

        /// <summary>
        /// Sets the line's input, sends Update, then OnGUI once with the input and once more to
        /// paint, and moves unscaled time on 0.02 s. Returns the frame's header, what another
        /// add-on's hotkey reader saw of a pressed key, and what the painting pass drew.
        /// </summary>
        public List<string> Frame(string line)
        {
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : string.Empty;
            KeyCode pressed = KeyCode.None;
            string click = null;
            string typedControl = null;
            string typedText = null;
            switch (words[0])
            {
                case "press":
                    pressed = Enum.Parse<KeyCode>(argument);
                    break;
                case "click":
                    click = argument;
                    break;
                case "type":
                    string[] field = argument.Split(' ', 2);
                    typedControl = field[0];
                    typedText = field.Length > 1 ? field[1] : string.Empty;
                    break;
                case "wait":
                    Time.unscaledTime += float.Parse(argument, CultureInfo.InvariantCulture);
                    break;
                case "field":
                    _gameField.isFocused = argument == "on";
                    break;
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(argument);
                    _plugin.Config.Bind("General", "ToggleKey", key, string.Empty).Value = key;
                    break;
            }

            Input.SetKeysDown(pressed == KeyCode.None ? Array.Empty<KeyCode>() : new[] { pressed });
            _pluginObject.SendMessage("Update");
            bool otherAddOnSaw = OtherAddOn.HotkeyInput.GetKeyDown(pressed);
            GUI.StartPass(click, typedControl, typedText);
            _pluginObject.SendMessage("OnGUI");
            GUI.StartPass();
            _pluginObject.SendMessage("OnGUI");
            Time.unscaledTime += 0.02f;

            // The guide draws only while it is open.
            List<string> output = new List<string> { $"--- frame {++_frame} ({(GUI.Drawn.Count > 0 ? "open" : "closed")}) ---" };
            if (pressed != KeyCode.None)
            {
                output.Add($"other add-on saw {pressed}: {otherAddOnSaw}");
            }

            output.AddRange(GUI.Drawn);
            return output;
        }

        /// <summary>
        /// Sends OnDestroy, as the engine does when the game quits, and removes the game field.
        /// </summary>
        public void Stop()
        {
            _pluginObject.SendMessage("OnDestroy");
            UnityEngine.Object.Destroy(_gameField);
        }
    }
}

namespace OtherAddOn
{
    /// <summary>
    /// Stands in for another add-on's hotkey reader, which the guide blocks while it is open.
    /// </summary>
    internal static class HotkeyInput
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool GetKeyDown(KeyCode key)
        {
            return Input.GetKeyDown(key);
        }
    }
}
