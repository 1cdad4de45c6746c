/*
 * Runs one explosion on the tile grid and applies all of its effects. A line-of-sight sweep from
 * the centre, out to Radius + 1, calls back ProcessCell for each reachable cell. Each cell is
 * handled once, and each creature is hit once. A cell can take terrain and obstacle damage, and
 * creatures in it can be thrown back, stunned or wounded. The cell can also set off mines, catch
 * fire or get liquid. Three entry points share this path: a delayed turn-based coroutine, an
 * immediate explosion and a variant without the visibility update. Each entry point also emits
 * noise, clears gibs and refreshes fog when terrain changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN {
    /// <summary>
    /// Acts as a turn contender and as its own line-of-sight listener. The lists and centre fields
    /// below are scratch state reset by CalcLos and the entry points, so one instance runs one
    /// sweep at a time.
    /// </summary>
    public class ExplosionEntity : Turnable, ILosCalcListener, ILosBlockListener {
        /// <summary>
        /// Collaborators are assigned through the Inject attribute rather than in code, so they
        /// stay readonly here.
        /// </summary>
        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapController _mapController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly Creatures _creatures;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapEntities _mapEntities;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly FireController _fireController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly TurnController _turnController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly GibsController _gibsController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly GameCamera _gameCamera;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly CombatLog _combatLog;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly Visibilities _visibilities;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly Entities _entities;

        [Serializable]
        public struct ExplosionParameters {
            public bool VisualExplosion;
            public int Radius;
            public float DistanceDamageFalloff;
            public bool GainDmgToCreature;
            public bool SelfDamaging;
            public bool GainDmgToLocation;
            public int Damage;
            public string DamageType;
            public float WoundChance;
            public bool Throwback;
            public float ThrowbackChance;
            public bool ThrowbackDependOnRadius;
            public bool Stun;
            public float StunChance;
            public int StunDuration;
            public bool StunDependOnRadius;
            public bool PropagateFire;
            public float PropagateFireChance;
            public float LargeFireChance;
            public bool FireDependOnRadius;
            public bool IsPlayerFire;
            public bool IgnoreMines;
            public bool GainDmgToMonolith;
            public bool Disintegrate;
            /// <summary>
            /// FormerlySerializedAs lets data serialized under the name PutLiquid load into this
            /// field.
            /// </summary>
            [FormerlySerializedAs("PutLiquid")]
            public bool PropagateLiquid;
            public LiquidType LiquidType;
        }

        /// <summary>
        /// Presentation settings built at runtime, for example from a grenade's explosion
        /// descriptor. They are not serialized.
        /// </summary>
        public struct ExplosionVisualParameters {
            public float VisualDelay;
            public ExplosionLightUpdater ExpLightUpdater;
            public FrameAnimator ExpAnimator;
            public SoundBank ExpSoundBank;
            public bool ShakeOnExplosion;
            public int ClearGibsRadiusInPixels;
        }

        /// <summary>
        /// Reused buffer filled by SearchMapObjectsInCell for each processed cell.
        /// </summary>
        private List<MapObstacle> _searchMapObjects = new List<MapObstacle>(10);
        /// <summary>
        /// Creatures already hit by this sweep, so a creature met in several cells is damaged only
        /// once.
        /// </summary>
        private List<Creature> _hittedCreatures = new List<Creature>(1);

        private List<CellPosition> _occupiedCells = new List<CellPosition>(10);

        private ExplosionParameters _expParameters;
        private ExplosionVisualParameters _expVisualParameters;
        private CellPosition _position;

        private int _centerX;
        private int _centerY;
        private bool _needUpdateLos;
        private Creature _user;
        /// <summary>
        /// Cells already processed in this sweep; ProcessCell skips them and door handling
        /// pre-fills them.
        /// </summary>
        private List<CellPosition> _visitedCells = new List<CellPosition>(50);

        /// <summary>
        /// A blast without a visual gets zero delay, so effects land at once. With a visual, the
        /// animator is stopped so it starts only when the explosion fires.
        /// </summary>
        public ExplosionEntity(CellPosition position, ExplosionParameters parameters, ExplosionVisualParameters visualParameters, Creature creature = null) {
            _position = position;
            _expParameters = parameters;
            _expVisualParameters = visualParameters;
            _user = creature;

            if (!_expParameters.VisualExplosion) {
                _expVisualParameters.VisualDelay = 0f;
            } else {
                _expVisualParameters.ExpAnimator?.Stop();
            }
        }

        public event Action OnExplosionEnd;

        /// <summary>
        /// Turn entry point: the delay coroutine finishes the turn itself, removing this contender
        /// and raising OnExplosionEnd.
        /// </summary>
        public override void ProcessActionPoint() {
            SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessDelay(_expVisualParameters.VisualDelay));
        }

        /// <summary>
        /// Plays the animation, light and sound and applies the full damage sweep, but skips the
        /// visibility update and turn bookkeeping that ProcessDelay does.
        /// </summary>
        public void FakeExplosion() {
            if (_expVisualParameters.ExpAnimator != null) {
                _expVisualParameters.ExpAnimator.Renderer.enabled = true;
            }
            _expVisualParameters.ExpAnimator?.Play();
            _expVisualParameters.ExpLightUpdater?.gameObject.SetActive(true);
            var distance = Vector2.Distance(_creatures.Player.CreatureData.Position.ToVector2(), _position.ToVector2());
            Vector3 positionVec = _mapRenderer.ConvertPosToWorld(_position);
            if (_expVisualParameters.ExpSoundBank != null) {
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(positionVec, _expVisualParameters.ExpSoundBank, false, false);
            }
            // Camera shake only applies when the player is within 8 cells, measured as
            // straight-line distance.
            if (distance <= 8f && _expVisualParameters.ShakeOnExplosion) {
                _gameCamera.Shake(0.6f, 0.22f);
            }
            _needUpdateLos = false;
            CalcLos(_position.X, _position.Y, _expParameters.Radius);
            StartNoise();
            _hittedCreatures.Clear();
            _visitedCells.Clear();
            TryClearGibsInRadius(_position);

            if (_needUpdateLos) {
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                    _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            }
        }

        /// <summary>
        /// Immediate explosion with no delay and no sound. After the sweep it updates visibility,
        /// but it neither removes itself from the turn order nor raises OnExplosionEnd.
        /// </summary>
        public void ExplodeNow() {
            if (_expVisualParameters.ExpAnimator != null) {
                _expVisualParameters.ExpAnimator.Renderer.enabled = true;
            }
            _expVisualParameters.ExpAnimator?.Play();
            _expVisualParameters.ExpLightUpdater?.gameObject.SetActive(true);
            var distance = Vector2.Distance(_creatures.Player.CreatureData.Position.ToVector2(), _position.ToVector2());
            if (distance <= 8f && _expVisualParameters.ShakeOnExplosion) {
                _gameCamera.Shake(0.6f, 0.22f);
            }
            _needUpdateLos = false;
            CalcLos(_position.X, _position.Y, _expParameters.Radius);
            StartNoise();
            _hittedCreatures.Clear();
            _visitedCells.Clear();
            TryClearGibsInRadius(_position);

            if (_needUpdateLos) {
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                    _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            }
            VisibilitySystem.UpdateVisibility(
                _itemsOnFloor,
                _creatures,
                _mapObstacles,
                _mapRenderer,
                _mapGrid,
                _mapEntities,
                _fireController,
                _visibilities);
        }

        /// <summary>
        /// Visual and sound effects start at once, and damage applies only after the delay. This
        /// lets the animation lead the effects.
        /// </summary>
        private IEnumerator ProcessDelay(float delay) {
            if (_expVisualParameters.ExpAnimator != null) {
                _expVisualParameters.ExpAnimator.Renderer.enabled = true;
            }
            var cell = _mapGrid.GetCell(_position, true);
            _expVisualParameters.ExpAnimator?.Play();
            _expVisualParameters.ExpLightUpdater?.gameObject.SetActive(true);
            // When the centre is not seen by the player, the animation and light objects are
            // destroyed so no effect shows in fog.
            if (cell != null && cell.isSeen) {
                _expVisualParameters.ExpAnimator?.Play();
                _expVisualParameters.ExpLightUpdater?.gameObject.SetActive(true);
            } else {
                UnityEngine.Object.Destroy(_expVisualParameters.ExpAnimator?.gameObject);
                UnityEngine.Object.Destroy(_expVisualParameters.ExpLightUpdater?.gameObject);
            }
            var distance = Vector2.Distance(_creatures.Player.CreatureData.Position.ToVector2(), _position.ToVector2());
            if (_expVisualParameters.ExpSoundBank != null) {
                Vector3 positionVec = _mapRenderer.ConvertPosToWorld(_position);
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(positionVec, _expVisualParameters.ExpSoundBank, false, false);
            }
            if (distance <= 8f && _expVisualParameters.ShakeOnExplosion) {
                _gameCamera.Shake(0.6f, 0.22f);
            }
            // With zero delay (non-visual explosions) this still yields once before the effects
            // apply.
            yield return new WaitForSeconds(delay);

            _needUpdateLos = false;
            CalcLos(_position.X, _position.Y, _expParameters.Radius);
            StartNoise();

            _hittedCreatures.Clear();
            _visitedCells.Clear();
            TryClearGibsInRadius(_position);

            if (_needUpdateLos) {
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                    _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            }
            VisibilitySystem.UpdateVisibility(
                _itemsOnFloor,
                _creatures,
                _mapObstacles,
                _mapRenderer,
                _mapGrid,
                _mapEntities,
                _fireController,
                _visibilities);
            // The contender is removed and IsProcessing cleared only after all effects, so the
            // turn order waits for the whole explosion.
            _turnController.RemoveContender(this);
            IsProcessing = false;
            OnExplosionEnd?.Invoke();
        }

        /// <summary>
        /// The centre is stored for ProcessCell's distance calculation, and both dedupe lists are
        /// reset. The sweep then reaches Radius + 1 so that the falloff ratio in
        /// ProcessExplosionCell spans 0 to 1.
        /// </summary>
        private void CalcLos(int globX, int globY, int radius) {
            _centerX = globX;
            _centerY = globY;
            _visitedCells.Clear();
            _hittedCreatures.Clear();
            // The centre cell is processed directly before the sweep; a visited-check keeps it
            // from being hit twice if the sweep reports it too.
            ProcessCell(_mapGrid.GetCell(globX, globY, true));
            // Sweeps a full 360 degrees and passes this object as both the cell listener
            // (ProcessCell) and the blocker (IsBlocked).
            LosCalculator.Calculate(_mapGrid, new CellPosition(globX, globY), Vector2.down, 360f, true, radius + 1,
                this, this);
        }

        /// <summary>
        /// Linear scan; the list is cleared per sweep and grows with the number of cells reached.
        /// </summary>
        private bool IsVisited(int x, int y) {
            var cnt = _visitedCells.Count;
            for (var i = 0; i < cnt; i++) {
                var cell = _visitedCells[i];
                if (cell.X == x && cell.Y == y) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies every per-cell effect for one cell. The radius parameter is the straight-line
        /// distance from the centre, supplied by ProcessCell.
        /// </summary>
        private void ProcessExplosionCell(int x, int y, float radius) {
            var mapCell = _mapGrid.GetCell(x, y, true);
            var creature = _creatures.GetCreature(x, y);
            // Distance is turned into a ratio against Radius + 1. Example: Radius 3 at distance 2
            // gives 2 / 4 = 0.5.
            var resultRadius = Mathf.Clamp01(radius / (_expParameters.Radius + 1));
            var distanceDamageFalloff = _expParameters.DistanceDamageFalloff;
            // With a falloff of 0, the modifier is a flat 1. Otherwise it is 1 - ratio^falloff.
            // Example: ratio 0.5 with falloff 2 gives 0.75, and the centre (ratio 0) always gives
            // 1.
            var distanceDamageMod = distanceDamageFalloff == 0
                ? 1f
                : 1f - Mathf.Pow(resultRadius, distanceDamageFalloff);
            // Rounded up. Example: Damage 40 times 0.75 gives 30, and 40 times 0.74 gives 29.6,
            // which becomes 30.
            var damage = Mathf.CeilToInt(_expParameters.Damage * distanceDamageMod);
            // Terrain damage is skipped for cells whose health field holds -32768.
            if (mapCell.health != -32768 && _expParameters.GainDmgToLocation) {
                if (mapCell.IsDoor) {
                    // Door cells directly above and below are marked visited, so the sweep does
                    // not damage the same door again through its other cells.
                    var mapCellUp = _mapGrid.GetCell(x, y + 1, true);
                    if (mapCellUp != null && mapCellUp.IsDoor) {
                        _visitedCells.Add(new CellPosition(x, y + 1));
                    }
                    var mapCellDown = _mapGrid.GetCell(x, y - 1, true);
                    if (mapCellDown != null && mapCellDown.IsDoor) {
                        _visitedCells.Add(new CellPosition(x, y - 1));
                    }
                }
                _mapController.DoDamageToCell(mapCell.X, mapCell.Y, damage);
            }
            // The first time a creature is met in this sweep, the user's explosion-hit trigger
            // fires, even if the creature is the user.
            if (creature != null && _hittedCreatures.IndexOf(creature) == -1) {
                if (_user != null) {
                    _user.ActivateExplosionHitTrigger();
                }
                var position = creature.CreatureData.Position;
                float throwbackChance = _expParameters.ThrowbackChance;
                _hittedCreatures.Add(creature);
                // The user is exempt from all effects below unless SelfDamaging is set.
                if (creature != _user || _expParameters.SelfDamaging) {
                    if (_expParameters.ThrowbackDependOnRadius) {
                        throwbackChance *= distanceDamageMod;
                    }
                    if (_expParameters.Throwback &&
                        !creature.CreatureData.IsEccolapsing &&
                        !creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectThrowbackImmune>() &&
                        UnityEngine.Random.Range(0f, 1f) <= throwbackChance) {
                        // The creature is pushed one cell further along the direction from the
                        // blast centre to it.
                        var dir = _position.CalcDirection(creature.CreatureData.Position);
                          
                        var throwbackX = creature.CreatureData.Position.X;
                        var throwbackY = creature.CreatureData.Position.Y;
                        CellPosition.ChangePositionByDir(dir, ref throwbackX, ref throwbackY);
                        creature.ThrowBack(throwbackX, throwbackY);
                    }

                    // The throwback variable is reused for the stun chance, which is the base
                    // chance plus the user's FExplStunChance perk sum, scaled by distance when
                    // StunDependOnRadius is set.
                    throwbackChance = _expParameters.StunChance;
                    if (_user != null) {
                        throwbackChance += PerkSystem.GetPerkParameterSumFloat(_user.CreatureData, "FExplStunChance", WeaponClass.None, WeaponSubClass.None);
                    }
                    if (_expParameters.StunDependOnRadius) {
                        throwbackChance *= distanceDamageMod;
                    }
                    // Stun needs the Stun flag, a creature that does not ignore stun and no
                    // stun-immunity effect; the duration adds the user's IExplStunDuration perk
                    // sum.
                    if (!creature.IgnoreStun && !creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>() &&
                        _expParameters.Stun && UnityEngine.Random.Range(0f, 1f) <= throwbackChance) {
                        var stunDuration = _expParameters.StunDuration;
                        if (_user != null) {
                            stunDuration += PerkSystem.GetPerkParameterSumInt(_user.CreatureData, "IExplStunDuration", WeaponClass.None, WeaponSubClass.None);
                        }
                        creature.CreatureData.EffectsController.Add(new StunEffect(stunDuration));
                    }
                    if (_expParameters.GainDmgToCreature) {
                        DamageTypeRecord dmgResistRecord =
                            Data.DamageTypes.GetRecord(_expParameters.DamageType);
                        // A positive minimal resist fires the absorbed trigger plus a physical or
                        // elemental one, chosen by the damage type record.
                        var minimalResist = DamageSystem.CalculateMinimalResist(creature, dmgResistRecord);
                        if (minimalResist > 0) {
                            creature.ActivateDmgAbsorbedTrigger();
                            if (dmgResistRecord.IsPhysical) {
                                creature.ActivatePhysicalDmgAbsorbedTrigger();
                            } else {
                                creature.ActivateElementalDmgAbsorbedTrigger();
                            }
                        }
                        // Multiple shield effects are applied in turn. Each one receives the
                        // damage left by the previous one, starting from the resisted value.
                        var dmgResult = DamageSystem.CalculateDamage(damage, minimalResist, 1f, 1f, 0.0f);
                        // Damage only lands when something is left after resistance and the
                        // creature has no immunity to this damage type.
                        if (dmgResult > 0 && !creature.CreatureData.HasDamageTypeImmune(_expParameters.DamageType)) {
                            if (creature.CreatureData.Health.Alive) {
                                CombatLogSystem.AddExplosionDmgReceivedEntry(_raidMetadata, _combatLog, creature, dmgResult, _expParameters.DamageType);
                            }
                            // Multiple shield effects are applied in turn. Each one receives the
                            // damage left by the previous one, starting from the resisted value.
                            foreach (BaseEffect effect in creature.CreatureData.EffectsController) {
                                if (effect is IShieldEffect shieldEffect) {
                                    dmgResult = shieldEffect.ApplyDamage(dmgResult);
                                }
                            }
                            // Alive state is captured before health is reduced, so a kill by this
                            // blast can be told apart from hitting an already dead creature.
                            var aliveFlag = creature.CreatureData.Health.Alive;
                            creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                            creature.CreatureData.Health.Value -= dmgResult;
                            var hitInfo = new DamageHitInfo {
                                damageDealer = _user,
                                finalDmg = dmgResult,
                                dirtyDmg = damage,
                                woundChanceMult = _expParameters.WoundChance,
                                info = new DmgInfo {
                                    damage = _expParameters.DamageType,
                                },
                            };

                            hitInfo.statusEffectId = StatusEffectsSystem.GetPrimaryStatusEffectId(hitInfo.info.damage);

                            if (dmgResult > 0) {
                                creature.TryAddWound(hitInfo);
                            }
                            // Floating damage numbers are shown only when the creature's cell is
                            // seen and damage remains after shields.
                            if (_mapGrid.GetCell(position, false).isSeen && hitInfo.finalDmg > 0) {
                                UI.Get<DungeonHudScreen>().AddFlyingDamage(creature, hitInfo.finalDmg, hitInfo.wasCrit, hitInfo.wasWound ? hitInfo.woundDmgType : string.Empty);
                            }
                            // Survivors turn toward the blast centre, the player through
                            // ChangeDirection and others through the 3D view only, and then play
                            // the hit animation.
                            if (creature.CreatureData.Health.Alive) {
                                if (creature is Player) {
                                    creature.ChangeDirection(_position, true, true);
                                } else {
                                    creature.Creature3dView.UpdateDirection(creature.CreatureData.Position.CalcDirection(_position));
                                }
                                creature.Creature3dView.PlayAnimation(AnimationType.TakeHit);
                            }
                            // The player's kill trigger fires only for a kill caused by this blast
                            // and only when the explosion counts as player fire.
                            if (creature.CreatureData.Health.Dead && aliveFlag && _expParameters.IsPlayerFire) {
                                _creatures.Player.ActivateExplosionKillTrigger();
                            }
                        }
                    }
                }
            }
            // Obstacle damage uses the same distance-scaled damage as the cell, except in the
            // disintegrate case.
            if (_expParameters.GainDmgToLocation) {
                var mapObjects = _searchMapObjects;
                SearchMapObjectsInCell(mapObjects, x, y);
                var dmgInfo = default(DmgInfo);
                dmgInfo.minDmg = dmgInfo.maxDmg = damage;
                var hitInfo = new DamageHitInfo(1, 1f, dmgInfo, 100f, 0f, 0, 1, 0f, false, false, 0f, false);
                foreach (var mapObject in mapObjects) {
                    var dest = mapObject.GetComponent<LightDestroyble>();
                    if (dest != null) {
                        dest.DoDamage();
                    } else if (mapObject.Door != null) {
                        // Doors take the final damage from the generic hit info, narrowed to a
                        // short.
                        mapObject.Door.ReceiveDamage((short)hitInfo.finalDmg);
                    } else {
                        // With GainDmgToMonolith, a monolith's health is set straight to 0 before
                        // Injure is called.
                        if (_expParameters.GainDmgToMonolith && (mapObject.GetComponent<Monolith>() != null)) {
                            mapObject.ObstacleHealth.Health = 0;
                        }
                        // With Disintegrate, corpse piles and corpse storage are set not to drop
                        // their contents when destroyed.
                        if (_expParameters.Disintegrate && mapObject.HasComponent<CorpsePile>() && mapObject.TryGetComponent(out Store store)) {
                            store.DropItemsOnHealthChanged = false;
                        }
                        if (mapObject.CorpseStorage != null && _expParameters.Disintegrate) {
                            mapObject.CorpseStorage.DeleteItemsOnDeath = true;
                        }
                        bool isDestroyed;
                        // Disintegration damage equals the obstacle's health plus armor, so the
                        // hit is sized to its full durability regardless of distance.
                        if (_expParameters.Disintegrate && (mapObject.CorpseStorage != null || mapObject.HasComponent<CorpsePile>())) {
                            var damage1 = mapObject.ObstacleHealth.Health + mapObject.ObstacleHealth.Armor;
                            var dmgInfo2 = default(DmgInfo);
                            dmgInfo2.minDmg = dmgInfo2.maxDmg = damage1;
                            var hitInfo2 = new DamageHitInfo(1, 1f, dmgInfo2, 100f, 0f, 0, 1, 0f, false, false, 0f, false);
                            mapObject.Injure(hitInfo2, out isDestroyed, _position);
                        } else {
                            mapObject.Injure(hitInfo, out isDestroyed, _position);
                        }
                        // Destroyed obstacles are removed from the obstacle registry; the local
                        // list is a separate buffer, so the loop is not affected.
                        if (isDestroyed) {
                            _mapObstacles.Remove(mapObject);
                        }
                    }
                }
            }
            // A damaging blast force-triggers any mine in the cell unless IgnoreMines is set, so
            // mine chains spread through explosions.
            if (_expParameters.Damage > 0) {
                var mineEntity = _mapEntities.Get<MineEntity>(x, y);
                if (!_expParameters.IgnoreMines) {
                    mineEntity?.ForceTrigger();
                }
            }
            if (_expParameters.PropagateFire) {
                var fireChance = _expParameters.PropagateFireChance;
                if (_expParameters.FireDependOnRadius) {
                    fireChance *= distanceDamageMod;
                }
                // Door cells never catch fire. A second roll picks strong fire with probability
                // LargeFireChance, and weak fire otherwise.
                if (!mapCell.IsDoor && UnityEngine.Random.Range(0f, 1f) <= fireChance) {
                    var isLarge = UnityEngine.Random.Range(0f, 1f) < _expParameters.LargeFireChance;
                    _fireController.AddFire(new CellPosition(x, y),
                        isLarge ? EFireType.StrongFire : EFireType.WeakFire, null, false, _expParameters.IsPlayerFire);
                }
            }

            // Liquid runs after fire, so when both flags are set, the fire just added to this cell
            // is removed again.
            if (_expParameters.PropagateLiquid) {
                _mapRenderer.AddLiquid(x, y, 5, _expParameters.LiquidType);
                _fireController.RemoveFire(new CellPosition(x, y));
            }
        }

        /// <summary>
        /// Fills the shared buffer with obstacles in the cell. Obstacles without ObstacleHealth are
        /// dropped, iterating backwards so removals do not skip entries.
        /// </summary>
        private void SearchMapObjectsInCell(List<MapObstacle> result, int x, int y) {
            result.Clear();

            var cell = new CellPosition(x, y);
            if (_mapObstacles.TryGetObstaclesAt(cell, result)) {
                for (int i = (result.Count - 1); i >= 0; i--) {
                    if (result[i].ObstacleHealth == null) {
                        result.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Gibs are cleared only when the centre cell is seen, using the pixel radius from the
        /// visual parameters.
        /// </summary>
        private void TryClearGibsInRadius(CellPosition position) {
            var cell = _mapGrid.GetCell(position, true);
            if (cell == null || !cell.isSeen) {
                return;
            }
            _gibsController.ClearInRadius(position, _expVisualParameters.ClearGibsRadiusInPixels);
        }

        /// <summary>
        /// Line-of-sight blocker: missing cells, non-floor surfaces and doors stop the sweep.
        /// </summary>
        public bool IsBlocked(MapCell cell) {
            return cell == null || !cell.IsFloorSurfaceType || cell.IsDoor;
        }

        /// <summary>
        /// Listener callback for every cell the sweep reaches. Each cell is marked visited before
        /// its effects apply.
        /// </summary>
        public void ProcessCell(MapCell cell) {
            if (cell == null || IsVisited(cell.X, cell.Y)) {
                return;
            }
            // The cell type is recorded before damage. If destroying terrain changes it,
            // _needUpdateLos triggers a fog and minimap refresh after the sweep.
            MapCellType mapCellType = cell.Type;
            _visitedCells.Add(cell.Position);
            var distance = Vector2.Distance(new Vector2(cell.X, cell.Y), new Vector2(_centerX, _centerY));
            ProcessExplosionCell(cell.X, cell.Y, distance);
            if (mapCellType != cell.Type) {
                _needUpdateLos = true;
            }
        }

        /// <summary>
        /// Noise is emitted unless the user's FNoiseSuppression perk sum beats a uniform roll.
        /// Example: 0.3 suppresses only when the roll is 0.3 or lower, so noise is emitted about
        /// 70% of the time; with 0, noise is always emitted.
        /// </summary>
        private void StartNoise() {
            var suppressChance = 0f;
            if (_user != null) {
                suppressChance += PerkSystem.GetPerkParameterSumFloat(_user.CreatureData, "FNoiseSuppression", WeaponClass.None, WeaponSubClass.None);
            }
            if (suppressChance == 0f || suppressChance < UnityEngine.Random.Range(0f, 1f)) {
                // Noise is a new entity carrying a PropagatesNoise component at the blast centre,
                // for other systems to pick up.
                var hitEntity = _entities.CreateEntity();
                var noiseProp = new PropagatesNoise {
                    NoiseType = NoiseType.Explosion,
                    Position = _position
                };
                _entities.Add(hitEntity, noiseProp);
            }
        }
    }
}
