using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace MELLAFEN.Tests
{
    public class RaidTurnsTests
    {
        private readonly ITestOutputHelper _out;

        public RaidTurnsTests(ITestOutputHelper output)
        {
            _out = output;
        }

        [Fact]
        public void Explore()
        {
            string errors = RaidStartTests.StartStationVisit();
            var creatures = Dungeon.Get<Creatures>();
            var player = creatures.Player;
            _out.WriteLine($"player {player.CreatureData.Position} ap {player.ActionPointsLeft} processed {player.ActionPointsProcessed} weapon {player.CreatureData.Inventory.CurrentWeapon?.Id}");
            foreach (var m in creatures.Monsters)
            {
                _out.WriteLine($"monster {m.CreatureData.Position} ally {m.IsAlly(player)} hp {m.CreatureData.Health}");
            }
            var mr = Dungeon.Get<MapRenderer>();
            _out.WriteLine($"cam {mr.Camera?.transform.position} ortho {mr.Camera?.orthographic} size {mr.Camera?.orthographicSize} screen {Screen.width}x{Screen.height}");
            foreach (var h in UnityEngine.Object.FindObjectsOfType<CreatureHealthBarHint>()) _out.WriteLine($"hint {h.name} {((System.Collections.IList)typeof(CreatureHealthBarHint).GetField("_actionPoints", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(h)).Count} {h.Creature?.ActionPointsLeft}");
            _out.WriteLine($"rot {mr.Camera.transform.rotation.eulerAngles}");
            _out.WriteLine(Map());
            _out.WriteLine(errors);
            errors = RaidStartTests.CaptureErrors(() => { ClickCell(new CellPosition(player.CreatureData.Position.X + 2, player.CreatureData.Position.Y)); Game.Run("frames 30"); });
            _out.WriteLine($"player {player.CreatureData.Position} ap {player.ActionPointsLeft} processed {player.ActionPointsProcessed}");
            _out.WriteLine(errors);
            _out.WriteLine(Map());
            var pistol = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("pistol_p9");
            _out.WriteLine($"equip {player.CreatureData.Inventory.TakeOrEquip(pistol)} weapon {player.CreatureData.Inventory.CurrentWeapon?.Id}");
            Creature guard = creatures.Monsters.First(m => m.CreatureData.MobClassId == "mob_guard");
            _out.WriteLine($"guard {guard.CreatureData.Position} hp {guard.CreatureData.Health.Value} ap {guard.ActionPointsLeft}");
            errors = RaidStartTests.CaptureErrors(() => { ClickCell(guard.CreatureData.Position); Game.Run("frames 60"); });
            _out.WriteLine($"guard {guard.CreatureData.Position} hp {guard.CreatureData.Health.Value} ap {guard.ActionPointsLeft}");
            _out.WriteLine($"player {player.CreatureData.Position} ap {player.ActionPointsLeft} processed {player.ActionPointsProcessed} hp {player.CreatureData.Health.Value}");
            _out.WriteLine(errors);
            var tc = Dungeon.Get<TurnController>();
            _out.WriteLine($"current {tc.CurrentProcessable} processing {tc.CurrentProcessable?.IsProcessing} anim {tc.CurrentProcessable?.IsAnimationInProgress} next {tc.NextProcessable} moving {player.Creature3dView.MoveToPosInProgress} queue {Dungeon.Get<PlayerCommandQueue>().Empty} paused {TurnSystem.IsPaused(Dungeon.Get<TurnMetadata>())} anyAction {player.AnyActionProcessedFlag}");
            _out.WriteLine(Game.Screen());
            Dungeon.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
            var log = Dungeon.Get<CombatLog>();
            errors = RaidStartTests.CaptureErrors(() => { ClickCell(guard.CreatureData.Position); Game.Run("frames 120"); });
            _out.WriteLine($"guard {guard.CreatureData.Position} hp {guard.CreatureData.Health.Value} ap {guard.ActionPointsLeft}");
            _out.WriteLine($"player {player.CreatureData.Position} ap {player.ActionPointsLeft} processed {player.ActionPointsProcessed} hp {player.CreatureData.Health.Value} ammo {player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo}");
            _out.WriteLine($"current {tc.CurrentProcessable} processing {tc.CurrentProcessable?.IsProcessing} anim {tc.CurrentProcessable?.IsAnimationInProgress} next {tc.NextProcessable} moving {player.Creature3dView.MoveToPosInProgress} queue {Dungeon.Get<PlayerCommandQueue>().Empty} paused {TurnSystem.IsPaused(Dungeon.Get<TurnMetadata>())} anyAction {player.AnyActionProcessedFlag}");
            _out.WriteLine(errors);
            _out.WriteLine(typeof(Creature3dView).GetField("_creatureAnimator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(player.Creature3dView).ToString());
            _out.WriteLine(Game.Screen());
        }

        private static string Map()
        {
            var grid = Dungeon.Get<MapGrid>();
            var creatures = Dungeon.Get<Creatures>();
            var text = new System.Text.StringBuilder();
            for (int y = grid.MaxHeight - 1; y >= 0; y--)
            {
                var line = new System.Text.StringBuilder();
                for (int x = 0; x < grid.MaxWidth; x++)
                {
                    var cell = grid.GetCell(x, y);
                    char c = cell.Type == MapCellType.Floor ? (cell.IsObjBlockPass ? 'o' : '.') : cell.Type == MapCellType.ClosedDoor || cell.Type == MapCellType.OpenedDoor ? '+' : cell.Type == MapCellType.Wall || cell.Type == MapCellType.FacadeWall ? '#' : ' ';
                    if (creatures.Player.CreatureData.Position.X == x && creatures.Player.CreatureData.Position.Y == y) c = '@';
                    if (creatures.GetMonster(x, y) != null) c = 'M';
                    line.Append(c);
                }
                if (line.ToString().Trim().Length > 0) text.AppendLine($"{y,3} {line}");
            }
            return text.ToString();
        }

        /// <summary>Puts the mouse over the cell's middle and clicks there.</summary>
        private static void ClickCell(CellPosition cell)
        {
            Camera camera = Dungeon.Get<MapRenderer>().Camera;
            var world = new Vector3((cell.X + 0.5f) * 0.28f, (cell.Y + 0.5f) * 0.28f, 0f);
            Input.mousePosition = camera.WorldToScreenPoint(world);
            Game.Run("key Mouse0");
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;
    }
}
