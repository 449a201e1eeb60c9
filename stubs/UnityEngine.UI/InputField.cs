/*
 * Stand-in for the Unity UI package (UnityEngine.UI), which can't run here. Only InputField, the
 * game text field that HotkeyInput looks up by name; the host sets isFocused to play a focused
 * field such as the game's chat.
 */
namespace UnityEngine.UI
{
    public class InputField : Behaviour
    {
        public bool isFocused { get; set; }
    }
}
