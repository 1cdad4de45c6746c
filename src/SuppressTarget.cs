namespace MELLAFEN
{
    /// <summary>
    /// Request to suppress a creature that dodged a suppressing projectile; OnHitEffectSystem
    /// turns it into a SuppressedEffect.
    /// </summary>
    public struct SuppressTarget
    {
        public int TargetUid;
        public float SuppressedAccuracy;
    }
}
