/*
 * Shows one implant's icon and readiness (damaged, cooling down or available) and starts its
 * active ability when clicked. Initialize caches the player, implant record, perk record and raid
 * metadata that the later handlers read. Select, Diselect and EvaluateConfirm send controller
 * navigation to the same handlers the pointer uses. _createdTooltip makes sure the perk tooltip is
 * built once per hover and is hidden on exit, on click and on disable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN;

public class ActiveImplantPanel : Navigable, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
	[SerializeField] private Image _itemIcon;

	[SerializeField] private Image _borderImage;

	[SerializeField] private Image _background;

	[SerializeField] private TextMeshProUGUI _itemCaption;

	[SerializeField] private TextMeshProUGUI _state;

	/// <summary>
	/// True while this panel's perk tooltip is showing, so it is not built twice and is not hidden
	/// when this panel never built it.
	/// </summary>
	private bool _createdTooltip;

	private ImplantRecord _record;

	private PerkRecord _perkRecord;

	private Player _player;

	/// <summary>
	/// Computed only in Initialize, so a wound taken later is not seen until Initialize runs again.
	/// </summary>
	private bool _slotIsWounded;

	private RaidMetadata _raidMetadata;

	public void Initialize(Player player, ImplantRecord record, RaidMetadata raidMetadata)
	{
		ImplantDescriptor implantDescriptor = record.ContentDescriptor as ImplantDescriptor;
		int currentCooldown = ActiveAbilitySystem.GetCurrentCooldown(player.CreatureData, record.Id);
		// Turns the implant's slot type into a wound-slot key through the creature's WoundSlotMap,
		// and that key is what the wound check uses.
		string woundSlotBySlotType = WoundSystem.GetWoundSlotBySlotType(player.CreatureData.WoundSlotMap, record.SlotType);
		_slotIsWounded = WoundSystem.HasAnyWoundInSlot(player.CreatureData, woundSlotBySlotType);
		_itemIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(implantDescriptor, record.InventoryWidthSize);
		_itemCaption.text = "";
		_record = record;
		_player = player;
		_perkRecord = Data.Perks.GetRecord(record.Id);
		_raidMetadata = raidMetadata;
		// The order sets the priority: a wounded slot with a cooldown of 3 still shows the damaged
		// label, not the cooldown.
		if (_slotIsWounded)
		{
			_state.text = Localization.Get("ui.label.damaged").WrapInColor(Colors.Red);
			_itemIcon.color = new Color(1f, 0f, 0f, 1f);
		}
		else if (currentCooldown > 0)
		{
			// The remaining cooldown count is formatted into the localized text.
			_state.text = Localization.Get("ui.magnum.tradeshuttle.cooldown").SafeFormat(currentCooldown).WrapInColor(Colors.Red);
			_itemIcon.color = new Color(1f, 0f, 0f, 1f);
		}
		else
		{
			_state.text = Localization.Get("ui.label.available").WrapInColor(Colors.Green);
			_itemIcon.color = Color.white;
		}
		if (_slotIsWounded || ActiveAbilitySystem.HasCooldown(_player.CreatureData, _record.Id))
		{
			_state.text.WrapInColor(Colors.Red);
		}
	}

	public override void Select()
	{
		// The handlers never read the event data, so passing null is enough.
		OnPointerEnter(null);
	}

	public override void Diselect()
	{
		OnPointerExit(null);
	}

	public override void EvaluateConfirm()
	{
		OnPointerClick(null);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		_borderImage.enabled = true;
		if (!_createdTooltip)
		{
			_createdTooltip = true;
			SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip(_perkRecord, _player.Mercenary, PerkTooltipMode.Normal);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_borderImage.enabled = false;
		if (_createdTooltip)
		{
			_createdTooltip = false;
			SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Clicks do nothing while the slot is wounded, during a station visit, or when the turn
		// controller's current processable is not a Player; the cooldown is checked live here, not
		// taken from Initialize.
		if (_slotIsWounded || ActiveAbilitySystem.HasCooldown(_player.CreatureData, _record.Id) || _raidMetadata.StationVisit || !(SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<TurnController>().CurrentProcessable is Player))
		{
			return;
		}
		if (_createdTooltip)
		{
			_createdTooltip = false;
			SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
		}
		// The UI steps back before the ability runs or the targeting screen opens.
		UI.Back(false);
		// An implant id with no entry in ImplantActivesMap ends here, after the tooltip has closed
		// and the UI has stepped back.
		if (_player.CreatureData.ImplantActivesMap.TryGetValue(_record.Id, out var value))
		{
			_player.CreatureData.CurrentAbility = value;
			// Abilities with the BSelectTarget parameter go to the target-selection screen; all
			// others fire at once at the player's own position.
			if (value.HasParameter("BSelectTarget"))
			{
				UI.Chain<SelectAbilityTarget>().Show().SetBackgroundColor(Colors.Transparent);
			}
			else
			{
				_player.ActivateImplant(value, _player.CreatureData.Position);
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Without this, disabling the panel while it is hovered would leave the tooltip on screen.
		if (_createdTooltip)
		{
			_createdTooltip = false;
			SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
		}
	}
}
