/*
 * Modal capture of a new keyboard or controller binding for one GameKey. Configure sets the prompt
 * texts and arms a one-call skip, and OnEnable clears listening state and collected binds. Each
 * Process call claims input, ignores the first call, and cancels on Menu. Then, in the current
 * input mode, it waits for a moment with nothing pressed, collects up to two distinct inputs, and
 * finishes on the first call where all are released. On finishing it checks the bind against the
 * paired key, plays a click, raises the matching event and hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false, false)]
    public class BindGameKeyWindow : MonoBehaviour, IProcessable
    {
        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check.
        /// </summary>
        public event Action<List<KeyCode>> OnKeyBinded = (a) => { };

        public event Action<List<ControllerAction>> OnControllerKeyBinded = (a) => { };

        [SerializeField]
        private TMPro.TextMeshProUGUI _label;

        [SerializeField]
        private TMPro.TextMeshProUGUI _escTip;

        [SerializeField]
        private Color _keyColor;

        private GameKey _gameKey;
        /// <summary>
        /// Reset by Configure, not by OnEnable, so Configure must run for each showing.
        /// </summary>
        private bool _frameSkiped;
        private readonly List<KeyCode> _bindKeys = new();
        private readonly List<KeyCode> _currentFramePressedKeys = new();
        private readonly List<ControllerAction> _bindControllerActions = new();
        private readonly List<ControllerAction> _currentFramePressedControllerActions = new();
        /// <summary>
        /// Becomes true only on a call where nothing is pressed, so inputs already held when the
        /// window opens are never collected.
        /// </summary>
        private bool _readyToListen;

        public void Configure(GameKey gameKey)
        {
            _gameKey = gameKey;
            _frameSkiped = false;
            _label.text = Localization.Get("ui.controls.bindKey") + Environment.NewLine +
                          FormatHelper.WrapInColor(Localization.Get("gamekey." + gameKey.Record.Id + ".desc"), _keyColor);
            _escTip.text = FormatHelper.SafeFormat(Localization.Get("ui.controls.bindEscTip"), FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Menu", InputHelper.ShowBind.Bind1First), _keyColor));
            Localization.ActualizeFontAndSize(_label);
            Localization.ActualizeFontAndSize(_escTip, TextContext.SmallNumbers);
            InputHelper.AdjustTextForHotkeys(_escTip);
        }

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
            // The first Process call after Configure only sets the flag and returns without
            // reading input.
            if (!_frameSkiped)
            {
                _frameSkiped = true;
                return;
            }

            // Menu closes the window without raising either event.
            if (SingletonMonoBehaviour<InputController>.Instance.IsKeyDown("Menu", "UI", false))
            {
                UI.Hide<BindGameKeyWindow>();
                return;
            }

            if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.Controller)
            {
                SingletonMonoBehaviour<InputController>.Instance.GetAllPressedControllerActions(_currentFramePressedControllerActions);
                if (!_readyToListen && _currentFramePressedControllerActions.Count == 0)
                {
                    //Первый кадр уже может быть не чистым.
                    _readyToListen = true;
                    return;
                }

                if (!_readyToListen)
                {
                    return;
                }

                // The count is taken before the loop below empties the list; a count of zero later
                // means everything has been released.
                var currentFramePressedControllerActionsCount = _currentFramePressedControllerActions.Count;

                // For example, with an empty bind and A, B, C pressed, A and B are added and C is
                // left. A duplicate is removed without being added.
                while (_bindControllerActions.Count < 2 && _currentFramePressedControllerActions.Count > 0)
                {
                    var bind = _currentFramePressedControllerActions[0];
                    if (!_bindControllerActions.Contains(bind))
                    {
                        _bindControllerActions.Add(bind);
                    }
                    _currentFramePressedControllerActions.RemoveAt(0);
                }

                // Completion fires on release. For example, press A, add B, then release both: on
                // the release call the count is 0 and the bind is [A, B].
                if (_readyToListen && currentFramePressedControllerActionsCount == 0 && _bindControllerActions.Count > 0 && IsValidBind(_bindControllerActions))
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                    // Listeners get the internal list itself, which the next OnEnable clears.
                    OnControllerKeyBinded(_bindControllerActions);
                    UI.Hide<BindGameKeyWindow>();
                }
            }
            else
            {
                _currentFramePressedKeys.Clear();

                // Every known key is polled, and right-hand Control, Alt and Shift are folded into
                // the left ones so either side binds as the same key. Holding both sides yields a
                // duplicate that the Contains check skips.
                foreach (var keyCode in InputHelper._allKeyCodes)
                {
                    var keyCodeCopy = keyCode;
                    switch (keyCode)
                    {
                        case KeyCode.RightControl: keyCodeCopy = KeyCode.LeftControl; break;
                        case KeyCode.RightAlt: keyCodeCopy = KeyCode.LeftAlt; break;
                        case KeyCode.RightShift: keyCodeCopy = KeyCode.LeftShift; break;
                    }

                    if (InputHelper.GetKey(keyCodeCopy))
                    {
                        _currentFramePressedKeys.Add(keyCodeCopy);
                    }
                }

                if (!_readyToListen && _currentFramePressedKeys.Count == 0)
                {
                    //Первый кадр уже может быть не чистым.
                    _readyToListen = true;
                    return;
                }

                if (!_readyToListen)
                {
                    return;
                }

                var currentFramePressedKeysCount = _currentFramePressedKeys.Count;

                //Bind должен содержать максимум 2 элемента, с тем, чтобы не было ужасов с бесконечным циклом. Потому что в while условие выполняется тогда, когда _currentFramePressedKeys.Count > 0
                while (_bindKeys.Count < 2 && _currentFramePressedKeys.Count > 0)
                {
                    var bind = _currentFramePressedKeys[0];
                    // Keys forbidden by the record are dropped but still removed from the list. A
                    // call where only forbidden keys are held still has a nonzero count, so it
                    // cannot complete the bind.
                    if (!_bindKeys.Contains(bind) && !_gameKey.Record.ForbiddenKeysToBind.Contains(bind))
                    {
                        _bindKeys.Add(bind);
                    }

                    _currentFramePressedKeys.RemoveAt(0);
                }

                if (_readyToListen && currentFramePressedKeysCount == 0 && _bindKeys.Count > 0 && IsValidBind(_bindKeys))
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                    OnKeyBinded(_bindKeys);
                    UI.Hide<BindGameKeyWindow>();
                }
            }
        }

        private void OnEnable()
        {
            // Each showing starts deaf to input, with no collected keys or controller actions.
            _readyToListen = false;
            _bindKeys.Clear();
            _bindControllerActions.Clear();
        }

        /// <summary>
        /// Проверяет бинд на соответствие с взаимно парными бинд'ами.
        /// Т.е., Если мы выбираем бинд для СТЭПА влево, а для СТЭПА вправо везде написано S, то такой бинд мы не примем.
        /// </summary>
        private bool IsValidBind(List<KeyCode> bind)
        {
            // Without a paired key, any non-empty bind is accepted.
            if (string.IsNullOrEmpty(_gameKey.Record.OtherKeyIdToPress))
            {
                return true;
            }

            var otherGameKey = SingletonMonoBehaviour<InputController>.Instance.GetKey(_gameKey.Record.OtherKeyIdToPress);
            // Rejected when it equals either binding of the paired key. For example, a bind [S] is
            // refused if the paired key's Bind1 is [S].
            return
                InputHelper.EqualBinds(otherGameKey.Bind1, bind) == false &&
                InputHelper.EqualBinds(otherGameKey.Bind2, bind) == false;
        }

        /// <summary>
        /// Controller counterpart of the keyboard check, comparing against ControllerBind1 and
        /// ControllerBind2.
        /// </summary>
        private bool IsValidBind(List<ControllerAction> bind)
        {
            if (string.IsNullOrEmpty(_gameKey.Record.OtherKeyIdToPress))
            {
                return true;
            }

            var otherGameKey = SingletonMonoBehaviour<InputController>.Instance.GetKey(_gameKey.Record.OtherKeyIdToPress);
            return
                InputHelper.EqualBinds(otherGameKey.ControllerBind1, bind) == false &&
                InputHelper.EqualBinds(otherGameKey.ControllerBind2, bind) == false;
        }
    }
}
