/*
 * Keeps a phantom tied to its parent, which is the player or a creature looked up by unique ID. At
 * each turn start, if the parent is missing or dead, Duration is zeroed before base processing.
 * When this effect is removed from an attached creature, that creature's health is set to 0.
 */
namespace MELLAFEN;

public class Phantom : BaseEffect, IEffectWithVisualState
{
    [Inject(false)]
    private Creatures _creatures;

    [Save]
    public int ParentCreatureId { get; private set; }

    [Save]
    private bool _isPlayer;

    public CreatureVisualState CreatureVisualState => CreatureVisualState.Phantom;

    public Phantom()
    {
    }

    public Phantom(int duration, int parentCreatureId, bool isPlayer)
    {
        Duration = duration;
        OriginalDuration = duration;
        ParentCreatureId = parentCreatureId;
        _isPlayer = isPlayer;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            Creature creature = (!_isPlayer) ? CreatureSystem.GetCreatureByUniqueId(ParentCreatureId, _creatures) : _creatures.Player;
            if (creature == null || creature.CreatureData.Health.Dead)
            {
                // Zeroing happens before base processing, so that processing already sees the
                // ended duration.
                Duration = 0;
            }

            base.ProcessActionPoint();
        }
    }

    public override void OnRemoved()
    {
        base.OnRemoved();
        if (!(_creature == null))
        {
            _creature.CreatureData.Health.Value = 0;
        }
    }
}
