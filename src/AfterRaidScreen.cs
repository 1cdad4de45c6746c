/*
 * Lets the player move a mercenary's after-raid items into the ship cargo. Configure first applies
 * the mercenary's item modifiers to the shared ItemFactory. It then runs the stack-count and
 * durability fixups over the ship cargo, the mercenary's equipment slots and the recycling
 * storage. Next it sets up the inventory view and calls the base Configure. The unload button
 * moves everything except the vest into ship cargo, and the finish button returns to the space
 * HUD.
 */
using System.Collections.Generic;

using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class AfterRaidScreen : ScreenWithShipCargo
    {
        [SerializeField] private CommonButton _finishButton;
        [SerializeField] private CommonButton _unloadToCargoButton;

        [SerializeField] private NoPlayerInventoryView _inventoryView;

        public void Configure(Mercenary mercenary)
        {
            _merc = mercenary;
            // The factory values are set before the fixups below run, so any fixup that consults
            // the factory sees this mercenary's bonus and multipliers.
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(mercenary.CreatureData.ConsumablesStackBonus);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(mercenary.CreatureData.WeaponDurabilityMult);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(mercenary.CreatureData.ArmorDurabilityMult);


            foreach (var storage in _magnumCargo.ShipCargo)
            {
                ItemInteractionSystem.FixStacksCount(storage);
                ItemInteractionSystem.FixItemDurability(storage);
            }

            // Equipment slots get only the durability fixup, not the stack-count one.
            foreach (var slot in _merc.CreatureData.Inventory.Slots)
            {
                ItemInteractionSystem.FixItemDurability(slot);
            }

            ItemInteractionSystem.FixStacksCount(_magnumCargo.RecyclingStorage);
            ItemInteractionSystem.FixItemDurability(_magnumCargo.RecyclingStorage);

            mercenary.CreatureData.Inventory.InitializeItemsOnFloor(this);

            _inventoryView.gameObject.SetActive(true);

            _inventoryView.Initialize(mercenary, Data.MercenaryProfiles.GetRecord(mercenary.ProfileId));
            _inventoryView.RefreshItemsList();
            Configure();
        }

        public override void RefreshView()
        {
            base.RefreshView();
            _inventoryView.RefreshItemsList();
        }

        protected override void Awake()
        {
            base.Awake();
            _finishButton.OnClick += FinishButtonOnClick;
            _unloadToCargoButton.OnClick += UnloadToCargoButtonOnOnClick;
        }

        private void FinishButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<SpaceHudScreen>().HideAll().Show(true);
        }

        private void UnloadToCargoButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // Items are gathered first so that removing them does not change storage.Items while
            // it is being enumerated. The vest storage is skipped, so its contents stay with the
            // mercenary.
            var items = new List<BasePickupItem>();
            foreach (var storage in _merc.CreatureData.Inventory.Storages)
            {
                if (ReferenceEquals(storage, _merc.CreatureData.Inventory.VestStore)) continue;
                items.AddRange(storage.Items);
            }

            foreach (var item in items)
            {
                item.Storage.Remove(item, true);
                // Storage is cleared after removal so AddCargo receives an item no longer attached
                // to a mercenary storage.
                item.Storage = null;
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, null, false, true);
            }

            // Weight and resists are recomputed once, after all the moves, because the mercenary's
            // carried items changed.
            _merc.CreatureData.Inventory.RecalculateCurrentWeight();
            _merc.CreatureData.RefreshResists();
            RefreshView();
        }
    }
}
