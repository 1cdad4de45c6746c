/*
 * Applies to every Eradication location whose id contains "stage". Before the base scenario is
 * entered, it disallows the Baron and sets the minimum qmorphos level to 100.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Eradication", "any")]
    public class Eradication_any : BaseDungeonScenario
    {
        protected override IEnumerator ProcessScenario()
        {
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            yield return base.ProcessScenario();
        }
    }
}
