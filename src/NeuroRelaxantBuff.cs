/*
 * A timed buff holding a pain regen amount, with its remaining duration shown in the effect view.
 * Base processing runs only at turn start on an attached creature. PainThreshold.OnDamageGained
 * adds no pain while any of these buffs is present.
 */
namespace MELLAFEN;

public class NeuroRelaxantBuff : Buff, IEffectWithView
{
    [Save]
    public float PainRegen { get; private set; }

    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => false;

    public NeuroRelaxantBuff()
    {
    }

    public NeuroRelaxantBuff(float painRegenValue, int duration)
    {
        PainRegen = painRegenValue;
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
