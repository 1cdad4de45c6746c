/*
 * A faction flag that picks a big or small sprite according to the faction's role, tints it by the
 * player's reputation, and shows a faction tooltip while hovered or selected by navigation. Select
 * and Diselect reuse the pointer handlers. _createdTooltip ensures one tooltip is built per hover,
 * and that HideTooltip is called only when this icon built one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class FactionFlagIcon : Navigable, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public enum FactionContext
		{
			Beneficiary,
			Victim,
			StationOwner
		}

		[SerializeField]
		private Image _flagIcon;

		[SerializeField]
		private Image _selectionBorder;

		[SerializeField]
		private bool _showTooltip;

		private Faction _faction;

		private bool _createdTooltip;

		private FactionContext _factionContext;

		public override void Select()
		{
			if (_selectionBorder != null)
			{
				_selectionBorder.gameObject.SetActive(value: true);
			}
			OnPointerEnter(null);
		}

		public override void Diselect()
		{
			if (_selectionBorder != null)
			{
				_selectionBorder.gameObject.SetActive(value: false);
			}
			OnPointerExit(null);
		}

		public void Initialize(Faction faction, bool useBigIcons, FactionContext factionContext)
		{
			_faction = faction;
			_factionContext = factionContext;
			switch (factionContext)
			{
			case FactionContext.Beneficiary:
				_flagIcon.sprite = (useBigIcons ? faction.Record.Descriptor.BigVersusBeneficiary : faction.Record.Descriptor.SmallVersusBeneficiary);
				break;
			case FactionContext.Victim:
				_flagIcon.sprite = (useBigIcons ? faction.Record.Descriptor.BigVersusVictim : faction.Record.Descriptor.SmallVersusVictim);
				break;
			// StationOwner, and any other value, uses the plain faction icon.
			default:
				_flagIcon.sprite = (useBigIcons ? faction.Record.Descriptor.BigIcon : faction.Record.Descriptor.SmallIcon);
				break;
			}
			_flagIcon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Nothing is built before Initialize sets _faction, or when tooltips are turned off in
			// the inspector.
			if (_faction != null && _showTooltip && !_createdTooltip)
			{
				_createdTooltip = true;
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionTooltip(_faction, _factionContext);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (_showTooltip)
			{
				if (_createdTooltip)
				{
					SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				}
				_createdTooltip = false;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Disabling hides any tooltip this icon still has open.
			OnPointerExit(null);
		}
	}
}
