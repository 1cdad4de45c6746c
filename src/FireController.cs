/*
 * Runs fire on the map grid as a turn-based system in which each FireInCell in the saved
 * _fireInCells list holds a type, a remaining duration and a player flag. AddFire creates or
 * upgrades a fire, damages the cell and may spread to a neighbour. ProcessActionPoint ages every
 * fire once per action point, turning strong fires weak and removing spent weak ones, then
 * upgrades weak fires on Black liquid and lets fires ignite adjacent Black liquid. AddDamage is
 * the shared effect of a burning cell on floor items, mines and the creature standing there, and
 * CellChanged carries each cell change to listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    [RegisterInState]
    public class FireController : Turnable, IWrapTypeOnSave
    {
        /// <summary>
        /// Receives the cell whose fire was added, upgraded or removed; AddFire raises it at the
        /// end of every accepted call, so a brand-new fire raises it twice.
        /// </summary>
        public System.Action<CellPosition> CellChanged;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly MapEntities _mapEntities;
        [Inject(false)]
        private readonly Visibilities _visibilities;
        public IReadOnlyList<FireInCell> FireInCells => _fireInCells;

        /// <summary>
        /// Scratch list reused by AddDamage, first for items to remove and then as a snapshot of
        /// the storage, so burning a cell allocates no new list.
        /// </summary>
        private readonly List<BasePickupItem> _itemsCache = new(5);

        /// <summary>
        /// AddFire keeps one entry per cell by upgrading an existing entry instead of adding a
        /// second one.
        /// </summary>
        [Save] private List<FireInCell> _fireInCells = new();

        /// <summary>
        /// Must run before fires change for CellChanged to refresh fire visibility through
        /// OnCellChanged.
        /// </summary>
        public void Initialize()
        {
            CellChanged += OnCellChanged;
        }

        private void OnCellChanged(CellPosition cellPosition)
        {
            VisibilitySystem.UpdateFiresVisibility(_visibilities, this, _mapGrid);
        }

        /// <summary>
        /// Blood on the cell is burned away first and caps the result at a weak fire, so a weak
        /// request on blood only clears the liquid. An existing fire always becomes strong and
        /// takes parentFire's duration when given, else StrongFireDuration, plus the player's
        /// FireDurationBonus for player fires. A new fire gets its type's duration plus the same
        /// bonus, and only a new strong fire with propagate set may spread at once.
        /// </summary>
        public void AddFire(CellPosition position, EFireType fireType, FireInCell parentFire = null, bool propagate = true, bool isPlayerFire = false, float visualDelay = 0.0f)
        {
            if (!IsValidCellToStartFire(position))
            {
                return;
            }

            if (IsCommonBloodCell(position))
            {
                var cell = _mapGrid.GetCell(position);
                _mapRenderer.RemoveLiquid(cell);
                //gradually spawn weak fire
                if(fireType == EFireType.WeakFire) return;
                fireType = EFireType.WeakFire;
            }
            
            var currentFire = GetFireCell(position);

            var isPlayerBonus = isPlayerFire ? _creatures.Player.CreatureData.FireDurationBonus : 0;
            if (currentFire != null)
            {
                currentFire.type = EFireType.StrongFire;
                currentFire.duration = (parentFire != null ? parentFire.duration : Data.Global.StrongFireDuration) + isPlayerBonus;
                currentFire.isPlayerFire = isPlayerFire;
                
                AddDamage(position, currentFire.duration, isPlayerFire);
            }
            else
            {
                var fire = new FireInCell
                {
                    type = fireType,
                    duration = (fireType == EFireType.StrongFire 
                                 ? Data.Global.StrongFireDuration 
                                 : Data.Global.WeakFireDuration) + isPlayerBonus,
                    pos = position,
                    isPlayerFire = isPlayerFire
                };
                _fireInCells.Add(fire);
                CellChanged?.Invoke(fire.pos);

                AddDamage(position, fire.duration, fire.isPlayerFire);

                // The spread chance is looked up with the new fire's full duration; see
                // GetSpawnChanceByLifetime for how duration maps to the table.
                if (propagate && fireType == EFireType.StrongFire)
                {
                    var randomChance = Random.Range(0.0f, 1.0f);
                    var fireChance = GetSpawnChanceByLifetime(fire.duration);
                    if (randomChance < fireChance)
                    {
                        PropagateNeighbourCell(position, fire);
                    }
                }
            }

            CellChanged?.Invoke(position);
        }

        /// <summary>
        /// Removes only the first matching entry found from the end and raises CellChanged for it;
        /// a position without fire does nothing.
        /// </summary>
        public void RemoveFire(CellPosition position)
        {
            for (var i = _fireInCells.Count - 1; i >= 0; i--)
            {
                if (!_fireInCells[i].pos.Equals(position)) continue;
                _fireInCells.RemoveAt(i);
                CellChanged?.Invoke(position);
                return;
            }
        }

        public bool HasFire(CellPosition position)
        {
            for (var i = _fireInCells.Count - 1; i >= 0; i--)
            {
                if (_fireInCells[i].pos.Equals(position))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Iterates backwards so RemoveAt(i) does not shift unvisited entries, and fires appended
        /// by spreading during the pass lie past the starting index and are not aged until the next
        /// action point. Example with StrongFireDuration 3: a new strong fire deals damage with 3
        /// when added, then with 2 and 1, and at 0 it turns weak with WeakFireDuration and deals no
        /// damage on that step.
        /// </summary>
        public override void ProcessActionPoint()
        {
            for (var i = _fireInCells.Count - 1; i >= 0; i--)
            {
                var fireInCell = _fireInCells[i];
                fireInCell.duration--;
                if (fireInCell.type == EFireType.StrongFire)
                {
                    if (fireInCell.duration <= 0)
                    {
                        //fire is burned out
                        fireInCell.type = EFireType.WeakFire;
                        fireInCell.duration = Data.Global.WeakFireDuration;
                       
                        // Without removing the Black liquid, MutateWeakFireToStrongOnOil below
                        // would find the cell still Black and reset this fire to strong.
                        if (IsOilCell(fireInCell.pos))
                        {
                            _mapRenderer.RemoveLiquid(_mapGrid.GetCell(fireInCell.pos));
                        }
                    }
                    else
                    {
                        AddDamage(fireInCell.pos, fireInCell.duration, fireInCell.isPlayerFire);
                        
                        var randomChance = Random.Range(0.0f, 1.0f);
                        var fireChance = GetSpawnChanceByLifetime(fireInCell.duration);
                        if (randomChance < fireChance)
                        {
                            PropagateNeighbourCell(fireInCell.pos, fireInCell);
                        }
                    }
                }
                else
                {
                    if (fireInCell.duration <= 0)
                    {
                        //remove fire
                        var pos = _fireInCells[i].pos;
                        _fireInCells.RemoveAt(i);
                        CellChanged?.Invoke(pos);
                    }
                    else
                    {
                        AddDamage(fireInCell.pos, fireInCell.duration, fireInCell.isPlayerFire);
                    }
                }
            }

            // Runs after aging, so weak fires standing on Black liquid are reset to strong with
            // full StrongFireDuration and no player bonus.
            MutateWeakFireToStrongOnOil();

            // Fires ignited here are appended past the starting index, so they cannot ignite
            // further Black liquid in this pass.
            for (var i = _fireInCells.Count - 1; i >= 0; i--)
            {
                var fireInCell = _fireInCells[i];

                PropagateOil(fireInCell.pos);
            }

            // Clears IsProcessing only after all fire work for this action point has run.
            IsProcessing = false;
        }

        /// <summary>
        /// Gathers the up to eight existing neighbours that can take fire and have no Black liquid,
        /// which PropagateOil handles separately, then lights one at random as a weak fire. The
        /// child inherits the player flag, and parentFire's duration matters only when the chosen
        /// cell already burns, because AddFire then upgrades it to strong.
        /// </summary>
        public void PropagateNeighbourCell(CellPosition position, FireInCell parentFire = null)
        {
            var positions = new List<CellPosition>();
            for (var i = position.X - 1; i <= position.X + 1; i++)
            {
                for (var j = position.Y - 1; j <= position.Y + 1; j++)
                {
                    if (position.X == i && position.Y == j) continue;
                    var newPos = new CellPosition(i, j);
                    var cell = _mapGrid.GetCell(newPos);
                    if (cell == null) continue;
                    if (!IsValidCellToStartFire(newPos)) continue;
                    if (IsOilCell(newPos)) continue;
                    positions.Add(newPos);
                }
            }

            if (positions.Count == 0) return;

            // The integer Random.Range excludes its upper bound, so every gathered index 0 to
            // Count-1 can be chosen.
            var index = Random.Range(0, positions.Count);
            AddFire(positions[index], EFireType.WeakFire, parentFire, isPlayerFire: parentFire is { isPlayerFire: true });
        }

        /// <summary>
        /// Gives a burning effect with the fixed duration of the fire type, not a cell's remaining
        /// duration. Creatures immune to fire are skipped before the take-burn trigger and perk
        /// immunity is checked after it, so a perk-immune creature still fires the trigger. Player
        /// fire on another creature also fires the player's put-fire trigger and adds
        /// FireDurationBonus.
        /// </summary>
        public void BurnCreature(Creature creature, EFireType fireType, bool isPlayerFire)
        {
            if (creature.CreatureData.HasDamageTypeImmune("fire") ||
                creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectBurnImmune>())
            return;
            
            creature.ActivateTakeBurnTrigger();
            if(PerkSystem.GetPerkParameterBool(creature.CreatureData, "BBurnImmune"))
                return;
                
            var duration = fireType == EFireType.StrongFire
                ? Data.Global.StrongFireDuration
                : Data.Global.WeakFireDuration;

            if (isPlayerFire && !(creature is Player))
            {
                _creatures.Player.ActivatePutFireTrigger();
                duration += _creatures.Player.CreatureData.FireDurationBonus;
            }

            var effect = new BurningEffect(duration);
            creature.CreatureData.EffectsController.Add(effect);
        }

        /// <summary>
        /// Burns the creature with the fire in its current cell; fireCell.type is read directly, so
        /// the caller must ensure that cell has a fire entry.
        /// </summary>
        public void BurnCreature(Creature creature)
        {
            var cellPosition = creature.CreatureData.Position;
            var fireCell = GetFireCell(cellPosition);

            if (fireCell.type == EFireType.None)
                return;
            
            BurnCreature(creature, fireCell.type, fireCell.isPlayerFire);
        }

        #region private

        /// <summary>
        /// Each neighbour with Black liquid that can take fire gets its own OilSpawnFireChance roll
        /// and, on success, a weak fire, which MutateWeakFireToStrongOnOil makes strong on the next
        /// action point.
        /// </summary>
        private void PropagateOil(CellPosition position)
        {
            for (var i = position.X - 1; i <= position.X + 1; i++)
            {
                for (var j = position.Y - 1; j <= position.Y + 1; j++)
                {
                    if (position.X == i && position.Y == j) continue;

                    var newPos = new CellPosition(i, j);
                    var cell = _mapGrid.GetCell(i, j);
                    var fireCell = GetFireCell(newPos);
                    if (cell == null) continue;
                    if (!IsValidCellToStartFire(newPos)) continue;
                    if (fireCell is { type: EFireType.StrongFire }) continue;
                    if (cell.LiquidLevel == 0) continue;
                    if (cell.LiquidType != LiquidType.Black) continue;

                    var randomChance = Random.Range(0.0f, 1.0f);
                    if (randomChance >= Data.Global.OilSpawnFireChance) continue;

                    AddFire(newPos, EFireType.WeakFire);
                }
            }
        }

        private bool IsOilCell(CellPosition pos)
        {
            var cell = _mapGrid.GetCell(pos);

            if (cell == null) return false;

            return cell.LiquidLevel > 0 && cell.LiquidType == LiquidType.Black;
        }

        /// <summary>
        /// Any liquid except Black and Water counts here, so Toxic and other liquid types are
        /// treated as blood too.
        /// </summary>
        private bool IsCommonBloodCell(CellPosition pos)
        {
            var cell = _mapGrid.GetCell(pos);

            if (cell == null) return false;

            return cell.LiquidLevel > 0 && cell.LiquidType != LiquidType.Black && cell.LiquidType != LiquidType.Water;
        }

        /// <summary>
        /// GetCell is used without a null check, relying on every fire position being a real cell,
        /// which AddFire ensures through IsValidCellToStartFire.
        /// </summary>
        private void MutateWeakFireToStrongOnOil()
        {
            for (var i = _fireInCells.Count - 1; i >= 0; i--)
            {
                var fireInCell = _fireInCells[i];
                var cell = _mapGrid.GetCell(fireInCell.pos);
                if (cell.LiquidLevel == 0) continue;
                if (cell.LiquidType != LiquidType.Black) continue;
                if (fireInCell.type == EFireType.WeakFire)
                {
                    fireInCell.type = EFireType.StrongFire;
                    fireInCell.duration = Data.Global.StrongFireDuration;
                }
            }
        }

        /// <summary>
        /// Items on either list skip the burn step: FireItemConvertsFrom entries are converted
        /// later in AddDamage, while items found only in FireItemConvertsTo survive unchanged.
        /// </summary>
        private bool IsConvertibleItem(string itemId)
        {
            return Data.Global.FireItemConvertsFrom.Contains(itemId) || Data.Global.FireItemConvertsTo.Contains(itemId);
        }

        /// <summary>
        /// duration becomes the creature's burning effect length, so callers pass the fire's
        /// current remaining duration; a strong fire with 2 steps left gives BurningEffect(2), plus
        /// FireDurationBonus when player fire hits a non-player.
        /// </summary>
        private void AddDamage(CellPosition position, int duration, bool isPlayerFire)
        {
            ItemOnFloor itemOnFloor = _itemsOnFloor.Get(position);
            if (itemOnFloor != null)
            {
                if (!itemOnFloor.Storage.Empty)
                {
                    // Items without a BreakableItemComponent burn at once; breakable ones lose
                    // FireDamageToItemPerTurn and go only once broken, while unbreakable, quest
                    // and convertible items stay.
                    _itemsCache.Clear();
                    var fireDamage = Data.Global.FireDamageToItemPerTurn;
                    foreach (var item in itemOnFloor.Storage.Items)
                    {
                        
                        var bc = item.Comp<BreakableItemComponent>();
                        if (MissionSystem.IsQuestItem(_raidMetadata, item.Id)) continue;
                        if (IsConvertibleItem(item.Id)) continue; //skip convertible items
                        
                        if (bc == null)
                        {
                            _itemsCache.Add(item);
                            continue;
                        }

                        if (bc.Unbreakable) continue;
                        bc.Break(fireDamage);
                        
                        if (!bc.IsBroken) continue;
                        _itemsCache.Add(item);
                    }

                    // Removal waits until after the loop because Storage.Items is enumerated
                    // above.
                    if (_itemsCache.Count > 0)
                    {
                        foreach (var item in _itemsCache)
                        {
                            itemOnFloor.Storage.Remove(item);
                        }

                        itemOnFloor.Storage.Reshuffle(true, false);
                    }

                    _itemsCache.Clear();

                    // A snapshot is needed because the conversion loop removes and adds storage
                    // items.
                    _itemsCache.AddRange(itemOnFloor.Storage.Items);

                    var convertedItemsCount = 0;
                    foreach (var item in _itemsCache)
                    {
                        
                        // FireItemConvertsFrom and FireItemConvertsTo are parallel lists in which
                        // index i maps a source id to its result, so To needs at least as many
                        // entries as From; the new item keeps the source stack size.
                        for (var i = 0; i < Data.Global.FireItemConvertsFrom.Count; i++)
                        {
                            if (!Data.Global.FireItemConvertsFrom[i].Equals(item.Id)) continue;
                            convertedItemsCount++;
                            itemOnFloor.Storage.Remove(item);
                            var itemForInventory = ItemFactory.Instance.CreateForInventory(Data.Global.FireItemConvertsTo[i]);
                            itemForInventory.StackCount = item.StackCount;
                            itemOnFloor.Storage.AddItemAndReshuffleOptional(itemForInventory);
                            break;
                        }
                    }
                    _itemsCache.Clear();
                }
            }

            // A mine in a burning cell is force-triggered each time the cell takes damage.
            var mineEntity = _mapEntities.Get<MineEntity>(position.X, position.Y);
            if (mineEntity != null)
            {
                mineEntity.ForceTrigger();
            }

            var creature = _creatures.GetCreature(position.X, position.Y);
            if (creature == null) return;
            if (creature.CreatureData.HasDamageTypeImmune("fire") ||
                creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectBurnImmune>()) return;

            
            creature.ActivateTakeBurnTrigger();
            if(PerkSystem.GetPerkParameterBool(creature.CreatureData, "BBurnImmune"))
                return;

            // Unlike BurnCreature, the effect length here is the fire's remaining duration and not
            // the fixed per-type length.
            if (isPlayerFire && creature is not Player)
            {
                _creatures.Player.ActivatePutFireTrigger();
                duration += _creatures.Player.CreatureData.FireDurationBonus;
            }

            var effect = new BurningEffect(duration);
            creature.CreatureData.EffectsController.Add(effect);
        }

        /// <summary>
        /// A cell can take fire when it exists, holds no strong fire, is passable with Grass, Wall
        /// and LowWall left out of the obstacle mask, is Floor or LowGround, has no Water and is
        /// not a door. A weak fire does not block, which lets AddFire upgrade it.
        /// </summary>
        public bool IsValidCellToStartFire(CellPosition position)
        {
            var mapCell = _mapGrid.GetCell(position);
            if (mapCell == null)
            {
                return false;
            }

            //if the fire of type strong then no propogate
            foreach(var fire in _fireInCells)
            {
                if (!fire.pos.Equals(position)) continue;
                if (fire.type == EFireType.StrongFire) return false;
            
            }
            
            var saveObstacles = MapCell.AllObstacles;
            saveObstacles = saveObstacles & ~ObstacleType.Grass;
            saveObstacles = saveObstacles & ~ObstacleType.Wall;
            saveObstacles = saveObstacles & ~ObstacleType.LowWall;
            if (mapCell.IsPassable(saveObstacles) && 
                (mapCell.Type == MapCellType.Floor || mapCell.Type == MapCellType.LowGround) &&
                mapCell.LiquidType != LiquidType.Water &&
                !mapCell.IsDoor)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear scan that returns the first entry at the position, or null when the cell does not
        /// burn.
        /// </summary>
        public FireInCell GetFireCell(CellPosition position)
        {
            foreach (var fireInCell in _fireInCells)
            {
                if (fireInCell.pos.Equals(position))
                {
                    return fireInCell;
                }
            }

            return null;
        }

        #region Linear funcs for change spawn chance during fire lifetime

        /// <summary>
        /// Reads the table from its end at index Length-1 minus the clamped duration-1. With 4
        /// entries, duration 1 reads index 3, duration 3 reads index 1, and duration 10 clamps to
        /// index 0. The throw can only happen with an empty table, where the clamp yields -1 or
        /// leaves 0 at or past Length.
        /// </summary>
        private float GetSpawnChanceByLifetime(int duration)
        {
            var spawnChanceByLifeTime = Data.Global.SpawnWeakFireDuringLifetime;
            duration--;
            duration = Mathf.Clamp(duration, 0, spawnChanceByLifeTime.Length - 1);
            if (duration < 0 || duration >= spawnChanceByLifeTime.Length)
            {
                throw new System.NotImplementedException("Wrong fire settings, cannot spawn fire during lifetime");
            }

            return spawnChanceByLifeTime[spawnChanceByLifeTime.Length - 1 - duration];
        }

        #endregion

        #endregion
    }
}
