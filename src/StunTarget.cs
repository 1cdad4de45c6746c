namespace MELLAFEN
{
    /// <summary>
    /// Request to stun a creature hit by stunning ammo; OnHitEffectSystem rolls StunChance and
    /// stuns it for StunDuration turns.
    /// </summary>
    public struct StunTarget
    {
        public int TargetUid;
        public float StunChance;
        public int StunDuration;
    }
}
