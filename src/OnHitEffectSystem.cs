/*
 * Consumes one-shot request entities produced by hits (noise, suppression, root, ignite, stun,
 * knockback and traitor) and applies their results to creatures, running after DamageSystem.Update
 * in the dungeon loop. Update stores the entity, grid, creature and fire services in static fields
 * so the ForEach lambdas of the Process methods can reach them, runs the processors in a fixed
 * order, then clears the fields. Each handler schedules its request entity for destruction whether
 * or not the effect lands, so a request acts at most once. The Process methods rely on those
 * fields being set.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class OnHitEffectSystem
    {
        /// <summary>
        /// Set only while Update runs and null at any other time.
        /// </summary>
        private static Entities _cacheEntities;

        private static MapGrid _cacheMapGrid;

        private static Creatures _cacheCreatures;

        private static FireController _cacheFireController;

        [GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.After, "DamageSystem.Update")]
        public static void Update(Entities entities, MapGrid mapGrid, Creatures creatures, FireController fireController)
        {
            _cacheEntities = entities;
            _cacheMapGrid = mapGrid;
            _cacheCreatures = creatures;
            _cacheFireController = fireController;
            // Noise is propagated before any status effect is applied, and traitor conversion is
            // handled last.
            ProcessNoise();
            ProcessSuppressTarget();
            ProcessRootTarget();
            ProcessIgniteTarget();
            ProcessStunEffect();
            ProcessKnockback();
            ProcessTraitor();
            // Clearing the fields releases the references between frames.
            _cacheEntities = null;
            _cacheMapGrid = null;
            _cacheCreatures = null;
            _cacheFireController = null;
        }

        private static void ProcessSuppressTarget()
        {
            _cacheEntities.Filter().ForEach((int e, ref SuppressTarget suppress) =>
            {
                var creature = _cacheCreatures.GetCreature(suppress.TargetUid);
                // A missing or dead target uses up the request without any effect.
                if (creature == null || creature.CreatureData.Health.Dead)
                {
                    _cacheEntities.ScheduleDestroy(e);
                }
                else
                {
                    // Suppression is applied without a roll, using the request's accuracy and a
                    // fixed second argument of 2.
                    var effect = new SuppressedEffect(suppress.SuppressedAccuracy, 2);
                    creature.CreatureData.EffectsController.Add(effect);
                    _cacheEntities.ScheduleDestroy(e);
                }
            });
        }

        private static void ProcessRootTarget()
        {
            _cacheEntities.Filter().ForEach((int e, ref RootTarget root) =>
            {
                var creature = _cacheCreatures.GetCreature(root.TargetUid);
                if (creature == null || creature.CreatureData.Health.Dead)
                {
                    _cacheEntities.ScheduleDestroy(e);
                }
                else
                {
                    // Random.Range(0f, 1f) can return both 0 and 1, so a RootChance of 0.3 lands
                    // on rolls below 0.3, and a chance of 0 never lands.
                    if (UnityEngine.Random.Range(0f, 1f) < root.RootChance)
                    {
                        var effect = new RootEffect(root.RootDuration);
                        creature.CreatureData.EffectsController.Add(effect);
                    }

                    _cacheEntities.ScheduleDestroy(e);
                }
            });
        }

        private static void ProcessIgniteTarget()
        {
            _cacheEntities.Filter().ForEach((int e, ref IgniteTarget ignite) =>
            {
                var creature = _cacheCreatures.GetCreature(ignite.TargetUid);
                if (creature == null || creature.CreatureData.Health.Dead)
                {
                    _cacheEntities.ScheduleDestroy(e);
                }
                else
                {
                    if (UnityEngine.Random.Range(0f, 1f) < ignite.IgniteChance)
                    {
                        // Ignition always uses strong fire, and IsPlayerFire is passed through to
                        // the fire controller.
                        _cacheFireController.BurnCreature(creature, EFireType.StrongFire, ignite.IsPlayerFire);
                    }

                    _cacheEntities.ScheduleDestroy(e);
                }
            });
        }

        private static void ProcessStunEffect()
        {
            _cacheEntities.Filter().ForEach((int e, ref StunTarget stun) =>
            {
                var creature = _cacheCreatures.GetCreature(stun.TargetUid);
                // Besides missing or dead targets, creatures flagged IgnoreStun or carrying a
                // stun-immunity wound effect drop the request before any roll is made.
                if (creature == null || creature.CreatureData.Health.Dead || creature.IgnoreStun || creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>())
                {
                    _cacheEntities.ScheduleDestroy(e);
                    return;
                }

                if (UnityEngine.Random.Range(0f, 1f) < stun.StunChance)
                {
                    var effect = new StunEffect(stun.StunDuration);
                    creature.CreatureData.EffectsController.Add(effect);
                }

                _cacheEntities.ScheduleDestroy(e);
            });
        }

        private static void ProcessKnockback()
        {
            _cacheEntities.Filter().ForEach((int e, ref KnockbackRequest knockback) =>
            {
                // Unlike the other requests, the target is looked up by cell position rather than
                // by unique id, so whoever stands at TargetPosition when this runs is the one
                // knocked back.
                var creature = _cacheCreatures.GetCreature(knockback.TargetPosition);
                if (creature == null || creature.CreatureData.Health.Dead || creature.CreatureData.IsEccolapsing)
                {
                    _cacheEntities.ScheduleDestroy(e);
                    return;
                }

                // Carried weight lowers the chance. For example, KnockbackChance 0.8, item weight
                // 2 and multiplier 1 give 0.8 - 0.2 = 0.6. The roll uses <=, so a chance of 1
                // always lands.
                var num = knockback.KnockbackChance - creature.CreatureData.GetItemsWeight() * 0.1f * Data.Global.BaseWeightAffectThrowbackMult;
                if (UnityEngine.Random.Range(0f, 1f) <= num)
                {
                    // The push direction runs from source to target; source (3,4) and target (5,4)
                    // give (2,0). The ray is cast from the target along that direction with length
                    // 20.
                    Vector2 direction = new Vector2(knockback.TargetPosition.X - knockback.SourcePosition.X, knockback.TargetPosition.Y - knockback.SourcePosition.Y);
                    var ray = VisionRayMath.CreateRayFromDirection(_cacheMapGrid, knockback.TargetPosition, direction, 20f);
                    while (!ray.IsCompleted)
                    {
                        VisionRayMath.Step(ref ray);
                        // A step that lands on the source cell is skipped, and the first step
                        // anywhere else becomes the landing candidate.
                        if (!ray.CurrentPosition.Equals(knockback.SourcePosition))
                        {
                            var cell = _cacheMapGrid.GetCell(ray.CurrentPosition);
                            // A second step looks one cell further ahead, for the extra-knockback
                            // case.
                            VisionRayMath.Step(ref ray);
                            var cell2 = _cacheMapGrid.GetCell(ray.CurrentPosition);
                            var mapCell = cell;

                            // If the first cell is off the grid, blocked, not floor, or a door,
                            // the knockback is cancelled instead of trying further cells.
                            if (cell is null || cell.IsObjBlockPass || !cell.IsFloorSurfaceType || cell.IsDoor)
                            {
                                break;
                            }

                            if (knockback.HasExtraKnockback && cell2 is not null && !cell2.IsObjBlockPass && cell2.IsFloorSurfaceType && !cell2.IsDoor)
                            {
                                mapCell = cell2;
                            }

                            // Only one throw happens per request, and after it every in-progress
                            // knockback marker for this target is cleared.
                            creature.ThrowBack(mapCell.X, mapCell.Y, knockback.Delay, knockback.IsInstant);
                            RemoveKnockbackMarker(_cacheEntities, creature.CreatureData.UniqueId);
                            break;
                        }
                    }
                }

                _cacheEntities.ScheduleDestroy(e);
            });
        }

        private static void ProcessNoise()
        {
            _cacheEntities.Filter().ForEach((int entity, ref PropagatesNoise noise) =>
            {
                CreatureSystem.PropagateNoise(_cacheCreatures, noise.Position, (int)noise.NoiseType);
                _cacheEntities.ScheduleDestroy(entity);
            });
        }

        private static void ProcessTraitor()
        {
            _cacheEntities.Filter().ForEach((int e, ref BecomeTraitor traitor) =>
            {
                var creature = _cacheCreatures.GetCreature(traitor.TraitorUid);
                // A missing creature still uses up the request.
                if (creature != null)
                {
                    creature.BecameTraitor();
                }

                _cacheEntities.ScheduleDestroy(e);
            });
        }

        /// <summary>
        /// Schedules destruction of every KnockbackInProgress entity aimed at the given unique id.
        /// The entities are passed in as a parameter rather than read from the cache.
        /// </summary>
        private static void RemoveKnockbackMarker(Entities entities, int targetUid)
        {
            entities.Filter().ForEach((int e, ref KnockbackInProgress k) =>
            {
                if (k.TargetUid == targetUid)
                {
                    entities.ScheduleDestroy(e);
                }
            });
        }
    }
}
