/*
 * Panel for a multi-section tooltip: a header with captions, an optional price block, compare
 * block and extra hint, and a column of content children that callers add. The setters fill these
 * parts, and MakeRed and MakeGreen swap the color scheme. A refresh flag, set on enable or by
 * ForceRefresh, makes the next LateUpdate stack the active children vertically, resize the panel
 * to fit, and reposition it at the stored pointer position. Disabling clears the optional blocks,
 * so a reused panel starts bare.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class PropertiesTooltip : BaseTooltip
	{
		public bool AdditionalHintActive
		{
			get
			{
				return this._additionalHint.gameObject.activeSelf;
			}
		}

		public bool IsAdditionalTooltip { get; set; }

		public void MakeRed()
		{
			this._headerBg.sprite = this._redHeaderSprite;
			this._bodyBg.sprite = this._redBodySprite;
			this._caption1.color = this._redCaption1Color;
			this._caption1Right.color = this._redCaption1Color;
			this._caption2.color = this._redCaption2Color;
		}

		public void MakeGreen()
		{
			this._headerBg.sprite = this._greenHeaderSprite;
			this._bodyBg.sprite = this._greenBodySprite;
			this._caption1.color = this._greenCaption1Color;
			this._caption1Right.color = this._greenCaption1Color;
			this._caption2.color = this._greenCaption2Color;
		}

		/// <summary>
		/// Only the width changes here. Height is recomputed from the content in the next refreshed
		/// LateUpdate, which also makes each child this width minus 16.
		/// </summary>
		public void SetWidth(float width)
		{
			this._dragTarget.sizeDelta = new Vector2(width, this._dragTarget.sizeDelta.y);
		}

		public void SetCaption1(string localizedCaption, Color captionFirstLetterColor)
		{
			this._caption1.text = FormatHelper.ColorFirstLetter(localizedCaption, captionFirstLetterColor);
			Localization.ActualizeFontAndSize(this._caption1, TextContext.TooltipCaption);
		}

		public void SetCaption1Right(string localizedCaption)
		{
			this._caption1Right.text = localizedCaption;
			Localization.ActualizeFontAndSize(this._caption1Right, TextContext.TooltipCaption);
		}

		public void SetCaption2(string localizedCaption)
		{
			this._caption2.text = FormatHelper.FirstLetterToUpperCase(localizedCaption);
			Localization.ActualizeFontAndSize(this._caption2, TextContext.None);
		}

		public void SetPriceBlock(int price, int count, int requiredUpgrades)
		{
			this._price.text = FormatHelper.WrapInColor(price.ToString(), Colors.Yellow);
			Localization.ActualizeFontAndSize(this._price, TextContext.None);
			// With requiredUpgrades 0 only the count shows, e.g. "3". Otherwise it shows count
			// over requirement, so count 2 and requiredUpgrades 5 give "2/5".
			this._count.text = FormatHelper.WrapInColor((requiredUpgrades == 0) ? count.ToString() : string.Format("{0}/{1}", count, requiredUpgrades), Colors.AltGreen);
			Localization.ActualizeFontAndSize(this._count, TextContext.None);
			this._priceBlock.SetActive(true);
		}

		public void HidePriceBlock()
		{
			this._priceBlock.gameObject.SetActive(false);
		}

		public void SetCompareBlock(BasePickupItem equipedItem)
		{
			this._equippedIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(equipedItem.View<ItemContentDescriptor>(), 1);
			this._equippedIcon.type = Image.Type.Simple;
			this._equippedIcon.preserveAspect = true;
			this._compareBlock.SetActive(true);
		}

		public void ShowAdditionalBlock()
		{
			this._additionalHint.gameObject.SetActive(true);
		}

		public void AddContent(GameObject content)
		{
			// Passing false for worldPositionStays keeps the child's local layout values, and
			// making it the last sibling puts it at the bottom of the stack. Adding content does
			// not set the refresh flag, so the new child is laid out on enable or after
			// ForceRefresh.
			content.transform.SetParent(this._resizableContent, false);
			content.transform.SetAsLastSibling();
		}

		public void AddCompareContent(GameObject content)
		{
			content.transform.SetParent(this._resizableCompareContent, false);
			content.transform.SetAsLastSibling();
		}

		public void ForceRefresh(Vector2 mousePos)
		{
			this._refresh = true;
			this._mousePos = mousePos;
			this.FinalFade();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Captures the pointer position at enable so that the first layout places the panel
			// where the pointer is.
			this._refresh = true;
			this._mousePos = Input.mousePosition;
		}

		private void OnDisable()
		{
			this._priceBlock.SetActive(false);
			this._compareBlock.SetActive(false);
			this._additionalHint.gameObject.SetActive(false);
			this.IsAdditionalTooltip = false;
		}

		protected override void LateUpdate()
		{
			if (this._refresh)
			{
				this._refresh = false;
				int childCount = this._resizableContent.childCount;
				// Layout uses 8 units of top padding, 4 between active children and 8 at the
				// bottom, with children 16 narrower than the panel. With width 200 and two active
				// children of heights 20 and 30, the first goes to y −8 and the second to y −32,
				// each 184 wide, and the panel height becomes 70. Inactive children are skipped
				// and keep their positions.
				float num = 8f;
				int num2 = 0;
				for (int i = 0; i < childCount; i++)
				{
					RectTransform rectTransform = (this._resizableContent.GetChild(i) as RectTransform);
					if (rectTransform.gameObject.activeSelf)
					{
						if (num2 != 0)
						{
							num += 4f;
						}
						rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -num);
						rectTransform.sizeDelta = new Vector2(this._dragTarget.sizeDelta.x - 16f, rectTransform.sizeDelta.y);
						num2++;
						num += rectTransform.sizeDelta.y;
					}
				}
				num += 8f;
				this._dragTarget.sizeDelta = new Vector2(this._dragTarget.sizeDelta.x, num);
				// Inherited extents, set before RecalculatePosition is called. Width is the
				// compare block's width, or 0 when it is hidden. Height is the hint's height plus
				// 2, or 1 when the hint is hidden.
				this._additionalWidth = (this._compareBlock.activeSelf ? this._compareBlockRect.rect.size.x : 0f);
				this._additionalHeight = (this._additionalHint.gameObject.activeSelf ? (this._additionalHint.rect.size.y + 2f) : 1f);
				this.RecalculatePosition(this._mousePos);
			}
			base.LateUpdate();
		}

		[SerializeField]
		private TextMeshProUGUI _caption1;

		[SerializeField]
		private TextMeshProUGUI _caption1Right;

		[SerializeField]
		private TextMeshProUGUI _caption2;

		[SerializeField]
		private TextMeshProUGUI _price;

		[SerializeField]
		private TextMeshProUGUI _count;

		[SerializeField]
		private GameObject _priceBlock;

		[SerializeField]
		private GameObject _compareBlock;

		[SerializeField]
		private RectTransform _resizableContent;

		[SerializeField]
		private RectTransform _resizableCompareContent;

		[SerializeField]
		private RectTransform _compareBlockRect;

		[SerializeField]
		private RectTransform _additionalHint;

		[SerializeField]
		private Image _headerBg;

		[SerializeField]
		private Image _bodyBg;

		[SerializeField]
		private Image _equippedIcon;

		[SerializeField]
		private Sprite _redHeaderSprite;

		[SerializeField]
		private Sprite _redBodySprite;

		[SerializeField]
		private Sprite _greenHeaderSprite;

		[SerializeField]
		private Sprite _greenBodySprite;

		[SerializeField]
		private Color _redCaption1Color = Color.white;

		[SerializeField]
		private Color _redCaption2Color = Color.white;

		[SerializeField]
		private Color _greenCaption1Color = Color.white;

		[SerializeField]
		private Color _greenCaption2Color = Color.white;

		private bool _refresh;

		private Vector2 _mousePos;
	}
}
