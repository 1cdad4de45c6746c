/*
 * Shows a mine as one animated sprite: Refresh shows the first sprite and loads all of them into
 * the animator (the array must not be empty), PlayActivationAnimation starts or stops the
 * animation, and UpdateVisibility takes the seen state from the caller.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MineEntityView : BaseEntityView
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private FrameAnimator _frameAnimator;
        
        public Transform explosionSpot;
        
        public void Refresh(Sprite[] flySprites)
        {
            _renderer.sprite = flySprites[0];
            _frameAnimator.SetSprites(flySprites);
        }
        
        public void PlayActivationAnimation(bool val)
        {
            if (val)
            {
                _frameAnimator.Play();
            }
            else
            {
                _frameAnimator.Stop();
            }
        }

        public void UpdateVisibility(bool isSeen)
        {
            _renderer.enabled = isSeen;
        }
    }
}
