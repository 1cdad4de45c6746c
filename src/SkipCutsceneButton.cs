/*
 * Runs a hold-to-skip control for cutscenes. Progress grows while the skip hotkey is held or the
 * pointer is pressed on the button. It grows on its own when the setting to skip arrival cutscenes
 * is on and Show did not ask to ignore it. A fill bar shows the progress, and at the set duration
 * the button hides itself and raises OnSkip. Enabling and disabling add and remove an input-mode
 * listener that refreshes the key hint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SkipCutsceneButton : Navigable, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameKeyPanel _gameKeyPanel;

        [SerializeField]
        private LocalizableLabel _caption;

        [SerializeField]
        private Image _bg;

        [SerializeField]
        private Image _skipBar;

        [SerializeField]
        private CanvasGroup _skipperCanvasGroup;

        [SerializeField]
        private float _skipDuration = 1f;

        [SerializeField]
        private Sprite _normalBgSprite;

        [SerializeField]
        private Sprite _hoverBgSprite;

        private bool _ignoreSettingsSkip;

        private float _skipProgress;

        private bool _isSelected;

        private bool _mouseDown;

        public CanvasGroup CanvasGroup => this._skipperCanvasGroup;

        public event System.Action OnSkip = () =>
        {
        };

        /// <summary>
        /// Resets progress and bar so each showing starts a fresh hold; the flag decides whether
        /// the auto-skip setting applies.
        /// </summary>
        public void Show(bool ignoreSkipSettings)
        {
            this._ignoreSettingsSkip = ignoreSkipSettings;
            base.gameObject.SetActive(value: true);
            this._skipBar.fillAmount = 0f;
            this._skipProgress = 0f;
        }

        public override void Select()
        {
            this._isSelected = true;
        }

        public override void Diselect()
        {
            this._isSelected = false;
        }

        public void Hide()
        {
            base.gameObject.SetActive(value: false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this._mouseDown = true;
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick, false, 0f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this._mouseDown = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this._bg.sprite = this._hoverBgSprite;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this._bg.sprite = this._normalBgSprite;
            // Leaving the button ends the press, so dragging off stops the hold without a
            // pointer-up.
            this._mouseDown = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            InputController instance = SingletonMonoBehaviour<InputController>.Instance;
            instance.InputModeChanged += OnInputModeChanged;
            // Called at once so the key hint matches the current mode before any change event.
            OnInputModeChanged(instance.Mode);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears held state so a later showing does not resume a stale press.
            this._isSelected = false;
            this._mouseDown = false;
            this._bg.sprite = this._normalBgSprite;
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= OnInputModeChanged;
            }
        }

        private void Update()
        {
            if (SingletonMonoBehaviour<GameSettings>.Instance.SkipArrivalCutscenes && !this._ignoreSettingsSkip)
            {
                this._skipProgress += Time.deltaTime;
            }
            else
            {
                InputController instance = SingletonMonoBehaviour<InputController>.Instance;
                // Precedence groups this as (selected or keyboard-and-mouse mode, and hotkey held)
                // or pointer down, so a pointer press counts in any mode.
                if ((this._isSelected || instance.Mode == InputController.InputMode.KeyboardAndMouse) && instance.IsKey("SkipCutscene", "Hotkeys", false) || this._mouseDown)
                {
                    this._skipProgress += Time.deltaTime;
                }
                else
                {
                    // Releasing resets progress instead of pausing it, so the whole duration must
                    // be held in one go.
                    this._skipProgress = 0f;
                }
            }
            // With the default duration of 1, holding for 0.25 s fills a quarter of the bar;
            // clamping keeps any overshoot at full.
            this._skipBar.fillAmount = Mathf.Clamp01(this._skipProgress / this._skipDuration);
            if (this._skipProgress >= this._skipDuration)
            {
                this.Hide();
                // Progress is zeroed before listeners run, after Hide has deactivated the object.
                this._skipProgress = 0f;
                this.OnSkip();
            }
        }

        private void OnInputModeChanged(InputController.InputMode obj)
        {
            this._gameKeyPanel.Initialize("SkipCutscene", InputHelper.ShowBind.Bind1First);
            // Offsets the caption 18 units when the panel shows a symbol hotkey, otherwise 16.
            this._caption.Text.rectTransform.anchoredPosition = (this._gameKeyPanel.IsSymbolHotkeyShowing ? new Vector2(18f, 0f) : new Vector2(16f, 0f));
        }
    }
}
