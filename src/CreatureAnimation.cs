/*
 * Base for creature animations that callers drive: Play sets AnimationInProgress and raises
 * OnStarted, and ForceFinish clears it and raises OnFinished. Derived classes override the virtual
 * start and finish steps and the two Process hooks; here the per-frame Process does nothing and
 * the async one only yields.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MELLAFEN
{
    public class CreatureAnimation : MonoBehaviour
    {
        [SerializeField]
        protected float Duration;

        protected Transform _rootMotionBone;
        protected Transform _visualBone;
        
        protected CancellationTokenSource _cts;
        
        public bool AnimationInProgress { get; protected set; }
        
        /// <summary>
        /// Both events start with an empty handler, so they can be invoked with no subscribers and
        /// no null check.
        /// </summary>
        public event System.Action OnStarted = () => { };
        public event System.Action OnFinished = () => { };

        public float TimeScale { get; set; } = 1f;
        
        /// <summary>
        /// Stores the two bones for derived classes to use.
        /// </summary>
        public void ConfigureBones(Transform rootMotionBone, Transform visualBone) 
        {
            _rootMotionBone = rootMotionBone;
            _visualBone = visualBone;
        }
        
        public virtual void SetDuration(float duration)
        {
            Duration = duration;
        }
        
        public void Play()
        {
            StartAnimation();
        }

        public void ForceFinish()
        {
            FinishAnimation();
        }

        protected virtual async Task Process(CancellationToken token)
        {
            await Task.Yield();
        }

        public virtual void Process(float deltaTime)
        {
            
        }

        protected virtual void StartAnimation()
        {
            AnimationInProgress = true;
            OnStarted();
        }

        protected virtual void FinishAnimation()
        {
            AnimationInProgress = false;
            OnFinished();
        }
    }
}
