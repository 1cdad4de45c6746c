namespace MELLAFEN
{
    /// <summary>
    /// Base class for anything that can be processed by TurnController
    /// </summary>
    public class Turnable : ITurnable
    {
        /// <summary>
        /// While either flag is true, TurnController.Tick waits and does not advance to the next
        /// unit.
        /// </summary>
        public bool IsProcessing { get; set; }
        public bool IsAnimationInProgress { get; set; }

        /// <summary>
        /// Called after previous turn is finished, only once per turn for each new controllable.
        /// Called first between all controllable, ProcessActionPoint call is after this call for any unit.
        /// </summary>
        public virtual void NextTurnStarted()
        {
        }

        /// <summary>
        /// Called when new turn comes.
        /// </summary>
        public virtual void ProcessActionPoint()
        {
        }
    }
}
