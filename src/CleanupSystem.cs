
/*
 * Runs last in each dungeon update. It schedules every Ballistic entity tagged
 * ProjectileReachedMax for destruction, then flushes all destructions scheduled so far, including
 * those queued earlier by collision handling.
 */
namespace MELLAFEN
{
    public static class CleanupSystem
    {
        /// <summary>
        /// Holds the entity set only for the length of Update, so the filter lambda can reach it
        /// without capturing a parameter.
        /// </summary>
        private static Entities _cacheEntities;

        [GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.Last)]
        public static void Update(Entities entities)
        {
            _cacheEntities = entities;
            ProjectileCleanup();
            entities.FlushDestroyed();
            _cacheEntities = null;
        }

        private static void ProjectileCleanup()
        {
            _cacheEntities.Filter()
                .With<ProjectileReachedMax>()
                .ForEach((int e, ref Ballistic _) => { _cacheEntities.ScheduleDestroy(e); });
        }
    }
}
