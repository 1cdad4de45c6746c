/*
 * An endless effect tied to a wound slot that tracks WoundEffects by ID. Each ID goes into
 * SubEffects and also into either BonusEffects or PenaltyEffects. IDs are resolved back to effects
 * through _getEffect.First, and IDs that no longer resolve are skipped. Bonus effects can be
 * stripped on their own, or every tracked effect can be removed through a supplied controller.
 * When this effect itself is removed, its sub-effects are ended by making them finite with zero
 * duration.
 */
using System.Collections.Generic;

namespace MELLAFEN;

public class ImplicitAugEffect : BaseEffect
{
    [Save]
    private string _woundSlotId;

    [Save]
    private string _woundSlotPosition;

    public string WoundSlotId => _woundSlotId;

    public string WoundSlotPosition => _woundSlotPosition;

    [Save]
    public List<int> SubEffects { get; private set; } = new List<int>();

    [Save]
    public List<int> BonusEffects { get; private set; } = new List<int>();

    [Save]
    public List<int> PenaltyEffects { get; private set; } = new List<int>();

    public ImplicitAugEffect()
    {
    }

    public ImplicitAugEffect(string woundSlotId, string woundSlotPosition)
    {
        _woundSlotId = woundSlotId;
        _woundSlotPosition = woundSlotPosition;
        Endless = true;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null))
        {
            base.ProcessActionPoint();
        }
    }

    /// <summary>
    /// The ID goes into SubEffects and into exactly one of the bonus or penalty lists, so
    /// SubEffects holds the union of both.
    /// </summary>
    public void AddSubEffect(WoundEffect effect, bool isBonus)
    {
        SubEffects.Add(effect.ID);
        if (isBonus)
        {
            BonusEffects.Add(effect.ID);
        }
        else
        {
            PenaltyEffects.Add(effect.ID);
        }
    }

    public void RemoveBonusEffects()
    {
        // Removing from SubEffects while enumerating BonusEffects is allowed because a different
        // list is being iterated. Only resolved IDs leave SubEffects, and PenaltyEffects is
        // untouched.
        foreach (int bonusEffect in BonusEffects)
        {
            WoundEffect woundEffect = _getEffect.First(bonusEffect) as WoundEffect;
            if (woundEffect != null)
            {
                _creature.CreatureData.EffectsController.Remove(woundEffect);
                SubEffects.Remove(bonusEffect);
            }
        }

        BonusEffects.Clear();
    }

    /// <summary>
    /// Removes through the controller passed in rather than the creature's own. All three lists are
    /// emptied even when some IDs did not resolve.
    /// </summary>
    public void RemoveAllEffects(EffectsController effectsController)
    {
        foreach (int subEffect in SubEffects)
        {
            WoundEffect effect = _getEffect.First(subEffect) as WoundEffect;
            if (effect != null)
            {
                effectsController.Remove(effect);
            }
        }

        SubEffects.Clear();
        BonusEffects.Clear();
        PenaltyEffects.Clear();
    }

    public override void OnRemoved()
    {
        base.OnRemoved();
        CleanupSubEffects();
        SubEffects.Clear();
        BonusEffects.Clear();
        PenaltyEffects.Clear();
    }

    private void CleanupSubEffects()
    {
        foreach (int subEffect in SubEffects)
        {
            WoundEffect woundEffect = _getEffect.First(subEffect) as WoundEffect;
            if (woundEffect != null)
            {
                // Endless is turned off and Duration zeroed instead of removing the wound effects
                // from a controller. OnRemoved then clears the ID lists.
                woundEffect.Endless = false;
                woundEffect.Duration = 0;
            }
        }
    }
}
