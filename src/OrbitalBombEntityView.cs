/*
 * Shows an orbital bomb as one sprite that Refresh resets to its default, and exposes the world
 * position of the explosion point.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class OrbitalBombEntityView : BaseEntityView
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Transform _explosionSpot;
        [SerializeField] private Sprite _defaultSprite;
        
        public void Refresh()
        {
            _renderer.sprite = _defaultSprite;
        }

        public Vector3 ExplosionSpot => _explosionSpot.transform.position;
    }
}
