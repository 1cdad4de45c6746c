namespace MELLAFEN
{
    /// <summary>
    /// Extra damage that the attacker adds to the damage effects of the wounds a hit causes; the
    /// default value adds none. EffectFactory adds FractureDamage to move and action damage,
    /// DotDamage to per-turn and action point damage, and PhysicalWoundDamage to all four.
    /// </summary>
    public struct WoundBonus
    {
        public int FractureDamage;
        public int DotDamage;
        public int PhysicalWoundDamage;
    }
}
