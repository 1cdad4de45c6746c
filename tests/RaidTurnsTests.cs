using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidTurnsTests
    {
        [Fact]
        public void ThePlayerWalksByAClickShootsTheGuardAndTheGuardTakesItsTurn()
        {
            string errors = RaidStartTests.StartStationVisit();
            Creatures creatures = Dungeon.Get<Creatures>();
            Player player = creatures.Player;
            CellPosition start = player.CreatureData.Position;
            // The visit places no creature: a guard is brought in across the room.
            Creature guard = CombatTests.Spawn(new CellPosition(start.X + 3, start.Y + 2), "mob_guard");
            var acted = new List<ITurnable>();
            Dungeon.Get<TurnController>().OnTurnChanged += acted.Add;

            // A click on a free floor cell beside the player, the right first, then above and below (the spawn
            // room's shuttle lies to its left): one step for one action point.
            CellPosition step = Neighbours(start).OrderBy(p => p.X > start.X ? 0 : p.Y > start.Y ? 1 : p.Y < start.Y ? 2 : 3).First(p => IsFreeFloor(p));
            errors += Game.CaptureErrors(() => { ClickCell(step); Game.Run("frames 30"); });
            Assert.Equal(step, player.CreatureData.Position);
            Assert.Equal(1, player.ActionPointsProcessed);

            // A visit is peaceful: a click on the guard with a pistol in hand fires nothing.
            Assert.True(player.CreatureData.Inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("pistol_p9")));
            int ammo = player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo;
            errors += Game.CaptureErrors(() => { ClickCell(guard.CreatureData.Position); Game.Run("frames 30"); });
            Assert.Equal(ammo, player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo);

            // On a raid the same click shoots (hits wound the guard; a shot may miss), and the guard answers in its own turn.
            Dungeon.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
            int health = guard.CreatureData.Health.Value;
            for (int shot = 0; shot < 10 && guard.CreatureData.Health.Value == health; shot++)
            {
                // A secondary click turns the player to face the guard.
                ClickCell(guard.CreatureData.Position, "Mouse1");
                errors += Game.CaptureErrors(() => { ClickCell(guard.CreatureData.Position); Game.Run("frames 90"); });
                CloseMessages();
            }
            // The player's turn passed (a skip per action point), the guard's comes.
            errors += Game.CaptureErrors(() => Game.Run("key Space", "frames 60", "key Space", "frames 90"));
            Assert.True(player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo < ammo);
            Assert.Contains(guard, acted);
            Assert.Contains(player, acted);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void OnAMissionRaidStepsBringARaiderInSightAndAClickOnTheCellTheScreenNamesShootsIt()
        {
            string errors = MissionRaidTests.StartMission(ProceduralMissionType.Elimination);
            Player player = Dungeon.Get<Creatures>().Player;
            Assert.True(player.CreatureData.Inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("pistol_p9")));
            int ammo = player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo;
            Assert.DoesNotContain("mob_", Game.Screen());

            // With the map explored, walks toward the nearest raider (in another room) until the screen lists it with its cell.
            CellPosition target = Dungeon.Get<Creatures>().Monsters.Select(m => m.CreatureData.Position).OrderBy(p => CellPosition.Distance(p, player.CreatureData.Position)).First();
            Game.Run("key BackQuote", "frames 2", "type explore_map", "key Return", "key BackQuote", "frames 2");
            for (int i = 0; i < 5 && !Game.Screen().Contains("  mob_raider: "); i++)
            {
                errors += Game.CaptureErrors(() => { ClickCell(target); Game.Run("frames 90"); });
            }
            string[] seen = Game.Screen().Split('\n').First(l => l.StartsWith("  mob_raider: ")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var cell = new CellPosition(int.Parse(seen[1]), int.Parse(seen[2]));
            Creature raider = Dungeon.Get<Creatures>().GetMonster(cell.X, cell.Y);
            int health = raider.CreatureData.Health.Value;

            // Shots until one hits (a shot may miss).
            for (int shot = 0; shot < 10 && raider.CreatureData.Health.Value == health; shot++)
            {
                errors += Game.CaptureErrors(() => { ClickCell(cell); Game.Run("frames 90"); CloseMessages(); });
            }
            Assert.True(raider.CreatureData.Health.Value < health);
            Assert.True(player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentAmmo < ammo);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void APathBetweenCellsOnTwoSidesOfAWallGoesAroundIt()
        {
            RaidStartTests.StartStationVisit();
            MapGrid grid = Dungeon.Get<MapGrid>();
            Player player = Dungeon.Get<Creatures>().Player;
            var path = new List<MapCell>();
            // The player's own mask, through cells not yet explored and past the doors on the way.
            ObstacleType pass = player.DefaultPassMask | ObstacleType.Unexplored | ObstacleType.Obj;

            // Two floor cells with one wall cell between them, both reachable from the player.
            CellPosition from = player.CreatureData.Position;
            CellPosition to = default;
            bool found = false;
            // Across a wall either way: along a row or along a column.
            foreach ((int dx, int dy) in new[] { (1, 0), (0, 1) })
            {
                for (int x = 1; x < grid.MaxWidth - 2 && !found; x++)
                {
                    for (int y = 1; y < grid.MaxHeight - 2 && !found; y++)
                    {
                        var end = new CellPosition(x + dx, y + dy);
                        while (end.X < grid.MaxWidth - 1 && end.Y < grid.MaxHeight - 1 && IsWall(grid.GetCell(end)))
                        {
                            end = new CellPosition(end.X + dx, end.Y + dy);
                        }
                        if (end.X + end.Y > x + y + 1 && grid.GetCell(x, y).Type == MapCellType.Floor && grid.GetCell(end).Type == MapCellType.Floor
                            && Dungeon.Get<Pathfinder>().GetFullPath(grid.GetCell(from), grid.GetCell(x, y), pass, path)
                            && Dungeon.Get<Pathfinder>().GetFullPath(grid.GetCell(from), grid.GetCell(end), pass, path))
                        {
                            from = new CellPosition(x, y);
                            to = end;
                            found = true;
                        }
                    }
                }
            }
            Assert.True(found, "no wall between two reachable floor cells");

            Assert.True(Dungeon.Get<Pathfinder>().GetFullPath(grid.GetCell(from), grid.GetCell(to), pass, path));
            Assert.Equal(to, path.Last().Position);
            Assert.True(path.Count > to.X - from.X + to.Y - from.Y + 1, $"{path.Count} cells");
            Assert.All(path, c => Assert.False(IsWall(c)));
            // Each step goes to a neighbouring cell.
            for (int i = 1; i < path.Count; i++)
            {
                Assert.True(Math.Abs(path[i].X - path[i - 1].X) <= 1 && Math.Abs(path[i].Y - path[i - 1].Y) <= 1);
            }
        }

        [Fact]
        public void ArmorTakesAShareOfTheDamageThatGrowsWithTheResistAndPenetrationWinsSomeBack()
        {
            Game.Boot();

            Assert.Equal(20, DamageSystem.CalculateDamage(20, 0));
            int light = DamageSystem.CalculateDamage(20, 15);
            int medium = DamageSystem.CalculateDamage(20, 25);
            Assert.True(light < 20 && medium < light, $"{light} {medium}");
            Assert.True(DamageSystem.CalculateDamage(20, 25, weaponArmorPen: 0.5f) > medium);
            // However thick the armor, a hit deals at least one point.
            Assert.Equal(1, DamageSystem.CalculateDamage(2, 1000));

            // Hit chance is accuracy less dodge within the bounds (5% to 95%); accuracy over the cap turns into crits.
            var damage = new DmgInfo { critChance = 0.05f };
            List<DamageHitInfo> dodged = Enumerable.Range(0, 400).Select(_ => DamageSystem.CalculateHitInfo(1, 0.2f, 0.5f, 0f, damage, 1f, 0f)).ToList();
            List<DamageHitInfo> even = Enumerable.Range(0, 400).Select(_ => DamageSystem.CalculateHitInfo(1, 0.7f, 0.2f, 0f, damage, 1f, 0f)).ToList();
            List<DamageHitInfo> overcap = Enumerable.Range(0, 400).Select(_ => DamageSystem.CalculateHitInfo(1, 1.5f, 0f, 0f, damage, 1f, 0f)).ToList();
            Assert.InRange(dodged.Count(h => !h.wasMiss), 1, 40);
            Assert.InRange(even.Count(h => !h.wasMiss), 140, 260);
            Assert.InRange(overcap.Count(h => !h.wasMiss), 360, 399);
            Assert.True(overcap.Count(h => h.wasCrit) > 2 * even.Count(h => h.wasCrit), $"{overcap.Count(h => h.wasCrit)} crits against {even.Count(h => h.wasCrit)}");
        }

        [Fact]
        public void ShockLowersTheAccuracyAndWearsOffTurnByTurn()
        {
            RaidStartTests.StartStationVisit();
            Player player = Dungeon.Get<Creatures>().Player;
            EffectsController effects = player.CreatureData.EffectsController;
            float accuracy = player.CreatureData.GetRangeAccuracyNorm();

            StatusEffectsSystem.ApplyStatusEffect("shockEffect", effects, 3);
            Assert.True(StatusEffectsSystem.HasEffectById(effects, "shockEffect"));
            Assert.True(player.CreatureData.GetRangeAccuracyNorm() < accuracy);

            // Each turn takes a level off; at none left the shock and its accuracy loss are gone.
            int lastTurn = Dungeon.Get<RaidMetadata>().TurnNumber + 5;
            for (int i = 0; i < 30 && Dungeon.Get<RaidMetadata>().TurnNumber < lastTurn; i++)
            {
                Game.Run("key Space", "frames 20");
                CloseMessages();
            }
            Assert.False(StatusEffectsSystem.HasEffectById(effects, "shockEffect"));
            Assert.Equal(accuracy, player.CreatureData.GetRangeAccuracyNorm());
        }

        [Fact]
        public void TheGavaahInjectorsEffectTooltipShowsItsDamageAccuracyAndSightBonuses()
        {
            string errors = RaidStartTests.StartStationVisit();
            Player player = Dungeon.Get<Creatures>().Player;
            player.CreatureData.EffectsController.Add(new GavaahInjectorBuff(0.25f, 0.1f, 2, 3));
            errors += Game.CaptureErrors(() => Game.Run("frames 2", "hover CommonEffectPanel(Clone)", "frames 2"));

            // Each row of the tooltip, a name and its value, shows that bonus of the effect.
            string screen = Game.Screen();
            Assert.Contains(Localization.Get("ui.effect.gavaah_injector.desc"), screen);
            Assert.Contains($"{Localization.Get("tooltip.damage_modifier")}\n  Value: {FormatHelper.To100Percent(0.25f, true)}\n", screen);
            Assert.Contains($"{Localization.Get("tooltip.accuracy_modifier")}\n  Value: {FormatHelper.To100Percent(0.1f, true)}\n", screen);
            Assert.Contains($"{Localization.Get("tooltip.SightRange")}\n  Value: {FormatHelper.ToInt(2, true)}\n", screen);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnImmobileAllysLockedFollowSwitchIgnoresAClickAndItsShootSwitchTakesOne()
        {
            string errors = RaidStartTests.StartStationVisit();
            CellPosition start = Dungeon.Get<Creatures>().Player.CreatureData.Position;
            CellPosition at = new CellPosition(start.X + 2, start.Y);
            Monster ally = CombatTests.Spawn(at);
            ally.CreatureData.Immobile = true;
            errors += Game.CaptureErrors(() => Game.Run($"cell {at.X} {at.Y}", "key BackQuote", "frames 2", "type follow_ally", "key Return", "key BackQuote", "frames 2"));
            Assert.True(ally.Behaviour.TryGetState<FollowTarget>(out var follow));

            // A secondary click on the ally opens its window (the first turns the player to it).
            errors += Game.CaptureErrors(() =>
            {
                ClickCell(at, "Mouse1");
                ClickCell(at, "Mouse1");
                Game.Run("click _followButton", "frames 2", "click _shootAtWillButton", "frames 2");
            });
            Assert.True(UI.IsShowing<MonsterInspectWindow>());
            Assert.False(follow.Wait);
            Assert.True(follow.CanShoot);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void KeyMOpensTheMinimapOfTheRaid()
        {
            string errors = RaidStartTests.StartStationVisit();
            errors += Game.CaptureErrors(() => Game.Run("key M", "frames 3"));

            Assert.Contains("[MinimapScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        private static IEnumerable<CellPosition> Neighbours(CellPosition position)
        {
            foreach (Direction direction in new[] { Direction.Left, Direction.Right, Direction.Up, Direction.Down })
            {
                yield return position.ChangePositionByDir(direction);
            }
        }

        private static bool IsWall(MapCell cell) => cell.Type == MapCellType.Wall || cell.Type == MapCellType.FacadeWall;

        private static bool IsFreeFloor(CellPosition position)
        {
            MapCell cell = Dungeon.Get<MapGrid>().GetCell(position);
            return cell != null && cell.Type == MapCellType.Floor && !cell.IsObjBlockPass
                && Dungeon.Get<Creatures>().GetMonster(position.X, position.Y) == null && Dungeon.Get<ItemsOnFloor>().IsEmpty(position.X, position.Y);
        }

        /// <summary>The pointer over the cell and a click of the button.</summary>
        private static void ClickCell(CellPosition cell, string button = "Mouse0") => Game.Run($"cell {cell.X} {cell.Y}", "key " + button, "frames 2");

        /// <summary>Messages the raid shows on the way (hints of the first fights) are read and closed.</summary>
        private static void CloseMessages()
        {
            for (int i = 0; i < 3 && Game.Screen().Contains("[NarrativeTextScreen]"); i++)
            {
                Game.Run("click _okButton", "frames 2");
            }
        }
    }
}
