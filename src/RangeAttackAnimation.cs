/*
 * Declares a creature animation that adds nothing to its base class.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class RangeAttackAnimation : CreatureAnimation
    {
        
    }
}
