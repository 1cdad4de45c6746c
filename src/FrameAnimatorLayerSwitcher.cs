/*
 * Switches the SpriteRenderer on the same object to a set sorting order while its FrameAnimator
 * plays, and restores the order read in Awake when playback ends.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class FrameAnimatorLayerSwitcher : MonoBehaviour
    {
        [SerializeField]
        private int _layerOrderDuringPlay = -1;
        
        private SpriteRenderer _spriteRenderer;
        private int _origLayerOrder;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _origLayerOrder = _spriteRenderer.sortingOrder;
            
            var animator = GetComponent<FrameAnimator>();
            // Restarting mid-play raises only the started event, so the order read in Awake stays
            // the one that is restored.
            animator.OnAnimationEnded += OnOnAnimationEnded;
            animator.OnAnimationStarted += OnOnAnimationStarted;
        }

        private void OnOnAnimationStarted()
        {
            _spriteRenderer.sortingOrder = _layerOrderDuringPlay;
        }

        private void OnOnAnimationEnded()
        {
            _spriteRenderer.sortingOrder = _origLayerOrder;
        }
    }
}
