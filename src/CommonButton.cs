/*
 * A UI button that swaps its background sprite and caption colour between normal, hover, pressed
 * and disabled looks. Pointer events drive it, and so do the Navigable overrides, which reuse the
 * pointer handlers with null event data. Clicks raise OnClick with the button and a click count.
 * _currentBg and _currentColor hold the resting or hover look, so that OnPointerUp can restore it
 * after the pressed look. RefreshVisual runs on enable and when interactability changes, and
 * resets the button to the normal or disabled look.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CommonButton : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private bool _interactable = true;

        [SerializeField]
        private string _captionTag;

        [SerializeField]
        protected LocalizableLabel _captionLabel;

        public TextMeshProUGUI captionText;
        public Color normalCaptionColor = Color.white;
        public Color hoverCaptionColor = Color.white;
        public Color pressedCaptionColor = Color.white;
        public Color disabledCaptionColor = Color.white;

        public Image background;
        public Sprite normalBgSprite;
        public Sprite hoverBgSprite;
        public Sprite pressedBgSprite;
        public Sprite disabledBgSprite;

        /// <summary>
        /// OnPointerUp restores these two fields. OnPointerDown never writes them, so pressing and
        /// then releasing returns to hover if hover was the last state recorded.
        /// </summary>
        private Sprite _currentBg;
        private Color _currentColor;

        private ITooltipHandler _tooltipHandler;

        /// <summary>
        /// The empty delegate lets OnClick be invoked without a null check, even with no
        /// subscribers.
        /// </summary>
        public event Action<CommonButton, int> OnClick = delegate { };

        /// <summary>
        /// This flag is updated on enter and exit even while the button is not interactable, and is
        /// cleared on disable.
        /// </summary>
        protected bool _isCursorOver;

        public override bool IsInteractable => _interactable;

        public LocalizableLabel CaptionLabel => _captionLabel;

        public virtual void SetInteractable(bool value, bool refreshVisual = true)
        {
            // Setting the same value returns early, so no refresh happens even when refreshVisual
            // is true.
            if (_interactable == value)
                return;
            _interactable = value;
            // With refreshVisual false, the old look stays until the next OnEnable or the next
            // real change.
            if (refreshVisual)
                RefreshVisual();
        }

        public void ChangeLabel(string tag)
        {
            // The tag is kept even when there is no label, and OnEnable reapplies a non-empty tag
            // whenever a label is present.
            _captionTag = tag;
            if (_captionLabel != null)
                _captionLabel.ChangeLabel(_captionTag);
        }

        public override void Select()
        {
            // The null event data is safe only because OnPointerEnter, OnPointerExit and
            // OnPointerDown never read their argument.
            OnPointerEnter(null);
            _tooltipHandler?.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
            _tooltipHandler?.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            // This shows the pressed look and then fires a silent click. Nothing here calls
            // OnPointerUp, so the pressed look remains until another state change.
            OnPointerDown(null);
            EvaluateClick();
        }

        public void InitCaption(string text)
        {
            captionText.text = text;
            captionText.color = normalCaptionColor;
        }

        public void EvaluateClick(bool withSound = false)
        {
            if (!IsInteractable)
                return;
            if (withSound)
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            // Programmatic clicks always report a count of 1.
            OnClick(this, 1);
        }

        public void RefreshNormalBackground(Sprite sp)
        {
            normalBgSprite = sp;
            background.sprite = normalBgSprite;
            _currentBg = background.sprite;
        }

        public void RefreshNormalCaptionColor(Color color)
        {
            normalCaptionColor = color;
            captionText.color = normalCaptionColor;
            if (_captionLabel != null)
                _captionLabel.Text.color = normalCaptionColor;
            _currentColor = normalCaptionColor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only left clicks count. clickCount passes through unchanged, so a quick second click
            // reaches subscribers as 2.
            if (!IsInteractable || eventData.button != PointerEventData.InputButton.Left)
                return;
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            OnClick(this, eventData.clickCount);
        }

        public void Select(bool val)
        {
            // This sets the sprite directly without updating _currentBg and without checking
            // interactability. A later pointer release restores the previously recorded sprite
            // instead.
            background.sprite = val ? pressedBgSprite : normalBgSprite;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isCursorOver = true;
            if (!IsInteractable)
                return;
            // The hover look is applied only when the button is interactable. The cursor flag has
            // already been set above.
            background.sprite = hoverBgSprite;
            _currentBg = background.sprite;
            if (captionText != null)
            {
                captionText.color = hoverCaptionColor;
                _currentColor = captionText.color;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isCursorOver = false;
            if (!IsInteractable)
                return;
            background.sprite = normalBgSprite;
            _currentBg = background.sprite;
            if (captionText != null)
            {
                captionText.color = normalCaptionColor;
                _currentColor = captionText.color;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsInteractable)
                return;
            background.sprite = pressedBgSprite;
            // The pressed caption colour is not recorded, which leaves OnPointerUp free to restore
            // the prior one.
            if (!(captionText != null))
                return;
            captionText.color = pressedCaptionColor;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsInteractable)
                return;
            // This returns to whatever enter, exit or refresh last recorded.
            background.sprite = _currentBg;
            if (!(captionText != null))
                return;
            captionText.color = _currentColor;
        }

        protected virtual void Awake()
        {
            _tooltipHandler = GetComponent<ITooltipHandler>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // An empty or null tag leaves the label's current text alone.
            if (_captionLabel != null && !string.IsNullOrEmpty(_captionTag))
                _captionLabel.ChangeLabel(_captionTag);
            RefreshVisual();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _isCursorOver = false;
            // Hides any tooltip, because a disabled button gets no exit event.
            _tooltipHandler?.OnPointerExit(null);
        }

        private void RefreshVisual()
        {
            if (!_interactable)
            {
                _currentBg = disabledBgSprite;
                background.sprite = _currentBg;
                // The label takes precedence. When both a label and captionText exist, only the
                // label's text is recoloured here, whereas RefreshNormalCaptionColor sets both.
                if (_captionLabel != null)
                {
                    _captionLabel.Text.color = disabledCaptionColor;
                    _currentColor = disabledCaptionColor;
                }
                else if (captionText != null)
                {
                    captionText.color = disabledCaptionColor;
                    _currentColor = disabledCaptionColor;
                }
            }
            else
            {
                // This resets to the normal look even if the cursor is still over the button.
                _currentBg = normalBgSprite;
                background.sprite = _currentBg;
                if (_captionLabel != null)
                {
                    _captionLabel.Text.color = normalCaptionColor;
                    _currentColor = normalCaptionColor;
                }
                else if (captionText != null)
                {
                    captionText.color = normalCaptionColor;
                    _currentColor = normalCaptionColor;
                }
            }
        }
    }
}
