/*
 * A timed buff. At each turn start on an attached creature, it adds _restoreValue to the pain
 * threshold's current level through ChangeCurrentLevel, clamped to 0..MaxLevel. Stacked copies
 * merge by summing values and averaging durations.
 */
namespace MELLAFEN;

public class PainBlockerEffect : Buff, IEffectWithView
{
    [Save]
    private int _restoreValue;

    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => true;

    public int RestoreValue => _restoreValue;

    public PainBlockerEffect()
    {
    }

    public PainBlockerEffect(int restore, int duration)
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
            // This goes through the clamped ChangeCurrentLevel, not OnDamageGained, so no stun,
            // relaxant, IsIgnorePain or multiplier logic applies.
            _creature.CreatureData.PainThreshold.ChangeCurrentLevel(_restoreValue);
        }
    }

    public override void Merge(BaseEffect other)
    {
        PainBlockerEffect painBlockerEffect = other as PainBlockerEffect;
        _restoreValue = UnityEngine.Mathf.RoundToInt(
            (float)(_restoreValue + painBlockerEffect._restoreValue)
        );
        // Durations average with rounding, so 4 and 7 give RoundToInt(5.5) = 6. OriginalDuration
        // takes the merged value.
        Duration = UnityEngine.Mathf.RoundToInt(
            ((float)Duration + (float)painBlockerEffect.Duration) / 2f
        );
        OriginalDuration = Duration;
    }
}
