namespace MELLAFEN
{
    /// <summary>
    /// Context of an item trait, copied from its itemtraits row onto the item.
    /// </summary>
    public enum TraitContext
    {
        None
    }
}
