/*
 * Draws the targeting overlays on the dungeon map: one reusable cell marker, pooled dot markers
 * for paths and shot lines, and pooled wall markers for wall cells hit by a shot and for explosion
 * areas. It also places hit-chance hints over creatures and obstacles on a shot line, and
 * highlights those obstacles. Every drawn object is recorded in a list so it can be returned to
 * its pool later. FreeBorders returns the dots and resets their colour. FreeHitHints returns the
 * hints and wall markers and clears obstacle highlights. Callers are expected to free the previous
 * frame's overlays before drawing new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class SelectTargetView : MonoBehaviour
    {
        /// <summary>
        /// When set, the grenade and ricochet previews draw the raw shoot path as magenta markers
        /// instead of their normal coloured dots.
        /// </summary>
        public static bool IsDebugShow;
        
        /// <summary>
        /// Dot markers taken from _bordersPool; FreeBorders returns them all.
        /// </summary>
        private readonly List<GameObject> _borders = new List<GameObject>();
        /// <summary>
        /// Markers taken from _wallsPool, both for wall cells on a shot line and for explosion-area
        /// cells; FreeHitHints returns them.
        /// </summary>
        private readonly List<GameObject> _walls = new List<GameObject>();
        /// <summary>
        /// Obstacles currently highlighted along a shot line; the list keeps a multi-cell obstacle
        /// from being processed twice in one pass.
        /// </summary>
        private readonly List<MapObstacle> _trajectoryObstacles = new List<MapObstacle>(5);
        private readonly List<TrajectoryHitHint> _hitHints = new List<TrajectoryHitHint>();

        [Header("Sprite Settings")]
        public SpriteRenderer _cellUnderBorder;
        public Sprite _whiteBorderSp;
        public Sprite _whiteBorderSelectedSp;
        public Sprite _redBorderSp;
        public Sprite _whiteDotSp;
        public Sprite _shootGreenDotSp;
        public Sprite _shootRedDotSp;
        [SerializeField]
        private Sprite _placeableSelectedSprite;
        
        [Header("Pools")]
        public Pool _bordersPool;
        public Pool _wallsPool;

        [Header("Grenade Settings")]
        [SerializeField]
        private AnimationCurve _grenadeCurve;
        [SerializeField]
        private int _grenadeCurveSegments;
        [SerializeField]
        private float _grenadeMaxCurveElevation;
        [SerializeField]
        private float _grenadeDistanceBetweenDots;
        [SerializeField]
        private int _grenadeMaxRicochets;

        [Header("Discthrower Settings")]
        [SerializeField]
        private AnimationCurve _discCurve;
        [SerializeField]
        private int _discCurveSegments;
        [SerializeField]
        private float _discMaxCurveElevation;
        [SerializeField]
        private float _discDistanceBetweenDots;
        /// <summary>
        /// RefreshShootBorders overwrites this and _discMaxRicochets from ammo traits, so the
        /// values set in the Inspector only hold until ammo with those traits is previewed.
        /// </summary>
        [SerializeField]
        private int _discMaxDistance;
        [SerializeField]
        private int _discMaxRicochets;

        [Inject]
        private readonly MapGrid _mapGrid;
        [Inject]
        private readonly MapRenderer _mapRenderer;
        [Inject]
        private readonly MapObstacles _mapObstacles;
        [Inject]
        private readonly Creatures _creatures;
        [Inject]
        private readonly Statistics _statistics;
        [Inject]
        private readonly Difficulty _difficulty;

        /// <summary>
        /// Shows the shared marker at a cell, choosing the sprite from the colour; a value not
        /// listed in the switch leaves the previous sprite in place.
        /// </summary>
        public void DrawSingleCell(int x, int y, BorderColor borderColor)
        {
            _cellUnderBorder.enabled = true;
            _cellUnderBorder.transform.position = RefreshPosition(x, y);

            switch (borderColor)
            {
                case BorderColor.White:
                    _cellUnderBorder.sprite = _whiteBorderSp;
                    break;
                case BorderColor.Red:
                    _cellUnderBorder.sprite = _redBorderSp;
                    break;
                case BorderColor.Selected:
                    _cellUnderBorder.sprite = _whiteBorderSelectedSp;
                    break;
                case BorderColor.PlaceableSelected:
                    _cellUnderBorder.sprite = _placeableSelectedSprite;
                    break;
            }
        }

        public void HideSingleCell()
        {
            _cellUnderBorder.enabled = false;
        }

        /// <summary>
        /// Picks the sprite DrawSingleCell uses; each value maps to one of the sprite fields above.
        /// </summary>
        public enum BorderColor
        {
            White = 0,
            Red,
            Selected,
            PlaceableSelected
        }

        /// <summary>
        /// Places a dot on each path cell except the player's own cell; with ignoreLast the final
        /// cell is skipped, e.g. a three-cell path draws at most the first two.
        /// </summary>
        public void DrawBordersPath(List<MapCell> path, bool ignoreLast = false)
        {
            int counter = 0;
            // A null path draws nothing.
            if (path == null)
                return;
            foreach (var way in path)
            {
                counter++;
                if (ignoreLast && counter == path.Count)
                    return;
                if (way.X == _creatures.Player.CreatureData.Position.X && way.Y == _creatures.Player.CreatureData.Position.Y)
                    continue;
                var border = _bordersPool.Take();
                // An exhausted pool ends drawing silently, leaving the dots already placed.
                if(border == null)
                    return;
                border.GetComponent<SpriteRenderer>().sprite = _whiteDotSp;
                _borders.Add(border.gameObject);

                border.transform.position = RefreshPosition(way.X, way.Y);
            }
        }

        /// <summary>
        /// Undoes everything the shot-line preview and ShowExplosionArea produced: hint objects,
        /// obstacle highlights and wall markers.
        /// </summary>
        public void FreeHitHints()
        {
            var hudScreen = UI.Get<DungeonHudScreen>();
            // The HUD or its pool may be missing; the hints are then not returned, but the list is
            // still cleared.
            var hintPool = hudScreen?.HighlightHintsPool;
            foreach (var hitHint in _hitHints)
            {
                hintPool?.Put(hitHint.gameObject, false);
            }
            _hitHints.Clear();
            foreach (var obstacle in _trajectoryObstacles)
            {
                obstacle.Highlight(false);
            }
            _trajectoryObstacles.Clear();
            
            foreach (var wall in _walls)
            {
                _wallsPool.Put(wall, false);
            }
            _walls.Clear();
        }

        /// <summary>
        /// Shows one hint for a melee target: the player's accuracy with the current weapon, minus
        /// the target's dodge, clamped between the global minimum and cap. For example, 0.8
        /// accuracy and 0.15 dodge give 0.65 before clamping.
        /// </summary>
        public void HighlightMeleeHitChance(Creature creature)
        {
            FreeHitHints();
            var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
            if (weapon == null)
                return;
            var weaponComponent = weapon.Comp<WeaponComponent>();
            var hitChance = _creatures.Player.CreatureData.GetAccuracy(weapon, false);
            // The laser-sight trait replaces the computed accuracy with the cap before dodge is
            // subtracted.
            if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BLaserSight", out _))
            {
                hitChance = Data.Global.CapAccuracy;
            }

            hitChance -= DamageSystem.GetProgressionDodge(creature, _statistics, _difficulty);
            var finalHitChance = Mathf.Clamp(hitChance, Data.Global.MinHitChance, Data.Global.CapAccuracy);

            // Only creatures the player can see get a hint.
            if (creature.IsSeenByPlayer)
            {
                AddHitHint(creature, finalHitChance, true);
            }
        }

        /// <summary>
        /// Walks the straight line from the player to the target cell and estimates the chance of
        /// hitting each creature and obstacle along it. A running factor (healther) carries how
        /// much of the shot still gets through to later cells. Visible blockers get hit-chance
        /// hints, walls get markers and obstacles are highlighted. An empty weapon slot, or a
        /// target on the player's own cell, draws nothing after clearing.
        /// </summary>
        public void HighlightObstaclesOnShootTrajectory(int targetX, int targetY)
        {
            FreeHitHints();
            FreeBorders();
            var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
            if (weapon == null)
                return;
            var weaponRecord = weapon.Record<WeaponRecord>();
            var weaponComponent = weapon.Comp<WeaponComponent>();
            var playerCreature = _creatures.Player;
            if (playerCreature.CreatureData.Position.X == targetX && playerCreature.CreatureData.Position.Y == targetY)
                return;
            
            var targetPosition = new CellPosition(targetX, targetY);
            // The range passed to the path calculation is the player-to-target distance plus one,
            // not the weapon's range; a target 4 cells away gives 5.
            var weaponRange = CellPosition.Distance(playerCreature.CreatureData.Position, targetPosition) + 1;
            var wayOfPath = new BallisticPath();
            // Becomes true once a cover obstacle has been passed, so creatures beyond it get
            // accuracy computed with cover.
            var shouldUseCover = false;
            // Fraction of the shot still travelling; it starts at 1 and is reduced by each
            // creature or obstacle it passes.
            var healther = 1f;
            TrajectoryCalculator.CalculateDirectWay(_mapGrid, wayOfPath, playerCreature.CreatureData.Position,
                new CellPosition(targetX, targetY), 0, weaponRange, true);

            var end = false;
            for (var i = 0; i < wayOfPath.Path.Count; i++)
            {
                var cell = wayOfPath.Path[i];
                var mapCell = _mapGrid.GetCell(cell);
                // Stops at the first cell off the grid, or on the cell after the target: end is
                // set on the target cell, which is still processed, and is checked on the next
                // pass.
                if(mapCell == null || end)
                    break;
                if (cell.Equals(targetPosition))
                    end = true;
                // A flamethrower keeps the full factor of 1 on every cell and stops once a cell
                // lies beyond its range plus the player's firearm range bonus.
                if (weaponComponent.WeaponRecord.WeaponClass == WeaponClass.Flamethrower)
                {
                    var range = weaponComponent.Range + playerCreature.CreatureData.GetFirearmRangeBonus(weaponRecord);
                    healther = 1;
                    if (CellPosition.Distance(playerCreature.CreatureData.Position, cell) > range)
                        break;
                }
                var monster = _creatures.GetCreature(cell);
                if (monster != null)
                {
                    // Monsters that count as ally cover are passed over: they get no hint and
                    // leave the factor unchanged.
                    if (FirearmSystem.CanMonsterBeAllyCover(_creatures.Player, monster))
                    {
                        continue;
                    }
                    var hitChance = _creatures.Player.CreatureData.GetAccuracy(weapon, shouldUseCover);
                    if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BLaserSight", out _))
                    {
                        hitChance = Data.Global.CapAccuracy;
                    }

                    hitChance -= DamageSystem.GetProgressionDodge(monster, _statistics, _difficulty);
                    // The clamped chance is scaled by what is left of the shot; e.g. 0.6 with a
                    // factor of 0.5 shows 0.3.
                    var trueHitChance = Mathf.Clamp(hitChance, Data.Global.MinHitChance, Data.Global.CapAccuracy) * healther;
                    // The factor becomes the missed share plus the hit share that pierces through.
                    // With factor 1, hit 0.6 and pierce 0.5: 0.5·0.6 + 1 − 0.6 = 0.7.
                    healther = _creatures.Player.CreatureData.GetPierceBonus() * trueHitChance + healther - trueHitChance;
                    if (monster.IsSeenByPlayer)
                    {
                        AddHitHint(monster, trueHitChance, cell.Equals(targetPosition));
                    }
                }
                else
                {
                    if (mapCell.IsWallSurfaceType)
                    {
                        var wall = _wallsPool.Take();
                        if (wall != null)
                        {
                            _walls.Add(wall.gameObject);
                            
                            wall.transform.position = RefreshPosition(cell.X, cell.Y);
                        }
                    }
                    
                    // The player's own cell is never checked for an obstacle.
                    if (cell.X != playerCreature.CreatureData.Position.X ||
                        cell.Y != playerCreature.CreatureData.Position.Y)
                    {
                        var obstacle = _mapObstacles.Get(cell.X, cell.Y);
                        if (obstacle != null && !_trajectoryObstacles.Contains(obstacle))
                        {
                            // Cover obstacles are not highlighted and do not change the factor;
                            // they only switch later accuracy checks to the cover variant.
                            if (FirearmSystem.IsTreatedAsCover(obstacle, playerCreature.CreatureData.Position, new CellPosition(targetX, targetY)))
                            {
                                shouldUseCover = true;
                            }
                            else if ((obstacle.ObstacleHealth != null && obstacle.ObstacleHealth.HitChanceOnShoot != 0)
                                || (obstacle.Door != null))
                            {
                                // An opened door is skipped entirely: no hint, no highlight, and
                                // it is not recorded.
                                if (obstacle.Door != null && obstacle.Door.State == Door.DoorState.Opened)
                                {
                                }
                                else
                                {
                                    float hitChance = 1;
                                    var blockChance = 0f;
                                    if (obstacle.ObstacleHealth != null)
                                    {
                                        var pierceChance = _creatures.Player.CreatureData.GetPierceBonus();
                                        // The obstacle's percentage hit chance is scaled by the
                                        // remaining factor; e.g. 50 with a factor of 1 gives 0.5.
                                        hitChance =
                                            Mathf.Max(obstacle.ObstacleHealth.HitChanceOnShoot / 100f * healther, 0);
                                        // Pierce minus block chance, clamped to 0..1; pierce 0.5
                                        // and block 30 give 0.2, so the factor becomes 0.2·0.5 + 1
                                        // − 0.5 = 0.6.
                                        blockChance = Mathf.Clamp01(pierceChance - (obstacle.ObstacleHealth.BlockChance / 100f));
                                        // A block chance of 0 sets the multiplier to 1, which
                                        // makes the update below leave the factor unchanged.
                                        if (obstacle.ObstacleHealth.BlockChance == 0)
                                        {
                                            blockChance = 1;
                                        }
                                        healther = blockChance * hitChance + healther - hitChance;
                                    }
                                    else if(obstacle.Door != null)
                                    {
                                        hitChance = 1;
                                        // A closed door counts as certainly hit and either lets
                                        // the whole shot through or stops all of it.
                                        healther = obstacle.Door.CanBePierced ? 1 : 0;
                                    }

                                    // The hint is shown only on seen cells, but the highlight is
                                    // applied either way.
                                    if(mapCell.isSeen)
                                        AddHitHint(obstacle, hitChance, obstacle.IsOccupyCell(targetPosition), targetPosition);

                                    obstacle.Highlight(true);
                                    // The outline border is switched on only for the obstacle that
                                    // covers the target cell.
                                    obstacle.SetOutlineBorder(obstacle.IsOccupyCell(new CellPosition(targetX, targetY)));
                                    _trajectoryObstacles.Add(obstacle);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a curved dotted arc for each leg of a precomputed path, with legs split at its
        /// ricochet indexes. E.g. six cells with ricochet index 2 draw arcs 0→2 and 2→5. An empty
        /// path draws nothing after clearing the old dots.
        /// </summary>
        public void ShowGrenadeTrajectory(BallisticPath path)
        {
            FreeBorders();
            if(path.Path.Count == 0)
                return;
            if (IsDebugShow)
            {
                DebugDrawBallisticPath(path);
                return;
            }

            // Used by the dotted-line drawing to get each new dot; every dot taken is recorded for
            // FreeBorders.
            GameObject GetBorder()
            {
                var _border = _bordersPool.Take();
                _borders.Add(_border);
                return _border;
            }

            var isPrev = 0;
            foreach (var index in path.RicochetIndexes)
            {
                var start = RefreshPosition(path.Path[isPrev]);
                var end = RefreshPosition(path.Path[index]);

                DrawHelper.DrawDottedCurvedLine(
                    start,
                    end,
                    GetBorder, _grenadeDistanceBetweenDots,
                    _grenadeCurve, _grenadeCurveSegments, _grenadeMaxCurveElevation, SetupRicoshetDots);
                isPrev = index;
            }

            // Draws the last leg only if the final ricochet did not already end on the path's last
            // cell.
            if (isPrev != path.Path.Count - 1)
            {
                var start = RefreshPosition(path.Path[isPrev]);
                var endPosition = RefreshPosition(path.Path.Last());
                DrawHelper.DrawDottedCurvedLine(
                    start,
                    endPosition,
                    GetBorder, _grenadeDistanceBetweenDots,
                    _grenadeCurve, _grenadeCurveSegments, _grenadeMaxCurveElevation,
                    FinalCircleColorer(endPosition));
            }

            void SetupRicoshetDots(GameObject obj, Vector3 pos)
            {
                if (obj.TryGetComponent<SpriteRenderer>(out var spriteRenderer))
                {
                    spriteRenderer.sprite = _shootGreenDotSp;
                }
            }

            // On the last leg, the dot lying exactly at the end position gets the white border
            // sprite to mark the landing cell, and the rest stay green.
            Action<GameObject, Vector3> FinalCircleColorer(Vector3 endPosition) => (obj, pos) =>
            {
                if (!obj.TryGetComponent<SpriteRenderer>(out var sr))
                    return;
                if(sr.transform.position == endPosition)
                    sr.sprite = _whiteBorderSp;
                else
                    sr.sprite = _shootGreenDotSp;
            };
        }
        
        /// <summary>
        /// Fills the cells within the radius around the centre with wall-pool markers. They are
        /// recorded in _walls, so FreeHitHints, not FreeBorders, removes them.
        /// </summary>
        public void ShowExplosionArea(CellPosition center, int radius) =>
            DrawHelper.FillCircle(center, radius, _mapGrid, _mapRenderer,
                () =>
                {
                    var go = _wallsPool.Take();
                    if (go != null)
                    {
                        _walls.Add(go.gameObject);
                    }

                    return go;
                });

        /// <summary>
        /// Previews a ranged or thrown attack toward a cell, choosing the drawing by weapon and
        /// ammo. A grenade launcher gets a ricochet arc plus a blast area. Ricochet ammo gets the
        /// disc arc. Debug mode shows the raw shoot path, and anything else gets a straight dotted
        /// line. Melee weapons that cannot be thrown draw nothing.
        /// </summary>
        public void RefreshShootBorders(int targetX, int targetY)
        {
            var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
            if (weapon == null)
                return;
            var weaponRecord = weapon.Record<WeaponRecord>();
            var weaponComponent = weapon.Comp<WeaponComponent>();
            var ammo = weaponComponent.OverridenAmmo;
            if (weaponRecord.IsMelee && !ItemInteractionSystem.CanThrowWeapon(weapon, _creatures.Player.CreatureData.Inventory))
            {
                return;
            }

            // Ammo carrying a ricochet trait overrides the disc settings; if the distance trait is
            // missing, the value written back is whatever the lookup outputs.
            if(ItemTraitSystem.TryGetValue<int>(weaponComponent.OverridenAmmo.Traits, "IRicochet", out var ricoshet))
            {
                ItemTraitSystem.TryGetValue<int>(weaponComponent.OverridenAmmo.Traits, "IMaxDistance", out var maxDistance);
                _discMaxDistance = maxDistance;
                _discMaxRicochets = ricoshet;
            }
            
            var startCell = _creatures.Player.CreatureData.Position;
            var endCell = new CellPosition(targetX, targetY);
            var distanceBetweenCells = CellPosition.Distance(startCell, endCell);
            // Thrown melee weapons use throw range plus the melee throw bonus; other weapons use
            // their range plus the firearm range bonus.
            var weaponRange = weaponRecord.IsMelee
                ? weaponRecord.ThrowRange +
                  _creatures.Player.CreatureData.GetMeleeThrowRangeBonus()
                : weaponComponent.Range + _creatures.Player.Mercenary.CreatureData.GetFirearmRangeBonus(weaponRecord);
            // Share of the line within range; a range of 5 toward a target 10 cells away gives
            // 0.5, so dots past the halfway point turn red.
            var chargeRescaler = weaponRange >= distanceBetweenCells
                ? 1.0f
                : (float)weaponRange / (float)distanceBetweenCells;

            var startWorldPosition = RefreshPosition(startCell.X, startCell.Y);
            var endWorldPosition = RefreshPosition(endCell.X, endCell.Y);
            if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher)
            {
                // The grenade arc stops at the target cell if it reaches it without ricocheting,
                // and its last cell becomes the centre of the blast preview.
                var path = DrawRicochetTrajectory(startCell, endCell, _grenadeCurve, _grenadeCurveSegments, _grenadeMaxCurveElevation,
                    _grenadeDistanceBetweenDots, weaponRange,
                    maxDistance: weaponRange, maxRicochets: _grenadeMaxRicochets, stopAtTargetWithoutRicochet: true);
                if (path.Path.Count > 0)
                {
                    DrawGrenadeLauncherArea(path.Path.Last());
                }
            } else if (ammo.BallisticType == AmmoBallisticType.Richoshet)
            {
                var path = DrawRicochetTrajectory(startCell, endCell, _discCurve, _discCurveSegments, _discMaxCurveElevation,
                    _discDistanceBetweenDots, weaponRange, showLastBorder: false,
                    maxDistance: _discMaxDistance, maxRicochets: _discMaxRicochets);
                
            } else if (IsDebugShow)
            {
                var path = FirearmSystem.GetShootPath(_mapRenderer, _mapGrid, _creatures.Player, new BallisticPath(),
                    weapon, endCell, out _, true);
                DebugDrawBallisticPath(path);
            }
            else
            {
                // About 2.2 segments per cell; a distance of 5 gives 11 segments, so dots are
                // spaced 1/11 of the line apart.
                var segmentCount = distanceBetweenCells * 2.2f;
                var effectiveDistanceWorld = Vector3.Distance(startWorldPosition, endWorldPosition) * chargeRescaler;

                DrawLinearEffectiveRangeLine(startWorldPosition, endWorldPosition,
                    effectiveDistanceWorld,
                    segmentCount: segmentCount);
            }
        }

        /// <summary>
        /// Draws an effective line from start to end. Shows distance.
        /// </summary>
        /// <param name="startPos">Start position of line.</param>
        /// <param name="endPos">End position of line.</param>
        /// <param name="effectiveDistanceWorld">Max distance. World size.</param>
        /// <param name="segmentCount">How many segments to draw.</param>
        private void DrawLinearEffectiveRangeLine(Vector3 startPos, Vector3 endPos, float effectiveDistanceWorld, float segmentCount = 1f)
        {
            // The loop starts one step in and ends one step before the end, so no dot sits on the
            // start or end cell. At zero segments the step is infinite and no dot is drawn.
            var epsilon = 1f / segmentCount;
            for (float segment = epsilon; segment <= 1 - epsilon; segment += epsilon)
            {
                var border = _bordersPool.Take();
                if (border == null)
                    break;
                var currentPos = Vector3.Lerp(startPos, endPos, segment);
                border.transform.position = currentPos;

                // Dots within the effective world distance from the start are green and the rest
                // are red.
                if (Vector3.Distance(startPos, currentPos) <= effectiveDistanceWorld)
                {
                    border.GetComponent<SpriteRenderer>().sprite = _shootGreenDotSp;
                }
                else
                {
                    border.GetComponent<SpriteRenderer>().sprite = _shootRedDotSp;
                }
                _borders.Add(border.gameObject);
            }
        }

        /// <summary>
        /// Shows the blast area around the landing cell. The radius comes from the first loaded
        /// grenade's explosion record, taken from the first sub-record of its composite item; with
        /// nothing loaded it falls back to 2.
        /// </summary>
        private void DrawGrenadeLauncherArea(CellPosition center)
        {
            var grenadeRecord = _creatures.Player.CreatureData.Inventory.CurrentWeapon.Comp<LauncherComponent>().LoadedGrenadesIds.FirstOrDefault();
            int explosionRadius = 2;
            if (grenadeRecord != null)
            {
                var grenadeBox = (CompositeItemRecord)Data.Items.GetRecord(grenadeRecord);
                var grenade = (GrenadeRecord)grenadeBox.Records[0];
                explosionRadius = Data.Explosions.GetRecord(grenade.Explosion).Parameters.Radius;
            }

            ShowExplosionArea(center, explosionRadius);
        }

        /// <summary>
        /// Adds a creature hint showing the chance as a floored percentage, e.g. 0.678 shows 67;
        /// dead creatures and a disabled hit-chance setting add nothing.
        /// </summary>
        private void AddHitHint(Creature creature, float hitChance, bool isTarget)
        {
            var settings = SingletonMonoBehaviour<GameSettings>.Instance;
            if (!settings.ShowHitChances || creature.CreatureData.Health.Dead)
                return;
            var hint = UI.Get<DungeonHudScreen>().HighlightHintsPool.Take().GetComponent<TrajectoryHitHint>();
            hint.Initialize(_mapRenderer, creature.CreatureData.Position, Mathf.FloorToInt(hitChance * 100), isTarget);
            _hitHints.Add(hint);
        }

        private void AddHitHint(MapObstacle obstacle, float hitChance, bool isTarget, CellPosition pos)
        {
            var settings = SingletonMonoBehaviour<GameSettings>.Instance;
            if (!settings.ShowHitChances)
                return;
            var hint = UI.Get<DungeonHudScreen>().HighlightHintsPool.Take().GetComponent<TrajectoryHitHint>();
            // Multi-cell obstacles show the hint on their occupied cell nearest the given
            // position; without occupied cells the given position is used.
            var obstaclePosition = (obstacle.OccupiedCells == null || obstacle.OccupiedCells.Count == 0 ) ? pos : obstacle.NearestOccupiedCell(pos);
            // Doors always place the hint on their own position.
            if (obstacle.Door != null)
            {
                obstaclePosition = obstacle.Position;
            }
            hint.Initialize(_mapRenderer, obstaclePosition, Mathf.FloorToInt(hitChance * 100), isTarget);
            _hitHints.Add(hint);
        }

        /// <summary>
        /// Computes a ricocheting path, optionally cut at the target, trims walls and draws it as
        /// dotted arcs. Dots go green while the distance travelled along the arcs stays within the
        /// weapon range in world units. It returns the trimmed path so callers can use its end
        /// cell. A negative maxDistance or maxRicochets is passed through unchanged as the default.
        /// </summary>
        private BallisticPath DrawRicochetTrajectory(CellPosition start, 
            CellPosition end, 
            AnimationCurve curve, 
            int curveSegments,
            float maxElevation, 
            float distanceBetweenDots, 
            int weaponRange, 
            bool showLastBorder = true,
            int maxDistance = -1,
            int maxRicochets = -1,
            bool stopAtTargetWithoutRicochet = false)
        {
            var path = TrajectoryCalculator.CalculateWayWithRicochets(_mapGrid, _mapRenderer, new BallisticPath(), start, end, maxDistance: maxDistance, maxRicochets: maxRicochets);

            if (stopAtTargetWithoutRicochet)
            {
                path = path.GetStoppedAtCellWithoutRicochet(end);
            }
            
            path.CutWalls(_mapGrid);
            
            var isPrev = 0;
            var traveled = 0f;
            // Range in world units is the range times the tile width; range 4 with tile width 1
            // keeps the first 4 units green.
            var maxEffectiveDistanceWorld = weaponRange * _mapRenderer.WorldTileSize.x;
            var prevPosition = DrawHelper.FromCellToWorldPosition(start, _mapRenderer);
            
            GameObject GetBorder()
            {
                var _border = _bordersPool.Take();
                _borders.Add(_border);
                return _border;
            }

            void SetupRicoshetDots(GameObject obj, Vector3 pos)
            {
                // Travelled distance and the previous dot are shared by every leg, so the arcs
                // must be drawn in path order for the colouring to accumulate correctly.
                traveled += Vector3.Distance(prevPosition, pos);
                prevPosition = pos;
                var sprite = traveled <= maxEffectiveDistanceWorld ? _shootGreenDotSp : _shootRedDotSp;
                var sr = obj.GetComponent<SpriteRenderer>();
                sr.sprite = sprite;
            }

            // In debug mode only the magenta raw shoot path is shown, while the computed path is
            // still returned to the caller.
            if (IsDebugShow)
            {
                var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
                var weaponRecord = weapon.Record<WeaponRecord>();
                var weaponComponent = weapon.Comp<WeaponComponent>();
                var ammo = weaponComponent.OverridenAmmo;
                
                var dPath = FirearmSystem.GetShootPath(_mapRenderer, _mapGrid, _creatures.Player, new BallisticPath(),
                    weapon, end, out _, true);
                DebugDrawBallisticPath(dPath);
                return path;
            }

            foreach (var index in path.RicochetIndexes)
            {
                var startPos = DrawHelper.FromCellToWorldPosition(path.Path[isPrev], _mapRenderer);
                var endPosition = DrawHelper.FromCellToWorldPosition(path.Path[index], _mapRenderer);
                DrawHelper.DrawDottedCurvedLine(startPos, endPosition, 
                    GetBorder, distanceBetweenDots,
                    curve, curveSegments, maxElevation, SetupRicoshetDots);
                isPrev = index;
            }

            // The last leg is drawn only when the path is non-empty and its final ricochet did not
            // already end on the last cell.
            if (isPrev != path.Path.Count - 1 && path.Path.Count > 0)
            {
                var startPos = DrawHelper.FromCellToWorldPosition(path.Path[isPrev], _mapRenderer);
                var endPosition = DrawHelper.FromCellToWorldPosition(path.Path.Last(), _mapRenderer);
                DrawHelper.DrawDottedCurvedLine(startPos, endPosition, 
                    GetBorder, distanceBetweenDots, 
                    curve, curveSegments, maxElevation, FinalCircleColorer(endPosition));

                Action<GameObject, Vector3> FinalCircleColorer(Vector3 endPosition) => (obj, pos) =>
                {
                    var sr = obj.GetComponent<SpriteRenderer>();
                    // With showLastBorder, the dot exactly at the end becomes the white landing
                    // border and does not count toward distance travelled; otherwise it is
                    // coloured like the other dots.
                    if (showLastBorder && pos == endPosition)
                    {
                        sr.sprite = _whiteBorderSp;
                        return;
                    }
                    SetupRicoshetDots(obj, pos);
                };
            }

            return path;
        }

        /// <summary>
        /// Returns every dot to its pool and clears the list. The colour reset undoes the magenta
        /// tint the debug drawing applies.
        /// </summary>
        public void FreeBorders()
        {
            foreach (var border in _borders)
            {
                _bordersPool.Put(border, false);
                border.GetComponent<SpriteRenderer>().color = Color.white;
            }
            _borders.Clear();
        }

        /// <summary>
        /// Converts a grid cell to its world position with no offset and a z of 0.
        /// </summary>
        private Vector3 RefreshPosition(int x, int y)
        {
            var position = new CellPosition(x, y);
            var position1 = _mapRenderer.ConvertPosToWorld(position, Vector2.zero);
            return new Vector3(position1.x, position1.y, 0);
        }
        
        private Vector3 RefreshPosition(CellPosition cell)
        {
            var position = _mapRenderer.ConvertPosToWorld(cell, Vector2.zero);
            return new Vector3(position.x, position.y, 0);
        }

        //magenta dots indicates the actual path options
        private void DebugDrawBallisticPath(BallisticPath path)
        {
            FreeBorders();
            foreach (var position in path.Path)
            {
                var pos = RefreshPosition(position);
                var border = _bordersPool.Take();
                border.transform.position = pos;
                border.GetComponent<SpriteRenderer>().color = Color.magenta;
                border.GetComponent<SpriteRenderer>().sprite = _whiteBorderSp;
                _borders.Add(border);
            }
        }

        /// <summary>
        /// Cells off the grid and any cell whose surface is not floor count as blocking.
        /// </summary>
        public bool BlocksVision(CellPosition position)
        {
            var cell = _mapGrid.GetCell(position);
            if (cell == null)
                return true;
            return !cell.IsFloorSurfaceType;
        }
    }
}
