/*
 * Stand-in for the Unity engine (UnityEngine), which can't run here: only the types and members
 * that MonsterGuide calls, plus public setters that let a host (the example program or a test)
 * play the engine's part: which keys are down this frame, the time, the screen size. Objects
 * register when created so that Resources.FindObjectsOfTypeAll finds them, and Destroy removes
 * them. Textures decode PNG and JPEG through StbImageSharp; nothing is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// The keys MonsterGuide names. A–Z, Alpha0–9 and F1–F15 are each contiguous, as the add-on's
    /// virtual key mapping expects.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace, Tab, Return, Escape, Space, PageUp, PageDown, End, Home,
        LeftArrow, UpArrow, RightArrow, DownArrow, Insert, Delete,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        /// <summary>
        /// Host side: the keys that are down in the current frame, replacing the last frame's.
        /// </summary>
        public static void SetKeysDown(params KeyCode[] keys)
        {
            KeysDown.Clear();
            KeysDown.UnionWith(keys);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since start, moved on by the host.
        /// </summary>
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 1,
        DontUnloadUnusedAsset = 2
    }

    public class Object
    {
        /// <summary>
        /// Every object that has been created and not destroyed.
        /// </summary>
        private static readonly List<Object> LiveObjects = new List<Object>();

        public Object()
        {
            LiveObjects.Add(this);
        }

        public string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            LiveObjects.Remove(obj);
        }

        internal static Object[] FindAll(Type type)
        {
            return LiveObjects.Where(type.IsInstanceOfType).ToArray();
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Returns the live objects of the type, derived types included.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindAll(type);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeInHierarchy => true;

        /// <summary>
        /// Creates the component on this object and sends it Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        /// <summary>
        /// Calls the parameterless method of that name, of any access, on each component that has
        /// one; this is how the engine sends Awake, Start, Update, OnGUI and OnDestroy.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in _components.ToArray())
            {
                Call(component, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum ScaleMode
    {
        ScaleToFit
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>
    /// Nothing is rendered, so a texture keeps its size and name but not its pixels.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Decodes PNG or JPEG bytes and takes their size; false when the bytes don't decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public static Vector2 zero => new Vector2();
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
