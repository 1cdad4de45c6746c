/*
 * Saved list of the running scenarios, with lookup of the first scenario of a given type and a
 * Release that stops and destroys them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class Scenarios : IWrapTypeOnSave
    {
        [Save] public List<BaseScenario> Values = new List<BaseScenario>();

        /// <summary>
        /// Searches in list order and returns the first match, or null if there is none.
        /// </summary>
        public T First<T>() where T : BaseScenario
        {
            foreach (BaseScenario scenario in Values)
            {
                if (scenario is T Scenario)
                {
                    return Scenario;
                }
            }

            return null;
        }

        public void Release()
        {
            foreach (BaseScenario scenario in Values)
            {
                // Each scenario is stopped before it is destroyed, and the list is cleared
                // afterward.
                scenario.Stop();
                Object.Destroy(scenario);
            }

            Values.Clear();
        }
    }
}
