namespace MELLAFEN
{
    /// <summary>
    /// Clock format; the values are the settings dropdown's option indices.
    /// </summary>
    public enum TimeFormatType
    {
        Hours24,
        Hours12
    }
}
