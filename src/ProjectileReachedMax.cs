namespace MELLAFEN
{
    /// <summary>
    /// Marks a projectile entity that has reached the end of its flight; CleanupSystem destroys it.
    /// </summary>
    public struct ProjectileReachedMax
    {
    }
}
