/*
 * Turns projectile collision entities into hit events, running after TileSpreadSystem.Update.
 * Obstacle collisions are handled first, then creature collisions, then wall collisions. A
 * collision whose projectile is no longer alive is scheduled for destruction; otherwise the
 * collision entity gets a HitEvent copying the projectile id, owner and positions. Wall collisions
 * also check the ricochet budget. A projectile out of ricochets is marked ReachedMax and scheduled
 * for destruction, but its hit event is still created. The entity set is cached statically only
 * while Update runs.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class CollisionSystem
    {
        /// <summary>
        /// Set at the start of Update and cleared at its end, so the ForEach lambdas below are only
        /// valid during that call.
        /// </summary>
        private static Entities _cacheEntities;

        [GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.After, "TileSpreadSystem.Update")]
        public static void Update(Entities entities)
        {
            _cacheEntities = entities;
            ProcessObstacle();
            ProcessCreature();
            ProcessWall();
            _cacheEntities = null;
        }

        private static void ProcessWall()
        {
            _cacheEntities.Filter()
                .With<CollisionWithWall>()
                .ForEach((int e, ref ProjectileCollision col) =>
                    {
                        if (!_cacheEntities.IsAlive(col.ProjectileId))
                        {
                            _cacheEntities.ScheduleDestroy(e);
                            return;
                        }

                        ref var ballistic = ref _cacheEntities.GetRef<Ballistic>(col.ProjectileId);
                        // Worked cases: MaxRicochets 0 ends the projectile on its first wall hit,
                        // and MaxRicochets 2 with CurrentRicochets 3 ends it. With
                        // CurrentRicochets 2 it survives. The counter is only read here, never
                        // incremented.
                        if (ballistic.MaxRicochets <= 0 || ballistic.CurrentRicochets > ballistic.MaxRicochets)
                        {
                            ballistic.ReachedMax = true;
                            _cacheEntities.ScheduleDestroy(col.ProjectileId);
                        }

                        // Runs even when the projectile was just scheduled for destruction,
                        // because destruction is deferred to the flush, so the final wall hit
                        // still produces an event.
                        CreateHitEvent(e, _cacheEntities, in col);
                    }
                );
        }

        private static void ProcessObstacle()
        {
            _cacheEntities.Filter()
                .With<CollisionWithObstacle>()
                .ForEach((int e, ref ProjectileCollision col) =>
                    {
                        if (!_cacheEntities.IsAlive(col.ProjectileId))
                        {
                            _cacheEntities.ScheduleDestroy(e);
                            return;
                        }

                        CreateHitEvent(e, _cacheEntities, in col);
                    }
                );
        }

        private static void ProcessCreature()
        {
            _cacheEntities.Filter()
                .With<CollisionWithCreature>()
                .ForEach((int e, ref ProjectileCollision col) =>
                    {
                        if (!_cacheEntities.IsAlive(col.ProjectileId))
                        {
                            _cacheEntities.ScheduleDestroy(e);
                            return;
                        }

                        CreateHitEvent(e, _cacheEntities, in col);
                    }
                );
        }

        /// <summary>
        /// The HitEvent is attached to the collision entity, not the projectile, and carries both
        /// positions so later code can tell the direction of travel.
        /// </summary>
        private static void CreateHitEvent(int collisionEntity, Entities entities, in ProjectileCollision col)
        {
            entities.Add(collisionEntity,
                new HitEvent
                {
                    ProjEntityId = col.ProjectileId,
                    OwnerUid = col.OwnerUid,
                    HitPosition = col.Position,
                    PreviousPosition = col.PrevPosition,
                });
        }
    }
}
