/*
 * A timed red buff. At each turn start on an attached creature, it changes the pain threshold's
 * current level by _degenValue through ChangeCurrentLevel, which clamps the result to 0..MaxLevel.
 * Stacked copies merge by summing values and averaging durations.
 */
namespace MELLAFEN;

public class PainAmplifierEffect : Buff, IEffectWithView
{
    [Save]
    private int _degenValue;

    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => true;

    public bool BlinkOnChange => true;

    public int DegenValue => _degenValue;

    public PainAmplifierEffect()
    {
    }

    public PainAmplifierEffect(int degen, int duration)
    {
        _degenValue = degen;
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
            // Unlike OnDamageGained, this path skips the stun and relaxant checks and the damage
            // multipliers. It is clamped, so it can reach MaxLevel but never exceed it.
            _creature.CreatureData.PainThreshold.ChangeCurrentLevel(_degenValue);
        }
    }

    public override void Merge(BaseEffect other)
    {
        PainAmplifierEffect painAmplifierEffect = other as PainAmplifierEffect;
        _degenValue = UnityEngine.Mathf.RoundToInt(
            (float)(_degenValue + painAmplifierEffect._degenValue)
        );
        // Averaged durations round half to even, so 3 and 6 give RoundToInt(4.5) = 4.
        Duration = UnityEngine.Mathf.RoundToInt(
            ((float)Duration + (float)painAmplifierEffect.Duration) / 2f
        );
        OriginalDuration = Duration;
    }
}
