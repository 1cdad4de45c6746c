/*
 * A store component whose initialization swaps in the capsule storage owned by a department of the
 * injected progression object. Its manual save writes an empty JSON object and its manual load
 * reads nothing, so no state of its own persists.
 */
using SimpleJSON;

namespace MELLAFEN
{
    public class AutonomousCapsuleStore : Store, IManualSave, IManualLoad
    {
        [Inject(false)]
        private MagnumProgression _magnumSpaceship;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);

            var capsuleDepartment = _magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
            // Without that department, storage keeps whatever base initialization left in it.
            if (capsuleDepartment == null)
            {
                return;
            }

            storage = capsuleDepartment.CapsuleStorage;
        }

        public JSONNode OnManualSave()
        {
            return new JSONObject();
        }

        public void OnManualLoad(JSONNode node)
        {
        }
    }
}
