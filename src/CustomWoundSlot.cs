/*
 * Shows one body-part slot of a creature: its wound state as a background sprite, an implant icon
 * and an augment icon, with a wound tooltip. Initialize copies wounds and implicit augment
 * effects, then looks up the slot's nature, its socket count and the installed implants.
 * ConfigureAugment may follow to show the augment icon. Selection and confirm reuse the tooltip
 * handler and click paths, so keyboard and pointer behave alike. When the slot controls the
 * cursor, hovering shows the amputation cursor where amputation is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CustomWoundSlot : Navigable, IPointerClickHandler, WoundTooltipHandler.IListener, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private WoundTooltipHandler _tooltipHandler;
        [SerializeField] private Image _bg;
        [SerializeField] private Image _implantIcon;
        [SerializeField] private Image _augmentIcon;
        [SerializeField] private Sprite _activeImplantSprite;
        [SerializeField] private Sprite _disabledImplantSprite;

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action<CustomWoundSlot> OnClicked = slot => {};

        private string _woundSlotId;
        private List<BodyPartWound> _bodyPartWounds = new List<BodyPartWound>(3);
        private List<ImplicitAugEffect> _implicitAugEffects = new List<ImplicitAugEffect>();
        private List<string> _installedImplants = new List<string>();
        private EffectsController _effectsController;
        private IWoundSlotCanAmputate _canAmputate;
        private bool _createdTooltip;
        private bool _isAmputated;
        private bool _isControllingCursor;
        private int _maxSockets;

        private string _woundSlotNature;

        public bool IsTooltipVisible => _createdTooltip;

        public bool IsAmputated => _isAmputated;

        public string WoundSlotId => _woundSlotId;
        
        public string WoundSlotNature => _woundSlotNature;

        /// <summary>
        /// A wound counts while it is neither completely gone nor fixated.
        /// </summary>
        public bool HasWoundsToFixate => _bodyPartWounds.Any(wound => !wound.IsCompletelyGone && !wound.IsFixated);

        public IEnumerable<BodyPartWound> BodyPartWounds => _bodyPartWounds;

        public override void Select() {
            // Selection reuses the tooltip handler's pointer-enter path, passing no event data.
            _tooltipHandler.OnPointerEnter(null);
        }

        public override void Diselect() {
            _tooltipHandler.OnPointerExit(null);
        }

        public override void EvaluateConfirm() {
            OnPointerClick(null);
        }
        
        public void Initialize(
            string woundSlotId,
            WoundSlotDescriptor descriptor,
            List<BodyPartWound> bodyPartWounds,
            List<ImplicitAugEffect> implicitAugEffects,
            CreatureData creatureData,
            IWoundSlotCanAmputate canAmputate,
            bool isControllingCursor = true
        )
        {
            _isControllingCursor = isControllingCursor;
            _woundSlotId = woundSlotId;
            _bodyPartWounds.Clear();
            // The slot keeps its own lists, so adding or removing entries in the caller's lists
            // later does not affect it.
            _bodyPartWounds.AddRange(bodyPartWounds);
            _implicitAugEffects.Clear();
            _implicitAugEffects.AddRange(implicitAugEffects);
            _isAmputated = false;
            _effectsController = creatureData.EffectsController;
            _canAmputate = canAmputate;
            
            var slotRecord = Data.WoundSlots.GetRecord(_woundSlotId, true);
            _woundSlotNature = slotRecord.NatureType;

            // Slots missing from the map get zero sockets.
            _maxSockets = creatureData.WoundSlotMap.TryGetValue(_woundSlotId, out var implantSocket) ? implantSocket.TotalSockets : 0;

            AugmentationSystem.GetInstalledImplantsIds(creatureData, _woundSlotId, _installedImplants);
            bool hasImplant = _installedImplants.Count > 0;
            bool isWounded = _bodyPartWounds.Count > 0;

            // The sprite is chosen even when the icon is hidden; a wounded slot shows the disabled
            // implant sprite.
            _implantIcon.sprite = isWounded ? _disabledImplantSprite : _activeImplantSprite;
            _implantIcon.enabled = hasImplant;

            var isFixated = _bodyPartWounds.Any(wound => wound.IsFixated);

            // Priority runs amputation, then fixation, then wounded or normal; a slot with one
            // fixated and one amputation wound shows the amputated icon.
            if (_bodyPartWounds.Any(wound => wound.IsAmputation))
            {
                _bg.sprite = descriptor.AmputatedIcon;
                _isAmputated = true;
            }
            else if (isFixated)
            {
                _bg.sprite = descriptor.FixatedIcon;
            }
            else
            {
                _bg.sprite = isWounded ? descriptor.WoundedIcon : descriptor.NormalIcon;
            }
            
            _bg.SetNativeSize();

            // The augment icon is always hidden here; ConfigureAugment decides whether to show it.
            _augmentIcon.gameObject.SetActive(false);

            
            _tooltipHandler.Initialize(this);
        }

        public void ConfigureAugment(CreatureData creatureData)
        {
            var isFixated = _bodyPartWounds.Any(wound => wound.IsFixated);
            var hasAmputationWound = _bodyPartWounds.Any(wound => wound.IsAmputation);
            // The icon is shown only for a slot in the augmentation map with no fixated or
            // amputation wound.
            if (!isFixated && !hasAmputationWound && creatureData.AugmentationMap.TryGetValue(_woundSlotId, out _))
            {
                _augmentIcon.gameObject.SetActive(true);
            }
            else
            {
                _augmentIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Drops the wounds and the controller references; the id, implants and implicit effects
        /// stay.
        /// </summary>
        public void Clear()
        {
            _bodyPartWounds.Clear();
            _effectsController = null;
            _canAmputate = null;
        }

        /// <summary>
        /// _createdTooltip stops the tooltip from being rebuilt while it stays visible, and means
        /// hiding calls HideTooltip only when this slot built one.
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
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_isControllingCursor)
            {
                return;
            }
            
            // The amputation cursor is offered only while the provider allows amputation and the
            // slot is not already amputated.
            if (_canAmputate.CanAmputate() && !_isAmputated)
            {
                UI.Cursor.MakeAmputation();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isControllingCursor)
            {
                return;
            }
            
            UI.Cursor.MakeNormal();
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            // Resetting on disable keeps an amputation cursor from lingering after the slot
            // disappears under the pointer.
            if (!_isControllingCursor)
            {
                return;
            }
            
            UI.Cursor.MakeNormal();
        }
    }
}
