/*
 * A timed, red, blinking buff that puts the creature in the Roots visual state and shows its
 * remaining duration. Base processing runs only at turn start on an attached creature.
 */
namespace MELLAFEN;

public class RootEffect : Buff, IEffectWithView, IEffectWithVisualState
{
    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => true;

    public bool BlinkOnChange => true;

    public CreatureVisualState CreatureVisualState => CreatureVisualState.Roots;

    public RootEffect()
    {
    }

    public RootEffect(int duration)
    {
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
