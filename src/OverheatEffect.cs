/*
 * A red-viewed timed buff holding a float Value. It runs base processing on every action point
 * with a creature attached, not only at turn start.
 */
namespace MELLAFEN;

public class OverheatEffect : Buff, IEffectWithView
{
    [Save]
    public float Value { get; private set; }

    /// <summary>
    /// Displays one less than Duration with a floor of 1, so Duration 5 shows 4 and Duration 1
    /// shows 1.
    /// </summary>
    public float ViewValue => UnityEngine.Mathf.Max((float)(Duration - 1), 1f);

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => true;

    public bool BlinkOnChange => false;

    public OverheatEffect()
    {
    }

    public OverheatEffect(float value, int duration)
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
        OverheatEffect overheatEffect = other as OverheatEffect;
        // Merge rounds the summed Value to an integer, so 1.2 + 1.2 becomes 2. Durations add minus
        // one, so 2 and 2 give 3.
        Value = UnityEngine.Mathf.RoundToInt(Value + overheatEffect.Value);
        Duration = UnityEngine.Mathf.RoundToInt(
            (float)(Duration + overheatEffect.Duration - 1)
        );
        OriginalDuration = Duration;
    }
}
