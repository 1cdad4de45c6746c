/*
 * Shows the current binding of one game key as a row of pooled HotkeyIcon objects under a root
 * transform. Initialize returns every held icon to the pool and looks up the key. It then picks
 * the controller or keyboard bind list for the active input mode and the requested ShowBind, and
 * takes one icon per key, with plus icons between them, or a single not-set icon. Keyboard rows
 * may also append the keys of another game key named by the key's record. The row is rebuilt on
 * enable, on input mode change and on large-text change, and the stored lock state is reapplied
 * after each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class GameKeyPanel : MonoBehaviour
    {
        [SerializeField]
        private string _keyId;
        [SerializeField]
        private Transform _iconsRoot;
        [SerializeField]
        private bool _showSymbolBg;
        [SerializeField]
        private TextContext _textContext;
        [SerializeField]
        private Color _textColor;
        /// <summary>
        /// Every icon taken from the pool, including plus and not-set icons, in display order;
        /// FreePanels returns them all.
        /// </summary>
        private readonly List<HotkeyIcon> _hotkeyIcons = new List<HotkeyIcon>();
        /// <summary>
        /// A reused buffer for the combined keyboard key list, so each rebuild doesn't allocate a
        /// new list.
        /// </summary>
        private readonly List<KeyCode> _keyCache = new List<KeyCode>();
        /// <summary>
        /// Remembered so that icons created by a later rebuild receive the same lock state.
        /// </summary>
        private bool _locked;
        private InputHelper.ShowBind _showBind = InputHelper.ShowBind.Bind1First;

        /// <summary>
        /// Only the first icon of the row is checked.
        /// </summary>
        public bool IsSymbolHotkeyShowing => _hotkeyIcons.Count > 0 && _hotkeyIcons[0].IsSymbolHotkeyShowing;

        public void Initialize(string keyId, InputHelper.ShowBind showBind = InputHelper.ShowBind.Bind1First)
        {
            _keyId = keyId;
            _showBind = showBind;
            InputController instance = SingletonMonoBehaviour<InputController>.Instance;
            GameKey key = instance.GetKey(_keyId);
            // Must run before any icon is added; otherwise the previous row would stay alongside
            // the new one.
            FreePanels();

            if (key == null)
            {
                // An unknown id still produces a not-set icon. The early return skips Lock, so
                // that icon does not receive the stored lock state.
                Debug.LogError("Invalid KeyId " + keyId + "!");
                AddNotSetBind();
                return;
            }

            if (instance.Mode == InputController.InputMode.Controller)
            {
                List<ControllerAction> list = key.ControllerBind1;
                // Bind1First falls back to the second bind when the first is not set, and Bind2
                // always uses the second. Any other value, such as Bind1, keeps the first.
                if ((showBind == InputHelper.ShowBind.Bind1First && InputHelper.IsNotSet(list)) || showBind == InputHelper.ShowBind.Bind2)
                {
                    list = key.ControllerBind2;
                }

                if (InputHelper.IsNotSet(list))
                {
                    AddNotSetBind();
                }
                else
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        // A plus icon is inserted before every odd-indexed key. For keys A, B, C
                        // the row is A, +, B, C.
                        if (list.Count > 1 && j % 2 != 0)
                        {
                            AddPlusComb();
                        }

                        HotkeyIcon component = UI.Pools.KeyIcons.Take().GetComponent<HotkeyIcon>();
                        component.transform.SetParent(_iconsRoot, false);
                        _hotkeyIcons.Add(component);
                        component.Configure(_showSymbolBg, _textContext, _textColor);
                        component.Initialize(list[j]);
                    }
                }
            }
            else
            {
                List<KeyCode> list2 = key.Bind1;
                if ((showBind == InputHelper.ShowBind.Bind1First && InputHelper.IsNotSet(list2)) || showBind == InputHelper.ShowBind.Bind2)
                {
                    list2 = key.Bind2;
                }

                if (InputHelper.IsNotSet(list2))
                {
                    AddNotSetBind();
                }
                else
                {
                    List<KeyCode> keyCache = _keyCache;
                    keyCache.Clear();
                    keyCache.AddRange(list2);
                    // The other game key's keys are appended after this key's own keys. Its first
                    // bind is used, or its second if the first is empty.
                    if (!string.IsNullOrEmpty(key.Record.OtherKeyIdToPress))
                    {
                        GameKey key2 = SingletonMonoBehaviour<InputController>.Instance.GetKey(key.Record.OtherKeyIdToPress);
                        List<KeyCode> list3 = key2.Bind1;
                        if (list3.Count == 0)
                        {
                            list3 = key2.Bind2;
                        }

                        if (list3.Count > 0)
                        {
                            keyCache.AddRange(list3);
                        }
                    }

                    // The same plus placement as the controller branch, applied to the combined
                    // list. Two own keys plus one other key gives K1, +, K2, K3.
                    for (int i = 0; i < keyCache.Count; i++)
                    {
                        if (keyCache.Count > 1 && i % 2 != 0)
                        {
                            AddPlusComb();
                        }

                        HotkeyIcon component2 = UI.Pools.KeyIcons.Take().GetComponent<HotkeyIcon>();
                        component2.transform.SetParent(_iconsRoot, false);
                        _hotkeyIcons.Add(component2);
                        component2.Configure(_showSymbolBg, _textContext, _textColor);
                        component2.Initialize(keyCache[i]);
                    }
                }
            }

            // Reapplies the stored lock state to the freshly taken icons.
            Lock(_locked);
        }

        public void Lock(bool value)
        {
            _locked = value;

            foreach (HotkeyIcon hotkeyIcon in _hotkeyIcons)
            {
                hotkeyIcon.Lock(value);
            }
        }

        public void AddNotSetBind()
        {
            HotkeyIcon component = UI.Pools.KeyIcons.Take().GetComponent<HotkeyIcon>();
            component.transform.SetParent(_iconsRoot, false);
            _hotkeyIcons.Add(component);
            component.Configure(_showSymbolBg, _textContext, _textColor);
            component.InitializeAsNotSetBind();
        }

        public void AddPlusComb()
        {
            HotkeyIcon component = UI.Pools.KeyIcons.Take().GetComponent<HotkeyIcon>();
            component.transform.SetParent(_iconsRoot, false);
            _hotkeyIcons.Add(component);
            component.Configure(_showSymbolBg, _textContext, _textColor);
            component.InitializeAsKeyCombination();
        }

        private void Awake()
        {
            // These handlers are added in Awake and removed only in OnDestroy, so a disabled panel
            // with a key id still rebuilds when these events fire.
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged += OnLargeTextChanged;
        }

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(_keyId))
            {
                // _keyId can come from the Inspector, so a serialized id builds the row without
                // any Initialize call from code.
                Initialize(_keyId, _showBind);
            }
        }

        private void OnDestroy()
        {
            InputController instance = SingletonMonoBehaviour<InputController>.Instance;
            // The null checks cover a singleton that no longer exists when this object is
            // destroyed.
            if (instance != null)
            {
                instance.InputModeChanged -= OnInputModeChanged;
            }

            GameSettings instance2 = SingletonMonoBehaviour<GameSettings>.Instance;
            if (instance2 != null)
            {
                instance2.OnLargeTextChanged -= OnLargeTextChanged;
            }
        }

        private void FreePanels()
        {
            foreach (HotkeyIcon hotkeyIcon in _hotkeyIcons)
            {
                // Each icon is unlocked before it goes back to the pool, so the pooled object is
                // handed out unlocked.
                hotkeyIcon.Lock(false);
                UI.Pools.KeyIcons.Put(hotkeyIcon.gameObject, true);
            }

            _hotkeyIcons.Clear();
        }

        private void OnInputModeChanged(InputController.InputMode obj)
        {
            if (!string.IsNullOrEmpty(_keyId))
            {
                Initialize(_keyId, _showBind);
            }
        }

        private void OnLargeTextChanged()
        {
            if (!string.IsNullOrEmpty(_keyId))
            {
                Initialize(_keyId, _showBind);
            }
        }
    }
}
