/*
 * Dungeon stage that shows Leah's greeting with the GodBuilders faction portrait when its first
 * checkpoint runs.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("IcePick", "stage3")]
    public class IcePick_stage3 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var playerFaction = _factions.Get(FactionIdCodes.GodBuilders);
            var factionDescriptor = playerFaction.Portrait;
            var contactMessage = Localization.Get("ui.dialog.icepick_stage3_leah_greeting");
            yield return ProcessShowTerminal(factionDescriptor, "ui.triggerdialog.leah", contactMessage);
        }
    }
}
