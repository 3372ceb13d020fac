// Stand-in for the Unity engine (not Unity's code): Input (keyboard and two pads read by name) and KeyCode.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<int> held = new HashSet<int>();
        private static readonly HashSet<int> down = new HashSet<int>();
        private static readonly HashSet<int> up = new HashSet<int>();
        private static readonly Dictionary<int, Queue<bool>> queued = new Dictionary<int, Queue<bool>>();
        private static readonly float[,] axes = new float[2, 12];

        public static bool GetKey(KeyCode key) { return held.Contains((int)key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains((int)key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains((int)key); }
        public static bool anyKeyDown { get { return down.Count > 0; } }

        // "PAD n AXIS i" (n 0 or 1, i 0-11), a trailing " INV" inverts it.
        public static float GetAxis(string axisName)
        {
            var name = axisName ?? "";
            bool inv = name.EndsWith(" INV", StringComparison.Ordinal);
            if (inv) name = name.Substring(0, name.Length - 4);
            // This stub accepts any name of this form and returns the stored value as is. Unity
            // reads only axes set up in the Input Manager and applies their settings, such as the
            // dead zone.
            if (!Parse(name, "AXIS", 12, out int pad, out int axis))
                throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            return inv ? -axes[pad, axis] : axes[pad, axis];
        }

        // "PAD n BUTTON i" (n 0 or 1, i 0-19).
        public static bool GetButton(string buttonName) { return held.Contains(Button(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return down.Contains(Button(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return up.Contains(Button(buttonName)); }

        private static int Button(string name)
        {
            // Buttons are also found by this name pattern here, not by Input Manager entries as in
            // Unity.
            if (!Parse(name ?? "", "BUTTON", 20, out int pad, out int button))
                throw new ArgumentException("Input Button " + name + " is not setup.");
            return ButtonCode(pad, button);
        }

        private static bool Parse(string name, string kind, int count, out int pad, out int index)
        {
            pad = index = 0;
            var parts = name.Split(' ');
            return parts.Length == 4 && parts[0] == "PAD" && parts[2] == kind
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out pad) && pad >= 0 && pad < 2
                && int.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out index) && index >= 0 && index < count;
        }

        // ---- host side ----
        internal static int ButtonCode(int pad, int button) { return 100000 + pad * 100 + button; }

        // A Tap queues a press for the next frame and a release for the frame after.
        internal static void Queue(int code, bool press, bool tap)
        {
            if (!queued.TryGetValue(code, out var q)) queued[code] = q = new Queue<bool>();
            q.Enqueue(press);
            if (tap) q.Enqueue(false);
        }

        internal static void SetAxis(int pad, int axis, float value) { axes[pad, axis] = value; }

        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var pair in queued)
            {
                if (pair.Value.Count == 0) continue;
                bool press = pair.Value.Dequeue();
                if (press && held.Add(pair.Key)) down.Add(pair.Key);
                if (!press && held.Remove(pair.Key)) up.Add(pair.Key);
            }
        }

        internal static void Clear()
        {
            held.Clear(); down.Clear(); up.Clear(); queued.Clear();
            Array.Clear(axes, 0, axes.Length);
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }
}
