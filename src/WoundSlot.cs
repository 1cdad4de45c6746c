/*
 * Shows the wound state of one body-part slot of a creature. Initialize copies the wounds and
 * implicit augmentation effects, resolves the slot id from the serialized slot type through the
 * creature's wound slot map, reads the socket count and installed implants, then picks the
 * background, slot icon and gendered wound overlay. SetTooltip builds the wound tooltip from that
 * stored data or hides it, and the tooltip handler is given this slot in Initialize. Navigation
 * select and deselect go to the tooltip handler, and confirm raises OnClicked like a click.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class WoundSlot : Navigable, IPointerClickHandler, WoundTooltipHandler.IListener
    {
        [SerializeField]
        private string _woundSlotType;
        [SerializeField]
        private WoundTooltipHandler _tooltipHandler;
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Image _slotTexture;
        [SerializeField]
        private Image _woundedWomenPart;
        [SerializeField]
        private Image _woundedManPart;
        [SerializeField]
        private Image _implantIcon;

        [SerializeField]
        private Sprite _greenBg;
        [SerializeField]
        private Sprite _redBg;
        [SerializeField]
        private Sprite _yellowBg;
        [SerializeField]
        private Sprite _blackBg;
        [SerializeField]
        private Sprite _activeImplantSprite;
        [SerializeField]
        private Sprite _disabledImplantSprite;

        /// <summary>
        /// Starts as a no-op handler so it can be invoked when nothing is subscribed.
        /// </summary>
        public event System.Action<WoundSlot> OnClicked = a => { };

        private readonly List<BodyPartWound> _bodyPartWounds = new List<BodyPartWound>(3);
        private List<ImplicitAugEffect> _implicitAugEffects = new List<ImplicitAugEffect>();
        /// <summary>
        /// Filled by AugmentationSystem in Initialize. It controls whether the implant icon shows,
        /// and it is passed to the tooltip.
        /// </summary>
        private List<string> _installedImplants = new List<string>();
        private EffectsController _effectsController;
        private bool _createdTooltip;
        private string _woundSlotId;
        private string _woundSlotNature;
        private int _maxSockets;

        public string WoundSlotType => _woundSlotType;
        public string WoundSlotId => _woundSlotId;
        public bool IsTooltipVisible => _createdTooltip;
        /// <summary>
        /// True when at least one wound is still present and not yet fixated.
        /// </summary>
        public bool HasWoundsToFixate =>
            _bodyPartWounds.Any(wound => !wound.IsCompletelyGone && !wound.IsFixated);
        public bool IsAmputatedLimb => _bodyPartWounds.Any(wound => wound.IsAmputation);
        public string WoundSlotNature => _woundSlotNature;

        public IEnumerable<BodyPartWound> BodyPartWounds => _bodyPartWounds;

        public override void Select()
        {
            _tooltipHandler.OnPointerEnter(default);
        }

        public override void Diselect()
        {
            _tooltipHandler.OnPointerExit(default);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        public void Initialize(List<BodyPartWound> bodyPartWounds,
            List<ImplicitAugEffect> implicitAugEffects,
            Gender playerGender, CreatureData creatureData, bool showAugmentation = false)
        {
            _bodyPartWounds.Clear();
            _bodyPartWounds.AddRange(bodyPartWounds);
            _implicitAugEffects.Clear();
            _implicitAugEffects.AddRange(implicitAugEffects);
            _effectsController = creatureData.EffectsController;
            _woundSlotId = WoundSystem.GetWoundSlotBySlotType(creatureData.WoundSlotMap, _woundSlotType);
            // A slot id that is missing from the map gives zero sockets.
            _maxSockets = creatureData.WoundSlotMap.TryGetValue(_woundSlotId, out var socketData)
                ? socketData.TotalSockets
                : 0;

            var woundSlot = Data.WoundSlots.GetRecord(_woundSlotId);
            _woundSlotNature = woundSlot.NatureType;
            var slotContentDescriptor = woundSlot.ContentDescriptor as WoundSlotDescriptor;
            AugmentationSystem.GetInstalledImplantsIds(creatureData, _woundSlotId, _installedImplants);

            // The implant icon uses the disabled sprite while the slot has any wound, and it is
            // only shown when an implant is installed.
            _implantIcon.sprite = _bodyPartWounds.Count > 0 ? _disabledImplantSprite : _activeImplantSprite;
            _implantIcon.enabled = _installedImplants.Count > 0;
            
            var fixated = _bodyPartWounds.Any(wound => wound.IsFixated);
            var amputated = _bodyPartWounds.Any(wound => wound.IsAmputation);
            var augmented = creatureData.AugmentationMap.ContainsKey(_woundSlotId);

            // Checked in priority order: amputated and fixated, or augmented when
            // `showAugmentation` is set, gives yellow with the fixated icon; then amputated alone
            // gives black; then fixated gives yellow; otherwise red if wounded and green if not.
            // For example, an amputation that is not fixated, with `showAugmentation` off, shows
            // black with the amputated icon.
            if ((amputated && fixated) || (showAugmentation && augmented))
            {
                _bg.sprite = _yellowBg;
                _slotTexture.sprite = slotContentDescriptor.FixatedIcon;
            }
            else if (amputated)
            {
                _bg.sprite = _blackBg;
                _slotTexture.sprite = slotContentDescriptor.AmputatedIcon;
            }
            else if (fixated)
            {
                _bg.sprite = _yellowBg;
                _slotTexture.sprite = slotContentDescriptor.FixatedIcon;
            }
            else
            {
                _bg.sprite = _bodyPartWounds.Count > 0 ? _redBg : _greenBg;
                _slotTexture.sprite =
                    _bodyPartWounds.Count > 0 ? slotContentDescriptor.WoundedIcon : slotContentDescriptor.NormalIcon;
            }
            
            _bg.SetNativeSize();

            // With no wounds both overlays are hidden. Any gender other than Female uses the male
            // overlay.
            _woundedWomenPart.gameObject.SetActive(_bodyPartWounds.Count > 0 && playerGender == Gender.Female);
            _woundedManPart.gameObject.SetActive(_bodyPartWounds.Count > 0 && playerGender != Gender.Female);

            _tooltipHandler.Initialize(this);
        }

        /// <summary>
        /// The flag means one build per showing, and the tooltip is hidden only if this slot built
        /// it.
        /// </summary>
        public void SetTooltip(bool visible)
        {
            if (visible)
            {
                if (!_createdTooltip)
                {
                    _createdTooltip = true;
                    SingletonMonoBehaviour<TooltipFactory>.Instance.BuildWoundTooltip(
                        _woundSlotId,
                        _bodyPartWounds,
                        _implicitAugEffects,
                        _effectsController,
                        _maxSockets,
                        _installedImplants
                    );
                }
            }
            else
            {
                if (_createdTooltip)
                {
                    SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
                }

                _createdTooltip = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Only the wound list is cleared, so HasWoundsToFixate and IsAmputatedLimb report
            // false until the next Initialize. The other stored data is kept.
            _bodyPartWounds.Clear();
        }
    }

}
