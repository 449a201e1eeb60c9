/*
 * Stand-in for the engine's immediate-mode GUI (IMGUI), which can't run here. It draws nothing and
 * lays nothing out: each pass records, in order, the text of every label, button and text field
 * and the name and size of every texture drawn, for the host to print. The host starts each pass
 * with the input it carries: one button click, matched by the button's text, and one text
 * typed into the field whose control name matches, which also takes keyboard focus.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle textArea = new GUIStyle();
        public GUIStyle window = new GUIStyle();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly List<string> DrawnItems = new List<string>();
        private static string _click;
        private static string _typedControl;
        private static string _typedText;
        private static string _nextControlName;
        private static string _focusedControl = string.Empty;

        public static GUISkin skin { get; } = new GUISkin();
        public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Host side: what the current pass drew, in order.
        /// </summary>
        public static IReadOnlyList<string> Drawn => DrawnItems;

        /// <summary>
        /// Host side: starts a pass, clearing what the last one drew. A click or typed text left
        /// unused by the last pass is dropped.
        /// </summary>
        public static void StartPass(string click = null, string typedControl = null, string typedText = null)
        {
            DrawnItems.Clear();
            _click = click;
            _typedControl = typedControl;
            _typedText = typedText;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            DrawnItems.Add("label: " + text);
        }

        /// <summary>
        /// True once, for the first button drawn with the clicked text.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            DrawnItems.Add("button: " + text);
            if (_click == null || _click != text)
            {
                return false;
            }

            _click = null;
            return true;
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            DrawnItems.Add($"texture: {image.name} {image.width}x{image.height}");
        }

        /// <summary>
        /// Draws the window's contents at once; the window never moves.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }

        public static void SetNextControlName(string name)
        {
            _nextControlName = name;
        }

        public static string GetNameOfFocusedControl()
        {
            return _focusedControl;
        }

        public static void FocusControl(string name)
        {
            _focusedControl = name ?? string.Empty;
        }

        /// <summary>
        /// A text field or area: returns the typed text once, and takes focus, when its control
        /// name is the one typed into; otherwise returns the text unchanged.
        /// </summary>
        internal static string TextControl(string text)
        {
            string controlName = _nextControlName ?? string.Empty;
            _nextControlName = null;
            if (_typedControl != null && _typedControl == controlName)
            {
                text = _typedText;
                _focusedControl = controlName;
                _typedControl = null;
            }

            DrawnItems.Add($"field {controlName}: {text}");
            return text;
        }
    }

    /// <summary>
    /// Layout calls keep no layout: groups and spaces do nothing, and controls go to GUI.
    /// </summary>
    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Label(default, text, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(default, text, style);
        }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.TextControl(text);
        }

        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.TextControl(text);
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption MinHeight(float minHeight)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// With no layout, the rect is the size asked for, at the origin.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            return new Rect(0f, 0f, width, height);
        }
    }
}
