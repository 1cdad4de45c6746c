/*
 * Sets up a station guard NPC the same way as the agent, but from the faction record's guard
 * creature id. On first initialization with a known station, it generates the creature, equips it
 * for its mob class and faces it down. It has no interaction of its own.
 */
namespace MELLAFEN
{
    public class NPCGuard : NPC
    {
        [Inject(false)]
        private readonly Stations _stations;

        [Inject(false)]
        private readonly Factions _factions;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly Difficulty _difficulty;

        public override void Initialize(MapObstacle mapObstacle)
        {
            Station station = _stations.Get(_raidMetadata.StationId);
            // Existing creature data is kept, and generation needs the raid's station to resolve.
            if (station != null && _creatureData == null)
            {
                Faction faction = _factions.Get(station.OwnerFactionId);

                _creatureData = CreatureSystem.GenerateMonster(_difficulty, faction.Record.GuardCreatureId,faction.Id);
                MobClassRecord mobClassRecord = Data.MobClasses.GetRecord(_creatureData.MobClassId);
                // Each generated item goes to the creature's inventory through TakeOrEquip.
                CreatureSystem.GenerateEquipment(
                    delegate(BasePickupItem item) { _creatureData.Inventory.TakeOrEquip(item); }, 
                    mobClassRecord,
                    faction.Id
                );

                _creatureData.LookDirection = Direction.Down;
            }

            mapObstacle.IgnoreVisibilitySystem = true;
            // The renderer is visible only when no DungeonGameMode instance exists.
            mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;

            base.Initialize(mapObstacle);
        }
    }
}
