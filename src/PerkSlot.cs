/*
 * Shows one perk in a UI slot. Initialize sets the icon, and when the cooldown is positive it also
 * sets the inactive background, the dimmed icon color and the cooldown number. Mouse hover and
 * navigation selection both run through OnPointerEnter and OnPointerExit, which toggle the border
 * and a perk tooltip. The _createdTooltip flag makes sure the tooltip is built once per hover and
 * is hidden only if this slot built it. OnDisable closes the tooltip and drops the perk and
 * mercenary, so the slot stays inert until it is initialized again.
 */
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
	public class PerkSlot : Navigable, IPointerEnterHandler, IPointerExitHandler {
		[SerializeField] private Image _bg = default;
		[SerializeField] private Image _icon = default;
		[SerializeField] private Image _border = default;
		[SerializeField] private TextMeshProUGUI _cooldown = default;
		[SerializeField] private Color normalIconColor = default;
		[SerializeField] private Color _inactiveIconColor = default;
		[SerializeField] private Sprite _normalBgSprite = default;
		[SerializeField] private Sprite _inactiveBgSprite = default;

		private Perk _perk;
		private PerkRecord _perkRecord;
		private Mercenary _mercenary;

		private bool _createdTooltip;

		/// <summary>
		/// Navigation selection reuses the hover path with a null event, so controller focus shows
		/// the same border and tooltip as the mouse.
		/// </summary>
		public override void Select() {
			OnPointerEnter(null);
		}

		public override void Diselect() {
			OnPointerExit(null);
		}

		public void Initialize(Mercenary mercenary, Perk perk, PerkRecord perkRecord, int cooldown = 0) {
			_perk = perk;
			_perkRecord = perkRecord;
			_mercenary = mercenary;
			// A cooldown of zero or less counts as ready, and the number label is shown only while
			// the cooldown is positive.
			if (cooldown > 0) {
				_bg.sprite = _inactiveBgSprite;
				_icon.color = _inactiveIconColor;
				_cooldown.text = cooldown.ToString();
				_cooldown.enabled = true;
			} else {
				_bg.sprite = _normalBgSprite;
				_icon.color = normalIconColor;
				_cooldown.enabled = false;
			}
			_icon.sprite = (perkRecord.ContentDescriptor as PerkDescriptor).Icon;
			UIHelper.SetNativeSizeX100(_icon);
		}

		public void SetTooltip(bool visible) {
			// Without a mercenary (never initialized, or cleared by OnDisable) no tooltip is built
			// or hidden.
			if (_mercenary == null) {
				return;
			}
			if (visible) {
				// The flag keeps repeated enter events from rebuilding the tooltip; with no live
				// Perk, the overload that takes the record is used instead.
				if (_createdTooltip == false) {
					_createdTooltip = true;
					if (_perk == null) {
						SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip(_perkRecord, _mercenary);
					} else {
						SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip(_perk, _mercenary);
					}
				}
			} else {
				// HideTooltip runs only when this slot built the tooltip, so a stray exit does not
				// close a tooltip owned by another element.
				if (_createdTooltip) {
					SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				}
				_createdTooltip = false;
			}
		}
		
		public void OnPointerEnter(PointerEventData eventData) {
			SetTooltip(true);
			_border.enabled = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			SetTooltip(false);
			_border.enabled = false;
		}

		protected override void OnDisable() {
			base.OnDisable();
			SetTooltip(false);
			_perk = null;
			_mercenary = null;
			_border.enabled = false;
		}
	}
}
