/*
 * A timed buff holding a damage multiplier. At each turn start on an attached creature, it deals
 * Dot damage when Dot is positive, then runs base processing.
 */
namespace MELLAFEN;

public class MassacreDance : Buff
{
    [Save]
    public float DamageMult { get; private set; }

    [Save]
    private int Dot { get; set; }

    public MassacreDance()
    {
    }

    public MassacreDance(int duration, float damageMult, int dot)
    {
        DamageMult = damageMult;
        Dot = dot;
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            // The death reason is set before health drops, so a kill from this tick is attributed
            // to wound damage. A zero or negative Dot does nothing.
            if (Dot > 0)
            {
                _creature.Creature3dView.PlayDamageFade();
                _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundDotDamage;
                _creature.CreatureData.Health.Value -= Dot;
            }

            base.ProcessActionPoint();
        }
    }
}
