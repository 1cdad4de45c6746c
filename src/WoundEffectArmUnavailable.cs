/*
 * Disables a creature's primary weapon slot while present. On add, any item in that slot is
 * swapped away if active, has its reload stopped for players, and is taken out of its storage.
 * Unless it is implicit or not a weapon, it is then dropped on the floor at the creature's
 * position. Player slots are then blocked and the HUD refreshed. On removal the slot is unblocked
 * unless WoundSystem reports the arm is still held.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class WoundEffectArmUnavailable : WoundEffect
    {
        [Inject(true)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(true)]
        private readonly MapGrid _mapGrid;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectArmUnavailable()
        {
        }

        public WoundEffectArmUnavailable(string slotType, string parentWoundId, string effectId, float value)
            : base(slotType, parentWoundId, effectId)
        {
            Endless = true;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (_creature == null)
                return;

            var inventory = _creature.CreatureData.Inventory;
            if (!inventory.PrimarySlot.Empty)
            {
                // Switching away first keeps the creature from wielding an item that is about to
                // leave the slot.
                if (inventory.CurrentSlotType == WeaponSlotType.Primary)
                    inventory.SwapCurrentWeapon(force: true);

                if (_creature is Player player)
                {
                    player.StopReload(inventory.PrimarySlot.First);
                }

                var item = inventory.PrimarySlot.First;
                item.Storage.Remove(item);

                var weaponRecord = item.Record<WeaponRecord>();
                var isImplicit = weaponRecord != null && weaponRecord.IsImplicit;

                // Needs the floor items service; without it the removed item is not placed
                // anywhere.
                if (weaponRecord != null && !isImplicit && _itemsOnFloor != null)
                {
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, _creature.CreatureData.Position);
                }
            }

            if (_creature is Player)
            {
                inventory.PrimarySlot.IsBlocked = true;
                UI.Get<DungeonHudScreen>().RefreshWeapon();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (_creature == null)
                return;

            var inventory = _creature.CreatureData.Inventory;

            // When true the slot stays blocked and the HUD is left as is.
            var isHoldingByImplant = WoundSystem.HoldAmputatedArmStill(_creature.CreatureData.EffectsController);
            if (isHoldingByImplant)
                return;

            inventory.PrimarySlot.IsBlocked = false;

            if (_creature is Player)
            {
                UI.Get<DungeonHudScreen>().RefreshWeapon();
            }
        }
    }
}
