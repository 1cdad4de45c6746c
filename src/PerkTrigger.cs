/*
 * Times a perk's cycle as an active phase of ActivePhaseDuration followed by a cooldown, both
 * counted down in one Duration that starts at their sum. The countdown runs at turn start, or on
 * every action point when built with isApDuration. Outside the active phase, the creature's
 * "ICDRecovery" perk parameter speeds it up. HasBeenActivatedThisPhase is set once the active
 * phase is seen and cleared once it is left, and the view is shown only during the active phase.
 */
using System;

namespace MELLAFEN;

public class PerkTrigger : BaseEffect, IEffectWithView
{
    [Save]
    private bool _isActionPointDuration;

    [Save]
    public string PerkIdWithoutGrades { get; private set; }

    [Save]
    public int ActivePhaseDuration { get; private set; }

    [Save]
    public bool HasBeenActivatedThisPhase { get; private set; }

    /// <summary>
    /// Shows the remaining active ticks. With active 2 and cooldown 3 (Duration 5), one tick leaves
    /// Duration 4, so the view shows 2 - 1 = 1.
    /// </summary>
    public float ViewValue => (float)(ActivePhaseDuration - Math.Abs(Duration - OriginalDuration));

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowSum;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => IsInActivePhase;

    public bool IsRedView => false;

    public bool BlinkOnChange => true;

    /// <summary>
    /// True while elapsed ticks are below ActivePhaseDuration. With 2, elapsed 0 and 1 are active
    /// and 2 onward is cooldown.
    /// </summary>
    public bool IsInActivePhase => OriginalDuration - Duration <= ActivePhaseDuration - 1;

    public PerkTrigger()
    {
    }

    public PerkTrigger(string perkIdWithoutGrades, int duration, int cooldown, bool isApDuration)
    {
        PerkIdWithoutGrades = perkIdWithoutGrades;
        ActivePhaseDuration = duration;
        Duration = duration + cooldown;
        OriginalDuration = Duration;
        _isActionPointDuration = isApDuration;
    }

    public override void ProcessActionPoint()
    {
        if (IsTurnStart || _isActionPointDuration)
        {
            int num = 0;
            // The bonus is checked before the decrement, so the tick that leaves the active phase
            // is a plain single step. Later cooldown ticks each remove 1 plus the bonus.
            if (_creature != null && !IsInActivePhase)
            {
                num = PerkSystem.GetPerkParameterSumInt(
                    _creature.CreatureData,
                    "ICDRecovery",
                    WeaponClass.None,
                    WeaponSubClass.None
                );
            }

            if (!Endless)
            {
                Duration -= 1 + num;
            }

            // Both flag checks use the phase after this tick's decrement.
            if (IsInActivePhase && !HasBeenActivatedThisPhase)
            {
                HasBeenActivatedThisPhase = true;
            }

            if (!IsInActivePhase && HasBeenActivatedThisPhase)
            {
                HasBeenActivatedThisPhase = false;
            }
        }
    }
}
