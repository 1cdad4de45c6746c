/*
 * Shows one terminal message from the raid's victim faction when the first Ruins stage starts. The
 * faction's portrait and localized name label the message.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN;

[Scenario("RuinsOfAncientBramfaturas", "stage1")]
public class RuinsOfABrams_stage1 : BaseDungeonScenario
{
    [Checkpoint(0)]
    private IEnumerator StartScenario()
    {
        var raid = _missions.Get(_raidMetadata);
        var victim = _factions.Get(raid.VictimFactionId);
        var comment = string.Format(Localization.Get("ui.dialog.ruins1_realware"));
        yield return ProcessShowTerminal(victim.Portrait, $"faction.{victim.Id}.name", comment);
    }
}
