/*
 * The guide's tabs and the IMGUI styles that MonsterGuideUI draws with. Ensure builds every style
 * once from the current GUI skin: dark panels and rows, light text and the teal accent of the
 * header, each background a one-pixel texture. DrawRect fills a rectangle with one colour.
 */
using UnityEngine;

namespace EvreVan.REPO.MonsterGuide
{
    internal enum GuideTab
    {
        Spawning,
        Monsters,
        Notes
    }

    internal static class MonsterGuideStyles
    {
        private static readonly Color TextColor = new Color(0.86f, 0.92f, 0.9f, 1f);
        private static readonly Color MutedTextColor = new Color(0.58f, 0.68f, 0.66f, 1f);
        private static readonly Color AccentColor = new Color(0.26f, 0.72f, 0.62f, 1f);
        private static readonly Color WarningColor = new Color(0.95f, 0.68f, 0.3f, 1f);
        private static readonly Color WindowColor = new Color(0.04f, 0.07f, 0.08f, 0.98f);
        private static readonly Color PanelColor = new Color(0.06f, 0.1f, 0.11f, 0.96f);
        private static readonly Color RowColor = new Color(0.09f, 0.14f, 0.15f, 1f);
        private static readonly Color SelectedColor = new Color(0.14f, 0.36f, 0.32f, 1f);
        private static readonly Color FieldColor = new Color(0.03f, 0.045f, 0.05f, 0.96f);

        /// <summary>
        /// White, so that GUI.backgroundColor alone gives DrawRect's colour.
        /// </summary>
        private static GUIStyle _fill;

        internal static GUIStyle Window;
        internal static GUIStyle Title;
        internal static GUIStyle MicroLabel;
        internal static GUIStyle SourceLabel;
        internal static GUIStyle CloseButton;
        internal static GUIStyle Tab;
        internal static GUIStyle TabSelected;
        internal static GUIStyle Panel;
        internal static GUIStyle Sidebar;
        internal static GUIStyle Table;
        internal static GUIStyle TableHeader;
        internal static GUIStyle TableCell;
        internal static GUIStyle Pill;
        internal static GUIStyle SectionTitle;
        internal static GUIStyle BodyLabel;
        internal static GUIStyle SearchField;
        internal static GUIStyle MonsterButton;
        internal static GUIStyle MonsterButtonSelected;
        internal static GUIStyle EmptyLabel;
        internal static GUIStyle MonsterTitle;
        internal static GUIStyle StatRow;
        internal static GUIStyle StatLabel;
        internal static GUIStyle StatValue;
        internal static GUIStyle PlaceholderLabel;
        internal static GUIStyle WarningLabel;
        internal static GUIStyle NotesArea;

        /// <summary>
        /// Builds the styles on the first call, which must come from OnGUI, where GUI.skin is
        /// available; later calls do nothing.
        /// </summary>
        internal static void Ensure()
        {
            if (_fill != null)
            {
                return;
            }

            GUISkin skin = GUI.skin;
            _fill = Make(skin.box, 0, TextColor, new Color(1f, 1f, 1f, 1f));
            Window = Make(skin.window, 14, TextColor, WindowColor);
            Title = Make(skin.label, 22, AccentColor, null);
            MicroLabel = Make(skin.label, 11, MutedTextColor, null);
            SourceLabel = Make(skin.label, 12, MutedTextColor, null);
            CloseButton = Make(skin.button, 14, TextColor, SelectedColor);
            Tab = Make(skin.button, 14, MutedTextColor, RowColor);
            TabSelected = Make(skin.button, 14, TextColor, SelectedColor);
            Panel = Make(skin.box, 14, TextColor, PanelColor);
            Sidebar = Make(skin.box, 14, TextColor, PanelColor);
            Table = Make(skin.box, 14, TextColor, FieldColor);
            TableHeader = Make(skin.label, 13, AccentColor, RowColor);
            TableCell = Make(skin.label, 14, TextColor, null);
            Pill = Make(skin.box, 13, TextColor, SelectedColor);
            SectionTitle = Make(skin.label, 17, AccentColor, null);
            BodyLabel = Make(skin.label, 14, TextColor, null);
            SearchField = Make(skin.textField, 14, TextColor, FieldColor);
            MonsterButton = Make(skin.button, 14, TextColor, RowColor);
            MonsterButtonSelected = Make(skin.button, 14, TextColor, SelectedColor);
            EmptyLabel = Make(skin.label, 14, MutedTextColor, null);
            MonsterTitle = Make(skin.label, 24, TextColor, null);
            StatRow = Make(skin.box, 14, TextColor, RowColor);
            StatLabel = Make(skin.label, 14, MutedTextColor, null);
            StatValue = Make(skin.label, 14, TextColor, null);
            PlaceholderLabel = Make(skin.label, 14, MutedTextColor, null);
            WarningLabel = Make(skin.label, 14, WarningColor, null);
            NotesArea = Make(skin.textArea, 14, TextColor, FieldColor);
        }

        /// <summary>
        /// Tints the white fill style's background with the colour for this one draw.
        /// </summary>
        internal static void DrawRect(Rect rect, Color color)
        {
            Color previous = GUI.backgroundColor;
            GUI.backgroundColor = color;
            GUI.Box(rect, GUIContent.none, _fill);
            GUI.backgroundColor = previous;
        }

        /// <summary>
        /// Copies the skin's style with a font size and text colour; a null background keeps the
        /// skin's own.
        /// </summary>
        private static GUIStyle Make(GUIStyle source, int fontSize, Color textColor, Color? background)
        {
            GUIStyle style = new GUIStyle(source) { fontSize = fontSize };
            style.normal.textColor = textColor;
            if (background.HasValue)
            {
                Texture2D texture = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
                texture.SetPixel(0, 0, background.Value);
                texture.Apply();
                style.normal.background = texture;
            }

            return style;
        }
    }
}
