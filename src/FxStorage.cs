/*
 * Singleton component that exposes two prefabs set in the inspector: an item explosion object and
 * an ultimate ray projectile view.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class FxStorage : SingletonMonoBehaviour<FxStorage>
    {
        [SerializeField]
        private GameObject _itemExplodePrefab;

        [SerializeField]
        private ProjectileView _ultimateRayBulletPrefab;

        public GameObject ItemExplodePrefab => _itemExplodePrefab;
        public ProjectileView UltimateRayBulletPrefab => _ultimateRayBulletPrefab;
    }
}
