/*
 * A damage-over-time buff. At each turn start on an attached creature, it plays a damage fade and
 * adds _degenValue to health. It first marks wound damage as the death reason and sets the pain
 * threshold to ignore its next damage event. Stacked copies merge by summing their values and
 * averaging their durations.
 */
namespace MELLAFEN;

public class HealthDegenEffect : Buff, IEffectWithView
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

    public HealthDegenEffect()
    {
    }

    public HealthDegenEffect(int degen, int duration)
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
            _creature.Creature3dView.PlayDamageFade();
            // Both flags are set before health changes. IsIgnorePain makes the next
            // PainThreshold.OnDamageGained call clear the flag instead of adding pain.
            _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundDotDamage;
            _creature.CreatureData.PainThreshold.IsIgnorePain = true;
            _creature.CreatureData.Health.Value += _degenValue;
        }
    }

    public override void Merge(BaseEffect other)
    {
        HealthDegenEffect healthDegenEffect = other as HealthDegenEffect;
        _degenValue = UnityEngine.Mathf.RoundToInt(_degenValue + healthDegenEffect._degenValue);
        // Durations are averaged with rounding, so merging 3 and 4 gives RoundToInt(3.5) = 4.
        // OriginalDuration is reset to that merged value.
        Duration = UnityEngine.Mathf.RoundToInt(((float)Duration + (float)healthDegenEffect.Duration) / 2f);
        OriginalDuration = Duration;
    }
}
