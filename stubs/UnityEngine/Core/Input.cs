// Stand-in for the engine's Input and KeyCode: keys and the mouse as the host sets them, for one frame or held across frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Less = 60,
        Greater = 62,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    /// <summary>
    /// A key pressed by the host (PressKey) is down during the next Step and up after it; a held key
    /// (HoldKey) stays down across frames until ReleaseKey, and is up in the frame after that.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _queued = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _queuedHolds = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _queuedReleases = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _tapped = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool anyKeyDown => _down.Count > 0;

        public static void PressKey(KeyCode key)
        {
            _queued.Add(key);
        }

        public static void HoldKey(KeyCode key)
        {
            _queuedHolds.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            _queuedReleases.Add(key);
        }

        public static bool IsHeld(KeyCode key) => _held.Contains(key) || _queuedHolds.Contains(key);

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => 0f;

        // Keys pressed for one frame and those let go come up; new presses and holds go down. A key
        // pressed for one frame comes up before a held key is let go, as a click ends under a held Ctrl.
        internal static void BeginFrame()
        {
            _up.UnionWith(_tapped);
            if (_tapped.Count == 0)
            {
                _up.UnionWith(_queuedReleases);
                _queuedReleases.Clear();
            }
            _up.IntersectWith(_held);
            _held.ExceptWith(_up);
            _tapped.Clear();
            _down.UnionWith(_queued);
            _down.UnionWith(_queuedHolds);
            _down.ExceptWith(_held);
            _held.UnionWith(_down);
            _tapped.UnionWith(_queued);
            _tapped.IntersectWith(_down);
            _tapped.ExceptWith(_queuedHolds);
            _queued.Clear();
            _queuedHolds.Clear();
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
        }

        internal static void Reset()
        {
            _queued.Clear();
            _queuedHolds.Clear();
            _queuedReleases.Clear();
            _tapped.Clear();
            _held.Clear();
            _down.Clear();
            _up.Clear();
            mousePosition = Vector3.zero;
            UnityEngine.EventSystems.HostInput.Reset();
        }
    }
}
