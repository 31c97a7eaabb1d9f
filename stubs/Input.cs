// Stand-in for the engine's input: keys, buttons, axes and the pointer, as the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftBracket, RightBracket,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPlus, KeypadMinus, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        Joystick1Button0, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4,
        Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
        Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14,
        Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector3 lastMouse;

        public static Vector3 mousePosition { get; set; }

        // The host's side: a key goes down on the next frame and stays held until released.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        internal static void EndFrame()
        {
            down.Clear();
            lastMouse = mousePosition;
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            axes.Clear();
            mousePosition = lastMouse = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }

        public static float GetAxis(string name)
        {
            axes.TryGetValue(name, out var value);
            if (value != 0) return value;
            switch (name)
            {
                // Keyboard axes jump straight to -1, 0 or 1 here, while the engine's default
                // Horizontal and Vertical axes ramp toward those values over several frames.
                case "Horizontal": return Keys(KeyCode.D, KeyCode.RightArrow) - Keys(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Keys(KeyCode.W, KeyCode.UpArrow) - Keys(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return (mousePosition.x - lastMouse.x) * 0.1f;
                case "Mouse Y": return (mousePosition.y - lastMouse.y) * 0.1f;
            }
            // An unknown axis name gives 0 here, while the engine throws an ArgumentException for
            // an axis that is not set up.
            return 0;
        }

        static float Keys(KeyCode a, KeyCode b) { return held.Contains(a) || held.Contains(b) ? 1 : 0; }
    }
}
