/*
 * Once the HUD and travel are ready, applies the effects of the activated gift: it caps Tezctlan
 * reputation, reveals the XiomaraMasks faction, and has RealWare capture the Sinkhole Oasis
 * station. It then shows the two pact dialogs and passes "ksiomara_orbit_3".
 */
using System.Collections;

namespace MELLAFEN;

[Scenario("Xiomara_GiftActivated", "")]
public class SpacemodeKsiomara_gift_received : BaseSpacemodeScenario
{
    [Checkpoint(0)]
    private IEnumerator EndOfStory()
    {
        yield return WaitForHUDAndTravel();
        
        var factionTezc = _factions.Get("Tezctlan");
        // Acts only as an upper limit: reputation 20 becomes -50, while -80 is left as it is.
        if (factionTezc.PlayerReputation > -50f)
        {
            factionTezc.PlayerReputation = -50f;
        }
        FactionSystem.RevealFaction(_factions, _missions, _stations, _travelMetadata, _spaceTime, 
            "XiomaraMasks", "LouhiCity", 50f);

        var stationSinkhole = _stations.Get("SinkholeOasis");
        StationSystem.CaptureStation(_stations, _spaceTime, _travelMetadata, _factions, stationSinkhole.Id, "RealWare");
        
        yield return ProcessShowTerminal(Data.KsiomaraPortrait, "ui.triggerdialog.ksiomara",
            Localization.Get("ui.dialog.ksiomara_pact_activated"));
        
        yield return ProcessShowTerminal(Data.TezctlanPortrait, "ui.triggerdialog.tezctlan",
            Localization.Get("ui.dialog.tezctlan_pact_activated"));
        // Passed last, after both dialogs. SpacemodeKsiomara_gift_received_backup uses this
        // trigger to tell whether the gift scenario still needs to run.
        _storyTriggers.Pass("ksiomara_orbit_3");
    }
}
