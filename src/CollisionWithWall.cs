namespace MELLAFEN
{
    /// <summary>
    /// Marks a projectile entity that has hit a wall.
    /// </summary>
    public struct CollisionWithWall
    {
    }
}
