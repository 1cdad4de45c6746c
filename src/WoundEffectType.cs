namespace MELLAFEN
{
    /// <summary>
    /// Kind of a wound effect in the woundeffects table; Damage marks effects that hurt.
    /// </summary>
    public enum WoundEffectType
    {
        None,
        Damage
    }
}
