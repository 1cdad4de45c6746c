/*
 * Drives a vertical scrollbar handle for the assigned scroller, a ScrollRect or an ItemGridScroll,
 * and keeps the two in step in both directions. Set stores a normalized Value, moves the handle by
 * rewriting its anchors and, unless told not to, writes Value into the scroller's vertical
 * normalized position. Scroller changes come back through listeners added in Awake; these
 * recompute the handle size from the viewport and content heights and call Set without writing
 * back. Pointer drags, clicks and captured movement input all end in Set, and enabling or
 * UpdateVisualDeferred queues a full refresh for the next LateUpdate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CommonScrollBar : Navigable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, IPointerClickHandler, IEndDragHandler
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private ItemGridScroll _itemGridScroll;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Image _handle;
        [SerializeField] private RectTransform _handleRect;
        [SerializeField] private RectTransform _containerRect;

        [Range(0, 1)]
        [SerializeField] private float _size = 0.2f;

        [Range(0, 1)]
        [SerializeField] private float _value;

        /// <summary>
        /// Distance from the handle's centre to where the press landed, so a handle grabbed
        /// off-centre does not jump under the pointer.
        /// </summary>
        private Vector2 _dragOffset = Vector2.zero;
        private bool _isDragging;
        private bool _deferredUpdateVisual;

        public float Value {
            get => _value;
            set => Set(value);
        }

        /// <summary>
        /// A handle covering the whole track leaves nothing to scroll, so drags and clicks are
        /// ignored.
        /// </summary>
        public override bool IsInteractable => _size < 1f;

        public override void Select() {
            _selectionBorder.gameObject.SetActive(!IsInputCaptured);
        }

        public override void Diselect() {
            _selectionBorder.gameObject.SetActive(false);
            _handle.color = Colors.White;
        }

        public override void EvaluateConfirm() {
            // Capturing input hands movement to ProcessInput; the yellow handle marks this mode
            // until Confirm or Back ends it there.
            IsInputCaptured = true;
            _handle.color = Colors.Yellow;
            _selectionBorder.gameObject.SetActive(false);
        }

        public override void UncaptureInput() {
            base.UncaptureInput();
            _handle.color = Colors.White;
        }

        public override void ProcessInput() {
            GetBounds(out var viewportHeight, out var contentHeight);

            var im = SingletonMonoBehaviour<InputController>.Instance;
            var axis = im.GetAxis("UI", "Movement", out _);
            var scrollAxis = im.GetAxis("UI", "Scroll", out _);
            var v = axis.y == 0f ? scrollAxis.y : axis.y;

            var scrollableArea = contentHeight - viewportHeight;
            var mul = im.IsKey("UI_FastScroll", null, true) ? Data.Global.FastScrollMult : 1f;

            // normalized coordinates: from 0 to 1 if whole scroll form handle's view
            var coord = Mathf.Sign(v) * Time.deltaTime * (Data.Global.ScrollAbsSpeed / scrollableArea) * mul;

            // slide using axis
            if (scrollableArea > 0 && (v < 0 || v > 0)) {
                // Reached only when content is taller than the viewport and the axis is nonzero.
                // Only the sign of the axis counts, so the speed is ScrollAbsSpeed content units
                // per second turned into normalized units. For example, 1000 over a 500-unit
                // scrollable area at 60 frames per second moves about 0.033 per frame. Returning
                // here skips the Confirm/Back check for that frame.
                Value = Mathf.Clamp01(Value + coord);
                return;
            }

            // Evaluate END
            if (im.IsKeyDown("Confirm", "UI", false) || im.IsKeyDown("Back", "UI", false)) {
                _handle.color = Colors.White;
                IsInputCaptured = false;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                return;
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // With no threshold the drag begins on the first pointer movement, so the handle
            // follows the pointer at once.
            eventData.useDragThreshold = false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // make offset on drag
            _isDragging = true;
            // _isDragging is already set above, so clicks stay suppressed for the whole gesture
            // even when the bar cannot scroll.
            if (!IsInteractable)
            {
                return;
            }
            if (_containerRect == null) {
                return;
            }
            // A press outside the handle keeps a zero offset, so the handle's centre snaps to the
            // pointer on the first OnDrag.
            _dragOffset = Vector2.zero;
            if (RectTransformUtility.RectangleContainsScreenPoint(_handleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera) && 
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_handleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out var offsetPoint))
            {
                _dragOffset = offsetPoint - _handleRect.rect.center;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // make scroll on drag
            if (!IsInteractable)
            {
                return;
            }
            if (_containerRect == null) {
                return;
            }

            // get mouse screen point, with consider for multiple monitors environment
            var mousePoint = Vector2.zero;
            if (!MultipleDisplayUtilitiesExtracted.GetRelativeMousePositionForDrag(eventData, ref mousePoint))
            {
                return;
            }
            // local mouse position in scroll container
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_containerRect, mousePoint, eventData.pressEventCamera, out var localInContainerPoint))
            {
                return;
            }
            // pos.y is where the handle's bottom edge should sit above the container's bottom:
            // pointer height, minus the grab offset, minus half the anchor-driven handle height.
            // Example: a 400-tall container with _size 0.25 gives a 100-tall handle; with the
            // pointer at 250 and zero offset, pos.y is 200. Over 300 units of scrollable height
            // that makes Value about 0.667, which puts the handle at 200..300, centred on the
            // pointer.
            var pos = localInContainerPoint - _dragOffset - _containerRect.rect.position - (_handleRect.rect.size - _handleRect.sizeDelta) * 0.5f;
            var scrollableAreaHeight = _containerRect.rect.height * (1f - _size);
            if (scrollableAreaHeight <= 0) {
                return;
            }
            Set(Mathf.Clamp01(pos.y / scrollableAreaHeight));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDragging = false;
        }

        /// <summary>
        /// Only sets a flag; the refresh runs in the next LateUpdate, so several calls in one frame
        /// cost one refresh.
        /// </summary>
        public void UpdateVisualDeferred()
        {
            _deferredUpdateVisual = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsInteractable)
            {
                return;
            }
            if (_isDragging)
            {
                return;
            }
            // position.y is the click's signed distance from the handle's pivot. It is added as a
            // fraction of container height minus handle height, so with 300 units of free track a
            // click 150 above the pivot raises Value by 0.5.
            var result = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _handleRect,
                Input.mousePosition,
                eventData.enterEventCamera,
                out var position
            );

            if (result) {
                var halfOfHandle = position.y;
                var containerHeight = _containerRect.rect.height - _handleRect.rect.height;
                var percentage = halfOfHandle / containerHeight;
                Value = Mathf.Clamp01(Value + percentage);
            }
        }

        protected void Awake()
        {
            if (_scrollRect != null)
            {
                _scrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
            }

            if (_itemGridScroll != null)
            {
                _itemGridScroll.OnValueChanged += OnItemGridScrollOnValueChanged;
            }
        }

        private void OnScrollRectValueChanged(Vector2 arg0)
        {
            GetBounds(out var viewportHeight, out var contentHeight);
            // Example: viewport 300 and content 1200 give 0.25; content shorter than the viewport
            // gives a ratio above 1, which is clamped to 1 and makes the bar non-interactable.
            _size = Mathf.Clamp(viewportHeight / contentHeight, 0.01f, 1f);
            _scrollRect.scrollSensitivity = Data.Global.MouseScrollSensitivity;
            // false keeps the value from being written back into the scroller that just reported
            // it.
            Set(_scrollRect.normalizedPosition.y, false);
        }

        private void OnItemGridScrollOnValueChanged(float obj)
        {
            GetBounds(out var viewportHeight, out var contentheight);
            _size = Mathf.Clamp(viewportHeight / contentheight, 0.01f, 1f);
            Set(obj, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _isDragging = false;
            _deferredUpdateVisual = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _selectionBorder.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            if (_deferredUpdateVisual)
            {
                _deferredUpdateVisual = false;
                if (_scrollRect != null)
                {
                    OnScrollRectValueChanged(_scrollRect.normalizedPosition);
                }

                if (_itemGridScroll != null)
                {
                    OnItemGridScrollOnValueChanged(_itemGridScroll.VerticalNormalizedPosition);
                }
                UpdateVisuals();
            }
        }

        private void UpdateVisuals()
        {
            if (_containerRect != null)
            {
                var anchorMin = Vector2.zero;
                var anchorMax = Vector2.one;
                // The handle spans the full width and slides vertically. Value 0.5 with _size 0.2
                // gives anchors 0.4 to 0.6; Value is clamped here only for drawing.
                var pos = Mathf.Clamp01(Value) * (1f - _size);
                anchorMin[1] = pos;
                anchorMax[1] = pos + _size;
                _handleRect.anchorMin = anchorMin;
                _handleRect.anchorMax = anchorMax;
            }

            GetBounds(out var viewportHeight, out var contentHeight);
            // Only the alpha changes, hiding the bar when the content is at most 2 units taller
            // than the viewport.
            _canvasGroup.alpha = contentHeight <= viewportHeight + 2f ? 0f : 1f;
        }

        /// <summary>
        /// No clamping here: callers clamp their own input, and a value taken from a scroller's
        /// normalized position is stored and forwarded as given.
        /// </summary>
        private void Set(float input, bool sendCallback = true)
        {
            _value = input;
            UpdateVisuals();
            if (sendCallback)
            {
                if (_scrollRect != null)
                {
                    _scrollRect.verticalNormalizedPosition = Value;
                }

                if (_itemGridScroll != null)
                {
                    _itemGridScroll.VerticalNormalizedPosition = Value;
                }
            }
        }

        /// <summary>
        /// The ScrollRect wins when both scrollers are assigned; with neither, an error is logged
        /// and both heights come back as zero.
        /// </summary>
        private void GetBounds(out float viewportHeight, out float contentHeight)
        {
            if (_scrollRect != null)
            {
                viewportHeight = _scrollRect.viewport.rect.height;
                contentHeight = _scrollRect.content.rect.height;
                return;
            }

            if (_itemGridScroll != null)
            {
                viewportHeight = _itemGridScroll.Viewport.rect.height;
                contentHeight = _itemGridScroll.Content.rect.height;
                return;
            }

            Debug.LogError("No ScrollRect or ItemGridScroll is set for scrollbar.");
            viewportHeight = 0f;
            contentHeight = 0f;
        }
    }
}
