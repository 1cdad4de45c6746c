/*
 * Turn pause and control-lock state. StartPause stores the pause length and starts PauseTimer, and
 * ForceLockControls sets or clears the lock flag.
 */
namespace MELLAFEN
{
    [RegisterInState]
    public class TurnMetadata
    {
        public float PauseDuration;
        public bool ForceLocked;

        public void StartPause(float val)
        {
            PauseDuration = val;
            PauseTimer.Start();
        }

        public void ForceLockControls(bool val = true)
        {
            ForceLocked = val;
        }

        public Timer PauseTimer = new Timer();
    }
}
