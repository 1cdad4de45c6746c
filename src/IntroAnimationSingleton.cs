/*
 * Publishes the most recently awakened instance through the static Instance and clears it on
 * destroy. PlayIntroAnimation fires the animator's "Intro" trigger and starts every listed legacy
 * Animation in the same call.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class IntroAnimationSingleton : MonoBehaviour
    {
        public static IntroAnimationSingleton Instance { get; private set; }
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Animation[] _animations;
        
        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void PlayIntroAnimation()
        {
            _animator.SetTrigger("Intro");
            
            foreach (var anim in _animations)
            {
                anim.Play();
            }
        }
    }
    
    
}
