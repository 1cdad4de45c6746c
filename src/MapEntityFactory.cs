/*
 * Creates the map's transient entities (grenades, mines, orbital bombs, portals and thrown
 * weapons) as plain objects, and their views from pools or prefabs, passing each one to
 * _state.Resolve. The parameterless Create methods return entities with no position or owner;
 * Awake registers them with LoadFromJSON for deserialization. The overloads with arguments
 * construct or Initialize the entity for live play. Pooled views go back through the matching
 * ReturnItem overload, while portal views are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using UnityEngine.Rendering;

namespace MELLAFEN
{
    [RegisterInState]
    public class MapEntityFactory : SingletonMonoBehaviour<MapEntityFactory>
    {
        /// <summary>
        /// Used by the loader activator: the grenade is resolved but not initialized.
        /// </summary>
        public BaseEntity CreateGrenade()
        {
            var grenade = new GrenadeEntity();
            _state.Resolve(grenade);
            return grenade;
        }

        public BaseEntity CreateMine()
        {
            var mine = new MineEntity();
            _state.Resolve(mine);
            return mine;
        }

        public BaseEntity CreateOrbitalBomb()
        {
            var orbital = new OrbitalBombEntity();
            _state.Resolve(orbital);
            return orbital;
        }

        public BramfaturaPortal CreatePortal()
        {
            var portal = new BramfaturaPortal();
            _state.Resolve(portal);
            return portal;
        }
        /// <summary>
        /// The grenade is built empty and resolved, then gets its owner, path cells, ricochet
        /// indexes and damage multiplier through Initialize.
        /// </summary>
        public GrenadeEntity CreateGrenade(Creature owner, BasePickupItem item, List<CellPosition> positions, List<int> ricochetIndexes, float dmgMult = 1f, bool instant = false)
        {
            var grenade = new GrenadeEntity();
            _state.Resolve(grenade);
            grenade.Initialize(owner, item, positions, ricochetIndexes, dmgMult, instant);
            return grenade;
        }

        /// <summary>
        /// Mine data goes into the constructor, so _state.Resolve runs after the entity already has
        /// its item and position.
        /// </summary>
        public MineEntity CreateMine(BasePickupItem item, CellPosition minePosition, float dmgMult = 1f, bool isPlayerOwner = false)
        {
            var mine = new MineEntity(item, minePosition, dmgMult, isPlayerOwner);
            _state.Resolve(mine);
            return mine;
        }

        public OrbitalBombEntity CreateOrbitalBomb(CellPosition minePosition, int delay, int damage, int radius, float dmgMult = 1f)
        {
            var orbital = new OrbitalBombEntity(minePosition, delay, damage, radius, dmgMult);
            _state.Resolve(orbital);
            return orbital;
        }
        public BramfaturaPortal CreatePortal(CellPosition portalPosition)
        {
            var portal = new BramfaturaPortal(portalPosition);
            _state.Resolve(portal);
            return portal;
        }

        /// <summary>
        /// Same order as CreateGrenade: resolve first, then Initialize with the thrower's view, the
        /// item and the start and target cells.
        /// </summary>
        public ThrowingWeaponEntity CreateThrowingWeapon(Creature3dView creature3dView, BasePickupItem item, CellPosition startPosition, CellPosition targetPosition, int maxDistance)
        {
            var throwingWeap = new ThrowingWeaponEntity();
            _state.Resolve(throwingWeap);
            throwingWeap.Initialize(creature3dView, item, startPosition, targetPosition, maxDistance);
            return throwingWeap;
        }

        /// <summary>
        /// Takes an object from grenadesPool and reads its GrenadeEntityView; a reused pooled
        /// object is resolved again on every take.
        /// </summary>
        public GrenadeEntityView CreateGrenadeView()
        {
            var v = grenadesPool.Take().GetComponent<GrenadeEntityView>();
            _state.Resolve(v);
            return v;
        }

        public MineEntityView CreateMineView()
        {
            var v = minesPool.Take().GetComponent<MineEntityView>();
            _state.Resolve(v);
            return v;
        }
        public OrbitalBombEntityView CreateOrbitalBombView()
        {
            var v = orbitalBombsPool.Take().GetComponent<OrbitalBombEntityView>();
            _state.Resolve(v);
            return v;
        }

        public ThrowingWeaponEntityView CreateThrowingWeaponView()
        {
            var v = throwingWeaponPool.Take().GetComponent<ThrowingWeaponEntityView>();
            _state.Resolve(v);
            return v;
        }

        /// <summary>
        /// Portal views are instantiated fresh rather than pooled and are activated explicitly, so
        /// the instance shows even if the prefab is stored inactive; ReturnItem destroys them.
        /// </summary>
        public BramfaturaPortalView CreatePortalView()
        {
            BramfaturaPortalView portalView = Instantiate(BramfaturaPortalViewPrefab);
            _state.Resolve(portalView);
            portalView.gameObject.SetActive(true);
            return portalView;
        }

        /// <summary>
        /// Resolves the whole GameObject rather than one of its components.
        /// </summary>
        public GameObject CreateEccolapsePrefab()
        {
            GameObject eccolapse = Instantiate(EccolapsePrefab);
            _state.Resolve(eccolapse);
            return eccolapse;
        }
        /// <summary>
        /// The only creator here that does not call _state.Resolve.
        /// </summary>
        public DeathBloodAnimationView CreateDeathBloodAnimationView()
        {
            return Instantiate(DeathAnimationBloodView);
        }
        
        /// <summary>
        /// Public fields serialized by Unity; each Create*View method and its ReturnItem overload
        /// use the same pool.
        /// </summary>
        public Pool grenadesPool;
        public Pool minesPool;
        public Pool throwingWeaponPool;
        public Pool orbitalBombsPool;

        public GameObject EccolapsePrefab;
        public DeathBloodAnimationView DeathAnimationBloodView;
        
        public BramfaturaPortalView BramfaturaPortalViewPrefab;
        [InjectState]
        private readonly State _state;

        /// <summary>
        /// Each overload puts a view back into the pool its matching Create*View method took it
        /// from.
        /// </summary>
        public void ReturnItem(GrenadeEntityView view)
        {
            grenadesPool.Put(view.gameObject, false);
        }

        public void ReturnItem(MineEntityView view)
        {
            minesPool.Put(view.gameObject, false);
        }

        public void ReturnItem(ThrowingWeaponEntityView view)
        {
            throwingWeaponPool.Put(view.gameObject, false);
        }

        public void ReturnItem(OrbitalBombEntityView view)
        {
            orbitalBombsPool.Put(view.gameObject, false);
        }

        public void ReturnItem(BramfaturaPortalView view)
        {
            Destroy(view.gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            LoadFromJSON.AddCustomActivator(typeof(GrenadeEntity), (t, n) => this.CreateGrenade());
            LoadFromJSON.AddCustomActivator(typeof(MineEntity), (t, n) => this.CreateMine());
            LoadFromJSON.AddCustomActivator(typeof(OrbitalBombEntity), (t, n) => this.CreateOrbitalBomb());
            LoadFromJSON.AddCustomActivator(typeof(BramfaturaPortal), (t, n) => this.CreatePortal());
        }
    }
}
