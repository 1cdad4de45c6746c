/*
 * In any input mode other than keyboard and mouse, makes the scroll rect follow the navigation
 * selection and lets the scroll axis move the content. When the selection inside the content
 * changes, the view is repositioned to show it. While the scroll axis is held, the normalized
 * position moves and this wrapper selects itself, and Process then interrupts further processing.
 * When the axis is released, focus returns by the position captured when scrolling began.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class VerticalScrollRectWrapper : Navigable, IProcessable
	{
		[SerializeField]
		private ScrollRect _scrollRect;
		[SerializeField]
		private bool _passRawChild;

		private Navigable _prev;
		private bool _isScrolling;
		private Vector3 _startScrollFocusPosition;

		/// <summary>
		/// The wrapper counts as interactable only while scrolling, which is when it holds the
		/// navigation selection itself.
		/// </summary>
		public override bool IsInteractable => _isScrolling;

		public void Process(out bool interruptProcessing)
		{
			interruptProcessing = true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			_prev = null;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			_isScrolling = false;
		}

		private void LateUpdate()
		{
			var inputController = SingletonMonoBehaviour<InputController>.Instance;
			if (inputController.Mode == InputController.InputMode.KeyboardAndMouse)
			{
				_isScrolling = false;
				return;
			}

			Navigable selected = UI.Navigation.Selected;
			if (selected == null)
			{
				_isScrolling = false;
				return;
			}
			
			// While scrolling, the selection is this wrapper, which is outside the content. The
			// `_isScrolling` check keeps the loop running in that case.
			if (!UnityHelper.IsSubChildOf(selected.transform, _scrollRect.content, out var child) && !_isScrolling)
			{
				_isScrolling = false;
				return;
			}

			if (selected != _prev && !_isScrolling)
			{
				// `_passRawChild` chooses between the selected element's own rect and the direct
				// content child that contains it.
				UnityHelper.RefreshScrollRectPositionY(_scrollRect, _scrollRect.content, _passRawChild ? selected.transform as RectTransform : child as RectTransform);
				_prev = selected;
				return;
			}

			Vector2 scroll = inputController.GetAxis("UI", "Scroll", out _);
			float viewport = _scrollRect.viewport.rect.height;
			float overflow = _scrollRect.content.rect.height - viewport;
			float fastScrollMult =
				inputController.IsKey("UI_FastScroll") ? Data.Global.FastScrollMult : 1f;
			// Dividing the speed by the overflow turns pixels per second into normalized units.
			// For example, speed 600, overflow 1200 and delta 0.02 give 0.01 per frame. Only the
			// sign of the axis is used, not its magnitude.
			float posYChange = Mathf.Sign(scroll.y) * Time.deltaTime *
			                   (Data.Global.ScrollAbsSpeed / overflow) * fastScrollMult;
			
			
			// An overflow of zero or less means the content fits in the viewport, so the computed
			// change is not applied.
			if (overflow > 0 && scroll.y != 0)
			{
				if (!_isScrolling)
				{
					_startScrollFocusPosition = UnityHelper.GetCenterPosition(selected.transform);
				}
				_isScrolling               = true;
				_scrollRect.verticalNormalizedPosition =
					Mathf.Clamp01(_scrollRect.verticalNormalizedPosition + posYChange);
				UI.Navigation.Select(this);
			}
			else if (_isScrolling)
			{
				_isScrolling = false;
				UI.Navigation.Select(_startScrollFocusPosition);
			}
		}
	}
}
