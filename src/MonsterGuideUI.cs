/*
 * Draws a draggable IMGUI window over a dimmed screen with three tabs: a spawning table, a monster
 * index with a detail view, and a notes list with an editor. Draw must run inside Unity's OnGUI
 * pass, while Update checks a timer so that pending note edits are saved. Selection and notes
 * share one edit buffer. SelectMonster and BeginEditingNotes flush unsaved text for the previous
 * id before they load the next one, and each keystroke pushes the save deadline 0.6 seconds ahead.
 * Notes whose id is absent from the data still appear in the notes list, and ids are compared
 * ignoring case throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace EvreVan.REPO.MonsterGuide
{
    internal sealed class MonsterGuideUI
    {
        private const float DefaultWidth = 1120f;
        private const float DefaultHeight = 760f;
        private const float OuterPadding = 14f;
        /// <summary>
        /// All three control names share the prefix "MonsterGuideTextInput", which Draw checks to
        /// set TextInputFocused, so a new text field only counts as focused if its name starts with
        /// that prefix.
        /// </summary>
        private const string MonsterSearchControl = "MonsterGuideTextInputMonsterSearch";
        private const string NotesSearchControl = "MonsterGuideTextInputNotesSearch";
        private const string NotesTextControl = "MonsterGuideTextInputNotes";

        private readonly MonsterGuideData _data;
        private readonly NotesManager _notes;
        private readonly ImageLoader _images;
        private readonly ManualLogSource _logger;
        private readonly Action _closeAction;
        /// <summary>
        /// The delegate is called on every header draw, so the hint always shows whatever key it
        /// returns at that moment.
        /// </summary>
        private readonly Func<KeyCode> _toggleKey;
        /// <summary>
        /// Keys ignore case. ToDictionary throws if two monsters share an id that differs only in
        /// case, so the constructor fails on such data.
        /// </summary>
        private readonly Dictionary<string, MonsterRecord> _monsterById;

        /// <summary>
        /// Stays zero-sized until EnsureWindowRect first runs, and that zero size is what makes it
        /// centre the window once.
        /// </summary>
        private Rect _windowRect;
        private Vector2 _monsterListScroll;
        private Vector2 _detailScroll;
        private Vector2 _spawningScroll;
        private Vector2 _notesListScroll;
        private Vector2 _notesDetailScroll;
        private GuideTab _tab = GuideTab.Monsters;
        private string _monsterSearch = string.Empty;
        private string _notesSearch = string.Empty;
        private string _selectedMonsterId = string.Empty;
        /// <summary>
        /// Holds the id whose note is currently in _notesText. FlushNotes writes to this id, not to
        /// _selectedMonsterId.
        /// </summary>
        private string _editingNotesMonsterId = string.Empty;
        private string _notesText = string.Empty;
        /// <summary>
        /// _notesDirty and _nextNotesSaveTime are set together by an edit and cleared by FlushNotes
        /// or BeginEditingNotes.
        /// </summary>
        private bool _notesDirty;
        private float _nextNotesSaveTime;

        internal MonsterGuideUI(MonsterGuideData data, NotesManager notes, ImageLoader images, ManualLogSource logger, Action closeAction, Func<KeyCode> toggleKey)
        {
            _data = data;
            _notes = notes;
            _images = images;
            _logger = logger;
            _closeAction = closeAction;
            _toggleKey = toggleKey;
            _monsterById = data.monsters.ToDictionary(monster => monster.id, monster => monster, StringComparer.OrdinalIgnoreCase);
            // Starts on the first monster in data order, or on an empty id when the list is empty.
            _selectedMonsterId = data.monsters.Count > 0 ? data.monsters[0].id : string.Empty;
        }

        /// <summary>
        /// Recomputed at the end of each Draw and cleared at once on a tab switch, so the owner can
        /// read it to tell when keys are going to a guide text field.
        /// </summary>
        internal bool TextInputFocused { get; private set; }

        /// <summary>
        /// Re-fits the window to the current screen size and restores a selection if none is set.
        /// </summary>
        internal void OnOpened()
        {
            EnsureWindowRect();
            if (string.IsNullOrWhiteSpace(_selectedMonsterId) && _data.monsters.Count > 0)
            {
                SelectMonster(_data.monsters[0].id);
            }
        }

        /// <summary>
        /// Saves only after the deadline passes. For example, edits at 10.0 s and 10.4 s move the
        /// deadline to 11.0 s, so one save happens then. Unscaled time keeps the timer running when
        /// the game's time scale is zero.
        /// </summary>
        internal void Update()
        {
            if (_notesDirty && Time.unscaledTime >= _nextNotesSaveTime)
            {
                FlushNotes();
            }
        }

        /// <summary>
        /// Styles are prepared before anything is drawn. The backdrop is drawn before the window so
        /// that it sits behind it.
        /// </summary>
        internal void Draw()
        {
            MonsterGuideStyles.Ensure();
            EnsureWindowRect();
            DrawBackdrop();
            // GUI.Window returns the rect after any drag in this pass. Clamping it keeps the
            // window within the screen padding.
            _windowRect = ClampWindow(GUI.Window(781312, _windowRect, DrawWindow, GUIContent.none, MonsterGuideStyles.Window));
            // Read after the window has drawn, so it reflects focus as set during this pass.
            string focusedControl = GUI.GetNameOfFocusedControl();
            TextInputFocused = !string.IsNullOrWhiteSpace(focusedControl) &&
                               focusedControl.StartsWith("MonsterGuideTextInput", StringComparison.Ordinal);
        }

        /// <summary>
        /// Does nothing when there are no pending edits. With an empty editing id it only clears
        /// the flag and saves nothing. It is internal so that the owner can also force a save.
        /// </summary>
        internal void FlushNotes()
        {
            if (!_notesDirty)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(_editingNotesMonsterId))
            {
                _notes.SetNote(_editingNotesMonsterId, _notesText);
                _notes.Save();
            }

            _notesDirty = false;
        }

        /// <summary>
        /// Callback for GUI.Window. The window id is not used.
        /// </summary>
        private void DrawWindow(int windowId)
        {
            GUILayout.BeginVertical();
            DrawHeader();
            DrawTabs();
            GUILayout.Space(10f);

            switch (_tab)
            {
                case GuideTab.Spawning:
                    DrawSpawningTab();
                    break;
                case GuideTab.Monsters:
                    DrawMonstersTab();
                    break;
                case GuideTab.Notes:
                    DrawNotesTab();
                    break;
            }

            GUILayout.EndVertical();
            // Called after all controls so that the Close button in the top strip still gets its
            // clicks. Only the top 48 pixels drag the window.
            GUI.DragWindow(new Rect(0f, 0f, _windowRect.width, 48f));
        }

        private void DrawHeader()
        {
            // Reserves the header height in the layout, then draws its contents at absolute
            // positions inside that rect.
            Rect header = GUILayoutUtility.GetRect(_windowRect.width - 2f, 52f);
            MonsterGuideStyles.DrawRect(header, new Color(0.04f, 0.07f, 0.08f, 0.98f));
            MonsterGuideStyles.DrawRect(new Rect(header.x, header.yMax - 2f, header.width, 2f), new Color(0.26f, 0.72f, 0.62f, 1f));

            GUI.Label(new Rect(header.x + 16f, header.y + 8f, 320f, 30f), "MonsterGuide", MonsterGuideStyles.Title);
            GUI.Label(new Rect(header.x + 17f, header.y + 32f, 440f, 18f), BuildHeaderHint(), MonsterGuideStyles.MicroLabel);
            // The text starts 440 px in and ends 130 px before the right edge, leaving room for
            // Close. At a header width of 1118, the label spans x+440 to x+988, and Close starts
            // at xMax-96.
            GUI.Label(new Rect(header.x + 440f, header.y + 8f, header.width - 570f, 18f), FirstNonEmpty(_data.source.name, "Local monster data"), MonsterGuideStyles.SourceLabel);
            GUI.Label(new Rect(header.x + 440f, header.y + 28f, header.width - 570f, 18f), $"Loaded {_data.monsters.Count} monsters | {_data.spawning.rows.Count} spawn rows | {_images.LoadedCount} images", MonsterGuideStyles.SourceLabel);

            if (GUI.Button(new Rect(header.xMax - 96f, header.y + 12f, 78f, 30f), "Close", MonsterGuideStyles.CloseButton))
            {
                _closeAction();
            }
        }

        private string BuildHeaderHint()
        {
            return $"Toggle {_toggleKey()} | Esc closes";
        }

        private void DrawTabs()
        {
            GUILayout.BeginHorizontal();
            DrawTabButton(GuideTab.Spawning, "Spawning");
            DrawTabButton(GuideTab.Monsters, "Monsters");
            DrawTabButton(GuideTab.Notes, "Notes / My Notes");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Clicking the tab that is already active does nothing. A real switch clears keyboard
        /// focus so a field on the old tab doesn't keep taking keys, and it resets TextInputFocused
        /// without waiting for the end of Draw.
        /// </summary>
        private void DrawTabButton(GuideTab tab, string label)
        {
            GUIStyle style = _tab == tab ? MonsterGuideStyles.TabSelected : MonsterGuideStyles.Tab;
            if (GUILayout.Button(label, style, GUILayout.Width(tab == GuideTab.Notes ? 190f : 130f), GUILayout.Height(34f)) && _tab != tab)
            {
                _tab = tab;
                GUI.FocusControl(string.Empty);
                TextInputFocused = false;
            }
        }

        /// <summary>
        /// Missing summary or chance text falls back to fixed wording. The source and attribution
        /// lines appear only when they are set.
        /// </summary>
        private void DrawSpawningTab()
        {
            _spawningScroll = GUILayout.BeginScrollView(_spawningScroll, false, true);
            GUILayout.BeginVertical(MonsterGuideStyles.Panel, GUILayout.ExpandHeight(true));
            GUILayout.Label("Spawning Table", MonsterGuideStyles.SectionTitle);
            GUILayout.Label(FirstNonEmpty(_data.spawning.summary, "Monster picks are grouped by danger tier and current map level."), MonsterGuideStyles.BodyLabel);
            GUILayout.Space(10f);
            DrawSpawningTable();

            GUILayout.Space(OuterPadding);
            GUILayout.Label("Level 3 Replacement Chance", MonsterGuideStyles.SectionTitle);
            GUILayout.Label(FirstNonEmpty(_data.spawning.level3ReplacementChance, "No replacement chance data bundled."), MonsterGuideStyles.BodyLabel);
            GUILayout.Space(8f);
            DrawReplacementPacks();

            GUILayout.Space(16f);
            if (!string.IsNullOrWhiteSpace(_data.source.url))
            {
                GUILayout.Label("Source: " + _data.source.url, MonsterGuideStyles.MicroLabel);
            }

            if (!string.IsNullOrWhiteSpace(_data.source.license))
            {
                GUILayout.Label("Attribution: " + _data.source.license, MonsterGuideStyles.MicroLabel);
            }

            GUILayout.EndVertical();
            GUILayout.EndScrollView();
        }

        private void DrawSpawningTable()
        {
            GUILayout.BeginVertical(MonsterGuideStyles.Table);
            // The header row goes through the same method as the data rows, so the columns share
            // widths and line up.
            DrawSpawningRow("Level", "Lvl. 1 Monsters", "Lvl. 2 Monsters", "Lvl. 3 Monsters", MonsterGuideStyles.TableHeader);
            foreach (SpawningRow row in _data.spawning.rows)
            {
                DrawSpawningRow(row.level, row.level1Monsters.ToString(), row.level2Monsters.ToString(), row.level3Monsters.ToString(), MonsterGuideStyles.TableCell);
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// The columns take 170 + 3 × 190 = 740 px, and the flexible space pushes any extra width
        /// to the right.
        /// </summary>
        private static void DrawSpawningRow(string level, string levelOne, string levelTwo, string levelThree, GUIStyle style)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(level, style, GUILayout.Width(170f), GUILayout.Height(32f));
            GUILayout.Label(levelOne, style, GUILayout.Width(190f), GUILayout.Height(32f));
            GUILayout.Label(levelTwo, style, GUILayout.Width(190f), GUILayout.Height(32f));
            GUILayout.Label(levelThree, style, GUILayout.Width(190f), GUILayout.Height(32f));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void DrawReplacementPacks()
        {
            if (_data.spawning.replacementPacks.Count == 0)
            {
                GUILayout.Label("No replacement pack records are bundled.", MonsterGuideStyles.BodyLabel);
                return;
            }

            // Lays the pills out three per row. With 7 packs, start takes 0, 3 and 6, and the
            // inner bound stops the last row after index 6.
            for (int start = 0; start < _data.spawning.replacementPacks.Count; start += 3)
            {
                GUILayout.BeginHorizontal();
                for (int offset = 0; offset < 3 && start + offset < _data.spawning.replacementPacks.Count; offset++)
                {
                    ReplacementPack pack = _data.spawning.replacementPacks[start + offset];
                    GUILayout.Label($"{pack.count}x {pack.name}", MonsterGuideStyles.Pill, GUILayout.Width(250f), GUILayout.Height(28f));
                }

                GUILayout.EndHorizontal();
                GUILayout.Space(4f);
            }
        }

        private void DrawMonstersTab()
        {
            GUILayout.BeginHorizontal();
            DrawMonsterSidebar();
            GUILayout.Space(10f);
            DrawMonsterDetailPanel();
            GUILayout.EndHorizontal();
        }

        private void DrawMonsterSidebar()
        {
            // The filtered list is rebuilt on every pass from the current search text, so the
            // results update as the user types.
            GUILayout.BeginVertical(MonsterGuideStyles.Sidebar, GUILayout.Width(292f), GUILayout.ExpandHeight(true));
            GUILayout.Label("Monster Index", MonsterGuideStyles.SectionTitle);
            GUI.SetNextControlName(MonsterSearchControl);
            _monsterSearch = GUILayout.TextField(_monsterSearch, MonsterGuideStyles.SearchField, GUILayout.Height(30f));
            GUILayout.Space(8f);

            List<MonsterRecord> filtered = GetFilteredMonsters(_monsterSearch);
            _monsterListScroll = GUILayout.BeginScrollView(_monsterListScroll, false, true);
            foreach (MonsterRecord monster in filtered)
            {
                // Compared ignoring case, in the same way as the id dictionary.
                bool selected = string.Equals(monster.id, _selectedMonsterId, StringComparison.OrdinalIgnoreCase);
                GUIStyle style = selected ? MonsterGuideStyles.MonsterButtonSelected : MonsterGuideStyles.MonsterButton;
                if (GUILayout.Button(monster.name + "    L" + monster.dangerLevel, style, GUILayout.Height(31f)))
                {
                    SelectMonster(monster.id);
                }
            }

            if (filtered.Count == 0)
            {
                GUILayout.Label("No matching monsters.", MonsterGuideStyles.EmptyLabel);
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Keeps monsters whose name contains the search text as a substring, ignoring case. A
        /// blank or whitespace-only search returns every monster in data order.
        /// </summary>
        private List<MonsterRecord> GetFilteredMonsters(string search)
        {
            IEnumerable<MonsterRecord> query = _data.monsters;
            if (!string.IsNullOrWhiteSpace(search))
            {
                query = query.Where(monster => monster.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            return query.ToList();
        }

        private void DrawMonsterDetailPanel()
        {
            GUILayout.BeginVertical(MonsterGuideStyles.Panel, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
            MonsterRecord monster = GetSelectedMonster();
            if (monster == null)
            {
                GUILayout.Label("No monster selected.", MonsterGuideStyles.EmptyLabel);
                // Closing the vertical group before the early return keeps the layout begin and
                // end calls balanced.
                GUILayout.EndVertical();
                return;
            }

            _detailScroll = GUILayout.BeginScrollView(_detailScroll, false, true);
            GUILayout.Label(monster.name, MonsterGuideStyles.MonsterTitle);
            DrawMonsterImage(monster, 180f);
            GUILayout.Space(10f);
            DrawStats(monster);
            GUILayout.Space(12f);
            // Shares one buffer with the notes tab editor, because both edit the selected id.
            DrawNotesEditor(monster.id, 142f);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        private void DrawStats(MonsterRecord monster)
        {
            DrawStatRow("Appearance", monster.appearance);
            DrawStatRow("Danger Level", monster.dangerLevel);
            DrawStatRow("Health", monster.health);
            DrawStatRow("Damage", monster.damage);
            DrawStatRow("Detection", monster.detection);
            DrawStatRow("Strength Breakpoint", monster.strengthBreakpoint);
            DrawStatRow("Strength Breakpoint (Stunned)", monster.strengthBreakpointStunned);
            DrawStatRow("Attacks Crouched Players", monster.attacksCrouchedPlayers);
            DrawStatRow("Orb Size", monster.orbSize);
        }

        private static void DrawStatRow(string label, string value)
        {
            GUILayout.BeginHorizontal(MonsterGuideStyles.StatRow, GUILayout.MinHeight(34f));
            GUILayout.Label(label, MonsterGuideStyles.StatLabel, GUILayout.Width(220f));
            // Blank or whitespace-only values show as "Unknown".
            GUILayout.Label(FirstNonEmpty(value, "Unknown"), MonsterGuideStyles.StatValue, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
        }

        /// <summary>
        /// Reserves a full-width row of fixed height. The texture is drawn inset by 8 px with its
        /// aspect ratio kept, and a placeholder label appears when no texture comes back.
        /// </summary>
        private void DrawMonsterImage(MonsterRecord monster, float height)
        {
            Rect area = GUILayoutUtility.GetRect(1f, height, GUILayout.ExpandWidth(true));
            MonsterGuideStyles.DrawRect(area, new Color(0.03f, 0.045f, 0.05f, 0.96f));
            MonsterGuideStyles.DrawRect(new Rect(area.x, area.yMax - 1f, area.width, 1f), new Color(0.24f, 0.48f, 0.44f, 1f));

            Texture2D texture = _images.GetTexture(monster);
            if (texture == null)
            {
                GUI.Label(area, "No image available", MonsterGuideStyles.PlaceholderLabel);
                return;
            }

            GUI.DrawTexture(new Rect(area.x + 8f, area.y + 8f, area.width - 16f, area.height - 16f), texture, ScaleMode.ScaleToFit, true);
        }

        private void DrawNotesTab()
        {
            GUILayout.BeginHorizontal();
            DrawNotesSidebar();
            GUILayout.Space(10f);
            DrawNotesDetail();
            GUILayout.EndHorizontal();
        }

        private void DrawNotesSidebar()
        {
            GUILayout.BeginVertical(MonsterGuideStyles.Sidebar, GUILayout.Width(292f), GUILayout.ExpandHeight(true));
            GUILayout.Label("My Notes", MonsterGuideStyles.SectionTitle);
            GUI.SetNextControlName(NotesSearchControl);
            _notesSearch = GUILayout.TextField(_notesSearch, MonsterGuideStyles.SearchField, GUILayout.Height(30f));
            GUILayout.Space(8f);

            List<string> noteMonsterIds = GetNoteMonsterIds();
            _notesListScroll = GUILayout.BeginScrollView(_notesListScroll, false, true);
            foreach (string monsterId in noteMonsterIds)
            {
                string display = GetDisplayName(monsterId);
                // An id stays in the list if the search text appears in its display name or in the
                // raw id. A blank search keeps everything.
                if (!string.IsNullOrWhiteSpace(_notesSearch) &&
                    display.IndexOf(_notesSearch, StringComparison.OrdinalIgnoreCase) < 0 &&
                    monsterId.IndexOf(_notesSearch, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                bool selected = string.Equals(monsterId, _selectedMonsterId, StringComparison.OrdinalIgnoreCase);
                bool hasNote = _notes.HasNote(monsterId);
                GUIStyle style = selected ? MonsterGuideStyles.MonsterButtonSelected : MonsterGuideStyles.MonsterButton;
                // The trailing star marks ids for which the notes manager reports a note.
                string label = hasNote ? display + "  *" : display;
                if (GUILayout.Button(label, style, GUILayout.Height(31f)))
                {
                    SelectMonster(monsterId);
                }
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Builds the union of data ids and noted ids in a set that ignores case, so a note stored
        /// under differently cased text adds no duplicate. Ids are sorted by display name, so ids
        /// with no data sort by "id (missing data)". Runs on every pass.
        /// </summary>
        private List<string> GetNoteMonsterIds()
        {
            HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (MonsterRecord monster in _data.monsters)
            {
                ids.Add(monster.id);
            }

            foreach (string id in _notes.GetKnownMonsterIds())
            {
                ids.Add(id);
            }

            List<string> result = ids.ToList();
            result.Sort((left, right) => string.Compare(GetDisplayName(left), GetDisplayName(right), StringComparison.OrdinalIgnoreCase));
            return result;
        }

        private void DrawNotesDetail()
        {
            GUILayout.BeginVertical(MonsterGuideStyles.Panel, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
            // If nothing is selected, the first id in sorted order is picked. When there are none,
            // the title reads "No monster selected" and the editor shows its prompt.
            if (string.IsNullOrWhiteSpace(_selectedMonsterId))
            {
                List<string> ids = GetNoteMonsterIds();
                if (ids.Count > 0)
                {
                    SelectMonster(ids[0]);
                }
            }

            _notesDetailScroll = GUILayout.BeginScrollView(_notesDetailScroll, false, true);
            GUILayout.Label(GetDisplayName(_selectedMonsterId), MonsterGuideStyles.MonsterTitle);
            // Null for ids that exist only in the notes, which leads to the warning branch below.
            MonsterRecord monster = GetSelectedMonster();
            if (monster != null)
            {
                DrawMonsterImage(monster, 130f);
                GUILayout.Space(8f);
                GUILayout.Label("Danger " + monster.dangerLevel + "  |  HP " + monster.health + "  |  Orb " + monster.orbSize, MonsterGuideStyles.BodyLabel);
            }
            else
            {
                GUILayout.Label("This note belongs to a monster id that is not in the current data file. It is kept here so edits to monsters.json do not delete player notes.", MonsterGuideStyles.WarningLabel);
            }

            GUILayout.Space(12f);
            DrawNotesEditor(_selectedMonsterId, 330f);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Calls BeginEditingNotes on every draw, which loads the text only when the id changes. A
        /// changed text area is passed to SetNote at once, and the Save comes later from Update or
        /// the next flush.
        /// </summary>
        private void DrawNotesEditor(string monsterId, float height)
        {
            if (string.IsNullOrWhiteSpace(monsterId))
            {
                GUILayout.Label("Select a monster to write notes.", MonsterGuideStyles.EmptyLabel);
                return;
            }

            BeginEditingNotes(monsterId);
            GUILayout.Label("Player Notes", MonsterGuideStyles.SectionTitle);
            GUI.SetNextControlName(NotesTextControl);
            string next = GUILayout.TextArea(_notesText, MonsterGuideStyles.NotesArea, GUILayout.MinHeight(height), GUILayout.ExpandWidth(true));
            if (!string.Equals(next, _notesText, StringComparison.Ordinal))
            {
                _notesText = next;
                _notes.SetNote(_editingNotesMonsterId, _notesText);
                _notesDirty = true;
                // Every change resets the 0.6 s delay, so a save waits until typing pauses.
                _nextNotesSaveTime = Time.unscaledTime + 0.6f;
            }

            GUILayout.Label(_notesDirty ? "Autosave pending..." : "Notes saved locally.", MonsterGuideStyles.MicroLabel);
        }

        /// <summary>
        /// Reselecting the current id keeps the scroll positions and only makes sure the editor is
        /// bound to it. A new id flushes the old edits first, then resets both detail scrolls.
        /// </summary>
        private void SelectMonster(string monsterId)
        {
            if (string.Equals(monsterId, _selectedMonsterId, StringComparison.OrdinalIgnoreCase))
            {
                BeginEditingNotes(monsterId);
                return;
            }

            FlushNotes();
            _selectedMonsterId = monsterId;
            _detailScroll = Vector2.zero;
            _notesDetailScroll = Vector2.zero;
            BeginEditingNotes(monsterId);
        }

        /// <summary>
        /// Returns early for the id already being edited (ignoring case), so the buffer is not
        /// reloaded each pass and edits in progress survive. Otherwise it saves pending text under
        /// the old id before loading the new one.
        /// </summary>
        private void BeginEditingNotes(string monsterId)
        {
            if (string.Equals(monsterId, _editingNotesMonsterId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            FlushNotes();
            _editingNotesMonsterId = monsterId;
            _notesText = _notes.GetNote(monsterId);
            _notesDirty = false;
        }

        /// <summary>
        /// Returns null when nothing is selected or when the id has no entry in the data.
        /// </summary>
        private MonsterRecord GetSelectedMonster()
        {
            return !string.IsNullOrWhiteSpace(_selectedMonsterId) && _monsterById.TryGetValue(_selectedMonsterId, out MonsterRecord monster)
                ? monster
                : null;
        }

        /// <summary>
        /// Known ids show the monster's name. Unknown ids show the raw id with "(missing data)"
        /// appended, and a blank id shows a fixed message.
        /// </summary>
        private string GetDisplayName(string monsterId)
        {
            if (string.IsNullOrWhiteSpace(monsterId))
            {
                return "No monster selected";
            }

            return _monsterById.TryGetValue(monsterId, out MonsterRecord monster)
                ? monster.name
                : monsterId + " (missing data)";
        }

        /// <summary>
        /// Size is min(default, max(floor, screen − 28)). On a 1280×720 screen that gives a width
        /// of min(1120, 1252) = 1120 and a height of min(760, 692) = 692. On a screen 300 px wide
        /// the floor gives 360, which is wider than the screen.
        /// </summary>
        private void EnsureWindowRect()
        {
            float width = Mathf.Min(DefaultWidth, Mathf.Max(360f, Screen.width - 28f));
            float height = Mathf.Min(DefaultHeight, Mathf.Max(320f, Screen.height - 28f));

            if (_windowRect.width <= 0f || _windowRect.height <= 0f)
            {
                // Centres the window only on the first call. Later calls keep the position, resize
                // the window and clamp it.
                _windowRect = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
                return;
            }

            _windowRect.width = width;
            _windowRect.height = height;
            _windowRect = ClampWindow(_windowRect);
        }

        /// <summary>
        /// Keeps a 14 px margin on each side. With a 1280-wide screen and a 1120-wide window, x is
        /// held within 14 to 146. When the window does not fit, the Max call pins x at 14.
        /// </summary>
        private static Rect ClampWindow(Rect rect)
        {
            rect.x = Mathf.Clamp(rect.x, OuterPadding, Mathf.Max(OuterPadding, Screen.width - rect.width - OuterPadding));
            rect.y = Mathf.Clamp(rect.y, OuterPadding, Mathf.Max(OuterPadding, Screen.height - rect.height - OuterPadding));
            return rect;
        }

        private static void DrawBackdrop()
        {
            // Covers the whole screen with 58 % opaque black behind the window.
            MonsterGuideStyles.DrawRect(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.58f));
        }

        /// <summary>
        /// Whitespace-only strings count as empty and get the fallback.
        /// </summary>
        private static string FirstNonEmpty(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }
}
