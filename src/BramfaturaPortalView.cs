/*
 * Animates a portal sprite and hides it on map cells not marked as seen. SpawnAnimation is a
 * coroutine: it plays the spawn frames, waits _spawnDuration seconds of scaled time, then switches
 * the same FrameAnimator to the idle frames through PlayIdle.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class BramfaturaPortalView : BaseEntityView
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private FrameAnimator _frameAnimator;
        [SerializeField] private Sprite[] _spawnSprites;
        [SerializeField] private Sprite[] _idleSprites;
        [SerializeField] private Sprite[] _expireSprites;
        [SerializeField] private float _spawnDuration = 0.3f;

        public IEnumerator SpawnAnimation()
        {
            _frameAnimator.SetSprites(_spawnSprites);
            _frameAnimator.Play();
            
            yield return new WaitForSeconds(_spawnDuration);
            
            PlayIdle();
        }

        public void PlayIdle()
        {
            _frameAnimator.SetSprites(_idleSprites);
            _frameAnimator.Play();
            
        }

        public void UpdateVisibility(CellPosition position)
        {
            var cell = _mapGrid.GetCell(position, true);
            // A null cell from GetCell (called with its third argument true) counts as unseen, so
            // the sprite is hidden there as well.
            if (cell == null || !cell.isSeen)
            {
                _spriteRenderer.enabled = false;
            }
            else
            {
                _spriteRenderer.enabled = true;
            }
        }
    }
}
