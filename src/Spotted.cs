/*
 * A timed marker effect whose base processing runs only at turn start, with no check for an
 * attached creature.
 */
namespace MELLAFEN;

public class Spotted : BaseEffect
{
    public Spotted()
    {
    }

    public Spotted(int duration)
    {
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (IsTurnStart)
        {
            base.ProcessActionPoint();
        }
    }
}
