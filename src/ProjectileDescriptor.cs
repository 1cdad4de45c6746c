/*
 * Data asset, created from the editor menu, that points to a projectile prefab exposed through
 * Bullet.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(menuName = "Data/Descriptors/Projectile", fileName = "New Projectile")]
    public class ProjectileDescriptor : ScriptableObject
    {
        [Tooltip("префаб пули"), SerializeField]
        private ProjectileView _bullet;

        public ProjectileView Bullet => _bullet;
    }
}
