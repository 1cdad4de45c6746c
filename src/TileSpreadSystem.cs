/*
 * Lets projectiles in flight leave fire or liquid on the tiles they pass, once per dungeon loop
 * tick after the ballistic update. Update puts its services into static fields, runs the flammable
 * pass and then the liquid pass, and clears the fields again, so the lambdas can use them only
 * during that call. Each pass takes entities that have both a Ballistic and the spread component.
 * It waits until the projectile has travelled the start distance, and it records the tile it last
 * spread on. Because the liquid pass runs second, its RemoveFire on a tile comes after any AddFire
 * on that tile in the same tick.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class TileSpreadSystem
    {
        /// <summary>
        /// These fields are non-null only while Update runs; the ForEach lambdas read them instead
        /// of capturing the Update parameters.
        /// </summary>
        private static Entities _cacheEntities;
        private static FireController _cacheFireController;
        private static Creatures _cacheCreatures;
        private static MapRenderer _cacheMapRenderer;

        [GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.After, "BallisticSystem.Update")]
        public static void Update(Entities entities, FireController fireController, Creatures creatures, MapRenderer mapRenderer)
        {
            _cacheEntities = entities;
            _cacheCreatures = creatures;
            _cacheFireController = fireController;
            _cacheMapRenderer = mapRenderer;

            ProcessFlammableSpread();
            ProcessToxicSpread();

            _cacheEntities = null;
            _cacheCreatures = null;
            _cacheFireController = null;
            _cacheMapRenderer = null;
        }

        private static void ProcessFlammableSpread()
        {
            _cacheEntities.Filter()
                .With<Flammable>()
                .ForEach((int e, ref Ballistic ballistic) =>
                {
                    // With OnlyFinalCollision set, only the tick in which the ray has reached its
                    // target position may spread.
                    if (ballistic.OnlyFinalCollision && !ballistic.Ray.CurrentPosition.Equals(ballistic.Ray.TargetPosition)) return;

                    ref var flammable = ref _cacheEntities.GetRef<Flammable>(e);

                    // A dead zone near the launch point: with StartSpreadDistance 2 and
                    // PassedDistance 1.5, nothing spreads yet.
                    if (ballistic.PassedDistance < flammable.StartSpreadDistance) return;
                    if (flammable.LastSpreadPosition != null && flammable.LastSpreadPosition.Value.Equals(ballistic.CurrentPosition)) return;
                    // The tile is recorded before the chance roll, so a failed roll is not retried
                    // while the projectile stays on that tile.
                    flammable.LastSpreadPosition = ballistic.CurrentPosition;
                    
                    var isPlayerCaster = false;
                    // An OwnerUid of -1 is treated as having no caster, so isPlayerCaster stays
                    // false.
                    if (ballistic.OwnerUid != -1) 
                        isPlayerCaster = _cacheCreatures.GetCreature(ballistic.OwnerUid) is Player;
                    
                    // The roll falls in 0.0001 to 1, so a chance of 0 never ignites and a chance
                    // of 1 or more always ignites; with 0.3, about three rolls in ten succeed.
                    if (Random.Range(0.0001f, 1.0f) < flammable.TileBurningChance)
                        _cacheFireController.AddFire(ballistic.CurrentPosition, EFireType.StrongFire, null, false, isPlayerCaster, flammable.VisualDelay);
                });
        }

        private static void ProcessToxicSpread()
        {
            _cacheEntities.Filter()
                .With<LiquidSpread>()
                .ForEach((int e, ref Ballistic ballistic) =>
                {
                    if (ballistic.OnlyFinalCollision && !ballistic.Ray.CurrentPosition.Equals(ballistic.Ray.TargetPosition)) return;
                    
                    ref var toxicSpread = ref _cacheEntities.GetRef<LiquidSpread>(e);
                    
                    if (ballistic.PassedDistance < toxicSpread.StartSpreadDistance) return;
                    if (toxicSpread.LastSpreadPosition != null && toxicSpread.LastSpreadPosition.Value.Equals(ballistic.CurrentPosition)) return;
                    
                    toxicSpread.LastSpreadPosition = ballistic.CurrentPosition;
                    
                    if (Random.Range(0.0001f, 1.0f) < toxicSpread.TileLiquidChance)
                    {
                        _cacheMapRenderer.AddLiquid(ballistic.CurrentPosition.X, ballistic.CurrentPosition.Y, toxicSpread.LiquidLevel, toxicSpread.LiquidType, toxicSpread.VisualDelay);
                        // Liquid that lands on a tile also puts out fire on that tile.
                        _cacheFireController.RemoveFire(ballistic.CurrentPosition);
                    }
                    
                });
        }
    }
}
