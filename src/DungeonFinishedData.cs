namespace MELLAFEN
{
    /// <summary>
    /// Why a raid location ended and, for a transition, where the player goes next and how.
    /// </summary>
    public class DungeonFinishedData
    {
        public GameFinishedReason Reason;

        public HealthInfo.DeathReason DeathReason;

        public LocationAddress To;

        public TransitionType TransitionType;
    }
}
