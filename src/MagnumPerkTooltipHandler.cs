/*
 * Builds a perk tooltip through TooltipFactory when the pointer enters and hides it on exit.
 * Initialize supplies the record and the display flags.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
	public class MagnumPerkTooltipHandler : MonoBehaviour, ITooltipHandler, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public void Initialize(MagnumPerkRecord record, bool isPerkPurchased, bool showStatus, bool showDefaultValues)
		{
			this._perkRecord = record;
			this._isPerkPurchased = isPerkPurchased;
			this._showStatus = showStatus;
			this._showDefaultValues = showDefaultValues;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Nothing is shown before Initialize or after OnDisable, because both leave the record
			// null.
			if (this._perkRecord == null)
			{
				return;
			}
			if (!this._createdTooltip)
			{
				this._createdTooltip = true;
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildMagnumPerkTooltip(this._perkRecord, this._isPerkPurchased, this._showStatus, this._showDefaultValues);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// HideTooltip is called only if this handler built a tooltip, so an exit without a
			// prior enter does nothing.
			if (this._createdTooltip)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				this._createdTooltip = false;
			}
		}

		private void OnDisable()
		{
			this.OnPointerExit(null);
			// Because the record is cleared here, a re-enabled handler stays silent until
			// Initialize is called again.
			this._perkRecord = null;
		}

		private MagnumPerkRecord _perkRecord;

		private bool _isPerkPurchased;

		private bool _createdTooltip;

		private bool _showStatus;

		private bool _showDefaultValues;
	}
}
