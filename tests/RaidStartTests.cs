using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidStartTests
    {
        private const string StationId = "station_hearth_outpost";

        [Fact]
        public void AStationVisitPreparedFromTheSpaceHudStartsTheRaidWithTheDungeonHud()
        {
            string errors = StartStationVisit();

            string screen = Game.Screen();
            Assert.Contains("[DungeonHudScreen]", screen);
            Assert.Contains("Ranger", screen);
            Assert.Null(SingletonMonoBehaviour<SpaceGameMode>.Instance);
            Assert.Equal(RaidType.Station, Dungeon.Get<RaidMetadata>().RaidType);
            Assert.Equal(MercenaryState.InRaid, Dungeon.Get<Mercenaries>().Get("merc_ranger").State);
            errors += Game.CaptureErrors(() => Game.Run("frames 120"));
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheDecksPresetsJoinIntoOneWalledPlaceReachableFromThePlayer()
        {
            StartStationVisit();

            MapGrid grid = Dungeon.Get<MapGrid>();
            var passable = new HashSet<MapCellType> { MapCellType.Floor, MapCellType.ClosedDoor, MapCellType.OpenedDoor };
            var open = new List<CellPosition>();
            for (int x = 0; x < grid.MaxWidth; x++)
            {
                for (int y = 0; y < grid.MaxHeight; y++)
                {
                    if (passable.Contains(grid.GetCell(x, y).Type))
                    {
                        open.Add(new CellPosition(x, y));
                    }
                }
            }
            CellPosition start = Dungeon.Get<Creatures>().Player.CreatureData.Position;
            var reached = new HashSet<CellPosition> { start };
            var queue = new Queue<CellPosition>(reached);
            while (queue.Count > 0)
            {
                CellPosition position = queue.Dequeue();
                foreach (Direction direction in new[] { Direction.Left, Direction.Right, Direction.Up, Direction.Down })
                {
                    CellPosition next = position.ChangePositionByDir(direction);
                    MapCell cell = grid.GetCell(next);
                    if (cell != null && passable.Contains(cell.Type) && reached.Add(next))
                    {
                        queue.Enqueue(next);
                    }
                }
            }

            // More than one room: the plan asks for a group of one preset and a group of three.
            Assert.True(open.Count > 50, $"{open.Count} open cells");
            Assert.Equal(open.Count, reached.Count);
            Assert.DoesNotContain(open, p => p.X == 0 || p.Y == 0 || p.X == grid.MaxWidth - 1 || p.Y == grid.MaxHeight - 1);
        }

        [Fact]
        public void ThePlayerUnitsAndItemsStandOnFreeFloorCellsOfTheirOwn()
        {
            // A mission raid: a visit places no units.
            MissionRaidTests.StartMission(ProceduralMissionType.Elimination);

            MapGrid grid = Dungeon.Get<MapGrid>();
            Creatures creatures = Dungeon.Get<Creatures>();
            List<CellPosition> standing = creatures.Monsters.Select(m => m.CreatureData.Position).Prepend(creatures.Player.CreatureData.Position).ToList();
            Assert.True(standing.Count > 1, "no units spawned");
            Assert.All(standing, p =>
            {
                Assert.Equal(MapCellType.Floor, grid.GetCell(p).Type);
                Assert.False(grid.GetCell(p).IsObjBlockPass, $"an obstacle stands at {p}");
            });
            Assert.Equal(standing.Count, standing.Distinct().Count());

            List<ItemOnFloor> items = Dungeon.Get<ItemsOnFloor>().Values;
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.Equal(MapCellType.Floor, grid.GetCell(i.pos).Type));
        }

        [Fact]
        public void UnitsDrawnForThePlanKeepToItsTableTheTechLevelTheFactionAndThePointBudget()
        {
            Game.Boot();
            DungeonGenerationPlanLoader.LoadPlan(out DungeonGenerationPlan plan, "hearth_outpost_deck");
            var difficulty = new Difficulty { Preset = Data.DifficultyPresets["Normal"] };
            var statistics = new Statistics();

            for (int i = 0; i < 20; i++)
            {
                List<Unit> units = UnitGenerationSystem.GenerateUnitsByPoints(statistics, difficulty, plan.MonstersTableIds, "pirates_redtide", 60, 1);
                Assert.NotEmpty(units);
                Assert.True(units.Sum(u => u.Points) <= 60, $"{units.Sum(u => u.Points)} points");
                // The raiders table: members are raiders; only its tech level 1 row may bring a guard leader.
                Assert.All(units, u => Assert.All(u.Members, m => Assert.Equal("mob_raider", m)));
                Assert.All(units, u => Assert.True(string.IsNullOrEmpty(u.LeaderMobClassId) || (u.LeaderMobClassId == "mob_guard" && u.Points == 35)));
            }
            // The guards table lets only its own faction draw from it.
            Assert.Empty(UnitGenerationSystem.GenerateUnitsByPoints(statistics, difficulty, new List<string> { "guards" }, "pirates_redtide", 60, 1));
            Assert.NotEmpty(UnitGenerationSystem.GenerateUnitsByPoints(statistics, difficulty, new List<string> { "guards" }, "corp_helix", 60, 1));
        }

        [Fact]
        public void ThePreparationsMercenaryCardShowsItsTooltipOnceAMercenaryIsChosen()
        {
            string errors = SpaceWorldTests.StartNewGame();
            SingletonMonoBehaviour<GameSettings>.Instance.FastTrade = false;
            // Before a mercenary is chosen there is no card to hover.
            errors += Game.CaptureErrors(() => Game.Run("click _button", "frames 2", "hover _mercenaryTooltipHandler", "frames 2"));
            Assert.DoesNotContain("[PropertiesTooltip]", Game.Screen());
            errors += Game.CaptureErrors(() => Game.Run("click _selectMercButton", "frames 2", "click MercenaryPanel(Clone)", "frames 2",
                "hover _mercenaryTooltipHandler", "frames 2"));
            Assert.Contains(Localization.Get("ui.label.noclass"), Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        /// <summary>
        /// A new game to the space HUD; then, at the start station (with no mission on it and
        /// fast trade off, so its panel opens the raid preparation), the first mercenary with the
        /// first class, after a look at the arsenal, goes on a visit (or the mercenary at that place in the list); the station's
        /// tutorial hint read and closed unless asked to keep it. Returns what the game logged as errors on the way.
        /// </summary>
        internal static string StartStationVisit(bool closeHint = true, Action atArsenal = null, int mercenary = 0)
        {
            Game.Boot();
            return Game.CaptureErrors(() =>
            {
                Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2", "click _startBtn", "frames 900");
                // Events of the first days may greet the player with a message: read and close it.
                for (int i = 0; i < 3 && Game.Screen().Contains("[NarrativeTextScreen]"); i++)
                {
                    Game.Run("click _okButton", "frames 2");
                }
                Assert.Contains("[SpaceHudScreen]", Game.Screen());
                SingletonMonoBehaviour<GameSettings>.Instance.FastTrade = false;
                Missions missions = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Missions>();
                missions.Values.RemoveAll(m => m.StationId == StationId);
                missions.Reversed.RemoveAll(m => m.StationId == StationId);

                // The station's panel in the HUD's stations window.
                Game.Run("click _button", "frames 2");
                Assert.Contains(Localization.Get("ui.raidscreen.peacefulstationvisit"), Game.Screen(), StringComparison.OrdinalIgnoreCase);
                Game.Run("click _selectMercButton", "frames 2");
                HostInput.Click(UI.Get<SelectMercenaryScreen>().GetComponentsInChildren<MercenaryPanel>()[mercenary].gameObject);
                Game.Run("frames 2");
                // The first class panel's button, then the class screen's own select button.
                Game.Run("click _selectClassButton", "frames 2", "click _button", "frames 2", "click _selectClassButton", "frames 2");
                Assert.Contains("Rifleman", Game.Screen());
                // The gear: the ship's arsenal opens for the mercenary and goes back to the preparation.
                Game.Run("click _selectEquipmentButton", "frames 2");
                Assert.Contains("[ArsenalScreen]", Game.Screen());
                atArsenal?.Invoke();
                Game.Run("click _backButton", "frames 2");
                Game.Run("click _startOperationButton", "frames 2");
                Assert.Contains("[BriefingScreen]", Game.Screen());
                // The fade to black, the dungeon's generation and its fade in.
                Game.Run("frames 300");
                if (closeHint)
                {
                    Assert.Contains("[NarrativeTextScreen]", Game.Screen());
                    for (int i = 0; i < 3 && UI.IsShowing<NarrativeTextScreen>(); i++)
                    {
                        Game.Run("click _okButton", "frames 2");
                    }
                }
            });
        }
    }
}
