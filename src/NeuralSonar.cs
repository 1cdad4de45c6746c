/*
 * A timed buff that stores a radius in Value. Its base processing runs only at turn start on an
 * attached creature.
 */
namespace MELLAFEN;

public class NeuralSonar : Buff
{
    [Save]
    public int Value { get; private set; }

    public NeuralSonar()
    {
    }

    public NeuralSonar(int duration, int radius)
    {
        Duration = duration;
        OriginalDuration = duration;
        Value = radius;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
        }
    }
}
