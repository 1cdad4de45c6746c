/*
 * Runs item drag-and-drop for an inventory screen. Each frame, Update reads the mouse buttons to
 * decide between a short click, a hold, a right-click context menu and control-click actions.
 * LateUpdate retries a pending drag and keeps the floating icon on the cursor or on the navigation
 * selection. BeginDrag takes the item out of its storage and records that storage and cell.
 * EndDrag then places, merges, reloads, repairs, swaps, hands off or returns the item, and most
 * paths finish with ResetDragState. The owner calls Initialize first, then Enable and the
 * Set…Callback methods; Disable returns any carried item and clears every callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class DragController : MonoBehaviour
	{
		/// <summary>
		/// Seconds that separate a click from a hold. For example, a press held 0.2 s starts a drag
		/// while the button is still down, while a release after 0.05 s is handled as a click.
		/// </summary>
		private const float DOUBLECLICK_MAX_DURATION = 0.12f;

		[SerializeField]
		private float _takeItemPauseAfter = -0.4f;

		[SerializeField]
		private RectTransform _dragTarget;

		[SerializeField]
		private Image _dragItemIcon;

		/// <summary>
		/// Set by Enable and Disable; while false, Update and LateUpdate return immediately.
		/// </summary>
		private bool _isActive;

		/// <summary>
		/// None means nothing is carried. RepairMode changes the checks in CanPutInSlot and
		/// EndDrag.
		/// </summary>
		private DragMode _dragMode;

		/// <summary>
		/// With AllWeapons, reload checks get a null inventory and the reload is performed here.
		/// Other modes pass the mercenary's inventory and never call Reload in this class.
		/// </summary>
		private DragReloadMode _reloadMode;

		private SpaceTime _spaceTime;

		private RectTransform _screenRoot;

		private GraphicRaycaster _raycaster;

		/// <summary>
		/// May be null. Repair, unload and reload then run without an inventory, and perk and
		/// resist updates are skipped.
		/// </summary>
		private Mercenary _mercenary;

		private PerkFactory _perkFactory;

		/// <summary>
		/// Item being carried. After BeginDrag it is no longer in any storage until EndDrag or
		/// ReturnToOriginalStorage places it.
		/// </summary>
		private BasePickupItem _draggableItem;

		/// <summary>
		/// Slot hit at the moment of the left press; the hold-to-drag path starts from it even if
		/// the cursor has since moved.
		/// </summary>
		private ItemSlot _slotUnderCursorWhenMouseDown;

		/// <summary>
		/// Together with _specPosition, the storage and cell the carried item came from, used by
		/// ReturnToOriginalStorage. A swap overwrites both with the picked-up item's old place.
		/// </summary>
		private ItemStorage _lastStorage;

		/// <summary>
		/// One list reused by every raycast helper; it is cleared before and after each use.
		/// </summary>
		private readonly List<RaycastResult> _raycastResultsCache = new List<RaycastResult>(10);

		/// <summary>
		/// Started on each left press. Its Started state and elapsed time drive the
		/// click-versus-hold decisions, and it is paused once a pending press has been acted on.
		/// </summary>
		private readonly Timer _clickTimer = new Timer();

		private readonly Timer _pauseTimer = new Timer();

		/// <summary>
		/// Seconds, set by Pause, during which Update and LateUpdate ignore all input.
		/// </summary>
		private float _pauseDuration;

		/// <summary>
		/// Holds (-1, -1) until BeginDrag records the real cell of a picked-up item.
		/// </summary>
		private CellPosition _specPosition = new CellPosition(-1, -1);

		/// <summary>
		/// Callbacks are supplied by the owning screen. Each one is null-checked before use, and
		/// Disable resets all of them.
		/// </summary>
		private Action _refreshCallback;

		private Action<BasePickupItem> _dropOutsideCallback;

		private Action<InventoryInteractionType> _interactionCallback;

		private Action<ItemSlot> _controlClickCallback;

		private Action<ItemSlot> _showContextMenuCallback;

		private Action<string, ItemStorage, ItemStorage> _shiftClickToStorageCallback;

		private Action<string, ItemStorage, ItemTab> _shiftClickToTabCallback;

		/// <summary>
		/// Returning false vetoes BeginDrag; when it is unset, dragging is allowed.
		/// </summary>
		private Func<bool> _canBeginDragCallback;

		/// <summary>
		/// True in both Dragging and RepairMode.
		/// </summary>
		public bool IsDragging => _dragMode != DragMode.None;

		public BasePickupItem DraggableItem => _draggableItem;

		/// <summary>
		/// Written only by EndDrag, so after a drop it still names the last target slot.
		/// </summary>
		public ItemSlot SlotUnderCursor { get; private set; }

		/// <summary>
		/// Must run before any raycast or position update, since those use the raycaster and root
		/// set here.
		/// </summary>
		public void Initialize(RectTransform screenRoot, GraphicRaycaster raycaster)
		{
			_screenRoot = screenRoot;
			_raycaster = raycaster;
		}

		/// <summary>
		/// Starts input handling for one session. Callbacks are not touched here and must be
		/// registered separately.
		/// </summary>
		public void Enable(SpaceTime spaceTime, Mercenary mercenary, PerkFactory perkFactory, DragReloadMode reloadMode)
		{
			_isActive = true;
			_spaceTime = spaceTime;
			_mercenary = mercenary;
			_perkFactory = perkFactory;
			_reloadMode = reloadMode;
		}

		/// <summary>
		/// The carried item is returned before the drop-outside callback is cleared, so an item
		/// whose cell is taken can still be handed to that callback.
		/// </summary>
		public void Disable()
		{
			_isActive = false;
			_spaceTime = null;
			_mercenary = null;
			_perkFactory = null;
			if (IsDragging)
			{
				ReturnToOriginalStorage();
				ResetDragState();
			}
			SetDropOutsideCallback(null);
			SetRefreshCallback(null);
			SetInteractionCallback(null);
			SetCanBeginDragCallback(null);
			SetControlClickCallback(null);
			SetShowContextMenuCallback(null);
			SetShiftClickToStorageCallback(null);
			SetShiftClickToTabCallback(null);
		}

		public void SetDropOutsideCallback(Action<BasePickupItem> callback)
		{
			_dropOutsideCallback = callback;
		}

		public void SetRefreshCallback(Action callback)
		{
			_refreshCallback = callback;
		}

		public void SetInteractionCallback(Action<InventoryInteractionType> callback)
		{
			_interactionCallback = callback;
		}

		public void SetCanBeginDragCallback(Func<bool> callback)
		{
			_canBeginDragCallback = callback;
		}

		public void SetControlClickCallback(Action<ItemSlot> callback)
		{
			_controlClickCallback = callback;
		}

		public void SetShowContextMenuCallback(Action<ItemSlot> callback)
		{
			_showContextMenuCallback = callback;
		}

		public void SetShiftClickToStorageCallback(Action<string, ItemStorage, ItemStorage> callback)
		{
			_shiftClickToStorageCallback = callback;
		}

		public void SetShiftClickToTabCallback(Action<string, ItemStorage, ItemTab> callback)
		{
			_shiftClickToTabCallback = callback;
		}

		/// <summary>
		/// Lets a slot's own click handler end a drag. The clicked slot is passed as forceSlot so
		/// EndDrag skips its raycast, and interrupt reports that the click was consumed.
		/// </summary>
		public void SlotClicked(ItemSlot itemSlot, out bool interrupt)
		{
			interrupt = false;
			if (IsDragging)
			{
				interrupt = true;
				itemSlot?.OnPointerMove(null);
				EndDrag(itemSlot);
			}
		}

		/// <summary>
		/// Drops the carried item on a tab. With LeftShift held and LeftControl not held, success
		/// is reported as a shift transfer to the tab; otherwise it counts as a plain tab drop. A
		/// rejected drop plays the failure sound and returns the item. Either way the drag ends.
		/// </summary>
		public void TabClicked(ItemTab itemTab, out bool interrupt)
		{
			interrupt = false;
			if (!IsDragging)
			{
				return;
			}
			interrupt = true;
			ItemStorage lastStorage = _lastStorage;
			if (itemTab.DropItemInTab(_draggableItem))
			{
				if (InputHelper.GetKey(KeyCode.LeftShift) && !InputHelper.GetKey(KeyCode.LeftControl))
				{
					_shiftClickToTabCallback?.Invoke(_draggableItem.Id, lastStorage, itemTab);
					_interactionCallback?.Invoke(InventoryInteractionType.ShiftClick);
					_refreshCallback?.Invoke();
				}
				else
				{
					_interactionCallback?.Invoke(InventoryInteractionType.DropInTab);
				}
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
				_refreshCallback?.Invoke();
				ResetDragState();
			}
			else
			{
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
				ReturnToOriginalStorage();
				_refreshCallback?.Invoke();
				ResetDragState();
			}
		}

		/// <summary>
		/// Opens the context menu for a given slot through the same callback that a right click
		/// uses.
		/// </summary>
		public void ManualSlotInteract(ItemSlot itemSlot)
		{
			_showContextMenuCallback?.Invoke(itemSlot);
		}

		/// <summary>
		/// The icon position is read before BeginDrag removes the item and fires the refresh
		/// callback. Navigation is then reselected at that screen point, even if BeginDrag refused.
		/// </summary>
		public void ManualStartDrag(ItemSlot initalSlot)
		{
			_slotUnderCursorWhenMouseDown = initalSlot;
			Vector3 position = initalSlot.Icon.transform.position;
			BeginDrag(initalSlot);
			UI.Navigation.Select(position);
		}

		/// <summary>
		/// Blocks Update and LateUpdate for the given duration. For example, Pause(0.5f) makes both
		/// return early for half a second. The click timer is paused too, so a press in progress
		/// does not turn into a drag afterwards.
		/// </summary>
		public void Pause(float duration)
		{
			_pauseTimer.Start();
			_clickTimer.Pause();
			_pauseDuration = duration;
		}

		/// <summary>
		/// Picks up the slot's item as a repair tool. Pausing the click timer keeps LateUpdate from
		/// starting a second drag.
		/// </summary>
		public void StartRepairMode(ItemSlot slot)
		{
			BeginDrag(slot, DragMode.RepairMode);
			_clickTimer.Pause();
			UI.Cursor.MakeRepair();
		}

		/// <summary>
		/// Read-only preview of whether dropping the carried item on the slot would do something.
		/// The checks run in this order: nothing carried, then an implicit target item, then repair
		/// mode, then ammo or grenade onto a weapon, then a repair tool onto a breakable item, then
		/// storage validity, replacement and merge. Reload and repair cases return before the
		/// storage-validity check.
		/// </summary>
		public bool CanPutInSlot(ItemSlot slot)
		{
			if (_draggableItem == null)
			{
				return false;
			}
			if (slot.Item != null && slot.Item.IsImplicit)
			{
				return false;
			}
			if (_dragMode == DragMode.RepairMode)
			{
				bool canRepair = slot.Item != null && slot.Item.Comp<BreakableItemComponent>() != null && _draggableItem.Is<RepairRecord>() && ItemInteractionSystem.CanRepair(slot.Item, _draggableItem);
				return canRepair;
			}
			bool canReplace = slot.Storage.CanReplaceItem(_draggableItem, slot.CellPos);
			bool validStorage = Inventory.ValidStorageForItem(_draggableItem, slot.Storage);
			if (slot.Item != null && slot.Item.Is<WeaponRecord>() && _draggableItem.Is<AmmoRecord>())
			{
				// Weapons in object, floor or station-cargo storage are never offered as reload
				// targets.
				if (slot.Item.Storage.Source == ItemStorageSource.Object || slot.Item.Storage.Source == ItemStorageSource.Floor || slot.Item.Storage.Source == ItemStorageSource.StationCargo)
				{
					return false;
				}
				// In AllWeapons mode the inventory argument is deliberately null; otherwise the
				// mercenary's inventory is used when there is a mercenary.
				Inventory inventory = _mercenary?.CreatureData.Inventory;
				if (_reloadMode == DragReloadMode.AllWeapons)
				{
					inventory = null;
				}
				return ReloadWeaponSystem.CanReload(inventory, slot.Item, _draggableItem);
			}
			// Grenades dropped on a weapon go through the launcher reload check, with the same
			// exclusion of object, floor and station-cargo storage.
			if (slot.Item != null && slot.Item.Is<WeaponRecord>() && _draggableItem.Is<GrenadeRecord>())
			{
				if (slot.Item.Storage.Source == ItemStorageSource.Object || slot.Item.Storage.Source == ItemStorageSource.Floor || slot.Item.Storage.Source == ItemStorageSource.StationCargo)
				{
					return false;
				}
				Inventory inventory2 = _mercenary?.CreatureData.Inventory;
				if (_reloadMode == DragReloadMode.AllWeapons)
				{
					inventory2 = null;
				}
				return ReloadLauncherSystem.CanReload(inventory2, slot.Item, _draggableItem);
			}
			if (slot.Item != null && slot.Item.Comp<BreakableItemComponent>() != null && _draggableItem.Is<RepairRecord>())
			{
				return ItemInteractionSystem.CanRepair(slot.Item, _draggableItem);
			}
			if (!validStorage)
			{
				return false;
			}
			if (canReplace)
			{
				return true;
			}
			// Same item id and a successful CanMerge make a stack merge acceptable even when the
			// cell cannot be replaced.
			if (slot.Item != null && _draggableItem.Id.Equals(slot.Item.Id) && ItemInteractionSystem.CanMerge(_draggableItem, slot.Item))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Order within a frame: the active and pause gates, then press handling, right click,
		/// hold-to-drag, release or FastToss control actions, and finally icon visibility for
		/// non-mouse input.
		/// </summary>
		private void Update()
		{
			if (!_isActive)
			{
				return;
			}
			if (_pauseTimer.Started)
			{
				if (_pauseTimer.Time < _pauseDuration)
				{
					return;
				}
				_pauseTimer.Pause();
			}
			// While a CommonContextMenu is open, all button handling here is skipped, but
			// LateUpdate still runs.
			if (!UI.IsShowing<CommonContextMenu>())
			{
				if (Input.GetMouseButtonDown(0))
				{
					_clickTimer.Start();
					_slotUnderCursorWhenMouseDown = RaycastSlotUnderCursor();
				}
				// Right click when idle opens the context menu for a filled slot and ends this
				// frame's handling. During a drag, it cancels the drag and returns the item.
				if (Input.GetMouseButtonDown(1))
				{
					if (!IsDragging)
					{
						_slotUnderCursorWhenMouseDown = RaycastSlotUnderCursor();
						if (_slotUnderCursorWhenMouseDown != null)
						{
							_showContextMenuCallback?.Invoke(_slotUnderCursorWhenMouseDown);
						}
						return;
					}
					else
					{
						ReturnToOriginalStorage();
						_refreshCallback?.Invoke();
						ResetDragState();
					}
				}
				// Hold path: once the button has been down for at least 0.12 s, the drag starts
				// from the slot recorded at press time.
				if (Input.GetMouseButton(0) && !IsDragging && _clickTimer.Started && _clickTimer.Time >= DOUBLECLICK_MAX_DURATION)
				{
					BeginDrag(_slotUnderCursorWhenMouseDown);
				}
				// A release while dragging drops the item. A release within 0.12 s of the press is
				// a click: with FastToss off and LeftControl held it fires the control-click
				// callback, otherwise it picks the item up. The item then stays carried until the
				// next release.
				if (Input.GetMouseButtonUp(0))
				{
					if (IsDragging)
					{
						EndDrag();
					}
					else if (_clickTimer.Started && _clickTimer.Time <= DOUBLECLICK_MAX_DURATION)
					{
						if (!SingletonMonoBehaviour<GameSettings>.Instance.FastToss && InputHelper.GetKey(KeyCode.LeftControl))
						{
							ItemSlot itemSlot = RaycastSlotUnderCursor();
							if (itemSlot != null)
							{
								_controlClickCallback?.Invoke(itemSlot);
							}
						}
						else
						{
							BeginDrag(RaycastSlotUnderCursor());
						}
						_clickTimer.Pause();
					}
				}
				else if (SingletonMonoBehaviour<GameSettings>.Instance.FastToss && !Input.GetMouseButton(0) && !IsDragging && InputHelper.GetKey(KeyCode.LeftControl))
				{
					ItemSlot itemSlot2 = RaycastSlotUnderCursor();
					if (itemSlot2 != null)
					{
						_controlClickCallback?.Invoke(itemSlot2);
					}
				}
				// Without a mouse, the icon is shown only while navigation rests on a slot or a
				// tab.
				InputController instance = SingletonMonoBehaviour<InputController>.Instance;
				if (IsDragging && instance.Mode != InputController.InputMode.KeyboardAndMouse)
				{
					Navigable selected = UI.Navigation.Selected;
					if (selected is ItemSlot || selected is ItemTab)
					{
						Sprite iconSprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(_draggableItem.View<ItemContentDescriptor>());
						RefreshVisual(iconSprite, visible: true);
					}
					else
					{
						RefreshVisual(null, visible: false);
					}
				}
			}
		}

		/// <summary>
		/// Runs after Update, so a drag Update just started only gets its icon positioned here. If
		/// the timer passed 0.12 s with no drag, for example because Update's attempt was vetoed or
		/// blocked by a context menu, one more pick-up is tried under the cursor, and the timer is
		/// paused so it is not retried.
		/// </summary>
		private void LateUpdate()
		{
			if (!_isActive)
			{
				return;
			}
			if (_pauseTimer.Started)
			{
				if (_pauseTimer.Time < _pauseDuration)
				{
					return;
				}
				_pauseTimer.Pause();
			}
			if (!IsDragging && _clickTimer.Started && _clickTimer.Time > DOUBLECLICK_MAX_DURATION)
			{
				BeginDrag(RaycastSlotUnderCursor());
				_clickTimer.Pause();
			}
			else if (IsDragging)
			{
				RefreshPosition();
			}
		}

		/// <summary>
		/// A refusal happens on a null or non-draggable slot, an empty slot, or a veto. It sets the
		/// mode to None and hides the icon, and leaves _draggableItem as it was.
		/// </summary>
		private void BeginDrag(ItemSlot draggableSlot, DragMode dragMode = DragMode.Dragging)
		{
			bool canDrag = draggableSlot != null;
			if (draggableSlot != null && (!draggableSlot.IsDraggable || draggableSlot.Item == null))
			{
				canDrag = false;
			}
			if (_canBeginDragCallback != null && !_canBeginDragCallback())
			{
				canDrag = false;
			}
			if (!canDrag)
			{
				_dragMode = DragMode.None;
				RefreshVisual(null, visible: false);
				return;
			}
			BasePickupItem item = draggableSlot.Item;
			_dragMode = dragMode;
			_draggableItem = item;
			// The origin is recorded before Remove, so ReturnToOriginalStorage can put the item
			// back in the same cell.
			_lastStorage = item.Storage;
			_specPosition = item.InventoryPos;
			item.Storage.Remove(item, true);
			Vector3 position = draggableSlot.Icon.transform.position;
			_refreshCallback?.Invoke();
			Sprite iconSprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(item.View<ItemContentDescriptor>());
			RefreshVisual(iconSprite, visible: true);
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
			UI.Cursor.MakeStaticHand();
			// The target is moved to the cursor first. The icon then keeps the slot's on-screen
			// position if that is within 60 units of the target; at a distance of, say, 100, it is
			// centred in the target instead.
			RefreshPosition();
			if (Vector3.Distance(position, _dragTarget.position) < 60f)
			{
				_dragItemIcon.transform.position = position;
			}
			else
			{
				_dragItemIcon.transform.localPosition = Vector3.zero;
			}
		}

		/// <summary>
		/// If the tab rejects the item, nothing happens and the drag continues.
		/// </summary>
		public void DragToTab(ItemTab tab)
		{
			if (tab.DropItemInTab(_draggableItem))
			{
				_interactionCallback?.Invoke(InventoryInteractionType.DropInTab);
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
				_refreshCallback?.Invoke();
				ResetDragState();
			}
		}

		/// <summary>
		/// Resolves the drop target in order: a forced or raycast slot, including empty cells; then
		/// a tab; then a grid scroll area; then a cargo removal slot; otherwise outside.
		/// </summary>
		private void EndDrag(ItemSlot forceSlot = null)
		{
			ItemStorage lastStorage = _lastStorage;
			SlotUnderCursor = ((!(forceSlot == null)) ? forceSlot : RaycastSlotUnderCursor(skipEmpty: false));
			// In repair mode, dropping on nothing or on an empty cell cancels the drag and returns
			// the tool.
			if (_dragMode == DragMode.RepairMode && (SlotUnderCursor == null || SlotUnderCursor.Item == null))
			{
				ReturnToOriginalStorage();
				_refreshCallback?.Invoke();
				ResetDragState();
			}
			else if (SlotUnderCursor == null)
			{
				ItemTab itemTab = RaycastItemTabUnderCursor();
				if (itemTab != null)
				{
					if (itemTab.DropItemInTab(_draggableItem))
					{
						if (InputHelper.GetKey(KeyCode.LeftShift) && !InputHelper.GetKey(KeyCode.LeftControl))
						{
							_shiftClickToTabCallback?.Invoke(_draggableItem.Id, lastStorage, itemTab);
							_interactionCallback?.Invoke(InventoryInteractionType.ShiftClick);
							_refreshCallback?.Invoke();
						}
						else
						{
							_interactionCallback?.Invoke(InventoryInteractionType.DropInTab);
						}
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
						_refreshCallback?.Invoke();
						ResetDragState();
					}
					else
					{
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
						ReturnToOriginalStorage();
						_refreshCallback?.Invoke();
						ResetDragState();
					}
					return;
				}
				ItemGrid itemGrid = RaycastItemGridUnderCursor();
				if (itemGrid != null)
				{
					// The grid's storage is asked to take the item starting at cell zero. On
					// success the ShiftClick interaction is reported whether or not Shift was
					// held.
					if (itemGrid.Storage.TryPutItem(_draggableItem, CellPosition.Zero, false, true))
					{
						if (InputHelper.GetKey(KeyCode.LeftShift) && !InputHelper.GetKey(KeyCode.LeftControl))
						{
							_shiftClickToStorageCallback?.Invoke(_draggableItem.Id, lastStorage, itemGrid.Storage);
						}
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
						_refreshCallback?.Invoke();
						_interactionCallback?.Invoke(InventoryInteractionType.ShiftClick);
						ResetDragState();
					}
					else
					{
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
						ReturnToOriginalStorage();
						_refreshCallback?.Invoke();
						ResetDragState();
					}
				}
				else if (RaycastCargoRemovalUnderCursor())
				{
					_interactionCallback?.Invoke(InventoryInteractionType.DropInRemovalSlot);
					_refreshCallback?.Invoke();
					ResetDragState();
				}
				else
				{
					SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
					_dropOutsideCallback?.Invoke(_draggableItem);
					_interactionCallback?.Invoke(InventoryInteractionType.DropOutside);
					_refreshCallback?.Invoke();
					ResetDragState();
				}
			}
			else if (SlotUnderCursor.Item == null)
			{
				if (!ItemInteractionSystem.Move(_draggableItem, SlotUnderCursor.Storage, SlotUnderCursor.CellPos, true, true))
				{
					SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
					ReturnToOriginalStorage();
				}
				else
				{
					if (InputHelper.GetKey(KeyCode.LeftShift) && !InputHelper.GetKey(KeyCode.LeftControl))
					{
						_shiftClickToStorageCallback?.Invoke(_draggableItem.Id, lastStorage, SlotUnderCursor.Storage);
					}
					SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
				}
				_interactionCallback?.Invoke(InventoryInteractionType.MoveItem);
				_refreshCallback?.Invoke();
				ItemSlot itemSlot = RaycastSlotUnderCursor(skipEmpty: false);
				// The slot is raycast again after the refresh, and it is highlighted only for
				// mouse drops. The Unity bool conversion of forceSlot is false when it is null.
				if (itemSlot != null && !forceSlot)
				{
					itemSlot.OneFrameForceHighlight = true;
				}
				ResetDragState();
			}
			else
			{
				bool interacted = false;
				InventoryInteractionType interactionType = InventoryInteractionType.None;
				switch (_dragMode)
				{
				case DragMode.Dragging:
					interacted = InteractWithOtherSlot(SlotUnderCursor, out interactionType);
					break;
				case DragMode.RepairMode:
					interacted = RepairOtherSlot(SlotUnderCursor);
					interactionType = InventoryInteractionType.Repair;
					break;
				}
				if (interacted)
				{
					_interactionCallback?.Invoke(interactionType);
				}
				// When no interaction applied and the target cell could hold the carried item in
				// place of its occupant, the two are switched. The drag then continues with the
				// former occupant, whose old storage and cell become the new origin.
				if (!interacted && !SlotUnderCursor.Item.Locked && !SlotUnderCursor.Item.IsImplicit && SlotUnderCursor.Storage.CanPutItemIfIgnore(_draggableItem, SlotUnderCursor.Item, SlotUnderCursor.Item.InventoryPos))
				{
					BasePickupItem item = SlotUnderCursor.Item;
					ItemStorage storage = item.Storage;
					CellPosition inventoryPos = item.InventoryPos;
					if (!SlotUnderCursor.Storage.SwitchItems(SlotUnderCursor.Item, _draggableItem))
					{
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
						ReturnToOriginalStorage();
						_refreshCallback?.Invoke();
						ResetDragState();
						return;
					}
					else
					{
						SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
					}
					_draggableItem = item;
					_lastStorage = storage;
					_specPosition = inventoryPos;
					Sprite iconSprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(_draggableItem.View<ItemContentDescriptor>());
					RefreshVisual(iconSprite, visible: true);
					_refreshCallback?.Invoke();
					// A synthetic enter and move is sent so the slot's hover state reflects its
					// new content.
					EnterSlotUnderCursor();
				}
				else
				{
					// Leftover items go back to their origin. For example, if 30 rounds are
					// carried and the reload consumes 20, the remaining 10 are returned. This also
					// covers a reload outside AllWeapons mode, where the stack is not consumed
					// here.
					if (!interacted || _draggableItem.StackCount > 0)
					{
						if (!interacted)
						{
							SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
						}
						ReturnToOriginalStorage();
					}
					_refreshCallback?.Invoke();
					ResetDragState();
				}
			}
		}

		/// <summary>
		/// _lastStorage and _specPosition are left untouched. Pausing the click timer keeps the
		/// release that ended the drag from counting as a new click.
		/// </summary>
		private void ResetDragState()
		{
			_dragMode = DragMode.None;
			_draggableItem = null;
			_clickTimer.Pause();
			UI.Cursor.MakeNormal();
			if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
			{
				UI.Navigation.Selected?.Diselect();
			}
			RefreshVisual(null, visible: false);
		}

		/// <summary>
		/// There are three outcomes. A successful repair updates resists, raises the perk action
		/// and plays the tool's custom sound or the default. When the repair destroys the target,
		/// it is replaced by a single broken-weapon item given to the mercenary or dropped outside.
		/// Any other failure plays the failure sound and returns false.
		/// </summary>
		private bool RepairOtherSlot(ItemSlot otherSlot)
		{
			bool destroyed;
			if (ItemInteractionSystem.Repair(otherSlot.Item, _draggableItem, _mercenary?.CreatureData.Inventory, out destroyed))
			{
				if (_mercenary != null)
				{
					_mercenary.CreatureData.RefreshResists();
					PerkSystem.RaisePerkAction(PerkLevelUpActionType.RepairItem, _mercenary, _perkFactory);
				}
				RepairDescriptor repairDescriptor = _draggableItem.View<RepairDescriptor>();
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound((!(repairDescriptor.CustomUseSound == null)) ? repairDescriptor.CustomUseSound : SingletonMonoBehaviour<SoundsStorage>.Instance.Repair);
				return true;
			}
			if (destroyed)
			{
				otherSlot.Storage?.Remove(otherSlot.Item, true);
				BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(Data.Global.BrokenWeaponItemId);
				basePickupItem.StackCount = 1;
				if (_mercenary == null || !_mercenary.CreatureData.Inventory.TakeOrEquip(basePickupItem, false))
				{
					_dropOutsideCallback?.Invoke(basePickupItem);
				}
				_mercenary?.CreatureData.RefreshResists();
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.WeaponRepairTotalFailure);
				return true;
			}
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, waitPrevious: false, 0f);
			return false;
		}

		/// <summary>
		/// Checks run in this order: a locked target, then ammo onto a weapon, then a grenade onto
		/// a launcher, then the same id for a merge, then a repair tool. Any other pairing returns
		/// false, so EndDrag may try a swap.
		/// </summary>
		private bool InteractWithOtherSlot(ItemSlot otherSlot, out InventoryInteractionType interactionType)
		{
			interactionType = InventoryInteractionType.None;
			if (otherSlot.Item.Locked)
			{
				return false;
			}
			if (_draggableItem.Is<AmmoRecord>() && otherSlot.Item.Is<WeaponRecord>())
			{
				WeaponRecord otherWeaponRecord = otherSlot.Item.Record<WeaponRecord>();
				WeaponComponent otherWeaponComponent = otherSlot.Item.Comp<WeaponComponent>();
				BreakableItemComponent otherWeaponBrokenComponent = otherSlot.Item.Comp<BreakableItemComponent>();
				WeaponDescriptor weaponDescriptor = otherSlot.Item.View<WeaponDescriptor>();
				AmmoRecord ammoRecord = _draggableItem.Record<AmmoRecord>();
				ItemTraitSystem.TryGetValue<bool>(otherWeaponComponent.Traits, "BSelfcharging", out bool isSelfcharging);
				// Broken weapons, grenade launchers and weapons with the BSelfcharging trait never
				// take ammo by drag.
				if (otherWeaponBrokenComponent.IsBroken || otherWeaponRecord.WeaponClass == WeaponClass.GrenadeLauncher || isSelfcharging)
				{
					return false;
				}
				// If the carried ammo differs by id but shares the loaded ammo's type, the weapon
				// is first unloaded into a 2×1 temporary storage. The loop runs until that storage
				// is empty, so it depends on the drop-outside callback taking First out of it.
				if (!otherWeaponComponent.CurrentAmmoType.Id.Equals(_draggableItem.Id) && otherWeaponComponent.CurrentAmmoType.AmmoType.Equals(ammoRecord.AmmoType))
				{
					ItemStorage itemStorage = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
					AudioClip clip = (!ItemInteractionSystem.UnloadWeapon(otherSlot.Item, _mercenary?.CreatureData.Inventory, itemStorage)) ? SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack : SingletonMonoBehaviour<SoundsStorage>.Instance.AmmoReceived;
					SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(clip);
					while (!itemStorage.Empty)
					{
						_dropOutsideCallback?.Invoke(itemStorage.First);
					}
				}
				// Same inventory rule as CanPutInSlot. The reload sound, type and weight update
				// happen whenever CanReload passes, but Reload itself is called only in AllWeapons
				// mode.
				Inventory inventory = _mercenary?.CreatureData.Inventory;
				if (_reloadMode == DragReloadMode.AllWeapons)
				{
					inventory = null;
				}
				if (ReloadWeaponSystem.CanReload(inventory, otherSlot.Item, _draggableItem))
				{
					bool needDrawAnimation = false;
					if (_reloadMode == DragReloadMode.AllWeapons)
					{
						ReloadWeaponSystem.Reload(otherSlot.Item, _draggableItem, ref needDrawAnimation);
					}
					SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(weaponDescriptor.RandomReloadSoundBank);
					interactionType = InventoryInteractionType.ReloadWeapon;
					_mercenary?.CreatureData.Inventory.RecalculateCurrentWeight();
					return true;
				}
				return false;
			}
			if (_draggableItem.Is<GrenadeRecord>() && otherSlot.Item.Is<WeaponRecord>())
			{
				WeaponRecord otherWeaponRecord2 = otherSlot.Item.Record<WeaponRecord>();
				BreakableItemComponent otherWeaponBrokenComponent2 = otherSlot.Item.Comp<BreakableItemComponent>();
				WeaponDescriptor weaponDescriptor2 = otherSlot.Item.View<WeaponDescriptor>();
				if (otherWeaponBrokenComponent2.IsBroken || otherWeaponRecord2.WeaponClass != WeaponClass.GrenadeLauncher)
				{
					return false;
				}
				Inventory inventory2 = _mercenary?.CreatureData.Inventory;
				if (_reloadMode == DragReloadMode.AllWeapons)
				{
					inventory2 = null;
				}
				if (ReloadLauncherSystem.CanReload(inventory2, otherSlot.Item, _draggableItem))
				{
					bool needDrawAnimation2 = false;
					if (_reloadMode == DragReloadMode.AllWeapons)
					{
						ReloadLauncherSystem.Reload(otherSlot.Item, _draggableItem, ref needDrawAnimation2);
					}
					SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(weaponDescriptor2.RandomReloadSoundBank);
					interactionType = InventoryInteractionType.ReloadWeapon;
					_mercenary?.CreatureData.Inventory.RecalculateCurrentWeight();
					return true;
				}
				return false;
			}
			if (_draggableItem.Id.Equals(otherSlot.Item.Id))
			{
				bool mergeResult = false;
				// Merges go through _spaceTime; the mergeResult flag is not read afterwards.
				if (ItemInteractionSystem.Merge(_spaceTime, _draggableItem, otherSlot.Item, ref mergeResult))
				{
					SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, waitPrevious: true, _takeItemPauseAfter);
					interactionType = InventoryInteractionType.MergeItems;
					return true;
				}
				return false;
			}
			if (_draggableItem.Is<RepairRecord>())
			{
				interactionType = InventoryInteractionType.Repair;
				return RepairOtherSlot(otherSlot);
			}
			return false;
		}

		/// <summary>
		/// If the original cell is no longer free, the item is handed to the drop-outside callback
		/// instead.
		/// </summary>
		private void ReturnToOriginalStorage()
		{
			if (!_lastStorage.TryPutItem(_draggableItem, _specPosition, true, true))
			{
				_dropOutsideCallback?.Invoke(_draggableItem);
			}
		}

		private void RefreshVisual(Sprite itemSprite, bool visible)
		{
			_dragItemIcon.sprite = itemSprite;
			UIHelper.SetNativeSizeX100(_dragItemIcon);
			_dragTarget.gameObject.SetActive(visible);
		}

		/// <summary>
		/// With a mouse, the cursor's screen point is mapped into _screenRoot's local space using a
		/// null camera. Other input modes snap the target to the centre of the selected slot or tab
		/// and leave it in place for any other selection.
		/// </summary>
		private void RefreshPosition()
		{
			if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
			{
				Vector3 mousePosition = Input.mousePosition;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(_screenRoot, mousePosition, null, out var localPoint);
				_dragTarget.localPosition = localPoint;
			}
			else
			{
				Navigable selected = UI.Navigation.Selected;
				if (selected is ItemSlot itemSlot)
				{
					_dragTarget.position = itemSlot.transform.GetCenterPosition();
				}
				else if (selected is ItemTab itemTab)
				{
					_dragTarget.position = itemTab.transform.GetCenterPosition();
				}
			}
		}

		/// <summary>
		/// Without a mouse, returns the selected slot and ignores skipEmpty. With a mouse, only the
		/// topmost hit is examined, because the loop returns or breaks on the first result. A slot
		/// under another graphic, or an empty slot when skipEmpty is true, gives null.
		/// </summary>
		private ItemSlot RaycastSlotUnderCursor(bool skipEmpty = true)
		{
			if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
			{
				return UI.Navigation.Selected as ItemSlot;
			}
			PointerEventData eventData = new PointerEventData(UI.EventSystem);
			eventData.position = Input.mousePosition;
			_raycastResultsCache.Clear();
			_raycaster.Raycast(eventData, _raycastResultsCache);
			for (int i = 0; i < _raycastResultsCache.Count; i++)
			{
				RaycastResult raycastResult = _raycastResultsCache[i];
				ItemSlot component = raycastResult.gameObject.GetComponent<ItemSlot>();
				if (component == null || (component.Item == null && skipEmpty))
				{
					break;
				}
				_raycastResultsCache.Clear();
				return component;
			}
			_raycastResultsCache.Clear();
			return null;
		}

		/// <summary>
		/// Unlike the other raycast helpers, this one has no input-mode check and uses only the
		/// topmost hit.
		/// </summary>
		private ItemTab RaycastItemTabUnderCursor()
		{
			PointerEventData eventData = new PointerEventData(UI.EventSystem)
			{
				position = Input.mousePosition
			};
			_raycastResultsCache.Clear();
			_raycaster.Raycast(eventData, _raycastResultsCache);
			for (int i = 0; i < _raycastResultsCache.Count; i++)
			{
				RaycastResult raycastResult = _raycastResultsCache[i];
				ItemTab component = raycastResult.gameObject.GetComponent<ItemTab>();
				if (component == null)
				{
					break;
				}
				_raycastResultsCache.Clear();
				return component;
			}
			_raycastResultsCache.Clear();
			return null;
		}

		/// <summary>
		/// Matches the topmost hit only when it carries an ItemGridScroll, and returns the ItemGrid
		/// on that object's parent, which may be null.
		/// </summary>
		private ItemGrid RaycastItemGridUnderCursor()
		{
			if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
			{
				return null;
			}
			PointerEventData eventData = new PointerEventData(UI.EventSystem)
			{
				position = Input.mousePosition
			};
			_raycastResultsCache.Clear();
			_raycaster.Raycast(eventData, _raycastResultsCache);
			for (int i = 0; i < _raycastResultsCache.Count; i++)
			{
				RaycastResult raycastResult = _raycastResultsCache[i];
				ItemGridScroll component = raycastResult.gameObject.GetComponent<ItemGridScroll>();
				if (component == null)
				{
					break;
				}
				_raycastResultsCache.Clear();
				return component.transform.parent.GetComponent<ItemGrid>();
			}
			_raycastResultsCache.Clear();
			return null;
		}

		/// <summary>
		/// Builds a pointer event with no event system at the mouse position and replays enter and
		/// move on the slot now under the cursor.
		/// </summary>
		private void EnterSlotUnderCursor()
		{
			ItemSlot itemSlot = RaycastSlotUnderCursor(skipEmpty: false);
			if (!(itemSlot == null))
			{
				PointerEventData pointerEventData = new PointerEventData(null)
				{
					position = Input.mousePosition
				};
				itemSlot.OnPointerEnter(pointerEventData);
				itemSlot.OnPointerMove(pointerEventData);
			}
		}

		/// <summary>
		/// True only when the topmost hit carries a CargoRemovalSlot, and always false without a
		/// mouse.
		/// </summary>
		private bool RaycastCargoRemovalUnderCursor()
		{
			if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
			{
				return false;
			}
			PointerEventData eventData = new PointerEventData(UI.EventSystem)
			{
				position = Input.mousePosition
			};
			_raycastResultsCache.Clear();
			_raycaster.Raycast(eventData, _raycastResultsCache);
			for (int i = 0; i < _raycastResultsCache.Count; i++)
			{
				RaycastResult raycastResult = _raycastResultsCache[i];
				if (raycastResult.gameObject.GetComponent<CargoRemovalSlot>() == null)
				{
					break;
				}
				_raycastResultsCache.Clear();
				return true;
			}
			_raycastResultsCache.Clear();
			return false;
		}
	}
}
