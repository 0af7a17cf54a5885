// Stand-in for Unity's input: UnityEngine.Input and the Input System's Keyboard and Mouse, driven by the host.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Space, Return, Tab, Backspace, Delete,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private enum Op { Down, Up, Press }

        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly List<KeyCode> down = new List<KeyCode>();
        private static readonly List<KeyCode> up = new List<KeyCode>();
        private static readonly List<KeyCode> releaseNext = new List<KeyCode>();
        private static readonly List<(KeyCode key, Op op)> pending = new List<(KeyCode, Op)>();
        private static Vector2 mousePixels, lastFramePixels, frameDelta;
        private static float pendingScroll, frameScroll;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>"Mouse ScrollWheel" (0.1 per notch), "Mouse X" and "Mouse Y" (0.1 per pixel moved this frame).</summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse ScrollWheel": return frameScroll * 0.1f;
                case "Mouse X": return frameDelta.x * 0.1f;
                case "Mouse Y": return frameDelta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static bool GetMouseButtonInternal(int button) => held.Contains(MouseKey(button));
        internal static bool GetMouseButtonDownInternal(int button) => down.Contains(MouseKey(button));
        internal static bool GetMouseButtonUpInternal(int button) => up.Contains(MouseKey(button));
        internal static KeyCode MouseKey(int button) => button == 0 ? KeyCode.Mouse0 : button == 1 ? KeyCode.Mouse1 : KeyCode.Mouse2;
        internal static bool IsMouseKey(KeyCode k) => k == KeyCode.Mouse0 || k == KeyCode.Mouse1 || k == KeyCode.Mouse2;

        internal static Vector2 MouseDelta => frameDelta;
        internal static float ScrollNotches => frameScroll;
        internal static IReadOnlyList<KeyCode> KeysDown => down;
        internal static Vector2 MouseGuiPosition => new Vector2(mousePixels.x, Screen.height - mousePixels.y);
        internal static void SetMouseGuiPosition(Vector2 p) => mousePixels = new Vector2(p.x, Screen.height - p.y);

        internal static void QueueDown(KeyCode key) => pending.Add((key, Op.Down));
        internal static void QueueUp(KeyCode key) => pending.Add((key, Op.Up));
        internal static void QueuePress(KeyCode key) => pending.Add((key, Op.Press));
        internal static void QueueScroll(float notches) => pendingScroll += notches;

        internal static char CharacterOf(KeyCode k)
        {
            string n = k.ToString();
            if (n.Length == 1)
            {
                bool shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
                return shift ? n[0] : char.ToLowerInvariant(n[0]);
            }
            if (n.Length == 6 && n.StartsWith("Alpha")) return n[5];
            return k == KeyCode.Space ? ' ' : '\0';
        }

        /// <summary>Applies what the host queued since the last frame: a pressed key is down for this frame and up at the next.</summary>
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode k in releaseNext) Lift(k);
            releaseNext.Clear();
            foreach (var (key, op) in pending)
            {
                if (op == Op.Up)
                {
                    Lift(key);
                    continue;
                }
                if (!held.Add(key)) continue;
                down.Add(key);
                if (op == Op.Press) releaseNext.Add(key);
            }
            pending.Clear();
            frameScroll = pendingScroll;
            pendingScroll = 0f;
            frameDelta = mousePixels - lastFramePixels;
        }

        internal static void EndFrame() => lastFramePixels = mousePixels;

        private static void Lift(KeyCode k)
        {
            if (held.Remove(k)) up.Add(k);
        }
    }

    /// <summary>The host's handle on input. Keys by Unity KeyCode or Input System Key name ("F5", "Escape", "X", "Digit1", "Alpha1", "LeftShift", ...).
    /// Changes take effect at the start of the next frame.</summary>
    public static class InputSimulator
    {
        /// <summary>Key down for one frame, up at the next.</summary>
        public static void Press(string key) => Input.QueuePress(ParseKey(key));
        public static void Hold(string key) => Input.QueueDown(ParseKey(key));
        public static void Release(string key) => Input.QueueUp(ParseKey(key));

        /// <summary>Button 0 left, 1 right, 2 middle.</summary>
        public static void MouseButton(int button, bool down)
        {
            if (down) Input.QueueDown(Input.MouseKey(button));
            else Input.QueueUp(Input.MouseKey(button));
        }

        /// <summary>Turns the mouse wheel by that many notches (positive up) on the next frame.</summary>
        public static void Scroll(float notches) => Input.QueueScroll(notches);

        public static KeyCode ParseKey(string name)
        {
            string n = (name ?? "").Trim();
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            if (n.Length > 0 && !char.IsDigit(n[0]) && n.IndexOf(',') < 0)
            {
                if (Enum.TryParse(n, true, out KeyCode code)) return code;
                if (Enum.TryParse(n, true, out Key key) && key != Key.None) return KeyMap.ToKeyCode(key);
            }
            throw new ArgumentException("Unknown key: " + name);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Space, Enter, Tab, Backspace, Delete,
        LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow
    }

    internal static class KeyMap
    {
        private static readonly Dictionary<Key, KeyCode> map = new Dictionary<Key, KeyCode>();

        internal static KeyCode ToKeyCode(Key key)
        {
            if (map.TryGetValue(key, out KeyCode code)) return code;
            string n = key.ToString();
            if (n.StartsWith("Digit")) n = "Alpha" + n.Substring(5);
            else if (n == "Enter") n = "Return";
            else if (n.EndsWith("Ctrl")) n = n.Substring(0, n.Length - 4) + "Control";
            code = Enum.TryParse(n, out KeyCode c) ? c : KeyCode.None;
            map[key] = code;
            return code;
        }
    }

    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> controls = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!controls.TryGetValue(key, out KeyControl c)) controls[key] = c = new KeyControl(key);
                return c;
            }
        }

        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl qKey => this[Key.Q];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        /// <summary>Wheel movement this frame, 120 per notch (positive up).</summary>
        public Vector2Control scroll { get; } = new Vector2Control(() => new Vector2(0f, Input.ScrollNotches * 120f));
        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
        public ButtonControl rightButton { get; } = new ButtonControl(KeyCode.Mouse1);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private readonly KeyCode code;

        internal ButtonControl(KeyCode code) { this.code = code; }

        public bool isPressed => Input.GetKey(code);
        public bool wasPressedThisFrame => Input.GetKeyDown(code);
        public bool wasReleasedThisFrame => Input.GetKeyUp(code);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base(KeyMap.ToKeyCode(key)) { }
    }

    public class Vector2Control
    {
        private readonly Func<Vector2> read;

        internal Vector2Control(Func<Vector2> read) { this.read = read; }

        public Vector2 ReadValue() => read();
    }
}
