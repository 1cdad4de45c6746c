/*
 * One row of a key-rebinding list: a localized description label and two GameKeyListenSlot
 * children for the first and second bind. Initialize reads the active input mode to learn which
 * binds are immutable and whether the key has any bind at all. It then colours the label, sizes
 * the row from the label's height, and initializes both slots with this panel as their listener.
 * Slot clicks and delete requests come back through the IGameKeyListenSlot methods. They are
 * raised again as events carrying this panel and a slot index: 0 for the first bind, 1 for the
 * second.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GameKeySetupPanel : MonoBehaviour, IGameKeyListenSlot
    {
        [SerializeField]
        private TextMeshProUGUI _label;
        [SerializeField]
        private LayoutElement _layoutElement;
        [SerializeField]
        private ContentSizeFitter _labelSizeFitter;
        [SerializeField]
        private GameKeyListenSlot _bind1;
        [SerializeField]
        private GameKeyListenSlot _bind2;
        [SerializeField]
        private Color _normalLabelColor;
        [SerializeField]
        private Color _noBindsLabelColor;

        public GameKey GameKey { get; private set; }

        public Navigable Bind1Navigable => _bind1;

        public Navigable Bind2Navigable => _bind2;

        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check.
        /// </summary>
        public event Action<GameKeySetupPanel, int> OnSlotClicked = delegate
        {
        };

        public event Action<GameKeySetupPanel, int> OnDeleteBind = delegate
        {
        };

        public void Initialize(GameKey gameKey)
        {
            GameKey = gameKey;
            _label.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("gamekey." + gameKey.Record.Id + ".desc"));
            Localization.ActualizeFontAndSize(_label);
            // Non-hieroglyphic languages get a tighter, negative line spacing.
            _label.lineSpacing = ((!Singleton<Localization>.Instance.IsHieroglyphic) ? -15 : 1);
            // flag means the key has at least one bind in the active mode; arg and arg2 mean the
            // first and second bind are immutable. In any mode not listed below, these defaults
            // stand: normal label colour and both slots rebindable.
            bool flag = true;
            bool arg = false;
            bool arg2 = false;

            float num;
            switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
            {
                case InputController.InputMode.KeyboardOnly:
                case InputController.InputMode.KeyboardAndMouse:
                    arg = gameKey.Record.ImmutableBind1;
                    arg2 = gameKey.Record.ImmutableBind2;
                    if (IsNotSet(gameKey.Bind1) && IsNotSet(gameKey.Bind2))
                    {
                        flag = false;
                    }

                    break;
                case InputController.InputMode.Controller:
                    arg = gameKey.Record.ImmutableControllerBind1;
                    arg2 = gameKey.Record.ImmutableControllerBind2;
                    if (IsNotSet(gameKey.ControllerBind1) && IsNotSet(gameKey.ControllerBind2))
                    {
                        flag = false;
                    }

                    break;
            }

            if (!flag)
            {
                _label.color = _noBindsLabelColor;
            }
            else
            {
                _label.color = _normalLabelColor;
            }

            // Forces the size fitter to lay out now, so the label height read below reflects the
            // new text.
            _labelSizeFitter.SetLayoutVertical();
            RectTransform rectTransform = base.transform as RectTransform;
            num = _label.rectTransform.sizeDelta.y;
            // Heights snap to a few steps. Above 40 becomes 40, or 48 with large text. Above 20
            // becomes 27, or 34 with large text. 20 or less is raised to the 20 floor. For
            // example, a 35 label gives 27 normally.
            if (num > 40f)
            {
                num = (SingletonMonoBehaviour<GameSettings>.Instance.LargeText ? 48f : 40f);
            }
            else if (num > 20f)
            {
                num = (SingletonMonoBehaviour<GameSettings>.Instance.LargeText ? 34f : 27f);
            }

            _layoutElement.preferredHeight = Mathf.Max(num, 20f);
            // The row's own RectTransform height is set to the same value as the layout element's
            // preferred height.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, _layoutElement.preferredHeight);
            // A slot can be rebound only when its bind is not immutable.
            _bind1.Initialize(gameKey.Record.Id, InputHelper.ShowBind.Bind1, !arg, this);
            _bind2.Initialize(gameKey.Record.Id, InputHelper.ShowBind.Bind2, !arg2, this);
        }

        public void OnGameKeySlotClicked(GameKeyListenSlot slot)
        {
            // Any slot other than _bind1 maps to index 1.
            OnSlotClicked(this, (slot == _bind1) ? 0 : 1);
        }

        public void DeleteBind(GameKeyListenSlot slot)
        {
            OnDeleteBind(this, (slot == _bind1) ? 0 : 1);
        }

        /// <summary>
        /// An empty list and a list holding a single None entry both count as no bind.
        /// </summary>
        private static bool IsNotSet(List<ControllerAction> actions)
        {
            return actions.Count == 0 || (actions.Count == 1 && actions[0] == ControllerAction.None);
        }

        private static bool IsNotSet(List<KeyCode> keyCodes)
        {
            return keyCodes.Count == 0 || (keyCodes.Count == 1 && keyCodes[0] == KeyCode.None);
        }
    }
}
