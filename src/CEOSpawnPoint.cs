/*
 * Spawns a monster at initialization, choosing the mob class named by the first win-condition
 * parameter of the injected raid metadata. The monster is placed on the obstacle's cell at the
 * victim faction's current tech level. The spawn is also recorded as a quest monster group in the
 * dungeon debug data. The marker ignores the visibility system, and its sprite stays visible only
 * when no DungeonGameMode instance exists.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class CEOSpawnPoint : MapObstacleComponent
    {
        public override bool IsInteractable
		{
			get => false;
		}

		public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);

			mapObstacle.IgnoreVisibilitySystem = true;
			mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;

			var mobClassId = _raidMetadata.WinCondition.WinConditionParameters[0];

			// The mission found for this raid supplies the victim faction, whose tech level limits
			// the spawn and is copied into the debug record.
			var mission = _missions.Get(_raidMetadata);
			var faction = _factions.Get(mission.VictimFactionId, true);
			var techLevel = faction.CurrentTechLevel;
			
			CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, mobClassId, mapObstacle.Position, -1, true, -1, false, techLevel, -1, null, "", "", mission.VictimFactionId, null);

			// The debug record mirrors the spawn: one quest group labelled CEO, holding the same
			// monster id and cell.
			var monsterGroup = new DungeonGeneratedDebugData.MonsterGroupData
			{
				IsQuestGroup = true,
				TechLevelLimit = techLevel,
				DebugLabel = "CEO",
			};

			monsterGroup.Monsters.Add(new DungeonGeneratedDebugData.MonsterData
            {
				MonsterId = mobClassId,
				Position = mapObstacle.Position,
			});

			_debugData.MonstersData.Add(monsterGroup);
		}

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly Missions _missions;

        [Inject(false)]
        private readonly Factions _factions;

        [Inject(false)]
        private readonly Difficulty _difficulty;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly TurnController _turnController;

        [Inject(false)]
        private readonly DungeonGeneratedDebugData _debugData;

        [Inject(false)]
        private readonly PerkFactory _perkFactory;
    }
}
