/*
 * Space-mode intro that shows the Tezctlan faction's localized stand-stones greeting in a terminal
 * under its portrait and faction name key.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Scenario("Intro_StandStones", "")]
    public class StandStone_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var faction = _factions.Get("Tezctlan");
            string text = Localization.Get("ui.dialog.standStone_space_greeting");
            yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", text);
        }
    }
}
