/*
 * Turn contender that waits on a door animation. IsAnimationInProgress follows the door's frame
 * animator, and on its action point it clears IsProcessing and removes itself from the turn
 * controller.
 */
namespace MELLAFEN
{
    public class DoorAnimationAwaiter : ITurnable
    {
        private TurnController _turnController;
        private Door _door;
        public bool IsProcessing { get; set; }

        public bool IsAnimationInProgress
        {
            get { return _door.FrameAnimator.IsPlaying; }
        }

        public DoorAnimationAwaiter(TurnController turnController, Door door)
        {
            _turnController = turnController;
            _door = door;
        }

        public void NextTurnStarted()
        {
        }

        public void ProcessActionPoint()
        {
            IsProcessing = false;
            _turnController.RemoveContender(this);
        }
    }
}
