/*
 * Shows a hover tooltip for an item through the shared TooltipFactory. One of three Initialize
 * calls picks the content, OnPointerEnter asks the factory to build it once, and OnPointerExit or
 * disabling hides it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
	public class ItemTooltipHandler : MonoBehaviour, ITooltipHandler, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public void Initialize(BasePickupItem item, BasePickupItemRecord record)
		{
			this._item = item;
			this._itemRecord = record;
			this._isSimpleTooltip = false;
		}

		public void Initialize(string itemId)
		{
			this._item = null;
			this._itemRecord = Data.Items.GetRecord(itemId, true);
			this._isSimpleTooltip = false;
		}

		/// <summary>
		/// Leaves _item and _itemRecord as they are. OnPointerEnter checks the simple flag first,
		/// so this text is shown until an item Initialize clears the flag.
		/// </summary>
		public void InitializeSimpleTooltip(string text)
		{
			this._simpleText = text;
			this._isSimpleTooltip = true;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (this._createdTooltip)
			{
				return;
			}
			// The flag is set before the branches, so even with neither item nor record the next
			// exit still calls HideTooltip.
			this._createdTooltip = true;
			if (this._isSimpleTooltip)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(this._simpleText);
				return;
			}
			if (this._item != null)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildItemTooltip(this._item);
				return;
			}
			if (this._itemRecord != null)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildItemTooltip(this._itemRecord);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (this._createdTooltip)
			{
				if (this._isSimpleTooltip)
				{
					SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
				}
				else
				{
					SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				}
			}
			this._createdTooltip = false;
		}

		private void OnDisable()
		{
			// Goes through the exit path so that a tooltip built by this handler is hidden when
			// the object is disabled. eventData is never read, so null is passed.
			this.OnPointerExit(null);
		}

		private BasePickupItem _item;

		private BasePickupItemRecord _itemRecord;

		private bool _createdTooltip;

		private bool _isSimpleTooltip;

		private string _simpleText;
	}
}
