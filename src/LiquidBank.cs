/*
 * Turns a damaged liquid container into an explosion and a liquid spill. When health changes, a
 * container set to spill only on destruction acts once health reaches zero, and any other
 * container acts at once. Its health is forced to zero, and if its Store holds the explosive item
 * and an explosion prefab is set, an explosion is created and queued next in the turn order. When
 * that explosion ends, the store is emptied, liquid spreads around the cell and the visuals
 * refresh. On every other path the visuals refresh right away.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class LiquidBank : MapObstacleComponent
    {
        [SerializeField]
        private LiquidType _liquidType;

        [SerializeField]
        private int _spawnLiquidInRadius;

        [SerializeField]
        private byte _liquidLevelInCenter;

        [SerializeField]
        private bool _spawnLiquidOnDestroy;

        [SerializeField]
        private bool _flatLiquidFill;

        [SerializeField]
        private bool _removesFireAndBurning;

        [SerializeField]
        private GameObject _explosionPrefab;

        [SerializeField]
        private Transform _explosionSpot;

        [SerializeField]
        private SoundBank _explosionSoundBank;

        [SerializeField]
        private ExplosionEntity.ExplosionParameters _explosionParameters;

        [Inject]
        private readonly MapRenderer _mapRenderer;

        [Inject]
        private readonly FireController _fireController;

        [Inject]
        private readonly TurnController _turnController;

        [Inject]
        private readonly Creatures _creatures;

        /// <summary>
        /// Saved so a container explodes at most once, also across loads.
        /// </summary>
        [Save]
        private bool _isExploded;

        private ObstacleHealth _obstacleHealth;
        /// <summary>
        /// Store item id whose presence makes the container explode.
        /// </summary>
        public string explosiveItemId = "gas_ammo";
        private Store _store;
        private VisualHealthStateSwitcher _visualHealthStateSwitcher;

        public override bool IsInteractable
        {
            get { return false; }
        }

        public LiquidType LiquidType
        {
            get { return _liquidType; }
        }
        
        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            _store = GetComponent<Store>();
            _visualHealthStateSwitcher = GetComponent<VisualHealthStateSwitcher>();
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            // With _spawnLiquidOnDestroy off, this condition holds on every health change until
            // the container has exploded.
            if (!_isExploded && (_spawnLiquidOnDestroy && _obstacleHealth.Health <= 0 
                                                    || !_spawnLiquidOnDestroy))
            {
                _obstacleHealth.Health = 0;
                if (_store.storage.ContainsItem(explosiveItemId))
                {
                    _isExploded = true;
                    
                    if (_explosionPrefab != null)
                    {
                        var explosion = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(_mapObstacle.Position,
                            _explosionParameters, _explosionPrefab, _explosionSpot.transform.position,
                            delay, _explosionSoundBank);
                        // Visual updates stay locked until the explosion ends; the handler checks
                        // _mapObstacle in case the obstacle is gone by then.
                        _mapObstacle.LockVisualUpdate = true;
                        explosion.OnExplosionEnd += () =>
                        {
                            if (_mapObstacle != null)
                            {
                                _mapObstacle.LockVisualUpdate = false;
                                _store.storage.RemoveAllItems();
                                SpawnLiquid(delay);
                                _mapObstacle.RefreshVisual();
                            }
                        }; 
                        _turnController?.InsertNext(explosion);
                        
                        return;
                    }
                }
            }
            
            _mapObstacle.RefreshVisual();
        }

        public override void RefreshVisual()
        {
            base.RefreshVisual();
            if (_visualHealthStateSwitcher != null)
            {
                // The fallback sprite reflects whether the store is empty; a missing storage
                // counts as not empty.
                _visualHealthStateSwitcher.SetFallbackSprite(_store.GetActualSprite(_store.storage?.Empty ?? false));
            }
        }

        /// <summary>
        /// Fills a square of cells out to _spawnLiquidInRadius around the obstacle. The centre gets
        /// _liquidLevelInCenter, and unless _flatLiquidFill is set, other cells fall linearly from
        /// one less than that down to 1. For example, centre 5 and radius 3 give 3 at distance 1, 2
        /// at distance 2 and 1 at distance 3. Mathf.Lerp clamps, so any cell whose distance exceeds
        /// the radius also gets 1, and a radius of 0 touches only the centre cell.
        /// </summary>
        private void SpawnLiquid(float delay)
        {
            var pos = _mapObstacle.pos;
            int size = _spawnLiquidInRadius;
            for (int x = pos.X - size; x <= pos.X + size; x++)
            {
                for (int y = pos.Y - size; y <= pos.Y + size; y++)
                {
                    var distance = CellPosition.Distance(pos, new CellPosition(x, y));
                    var volume = _liquidLevelInCenter;
                    if (distance > 0 && !_flatLiquidFill)
                    {
                        var p = distance / (float)size;
                        volume = (byte) Mathf.RoundToInt(Mathf.Lerp(volume - 1, 1 , p));
                    }

                    // Optionally puts out fire and removes burning effects on each filled cell.
                    if (_removesFireAndBurning)
                    {
                        _fireController.RemoveFire(new CellPosition(x,y));
                        var creature = _creatures.GetCreature(x, y);
                        if (creature != null)
                        {
                            creature.CreatureData.EffectsController.RemoveAllEffects<BurningEffect>();
                        }
                    }

                    _mapRenderer.PutLiquid(x, y, volume, _liquidType, delay);
                }
            }
        }
    }
}
