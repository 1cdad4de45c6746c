/*
 * Sets up a station NPC that stands in for the owning faction's agent. When the raid's station is
 * found and no creature data exists yet, Initialize generates a creature from the faction record's
 * agent creature id, equips it for its mob class and turns it to face down. DoInteraction then
 * opens the station trade info screen for that faction and station, using the creature's
 * localization id.
 */
namespace MELLAFEN
{
    public class NPCAgent : NPC
    {
        [Inject(false)]
        private readonly Stations _stations;
        
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly Factions _factions;

        [Inject(false)]
        private readonly Difficulty _difficulty;

        public override void Initialize(MapObstacle mapObstacle)
        {
            Station station = _stations.Get(_raidMetadata.StationId);
            // Generation is skipped when creature data is already set, so existing data is kept;
            // without a station, only the visibility and base setup below run.
            if (station != null && _creatureData == null)
            {
                Faction faction = _factions.Get(station.OwnerFactionId);

                _creatureData = CreatureSystem.GenerateMonster(_difficulty, faction.Record.AgentCreatureId, faction.Id);
                MobClassRecord mobClassRecord = Data.MobClasses.GetRecord(_creatureData.MobClassId);
                // Each generated item is passed to the creature's inventory through TakeOrEquip.
                CreatureSystem.GenerateEquipment(
                    delegate(BasePickupItem item) { _creatureData.Inventory.TakeOrEquip(item); }, 
                    mobClassRecord,
                    faction.Id
                );

                _creatureData.LookDirection = Direction.Down;
            }

            mapObstacle.IgnoreVisibilitySystem = true;
            // The renderer is shown only when no DungeonGameMode instance exists.
            mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;

            base.Initialize(mapObstacle);
        }

        public override void DoInteraction()
        {
            // Station and faction are looked up again on every interaction rather than cached.
            Station station = _stations.Get(_raidMetadata.StationId);
            Faction faction = _factions.Get(station.OwnerFactionId);

            UI
                .Chain<StationTradeInfoScreen>()
                .Invoke(v => v.Configure(faction, station, _creatureData.LocalizationId))
                .Show()
                .SetBackOnBackgroundClick();
        }
    }
}
