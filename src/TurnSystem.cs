/*
 * Decides for the turn flow whether the player may act now and whether a timed pause is still
 * running.
 */
namespace MELLAFEN
{
    public static class TurnSystem
    {
        public static bool CanProcessPlayerTurn(
            TurnController turn, 
            TurnMetadata turnMetadata,
            Creatures creatures)
        {
            if (turnMetadata.ForceLocked) return false;
            if (turnMetadata.PauseTimer.Started) return false;
            
            var player = creatures.Player;
            if (player != turn.CurrentProcessable) return false;
            if (player.Creature3dView.AnimationInProgress) return false;
            if (!player.CreatureData.Health.Alive) return false;

            return true;
        }

        /// <summary>
        /// Returns true while the pause timer reads less than PauseDuration; on the first call
        /// after that, it pauses the timer and returns false.
        /// </summary>
        public static bool IsPaused(TurnMetadata turnMetadata)
        {
            if (turnMetadata.PauseTimer.Started)
            {
                if (turnMetadata.PauseTimer.Time < turnMetadata.PauseDuration)
                {
                    return true;
                }
                else
                {
                    turnMetadata.PauseTimer.Pause();
                }
            }
            return false;
        }

    }
}
