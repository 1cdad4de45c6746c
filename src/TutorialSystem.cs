/*
 * Shows one-time tutorial hints during dungeon play. Update checks the player's inventory, hunger,
 * equipment and effects on dungeon ticks during the player's turn. CheckPuddlesAndJammerTriggers
 * scans a square around a position for seen toxic puddles and jammers. Both paths go through
 * ShowTutorialMessage, which shows the narrative screen and marks the trigger passed, so each hint
 * appears at most once.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class TutorialSystem
    {
        /// <summary>
        /// Runs every dungeon tick but acts only while the living player holds the turn. Conditions
        /// that stay true keep calling ShowTutorialMessage, which returns early once the trigger
        /// has passed.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Dungeon)]
        public static void Update(TurnController turnController, Creatures creatures, Missions missions, StoryTriggers storyTriggers, RaidMetadata raidMetadata)
        {
            var player = creatures.Player;
            if (turnController.CurrentProcessable != player)
            {
                return;
            }

            if (player.CreatureData.Health.Dead)
            {
                return;
            }
            var inventory = player.CreatureData.Inventory;
            var starvation = player.CreatureData.Starvation;
            var effects = player.CreatureData.EffectsController;

            if (inventory.ContainsItemOfType<DatadiskRecord>())
            {
                ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.pickup_dataidsk");
            }
            if (starvation.CurrentLevel == 0)
            {
                ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.zero_starvation");
            }
            if (inventory.CurrentWeapon != null)
            {
                var breakable = inventory.CurrentWeapon.Comp<BreakableItemComponent>();
                var weapon = inventory.CurrentWeapon.Comp<WeaponComponent>();
                if (breakable.IsBroken)
                {
                    ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.broken_weapon");
                }
                // Only weapons that require ammo and have a CurrentAmmo of zero count; a weapon
                // without the ammo requirement never shows this hint.
                if (weapon.RequireAmmo && weapon.CurrentAmmo == 0)
                {
                    ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.no_ammo_in_weapon");
                }
            }
            if (!inventory.BackpackSlot.Empty && inventory.BackpackSlot.First.Comp<BreakableItemComponent>().IsBroken)
            {
                ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.broken_backpack");
            }
            if (!inventory.VestSlot.Empty && inventory.VestSlot.First.Comp<BreakableItemComponent>().IsBroken)
            {
                ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.broken_backpack");
            }
            // Every effect is checked, so an infection and a wound present together can both show
            // their hints in the same tick.
            foreach (var effect in effects.Effects)
            {
                if (effect is StatusEffect statusEffect && statusEffect.StatusEffectId.Equals("infectionEffect"))
                {
                    ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.receive_infection");
                }
                else if (effect is BodyPartWound)
                {
                    ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.receive_wound");
                }
            }
        }

        /// <summary>
        /// Scans every cell from pos - los to pos + los on both axes; for example, los 3 gives a 7
        /// by 7 square of 49 cells. Null cells are skipped. Returns early when hints are off or
        /// both triggers have already passed.
        /// </summary>
        public static void CheckPuddlesAndJammerTriggers(StoryTriggers storyTriggers, Missions missions, RaidMetadata raidMetadata, MapGrid mapGrid, MapObstacles mapObstacles, CellPosition pos, int los)
        {
            if (!SingletonMonoBehaviour<GameSettings>.Instance.TutorialHints) return;

            var minX = pos.X - los;
            var maxX = pos.X + los;
            var minY = pos.Y - los;
            var maxY = pos.Y + los;

            var puddlesChecked = storyTriggers.IsPassed("tutorial.toxic_paddle");
            var jammerChecked = storyTriggers.IsPassed("tutorial.jammer");
            
            if (jammerChecked && puddlesChecked) return;
            
            for (var x = minX; x <= maxX; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    var mapCell = mapGrid.GetCell(x, y);
                    if (mapCell != null && mapCell.isSeen)
                    {
                        if (!puddlesChecked && mapCell.LiquidLevel > 0 && mapCell.LiquidType == LiquidType.Toxic)
                        {
                            puddlesChecked = true;
                            ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.toxic_paddle");
                            // The inner break, together with the check after the inner loop, stops
                            // the whole scan at the first seen toxic cell.
                            break;
                        }
                    }
                }

                if (puddlesChecked) break;
            }

            if (!jammerChecked)
            {
                foreach (var obstacle in mapObstacles.Obstacles)
                {
                    if (obstacle.Jammer != null)
                    {
                        // Only the obstacle's first occupied cell decides whether a jammer counts
                        // as seen; the first such jammer shows the hint and ends the method.
                        var mapCell = mapGrid.GetCell(obstacle.OccupiedCells[0]);
                        if (mapCell != null && mapCell.isSeen)
                        {
                            ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.jammer");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the hint only when hints are enabled and the trigger has not yet passed. Inside
        /// the story mission Tutorial it returns without passing the trigger, so the hint can still
        /// appear later. A null portrait falls back to Data.JanePortrait.
        /// </summary>
        public static void ShowTutorialMessage(Missions missions, RaidMetadata raidMetadata, StoryTriggers triggers, string triggerId, PortraitDescriptor portraitDescriptor = null, string captionTag = "ui.triggerdialog.jane")
        {
            if (!SingletonMonoBehaviour<GameSettings>.Instance.TutorialHints || triggers.IsPassed(triggerId)) return;
            var m = missions.Get(raidMetadata);
            if (m != null && m.IsStoryMission && m.StoryId.Equals("Tutorial"))
            {
                return;
            }

            if (portraitDescriptor == null)
            {
                portraitDescriptor = Data.JanePortrait;
            }

            UI.Chain<NarrativeTextScreen>().Invoke(v =>
            {
                // The text comes from the localization tag that StoryTriggers.TriggerIdToTag maps
                // to triggerId.
                v.Configure(portraitDescriptor, captionTag, Localization.Get(StoryTriggers.TriggerIdToTag[triggerId]), null, true);
            }).Show();
            // Passing the trigger right after showing the screen keeps every hint to a single
            // appearance.
            triggers.Pass(triggerId);
        }
    }
}
