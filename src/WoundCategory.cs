namespace MELLAFEN
{
    /// <summary>
    /// How a wound was received: an ordinary wound, a minor one or an amputation.
    /// </summary>
    public enum WoundCategory
    {
        Normal,
        Minor,
        Amputation
    }
}
