/*
 * Base for buffs; adds a saved permanence flag to BaseEffect.
 */
namespace MELLAFEN
{
    public class Buff : BaseEffect
    {
        [Save]
        public bool IsPermanent { get; private set; }
        public Buff() {}
    }
}
