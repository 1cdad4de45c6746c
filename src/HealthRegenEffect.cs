/*
 * A healing-over-time buff. At each turn start on an attached creature, it passes RestoreValue to
 * Health.Restore. Stacked copies merge by summing their stored amounts and averaging their
 * durations.
 */
namespace MELLAFEN;

public class HealthRegenEffect : Buff, IEffectWithView
{
    [Save]
    private int _restoreValue;

    /// <summary>
    /// The stored amount is scaled by the creature's regen efficacy multiplier and rounded, so 10
    /// with a multiplier of 1.5 gives 15. With no creature attached, the raw stored amount is
    /// returned.
    /// </summary>
    public int RestoreValue =>
        _creature != null
            ? UnityEngine.Mathf.RoundToInt(
                (float)_restoreValue * _creature.CreatureData.GetRegenEfficacyMultiplier()
            )
            : _restoreValue;

    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => true;

    public HealthRegenEffect()
    {
    }

    public HealthRegenEffect(int restore, int duration)
    {
        _restoreValue = restore;
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
            int restoreValue = RestoreValue;
            _creature.CreatureData.Health.Restore(restoreValue);
        }
    }

    public override void Merge(BaseEffect other)
    {
        HealthRegenEffect healthRegenEffect = other as HealthRegenEffect;
        // Merge sums the unscaled stored amounts, so the multiplier is applied only when
        // RestoreValue is read. Durations are averaged, so 2 and 5 give RoundToInt(3.5) = 4.
        _restoreValue = UnityEngine.Mathf.RoundToInt(
            (float)(_restoreValue + healthRegenEffect._restoreValue)
        );
        Duration = UnityEngine.Mathf.RoundToInt(
            ((float)Duration + (float)healthRegenEffect.Duration) / 2f
        );
        OriginalDuration = Duration;
    }
}
