/*
 * Has no visible effect; it only finishes once its timer, started in StartAnimation, reaches
 * Duration.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class WaitAnimation : CreatureAnimation
    {
        private Timer _timer = new Timer();
        
        protected override void StartAnimation()
        {
            base.StartAnimation();
            _timer.Start();
        }

        public override void Process(float deltaTime)
        {
            if (_timer.Time >= Duration)
            {
                FinishAnimation();
            }
        }
    }
}
