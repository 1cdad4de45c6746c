/*
 * Holds a map obstacle's hit points, armor, damage resists and destruction-stage thresholds. The
 * Health setter clamps at zero and ignores writes while the obstacle is invulnerable or when both
 * the old and new values are zero or below. It switches the obstacle to flat rendering when the
 * remains should be passable. It then raises OnValueChanged with the damage amount and whether the
 * destruction stage changed.
 */
using UnityEngine;
using System;

namespace MELLAFEN
{
    public class ObstacleHealth : MapObstacleComponent
    {
        [SerializeField]
        private int _maxHealth = 1;

        [SerializeField] 
        private int _armor;

        [SerializeField]
        private bool _keepRemains;

        [SerializeField]
        private bool _makeRemainsPassable;

        [SerializeField]
        private bool _randomizeStartHealth;

        [SerializeField] 
        private Vector2 _randomizedHealthRange;

        [SerializeField] 
        private DmgResist[] _resistSheet;

        [SerializeField]
        private float[] _destructionStages;

        [Range(0, 100)] [SerializeField] 
        private int _hitChanceOnShoot;

        [SerializeField] 
        private int _pierceBlock;

        [Save, SerializeField]
        private bool _isInvulnerable;

        [Save, SerializeField]
        private int _health;
        
        public int Health
        {
            get => _health;
            set
            {
                // && binds tighter than ||, so the write returns when the obstacle is invulnerable
                // or when both the old and new health are zero or below; raising health from 0 to
                // a positive value still goes through.
                if (_health <= 0 && value <= 0 || IsInvulnerable)
                {
                    return;
                }
                // The difference is positive for damage and negative for healing: 10 set to 4
                // gives 6, and 4 set to 10 gives -6.
                int difference = _health - value;
                int prevStage = GetCurrentDestructionStage();
                // Subtracting the difference leaves _health equal to the value being set.
                _health -= difference;
                // Overkill is clamped, but the event still reports the full difference: 5 set to
                // -3 leaves 0 and reports 8.
                if (_health < 0)
                {
                    _health = 0;
                }

                // The stage is compared before and after the change to tell listeners whether a
                // visual stage boundary was crossed.
                bool changeStage = GetCurrentDestructionStage() != prevStage;

                UpdateRenderMode();
                
                OnValueChanged(difference, changeStage);
            }
        }

        public bool IsInvulnerable => _isInvulnerable;
        
        public int MaxHealth => _maxHealth;

        /// <summary>
        /// Capped at 1, so randomized start health above the maximum still reads as full.
        /// </summary>
        public float HealthNormalized => Mathf.Min((float)_health / _maxHealth, 1f);

        public override bool IsInteractable => false;

        public int Armor => _armor;

        public bool KeepRemains => _keepRemains;

        public bool MakeRemainsPassable => _makeRemainsPassable;

        /// <summary>
        /// Destroyed obstacles no longer block piercing or catch shots.
        /// </summary>
        public int BlockChance => _health <= 0 ? 0 : _pierceBlock;

        public int HitChanceOnShoot => _health <= 0 ? 0 : _hitChanceOnShoot;
        
        public bool IsDestroyed => _health <= 0;
        
        public CellPosition LastIncomeDmgAttackerPos { get; set; }

        public event Action<int, bool> OnValueChanged = delegate{};

        /// <summary>
        /// Sets health directly, with no invulnerability check, event or render-mode update.
        /// </summary>
        public void Reinitialize(int health)
        {
            _health = health;
        }

        public void SetInvulnerable(bool b)
        {
            _isInvulnerable = b;
        }

        /// <summary>
        /// Returns the first entry whose damage id matches, or 0 when there is no sheet or no
        /// match.
        /// </summary>
        public float GetResist(string dmg)
        {
            if (_resistSheet == null)
            {
                return 0f;
            }
            for (int i = 0; i < _resistSheet.Length; i++)
            {
                if (_resistSheet[i].damage == dmg)
                {
                    return _resistSheet[i].resistPercent;
                }
            }
            return 0f;
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);

            _health = _maxHealth;
            if (_randomizeStartHealth)
            {
                // The start health is the maximum scaled by a random factor from the range: max 10
                // with range (0.5, 1) gives 5 to 10.
                _health = Mathf.RoundToInt(_maxHealth * UnityEngine.Random.Range(_randomizedHealthRange.x, _randomizedHealthRange.y));
            }
        }

        /// <summary>
        /// Returns the highest stage index whose threshold is at or above the normalized health, or
        /// -1 when none is. With stages [0.75, 0.5, 0.25] and health 0.4, index 2 is skipped (0.25
        /// &lt; 0.4) and 1 is returned.
        /// </summary>
        public int GetCurrentDestructionStage()
        {
            float hpNormal = HealthNormalized;
            for (int i = _destructionStages.Length - 1; i >= 0; i--)
            {
                if (_destructionStages[i] < hpNormal)
                {
                    continue;
                }
                return i;
            }
            return -1;
        }
        
        private void UpdateRenderMode()
        {
            // This only switches to Flat; healing does not restore the previous render mode.
            if (_health <= 0 && _makeRemainsPassable)
            {
                _mapObstacle.SetRenderMode(MapObstacle.RenderMode.Flat);
            }
        }
    }
}
