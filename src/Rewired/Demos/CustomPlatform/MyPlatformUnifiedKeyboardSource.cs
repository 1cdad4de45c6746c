/*
 * Feeds Rewired a keyboard whose key states come from Unity's Input class. On initialization it
 * installs a small label map. Every Update it polls each KeyboardKeyCode and reports whether that
 * key is held.
 */
using UnityEngine;
using Rewired.Platforms.Custom;

namespace Rewired.Demos.CustomPlatform {
    public class MyPlatformUnifiedKeyboardSource : CustomPlatformUnifiedKeyboardSource {

        /// <summary>
        /// Cached once, because Enum.GetValues builds a new array on each call and Update would
        /// otherwise allocate every frame.
        /// </summary>
        private static readonly KeyboardKeyCode[] keyCodes = (KeyboardKeyCode[])System.Enum.GetValues(typeof(KeyboardKeyCode));

        protected override void OnInitialize() {
            base.OnInitialize();

            // Set a key property map
            KeyPropertyMap map = new KeyPropertyMap();
            // One key is set singly and three through the array overload. Only A–D receive labels
            // here.
            map.Set(new KeyPropertyMap.Key { keyCode = KeyboardKeyCode.A, label = "[A]" });
            map.Set(new KeyPropertyMap.Key[] {
                new KeyPropertyMap.Key { keyCode = KeyboardKeyCode.B, label = "[B]" },
                new KeyPropertyMap.Key { keyCode = KeyboardKeyCode.C, label = "[C]" },
                new KeyPropertyMap.Key { keyCode = KeyboardKeyCode.D, label = "[D]" }
            });
            this.keyPropertyMap = map;
        }

        protected override void Update() {
            // Get all key states
            for (int i = 0; i < keyCodes.Length; i++) {
                // The cast keeps the integer, so each KeyboardKeyCode is read as the Unity KeyCode
                // with the same number.
                SetKeyValue(keyCodes[i], Input.GetKey((KeyCode)keyCodes[i]));
            }
        }
    }
}
