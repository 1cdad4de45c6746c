/*
 * Shows a mercenary tooltip on hover via TooltipFactory and toggles a highlight border with it.
 * Disabling hides both and drops the mercenary references.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class MercenaryTooltipHandler : MonoBehaviour, ITooltipHandler, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public bool ShowBorder { get; set; } = true;

		public void Initialize(Mercenary mercenary, MercenaryProfileRecord profile)
		{
			this._mercenary = mercenary;
			this._mercenaryProfile = profile;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!this._createdTooltip)
			{
				this._createdTooltip = true;
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildMercenaryTooltip(this._mercenary, this._mercenaryProfile);
			}
			// Runs on every enter, even when the tooltip already exists. _selectedBorder is not
			// null-checked here, so it must be assigned.
			this._selectedBorder.gameObject.SetActive(this.ShowBorder);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (this._createdTooltip)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				this._createdTooltip = false;
			}
			this._selectedBorder.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			this.OnPointerExit(null);
			// After disabling, a later enter builds the tooltip with null arguments unless
			// Initialize runs again, since nothing here checks them.
			this._mercenary = null;
			this._mercenaryProfile = null;
		}

		[SerializeField]
		private Image _selectedBorder;

		private Mercenary _mercenary;

		private MercenaryProfileRecord _mercenaryProfile;

		private bool _createdTooltip;
	}
}
