/*
 * A timed buff holding an ammo amount, stored as a float but built from an int. It runs base
 * processing on every action point with a creature attached.
 */
namespace MELLAFEN;

public class RampUpShotEffect : Buff, IEffectWithView
{
    [Save]
    public float AmmoValue { get; private set; }

    /// <summary>
    /// Shows Duration minus one with a floor of 1, so Duration 3 shows 2.
    /// </summary>
    public float ViewValue => UnityEngine.Mathf.Max((float)(Duration - 1), 1f);

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => false;

    public RampUpShotEffect()
    {
    }

    public RampUpShotEffect(int ammoValue, int duration)
    {
        AmmoValue = ammoValue;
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
        RampUpShotEffect rampUpShotEffect = other as RampUpShotEffect;
        // Ammo amounts are summed and rounded to an integer. Durations combine as the sum minus
        // one, so 2 and 5 give 6, and OriginalDuration is reset to match.
        AmmoValue = UnityEngine.Mathf.RoundToInt(AmmoValue + rampUpShotEffect.AmmoValue);
        Duration = UnityEngine.Mathf.RoundToInt(
            (float)(Duration + rampUpShotEffect.Duration - 1)
        );
        OriginalDuration = Duration;
    }
}
