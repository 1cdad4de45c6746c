/*
 * Advances the space map's orbit rings and planet rotators, which come from the SpacemapContainer
 * singleton, on each space tick. Update does nothing while the rings are inactive or space time is
 * paused, and inside Bramfatura when not travelling only the rings move, on scaled frame time.
 * ForceUpdate and UpdateRings drive the rings directly, outside that loop.
 */
namespace MELLAFEN
{
    public static class OrbitRingsSystem
    {
        public static void ForceUpdate()
        {
            OrbitRing[] orbitRings = SingletonMonoBehaviour<SpacemapContainer>.Instance.OrbitRings;
            for (var i = 0; i < orbitRings.Length; i++)
            {
                orbitRings[i].ForceUpdate();
            }
        }

        [GameLoopUpdate(GameLoopGroup.Space)]
        public static void Update(SpaceTime spaceTime, TravelMetadata travelMetadata)
        {
            if (!travelMetadata.IsOrbitRingsActive)
            {
                return;
            }

            var deltaTime = spaceTime.DeltaTime;
            var orbitRings = SingletonMonoBehaviour<SpacemapContainer>.Instance.OrbitRings;
            PlanetRotator[] planetRotators = SingletonMonoBehaviour<SpacemapContainer>.Instance.PlanetRotators;
            if (spaceTime.Paused)
            {
                return;
            }

            if (travelMetadata is {IsInBramfatura: true, IsInTravel: false})
            {
                // Here the rings follow Unity's frame delta multiplied by
                // TimeScaleInBramfaturaMult instead of the space-time delta, and the planet
                // rotators are not advanced.
                var num = (UnityEngine.Time.deltaTime * Data.Global.TimeScaleInBramfaturaMult);
                for (var i = 0; i < orbitRings.Length; i++)
                {
                    orbitRings[i].ProcessUpdate(num);
                }

                return;
            }

            for (var j = 0; j < orbitRings.Length; j++)
            {
                orbitRings[j].ProcessUpdate(deltaTime);
            }

            for (var k = 0; k < planetRotators.Length; k++)
            {
                planetRotators[k].Process(deltaTime);
            }
        }

        /// <summary>
        /// Advances only the given rings by the delta the caller supplies.
        /// </summary>
        public static void UpdateRings(double deltaTime, params OrbitRing[] orbitRings)
        {
            for (var i = 0; i < orbitRings.Length; i++)
            {
                orbitRings[i].ProcessUpdate(deltaTime);
            }
        }
    }
}
