/*
 * Fades a tooltip in along an animation curve and places it next to a screen point. If the tooltip
 * would cross the right or bottom screen edge, it is flipped to the left or lifted. OnEnable
 * starts the fade at zero alpha, Update samples the curve each frame, and FinalFade jumps straight
 * to full opacity. Subclasses call RecalculatePosition with a screen point. In controller or
 * keyboard-only input it anchors to the selected navigation element instead, and LateUpdate
 * repeats the placement once after layout has settled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class BaseTooltip : MonoBehaviour
    {
        [SerializeField] protected RectTransform _dragTarget;
        [SerializeField] protected Vector2 _tooltipOffset;


        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private AnimationCurve _fadeInCurve;
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Extra width and height set by subclasses, added to the tooltip's own size when checking
        /// whether it fits on screen.
        /// </summary>
        protected float _additionalWidth = 0;
        protected float _additionalHeight = 0;
        /// <summary>
        /// Set by RecalculatePosition when it anchored to a selected element; LateUpdate repeats
        /// the placement once and then clears it.
        /// </summary>
        private bool _deferredRecalcPos;

        public void FinalFade()
        {
            _canvasGroup.alpha = 1f;
            _timer.Pause();
        }

        protected virtual void OnEnable()
        {
            ResetFade();
            _deferredRecalcPos = false;
        }

        protected void ResetFade()
        {
            _canvasGroup.alpha = 0;
            _timer.Start();
        }

        protected virtual void Update()
        {
            if (_timer.Started)
            {
                _canvasGroup.alpha = _fadeInCurve.Evaluate(_timer.Time);
            }
        }

        protected virtual void LateUpdate()
        {
            if (_deferredRecalcPos)
            {
                // In these input modes RecalculatePosition sets the flag again, so clearing it
                // after the call is what limits this to a single extra pass.
                RecalculatePosition(Input.mousePosition);
                _deferredRecalcPos = false;
            }
        }

        protected void RecalculatePosition(Vector2 screenPosition)
        {
            var positionOffset = _tooltipOffset;
            Vector2 anchoredPoint = new Vector2(0f, 0f);

            var rootTransform = UI.ScreenRoot;


            if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.Controller ||
                SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardOnly)
            {
                // The horizontal offset is dropped so the tooltip lines up with the selected
                // element; the vertical offset is kept.
                positionOffset = new Vector2(0, positionOffset.y);
                var selected = UI.Navigation.Selected;
                if (selected != null)
                {
                    if (selected is ISnapTooltipToRightCorner snapTarget)
                    {
                        screenPosition = RectTransformUtility.WorldToScreenPoint(null, UnityHelper.GetRightCenterPosition(selected.transform));
                    }
                    else
                    {
                        screenPosition = RectTransformUtility.WorldToScreenPoint(null, UnityHelper.GetCenterPosition(selected.transform));
                    }

                    _deferredRecalcPos = true; // we have more reliable 'center' position after layout rebuild /we can't prevent rebuild on wheel scrolling
                }
            }

            //calculate
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootTransform, screenPosition, null, out anchoredPoint);
            (_dragTarget as Transform).localPosition = anchoredPoint;

            var ourSize = _dragTarget.sizeDelta;

            // Screen position of the tooltip's lower-right corner, with the offset applied, so
            // both edges can be tested with one point.
            Vector2 rightCorner = RectTransformUtility.WorldToScreenPoint(null, _dragTarget.TransformPoint(ourSize.x + _additionalWidth + positionOffset.x, -(ourSize.y + _additionalHeight) + positionOffset.y, 0f));
            bool rightCornerInside = rightCorner.x <= Screen.width;
            bool bottomCornerInside = rightCorner.y >= 0;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootTransform, rightCorner, null, out rightCorner);

            Vector2 rootAnchor;
            // Local position of the screen's bottom-left corner, the floor the tooltip is lifted
            // onto.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootTransform, Vector2.zero, null, out rootAnchor);

            if (rightCornerInside == false || bottomCornerInside == false)
            {
                // When local units match screen pixels, overflowing the right edge puts the
                // tooltip to the left of the point: a point at x 800 with width 300 and offset 10
                // gives 800 - 310 = 490. Overflowing the bottom lifts it by the gap to the screen
                // bottom, so its lower edge rests there.
                float xShiftedOffsetPosition = anchoredPoint.x + (rightCornerInside ? positionOffset.x : -(positionOffset.x + ourSize.x));
                float yShiftedOffsetPosition = anchoredPoint.y + (bottomCornerInside ? positionOffset.y : positionOffset.y + (rootAnchor.y - rightCorner.y));
                (_dragTarget as Transform).localPosition = new Vector3(xShiftedOffsetPosition, yShiftedOffsetPosition, 0f);
            }
            else
            {
                (_dragTarget as Transform).localPosition = anchoredPoint + positionOffset;
            }
        }
    }
}
