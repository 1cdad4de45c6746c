/*
 * Reads player input, from controllers through Rewired and from keyboard and mouse through Unity
 * Input, and reports each configured game key by id as held, just pressed or just released, or as
 * a 2D axis. Awake builds one GameKey per keybinding record and one Keymap per distinct layout,
 * plus an empty-string default layout. Each frame, when auto-detect is on, Update first switches
 * the mode from whichever device was used, then lets every Keymap sample the devices and store
 * that frame's states. A Keymap's lookup table is built for one mode, so ChangeWorkMode and
 * RaiseKeyChange rebuild it through Recalculate before later frames sample with it. The public
 * queries read those stored states, or with raw set they ask the devices directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// Scene-wide singleton that owns every Keymap and the current input mode; other code reaches
    /// it through the singleton Instance.
    /// </summary>
    public class InputController : SingletonMonoBehaviour<InputController>
    {
        /// <summary>
        /// Auto-detection only ever selects Controller or KeyboardAndMouse. Every mode other than
        /// Controller, None included, uses the keyboard tables and the keyboard raw queries.
        /// </summary>
        public enum InputMode
        {
            None,
            KeyboardAndMouse,
            KeyboardOnly,
            Controller
        }

        /// <summary>
        /// Set only by DetectControllerFamily. Until that runs, the property holds the enum
        /// default, Xbox.
        /// </summary>
        public enum ControllerFamily
        {
            Xbox,
            Playstation,
            Nintendo
        }

        public InputMode Mode { get; private set; } = InputMode.KeyboardAndMouse;
        public ControllerFamily ControllerFamilyType { get; private set; }

        public Timer AxisReadTimer { get; private set; } = new ();

        /// <summary>
        /// Keys in keybinding record order. Each Keymap filters its own subset from this list.
        /// </summary>
        private readonly List<GameKey> _keys = new List<GameKey>();
        /// <summary>
        /// Filled with Dictionary.Add, so two records with the same Id make Awake throw.
        /// </summary>
        private readonly Dictionary<string, GameKey> _idsToKeys = new Dictionary<string, GameKey>();
        public IEnumerable<GameKey> Keys => _keys;

        /// <summary>
        /// Keyed by layout name. The empty string is the default layout that queries use when they
        /// pass a null or empty layout.
        /// </summary>
        private readonly Dictionary<string, Keymap> _keymaps = new Dictionary<string, Keymap>();

        /// <summary>
        /// Only Rewired player 0 is read, for buttons, axes and joystick lists alike.
        /// </summary>
        private Rewired.Player _player;

        protected override void Awake()
        {
            base.Awake();

            // Index handed to each GameKey. It counts up from 0 in record order.
            var i = 0;
            _keys.Clear();
            _idsToKeys.Clear();

            // Seeded with the empty string so a default Keymap exists even when no record uses the
            // empty layout.
            var layouts = new List<string>
            {
                string.Empty
            };

            foreach (var gameKeyConfig in Data.Keybinding.Records)
            {
                var key = new GameKey(gameKeyConfig, i++);
                if (!layouts.Contains(gameKeyConfig.Layout))
                {
                    layouts.Add(gameKeyConfig.Layout);
                }

                _keys.Add(key);
                _idsToKeys.Add(gameKeyConfig.Id, key);

                key.Load();
            }

            // Must be set before the Keymaps are built, because each Keymap keeps this player for
            // all later device reads.
            _player = ReInput.players.GetPlayer(0);

            // A controls mode picked on the settings page holds from the start.
            if (!SingletonMonoBehaviour<GameSettings>.Instance.AutoDetectControlsMode)
            {
                Mode = SingletonMonoBehaviour<GameSettings>.Instance.ControlsMode;
            }

            // Runs after Mode is final, so each Keymap's first Recalculate builds tables for the
            // right device.
            foreach (var layout in layouts)
            {
                var keymap =  new Keymap(_player, layout, _keys);
                _keymaps.Add(layout, keymap);
                keymap.Recalculate(Mode);
            }
        }

        /// <summary>
        /// Counts the joysticks Rewired assigns to player 0.
        /// </summary>
        public int ConnectedControllersCount => _player.controllers.joystickCount;

        /// <summary>
        /// Negative buttons are included so that pushing an axis in its negative direction also
        /// counts as controller activity.
        /// </summary>
        public bool AnyControllerKeyPressed => _player.GetAnyButton() || _player.GetAnyNegativeButton();

        /// <summary>
        /// Polls Unity's Input.GetKey for every code in InputHelper._allKeyCodes and stops at the
        /// first one held. Update calls this every frame while auto-detect is on.
        /// </summary>
        public bool AnyKeyboardOrMouseKeyPressed
        {
            get
            {
                foreach (var keyCode in InputHelper._allKeyCodes)
                {
                    if (Input.GetKey(keyCode))
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        private void Update()
        {
            // With auto-detect off, Mode keeps the value set in Awake or by an explicit
            // ChangeWorkMode call.
            if (SingletonMonoBehaviour<GameSettings>.Instance.AutoDetectControlsMode)
            {
                var anyKeyboardKeyPressed = AnyKeyboardOrMouseKeyPressed;
                var anyControllerKeyPressed = AnyControllerKeyPressed;

                // The controller is checked first. Example: in KeyboardAndMouse with a pad button
                // and a key both held, the mode becomes Controller. On the next frame the first
                // test fails, since Mode is already Controller, and the keyboard branch switches
                // back, so the mode alternates while both stay held.
                if (Mode != InputMode.Controller && anyControllerKeyPressed)
                {
                    // The family is resolved before the switch, so InputModeChanged listeners
                    // already see the new ControllerFamilyType.
                    DetectControllerFamily();
                    ChangeWorkMode(InputMode.Controller);
                }
                else if (Mode != InputMode.KeyboardAndMouse && anyKeyboardKeyPressed)
                {
                    ChangeWorkMode(InputMode.KeyboardAndMouse);
                }
            }
            
            // Sampling comes after any mode switch, so this frame is read with the tables that
            // ChangeWorkMode just rebuilt.
            foreach (var keymap in _keymaps)
            {
                keymap.Value.Update(Mode);
            }
        }

        /// <summary>
        /// Both events start with a no-op handler, so they can be raised without a null check when
        /// nothing is subscribed.
        /// </summary>
        public event Action<string> KeyChanged = (_) => { };

        public event Action<InputMode> InputModeChanged = (_) => { };

        /// <summary>
        /// Recalculate rereads each GameKey's bind lists, so callers must change the binds before
        /// raising this. KeyChanged handlers run before the rebuild and still see the old tables.
        /// </summary>
        public void RaiseKeyChange(string keyId)
        {
            KeyChanged(keyId);

            foreach (var keyMap in _keymaps)
            {
                keyMap.Value.Recalculate(Mode);
            }
        }

        /// <summary>
        /// Starts a window during which GetAxis returns zero. With the default 0.25, axis reads
        /// stay zero at least until the timer's Time passes 0.25, and longer while the timer still
        /// reports Started.
        /// </summary>
        public void PauseAxisInput(float pauseAxisThreshold = 0.25f)
        {
            _pauseAxisThreshold = pauseAxisThreshold;
            _pauseAxisTimer.Start();
        }

        /// <summary>
        /// Shared by every GetAxis call, whatever the layout or axis.
        /// </summary>
        private readonly Timer _pauseAxisTimer = new Timer();
        private float _pauseAxisThreshold;
        
        public GameKey GetKey(string keyId)
        {
            return _idsToKeys.GetValueOrDefault(keyId);
        }

        /// <summary>
        /// Sums the stored vectors of every held key in the layout whose record AxisName matches,
        /// and counts those keys in pressedCount. An unknown layout gives zero with a count of 0.
        /// </summary>
        public Vector2 GetAxis(string layout, string axisName, out int pressedCount, float threshold = 0.0f, Timer keyThresholdTimer = null)
        {
            pressedCount = 0;
            if (!_keymaps.TryGetValue(layout, out var keymap))
            {
                return Vector2.zero;
            }

            // Inside the pause window, the call returns before any counting or timer handling.
            if (_pauseAxisTimer.Started && _pauseAxisTimer.Time <= _pauseAxisThreshold)
            {
                return Vector2.zero;
            }

            var result = Vector2.zero;
            // Only the keys of this layout's Keymap are scanned, so keys in other layouts never
            // add to the result.
            foreach (var gameKey in keymap.Keys)
            {
                if (gameKey.Record.AxisName != axisName)
                {
                    continue;
                }
                
                // Mode None matches no case, so nothing is counted and the result stays zero.
                switch (Mode)
                {
                    case InputMode.KeyboardAndMouse:
                    case InputMode.KeyboardOnly:
                    case InputMode.Controller:
                        if (keymap.IsKey(gameKey))
                        {
                            if (!keymap.IsKeyUp(gameKey))
                            {
                                pressedCount++;
                            }

                            result += keymap.GetAxis(gameKey);
                        }
                    
                        break;
                }
            }
            
            // With no matching key held, the call pauses the shared pause timer and pushes the
            // caller's repeat timer far past any threshold, so the next press passes at once.
            if (pressedCount == 0)
            {
                if (_pauseAxisTimer.Started)
                {
                    _pauseAxisTimer.Pause();
                }

                // The added 1000 makes Time exceed any realistic threshold, which makes the next
                // press take the Start branch below.
                keyThresholdTimer?.AddTime(1000.0f);
            }
            else
            {
                // Repeat gating. Example with threshold 0.2: the first press finds a large Time,
                // calls Start and returns the sum. Later calls return zero until Time reaches 0.2
                // again. With no timer passed in, the threshold is ignored and the sum is returned
                // every time.
                if (keyThresholdTimer != null && keyThresholdTimer.Time >= threshold)
                {
                    keyThresholdTimer.Start();
                }
                else if (threshold > 0.0f && keyThresholdTimer != null && keyThresholdTimer.Time < threshold)
                {
                    // Only reached when a timer is given, the threshold is positive and the
                    // threshold has not yet elapsed.
                    return Vector2.zero;
                }
            }

            // Any pause that was started and not yet paused by an empty read still blocks the
            // result, even after the threshold has passed.
            if (_pauseAxisTimer.Started)
            {
                return Vector2.zero;
            }

            return result;
        }

        /// <summary>
        /// Fills a caller-owned list, which is cleared first, with every ControllerAction currently
        /// active. The enum values are cast directly to Rewired action ids, so they must match the
        /// ids configured in Rewired.
        /// </summary>
        public void GetAllPressedControllerActions(List<ControllerAction> pressedActions)
        {
            pressedActions.Clear();
            foreach (var value in (ControllerAction[])Enum.GetValues(typeof(ControllerAction)))
            {
                // A stick direction counts only beyond a 0.6 deflection. For example, -0.7
                // qualifies and 0.5 does not. Other actions use the button state.
                if (value is ControllerAction.LeftStickXPos or ControllerAction.RightStickXPos or ControllerAction.LeftStickXNeg or ControllerAction.RightStickXNeg)
                {
                    var floatValue = _player.GetAxis((int)value);
                    if (Mathf.Abs(floatValue) > 0.6f)
                    {
                        pressedActions.Add(value);
                    }
                    
                    continue;
                }
                
                if (value is ControllerAction.LeftStickYPos or ControllerAction.RightStickYPos or ControllerAction.LeftStickYNeg or ControllerAction.RightStickYNeg)
                {
                    var floatValue = _player.GetAxis((int)value);
                    if (Mathf.Abs(floatValue) > 0.6f)
                    {
                        pressedActions.Add(value);
                    }
                    
                    continue;
                }

                if (value != ControllerAction.None && _player.GetButton((int)value))
                {
                    pressedActions.Add(value);
                }
            }
        }

        /// <summary>
        /// Returns false for an unknown key id or layout. Non-raw results come from the state the
        /// Keymap stored during its last Update. Raw results read the device that matches the mode
        /// now, and they ignore OtherKeyIdToPress modifiers.
        /// </summary>
        public bool IsKey(string keyId, string layout = null, bool raw = false)
        {
            if (!_idsToKeys.TryGetValue(keyId, out var gameKey))
            {
                return false;
            }

            var layoutKey = string.IsNullOrEmpty(layout) ? string.Empty : layout;
            if (!_keymaps.TryGetValue(layoutKey, out var keymap))
            {
                return false;
            }

            if (Mode == InputMode.Controller)
            {
                return raw ? keymap.IsControllerKeyRaw(gameKey) : keymap.IsKey(gameKey);
            }
            else
            {
                return raw ? keymap.IsKeyboardKeyRaw(gameKey) : keymap.IsKey(gameKey);
            }
        }

        /// <summary>
        /// Has the same lookups and fallbacks as IsKey. Non-raw results are true only on the frame
        /// when the key enters the held set.
        /// </summary>
        public bool IsKeyDown(string keyId, string layout = null, bool raw = false)
        {
            if (!_idsToKeys.TryGetValue(keyId, out var gameKey))
            {
                return false;
            }

            var layoutKey = string.IsNullOrEmpty(layout) ? string.Empty : layout;
            if (!_keymaps.TryGetValue(layoutKey, out var keymap))
            {
                return false;
            }

            if (Mode == InputMode.Controller)
            {
                return raw ? keymap.IsControllerKeyDownRaw(gameKey) : keymap.IsKeyDown(gameKey);
            }
            else
            {
                return raw ? keymap.IsKeyboardKeyDownRaw(gameKey) : keymap.IsKeyDown(gameKey);
            }
        }

        /// <summary>
        /// Has the same lookups and fallbacks as IsKey. Non-raw results are true only on the frame
        /// when the key leaves the held set.
        /// </summary>
        public bool IsKeyUp(string keyId, string layout = null, bool raw = false)
        {
            if (!_idsToKeys.TryGetValue(keyId, out var gameKey))
            {
                return false;
            }

            var layoutKey = string.IsNullOrEmpty(layout) ? string.Empty : layout;
            if (!_keymaps.TryGetValue(layoutKey, out var keymap))
            {
                return false;
            }

            if (Mode == InputMode.Controller)
            {
                return raw ? keymap.IsControllerKeyUpRaw(gameKey) : keymap.IsKeyUp(gameKey);
            }
            else
            {
                return raw ? keymap.IsKeyboardKeyUpRaw(gameKey) : keymap.IsKeyUp(gameKey);
            }
        }

        /// <summary>
        /// Switches the mode, sets cursor visibility, rebuilds every Keymap for the new device and
        /// then notifies listeners. It always rebuilds, even when the mode is unchanged.
        /// </summary>
        public void ChangeWorkMode(InputMode workMode)
        {
            Mode = workMode;

            // None matches no case and leaves the cursor as it was.
            switch (workMode)
            {
                case InputMode.KeyboardAndMouse:
                    Cursor.visible = true;
                    break;

                case InputMode.KeyboardOnly:
                case InputMode.Controller:
                    Cursor.visible = false;
                    break;
            }
            
            foreach (var keyMap in _keymaps)
            {
                keyMap.Value.Recalculate(Mode);
            }
            
            // Raised after the rebuild, so listeners that query keys get results from the new
            // tables.
            InputModeChanged(workMode);
        }

        /// <summary>
        /// Looks only at the first joystick player 0 owns. With no joystick the guid stays empty
        /// and the family keeps its previous value.
        /// </summary>
        public void DetectControllerFamily()
        {
            var guid = Guid.Empty;
            foreach (var joystick in _player.controllers.Joysticks)
            {
                // Rewired's hardware type guid, the same for every unit of one controller model.
                guid = joystick.hardwareTypeGuid; // guid that is unique for each controller model
                break;
            }

            if (guid != Guid.Empty)
            {
                if (Data.Global.PlaystationGuids.Contains(guid))
                {
                    ControllerFamilyType = ControllerFamily.Playstation;
                }
                else if (Data.Global.NintendoGuids.Contains(guid))
                {
                    ControllerFamilyType = ControllerFamily.Nintendo;
                }
                else
                {
                    // Any guid that is not on the PlayStation or Nintendo list is treated as Xbox.
                    ControllerFamilyType = ControllerFamily.Xbox;
                }
            }
        }

        /// <summary>
        /// Per-layout state. It holds a table from each physical code to the key combos that
        /// contain it, plus this frame's and last frame's sets of held key RuntimeIds, from which
        /// the down and up edges are derived.
        /// </summary>
        private class Keymap
        {
            private readonly Rewired.Player _player;
            private readonly string _layoutId;
            public List<GameKey> Keys => _keys;

            /// <summary>
            /// RuntimeIds found held during the latest Update. They are moved to the previous set
            /// at the start of the next Update.
            /// </summary>
            private readonly HashSet<int> _pressedKeysThisFrame = new ();
            private readonly HashSet<int> _pressedKeysPrevFrame = new ();
            private readonly List<GameKey> _keys = new ();

            /// <summary>
            /// Keyed by a KeyCode or a ControllerAction cast to int, depending on the mode used in
            /// the last Recalculate. Each list is sorted with the longest combo first.
            /// </summary>
            private readonly Dictionary<int, List<KeyBind>> _keymap = new ();
            /// <summary>
            /// The vector of each key held in the latest Update. Keys without an entry read as
            /// zero.
            /// </summary>
            private readonly Dictionary<int, Vector2> _keyAxes = new ();

            /// <summary>
            /// One full combo for a key: the key's own bind plus, when it has one, a bind of the
            /// key named by OtherKeyIdToPress. Every code in it must be active together.
            /// </summary>
            private struct KeyBind
            {
                public GameKey GameKey;
                public List<int> KeyCodes;
            }

            public Keymap(Rewired.Player player, string layoutId, List<GameKey> allKeys)
            {
                _player = player;
                _layoutId = layoutId;
                // Keeps only the keys whose record Layout equals this layout id, in record order.
                _keys.AddRange(allKeys.Where(k => k.Record.Layout.Equals(_layoutId)));
            }

            public Vector2 GetAxis(GameKey gameKey)
            {
                if (_keyAxes.TryGetValue(gameKey.RuntimeId, out var vector))
                {
                    return vector;
                }

                return Vector2.zero;
            }

            /// <summary>
            /// Reads the set stored during Update rather than the device, so it answers the same
            /// for the whole frame.
            /// </summary>
            public bool IsKey(GameKey gameKey)
            {
                return _pressedKeysThisFrame.Contains(gameKey.RuntimeId);
            }

            /// <summary>
            /// A rising edge. Example: absent from last frame's set and present in this frame's set
            /// gives true. Present in both gives false.
            /// </summary>
            public bool IsKeyDown(GameKey gameKey)
            {
                return !_pressedKeysPrevFrame.Contains(gameKey.RuntimeId) && _pressedKeysThisFrame.Contains(gameKey.RuntimeId);
            }

            /// <summary>
            /// A falling edge: present in last frame's set but not in this frame's set.
            /// </summary>
            public bool IsKeyUp(GameKey gameKey)
            {
                return _pressedKeysPrevFrame.Contains(gameKey.RuntimeId) && !_pressedKeysThisFrame.Contains(gameKey.RuntimeId);
            }

            /// <summary>
            /// Either bind matches. A bind matches only when it is non-empty and every action in it
            /// is held, so an empty bind or one containing None never matches.
            /// </summary>
            public bool IsControllerKeyRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.ControllerBind1) || IsBindPressed(gameKey.ControllerBind2);

                bool IsBindPressed(List<ControllerAction> controllerActions)
                {
                    var result = controllerActions.Count > 0;
                    foreach (var keyCode in controllerActions)
                    {
                        if (keyCode == ControllerAction.None || !_player.GetButton((int)keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Every action in the bind must report GetButtonDown on the same frame, so a chord
            /// pressed over two frames never triggers this.
            /// </summary>
            public bool IsControllerKeyDownRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.ControllerBind1) || IsBindPressed(gameKey.ControllerBind2);

                bool IsBindPressed(List<ControllerAction> controllerActions)
                {
                    var result = controllerActions.Count > 0;
                    foreach (var keyCode in controllerActions)
                    {
                        if (keyCode == ControllerAction.None || !_player.GetButtonDown((int)keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Every action in the bind must report GetButtonUp on the same frame.
            /// </summary>
            public bool IsControllerKeyUpRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.ControllerBind1) || IsBindPressed(gameKey.ControllerBind2);

                bool IsBindPressed(List<ControllerAction> controllerActions)
                {
                    var result = controllerActions.Count > 0;
                    foreach (var keyCode in controllerActions)
                    {
                        if (keyCode == ControllerAction.None || !_player.GetButtonUp((int)keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// The keyboard twin of IsControllerKeyRaw, reading through InputHelper.GetKey instead
            /// of Rewired.
            /// </summary>
            public bool IsKeyboardKeyRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.Bind1) || IsBindPressed(gameKey.Bind2);

                bool IsBindPressed(List<KeyCode> keyCodes)
                {
                    var result = keyCodes.Count > 0;
                    foreach (var keyCode in keyCodes)
                    {
                        if (keyCode == UnityEngine.KeyCode.None || !InputHelper.GetKey(keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Every key in the bind must go down on the same frame.
            /// </summary>
            public bool IsKeyboardKeyDownRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.Bind1) || IsBindPressed(gameKey.Bind2);

                bool IsBindPressed(List<KeyCode> keyCodes)
                {
                    var result = keyCodes.Count > 0;
                    foreach (var keyCode in keyCodes)
                    {
                        if (keyCode == UnityEngine.KeyCode.None || !InputHelper.GetKeyDown(keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            public bool IsKeyboardKeyUpRaw(GameKey gameKey)
            {
                return IsBindPressed(gameKey.Bind1) || IsBindPressed(gameKey.Bind2);

                bool IsBindPressed(List<KeyCode> keyCodes)
                {
                    var result = keyCodes.Count > 0;
                    foreach (var keyCode in keyCodes)
                    {
                        if (keyCode == UnityEngine.KeyCode.None || !InputHelper.GetKeyUp(keyCode))
                        {
                            result = false;
                            break;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Rebuilds the code table for one mode. For every candidate code and every key, each
            /// combination of the key's two binds with the two modifier binds is stored under that
            /// code when the combo contains it. A combo therefore appears under each code it
            /// contains.
            /// </summary>
            public void Recalculate(InputMode inputMode)
            {
                _keymap.Clear();

                // Scratch lists are reused across AddBind calls. Each KeyBind copies the contents
                // into its own new list.
                var keysCache = new List<KeyCode>();
                var controllerActionsCache = new List<ControllerAction>();

                // The modifier codes come first and the key's own bind follows. Example: a bind of
                // Space with modifier LeftShift gives the combo [LeftShift, Space], which is
                // stored under both LeftShift and Space.
                void AddBind(KeyCode keyCode, GameKey gameKey, List<KeyCode> bind, List<KeyCode> subkeyBind)
                {
                    keysCache.Clear();

                    if (subkeyBind != null && subkeyBind.Count > 0)
                    {
                        keysCache.AddRange(subkeyBind);
                    }
                    keysCache.AddRange(bind);

                    // A combo that lacks this code is not stored here. Empty binds with no
                    // modifier therefore never enter the table.
                    if (!keysCache.Contains(keyCode))
                    {
                        return;
                    }

                    if (!_keymap.ContainsKey((int) keyCode))
                    {
                        _keymap.Add((int)keyCode, new List<KeyBind>());
                    }

                    _keymap[(int)keyCode].Add(new KeyBind
                    {
                        GameKey = gameKey,
                        KeyCodes = new List<int>(keysCache.Select(k => (int)k))
                    });
                }

                void AddControllerBind(ControllerAction keyCode, GameKey gameKey, List<ControllerAction> bind, List<ControllerAction> subkeyBind)
                {
                    controllerActionsCache.Clear();

                    if (subkeyBind != null && subkeyBind.Count > 0)
                    {
                        controllerActionsCache.AddRange(subkeyBind);
                    }
                    controllerActionsCache.AddRange(bind);

                    if (!controllerActionsCache.Contains(keyCode))
                    {
                        return;
                    }

                    if (!_keymap.ContainsKey((int) keyCode))
                    {
                        _keymap.Add((int)keyCode, new List<KeyBind>());
                    }

                    _keymap[(int)keyCode].Add(new KeyBind
                    {
                        GameKey = gameKey,
                        KeyCodes = new List<int>(controllerActionsCache.Select(k => (int)k))
                    });
                }

                void RegisterKey(KeyCode keyCode)
                {
                    foreach (var gameKey in _keys)
                    {
                        List<KeyCode> runtimePressedKeyBind1 = null;
                        List<KeyCode> runtimePressedKeyBind2 = null;
                        // Without a modifier, both bind variables stay null, so the same bare bind
                        // is added twice. Update stops at the first match for a key, so the copy
                        // makes no difference to the result.
                        if (!string.IsNullOrEmpty(gameKey.Record.OtherKeyIdToPress))
                        {
                            var otherHoldingKey = _keys.FirstOrDefault(k => k.Record.Id == gameKey.Record.OtherKeyIdToPress);
                            runtimePressedKeyBind1 = otherHoldingKey.Bind1;
                            runtimePressedKeyBind2 = otherHoldingKey.Bind2;
                        }

                        AddBind(keyCode, gameKey, gameKey.Bind1, runtimePressedKeyBind1);
                        AddBind(keyCode, gameKey, gameKey.Bind1, runtimePressedKeyBind2);

                        AddBind(keyCode, gameKey, gameKey.Bind2, runtimePressedKeyBind1);
                        AddBind(keyCode, gameKey, gameKey.Bind2, runtimePressedKeyBind2);
                    }
                }

                void RegisterControllerKey(ControllerAction keyCode)
                {
                    foreach (var gameKey in _keys)
                    {
                        List<ControllerAction> runtimePressedKeyBind1 = null;
                        List<ControllerAction> runtimePressedKeyBind2 = null;
                        if (!string.IsNullOrEmpty(gameKey.Record.OtherKeyIdToPress))
                        {
                            var otherHoldingKey = _keys.FirstOrDefault(k => k.Record.Id == gameKey.Record.OtherKeyIdToPress);
                            runtimePressedKeyBind1 = otherHoldingKey.ControllerBind1;
                            runtimePressedKeyBind2 = otherHoldingKey.ControllerBind2;
                        }

                        AddControllerBind(keyCode, gameKey, gameKey.ControllerBind1, runtimePressedKeyBind1);
                        AddControllerBind(keyCode, gameKey, gameKey.ControllerBind1, runtimePressedKeyBind2);

                        AddControllerBind(keyCode, gameKey, gameKey.ControllerBind2, runtimePressedKeyBind1);
                        AddControllerBind(keyCode, gameKey, gameKey.ControllerBind2, runtimePressedKeyBind2);
                    }
                }

                // Only the current device's codes are registered, so the table must be rebuilt
                // whenever the mode changes.
                if (inputMode == InputMode.Controller)
                {
                    foreach (var value in (ControllerAction[])Enum.GetValues(typeof(ControllerAction)))
                    {
                        RegisterControllerKey(value);
                    }
                }
                else
                {
                    foreach (var keyCode in InputHelper._allKeyCodes)
                    {
                        RegisterKey(keyCode);
                    }

                    // These two codes are registered explicitly because Update reads them as the
                    // mouse wheel: Less means scrolling down and Greater means scrolling up.
                    RegisterKey(UnityEngine.KeyCode.Greater);
                    RegisterKey(UnityEngine.KeyCode.Less);
                }

                // Sorting longest first lets a chord win over a shorter bind sharing the same
                // code. For example, Shift+Space is tested before plain Space. List.Sort is not
                // stable, so combos of equal length may end up in any order.
                foreach (var kvp in _keymap)
                {
                    kvp.Value.Sort(Comparison);
                }

                return;
                int Comparison(KeyBind x, KeyBind y)
                {
                    return -Comparer<int>.Default.Compare(x.KeyCodes.Count, y.KeyCodes.Count);
                }
            }

            /// <summary>
            /// Moves this frame's set into the previous set and then rebuilds the current set. It
            /// must run once per frame, before any queries, for the down and up edges to be
            /// correct.
            /// </summary>
            public void Update(InputMode mode)
            {
                _pressedKeysPrevFrame.Clear();
                _keyAxes.Clear();

                foreach (var hash in _pressedKeysThisFrame)
                {
                    _pressedKeysPrevFrame.Add(hash);
                }

                _pressedKeysThisFrame.Clear();

                // Controller combos. Stick actions need a non-zero axis reading, and all other
                // actions need a held button.
                if (mode == InputMode.Controller)
                {
                    foreach (var pair in _keymap)
                    {
                        foreach (var keyCodes in pair.Value)
                        {
                            // Once a key is already held, the rest of this code's list is skipped.
                            // Within one code, only the first fully held combo, which is the
                            // longest, marks its key.
                            if (_pressedKeysThisFrame.Contains(keyCodes.GameKey.RuntimeId))
                            {
                                break;
                            }

                            var allSuccessful = true;
                            var axisValue = Vector2.zero; 
                            var movementVector = Vector2.zero; 
                            foreach (var code in keyCodes.KeyCodes)
                            {
                                switch ((ControllerAction)code)
                                {
                                    case ControllerAction.LeftStickXPos:
                                    case ControllerAction.RightStickXPos:
                                    case ControllerAction.LeftStickXNeg:
                                    case ControllerAction.RightStickXNeg:
                                    {
                                        // Stick readings add to X or Y of the analog value.
                                        // Example: LeftStickXPos at 0.5 gives (0.5, 0).
                                        var axis = _player.GetAxis(code);
                                        if (axis == 0.0f)
                                        {
                                            allSuccessful = false;
                                        }
                                        else
                                        {
                                            axisValue += new Vector2(axis, 0.0f);
                                        }

                                        break;
                                    }
                                    case ControllerAction.LeftStickYPos:
                                    case ControllerAction.RightStickYPos:
                                    case ControllerAction.LeftStickYNeg:
                                    case ControllerAction.RightStickYNeg:
                                    {
                                        var axis = _player.GetAxis(code);
                                        if (axis == 0.0f)
                                        {
                                            allSuccessful = false;
                                        }
                                        else
                                        {
                                            axisValue += new Vector2(0.0f, axis);
                                        }

                                        break;
                                    }
                                    // Each held button adds the key record's MovementVector once.
                                    default:
                                        // ReSharper disable once ConvertIfStatementToSwitchStatement
                                        if (!_player.GetButton(code))
                                        {
                                            allSuccessful = false;
                                        }
                                        else
                                        {
                                            movementVector += keyCodes.GameKey.Record.MovementVector;
                                        }

                                        break;
                                }

                                if (!allSuccessful)
                                {
                                    break;
                                }
                            }

                            // The first fully held combo marks the key and ends the scan of this
                            // code's list.
                            if (allSuccessful)
                            {
                                _pressedKeysThisFrame.Add(keyCodes.GameKey.RuntimeId);

                                // A stick value is stored as read, keeping its analog size.
                                // Without one, the button sum is normalized: for example (0, 2)
                                // becomes (0, 1), and a zero sum is stored as zero.
                                if (axisValue != Vector2.zero)
                                {
                                    _keyAxes.Add(keyCodes.GameKey.RuntimeId, axisValue);
                                    break;
                                }
                                else
                                {
                                    _keyAxes.Add(keyCodes.GameKey.RuntimeId, movementVector.normalized);
                                    break;
                                }
                            }
                        }
                    }

                    return;
                }

                // Keyboard and mouse combos, with the same first-match-per-code rule as the
                // controller branch.
                foreach (var pair in _keymap)
                {
                    foreach (var keyCodes in pair.Value)
                    {
                        // Skipping the rest of the list here keeps a key that already matched
                        // through a longer combo from being matched again.
                        if (_pressedKeysThisFrame.Contains(keyCodes.GameKey.RuntimeId))
                        {
                            break;
                        }

                        var allSuccessful = true;
                        var mouseSuccessful = false;
                        var movementVector = Vector2.zero; 
                        foreach (var code in keyCodes.KeyCodes)
                        {
                            switch ((KeyCode)code)
                            {
                                // Less succeeds only on a frame with a negative wheel delta, and
                                // Greater only on a frame with a positive one.
                                case UnityEngine.KeyCode.Less:
                                    if (Input.mouseScrollDelta.y < 0.0f)
                                    {
                                        mouseSuccessful = true;
                                        movementVector += keyCodes.GameKey.Record.MovementVector;
                                        break;
                                    }
                                    allSuccessful = false;
                                    break;
                                case UnityEngine.KeyCode.Greater:
                                    if (Input.mouseScrollDelta.y > 0.0f)
                                    {
                                        mouseSuccessful = true;
                                        movementVector += keyCodes.GameKey.Record.MovementVector;
                                        break;
                                    }
                                    allSuccessful = false;
                                    break;
                                // Any other code must be held according to InputHelper.GetKey.
                                // Each held code adds the record's MovementVector.
                                default:
                                    if (!InputHelper.GetKey((KeyCode)code))
                                    {
                                        allSuccessful = false;
                                    }
                                    else
                                    {
                                        movementVector += keyCodes.GameKey.Record.MovementVector;
                                    }
                                    break;
                            }

                            if (!allSuccessful)
                            {
                                break;
                            }
                        }

                        if (allSuccessful)
                        {
                            _pressedKeysThisFrame.Add(keyCodes.GameKey.RuntimeId);
                            // Unlike the controller branch, a zero movement vector stores nothing,
                            // and GetAxis then reads zero for the key.
                            if (movementVector != Vector2.zero)
                            {
                                _keyAxes.Add(keyCodes.GameKey.RuntimeId, movementVector.normalized);
                            }

                            // A wheel step is removed from the previous set, so IsKeyDown is true
                            // on every frame the wheel moves, even on consecutive frames.
                            if (mouseSuccessful)
                            {
                                _pressedKeysPrevFrame.Remove(keyCodes.GameKey.RuntimeId);
                                break;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    }
}
