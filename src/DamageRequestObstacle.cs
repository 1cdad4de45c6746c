namespace MELLAFEN
{
    /// <summary>
    /// Marks a hit entity whose damage goes to a map obstacle; DamageSystem handles it.
    /// </summary>
    public struct DamageRequestObstacle
    {
    }
}
