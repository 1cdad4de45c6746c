/*
 * A timed buff holding a float Value. It runs base processing on every action point with a
 * creature attached, not only at turn start.
 */
namespace MELLAFEN;

public class OverclockEffect : Buff, IEffectWithView
{
    [Save]
    public float Value { get; private set; }

    /// <summary>
    /// Shows Duration minus one, never below 1, so Duration 4 shows 3 and Duration 1 or 0 shows 1.
    /// </summary>
    public float ViewValue => UnityEngine.Mathf.Max((float)(Duration - 1), 1f);

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => false;

    public OverclockEffect()
    {
    }

    public OverclockEffect(float value, int duration)
    {
        Value = value;
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null))
        {
            base.ProcessActionPoint();
        }
    }

    public override void Merge(BaseEffect other)
    {
        OverclockEffect overclockEffect = other as OverclockEffect;
        // Values are summed and rounded to a whole number on each merge, so 0.5 + 0.25 becomes 1.
        // Durations add minus one, so 3 and 4 give 6, and OriginalDuration follows.
        Value = UnityEngine.Mathf.RoundToInt(Value + overclockEffect.Value);
        Duration = UnityEngine.Mathf.RoundToInt(
            (float)(Duration + overclockEffect.Duration - 1)
        );
        OriginalDuration = Duration;
    }
}
