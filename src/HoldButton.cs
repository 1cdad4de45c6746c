/*
 * A button that, while held, raises OnHold repeatedly with a rising count. Between raises it waits
 * for the threshold at the count's position in _holdThreshold, or for the last threshold once the
 * count runs past the array. Holding works through the Confirm UI key while the button is selected
 * by navigation, or through the left mouse button while the cursor is over it. Releasing resets
 * the count.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class HoldButton : CommonButton
    {
        [SerializeField]
        private float[] _holdThreshold;

        private readonly Timer _timer = new Timer();

        private bool _selected;

        private int _holdCount;

        public event Action<int> OnHold = delegate
        {
        };

        public override void Select()
        {
            base.Select();
            _selected = true;
        }

        public override void Diselect()
        {
            base.Diselect();
            _selected = false;
            _holdCount = 0;
        }

        public override void EvaluateConfirm()
        {
            base.EvaluateConfirm();
            // Restarts the timer, so the first hold step is measured from the confirm press.
            _timer.Start();
        }

        private void Update()
        {
            bool mouseButton = Input.GetMouseButton(0);
            bool flag = mouseButton && _isCursorOver;
            if (_selected || flag)
            {
                if (!IsInteractable)
                {
                    return;
                }

                // A fresh mouse press restarts counting from zero.
                if (Input.GetMouseButtonDown(0))
                {
                    _holdCount = 0;
                    _timer.Start();
                }

                if (SingletonMonoBehaviour<InputController>.Instance.IsKey("Confirm", "UI") || flag)
                {
                    // With thresholds {0.5, 0.2}, OnHold(1) fires after 0.5 s, OnHold(2) 0.2 s
                    // later, and every later raise follows at 0.2 s intervals. The timer restarts
                    // after each raise.
                    if (_timer.Time > ((_holdCount < _holdThreshold.Length) ? _holdThreshold[_holdCount] : _holdThreshold[_holdThreshold.Length - 1]))
                    {
                        _holdCount++;
                        _timer.Start();
                        OnHold(_holdCount);
                    }
                }
                else
                {
                    _holdCount = 0;
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _selected = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _timer.Start();
            _holdCount = 0;
        }
    }
}
