/*
 * Holds one sprite piece of a lightning bolt; Initialize swaps which sprite its renderer shows.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class LightingSegment : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;

        public SpriteRenderer SpriteRenderer => _spriteRenderer;

        public void Initialize(Sprite sprite)
        {
            _spriteRenderer.sprite = sprite;
        }
    }
}
