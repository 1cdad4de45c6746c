/*
 * Represents one button of a time-speed selector. A click shows the running arrows and reports the
 * button through OnClicked. MakeSelected marks the chosen button by disabling it and showing its
 * arrows.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class TimeScaleButton : MonoBehaviour
    {
        [SerializeField] private CommonButton _button;
        [SerializeField] private GameObject _runningArrows;
        [SerializeField] private UiFrameAnimator _arrowsAnimator;
        [SerializeField] private TimeScale _timeScale;
        public TimeScale TimeScale => _timeScale;

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<TimeScaleButton> OnClicked = a => { };

        public void MakeSelected(bool value)
        {
            // Clears any hover state before the interactability changes.
            _button.OnPointerExit(null);
            _button.SetInteractable(!value, true);
            _runningArrows.gameObject.SetActive(value);
        }

        /// <summary>
        /// Freezing turns off looping and auto-play. The animator is stopped or restarted right
        /// away only while its object is active; otherwise the new auto-play setting takes effect
        /// on its next enable.
        /// </summary>
        public void FreezeAnimation(bool val)
        {
            _arrowsAnimator.SetLooped(!val);
            _arrowsAnimator.SetAutoPlay(!val);

            if (_arrowsAnimator.gameObject.activeSelf)
            {
                if (val)
                {
                    _arrowsAnimator.Stop();
                }
                else
                {
                    _arrowsAnimator.Play();
                }
            }
        }
        
        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        private void ButtonOnClick(CommonButton arg1, int arg2)
        {
            _runningArrows.gameObject.SetActive(true);
            OnClicked(this);
        }
    }
}
