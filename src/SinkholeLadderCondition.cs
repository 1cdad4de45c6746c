/*
 * Decides whether the sinkhole ladder can be used. It is refused on story missions and once the
 * sinkhole-created trigger has passed. Before the gift trigger passes, it shows a denial dialog
 * voiced by the faction's agent and refuses. The first time all checks pass, it shows one more
 * narrative dialog and still refuses; every later call allows the ladder.
 */
namespace MELLAFEN
{
    public class SinkholeLadderCondition : LadderCondition
    {
        /// <summary>
        /// Not saved, so the first-pass dialog is tracked only for this instance.
        /// </summary>
        private bool _triggeredOnce;

        public override bool CanInteractLadder(StoryTriggers storyTriggers, Factions factions,
            Stations stations,
            RaidMetadata raidMetadata)
        {
            if (raidMetadata.RaidType == RaidType.StoryMission)
            {
                return false;
            }

            if (storyTriggers.IsPassed("sinkhole1_created"))
            {
                return false;
            }

            if (!storyTriggers.IsPassed("ksiomara_gift_activated"))
            {
                // The raid's station and its faction are assumed to resolve here.
                var station = stations.Get(raidMetadata.StationId);
                Faction faction = factions.Get(station.OwnerFactionId);

                // The speaker name key is built from the valid mob name tag of the faction's agent
                // creature.
                UI
                    .Chain<NarrativeTextScreen>()
                    .Invoke(v => v.Configure(faction.Portrait,
                        $"monster.{CreatureSystem.GetValidMobNameLocTag(faction.Record.AgentCreatureId, faction.Id)}.name",
                        Localization.Get("ui.dialog.sinkhole_ladder_denied")))
                    .Show(false);

                return false;
            }

            // The first call that gets this far shows the dialog and returns false, so the ladder
            // only works on a later call.
            if (!_triggeredOnce)
            {
                _triggeredOnce = true;
                UI
                    .Chain<NarrativeTextScreen>()
                    .Invoke(v => v.Configure(Data.JanePortrait,
                        "ui.triggerdialog.jane",
                        Localization.Get("ui.dialog.jane_sinkhole_find_ladder")))
                    .Show(false);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Failure needs no extra action, since the refusals above already show their own dialogs.
        /// </summary>
        public override void FailAction()
        {
        }
    }
}
