/*
 * Builds and maintains the key-rebinding list of the settings screen. InitKeys returns the
 * previous panels to a pool, then takes one GameKeySetupPanel for each InputController key that
 * applies to the current input mode. It orders the panels under three section headers and links
 * their slots for directional navigation. Clicking a slot stores the panel and slot in _bindPanel
 * and _bindSlot and opens BindGameKeyWindow. That window's keyboard or controller result is
 * written into the chosen slot, matching binds are cleared from other keys of the same layout, and
 * each change is saved and announced through InputController.RaiseKeyChange. The list is rebuilt
 * on each Show and on input-mode changes while enabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class KeybindingPage : GameSettingsPage
    {
        [SerializeField]
        private Transform _gameBlockHeader,
            _systemBlockHeader,
            _hotkeysBlockHeader;
        [SerializeField]
        private Transform _gameKeyPanelsRoot;
        [SerializeField]
        private Pool _gameKeyPanelsPool;

        /// <summary>
        /// Panels currently taken from _gameKeyPanelsPool, in display order; navigation links and
        /// duplicate checks run over this list.
        /// </summary>
        private readonly List<GameKeySetupPanel> _gameKeySetupPanels = new();
        /// <summary>
        /// _bindPanel and _bindSlot are set by PanelOnSlotClicked and read by the BindGameKeyWindow
        /// callbacks. Slot 0 means Bind1, and any other value means Bind2.
        /// </summary>
        private GameKeySetupPanel _bindPanel;
        private int _bindSlot;

        public override void Show()
        {
            if (gameObject.activeSelf)
            {
                return;
            }

            // The panels are rebuilt before base.Show, so the page appears with its list already
            // filled for the current input mode.
            InitKeys();
            base.Show();
        }

        public override void ResetToDefault()
        {
            // Every InputController key is reset and saved, including keys filtered out of the
            // list for the current input mode. Visible panels are then re-initialized in place
            // rather than rebuilt.
            foreach (var key in SingletonMonoBehaviour<InputController>.Instance.Keys)
            {
                key.ResetToDefault();
                key.Save();
            }

            foreach (var panel in _gameKeySetupPanels)
            {
                panel.Initialize(panel.GameKey);
            }

            PlayerPrefs.Save();
            RaiseSettingsChanged();
            SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(string.Empty);
        }

        private void Start()
        {
            // These subscriptions to the bind window are made once and kept for the component's
            // lifetime.
            UI.Get<BindGameKeyWindow>().OnKeyBinded += BindGameKeyWindowOnKeyBinded;
            UI.Get<BindGameKeyWindow>().OnControllerKeyBinded += BindGameKeyWindowOnControllerKeyBinded;
        }

        private void OnEnable()
        {
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
        }

        private void OnDisable()
        {
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= OnInputModeChanged;
            }
        }

        private void InitKeys()
        {
            // Handlers are detached before a panel goes back to the pool, so a reused panel does
            // not call this page twice per event.
            foreach (var panel in _gameKeySetupPanels)
            {
                panel.OnSlotClicked -= PanelOnSlotClicked;
                panel.OnDeleteBind -= PanelOnDeleteBind;
                _gameKeyPanelsPool.Put(panel.gameObject);
            }

            _gameKeySetupPanels.Clear();

            var inputManager = SingletonMonoBehaviour<InputController>.Instance;
            // The game header moves to the top. The system and Hotkeys headers move to the end
            // when the first key of their layout is reached, so the panels appended after them sit
            // below. This grouping holds only when Keys lists each layout's keys together, in
            // game, UI, Hotkeys order.
            _gameBlockHeader.transform.SetAsFirstSibling();
            var uiHeaderInstantiated = false;
            var hotkeysHeaderInstantiated = false;

            foreach (var key in SingletonMonoBehaviour<InputController>.Instance.Keys)
            {
                // A key with an empty ExclusiveInputMode list is shown in every mode; otherwise it
                // is shown only when the current mode is in that list.
                if (key.Record.ExclusiveInputMode.Count > 0 && !key.Record.ExclusiveInputMode.Contains(inputManager.Mode))
                {
                    continue;
                }

                if (key.Record.Layout == "UI" && !uiHeaderInstantiated)
                {
                    _systemBlockHeader.transform.SetAsLastSibling();
                    uiHeaderInstantiated = true;
                }

                if (key.Record.Layout == "Hotkeys" && !hotkeysHeaderInstantiated)
                {
                    _hotkeysBlockHeader.transform.SetAsLastSibling();
                    hotkeysHeaderInstantiated = true;
                }

                var panel = _gameKeyPanelsPool.Take().GetComponent<GameKeySetupPanel>();
                panel.transform.SetParent(_gameKeyPanelsRoot, false);
                panel.transform.SetAsLastSibling();
                panel.OnSlotClicked += PanelOnSlotClicked;
                panel.OnDeleteBind += PanelOnDeleteBind;
                panel.Initialize(key);
                _gameKeySetupPanels.Add(panel);
            }

            for (var i = 0; i < _gameKeySetupPanels.Count; i++)
            {
                var target = _gameKeySetupPanels[i];
                target.Bind1Navigable.ClearCustomTransitions();
                target.Bind2Navigable.ClearCustomTransitions();
                // Left from Bind1 targets Bind1 itself, holding focus at the left edge; Bind2 gets
                // no Right transition here.
                target.Bind1Navigable.AddCustomTransition(Direction.Right, target.Bind2Navigable);
                target.Bind1Navigable.AddCustomTransition(Direction.Left, target.Bind1Navigable);
                target.Bind2Navigable.AddCustomTransition(Direction.Left, target.Bind1Navigable);

                // Up and Down link the same column of neighbouring panels. With three panels, the
                // first gets only Down, the last only Up, and the middle one both.
                if (i < _gameKeySetupPanels.Count - 1)
                {
                    var next = _gameKeySetupPanels[i + 1];
                    target.Bind1Navigable.AddCustomTransition(Direction.Down, next.Bind1Navigable);
                    target.Bind2Navigable.AddCustomTransition(Direction.Down, next.Bind2Navigable);
                }

                if (i > 0)
                {
                    var previous = _gameKeySetupPanels[i - 1];
                    target.Bind1Navigable.AddCustomTransition(Direction.Up, previous.Bind1Navigable);
                    target.Bind2Navigable.AddCustomTransition(Direction.Up, previous.Bind2Navigable);
                }
            }

            // Vector2.up scrolls the list back to the top after each rebuild.
            _scrollRect.normalizedPosition = Vector2.up;
        }

        private void OnInputModeChanged(InputController.InputMode obj)
        {
            // Rebuilt because the ExclusiveInputMode filter depends on the current mode.
            InitKeys();
        }

        private void BindGameKeyWindowOnKeyBinded(List<KeyCode> obj)
        {
            // The new bind replaces the chosen slot. If the key's other slot holds the same
            // combination, that slot is reset to a lone KeyCode.None, so one key never carries the
            // same bind twice.
            if (_bindSlot == 0)
            {
                _bindPanel.GameKey.Bind1.Clear();
                _bindPanel.GameKey.Bind1.AddRange(obj);

                if (InputHelper.EqualBinds(_bindPanel.GameKey.Bind2, obj))
                {
                    _bindPanel.GameKey.Bind2.Clear();
                    _bindPanel.GameKey.Bind2.Add(KeyCode.None);
                }
            }
            else
            {
                _bindPanel.GameKey.Bind2.Clear();
                _bindPanel.GameKey.Bind2.AddRange(obj);

                if (InputHelper.EqualBinds(_bindPanel.GameKey.Bind1, obj))
                {
                    _bindPanel.GameKey.Bind1.Clear();
                    _bindPanel.GameKey.Bind1.Add(KeyCode.None);
                }
            }

            _bindPanel.GameKey.Save();

            // Clears the same bind from other keys of the same layout. For example, binding Space
            // to a UI key resets any other UI key's slot that held Space, while keys of other
            // layouts keep it. Nothing is cleared when the bound key's layout is Hotkeys.
            foreach (var panel in _gameKeySetupPanels)
            {
                // Hotkeys can repeat themselves
                if (panel == _bindPanel || _bindPanel.GameKey.Record.Layout == "Hotkeys" || panel.GameKey.Record.Layout != _bindPanel.GameKey.Record.Layout)
                {
                    continue;
                }

                if (InputHelper.EqualBinds(panel.GameKey.Bind1, obj))
                {
                    panel.GameKey.Bind1.Clear();
                    panel.GameKey.Bind1.Add(KeyCode.None);
                    // Each cleared key is refreshed, saved and announced on its own, before the
                    // bound key's final notification.
                    RefreshRelatedPanels(panel.GameKey);
                    panel.GameKey.Save();
                    SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(panel.GameKey.Record.Id);
                }

                if (InputHelper.EqualBinds(panel.GameKey.Bind2, obj))
                {
                    panel.GameKey.Bind2.Clear();
                    panel.GameKey.Bind2.Add(KeyCode.None);
                    RefreshRelatedPanels(panel.GameKey);
                    panel.GameKey.Save();
                    SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(panel.GameKey.Record.Id);
                }
            }

            RefreshRelatedPanels(_bindPanel.GameKey);
            RaiseSettingsChanged();
            SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(_bindPanel.GameKey.Record.Id);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Mirrors the keyboard handler for controller binds, with ControllerAction.None as the
        /// empty slot. The skip condition is reordered but tests the same three cases.
        /// </summary>
        private void BindGameKeyWindowOnControllerKeyBinded(List<ControllerAction> obj)
        {
            if (_bindSlot == 0)
            {
                _bindPanel.GameKey.ControllerBind1.Clear();
                _bindPanel.GameKey.ControllerBind1.AddRange(obj);

                if (InputHelper.EqualBinds(_bindPanel.GameKey.ControllerBind2, obj))
                {
                    _bindPanel.GameKey.ControllerBind2.Clear();
                    _bindPanel.GameKey.ControllerBind2.Add(ControllerAction.None);
                }
            }
            else
            {
                _bindPanel.GameKey.ControllerBind2.Clear();
                _bindPanel.GameKey.ControllerBind2.AddRange(obj);

                if (InputHelper.EqualBinds(_bindPanel.GameKey.ControllerBind1, obj))
                {
                    _bindPanel.GameKey.ControllerBind1.Clear();
                    _bindPanel.GameKey.ControllerBind1.Add(ControllerAction.None);
                }
            }

            _bindPanel.GameKey.Save();

            foreach (var panel in _gameKeySetupPanels)
            {
                // Hotkeys can repeat themselves
                if (panel == _bindPanel || panel.GameKey.Record.Layout != _bindPanel.GameKey.Record.Layout || _bindPanel.GameKey.Record.Layout == "Hotkeys")
                {
                    continue;
                }

                if (InputHelper.EqualBinds(panel.GameKey.ControllerBind1, obj))
                {
                    panel.GameKey.ControllerBind1.Clear();
                    panel.GameKey.ControllerBind1.Add(ControllerAction.None);
                    RefreshRelatedPanels(panel.GameKey);
                    panel.GameKey.Save();
                    SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(panel.GameKey.Record.Id);
                }

                if (InputHelper.EqualBinds(panel.GameKey.ControllerBind2, obj))
                {
                    panel.GameKey.ControllerBind2.Clear();
                    panel.GameKey.ControllerBind2.Add(ControllerAction.None);
                    RefreshRelatedPanels(panel.GameKey);
                    panel.GameKey.Save();
                    SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(panel.GameKey.Record.Id);
                }
            }

            RefreshRelatedPanels(_bindPanel.GameKey);
            RaiseSettingsChanged();
            SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(_bindPanel.GameKey.Record.Id);
            PlayerPrefs.Save();
        }

        private void PanelOnSlotClicked(GameKeySetupPanel panel, int arg2)
        {
            // Clicks are ignored while the page is inactive, so the bind window opens only for a
            // visible list.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // The target is stored before the window opens, because the bind callbacks read it
            // when the result arrives.
            _bindPanel = panel;
            _bindSlot = arg2;
            UI.Chain<BindGameKeyWindow>().Invoke(v => {v.Configure(panel.GameKey); }).Show(true);
        }

        private void PanelOnDeleteBind(GameKeySetupPanel arg1, int arg2)
        {
            // Only keyboard slots are cleared here; controller binds stay. An already empty slot
            // is left as is and raises no settings-changed event, but the save, the key-change
            // notice and PlayerPrefs.Save below still run.
            if (arg2 == 0)
            {
                if (!InputHelper.IsNotSet(arg1.GameKey.Bind1))
                {
                    arg1.GameKey.Bind1.Clear();
                    arg1.GameKey.Bind1.Add(KeyCode.None);
                    RefreshRelatedPanels(arg1.GameKey);
                    RaiseSettingsChanged();
                }
            }
            else
            {
                if (!InputHelper.IsNotSet(arg1.GameKey.Bind2))
                {
                    arg1.GameKey.Bind2.Clear();
                    arg1.GameKey.Bind2.Add(KeyCode.None);
                    RefreshRelatedPanels(arg1.GameKey);
                    RaiseSettingsChanged();
                }
            }

            arg1.GameKey.Save();
            SingletonMonoBehaviour<InputController>.Instance.RaiseKeyChange(arg1.GameKey.Record.Id);
            PlayerPrefs.Save();
        }

        private void RefreshRelatedPanels(GameKey key)
        {
            // Re-initializes the panel of this key and each panel whose OtherKeyIdToPress names
            // it, so their displayed binds follow the change.
            foreach (var otherPanel in _gameKeySetupPanels)
            {
                if (otherPanel.GameKey.Record.Id == key.Record.Id || otherPanel.GameKey.Record.OtherKeyIdToPress == key.Record.Id)
                {
                    otherPanel.Initialize(otherPanel.GameKey);
                }
            }
        }
    }
}
