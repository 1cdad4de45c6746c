/*
 * Dungeon stage that opens with a single terminal greeting, using the Edith Domina portrait record
 * and a fixed localized name key.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("StandStones", "stage2")]
    public class StandStone_stage2 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var portrait = Data.Portraits.GetRecord("char_edith_domina").ContentDescriptor as PortraitDescriptor;
            string name = "monster.quest_edith_domina_female.name";
            yield return ProcessShowTerminal(portrait, name, Localization.Get("ui.dialog.standStone_stage2_greeting"));
        }
    }
}
