/*
 * A timed buff storing a dodge value, shown as remaining duration in a non-red, non-blinking view.
 * Base processing runs only at turn start on an attached creature and is skipped on other action
 * points.
 */
namespace MELLAFEN;

public class QuasiGeneratorBuff : Buff, IEffectWithView
{
    [Save]
    public float DodgeValue { get; private set; }

    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => false;

    public QuasiGeneratorBuff()
    {
    }

    public QuasiGeneratorBuff(float dodgeValue, int duration)
    {
        DodgeValue = dodgeValue;
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
        }
    }
}
