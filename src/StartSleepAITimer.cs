/*
 * AI timer for starting sleep that, on entering, sets APLeft to the monster's action points times
 * a random factor between the preset's MinStartSleepTime and MaxStartSleepTime.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StartSleepAITimer : AITimer
    {
        public override AITimerType TimerType => AITimerType.StartSleep;

        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            APLeft = _behaviour.Monster.GetActualActionPoints() * Random.Range(
                _behaviour.AiPreset.MinStartSleepTime, _behaviour.AiPreset.MaxStartSleepTime);
        }
    }
}
