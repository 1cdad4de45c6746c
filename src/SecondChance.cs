/*
 * An endless effect that revives the creature and makes it invulnerable when added. It turns
 * invulnerability off at the first turn start it processes, and the saved flag stops that from
 * repeating.
 */
namespace MELLAFEN;

public class SecondChance : BaseEffect
{
    [Save]
    private bool _invulDisabled;

    public SecondChance() => Endless = true;

    public override void OnAdded()
    {
        base.OnAdded();
        _creature.CreatureData.Health.Revive();
        _creature.CreatureData.Health.SetInvulnerability(true);
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart && !_invulDisabled)
        {
            _invulDisabled = true;
            _creature.CreatureData.Health.SetInvulnerability(false);
        }
    }
}
