/*
 * Exercises combat in a running game: each test starts a station visit and usually turns it into a
 * raid by setting the raid type, then drives play through Game.Run scripts of keys, frames, cursor
 * cells and console input. Game.CaptureErrors wraps the scripted steps, and its text is added to
 * the startup errors so the last assertion can fail on any logged "Exception". The assertions
 * check the results directly: health values, the fire controller's burning cells, cell liquids,
 * inventory slots, map obstacles and console output. Shared helpers reach the dungeon singleton,
 * find a free floor cell at a chosen distance and spawn monsters from a mob class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class CombatTests
    {
        [Fact]
        public void AGrenadeThrownAtTheThrowersFeetHurtsThoseWithinItsRadiusAndNoOneBeyond()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            CellPosition at = player.CreatureData.Position;
            int radius = Data.Explosions.GetRecord("explosion_frag").Parameters.Radius;
            // The radius is checked to be 2, so the far monster below (4 to 6 cells off) is
            // outside the blast and the near one (1 cell off) is inside it.
            Assert.Equal(2, radius);
            Monster near = Spawn(FreeFloor(at, 1, 1));
            // FreeFloor's range is radius + 2 to radius + 4, which here is 4 to 6 cells in the
            // larger axis, well past the blast edge.
            Monster far = Spawn(FreeFloor(at, radius + 2, radius + 4));
            int playerHealth = player.CreatureData.Health.Value;
            int nearHealth = near.CreatureData.Health.Value;
            int farHealth = far.CreatureData.Health.Value;

            // TakeOrEquip reports whether the item found a place. The grenade is then looked up in
            // the storages by its record type rather than kept from the factory call.
            Assert.True(player.CreatureData.Inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("frag_grenade")));
            BasePickupItem grenade = player.CreatureData.Inventory.Storages.SelectMany(s => s.Items).First(i => i.Is<GrenadeRecord>());
            errors += Game.CaptureErrors(() =>
            {
                // The target is the thrower's own cell, so the blast centre is the player's
                // position and distances to the monsters are measured from there.
                FirearmSystem.ThrowGrenade(Dungeon.Get<MapGrid>(), Dungeon.Get<MapRenderer>(), player, new BallisticPath(), grenade, at);
                Game.Run("frames 60");
                // The fuse burns out on the grenade's own turn.
                Game.Run("key Space", "frames 60");
            });

            // The thrower stood at distance 0, so their health must drop too.
            Assert.True(player.CreatureData.Health.Value < playerHealth, "the thrower stood in the blast");
            Assert.True(near.CreatureData.Health.Value < nearHealth, "the one beside was not hurt");
            // Exact equality: the far monster must take no damage at all.
            Assert.Equal(farHealth, far.CreatureData.Health.Value);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AStrongFireSpreadsToNeighbouringCellsAndSetsTheOneStandingInItBurning()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            CellPosition at = player.CreatureData.Position;
            FireController fire = Dungeon.Get<FireController>();
            int health = player.CreatureData.Health.Value;

            // With propagate off, exactly one cell is lit at first, which Assert.Single confirms
            // before any turn passes.
            fire.AddFire(at, EFireType.StrongFire, propagate: false);
            Assert.Single(fire.FireInCells);
            // Burning is checked before any turn is passed: standing in the new fire sets it at
            // once.
            Assert.True(player.CreatureData.EffectsController.HasAnyEffect<BurningEffect>());
            errors += Game.CaptureErrors(() =>
            {
                // Four turns are passed, each one a Space key with 20 frames for it to play out.
                for (int i = 0; i < 4; i++)
                {
                    Game.Run("key Space", "frames 20");
                }
            });

            Assert.True(fire.FireInCells.Count > 1, "the fire did not spread");
            // No burning cell may lie more than 4 cells (in the larger axis) from the origin, the
            // same as the four turns passed.
            Assert.All(fire.FireInCells, f => Assert.True(Math.Max(Math.Abs(f.pos.X - at.X), Math.Abs(f.pos.Y - at.Y)) <= 4));
            // Fire may only stand on floor cells, never on walls.
            Assert.All(fire.FireInCells, f => Assert.Equal(MapCellType.Floor, Dungeon.Get<MapGrid>().GetCell(f.pos).Type));
            Assert.True(player.CreatureData.Health.Value < health, "the fire did not burn");
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void OneBurningAwayFromFireSpreadsNoneWhenTheSpreadChanceIsSetToNone()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            FireController fire = Dungeon.Get<FireController>();
            int health = player.CreatureData.Health.Value;
            // With the chance set to 0, burning without fire underfoot must leave the fire list
            // empty after four turns.
            Data.Global.BurningCreatureSpawnFireChance = 0f;

            // Set burning as an overheating weapon sets its holder, with no fire under them.
            player.CreatureData.EffectsController.Add(new BurningEffect(5));
            errors += Game.CaptureErrors(() =>
            {
                for (int i = 0; i < 4; i++)
                {
                    Game.Run("key Space", "frames 20");
                }
            });

            Assert.True(player.CreatureData.Health.Value < health, "the burning did not burn");
            Assert.Empty(fire.FireInCells);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AMeleeBlowHurtsTheOneBesideOnARaidAndNotOnAVisit()
        {
            // A plain visit, not a raid, so the first blow must do no harm.
            string errors = RaidStartTests.StartStationVisit();
            Player player = Dungeon.Get<Creatures>().Player;
            Monster raider = Spawn(FreeFloor(player.CreatureData.Position, 1, 1));
            CellPosition at = raider.CreatureData.Position;
            int health = raider.CreatureData.Health.Value;
            Assert.True(player.CreatureData.Inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("knife_combat")));

            player.MeleeAttack(at.X, at.Y, raider, true);
            // Health is unchanged on the visit even with the knife equipped.
            Assert.Equal(health, raider.CreatureData.Health.Value);

            Dungeon.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
            errors += Game.CaptureErrors(() =>
            {
                // A blow can miss, so up to ten blows are tried, stopping at the first one that
                // lowers health.
                for (int i = 0; i < 10 && raider.CreatureData.Health.Value == health; i++)
                {
                    player.MeleeAttack(at.X, at.Y, raider, true);
                }
            });
            Assert.True(raider.CreatureData.Health.Value < health, "ten blows missed");
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnAmputatedArmDropsItsWeaponAndCannotBeAmputatedTwice()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            Inventory inventory = player.CreatureData.Inventory;
            BasePickupItem knife = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("knife_combat");
            Assert.True(inventory.TakeOrEquip(knife));
            Assert.Same(knife, inventory.PrimarySlot.First);
            // The four dungeon services are gathered once so both Amputate calls receive the same
            // ones.
            var args = (Dungeon.Get<MagnumProgression>(), Dungeon.Get<MapRenderer>(), Dungeon.Get<MapGrid>(), Dungeon.Get<ItemsOnFloor>());

            bool done = false;
            // The result is kept in a local because the call runs inside the error-capturing
            // lambda.
            errors += Game.CaptureErrors(() => done = AmputationSystem.Amputate(args.Item1, args.Item2, args.Item3, args.Item4, player, "human_arm_right", "lacer", 0f));
            Assert.True(done);
            // Only the right arm is listed as amputated.
            Assert.Equal(new[] { "human_arm_right" }, AmputationSystem.GetAmputatedSlots(player.CreatureData.EffectsController));
            Assert.True(player.CreatureData.EffectsController.HasAnyEffect<WoundEffectArmUnavailable>());
            Assert.True(inventory.PrimarySlot.Empty);
            // The knife from the lost arm lies in the floor storage of the player's own cell.
            Assert.Contains(knife, Dungeon.Get<ItemsOnFloor>().Get(player.CreatureData.Position).Storage.Items);

            // A second amputation of the same slot must return false.
            Assert.False(AmputationSystem.Amputate(args.Item1, args.Item2, args.Item3, args.Item4, player, "human_arm_right", "lacer", 0f));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void WaterFromABlastWetsTheCellsWithinItsRadiusAndPutsOutTheFireThere()
        {
            string errors = StartRaid();
            // The fire is set 2 to 3 cells from the player, so the water blast is away from the
            // player's cell.
            CellPosition at = FreeFloor(Dungeon.Get<Creatures>().Player.CreatureData.Position, 2, 3);
            MapGrid grid = Dungeon.Get<MapGrid>();
            FireController fire = Dungeon.Get<FireController>();
            fire.AddFire(at, EFireType.StrongFire, propagate: false);

            errors += Game.CaptureErrors(() =>
            {
                // The parameters are built by hand with a radius of 1 and water as the liquid. No
                // explosion record is used.
                var water = new ExplosionEntity.ExplosionParameters { Radius = 1, PropagateLiquid = true, LiquidType = LiquidType.Water };
                // InsertNext queues the explosion as the next turn; the Space key in the script
                // then lets it act.
                Dungeon.Get<TurnController>().InsertNext(SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(at, water));
                Game.Run("frames 30", "key Space", "frames 30");
            });

            Assert.False(fire.HasFire(at));
            Assert.Equal(LiquidType.Water, grid.GetCell(at).LiquidType);
            Assert.True(grid.GetCell(at).LiquidLevel > 0);
            // Every cell on the map is scanned. A water cell more than 1 cell from the centre
            // fails. For a centre at (10,10), water at (11,9) passes, while water at (12,10) fails
            // with "water at 12;10".
            for (int x = 0; x < grid.MaxWidth; x++)
            {
                for (int y = 0; y < grid.MaxHeight; y++)
                {
                    MapCell cell = grid.GetCell(x, y);
                    bool wet = cell.LiquidLevel > 0 && cell.LiquidType == LiquidType.Water;
                    Assert.True(!wet || Math.Max(Math.Abs(x - at.X), Math.Abs(y - at.Y)) <= 1, $"water at {x};{y}");
                }
            }
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheBarrierImplantsAbilityUsedFromItsWindowRaisesTheBarrierAndItsCooldownRefusesASecondUse()
        {
            // The implant is fitted on the ship while the mercenary is at the arsenal.
            string errors = RaidStartTests.StartStationVisit(atArsenal: () =>
            {
                // This callback runs while the mercenary is at the arsenal. The implant is first
                // put in the ship's first cargo storage, then fitted to the ranger from that
                // cargo.
                var space = SingletonMonoBehaviour<SpaceGameMode>.Instance;
                ItemStorage cargo = space.Get<MagnumCargo>().ShipCargo[0];
                BasePickupItem implant = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("ethereal_barrier");
                cargo.AddItemAndReshuffleOptional(implant);
                AugmentationSystem.Implant(space.Get<Mercenaries>().Get("merc_ranger"), implant, cargo, space.Get<PerkFactory>());
            });
            // The visit becomes a raid so the ability may be used.
            Dungeon.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
            Player player = Dungeon.Get<Creatures>().Player;
            EffectsController effects = player.CreatureData.EffectsController;
            Assert.False(effects.HasAnyEffect<EtherealBarrierBuff>());

            // J opens the implants window; clicking its panel uses the ability.
            errors += Game.CaptureErrors(() => Game.Run("key J", "frames 2", "click ActiveImplantPanel(Clone)", "frames 10"));
            // The barrier buff's value is 10 and one action point has been spent.
            Assert.Equal(10, effects.First<EtherealBarrierBuff>().Value);
            Assert.Equal(1, player.ActionPointsProcessed);
            // Using the ability closes the window.
            Assert.False(UI.IsShowing<ActiveImplantsWindow>());

            // Its window shows the cooldown, and a click there uses nothing.
            errors += Game.CaptureErrors(() => Game.Run("key J", "frames 2"));
            // The screen must show the cooldown text, formatted with the cooldown the ability
            // system reports for this implant.
            Assert.Contains(Localization.Get("ui.magnum.tradeshuttle.cooldown").SafeFormat(ActiveAbilitySystem.GetCurrentCooldown(player.CreatureData, "ethereal_barrier")), Game.Screen());
            errors += Game.CaptureErrors(() => Game.Run("click ActiveImplantPanel(Clone)", "frames 10"));
            // Still one action point: the click during cooldown did nothing.
            Assert.Equal(1, player.ActionPointsProcessed);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnIncendiaryGrenadeThrownFromTheVestSetsTheCellsWhereItLandsBurning()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            Inventory inventory = player.CreatureData.Inventory;
            FireController fire = Dungeon.Get<FireController>();
            // The target is 4 cells away in the larger axis.
            CellPosition at = FreeFloor(player.CreatureData.Position, 4, 4);
            // The vest is equipped first so the grenade goes into its storage.
            Assert.True(inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("vest_light")));
            Assert.True(inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("incendiary_grenade")));
            // The grenade must land in the vest's first slot, which the Alpha1 key below throws
            // from.
            Assert.Equal("incendiary_grenade", inventory.VestStore.GetItemByIndex(0).Id);
            Assert.Empty(fire.FireInCells);

            // Alpha1 picks the vest item, the cell command points the cursor at the target, and
            // Mouse0 throws.
            errors += Game.CaptureErrors(() => Game.Run("key Alpha1", "frames 2", $"cell {at.X} {at.Y}", "key Mouse0", "frames 60"));
            // The first vest slot is empty after the throw.
            Assert.Null(inventory.VestStore.GetItemByIndex(0));
            Assert.NotEmpty(fire.FireInCells);
            // Within the blast's radius of where it landed, a throw falling short or long by a cell or two.
            Assert.All(fire.FireInCells, f => Assert.True(Math.Max(Math.Abs(f.pos.X - at.X), Math.Abs(f.pos.Y - at.Y)) <= 4, $"fire at {f.pos}"));
            // The thrower's own cell must not be lit.
            Assert.False(fire.HasFire(player.CreatureData.Position));

            // Part of its fire burns strong and, over the turns after, spreads past the cells the blast lit.
            var lit = fire.FireInCells.Select(f => f.pos).ToList();
            errors += Game.CaptureErrors(() =>
            {
                // Up to 12 turns are passed, stopping as soon as any burning cell lies outside the
                // first lit set.
                for (int i = 0; i < 12 && fire.FireInCells.All(f => lit.Contains(f.pos)); i++)
                {
                    Game.Run("key Space", "frames 20");
                }
            });
            Assert.Contains(fire.FireInCells, f => !lit.Contains(f.pos));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AThirdCorpseOnOneCellMakesAPileAndThePlayerStillMoves()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            // The corpse cell is 2 cells from the player.
            CellPosition at = FreeFloor(player.CreatureData.Position, 2, 2);
            errors += Game.CaptureErrors(() =>
            {
                // Each raider killed from the console on the same cell.
                for (int i = 0; i < 3; i++)
                {
                    // Each pass spawns a raider on the same cell and then kills it from the
                    // console.
                    Spawn(at);
                    // BackQuote opens the console, kill_cursor acts on the cursor's cell, and the
                    // second BackQuote closes it. 60 frames let the death play out.
                    Game.Run($"cell {at.X} {at.Y}", "key BackQuote", "frames 2", "type kill_cursor", "key Return", "key BackQuote", "frames 60");
                }
            });

            // Exactly one obstacle stands on the cell, and it must carry the pile component.
            MapObstacle pile = Assert.Single(Dungeon.Get<MapObstacles>().Obstacles, o => o.Position.Equals(at));
            Assert.True(pile.HasComponent<CorpsePile>());
            // Clicking the pile's cell moves the player there, with 120 frames to walk.
            errors += Game.CaptureErrors(() => Game.Run($"cell {at.X} {at.Y}", "key Mouse0", "frames 120"));
            // The player ends on the pile's cell, so the pile does not block the way.
            Assert.Equal(at, player.CreatureData.Position);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ThePistolsHitEstimateForACellRoundAWallCornerIsNone()
        {
            string errors = StartRaid();
            Player player = Dungeon.Get<Creatures>().Player;
            Assert.True(player.CreatureData.Inventory.TakeOrEquip(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("pistol_p9")));
            // On the visit's map a room's first row (y 23) runs along a wall; the cell below its far end, before a door,
            // lies round the wall's corner from the row's other end.
            var from = new CellPosition(13, 23);
            var to = new CellPosition(19, 22);
            // The wall at (17,22) stands between the two cells.
            Assert.Equal(MapCellType.Wall, Dungeon.Get<MapGrid>().GetCell(17, 22).Type);

            // The console stays open for both commands: tp_cursor moves the player to the first
            // cell, then calc_hit_chance runs with the cursor on the second.
            errors += Game.CaptureErrors(() => Game.Run("key BackQuote", "frames 2", $"cell {from.X} {from.Y}", "type tp_cursor", "key Return",
                $"cell {to.X} {to.Y}", "type calc_hit_chance", "key Return"));
            Assert.Equal(from, player.CreatureData.Position);
            // The console echoes the command after "$ ", and the line after it must read 0/1.
            Assert.Contains("$ calc_hit_chance" + Environment.NewLine + "0/1", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        /// <summary>
        /// Read again on each use, so it always returns the current singleton instance.
        /// </summary>
        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        /// <summary>A station visit turned into a raid (a visit is peaceful), with the random rules seeded.</summary>
        private static string StartRaid()
        {
            // Errors from startup are returned so the caller can add later ones to them.
            string errors = RaidStartTests.StartStationVisit();
            Dungeon.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
            return errors;
        }

        /// <summary>A free floor cell at a distance (in the larger of the two axes) within the bounds.</summary>
        private static CellPosition FreeFloor(CellPosition from, int min, int max)
        {
            MapGrid grid = Dungeon.Get<MapGrid>();
            // Rings are searched outward from min to max. For each distance d, a square of side
            // 2d+1 around the start is scanned.
            for (int d = min; d <= max; d++)
            {
                for (int x = from.X - d; x <= from.X + d; x++)
                {
                    for (int y = from.Y - d; y <= from.Y + d; y++)
                    {
                        // GetCell may return null off the map; the null check below skips those
                        // cells.
                        MapCell cell = grid.GetCell(x, y);
                        // Only cells exactly d away count, so inner cells already rejected at
                        // smaller d are not taken again. They must be floor, must not block
                        // passage and must hold no creature. From (5,5) with min 1, the first cell
                        // checked is (4,4).
                        if (Math.Max(Math.Abs(x - from.X), Math.Abs(y - from.Y)) == d && cell != null && cell.Type == MapCellType.Floor
                            && !cell.IsObjBlockPass && Dungeon.Get<Creatures>().GetCreature(x, y) == null)
                        {
                            // The first match in x-then-y order is returned, so repeated calls on
                            // an unchanged map give the same cell.
                            return new CellPosition(x, y);
                        }
                    }
                }
            }
            // When no cell in the range qualifies, the method throws instead of returning a
            // default position.
            throw new InvalidOperationException($"no free floor {min}..{max} cells from {from}");
        }

        /// <summary>A creature of the mob class (a raider by default) brought in on the cell.</summary>
        internal static Monster Spawn(CellPosition position, string mobClass = "mob_raider")
        {
            // Internal so other test classes can spawn their own mob classes; the dungeon's
            // services are looked up on each call.
            return CreatureSystem.SpawnMonsterFromMobClass(Dungeon.Get<PerkFactory>(), Dungeon.Get<Difficulty>(), Dungeon.Get<Creatures>(),
                Dungeon.Get<RaidMetadata>(), Dungeon.Get<TurnController>(), mobClass, position);
        }
    }
}
