namespace MELLAFEN
{
    /// <summary>
    /// Marks AI states in which endless hunt does not keep the hunt timer full (HuntAITimer checks for it).
    /// </summary>
    public interface IIgnoreEndlessHunt
    {
    }
}
