namespace MELLAFEN
{
    /// <summary>
    /// How a parser matches the "#key" line of a config table: the whole key, or any key that
    /// contains the parser's key (one parser for "units_alpha", "units_beta"...).
    /// </summary>
    public enum TableKeyComparisonMode
    {
        Equals,
        Contains
    }
}
