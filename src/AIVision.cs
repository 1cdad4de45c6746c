/*
 * Caches, for one monster, what it can currently see. The first request for any kind of visible
 * thing runs a line-of-sight pass from the monster's position, look direction and look angle, and
 * collects the cells through ProcessCell. Enemies, corpses, obstacles, items, targets and entities
 * are then derived from those cells, each kind computed once and kept behind its own flag.
 * Position and facing are read only when a scan runs, so results describe the moment of the first
 * request until Clear empties every cache. The public getters append copies of the cached entries
 * to the list the caller passes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class AIVision : ILosCalcListener, IReadOnlyAIVision
    {
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MapGrid _mapGrid ;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly MapEntities _mapEntities;

        private readonly AiBehaviour _aiBehaviour;
        private readonly Monster _monster;

        /// <summary>
        /// Per-kind caches; each holds meaningful contents only while its matching _was...Scanned
        /// flag is true.
        /// </summary>
        private readonly List<MapCell> _visibleCells = new List<MapCell>();
        private readonly List<CorpseStorage> _visibleCorpses = new List<CorpseStorage>();
        private readonly List<Creature> _visibleEnemies = new List<Creature>();
        private readonly List<ItemOnFloor> _visibleItems = new List<ItemOnFloor>();
        private readonly List<MapObstacle> _visibleObstacles = new List<MapObstacle>();
        private readonly List<AiTarget> _visibleTargets = new List<AiTarget>();
        private readonly List<BaseEntity> _visibleEntities = new List<BaseEntity>();

        private bool _wasCellsScanned;
        private bool _wasCorpsesScanned;
        private bool _wasEnemiesScanned;
        private bool _wasItemsScanned;
        private bool _wasObstaclesScanned;
        private bool _wasTargetsScanned;
        private bool _wasEntitiesScanned;

        public AIVision(AiBehaviour aiBehaviour)
        {
            _aiBehaviour = aiBehaviour;
            _monster = aiBehaviour.Monster;
        }

        /// <summary>
        /// Resetting the flags, not just the lists, is what forces the next getter to rerun its
        /// scan. Without this call, results keep describing the view from wherever the monster
        /// stood and faced when it was first scanned.
        /// </summary>
        public void Clear()
        {
            _wasCellsScanned = false;
            _wasCorpsesScanned = false;
            _wasEnemiesScanned = false;
            _wasItemsScanned = false;
            _wasObstaclesScanned = false;
            _wasTargetsScanned = false;
            _wasEntitiesScanned = false;

            _visibleCells.Clear();
            _visibleCorpses.Clear();
            _visibleEnemies.Clear();
            _visibleItems.Clear();
            _visibleObstacles.Clear();
            _visibleTargets.Clear();
            _visibleEntities.Clear();
        }

        /// <summary>
        /// Appends to the caller's list without clearing it first, so earlier entries stay and a
        /// reused list accumulates duplicates.
        /// </summary>
        public void GetVisibleCells(List<MapCell> cells)
        {
            if (_wasCellsScanned == false)
            {
                // Emptied before the pass because ProcessCell only ever appends.
                _visibleCells.Clear();
                // The radius handed over is one more than the creature's LOS level; passing this
                // as the listener routes every cell the pass reports into ProcessCell.
                LosCalculator.Calculate(
                    _mapGrid,
                    _monster.CreatureData.Position,
                    CellPosition.DirectionToVec2(_monster.CreatureData.LookDirection),
                    _monster.CreatureData.LookAngle,
                    false,
                    _monster.CreatureData.GetLosLevel() + 1,
                    this);
                _wasCellsScanned = true;
            }

            foreach (var cell in _visibleCells)
            {
                cells.Add(cell);
            }
        }
        
        /// <summary>
        /// Internal variant that returns the cache itself instead of copying it, so the scans below
        /// can iterate without extra lists; since it is the cache, the returned list must not be
        /// modified.
        /// </summary>
        private List<MapCell> GetVisibleCells()
        {
            if (_wasCellsScanned == false)
            {
                _visibleCells.Clear();
                LosCalculator.Calculate(
                    _mapGrid,
                    _monster.CreatureData.Position,
                    CellPosition.DirectionToVec2(_monster.CreatureData.LookDirection),
                    _monster.CreatureData.LookAngle,
                    false,
                    _monster.CreatureData.GetLosLevel() + 1,
                    this);
                _wasCellsScanned = true;
            }

            return _visibleCells;
        }

        /// <summary>
        /// Listener callback from LosCalculator; adds cells unchecked, so a cell reported twice is
        /// stored twice.
        /// </summary>
        public void ProcessCell(MapCell cell)
        {
            _visibleCells.Add(cell);
        }

        /// <summary>
        /// For each visible cell, collects the creature standing there when it is not an ally of
        /// this monster; an invisible player is skipped before the ally test.
        /// </summary>
        public void GetVisibleEnemies(List<Creature> creatures)
        {
            if (_wasEnemiesScanned == false)
            {
                _visibleEnemies.Clear();
                foreach (var cell in GetVisibleCells())
                {
                    var creature = _creatures.GetCreature(cell.Position.X, cell.Position.Y);
                    if (creature is Player player && player.IsInvisible)
                    {
                        continue;
                    }
                    if (creature != null && creature.IsAlly(_monster) == false)
                    {
                        _visibleEnemies.Add(creature);
                    }
                }
                _wasEnemiesScanned = true;
            }

            foreach (var enemy in _visibleEnemies)
            {
                creatures.Add(enemy);
            }
        }

        public void GetVisibleCorpses(List<CorpseStorage> corpses)
        {
            if (_wasCorpsesScanned == false)
            {
                _visibleCorpses.Clear();
                // One pooled list serves every cell: it is cleared before each lookup so it holds
                // only that cell's obstacles, and it is returned to the pool once the loop ends.
                var mapObstaclesPool = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
                foreach (var cell in GetVisibleCells())
                {
                    mapObstaclesPool.Clear();
                    _mapObstacles.TryGetObstaclesAt(cell.Position, mapObstaclesPool);
                    foreach (var obstacle in mapObstaclesPool)
                    {
                        // Only obstacles carrying a corpse storage count; a cell with several such
                        // obstacles contributes each of them.
                        if (obstacle.CorpseStorage != null)
                        {
                            _visibleCorpses.Add(obstacle.CorpseStorage);
                        }
                    }
                }
                CollectionPool<List<MapObstacle>, MapObstacle>.Release(mapObstaclesPool);
                _wasCorpsesScanned = true;
            }

            foreach (var corpse in _visibleCorpses)
            {
                corpses.Add(corpse);
            }
        }

        /// <summary>
        /// Same per-cell lookup as GetVisibleCorpses but keeps every obstacle; the two share no
        /// cache, so the lookup is repeated.
        /// </summary>
        public void GetVisibleObstacles(List<MapObstacle> mapObstacles)
        {
            if (_wasObstaclesScanned == false)
            {
                _visibleObstacles.Clear();
                var mapObstaclesPool = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
                foreach (var cell in GetVisibleCells())
                {
                    mapObstaclesPool.Clear();
                    _mapObstacles.TryGetObstaclesAt(cell.Position, mapObstaclesPool);
                    foreach (var obstacle in mapObstaclesPool)
                    {
                        _visibleObstacles.Add(obstacle);
                    }
                }
                
                CollectionPool<List<MapObstacle>, MapObstacle>.Release(mapObstaclesPool);
                _wasObstaclesScanned = true;
            }

            foreach (var visibleObstacle in _visibleObstacles)
            {
                mapObstacles.Add(visibleObstacle);
            }
        }

        public void GetVisibleItems(List<ItemOnFloor> items)
        {
            if (_wasItemsScanned == false)
            {
                _visibleItems.Clear();
                foreach (var cell in GetVisibleCells())
                {
                    // At most one item per cell is read here; null means the cell has none.
                    var itemOnFloor = _itemsOnFloor.Get(cell.Position);
                    if (itemOnFloor != null)
                    {
                        _visibleItems.Add(itemOnFloor);
                    }
                }
                _wasItemsScanned = true;
            }

            foreach (var itemOnFloor in _visibleItems)
            {
                items.Add(itemOnFloor);
            }
        }

        /// <summary>
        /// Built from the enemy and obstacle scans, so calling it also fills those two caches.
        /// Every visible enemy becomes a creature target, then each visible obstacle whose UniqueId
        /// appears in the behaviour's ObstaclesToKillIds becomes an obstacle target, so creatures
        /// come before obstacles in the result.
        /// </summary>
        public void GetVisibleTargets(List<AiTarget> aiTargets)
        {
            if (_wasTargetsScanned == false)
            {
                _visibleTargets.Clear();
                var creaturesPool = CollectionPool<List<Creature>, Creature>.Get();
                GetVisibleEnemies(creaturesPool);
                foreach (Creature creature in creaturesPool)
                {
                    _visibleTargets.Add(new AiTarget
                    {
                        Value = creature,
                        Type = AiTargetType.Creature
                    });
                }
                CollectionPool<List<Creature>, Creature>.Release(creaturesPool);
                
                var mapObstaclePool = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
                GetVisibleObstacles(mapObstaclePool);
                foreach (var mapObstacle in mapObstaclePool)
                {
                    if (_aiBehaviour.ObstaclesToKillIds.Contains(mapObstacle.UniqueId))
                    {
                        _visibleTargets.Add(new AiTarget
                        {
                            Value = mapObstacle,
                            Type = AiTargetType.Obstacle
                        });
                    }
                }
                CollectionPool<List<MapObstacle>, MapObstacle>.Release(mapObstaclePool);
                _wasTargetsScanned = true;
            }

            foreach (var visibleTarget in _visibleTargets)
            {
                aiTargets.Add(visibleTarget);
            }
        }

        /// <summary>
        /// Linear search of the visible cells, running the line-of-sight pass first if needed;
        /// costs one comparison per visible cell on every call.
        /// </summary>
        public bool IsVisible(CellPosition cellPosition)
        {
            foreach (var cell in GetVisibleCells())
            {
                if (cell.Position.Equals(cellPosition))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the entity registry for everything on each visible cell, writing straight into the
        /// cache list.
        /// </summary>
        public void GetVisibleEntities(List<BaseEntity> entities)
        {
            if (_wasEntitiesScanned == false)
            {
                _visibleEntities.Clear();
                foreach (var cell in GetVisibleCells())
                {
                    _mapEntities.GetAllAt(cell.Position, _visibleEntities);
                }
            }

            foreach (var entity in _visibleEntities)
            {
                entities.Add(entity);
            }
        }

        /// <summary>
        /// Invisible players are reported unseen regardless of position. Creature and obstacle
        /// targets otherwise reduce to a cell check via IsVisible(CellPosition), with the monster's
        /// position passed to GetPosition. Any other target type counts as not visible.
        /// </summary>
        public bool IsVisible(AiTarget aiTarget)
        {
            switch (aiTarget.Type)
            {
                case AiTargetType.Creature:
                    if (aiTarget.Value is Player player && player.IsInvisible)
                    {
                        return false;
                    }
                    return IsVisible(aiTarget.GetPosition(_monster.CreatureData.Position));
                case AiTargetType.Obstacle:
                    return IsVisible(aiTarget.GetPosition(_monster.CreatureData.Position));
                default:
                    return false;
            }
        }
    }
}
