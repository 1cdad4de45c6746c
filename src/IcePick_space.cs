/*
 * Space-mode step that waits for the HUD and travel, then shows the CivilUnity faction's contact
 * message under the issahar title.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_IcePick", "")]
    public class IcePick_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator CivilUnityContact()
        {
            yield return WaitForHUDAndTravel();

            var civilUnityDescriptor = _factions.Get(FactionIdCodes.CivilUnity).Portrait;
            var contactMessage = string.Format(Localization.Get("ui.dialog.icepick_issahar_space"));
            yield return ProcessShowTerminal(civilUnityDescriptor, "ui.triggerdialog.issahar", contactMessage);
        }
    }
}
