/*
 * AI timer for migration that, on entering, sets APLeft to the monster's action points times a
 * random factor between the preset's MinMigratePause and MaxMigratePause.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MigrationAITimer : AITimer
    {
        public override AITimerType TimerType => AITimerType.Migration;

        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            APLeft = _behaviour.Monster.GetActualActionPoints() * Random.Range(
                _behaviour.AiPreset.MinMigratePause, _behaviour.AiPreset.MaxMigratePause);
        }
    }
}
