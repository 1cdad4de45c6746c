/*
 * Models a map obstacle that holds an item storage. It opens the inventory screen when its access
 * mode and health allow, and picks sprites from its empty or filled arrays by destruction stage.
 * Initialize loads the container record, builds the storage and subscribes to health changes and
 * item removals; OnAfterLoad subscribes the removal handler again on the storage present after
 * loading. Health changes drop random items onto nearby free floor cells when dropping is enabled.
 * Visual state ids written by SetVisualState are parsed back by TrySetSpriteRenderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class Store : MapObstacleComponent, IObstacleSpriteState, IFreeInteractionObstacleTag, IAfterLoad
    {
        [Save] public ItemStorage storage;
        /// <summary>
        /// Scratch list shared by every Store for candidate drop cells; it is cleared at each use,
        /// so nothing carries over between calls.
        /// </summary>
        private static List<CellPosition> _posesCache = new List<CellPosition>(8);

        [SerializeField] private string _containerId;
        [SerializeField] private Sprite[] _filledSprites;
        [SerializeField] private Sprite[] _emptySprites;

        [Header("Access Options")]
        [SerializeField] private AccessMode _accessMode;
        /// <summary>
        /// Read only in AllowAtHP mode; both bounds are inclusive and compared against normalized
        /// health.
        /// </summary>
        [Range(0f, 1f), SerializeField] private float _minHpAccessAmount;
        [Range(0f, 1f), SerializeField] private float _maxHpAccessAmount;
        /// <summary>
        /// When set, OnItemRemoved kills the obstacle as soon as the storage becomes empty.
        /// </summary>
        [SerializeField] private bool _killObstacleWhenEmpty;

        private enum AccessMode
        {
            Allow,
            Disallow,
            AllowAtHP
        }

        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] private readonly Creatures _creature;
        [Inject(false)] protected readonly RaidMetadata metadata;

        [Save] public bool Looted { get; private set; }

        /// <summary>
        /// Without access, the primary action on this obstacle is an attack rather than opening it.
        /// </summary>
        public override bool AttackAsPrimaryAction => !HasAccess();
        public override bool IsInteractable => _obstacleHealth.Health > 0;
        public bool UseForSpawnItems => _record.UseForSpawnItems;
        public List<ItemClass> AllowedItemClasses => _record.AllowedItemClasses;
        public string ContainerId => _containerId;
        public bool KillObstacleWhenEmpty => _killObstacleWhenEmpty;

        public bool DropItemsOnHealthChanged
        {
            get => _dropItemsOnHealthChanged;
            set => _dropItemsOnHealthChanged = value;
        }

        public event Action Loaded = () => { };

        private bool _dropItemsOnHealthChanged;
        private ObstacleContainerRecord _record;
        private ObstacleHealth _obstacleHealth;
        
        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _record = Data.ObstacleContainers.GetRecord(_containerId);
            storage = new ItemStorage(ItemStorageSource.Object, _record.StorageSize.Min, _record.StorageSize.Max);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            _obstacleHealth.OnValueChanged += ObstacleHealthOnValueChanged;
            _dropItemsOnHealthChanged = _record.DropItemsOnHealthChanged;
            // Removing an item can kill the obstacle, so this handler also runs for items dropped
            // by DropItemOnFloor.
            storage.OnItemRemoved += OnItemRemoved;
        }

        public void OnAfterLoad()
        {
            storage.OnItemRemoved += OnItemRemoved;
            // Raised only after the removal handler is attached to the loaded storage.
            Loaded();
        }

        public override void OnMapObstacleDestroyed()
        {
            _obstacleHealth.OnValueChanged -= ObstacleHealthOnValueChanged;
            StopAllCoroutines();
        }

        public override void DoInteraction()
        {
            if (!HasAccess())
            {
                return;
            }

            // Looted becomes true as soon as the screen opens, whether or not anything is taken.
            Looted = true;
            UI.Chain<InventoryScreen>().Show()
                .Invoke(v => { v.ConfigureTabs(_mapObstacle); })
                .SetBackOnBackgroundClick();
        }

        public bool HasAccess()
        {
            switch (_accessMode)
            {
                case AccessMode.Allow:
                    // Allow mode still needs positive health, Disallow never grants access, and an
                    // unknown mode logs an error but grants access.
                    return _obstacleHealth.Health > 0;
                case AccessMode.Disallow:
                    return false;
                case AccessMode.AllowAtHP:
                    float normalizedHealth = _obstacleHealth.HealthNormalized;
                    // Example: with min 0.25 and max 0.5, health 0.4 gives access, while 0.6 or
                    // 0.2 does not.
                    return normalizedHealth <= _maxHpAccessAmount && normalizedHealth >= _minHpAccessAmount;
                default:
                    Debug.LogError($"Unknown Access Mode!");
                    return true;
            }
        }

        public override void RefreshVisual()
        {
            // With no storage, the collider is turned off so the obstacle cannot be clicked.
            if (storage == null)
            {
                _mapObstacle.BoxCollider.enabled = false;
                return;
            }
            
            SetSprite(GetActualSprite(storage.Empty));
            
            SetVisualState();
            // The collider follows the obstacle's Interactable flag, which the visual refresh
            // keeps in step.
            _mapObstacle.BoxCollider.enabled = _mapObstacle.Interactable;
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            // The refresh is delayed by a coroutine; StopAllCoroutines in OnMapObstacleDestroyed
            // cancels any still pending.
            StartCoroutine(RefreshVisualAfterDelay(delay));
        }

        private IEnumerator RefreshVisualAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            RefreshVisual();
        }

        private void ObstacleHealthOnValueChanged(int obj, bool stageChanged)
        {
            // At zero health with dropping enabled, the storage is emptied. The loop ends only
            // because each DropItemOnFloor call removes one item while the storage is non-empty.
            if (_obstacleHealth.Health <= 0 && DropItemsOnHealthChanged)
            {
                while (!storage.Empty)
                {
                    DropItemOnFloor();
                }

                return;
            }
            
            // Above zero health, a single item drops only when the destruction stage changes.
            if (stageChanged)
            {
                DropItemOnFloor();
            }
        }

        private void DropItemOnFloor()
        {
            if (storage.Empty || !DropItemsOnHealthChanged)
            {
                return;
            }

            _posesCache.Clear();
            // Scans the 3x3 block around the obstacle, including its own cell, and keeps floor
            // cells that do not block passage.
            for (int x = _mapObstacle.Position.X - 1; x <= _mapObstacle.Position.X + 1; x++)
            {
                for (int y = _mapObstacle.Position.Y - 1; y <= _mapObstacle.Position.Y + 1; y++)
                {
                    var mapCell = _mapGrid.GetCell(x, y);
                    if (mapCell != null && mapCell.IsFloor && !mapCell.IsObjBlockPass)
                    {
                        _posesCache.Add(new CellPosition(x, y));
                    }
                }
            }

            var blastPosition = _mapObstacle.Position;
            // If no neighbouring cell qualifies, the item lands on the obstacle's own position.
            if (_posesCache.Count > 0)
            {
                blastPosition = _posesCache[UnityEngine.Random.Range(0, _posesCache.Count)];
            }

            // The integer Random.Range excludes its upper bound, so the index is valid; the empty
            // check above guarantees at least one item.
            var item = storage.Items[UnityEngine.Random.Range(0, storage.Items.Count)];
            storage.Remove(item);
            ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, blastPosition);
        }

        public Sprite GetActualSprite(bool empty)
        {
            var sprites = empty ? _emptySprites : _filledSprites;
            // With zero or one sprite there is no per-stage variation: the result is null or the
            // single sprite.
            if (sprites.Length <= 1)
            {
                return sprites.Length == 0 ? null : sprites[0];
            }
            

            var currentDestructionStage = _obstacleHealth.GetCurrentDestructionStage();
            // Stage -1 uses the first sprite, and a stage past the array end yields null. Example:
            // with 3 sprites, stage 2 gives sprites[2] and stage 3 gives null.
            if (currentDestructionStage == -1)
                return sprites[0];

            if (currentDestructionStage < sprites.Length)
            {
                return sprites[currentDestructionStage];
            }

            return null;
        }

        private void SetSprite(Sprite sprite)
        {
            _mapObstacle.Renderer.sprite = sprite;
            _mapObstacle.DefaultSprite = sprite;
        }

        private void SetVisualState()
        {
            var e = storage.Empty ? "Empty" : "Full";
            var currentDestructionStage = _obstacleHealth.GetCurrentDestructionStage();
            // Produces ids such as "Store Full 2", in the format TrySetSpriteRenderer splits on
            // spaces.
            _mapObstacle.CurrentVisualStateId = $"Store {e} {currentDestructionStage}";
        }

        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            var strings = id.Split(' ');
            if (strings.Length == 0 || strings[0] != "Store")
                return false;

            // Reads the empty flag, then the stage, in the order SetVisualState writes them. The
            // same selection rules as GetActualSprite follow, but each case that would give null
            // returns false instead.
            var i = 1;
            var empty = strings[i++] == "Empty";
            var destructionStage = ParseHelper.ParseInt(strings[i++]);
            var sprites = empty ? _emptySprites : _filledSprites;
            if (sprites.Length <= 1)
            {
                if (sprites.Length == 0) return false;
                spriteRenderer.sprite = sprites[0];
                return true;
            }

            if (destructionStage == -1)
            {
                spriteRenderer.sprite = sprites[0];
                return true;
            }

            if (destructionStage < sprites.Length)
            {
                spriteRenderer.sprite = sprites[destructionStage];
                return true;
            }

            return false;
        }

        private void OnItemRemoved(BasePickupItem item)
        {
            // Acts only when kill-when-empty is configured and the removal left the storage empty.
            if (!_killObstacleWhenEmpty || !storage.Empty)
            {
                return;
            }
            
            MapObstacle.Kill(out _);
            // Removes the tab for the killed store from an open inventory screen.
            if (UI.IsShowing<InventoryScreen>())
            {
                UI.Get<InventoryScreen>().RemoveStoreTab();
            }
        }
    }
}
