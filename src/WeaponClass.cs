namespace MELLAFEN
{
    /// <summary>
    /// Weapon class named in the weapons table; perks and mob classes filter by it.
    /// </summary>
    public enum WeaponClass
    {
        None,
        Unarmed,
        Flamethrower,
        GrenadeLauncher,
        Machinegun,
        Minigun,
        RocketLauncher
    }
}
