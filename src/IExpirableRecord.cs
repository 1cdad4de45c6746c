namespace MELLAFEN
{
    /// <summary>
    /// Marks item records whose items expire; ItemFactory gives them an ExpireComponent.
    /// </summary>
    public interface IExpirableRecord
    {
    }
}
