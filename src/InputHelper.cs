using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Keyboard reads and text for key bindings shared by the input controller and the key
    /// binding screens.
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Which of a game key's two binds to show; Bind1First falls back to Bind2 when Bind1 is
        /// not set.
        /// </summary>
        public enum ShowBind
        {
            Bind1First,
            Bind1,
            Bind2
        }

        /// <summary>
        /// Every keyboard and mouse key code, without None, the joystick buttons and the wheel codes
        /// (Less, Greater), which the input controller registers on its own.
        /// </summary>
        public static readonly KeyCode[] _allKeyCodes = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
            .Distinct()
            .Where(k => k != KeyCode.None && k != KeyCode.Less && k != KeyCode.Greater && !k.ToString().StartsWith("Joystick"))
            .ToArray();

        private const string NotSetText = "--";

        /// <summary>
        /// The left Ctrl, Alt and Shift also read their right-hand twin, so binds made with the left
        /// key work with either.
        /// </summary>
        public static bool GetKey(KeyCode keyCode)
        {
            return Input.GetKey(keyCode) || (TryGetRightTwin(keyCode, out var twin) && Input.GetKey(twin));
        }

        public static bool GetKeyDown(KeyCode keyCode)
        {
            return Input.GetKeyDown(keyCode) || (TryGetRightTwin(keyCode, out var twin) && Input.GetKeyDown(twin));
        }

        public static bool GetKeyUp(KeyCode keyCode)
        {
            return Input.GetKeyUp(keyCode) || (TryGetRightTwin(keyCode, out var twin) && Input.GetKeyUp(twin));
        }

        /// <summary>
        /// Two binds are equal when they hold the same keys, in any order.
        /// </summary>
        public static bool EqualBinds<T>(List<T> a, List<T> b)
        {
            return a.Count == b.Count && a.All(b.Contains) && b.All(a.Contains);
        }

        public static bool IsNotSet(List<KeyCode> keys)
        {
            return keys.Count == 0 || (keys.Count == 1 && keys[0] == KeyCode.None);
        }

        public static bool IsNotSet(List<ControllerAction> actions)
        {
            return actions.Count == 0 || (actions.Count == 1 && actions[0] == ControllerAction.None);
        }

        /// <summary>
        /// The keys of a game key's bind as text for the current input mode, joined with " + "
        /// (keyboard binds end with the bind of the key that must be held with it), or "--".
        /// </summary>
        public static string LocalizeGameKey(string keyId, ShowBind showBind)
        {
            var input = SingletonMonoBehaviour<InputController>.Instance;
            var key = input.GetKey(keyId);
            if (key == null)
            {
                return NotSetText;
            }

            if (input.Mode == InputController.InputMode.Controller)
            {
                var actions = ChooseBind(key.ControllerBind1, key.ControllerBind2, showBind);
                return IsNotSet(actions)
                    ? NotSetText
                    : string.Join(" + ", actions.Select(a => LocalizeOrName("ui.controller." + a, a.ToString())));
            }

            var keys = new List<KeyCode>(ChooseBind(key.Bind1, key.Bind2, showBind));
            if (IsNotSet(keys))
            {
                return NotSetText;
            }

            if (!string.IsNullOrEmpty(key.Record.OtherKeyIdToPress))
            {
                var other = input.GetKey(key.Record.OtherKeyIdToPress);
                keys.AddRange(other.Bind1.Count > 0 ? other.Bind1 : other.Bind2);
            }

            return string.Join(" + ", keys.Select(GetKeyCodeLoc));
        }

        /// <summary>
        /// The localized name of a key ("ui.keycode.&lt;KeyCode&gt;"), or its plain name when the
        /// table has none (digits without their "Alpha" prefix).
        /// </summary>
        public static string GetKeyCodeLoc(KeyCode keyCode)
        {
            var name = keyCode.ToString();
            return LocalizeOrName("ui.keycode." + name, name.StartsWith("Alpha") ? name.Substring(5) : name);
        }

        /// <summary>
        /// Key names are put into texts wrapped in colour tags, so the text must read rich text.
        /// </summary>
        public static void AdjustTextForHotkeys(TextMeshProUGUI text)
        {
            text.richText = true;
        }

        /// <summary>
        /// One of the eight directions for a stick or key axis, by 45-degree sectors (positive y is
        /// Up); None for a zero axis.
        /// </summary>
        public static Direction GetDirectionFromAxis(Vector2 axis)
        {
            if (axis == Vector2.zero)
            {
                return Direction.None;
            }

            var sector = (int)MathF.Round(MathF.Atan2(axis.y, axis.x) / (MathF.PI / 4f));
            switch ((sector + 8) % 8)
            {
                case 0: return Direction.Right;
                case 1: return Direction.RightUp;
                case 2: return Direction.Up;
                case 3: return Direction.LeftUp;
                case 4: return Direction.Left;
                case 5: return Direction.LeftDown;
                case 6: return Direction.Down;
                default: return Direction.RightDown;
            }
        }

        /// <summary>
        /// Up, Down, Left or Right by the stronger component of the axis; None for a zero axis.
        /// </summary>
        public static Direction GetDirectionFromAxis4Sides(Vector2 axis)
        {
            if (axis == Vector2.zero)
            {
                return Direction.None;
            }

            if (Mathf.Abs(axis.x) >= Mathf.Abs(axis.y))
            {
                return axis.x > 0 ? Direction.Right : Direction.Left;
            }

            return axis.y > 0 ? Direction.Up : Direction.Down;
        }

        private static List<T> ChooseBind<T>(List<T> bind1, List<T> bind2, ShowBind showBind)
        {
            if (showBind == ShowBind.Bind2)
            {
                return bind2;
            }

            var bind1NotSet = bind1.Count == 0 || (bind1.Count == 1 && EqualityComparer<T>.Default.Equals(bind1[0], default));
            return showBind == ShowBind.Bind1First && bind1NotSet ? bind2 : bind1;
        }

        private static string LocalizeOrName(string tag, string name)
        {
            return Localization.HasKey(tag) ? Localization.Get(tag) : name;
        }

        private static bool TryGetRightTwin(KeyCode keyCode, out KeyCode twin)
        {
            switch (keyCode)
            {
                case KeyCode.LeftControl: twin = KeyCode.RightControl; return true;
                case KeyCode.LeftAlt: twin = KeyCode.RightAlt; return true;
                case KeyCode.LeftShift: twin = KeyCode.RightShift; return true;
                default: twin = KeyCode.None; return false;
            }
        }
    }
}
