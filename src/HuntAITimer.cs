/*
 * Keeps a pursuit memory in action points. Entry fills APLeft from the preset's HuntMemory scaled
 * by _qmorphos.Now.HuntMemoryMult. Each tick on a targeting state refills it while the target is
 * seen or under endless hunt, and otherwise counts it down.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Timer that resets when target is seen. Causes monster to follow the target until timer is done
    /// </summary>
    public class HuntAITimer : AITimer
    {
        [Inject(false)]
        private QmorphosController _qmorphos;
        public override AITimerType TimerType => AITimerType.Hunt;

        private AiBehaviour _aiBehaviour;
        private AiPresetRecord _aiPreset;

        public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _aiBehaviour = behaviour;
            _aiPreset = behaviour.AiPreset;
        }

        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            // The cast truncates before multiplying by AP: HuntMemory 3 and multiplier 1.5 give
            // (int)4.5 = 4, so 2 action points yield 8.
            APLeft = _behaviour.Monster.GetActualActionPoints() * (int) (_aiPreset.HuntMemory * _qmorphos.Now.HuntMemoryMult);
        }

        public override void ProcessAfterState(AIState aiState)
        {
            if (!(aiState is IHasTargetState targetState))
            {
                return;
            }

            var ignoreEndlessHunt = aiState is IIgnoreEndlessHunt;
            // && binds before ||, so states marked IIgnoreEndlessHunt, such as Panic and
            // Surrender, still count down under endless hunt unless the target is seen.
            if (targetState.IsTargetSeen || _aiBehaviour.IsEndlessHunt && !ignoreEndlessHunt)
            {
                // reset, if seen; or if forced infinite hunt
                APLeft = _behaviour.Monster.GetActualActionPoints() * (int) (_aiPreset.HuntMemory * _qmorphos.Now.HuntMemoryMult);
            }
            else
            {
                DecreaseTimer();
            }
        }
    }
}
