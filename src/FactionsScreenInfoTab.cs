/*
 * A tab on the factions screen. It shows or hides its page and swaps its icon and background
 * between active and disabled sprites. Clicking or confirming selects it and raises OnSelected.
 * Hovering shows the active look for a while, and leaving or re-enabling restores the look from
 * _isSelected. The navigation border is kept apart from that state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class FactionsScreenInfoTab : Navigable, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private Image _background;

		[SerializeField]
		private Image _Icon;

		[SerializeField]
		private Sprite _activeBgSprite;

		[SerializeField]
		private Sprite _disableBgSprite;

		[SerializeField]
		private Sprite _activeIconSprite;

		[SerializeField]
		private Sprite _disableIconSprite;

		[SerializeField]
		private GameObject _page;

		[SerializeField]
		private Image _navigableBorder;

		private bool _isSelected;

		public event Action<FactionsScreenInfoTab> OnSelected = (FactionsScreenInfoTab a) => { };

		public override void Select()
		{
			_navigableBorder.gameObject.SetActive(value: true);
		}

		public override void Diselect()
		{
			_navigableBorder.gameObject.SetActive(value: false);
		}

		public override void EvaluateConfirm()
		{
			OnPointerClick(null);
		}

		/// <summary>
		/// This overload sets the tab's selected state and its page; the parameterless Select only
		/// shows the navigation border.
		/// </summary>
		public void Select(bool val)
		{
			_isSelected = val;
			_page.gameObject.SetActive(val);
			RefreshVisual(_isSelected);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// The tab selects itself before raising OnSelected, so handlers see its page already
			// shown.
			Select(val: true);
			this.OnSelected(this);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			RefreshVisual(active: true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			RefreshVisual(_isSelected);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			RefreshVisual(_isSelected);
		}

		private void RefreshVisual(bool active)
		{
			if (active)
			{
				_Icon.sprite = _activeIconSprite;
				_background.sprite = _activeBgSprite;
			}
			else
			{
				_Icon.sprite = _disableIconSprite;
				_background.sprite = _disableBgSprite;
			}
		}
	}
}
