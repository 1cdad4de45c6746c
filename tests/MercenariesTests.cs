/*
 * Checks the ship's mercenary systems in a running game, each test starting from a fresh boot.
 * Most tests reach the space HUD through StartInSpace, then drive the game either with host
 * console commands (clicks, keys, hovers, frames) or by calling the systems directly with
 * singletons read from the space game mode. Timed states such as cloning and healing are checked
 * by setting the space clock and running frames, so the game's own update changes the state. The
 * Space and Mercenaries properties look the singletons up on each access, so they work only after
 * a boot has built a space game.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MELLAFEN.Tests
{
    public class MercenariesTests
    {
        [Fact]
        public void InARaidTheHealthScreenShowsTheMercenarysWoundOnItsSlot()
        {
            // The errors it returns are not checked by this test.
            RaidStartTests.StartStationVisit();
            Creature player = SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<Creatures>().Player;
            // The wound goes on the left arm, and the slot loop below expects only the slot of
            // type "Arm" to show wounds, so this body part must belong to that slot.
            WoundSystem.AddWound("human_arm_left", "wound_cut", player);
            Game.Run("frames 2");
            // A first wound brings its tutorial hint: read and closed.
            for (int i = 0; i < 3 && UI.IsShowing<NarrativeTextScreen>(); i++)
            {
                // The loop is bounded at three clicks so a hint that keeps showing cannot hang the
                // test.
                Game.Run("click _okButton", "frames 2");
            }

            // The HUD's health key opens the screen over the running raid.
            Game.Run("key H", "frames 2");
            Assert.Contains("[HealthScreen]", Game.Screen());
            // The health text must end in the maximum after a slash; with a maximum of 100, for
            // example, the screen must contain "/100 hp".
            Assert.Contains($"/{player.CreatureData.Health.MaxValue} hp", Game.Screen());
            WoundSlot[] slots = UI.Get<HealthScreen>().GetComponentsInChildren<WoundSlot>();
            // Assert.Equal compares in order, so the slots must come from the screen's children in
            // the order head, torso, arm, leg.
            Assert.Equal(new[] { "Head", "Torso", "Arm", "Leg" }, slots.Select(s => s.WoundSlotType));
            foreach (WoundSlot slot in slots)
            {
                // Three views of each slot must agree with this flag: its wound list, its fixation
                // flag, and one of the two body overlays being active.
                bool wounded = slot.WoundSlotType == "Arm";
                Assert.Equal(wounded, slot.BodyPartWounds.Any());
                Assert.Equal(wounded, slot.HasWoundsToFixate);
                Assert.Equal(wounded, slot.transform.Find("_woundedManPart").gameObject.activeSelf || slot.transform.Find("_woundedWomenPart").gameObject.activeSelf);
            }

            // The same key closes it again.
            Game.Run("key H", "frames 2");
            // The same H key toggles the screen, so a second press must close it.
            Assert.False(UI.IsShowing<HealthScreen>());
        }

        [Fact]
        public void FromTheShipACrewMemberTakesAClassAndTheAugmentationScreenShowsItsWoundSlots()
        {
            // Errors logged on the way are added up and checked for "Exception" at the end.
            string errors = StartInSpace();
            errors += Game.CaptureErrors(() =>
            {
                // The ship screen opens under its first-visit tutorial, read and closed.
                Game.Run("click _shipButton", "frames 3");
                // Up to ten tutorial messages are closed before the mercenaries button is clicked.
                for (int i = 0; i < 10 && UI.IsShowing<NarrativeTextScreen>(); i++)
                {
                    Game.Run("click _okButton", "frames 2");
                }
                Game.Run("click _mercenariesButton", "frames 3");
            });
            string list = Game.Screen();
            Assert.Contains("[MercenariesScreen]", list);
            Assert.Contains("_mercName: Ranger", list);
            Assert.Contains("_mercName: Medic", list);
            // At the start both crew members are without a class.
            Assert.Equal(2, Mercenaries.Values.Count(m => string.IsNullOrEmpty(m.MercClassId)));

            errors += Game.CaptureErrors(() => Game.Run("click _classIcon", "frames 2"));
            Assert.Contains("[SelectClassScreen]", Game.Screen());
            Assert.Contains("_mercClassCaption: Rifleman", Game.Screen());
            // The first class entry is chosen and then confirmed with the select button.
            errors += Game.CaptureErrors(() => Game.Run("click _button", "frames 2", "click _selectClassButton", "frames 3"));

            // Back in the list, the chosen member shows its class and holds the class perks.
            Assert.Contains("_mercClass: Rifleman", Game.Screen());
            Mercenary rifleman = Mercenaries.Values.Single(m => m.MercClassId == "class_rifleman");
            // The order is talent, rank, then the two basic class perks; the perk test below
            // relies on the aim perk sitting at index 2.
            Assert.Equal(new[] { "talent_marksman", "rank_0", "steady_aim_basic", "quick_reload_basic" }, rifleman.CreatureData.Perks.Select(p => p.PerkId));

            errors += Game.CaptureErrors(() => Game.Run("click _implantsIcon", "frames 3"));
            Assert.Contains("[AugmentationScreen]", Game.Screen());
            var screen = UI.Get<AugmentationScreen>();
            // The test does not choose which member the screen shows, so it reads the screen's
            // private _merc field and checks the name against that member.
            Mercenary shown = (Mercenary)typeof(AugmentationScreen).GetField("_merc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            Assert.Contains("_mercName: " + (shown.ProfileId == "merc_ranger" ? "Ranger" : "Medic"), Game.Screen());
            // Each body part of the screen stands for the member's own slot of that kind.
            foreach (WoundSlot slot in screen.GetComponentsInChildren<WoundSlot>())
            {
                // Each body part on the screen must be a key in the member's slot map and have the
                // slot type its data record gives.
                Assert.True(shown.CreatureData.WoundSlotMap.ContainsKey(slot.WoundSlotId), slot.WoundSlotType);
                Assert.Equal(slot.WoundSlotType, Data.WoundSlots.GetRecord(slot.WoundSlotId).SlotType);
            }
            Assert.Equal(4, screen.GetComponentsInChildren<WoundSlot>().Length);
            // Back on the screen on top, over the ship's, goes back to the list.
            errors += Game.CaptureErrors(() => Game.Run("click _backButton", "frames 2"));
            Assert.Contains("[MercenariesScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AMercenaryDatadiskInTheCargoHiresItsMercenaryWhoIsClonedOverTimeAndOnlyOnce()
        {
            // Two disks with the same id are placed so the second unlock can be shown to hire no
            // one.
            StartInSpace();
            var cargo = Space.Get<MagnumCargo>();
            BasePickupItem disk = ItemFactory.Instance.CreateForInventory("datadisk_merc_scout");
            BasePickupItem second = ItemFactory.Instance.CreateForInventory("datadisk_merc_scout");
            cargo.ShipCargo[0].AddItemAndReshuffleOptional(disk);
            cargo.ShipCargo[0].AddItemAndReshuffleOptional(second);

            // No frames run between the unlock and the checks, so the space clock has not moved.
            Unlock(disk);
            Mercenary scout = Mercenaries.Get("merc_scout");
            Assert.NotNull(scout);
            Assert.Contains("merc_scout", Mercenaries.UnlockedMercenaries);
            Assert.DoesNotContain(disk, cargo.ShipCargo[0].Items);
            Assert.Equal(MercenaryState.Cloning, scout.State);
            // The clone end time is the current space time plus the configured clone hours, read
            // from the same clock.
            Assert.Equal(Space.SpaceTime.Time.AddHours(Data.Global.CloneMercDurationInHours), scout.StateEndTime);

            // The same disk again finds its mercenary hired and stays in the cargo.
            Unlock(second);
            // Only one scout exists, and the second disk is left in the cargo.
            Assert.Single(Mercenaries.Values, m => m.ProfileId == "merc_scout");
            Assert.Contains(second, cargo.ShipCargo[0].Items);

            // One hour before the end a frame leaves the scout cloning; at exactly the end time
            // the state clears, so the end time itself counts as done.
            Space.SpaceTime.Time = scout.StateEndTime.AddHours(-1);
            Game.Run("frames 2");
            Assert.Equal(MercenaryState.Cloning, scout.State);
            Space.SpaceTime.Time = scout.StateEndTime;
            Game.Run("frames 2");
            Assert.Equal(MercenaryState.None, scout.State);
        }

        [Fact]
        public void TheCargoSlotsContextMenuFitsAnImplantAndUnlocksAMercenaryDatadisk()
        {
            string errors = StartInSpace();
            ItemStorage cargo = Space.Get<MagnumCargo>().ShipCargo[0];
            ImplantInCargo(cargo);
            cargo.AddItemAndReshuffleOptional(ItemFactory.Instance.CreateForInventory("datadisk_merc_scout"));
            // The augmentation screen is expected to open on this first member, since the implant
            // check reads its head slot.
            Mercenary merc = Mercenaries.Values[0];
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("click _shipButton", "frames 3");
                for (int i = 0; i < 10 && UI.IsShowing<NarrativeTextScreen>(); i++)
                {
                    Game.Run("click _okButton", "frames 2");
                }
                Game.Run("click _mercenariesButton", "frames 3", "click _implantsIcon", "frames 3");

                // The implant's cargo slot, hovered, shows its tooltip; the right button opens its menu.
                Assert.Contains("eflex Implant", Game.Run("hover " + Slot("implant_reflex"), "screen"));
                // Mouse1 is the right button, which opens the slot's context menu with the item's
                // caption.
                Assert.Contains("captionText: Implant", Game.Run("key Mouse1", "frames 2", "screen"));
                // The menu's first command fits the implant, which leaves the cargo and shows in
                // the member's head slot.
                Game.Run("click Command1", "frames 2");
                Assert.Equal(new[] { "implant_reflex" }, merc.CreatureData.WoundSlotMap["human_head"].InstalledImplants);
                Assert.False(cargo.ContainsItem("implant_reflex"));

                // A moment later, the disk's menu: Take, then Unlock datadisk.
                Assert.Contains("atadisk: Scout", Game.Run("frames 30", "hover " + Slot("datadisk_merc_scout"), "screen"));
                Assert.Contains("captionText: Unlock datadisk", Game.Run("key Mouse1", "frames 2", "screen"));
                Game.Run("click Command2", "frames 3");
            });
            Assert.Equal(MercenaryState.Cloning, Mercenaries.Get("merc_scout").State);
            Assert.False(cargo.ContainsItem("datadisk_merc_scout"));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void APerkLevelsUpOnlyOnceItsActionsFillItsExperienceAndARankNeverByActions()
        {
            StartInSpace();
            var perkFactory = Space.Get<PerkFactory>();
            Mercenary merc = Mercenaries.Values[0];
            // The class is applied directly, giving the member the rifleman perks, among them
            // steady_aim_basic.
            MercenarySystem.ApplyClassForMercenary(Space.Get<MagnumProjects>(), merc, "class_rifleman", perkFactory);
            Perk aim = merc.CreatureData.Perks.Single(p => p.PerkId == "steady_aim_basic");
            // Kept to check that a level-up adds exactly one upgrade.
            int upgrades = merc.CreatureData.UpgradePerksCount;
            // MaxExp must exceed one so the loop below runs and still leaves the perk one action
            // short.
            Assert.True(aim.MaxExp > 1);

            // The loop runs MaxExp - 1 times; with MaxExp 5, four shots leave the perk at 4 of 5
            // and not yet levelled.
            for (int i = 1; i < aim.MaxExp; i++)
            {
                PerkSystem.RaisePerkAction(PerkLevelUpActionType.ShotRangedWeapon, merc, perkFactory);
            }
            Assert.Contains(merc.CreatureData.Perks, p => p.PerkId == "steady_aim_basic");
            // Another kind of action does not count for it.
            PerkSystem.RaisePerkAction(PerkLevelUpActionType.OnWeaponReload, merc, perkFactory);
            Assert.Contains(merc.CreatureData.Perks, p => p.PerkId == "steady_aim_basic");

            // The last shot fills the experience, and the advanced perk takes the basic one's
            // place at index 2.
            PerkSystem.RaisePerkAction(PerkLevelUpActionType.ShotRangedWeapon, merc, perkFactory);
            Assert.DoesNotContain(merc.CreatureData.Perks, p => p.PerkId == "steady_aim_basic");
            Assert.Equal(2, merc.CreatureData.Perks.FindIndex(p => p.PerkId == "steady_aim_advanced"));
            Assert.Equal(upgrades + 1, merc.CreatureData.UpgradePerksCount);

            // A full rank stays as it is through actions, and without the battle experience
            // department its experience is thrown away after the mission.
            Perk rank = merc.CreatureData.RankPerk;
            // A rank filled to its maximum still keeps rank_0 when levelled by id.
            rank.AddExp(rank.MaxExp);
            PerkSystem.LevelUpPerkById(rank.PerkId, merc, perkFactory);
            Assert.Equal("rank_0", merc.CreatureData.RankPerk.PerkId);
            Assert.False(Space.Get<MagnumProgression>().HasBattleExpCondDepartment);
            // Without the battle experience department, the rank stays and its experience is reset
            // to zero.
            MercenarySystem.LevelUpRank(Space.Get<MagnumProgression>(), merc, perkFactory);
            Assert.Equal("rank_0", merc.CreatureData.RankPerk.PerkId);
            Assert.Equal(0, merc.CreatureData.RankPerk.CurrentExp);
        }

        [Fact]
        public void AnImplantTakesAFreeSocketAndWhenTheSlotIsFullTheOldestGoesBackToTheCargo()
        {
            StartInSpace();
            var cargo = Space.Get<MagnumCargo>().ShipCargo[0];
            var perkFactory = Space.Get<PerkFactory>();
            Mercenary merc = Mercenaries.Values[0];
            // The head slot starts with one socket, so a second implant finds it full.
            ImplantSocketData head = merc.CreatureData.WoundSlotMap["human_head"];
            Assert.Equal(1, head.TotalSockets);
            // Dodge is always read with the same argument so the values compare.
            float dodge = merc.CreatureData.GetDodge(1f);

            BasePickupItem first = ImplantInCargo(cargo);
            AugmentationSystem.Implant(merc, first, cargo, perkFactory);
            Assert.Equal(new[] { "implant_reflex" }, head.InstalledImplants);
            Assert.DoesNotContain(first, cargo.Items);
            Assert.True(merc.CreatureData.GetDodge(1f) > dodge);

            BasePickupItem second = ImplantInCargo(cargo);
            // The full slot keeps one reflex implant, and the one removed goes back to the cargo
            // as a separate, unexamined item; Assert.Single also proves exactly one is there.
            AugmentationSystem.Implant(merc, second, cargo, perkFactory);
            Assert.Equal(new[] { "implant_reflex" }, head.InstalledImplants);
            Assert.DoesNotContain(second, cargo.Items);
            BasePickupItem returned = Assert.Single(cargo.Items, i => i.Id == "implant_reflex");
            Assert.False(returned.ExaminedItem);

            // A slot without sockets takes none, and the implant stays in the cargo.
            cargo.Remove(returned);
            head.TotalSockets = 0;
            head.InstalledImplants.Clear();
            BasePickupItem third = ImplantInCargo(cargo);
            AugmentationSystem.Implant(merc, third, cargo, perkFactory);
            Assert.Empty(head.InstalledImplants);
            Assert.Contains(third, cargo.Items);
        }

        [Fact]
        public void BackOnTheShipWoundsAreClearedAndTheMercenaryHealsForTheirHoursBeforeTheNextRaid()
        {
            StartInSpace();
            Mercenary merc = Mercenaries.Values[0];
            // RestoreStateAfterMission works on a member coming back from a raid, so the state is
            // set to InRaid first.
            merc.State = MercenaryState.InRaid;
            merc.CreatureData.EffectsController.Add(new BodyPartWound("human_arm_left", "wound_cut", WoundCategory.Normal), false);
            merc.CreatureData.EffectsController.Add(new BodyPartWound("human_leg_right", "wound_fracture", WoundCategory.Normal), false);
            // Health is refilled so the healing time comes only from the two wounds.
            merc.CreatureData.Health.Reinitialize(merc.CreatureData.Health.MaxValue);
            DateTime now = Space.SpaceTime.Time;

            MercenarySystem.RestoreStateAfterMission(Space.SpaceTime, Space.Get<MagnumProgression>(), merc, Space.Get<Difficulty>(), Space.Get<PerkFactory>(), Space.Get<MagnumCargo>());
            Assert.DoesNotContain(merc.CreatureData.EffectsController, e => e is BodyPartWound);
            Assert.Equal(MercenaryState.Healing, merc.State);
            // Each wound adds RestoreMercWoundInHours, so two wounds end the healing at now plus
            // twice that.
            Assert.Equal(now.AddHours(2 * Data.Global.RestoreMercWoundInHours), merc.StateEndTime);

            // A minute before the end the member is still healing; at the end time a frame sets
            // the state to None.
            Space.SpaceTime.Time = merc.StateEndTime.AddMinutes(-1);
            Game.Run("frames 2");
            Assert.Equal(MercenaryState.Healing, merc.State);
            Space.SpaceTime.Time = merc.StateEndTime;
            Game.Run("frames 2");
            Assert.Equal(MercenaryState.None, merc.State);

            // A mercenary who came back unhurt and whole is ready at once.
            merc.State = MercenaryState.InRaid;
            // The first call cleared the wounds and health stayed full, so nothing remains to
            // heal.
            MercenarySystem.RestoreStateAfterMission(Space.SpaceTime, Space.Get<MagnumProgression>(), merc, Space.Get<Difficulty>(), Space.Get<PerkFactory>(), Space.Get<MagnumCargo>());
            Assert.Equal(MercenaryState.None, merc.State);
        }

        /// <summary>
        /// Read on each access, so it always gives the current space game mode.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        private static Mercenaries Mercenaries => Space.Get<Mercenaries>();

        private static void Unlock(BasePickupItem disk)
        {
            // Passes the space singletons the unlock needs, with the disk last.
            ItemInteractionSystem.UnlockDatadisk(Mercenaries, Space.SpaceTime, Space.Get<MagnumProjects>(), Space.Get<Statistics>(),
                Space.Get<MagnumCargo>(), Space.Get<Difficulty>(), Space.Get<PerkFactory>(), disk);
        }

        /// <summary>The slot showing the item, by the name the host's commands take.</summary>
        private static string Slot(string itemId)
        {
            // The search has no upper bound and relies on a slot that shows the item being
            // present.
            for (int n = 1; ; n++)
            {
                // The null-conditional makes an empty slot compare as null, which never matches an
                // item id.
                if (MELLAFEN.Host.HostConsole.Find($"ItemSlot(Clone)#{n}").GetComponent<ItemSlot>().Item?.Id == itemId)
                {
                    return $"ItemSlot(Clone)#{n}";
                }
            }
        }

        private static BasePickupItem ImplantInCargo(ItemStorage cargo)
        {
            // The implant is both placed in the cargo and returned, so a test can check where that
            // same object ends up.
            BasePickupItem implant = ItemFactory.Instance.CreateForInventory("implant_reflex");
            cargo.AddItemAndReshuffleOptional(implant);
            return implant;
        }

        /// <summary>
        /// Boots and starts a new game on the first slot with the default preset, through the
        /// intro to the space HUD. Returns what the game logged as errors on the way.
        /// </summary>
        private static string StartInSpace()
        {
            // A fresh boot gives a new save folder and the fixed seed, so each start is alike.
            Game.Boot();
            return Game.CaptureErrors(() =>
            {
                // 900 frames let the new game run through its intro before the HUD is checked.
                Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2",
                    "click _startBtn", "frames 900");
                // A space event may greet the start with its message: it is read and closed.
                for (int i = 0; i < 10 && UI.IsShowing<NarrativeTextScreen>(); i++)
                {
                    // Up to ten messages are closed so the HUD is on top for the check below.
                    Game.Run("click _okButton", "frames 2");
                }
                Assert.Contains("[SpaceHudScreen]", Game.Screen());
            });
        }
    }
}
