/*
 * A store that, during a station visit, takes the visited station's stash as its storage.
 * Interaction opens the inventory screen with tabs set up for this obstacle.
 */
using SimpleJSON;

namespace MELLAFEN
{
    public class StationStash : Store, IManualSave, IManualLoad
    {
        [Inject(allowNull: true)]
        private readonly Stations _stations;
        [Inject(allowNull: true)]
        private readonly RaidMetadata _raidMetadata;
        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            if (!_raidMetadata.StationVisit) return;
            var station = _stations.Get(_raidMetadata.StationId, true); 
            // When no station is found, the storage set up by the base Initialize stays in place.
            if (station == null) return;
            storage = station.Stash;
        }

        public override void DoInteraction()
        {
            UI.Chain<InventoryScreen>().Show().Invoke(v => { v.ConfigureTabs(_mapObstacle); }).SetBackOnBackgroundClick();
        }

        /// <summary>
        /// Saves an empty object and ignores the node on load, so this path persists nothing of the
        /// component.
        /// </summary>
        public JSONNode OnManualSave()
        {
            return new JSONObject();
        }

        public void OnManualLoad(JSONNode node)
        {
        }
    }
}
