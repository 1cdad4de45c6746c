/*
 * Tracks toxic puddles as a saved map from cell to age in turns and damages whatever stands on
 * them. Puddles are rebuilt from cell liquids by RefreshPuddle, which also runs whenever the
 * renderer reports a liquid change. Each turn start ages puddles and shrinks expired ones, and
 * each action point damages creatures, floor items and mines on every puddle. PuddlesUpdated is
 * raised for every refreshed cell, toxic or not.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    [RegisterInState]
    public class ToxicController : Turnable, IWrapTypeOnSave
    {
        public System.Action<CellPosition> PuddlesUpdated;
        
        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly CombatLog _combatLog;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly MapEntities _mapEntities;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        /// <summary>
        /// Scratch lists reused by DamageItems and GetMatchingSlots to avoid allocation per call.
        /// </summary>
        private readonly List<BasePickupItem> _itemsCache = new(5);
        private readonly List<string> _matchingSlotsCache = new();

        [Save]
        private Dictionary<CellPosition, int> _toxicPuddles = new();

        /// <summary>
        /// Snapshot of _toxicPuddles taken for each damage pass.
        /// </summary>
        private Dictionary<CellPosition, int> _toxicPuddleCache = new();

        public bool IsEnvironmentStateChanged { get; set; }
        public IReadOnlyDictionary<CellPosition, int> ToxicPuddles => _toxicPuddles;

        public void Initialize()
        {
            _mapRenderer.LiquidUpdated += OnLiquidUpdated;
        }

        /// <summary>
        /// Damage runs over a snapshot, so changes to _toxicPuddles made by anything DamageCell
        /// triggers, such as a LiquidUpdated callback, cannot disturb the enumeration.
        /// </summary>
        public override void ProcessActionPoint()
        {
            RefreshPuddles();

            _toxicPuddleCache.Clear();
            foreach (var key in _toxicPuddles)
            {
                _toxicPuddleCache[key.Key] = key.Value;
            }

            foreach (var pair in _toxicPuddleCache)
            {
                DamageCell(_mapGrid.GetCell(pair.Key));
            }

            IsProcessing = false;
        }

        public void RefreshPuddles()
        {
            for (int i = 0; i < _mapGrid.MaxWidth; i++)
            {
                for (int j = 0; j < _mapGrid.MaxHeight; j++)
                {
                    RefreshPuddle(new CellPosition(i, j));
                }
            }
        }

        /// <summary>
        /// A new puddle starts at age 0 and an existing one keeps its age, while cells without
        /// toxic liquid are dropped; a full refresh therefore raises the event once per cell.
        /// </summary>
        public void RefreshPuddle(CellPosition cellPosition)
        {
            var cell = _mapGrid.GetCell(cellPosition, false);
            if (cell.LiquidType != LiquidType.Toxic || cell.LiquidLevel == 0)
            {
                _toxicPuddles.Remove(cellPosition);
                PuddlesUpdated?.Invoke(cellPosition);
            }
            else
            {
                if (!_toxicPuddles.ContainsKey(cellPosition))
                {
                    _toxicPuddles[cellPosition] = 0;
                }
                PuddlesUpdated?.Invoke(cellPosition);
            }
        }

        /// <summary>
        /// Ages come from a copy because the loop changes _toxicPuddles. Once age reaches
        /// ToxicPuddleLifeTime the stored age stops rising, so the puddle then loses one level
        /// every turn. Example with lifetime 3: stored ages go 0, 1, 2; on the third turn age 3
        /// removes a level and 2 stays stored, so the next turn removes another.
        /// </summary>
        public override void NextTurnStarted()
        {
            base.NextTurnStarted();

            var puddleLifeTime = Data.Global.ToxicPuddleLifeTime;
            var puddlesToProcess = new Dictionary<CellPosition, int>(_toxicPuddles);
            foreach (var pair in puddlesToProcess)
            {
                var pos = pair.Key;
                var age = pair.Value + 1;

                var cell = _mapGrid.GetCell(pos);
                if (age >= puddleLifeTime)
                {
                    // A cell whose liquid is no longer toxic just drops its entry.
                    if (cell.LiquidType != LiquidType.Toxic)
                    {
                        _toxicPuddles.Remove(pos);   
                        continue;
                    }
                    
                    if (cell.LiquidLevel > 0)
                    {
                        cell.LiquidLevel--;
                        _mapRenderer.PutLiquid(pos.X, pos.Y, cell.LiquidLevel, LiquidType.Toxic);
                    }
                    // Reached also by a cell that was already at level 0.
                    if(cell.LiquidLevel == 0) _mapRenderer.RemoveLiquid(cell);
                    continue;
                }
                _toxicPuddles[pos] = age;

            }

            IsEnvironmentStateChanged = true;
        }

        public bool HasToxic(CellPosition position)
        {
            var cell = _mapGrid.GetCell(position);
            if (cell == null) return false;
            return cell.LiquidType == LiquidType.Toxic && cell.LiquidLevel > 0;
        }

        /// <summary>
        /// Base damage comes from ToxicDamagePerPuddleSize at liquid level minus one, so level 1
        /// uses entry 0 and the table needs an entry for each level. Resistance is the creature's
        /// minimal resist for the toxic type, with both hardness modifiers fixed at 1. A log entry
        /// is written only if the creature was alive before the hit, and a wound is tried only if
        /// it survives, on a random ground-affected wound slot.
        /// </summary>
        public void DamageCreature(Creature creature)
        {
            var cell = _mapGrid.GetCell(creature.CreatureData.Position);
            if (cell.LiquidType != LiquidType.Toxic || cell.LiquidLevel == 0)
            {
                return;
            }

            var damageBase = Data.Global.ToxicDamagePerPuddleSize[cell.LiquidLevel - 1];
            var dmgType = Data.Global.ToxicDamageType;
            var resist = DamageSystem.CalculateMinimalResist(creature, Data.DamageTypes.GetRecord(dmgType));

            var hardnessWearingMod = 1.0f;
            var hardnessWeaponMod = 1.0f;
            var damage = DamageSystem.CalculateDamage(damageBase, resist, hardnessWearingMod, hardnessWeaponMod);

            if (damage > 0 && !creature.CreatureData.HasDamageTypeImmune(dmgType))
            {
                if (creature.CreatureData.Health.Alive)
                {
                    CombatLogSystem.AddHazardDmgReceivedEntry(_raidMetadata, _combatLog, creature, damage, dmgType);
                }

                creature.Creature3dView.PlayDamageFade();
                creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.PoisonDotDamage;
                creature.CreatureData.Health.Value -= damage;

                if (!creature.CreatureData.Health.Alive) return;

                var matches = GetMatchingSlots(creature.CreatureData.WoundSlotMap);
                if(matches.Count <= 0) return;

                var index = Random.Range(0, matches.Count);
                var slot = matches[index];
                var hit = new DamageHitInfo
                {
                    finalDmg = damage,
                    dirtyDmg = damageBase,
                    woundChanceMult = Data.Global.ToxicDamageMulti,
                    info = new DmgInfo { damage = dmgType }
                };
                creature.TryAddWound(hit, slot);
            }
        }

        /// <summary>
        /// Items without a BreakableItemComponent are removed at once, breakable ones take
        /// ToxicDamageToItemPerTurn and go when broken, and quest and unbreakable items stay; no
        /// item conversion happens here.
        /// </summary>
        private void DamageItems(CellPosition pos, ItemOnFloor itemOnFloor)
        {
            _itemsCache.Clear();
            var poisonDamage = Data.Global.ToxicDamageToItemPerTurn;
            foreach (var item in itemOnFloor.Storage.Items)
            {
                var bc = item.Comp<BreakableItemComponent>();
                if (MissionSystem.IsQuestItem(_raidMetadata, item.Id)) continue;

                if (bc == null)
                {
                    _itemsCache.Add(item);
                    continue;
                }

                if(bc.Unbreakable) continue;

                bc.Break(poisonDamage);

                if(!bc.IsBroken) continue;
                _itemsCache.Add(item);
            }

            if (_itemsCache.Count > 0)
            {
                foreach (var item in _itemsCache)
                {
                    itemOnFloor.Storage.Remove(item);
                }

                itemOnFloor.Storage.Reshuffle(true);
            }

            _itemsCache.Clear();
        }

        /// <summary>
        /// The creature, floor items and mine in the cell are each hit once per action point.
        /// </summary>
        private void DamageCell(MapCell cell)
        {
            var creature = _creatures.GetCreature(cell.X, cell.Y);
            if (creature != null)
            {
                DamageCreature(creature);
            }

            var itemOnFloor = _itemsOnFloor.Get(cell.X, cell.Y);
            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
            {
                DamageItems(new CellPosition(cell.X, cell.Y), itemOnFloor);
            }

            var mineEntity = _mapEntities.Get<MineEntity>(cell.X, cell.Y);
            mineEntity?.ForceTrigger();
        }

        /// <summary>
        /// Returns the shared _matchingSlotsCache, so the result stays valid only until the next
        /// call.
        /// </summary>
        private List<string> GetMatchingSlots(Dictionary<string, ImplantSocketData> woundSlots)
        {
            _matchingSlotsCache.Clear();

            foreach (var slot in woundSlots)
            {
                var slotRecord = Data.WoundSlots.GetRecord(slot.Key);
                if (slotRecord == null || slotRecord.IsGroundAffected is false)
                    continue;

                _matchingSlotsCache.Add(slot.Key);
            }

            return _matchingSlotsCache;
        }

        private void OnLiquidUpdated(CellPosition cellPosition)
        {
            RefreshPuddle(cellPosition);
        }
    }
}
