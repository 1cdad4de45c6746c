namespace MELLAFEN
{
    /// <summary>
    /// What happens when a status effect is applied again while it is active.
    /// </summary>
    public enum StatusEffectRenewalType
    {
        Damage,
        Reset,
        Refresh
    }
}
