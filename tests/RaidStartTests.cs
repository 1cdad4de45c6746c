using System.Linq;
using System.Reflection;
using MELLAFEN;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidStartTests
    {
        private const string StationId = "station_hearth_outpost";

        /// <summary>
        /// Boots, starts a new game's global components as GameModeStateMachine does, then readies
        /// a station visit as SpaceGameMode.VisitStation does and gives back the raid's start data.
        /// </summary>
        private static InputMapData PrepareStationVisit(out State state)
        {
            Game.Boot();
            state = (State)typeof(Bootstrap).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            state.Resolve(new SavedGameMetadata(0));
            state.Get<ComponentsLayout>().CreateGlobalComponents(true);
            Difficulty difficulty = state.Get<Difficulty>();
            difficulty.Preset = Data.DifficultyPresets.Values.First();
            Mercenaries mercenaries = state.Get<Mercenaries>();
            MercenarySystem.FillStartMercsAndClasses(state.Get<SpaceTime>(), state.Get<MagnumProjects>(), difficulty, mercenaries, state.Get<PerkFactory>());

            Station station = state.Get<Stations>().Get(StationId);
            RaidMetadata raidMetadata = state.Get<RaidMetadata>();
            raidMetadata.StationId = station.Id;
            raidMetadata.RaidType = RaidType.Station;
            raidMetadata.WinCondition = new MissionWinCondition();
            raidMetadata.WinCondition.InitEmpty();
            raidMetadata.BramfaturaId = station.BramfaturaId;
            raidMetadata.World = GameWorldStructure.LoadWorldStructure(string.Empty, station.Record.ContentDescriptor as UnityEngine.TextAsset);
            mercenaries.Values[0].State = MercenaryState.InRaid;
            return new InputMapData { locationId = raidMetadata.World.StartLocation.UniqueInternalID };
        }

        [Fact]
        public void AStationVisitGeneratesFromThePlanAndPresetsWithPlayerUnitsAndItemsOnFloorCells()
        {
            InputMapData inputMapData = PrepareStationVisit(out State state);

            DungeonBuilder builder = state.Get<DungeonBuilder>();
            Assert.Equal(DungeonCreationResult.Success, builder.Create(inputMapData));
            DungeonGameMode dungeon = builder.Result;
            dungeon.StartCoroutine(dungeon.Run());
            Game.Run("frames 5");

            MapGrid grid = state.Get<MapGrid>();
            Creatures creatures = state.Get<Creatures>();
            Assert.NotNull(creatures.Player);
            Assert.Equal(MapCellType.Floor, grid.GetCell(creatures.Player.CreatureData.Position).Type);
            Assert.NotEmpty(creatures.Monsters);
            Assert.All(creatures.Monsters, m => Assert.Equal(MapCellType.Floor, grid.GetCell(m.CreatureData.Position).Type));
            Assert.NotEmpty(state.Get<MapObstacles>().Obstacles.Where(o => o.Store != null && !o.Store.storage.Empty));
        }
    }
}
