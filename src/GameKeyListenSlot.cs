/*
 * One rebinding slot for a game key. It shows the localized binding, reports clicks and confirms
 * to a listener, and while hovered forwards Delete presses as a request to remove the bind.
 * Initialize decides whether the slot can be rebound. If it can't, the slot uses the no-rebind
 * background, enables the cannot-bind hint handler, ignores hover and Delete, plays the empty
 * sound on click, and reports itself as non-interactable to navigation. Select and Diselect drive
 * the same hover code the pointer uses.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GameKeyListenSlot : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Navigation treats a slot that cannot be rebound as not interactable.
        /// </summary>
        public override bool IsInteractable => _canBind;

        [SerializeField]
        private Image _slotBg;
        [SerializeField]
        private TextMeshProUGUI _key;
        [SerializeField]
        private Sprite _normalSlotBgSprite;
        [SerializeField]
        private Sprite _hoverSlotBgSprite;
        [SerializeField]
        private Sprite _noRebindSlotBgSprite;
        [SerializeField]
        private HintTooltipHandler _cannotBindHandler;
        private IGameKeyListenSlot _listener;

        private bool _isPointerEnter;
        private bool _canBind;

        public override void Select()
        {
            base.Select();
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            base.Diselect();
            OnPointerExit(null);
        }

        /// <summary>
        /// A navigation confirm notifies the listener directly, without the click sound or the
        /// _canBind check that a pointer click goes through.
        /// </summary>
        public override void EvaluateConfirm()
        {
            _listener?.OnGameKeySlotClicked(this);
        }

        public void Initialize(string keyId, InputHelper.ShowBind showBind, bool canBind, IGameKeyListenSlot listener)
        {
            // The background is chosen once here; the hover handlers then swap only between the
            // normal and hover sprites.
            _slotBg.sprite = (canBind ? _normalSlotBgSprite : _noRebindSlotBgSprite);
            _listener = listener;
            _canBind = canBind;
            _cannotBindHandler.enabled = !canBind;

            _key.text = InputHelper.LocalizeGameKey(keyId, showBind);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_canBind)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            _listener?.OnGameKeySlotClicked(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_canBind)
            {
                return;
            }

            _slotBg.sprite = _hoverSlotBgSprite;
            _isPointerEnter = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_canBind)
            {
                return;
            }

            _slotBg.sprite = _normalSlotBgSprite;
            _isPointerEnter = false;
        }

        /// <summary>
        /// Delete is polled every frame, and it counts only while the pointer or the navigation
        /// selection is on the slot.
        /// </summary>
        private void Update()
        {
            if (!_canBind)
            {
                return;
            }

            if (_isPointerEnter && InputHelper.GetKeyDown(KeyCode.Delete))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                _listener?.DeleteBind(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears the hover state, so after re-enabling, Delete does nothing until the slot is
            // hovered or selected again.
            _isPointerEnter = false;
        }
    }
}
