namespace MELLAFEN
{
    /// <summary>
    /// Marks item records whose items may be put in a vest; ItemFactory gives them AllowPutInVestItemComp.
    /// </summary>
    public interface IAllowInVestRecord
    {
    }
}
