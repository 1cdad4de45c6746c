/*
 * Scrolls grid content vertically through a normalized position, where 1 puts the content at the
 * top of its scrollable range and 0 at the bottom. The mouse wheel, the gamepad axis and CenterOn
 * all write that position, which moves the content and raises OnValueChanged so listeners can
 * react. While the axis is held, this component takes the navigation selection. When the axis is
 * released, it raises OnScrollFinished with the focus position from the start of the scroll.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN {
    public class ItemGridScroll : Navigable, IScrollHandler, IProcessable {
        [SerializeField]
        private RectTransform _content = default!;
        [SerializeField]
        private RectTransform _container = default!;

        private float _value;
        private bool _isScrolling;
        private Vector3 _startScrollFocusPosition;

        public RectTransform Viewport => _container;
        public RectTransform Content => _content;

        /// <summary>
        /// Navigable only during an axis scroll, which is also when it holds the selection.
        /// </summary>
        public override bool IsInteractable => _isScrolling;

        public float VerticalNormalizedPosition {
            get => _value;
            set {
                _value = value;
                RefreshContentPosition();
                OnValueChanged(_value);
            }
        }

        public event Action<float> OnValueChanged = _ => { };
        public event Action<Vector3> OnScrollFinished = _ => { };

        public void Process(out bool interruptProcessing) {
            // Always reports an interruption to its caller.
            interruptProcessing = true;
        }

        public void CenterOn(ItemSlot itemSlot, int gridRowsCount, Vector2 slotSize, Vector2 spacing) {
            float scrollWindowHeight = _content.sizeDelta.y - _container.rect.height;
            // Aims two rows above the slot, capped near the end of the grid. For example, with 10
            // rows, 24-unit cells and no spacing, row 5 gives target row 3 and offset 72; with a
            // scrollable height of 144 the position becomes 0.5.
            var targetOffsetRow = Mathf.Min(itemSlot.CellPos.Y, gridRowsCount - 3) - 2;
            var contentOffset = targetOffsetRow * slotSize.y + targetOffsetRow * spacing.y;
            if(itemSlot.CellPos.Y >= gridRowsCount - 3)
                contentOffset += spacing.y;

            // Slots in the last row scroll exactly to the bottom, and rows 0 and 1 clamp to the
            // top below.
            if(itemSlot.CellPos.Y == gridRowsCount - 1)
                contentOffset = scrollWindowHeight;

            if(contentOffset < 0)
                contentOffset = 0;
            // Content that is no taller than the viewport stays at the top.
            VerticalNormalizedPosition = scrollWindowHeight > 0 ? Mathf.Clamp01(1f - (contentOffset / scrollWindowHeight)) : 1f;
        }

        public void OnScroll(PointerEventData data) {
            var scrollDelta = data.scrollDelta;
            var scrollWindowHeight = _content.sizeDelta.y - _container.rect.height;
            // Only the wheel direction counts; dividing the fixed step by the scrollable height
            // turns it into normalized units.
            var change = Mathf.Sign(scrollDelta.y) * (Data.Global.MouseScrollSensitivity / scrollWindowHeight);
            if(scrollWindowHeight <= 0)
                return;

            VerticalNormalizedPosition = Mathf.Clamp01(VerticalNormalizedPosition + change);
        }

        protected override void OnEnable() {
            base.OnEnable();
            VerticalNormalizedPosition = 1f;
        }

        protected override void OnDisable() {
            base.OnDisable();
            _isScrolling = false;
        }

        private void LateUpdate() {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            if(inputController.Mode == InputController.InputMode.KeyboardAndMouse) {
                _isScrolling = false;
                return;
            }

            var navigable = UI.Navigation.Selected;
            if(navigable == null) {
                _isScrolling = false;
                return;
            }

            // Stays idle unless the selection is inside the content or a scroll is already
            // running, so a scroll continues after the selection moves to this component.
            if(!navigable.transform.IsSubChildOf(_content, out _) && !_isScrolling) {
                _isScrolling = false;
                return;
            }

            var axis = inputController.GetAxis("UI", "Scroll", out _, 0f, null);
            var viewportHeight = Viewport.rect.height;
            var contentHeight = Content.rect.height - viewportHeight;

            float fastModifyRate = inputController.IsKey("UI_FastScroll", null, true) ? Data.Global.FastScrollMult : 1;
            // Converts a speed in content units per second into a normalized step for this frame;
            // a positive axis moves toward the top.
            var change = Mathf.Sign(axis.y) * Time.deltaTime * (Data.Global.ScrollAbsSpeed / contentHeight) * fastModifyRate;

            if(contentHeight > 0 && axis.y != 0) {
                // The focus position is captured only when a scroll starts, before the selection
                // moves to this component.
                if(!_isScrolling)
                    _startScrollFocusPosition = navigable.transform.GetCenterPosition();

                _isScrolling = true;
                VerticalNormalizedPosition = Mathf.Clamp01(VerticalNormalizedPosition + change);
                UI.Navigation.Select(this);
            }
            else {
                if(_isScrolling) {
                    _isScrolling = false;
                    OnScrollFinished(_startScrollFocusPosition);
                }
            }
        }

        private void RefreshContentPosition() {
            float scrollWindowHeight = _content.sizeDelta.y - _container.rect.height;
            // A value of 1 gives offset 0, and a value of 0 gives the full scrollable height.
            float vert = Mathf.Lerp(0, scrollWindowHeight, 1 - _value);
            _content.localPosition = new Vector3(0, vert, 0);
        }
    }
}
