/*
 * Applies to any WhatIsMine stage: after each action point, every current monster, including newly
 * spawned ones, is set to defense-only behaviour.
 */
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("WhatIsMine", "any")]
    public class WhatIsMine_defenseOnly : BaseDungeonScenario
    {
        public override void ProcessOnActionPointProcessed()
        {
            base.ProcessOnActionPointProcessed();

            foreach (Monster m in _creatures.Monsters)
            {
                m.Behaviour.DefenseOnly = true;
            }
        }
    }
}
