/*
 * Shows the tooltip for a mercenary's rank perk. It is reached both by pointer hover and by
 * Select/Diselect from Navigable, which route into the same enter and exit handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class RankTooltipHandler : Navigable, ITooltipHandler, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public bool ShowBorder { get; set; } = true;

		public override void Select()
		{
			this.OnPointerEnter(null);
		}

		public override void Diselect()
		{
			this.OnPointerExit(null);
		}

		public void Initialize(Mercenary mercenary)
		{
			this._mercenary = mercenary;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (this._mercenary == null)
			{
				// Without a mercenary, nothing is built and the border is left as it is.
				return;
			}
			if (!this._createdTooltip)
			{
				this._createdTooltip = true;
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip(this._mercenary.CreatureData.RankPerk, this._mercenary, PerkTooltipMode.Normal);
			}
			// The border is optional here; a missing one is skipped.
			if (this._selectedBorder != null)
			{
				this._selectedBorder.gameObject.SetActive(this.ShowBorder);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (this._createdTooltip)
			{
				this._createdTooltip = false;
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
			}
			if (this._selectedBorder != null)
			{
				this._selectedBorder.gameObject.SetActive(false);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// After the base disable, this hides any tooltip and drops the mercenary, so
			// Initialize must run again before the next show.
			this.OnPointerExit(null);
			this._mercenary = null;
		}

		[SerializeField]
		private Image _selectedBorder;

		private Mercenary _mercenary;

		private bool _createdTooltip;
	}
}
