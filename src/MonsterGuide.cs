/*
 * Loads monster handbook data and pictures, and reads the handbook's hotkeys. MonsterDataLoader
 * turns monsters.json into MonsterGuideData and normalizes it. When the file is missing, empty or
 * malformed, it substitutes the embedded resource, or else a built-in spawn table. ImageLoader
 * maps each MonsterRecord to a cached texture from the image folder. HotkeyInput combines Unity
 * key events with the OS key state to report single presses, and it checks whether a text field
 * has focus. InputBlocker finds same-named HotkeyInput classes in other loaded assemblies and
 * makes their GetKeyDown return false while Plugin.GuideOpen is set; Init must run before
 * PatchAvailableHotkeyReaders, and Unpatch removes every patch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.MonsterGuide
{
    internal static class InputBlocker
    {
        private static Harmony _harmony;
        private static ManualLogSource _logger;
        /// <summary>
        /// Methods already patched by this instance, so repeated scans never add a second postfix
        /// to the same reader.
        /// </summary>
        private static readonly HashSet<MethodBase> PatchedMethods = new HashSet<MethodBase>();

        /// <summary>
        /// Creates the Harmony instance only once; a later call replaces the logger but keeps the
        /// existing instance and the patches it owns.
        /// </summary>
        internal static void Init(ManualLogSource logger)
        {
            _logger = logger;
            if (_harmony == null)
            {
                _harmony = new Harmony("weltanex.MonsterGuide.InputBlocker");
            }
        }

        /// <summary>
        /// Does nothing until Init has run. It can be called again after more assemblies load,
        /// because readers already in PatchedMethods are skipped and only new ones get the postfix.
        /// </summary>
        internal static void PatchAvailableHotkeyReaders()
        {
            if (_harmony == null)
            {
                return;
            }

            HarmonyMethod postfix = new HarmonyMethod(typeof(InputBlocker), nameof(BlockExternalHotkeyPostfix));
            int patched = 0;
            // This add-on's own assembly is skipped so its own HotkeyInput keeps seeing presses
            // while the handbook is open.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == typeof(InputBlocker).Assembly)
                {
                    continue;
                }

                foreach (Type type in GetSafeTypes(assembly))
                {
                    // Matching is by simple type name, ordinal and case-sensitive, so a class in
                    // any namespace qualifies. The method must also be static, take exactly one
                    // KeyCode and return bool, so the postfix's ref bool __result fits it.
                    if (!string.Equals(type.Name, nameof(HotkeyInput), StringComparison.Ordinal))
                    {
                        continue;
                    }

                    MethodInfo method = type.GetMethod(nameof(HotkeyInput.GetKeyDown), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(KeyCode) }, null);
                    if (method == null || method.ReturnType != typeof(bool) || PatchedMethods.Contains(method))
                    {
                        continue;
                    }

                    // A failed patch is logged at debug level and not recorded, so a later scan
                    // tries that method again.
                    try
                    {
                        _harmony.Patch(method, postfix: postfix);
                        PatchedMethods.Add(method);
                        patched++;
                        _logger?.LogInfo("[MonsterGuide] Blocking external hotkeys while open: " + type.FullName + "." + method.Name);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogDebug("[MonsterGuide] Could not patch hotkey reader " + type.FullName + ": " + ex.Message);
                    }
                }
            }

            if (patched > 0)
            {
                _logger?.LogInfo("[MonsterGuide] Patched " + patched + " external hotkey reader(s).");
            }
        }

        /// <summary>
        /// UnpatchAll given this instance's own Harmony id removes only the patches it made. Clearing
        /// the set lets a later scan patch the same methods again.
        /// </summary>
        internal static void Unpatch()
        {
            _harmony?.UnpatchAll(_harmony.Id);
            PatchedMethods.Clear();
        }

        /// <summary>
        /// Runs after the patched reader, with Harmony binding __result to its return value. It
        /// only ever forces false, so while Plugin.GuideOpen is false every reader returns its own
        /// result unchanged.
        /// </summary>
        private static void BlockExternalHotkeyPostfix(ref bool __result)
        {
            if (Plugin.GuideOpen)
            {
                __result = false;
            }
        }

        /// <summary>
        /// Listing types can throw when some of them fail to load. In that case the partial array
        /// from ReflectionTypeLoadException is used with its null slots removed, and any other
        /// failure yields no types, so the scan moves on to the next assembly.
        /// </summary>
        private static IEnumerable<Type> GetSafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.WhereNotNull();
            }
            catch
            {
                return Array.Empty<Type>();
            }
        }
    }

    internal static class TypeEnumerableExtensions
    {
        /// <summary>
        /// Filters lazily; used on the partly filled type array of a failed load.
        /// </summary>
        internal static IEnumerable<Type> WhereNotNull(this IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                if (type != null)
                {
                    yield return type;
                }
            }
        }
    }

    /// <summary>
    /// Reports key presses as single events from Unity input or the OS key state, plus a throttled
    /// check for focused text fields.
    /// </summary>
    internal static class HotkeyInput
    {
        private const int KeyDownMask = 0x8000;
        /// <summary>
        /// Last seen down state per key. A key absent from the map counts as up, so its first down
        /// reading is reported as a press.
        /// </summary>
        private static readonly Dictionary<KeyCode, bool> PreviousStates = new Dictionary<KeyCode, bool>();
        /// <summary>
        /// Both UI types are resolved by assembly-qualified name, so neither package is needed at
        /// compile time; a package that is not loaded leaves its field null, and it is then
        /// skipped.
        /// </summary>
        private static readonly Type UnityInputFieldType = Type.GetType("UnityEngine.UI.InputField, UnityEngine.UI");
        private static readonly Type TmpInputFieldType = Type.GetType("TMPro.TMP_InputField, Unity.TextMeshPro");
        /// <summary>
        /// Zero means not looked up yet; CurrentProcessId fills it on first use.
        /// </summary>
        private static int _currentProcessId;
        /// <summary>
        /// Seconds of unscaled time between focus scans; in between, the cached answer is returned.
        /// </summary>
        private const float TextInputScanInterval = 0.15f;
        private static float _nextTextInputScanTime;
        private static bool _cachedNoTextInputActive = true;

        /// <summary>
        /// Returns true only on the call where the key goes from up to down. For example, readings
        /// of down, down, up, down over four calls return true, false, false, true. State is stored
        /// on every call, so a second caller in the same frame sees previous already true and gets
        /// false; each key needs a single poller.
        /// </summary>
        internal static bool GetKeyDown(KeyCode key)
        {
            if (key == KeyCode.None)
            {
                return false;
            }

            // Either source alone counts as down. Unity's GetKeyDown is true only on the press
            // frame, while the OS state stays true as long as the key is held, so holding a key
            // keeps current true and no repeat press is reported.
            bool current = GetUnityKeyDown(key) || GetWindowsKey(key);
            bool previous = PreviousStates.TryGetValue(key, out bool value) && value;
            PreviousStates[key] = current;
            return current && !previous;
        }

        /// <summary>
        /// Returns true when no text field is focused. It scans at most once per 0.15 seconds of
        /// unscaled time, so a timeScale of zero does not stall the schedule, but a focus change
        /// can go unseen for up to one interval.
        /// </summary>
        internal static bool NoTextInputActive()
        {
            if (Time.unscaledTime < _nextTextInputScanTime)
            {
                return _cachedNoTextInputActive;
            }

            _nextTextInputScanTime = Time.unscaledTime + TextInputScanInterval;
            _cachedNoTextInputActive = !AnyFocusedTextInput();
            return _cachedNoTextInputActive;
        }

        /// <summary>
        /// Any exception from Unity's input system reads as not pressed.
        /// </summary>
        private static bool GetUnityKeyDown(KeyCode key)
        {
            try
            {
                return Input.GetKeyDown(key);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keys with no mapping give zero and are read from Unity alone. The OS state counts only
        /// while this process owns the foreground window, so keys typed into another application
        /// are ignored.
        /// </summary>
        private static bool GetWindowsKey(KeyCode key)
        {
            int virtualKey = ToVirtualKey(key);
            return virtualKey != 0 && IsForegroundProcess() && IsVirtualKeyDown(virtualKey);
        }

        /// <summary>
        /// GetAsyncKeyState returns a short whose high bit, KeyDownMask, is set while the key is
        /// held; the other bits are ignored. A failing native call reads as up.
        /// </summary>
        private static bool IsVirtualKeyDown(int virtualKey)
        {
            try
            {
                return (GetAsyncKeyState(virtualKey) & KeyDownMask) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the process that owns the foreground window with this process. No foreground
        /// window, or any exception, counts as not foreground.
        /// </summary>
        private static bool IsForegroundProcess()
        {
            try
            {
                IntPtr foreground = GetForegroundWindow();
                if (foreground == IntPtr.Zero)
                {
                    return false;
                }

                GetWindowThreadProcessId(foreground, out uint processId);
                return processId == CurrentProcessId;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zero marks the value as unset, so the lookup runs again only if it ever returned zero.
        /// </summary>
        private static int CurrentProcessId
        {
            get
            {
                if (_currentProcessId == 0)
                {
                    _currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
                }

                return _currentProcessId;
            }
        }

        /// <summary>
        /// Maps a KeyCode to an OS virtual key by range offsets or a fixed table; unmapped keys
        /// give zero. Letters and digits reuse their character code: KeyCode.C is two past
        /// KeyCode.A, so it gives 'A' + 2, which is 67. F keys count up from 0x70, so F3 gives
        /// 0x72. This relies on each KeyCode range being contiguous.
        /// </summary>
        private static int ToVirtualKey(KeyCode key)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z)
            {
                return 'A' + (key - KeyCode.A);
            }

            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
            {
                return '0' + (key - KeyCode.Alpha0);
            }

            if (key >= KeyCode.F1 && key <= KeyCode.F15)
            {
                return 0x70 + (key - KeyCode.F1);
            }

            switch (key)
            {
                case KeyCode.Backspace: return 0x08;
                case KeyCode.Tab: return 0x09;
                case KeyCode.Return: return 0x0D;
                case KeyCode.Escape: return 0x1B;
                case KeyCode.Space: return 0x20;
                case KeyCode.PageUp: return 0x21;
                case KeyCode.PageDown: return 0x22;
                case KeyCode.End: return 0x23;
                case KeyCode.Home: return 0x24;
                case KeyCode.LeftArrow: return 0x25;
                case KeyCode.UpArrow: return 0x26;
                case KeyCode.RightArrow: return 0x27;
                case KeyCode.DownArrow: return 0x28;
                case KeyCode.Insert: return 0x2D;
                case KeyCode.Delete: return 0x2E;
                case KeyCode.LeftShift: return 0xA0;
                case KeyCode.RightShift: return 0xA1;
                case KeyCode.LeftControl: return 0xA2;
                case KeyCode.RightControl: return 0xA3;
                case KeyCode.LeftAlt: return 0xA4;
                case KeyCode.RightAlt: return 0xA5;
                case KeyCode.Mouse0: return 0x01;
                case KeyCode.Mouse1: return 0x02;
                case KeyCode.Mouse2: return 0x04;
                default: return 0;
            }
        }

        private static bool AnyFocusedTextInput()
        {
            // A focused field of either the Unity UI type or the TextMeshPro type counts.
            return TypeHasFocusedInput(UnityInputFieldType) || TypeHasFocusedInput(TmpInputFieldType);
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects and assets, so each result is
        /// filtered in IsFocusedInput. Any exception during the scan reads as no focus.
        /// </summary>
        private static bool TypeHasFocusedInput(Type inputType)
        {
            if (inputType == null)
            {
                return false;
            }

            try
            {
                foreach (Object input in Resources.FindObjectsOfTypeAll(inputType))
                {
                    if (IsFocusedInput(input))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Only an active, enabled component counts. isFocused is read by reflection because the
        /// field types are not referenced at compile time; a missing or non-bool property reads as
        /// unfocused.
        /// </summary>
        private static bool IsFocusedInput(Object input)
        {
            if (!(input is Component component) || !component.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (component is Behaviour behaviour && !behaviour.enabled)
            {
                return false;
            }

            PropertyInfo focusedProperty = input.GetType().GetProperty("isFocused", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (focusedProperty == null || focusedProperty.PropertyType != typeof(bool))
            {
                return false;
            }

            try
            {
                return (bool)focusedProperty.GetValue(input, null);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// These native calls are reached only through the try/catch wrappers above, so a missing
        /// library degrades to Unity input alone.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out uint processId);
    }

    /// <summary>
    /// Loads monster pictures from one folder into textures. It caches results by full path,
    /// failures included, so each file is read at most once until DestroyAll.
    /// </summary>
    internal sealed class ImageLoader
    {
        private readonly string _imagesDirectory;
        private readonly ManualLogSource _logger;
        /// <summary>
        /// Keys compare case-insensitively, so paths that differ only in case share one entry. A
        /// null value records a file that was missing or failed to decode.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

        internal ImageLoader(string imagesDirectory, ManualLogSource logger)
        {
            _imagesDirectory = imagesDirectory;
            _logger = logger;
            _logger.LogInfo($"[MonsterGuide] Image path: {_imagesDirectory}");
        }

        internal string ImagesDirectory => _imagesDirectory;
        /// <summary>
        /// These counts come from the latest Preload and stay zero until it runs.
        /// </summary>
        internal int ExpectedCount { get; private set; }
        internal int LoadedCount { get; private set; }
        internal int MissingCount { get; private set; }

        /// <summary>
        /// Resets the counts and loads every monster's picture now, so later lookups are cache
        /// hits. For example, 12 monsters with 10 readable files give LoadedCount 10 and
        /// MissingCount 2. A monster whose filename is rejected also counts as missing.
        /// </summary>
        internal void Preload(IReadOnlyList<MonsterRecord> monsters)
        {
            ExpectedCount = monsters.Count;
            LoadedCount = 0;
            MissingCount = 0;

            foreach (MonsterRecord monster in monsters)
            {
                if (GetTexture(monster) != null)
                {
                    LoadedCount++;
                }
                else
                {
                    MissingCount++;
                }
            }

            _logger.LogInfo($"[MonsterGuide] Loaded images: {LoadedCount} / {ExpectedCount}");
            if (MissingCount > 0)
            {
                _logger.LogWarning($"[MonsterGuide] Missing images: {MissingCount} / {ExpectedCount}");
            }
        }

        internal Texture2D GetTexture(MonsterRecord monster)
        {
            // A blank image field falls back to the id plus .png; id abc gives abc.png.
            string fileName = string.IsNullOrWhiteSpace(monster.image) ? monster.id + ".png" : monster.image;
            // Rejected names are not cached, so their warning repeats on every lookup.
            if (!IsSafeFileName(fileName))
            {
                _logger.LogWarning($"Ignoring unsafe MonsterGuide image filename '{fileName}' for {monster.id}.");
                return null;
            }

            string fullPath = Path.Combine(_imagesDirectory, fileName);
            // A cached null is returned at once without checking the disk again. A file added
            // later is found only after DestroyAll clears the cache.
            if (_cache.TryGetValue(fullPath, out Texture2D cached))
            {
                return cached;
            }

            _logger.LogInfo($"[MonsterGuide] Trying image for {monster.name}: {fullPath}");
            if (!File.Exists(fullPath))
            {
                _cache[fullPath] = null;
                _logger.LogWarning($"[MonsterGuide] Missing image for {monster.name}: {fileName}");
                return null;
            }

            try
            {
                byte[] bytes = File.ReadAllBytes(fullPath);
                // LoadImage resizes this 2 by 2 placeholder to the decoded size. The hide flags
                // keep the texture out of scene saves and stop unused-asset unloading from freeing
                // it while it is cached.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false)
                {
                    name = "MonsterGuide_" + monster.id,
                    hideFlags = HideFlags.HideAndDontSave | HideFlags.DontUnloadUnusedAsset
                };

                // LoadImage takes PNG or JPEG bytes and returns false when they cannot be decoded.
                // The unused texture is destroyed before the failure is cached.
                if (!texture.LoadImage(bytes))
                {
                    Object.Destroy(texture);
                    _cache[fullPath] = null;
                    _logger.LogWarning($"[MonsterGuide] Could not decode image for {monster.name}: {fileName}");
                    return null;
                }

                _cache[fullPath] = texture;
                _logger.LogInfo($"[MonsterGuide] Loaded image for {monster.name}: {fileName}");
                return texture;
            }
            catch (Exception ex)
            {
                _cache[fullPath] = null;
                _logger.LogWarning($"[MonsterGuide] Could not load image for {monster.name} from {fullPath}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Destroys every cached texture and empties the cache. Textures handed out earlier must
        /// not be used afterwards, and the next lookups reload from disk.
        /// </summary>
        internal void DestroyAll()
        {
            foreach (Texture2D texture in _cache.Values)
            {
                if (texture != null)
                {
                    Object.Destroy(texture);
                }
            }

            _cache.Clear();
        }

        /// <summary>
        /// Accepts only a bare file name. It must contain none of the characters
        /// Path.GetInvalidFileNameChars lists (these include the directory separator), no two dots
        /// in a row, and must end in .png, .jpg or .jpeg, in any case.
        /// </summary>
        private static bool IsSafeFileName(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !fileName.Contains("..")
                && (fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Root object of monsters.json. Json.NET maps JSON keys onto these public fields by name. A
    /// JSON null still overwrites an initialized member, which Normalize later repairs.
    /// </summary>
    [Serializable]
    internal sealed class MonsterGuideData
    {
        public SourceInfo source = new SourceInfo();
        public SpawningData spawning = new SpawningData();
        public List<MonsterRecord> monsters = new List<MonsterRecord>();
    }

    [Serializable]
    internal sealed class SourceInfo
    {
        public string name = string.Empty;
        public string url = string.Empty;
        public string license = string.Empty;
        public string lastReviewedUtc = string.Empty;
    }

    [Serializable]
    internal sealed class SpawningData
    {
        public string summary = string.Empty;
        /// <summary>
        /// Held as text and never parsed as a number.
        /// </summary>
        public string level3ReplacementChance = string.Empty;
        public List<SpawningRow> rows = new List<SpawningRow>();
        public List<ReplacementPack> replacementPacks = new List<ReplacementPack>();
    }

    [Serializable]
    internal sealed class SpawningRow
    {
        /// <summary>
        /// The level label is plain text such as 1-2 or 20+, so ranges are never parsed.
        /// </summary>
        public string level = string.Empty;
        public int level1Monsters;
        public int level2Monsters;
        public int level3Monsters;
    }

    [Serializable]
    internal sealed class ReplacementPack
    {
        public string monsterId = string.Empty;
        public string name = string.Empty;
        public int count;
    }

    /// <summary>
    /// All stats are kept as text, so the JSON may hold any wording for them. After Normalize, id
    /// is never blank, and name and image are filled from it when they are blank.
    /// </summary>
    [Serializable]
    internal sealed class MonsterRecord
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string appearance = string.Empty;
        public string dangerLevel = string.Empty;
        public string health = string.Empty;
        public string damage = string.Empty;
        public string detection = string.Empty;
        public string strengthBreakpoint = string.Empty;
        public string strengthBreakpointStunned = string.Empty;
        public string attacksCrouchedPlayers = string.Empty;
        public string orbSize = string.Empty;
        public string image = string.Empty;
    }

    /// <summary>
    /// Reads monsters.json through a chain of fallbacks: the file, then the embedded resource, then
    /// a built-in spawn table with no monsters.
    /// </summary>
    internal sealed class MonsterDataLoader
    {
        private readonly string _dataPath;
        private readonly ManualLogSource _logger;

        /// <summary>
        /// _dataPath, in the add-on's own Data folder, is also where a default copy is written
        /// when no file is found.
        /// </summary>
        internal MonsterDataLoader(string pluginDirectory, ManualLogSource logger)
        {
            _dataPath = Path.Combine(pluginDirectory, "Data", "monsters.json");
            _logger = logger;
        }

        /// <summary>
        /// Always returns a normalized object with non-null lists. The file is used only if it
        /// deserializes to non-null and still has at least one monster and one spawn row after
        /// Normalize. Only a missing file causes a default copy to be written, so an existing
        /// malformed file is never overwritten.
        /// </summary>
        internal MonsterGuideData Load()
        {
            string resolvedPath = ResolveDataPath();
            bool exists = File.Exists(resolvedPath);
            _logger.LogInfo($"[MonsterGuide] Data path: {resolvedPath}");
            _logger.LogInfo($"[MonsterGuide] monsters.json exists: {exists}");

            if (!exists)
            {
                _logger.LogWarning($"[MonsterGuide] Monster data file not found: {resolvedPath}");
                MonsterGuideData fallback = LoadEmbeddedFallback("Monster data file missing. Embedded defaults loaded.");
                // Runs after the defaults are loaded, so a write failure only logs and does not
                // affect the returned data.
                TryWriteEmbeddedDefault(_dataPath);
                LogLoadedCounts(fallback);
                return fallback;
            }

            try
            {
                // Any read or parse error lands in the catch below, which logs the full exception.
                MonsterGuideData data = JsonConvert.DeserializeObject<MonsterGuideData>(File.ReadAllText(resolvedPath));
                if (data == null)
                {
                    _logger.LogWarning("[MonsterGuide] Monster data JSON loaded as null. Embedded defaults loaded.");
                    MonsterGuideData fallback = LoadEmbeddedFallback("Monster data could not be parsed. Embedded defaults loaded.");
                    LogLoadedCounts(fallback);
                    return fallback;
                }

                Normalize(data);
                // A file whose monsters all lack ids counts as empty, because Normalize has
                // already dropped them.
                if (data.monsters.Count == 0 || data.spawning.rows.Count == 0)
                {
                    _logger.LogWarning("[MonsterGuide] Monster data parsed but contained no monsters or spawn rows. Embedded defaults loaded.");
                    MonsterGuideData fallback = LoadEmbeddedFallback("Monster data was empty. Embedded defaults loaded.");
                    LogLoadedCounts(fallback);
                    return fallback;
                }

                LogLoadedCounts(data);
                return data;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[MonsterGuide] Could not parse MonsterGuide data from {resolvedPath}: {ex}");
                MonsterGuideData fallback = LoadEmbeddedFallback("Monster data is malformed. Embedded defaults loaded. Check BepInEx logs for details.");
                LogLoadedCounts(fallback);
                return fallback;
            }
        }

        /// <summary>
        /// Prefers the add-on's own Data folder, then BepInEx's plugins/MonsterGuide/Data. If
        /// neither file exists, the first path is returned so the caller reports it as missing and
        /// writes the default there.
        /// </summary>
        private string ResolveDataPath()
        {
            if (File.Exists(_dataPath))
            {
                return _dataPath;
            }

            string pluginDataPath = Path.Combine(Paths.PluginPath, "MonsterGuide", "Data", "monsters.json");
            return File.Exists(pluginDataPath) ? pluginDataPath : _dataPath;
        }

        /// <summary>
        /// Replaces JSON nulls with empty objects and lists so later code needs no null checks. It
        /// drops monsters with a blank or missing id, then fills a blank name with the id and a
        /// blank image with the id plus .png. For example, id x with an empty name becomes name x
        /// and image x.png.
        /// </summary>
        private static void Normalize(MonsterGuideData data)
        {
            if (data.source == null)
            {
                data.source = new SourceInfo();
            }

            if (data.spawning == null)
            {
                data.spawning = new SpawningData();
            }

            if (data.spawning.rows == null)
            {
                data.spawning.rows = new List<SpawningRow>();
            }

            if (data.spawning.replacementPacks == null)
            {
                data.spawning.replacementPacks = new List<ReplacementPack>();
            }

            if (data.monsters == null)
            {
                data.monsters = new List<MonsterRecord>();
            }

            data.monsters.RemoveAll(monster => monster == null || string.IsNullOrWhiteSpace(monster.id));
            foreach (MonsterRecord monster in data.monsters)
            {
                monster.name = FirstNonEmpty(monster.name, monster.id);
                monster.image = FirstNonEmpty(monster.image, monster.id + ".png");
            }
        }

        /// <summary>
        /// The embedded resource must pass the same non-empty check as the file. If it fails that
        /// check or throws, CreateFallbackData builds a table with no monsters and puts message in
        /// its summary.
        /// </summary>
        private MonsterGuideData LoadEmbeddedFallback(string message)
        {
            try
            {
                MonsterGuideData embedded = JsonConvert.DeserializeObject<MonsterGuideData>(ReadEmbeddedDefaultJson());
                if (embedded != null)
                {
                    Normalize(embedded);
                    if (embedded.monsters.Count > 0 && embedded.spawning.rows.Count > 0)
                    {
                        return embedded;
                    }
                }

                _logger.LogWarning("[MonsterGuide] Embedded monsters.json was empty or unreadable.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[MonsterGuide] Could not load embedded monsters.json fallback: {ex}");
            }

            return CreateFallbackData(message);
        }

        /// <summary>
        /// The resource name must match the name the build gives the embedded file. A missing
        /// resource throws, and both callers catch that.
        /// </summary>
        private static string ReadEmbeddedDefaultJson()
        {
            using Stream stream = typeof(MonsterDataLoader).Assembly.GetManifestResourceStream("MonsterGuide.Data.monsters.json");
            if (stream == null)
            {
                throw new FileNotFoundException("Embedded resource MonsterGuide.Data.monsters.json was not found.");
            }

            using StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            return reader.ReadToEnd();
        }

        private void TryWriteEmbeddedDefault(string destinationPath)
        {
            try
            {
                string directory = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // UTF8Encoding(false) writes the file without a byte order mark. Any file at the
                // path would be replaced, but this runs only when none was found.
                File.WriteAllText(destinationPath, ReadEmbeddedDefaultJson(), new System.Text.UTF8Encoding(false));
                _logger.LogInfo($"[MonsterGuide] Wrote default monsters.json to {destinationPath}");
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[MonsterGuide] Could not write default monsters.json to {destinationPath}: {ex.Message}");
            }
        }

        private void LogLoadedCounts(MonsterGuideData data)
        {
            // Logs whichever data was finally chosen, so the log shows whether the file or a
            // fallback is in use.
            _logger.LogInfo($"[MonsterGuide] Loaded monsters: {data.monsters.Count}");
            _logger.LogInfo($"[MonsterGuide] Loaded spawn rows: {data.spawning.rows.Count}");
            _logger.LogInfo($"[MonsterGuide] Loaded replacement packs: {data.spawning.replacementPacks.Count}");
        }

        /// <summary>
        /// Last resort with no monsters and no replacement packs. Its six spawn rows cover levels 1
        /// through 20+, so the spawn table still has content.
        /// </summary>
        private static MonsterGuideData CreateFallbackData(string message)
        {
            return new MonsterGuideData
            {
                source = new SourceInfo
                {
                    name = "Fallback",
                    url = string.Empty,
                    license = string.Empty,
                    lastReviewedUtc = string.Empty
                },
                spawning = new SpawningData
                {
                    summary = message,
                    level3ReplacementChance = "Unavailable until Data/monsters.json is restored.",
                    rows = new List<SpawningRow>
                    {
                        new SpawningRow { level = "1-2", level1Monsters = 1, level2Monsters = 0, level3Monsters = 1 },
                        new SpawningRow { level = "3-5", level1Monsters = 1, level2Monsters = 1, level3Monsters = 1 },
                        new SpawningRow { level = "6-8", level1Monsters = 2, level2Monsters = 2, level3Monsters = 2 },
                        new SpawningRow { level = "9", level1Monsters = 2, level2Monsters = 3, level3Monsters = 2 },
                        new SpawningRow { level = "10-19", level1Monsters = 2, level2Monsters = 3, level3Monsters = 3 },
                        new SpawningRow { level = "20+", level1Monsters = 3, level2Monsters = 4, level3Monsters = 4 }
                    },
                    replacementPacks = new List<ReplacementPack>()
                },
                monsters = new List<MonsterRecord>()
            };
        }

        private static string FirstNonEmpty(string value, string fallback)
        {
            // A whitespace-only value counts as empty and is replaced.
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }
}
