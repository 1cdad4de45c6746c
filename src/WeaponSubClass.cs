namespace MELLAFEN
{
    /// <summary>
    /// Weapon subclass named in the weapons table; perks and repair lists filter by it.
    /// </summary>
    public enum WeaponSubClass
    {
        None,
        Default
    }
}
