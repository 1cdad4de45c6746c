using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class DoorTests
    {
        [Fact]
        public void ADoorOpensAsThePlayerWalksThroughAndTheRaidOfABrokenDoorIsSavedAndLoaded()
        {
            string errors = RaidStartTests.StartStationVisit();
            // Any closed door the generation placed with free floor on both sides will do (left and right of a vertical
            // one, below and above a horizontal one).
            MapGrid grid = Dungeon.Get<MapGrid>();
            Creatures creatures = Dungeon.Get<Creatures>();
            Player player = creatures.Player;
            (Door door, CellPosition from, CellPosition to) = Dungeon.Get<MapObstacles>().Doors
                .Select(d => (d, Side(d, -1), Side(d, 1)))
                .First(s => s.Item1.State == Door.DoorState.Closed && IsFreeFloor(s.Item2) && IsFreeFloor(s.Item3));
            CellPosition doorCell = door.MapObstacle.Position;
            // The player goes to the door's one side.
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("key BackQuote", "frames 2", $"cell {from.X} {from.Y}", "type explore_map", "key Return", "type tp_cursor", "key Return", "key BackQuote", "frames 2");
                Assert.Equal(from, player.CreatureData.Position);

                // A click on the door opens it, a second steps into the doorway, a third out on the other side.
                foreach (CellPosition cell in new[] { doorCell, doorCell, to })
                {
                    Game.Run($"cell {cell.X} {cell.Y}", "key Mouse0", "frames 120");
                }
            });
            Assert.Equal(to, player.CreatureData.Position);
            Assert.Equal(Door.DoorState.Opened, door.State);
            Assert.Equal(MapCellSpecialFlag.OpenedDoor, grid.GetCell(doorCell).specialFlag);
            // A click on the cell beside the door reads that cell, not the door: the walk back ends there.
            errors += Game.CaptureErrors(() => Game.Run($"cell {from.X} {from.Y}", "key Mouse0", "frames 120"));
            Assert.Equal(from, player.CreatureData.Position);

            // A blow that breaks the door leaves its remains; the raid, saved on the way to the main menu, loads again.
            var blow = new DamageHitInfo { finalDmg = 1000 };
            errors += Game.CaptureErrors(() =>
            {
                door.MapObstacle.Injure(blow, out _, player.CreatureData.Position);
                Assert.Equal(Door.DoorState.Remains, door.State);
                Game.Run("frames 10", "key Escape", "frames 2", "click _toMainMenuBtn", "frames 120");
            });
            Game.Boot(folder: Application.persistentDataPath);
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("key Space", "frames 2", "click NewGame", "frames 2", "click _loadSlotButton", "frames 300");
                // The station's hint comes again with the loaded raid.
                for (int i = 0; i < 3 && UI.IsShowing<NarrativeTextScreen>(); i++)
                {
                    Game.Run("click _okButton", "frames 2");
                }
            });
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            Door loaded = Dungeon.Get<MapObstacles>().Get<Door>(doorCell.X, doorCell.Y).Door;
            Assert.Equal(Door.DoorState.Remains, loaded.State);
            Assert.Equal(MapCellSpecialFlag.DoorRemains, Dungeon.Get<MapGrid>().GetCell(doorCell).specialFlag);
            // The turns go on in the loaded raid.
            int turn = Dungeon.Get<RaidMetadata>().TurnNumber;
            errors += Game.CaptureErrors(() => Game.Run("key Space", "frames 60", "key Space", "frames 60"));
            Assert.True(Dungeon.Get<RaidMetadata>().TurnNumber > turn);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        private static CellPosition Side(Door door, int step)
        {
            CellPosition p = door.MapObstacle.Position;
            return door.DoorOrientation == Door.Orientation.Vertical ? new CellPosition(p.X + step, p.Y) : new CellPosition(p.X, p.Y + step);
        }

        private static bool IsFreeFloor(CellPosition position)
        {
            MapCell cell = Dungeon.Get<MapGrid>().GetCell(position);
            return cell != null && cell.Type == MapCellType.Floor && cell.specialFlag == MapCellSpecialFlag.None && !cell.IsObjBlockPass
                && Dungeon.Get<ItemsOnFloor>().IsEmpty(position.X, position.Y);
        }
    }
}
