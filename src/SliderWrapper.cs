/*
 * Wraps a Unity UI Slider as a keyboard or gamepad navigable control. Confirming captures input,
 * tints the fill bar yellow and records the current value so it can be restored later. While input
 * is captured, ProcessInput steps the value left or right by an amount that grows the longer the
 * axis is held. Confirm keeps the new value and Back restores the recorded one. A listener on the
 * slider's onValueChanged keeps the value label in one of three display formats, and OnEnable
 * refreshes that label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SliderWrapper : Navigable
    {
        [SerializeField]
        private Slider _slider;

        [SerializeField]
        private Image _sliderFillBar;

        [SerializeField]
        private TextMeshProUGUI _valueText;

        [SerializeField]
        private Image _border;

        [SerializeField]
        private float _sliderStep;

        [SerializeField]
        private Color _barColor;

        [SerializeField]
        private VisibleMode _visibleMode;

        /// <summary>
        /// Successive hold intervals, compared against _timer, before the step grows again; once
        /// _holdCount passes the end, the last entry repeats. With the defaults, the first increase
        /// comes after 0.4 and each later one every 0.2.
        /// </summary>
        [SerializeField]
        private float[] _holdThreshold = new[] { 0.4f, 0.2f };

        [NonSerialized]
        private int _holdCount;

        [NonSerialized]
        private readonly Timer _keyThresholdTimer = new Timer();

        [NonSerialized]
        private readonly Timer _timer = new Timer();

        private float _currentValue;

        private float _origValue;

        /// <summary>
        /// A slider whose min equals max has nothing to adjust, so it reports itself as not
        /// interactable.
        /// </summary>
        public override bool IsInteractable => !Mathf.Approximately(_slider.minValue, _slider.maxValue);

        public void SetSliderStep(float value)
        {
            _sliderStep = value;
        }

        public override void Select()
        {
            // The border highlight is hidden while this control holds captured input.
            _border.gameObject.SetActive(!IsInputCaptured);
        }

        public override void Diselect()
        {
            _sliderFillBar.color = _barColor;
            _border.gameObject.SetActive(false);
        }

        public override void EvaluateConfirm()
        {
            // _currentValue is the working value that ProcessInput clamps and writes back;
            // _origValue is the snapshot that Back and UncaptureInput restore.
            _currentValue = _slider.value;
            _origValue = _slider.value;
            _sliderFillBar.color = Colors.Yellow;
            IsInputCaptured = true;
        }

        public override void UncaptureInput()
        {
            base.UncaptureInput();
            _sliderFillBar.color = _barColor;
            // Leaving capture through this path discards any edits by restoring the value recorded
            // at confirm time.
            _slider.value = _origValue;
        }

        public override void ProcessInput()
        {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            var speed = inputController.GetAxis("UI", "Movement", out var axisNum, GameSettings.Instance.KeyThreshold, _keyThresholdTimer);
            // When there is no horizontal movement and no axis index, the hold streak resets and
            // the timer restarts, so the next press begins at the base step.
            if (speed.x == 0 && axisNum == 0)
            {
                _holdCount = 0;
                _timer.Start();
            }
            else
            {
                if (!_timer.Started)
                {
                    _timer.Start();
                }

                // The index is clamped to the last threshold, so long holds keep growing at the
                // final interval instead of running off the array.
                var holdValue = _holdCount >= _holdThreshold.Length ? _holdThreshold[_holdThreshold.Length - 1] : _holdThreshold[_holdCount];
                if (_timer.Time > holdValue)
                {
                    _holdCount++;
                    _timer.Start();
                }
            }

            // The step is the base step times (1 + _holdCount); for example, a base of 1 with
            // _holdCount 2 gives 3.
            var step = _sliderStep + (_sliderStep * _holdCount);
            // A movement returns early, so Confirm and Back are not checked on the same frame as a
            // value change.
            if (speed.x < 0)
            {
                _currentValue = Mathf.Clamp(_currentValue - step, _slider.minValue, _slider.maxValue);
                _slider.value = _currentValue;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
                return;
            }
            else if (speed.x > 0)
            {
                _currentValue = Mathf.Clamp(_currentValue + step, _slider.minValue, _slider.maxValue);
                _slider.value = _currentValue;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
                return;
            }

            if (inputController.IsKeyDown("Confirm", "UI"))
            {
                // Confirm releases capture and keeps the slider at its edited value.
                IsInputCaptured = false;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
                return;
            }

            if (inputController.IsKeyDown("Back", "UI"))
            {
                _sliderFillBar.color = _barColor;
                _slider.value = _origValue;
                IsInputCaptured = false;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            }
        }

        private void Awake()
        {
            _keyThresholdTimer.Start();
            _slider.onValueChanged.AddListener(OnSliderValueChanged);
            _sliderFillBar.color = _barColor;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            OnSliderValueChanged(_slider.value);
        }

        private void OnSliderValueChanged(float arg0)
        {
            // Without a label assigned, value changes are not displayed.
            if (_valueText != null)
            {
                switch (_visibleMode)
                {
                    case VisibleMode.Default:
                        // Shows the value as a whole-number percentage of maxValue; the minimum is
                        // not subtracted. For example, 0.5 with a max of 1 gives "50".
                        _valueText.text = string.Format("{0:0.}", (arg0 / _slider.maxValue) * 100f);
                        break;

                    case VisibleMode.Milliseconds:
                        // The same ratio scaled to 1000, followed by a localized unit label; for
                        // example, 0.25 with a max of 1 gives "250" plus the label.
                        _valueText.text = $"{string.Format("{0:0.}", (arg0 / _slider.maxValue) * 1000f)} {Localization.Get("ui.label.milliseconds")}";
                        break;

                    case VisibleMode.WholeNumbers:
                        // Shows the raw slider value rounded to the nearest integer.
                        _valueText.text = Mathf.RoundToInt(arg0).ToString();
                        break;
                }
            }
        }

        public enum VisibleMode
        {
            Default,
            Milliseconds,
            WholeNumbers,
        }
    }
}
