// Stand-in for Rewired: the custom-platform keyboard source and KeyboardKeyCode that the plug-in's demo MyPlatformUnifiedKeyboardSource builds on.
using System;
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>
    /// Same numbers as the engine's KeyCode for the same keys.
    /// </summary>
    public enum KeyboardKeyCode
    {
        A = 97,
        B = 98,
        C = 99,
        D = 100
    }
}

namespace Rewired.Platforms.Custom
{
    public abstract class CustomPlatformUnifiedKeyboardSource
    {
        private readonly Dictionary<KeyboardKeyCode, bool> _keyValues = new Dictionary<KeyboardKeyCode, bool>();

        protected KeyPropertyMap keyPropertyMap { get; set; }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void Update()
        {
        }

        protected void SetKeyValue(KeyboardKeyCode keyCode, bool value)
        {
            _keyValues[keyCode] = value;
        }

        /// <summary>
        /// Labels of keys, one per key code.
        /// </summary>
        public class KeyPropertyMap
        {
            private readonly Dictionary<KeyboardKeyCode, Key> _keys = new Dictionary<KeyboardKeyCode, Key>();

            public void Set(Key key)
            {
                _keys[key.keyCode] = key;
            }

            public void Set(Key[] keys)
            {
                foreach (var key in keys)
                {
                    Set(key);
                }
            }

            public struct Key
            {
                public KeyboardKeyCode keyCode;
                public string label;
            }
        }
    }
}
