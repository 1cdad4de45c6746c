/*
 * Shows one perk node of a tech tree. Initialize sets the record, chooses the icon and its
 * dimming, sets the upgrade marker, and enables the tooltip and hover only for enabled records.
 * Initialize must run before the navigation code queries IsInteractable, because that property
 * reads Record. OnClick is raised by a button click, or by confirm when the button is
 * interactable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumTechTreePanel : Navigable
    { 
        public event Action<MagnumTechTreePanel> OnClick = a => { };
        public MagnumPerkRecord Record { get; private set; }
        /// <summary>
        /// Reads Record.Enabled, so this depends on Initialize having set Record.
        /// </summary>
        public override bool IsInteractable => Record.Enabled;

        [SerializeField] private CommonButton _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _upgradeAvailableIcon;
        [SerializeField] private Image _blackCover;
        [SerializeField] private CommonHover _hover;
        [SerializeField] private MagnumPerkTooltipHandler _magnumPerkTooltipHandler;
        
        public override void Select()
        {
            _hover.OnPointerEnter(null);
            _magnumPerkTooltipHandler.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _hover.OnPointerExit(null);
            _magnumPerkTooltipHandler.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            // When the button is not interactable, confirm plays the empty-attack sound instead of
            // raising OnClick.
            if(_button.IsInteractable)
                OnClick(this);
            else
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
        }

        public void Initialize(MagnumPerkRecord perkRecord, bool isPerkPurchased, bool canUpgrade, bool hasResources)
        {
            Record = perkRecord;
            var perkDescriptor = (MagnumPerkDescriptor) perkRecord.ContentDescriptor;
            // The upgrade marker needs both conditions: an upgrade is possible and the resources
            // are there.
            _upgradeAvailableIcon.gameObject.SetActive(canUpgrade && hasResources);
            _icon.gameObject.SetActive(true);
            _blackCover.gameObject.SetActive(true);
            // Purchased or upgradable perks show their real icon; all others show the locked icon.
            _icon.sprite = isPerkPurchased || canUpgrade ? perkDescriptor.Icon : perkDescriptor.LockedIcon;
            UIHelper.SetNativeSizeX100(_icon);
            // The black cover is resized after native sizing, so it matches the icon exactly.
            _blackCover.rectTransform.sizeDelta = _icon.rectTransform.sizeDelta;
            _icon.color = Color.white;
            // A perk that is upgradable but not yet purchased is drawn at half alpha. Every other
            // perk stays opaque white, because the color is reset first.
            if(!isPerkPurchased && canUpgrade)
                _icon.color = new Color(1f, 1f, 1f, 0.5f);
            // All three button states use the perk icon, so hovering or pressing does not swap the
            // image.
            _button.normalBgSprite = _icon.sprite;
            _button.hoverBgSprite = _icon.sprite;
            _button.pressedBgSprite = _icon.sprite;
            _magnumPerkTooltipHandler.Initialize(perkRecord, isPerkPurchased, true, true);
            // Disabled records get no tooltip and no hover effect.
            _magnumPerkTooltipHandler.enabled = perkRecord.Enabled;
            _hover.enabled = perkRecord.Enabled;
        }
        
        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            OnClick(this);
        }
    }
}
