/*
 * Times a mutation that reverts after a set number of turns. At each turn start on an attached
 * creature, it counts Duration down itself. On reaching zero, it mutates the creature back and
 * clears Endless. KillAfterDurationEnd is only stored here.
 */
namespace MELLAFEN;

public class MutatedToQuasimorph : BaseEffect, IEffectWithView
{
    [Save]
    public bool KillAfterDurationEnd { get; private set; }

    public float ViewValue => Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => false;

    public bool BlinkOnChange => false;

    public MutatedToQuasimorph()
    {
    }

    public MutatedToQuasimorph(int duration, bool killAfterDurationEnd)
    {
        Endless = true;
        Duration = duration;
        OriginalDuration = duration;
        KillAfterDurationEnd = killAfterDurationEnd;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
            Duration--;
            // The exact-zero check fires once, so Duration 3 reverts on the third turn start.
            // Endless is cleared afterward, leaving the effect finite with Duration already at
            // zero.
            if (Duration == 0)
            {
                _creature.MutateBack();
                Endless = false;
            }
        }
    }
}
