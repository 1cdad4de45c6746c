namespace MELLAFEN
{
    /// <summary>
    /// The creature's weapon slots that Inventory switches between.
    /// </summary>
    public enum WeaponSlotType
    {
        Primary,
        Secondary,
        Additional,
        ServoArm
    }
}
