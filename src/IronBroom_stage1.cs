/*
 * Seeds the raid's custom stage, then at checkpoint 0 plays two terminal dialogs in sequence:
 * Issahar's opening under the CivilUnity portrait, then Jane's.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IronBroom", "stage1")]
    public class IronBroom_stage1 : BaseDungeonScenario
    {
        protected override IEnumerator ProcessScenario()
        {
            // This method is not an iterator, so the default "FindComputer" is set at call time,
            // before base.ProcessScenario() runs; a stage already stored in the metadata is kept.
            if (string.IsNullOrEmpty(_raidMetadata.CustomStage))
            {
                _raidMetadata.CustomStage = "FindComputer";
            }
            return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            var terminalPortrait = _factions.Get("CivilUnity").Portrait;
            string text = Localization.Get("ui.dialog.ironbroom_issahar_start");
            yield return ProcessShowTerminal(
                terminalPortrait, 
                "ui.triggerdialog.issahar", 
                text);
            
            var janePortrait = Data.JanePortrait;
            
            
            yield return ProcessShowTerminal(
                janePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.ironbroom_jane_start")
            );
        }
    }
}
