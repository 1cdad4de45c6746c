namespace MELLAFEN
{
    /// <summary>
    /// Marks a hit entity whose damage goes to a wall; DamageSystem handles it.
    /// </summary>
    public struct DamageRequestWall
    {
    }
}
