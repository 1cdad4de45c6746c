/*
 * Turns a dead creature into a map obstacle that keeps its data and inventory and draws it as a
 * posed 3D body. ConfigureCorpse builds the corpse data, hooks inventory events and keeps the
 * obstacle's renderer object hidden for a delay, while RefreshVisual creates the 3D view on first
 * use. Interacting marks every corpse in the cell as looted and opens the inventory screen.
 * Destroying the obstacle moves the kept items to a floor pile. OnAfterLoad resubscribes to
 * inventory events, because ConfigureCorpse is the only other place that subscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class CorpseStorage : MapObstacleComponent, IExaminedTracker, IAfterLoad
    {
        [SerializeField]
        private Vector3 _creatureViewOffset;

        /// <summary>
        /// Created on demand by RefreshVisual and null until then, so every member that uses it
        /// checks for null first.
        /// </summary>
        private Creature3dView _creature3dView;
        private bool _delayInProgress;

        /// <summary>
        /// Fields marked Save are the corpse's persisted state; the 3D view is not one of them and
        /// is rebuilt by RefreshVisual.
        /// </summary>
        [Save]
        private CreatureData _creatureData;

        [Save]
        private bool _wasLooted;

        [Save]
        private bool _wasExamined;

        [Save]
        private bool _wasExplored;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        public Creature3dView Creature3DView
        {
            get { return _creature3dView; }
        }

        public CreatureData CreatureData
        {
            get { return _creatureData; }
        }

        public bool Looted
        {
            get { return _wasLooted; }
        }

        public bool DeleteItemsOnDeath { get; set; }

        public bool WasExamined
        {
            get { return _wasExamined; }
            set { _wasExamined = value; }
        }

        public bool IgnoreExamination
        {
            get { return false; }
        }

        public bool IsAssetsLoaded
        {
            get
            {
                // With no view there is nothing to wait for, so this reports true; once a view
                // exists it needs its assets loaded and no item refresh still running.
                return _creature3dView == null
                       || (_creature3dView.IsAssetsLoaded && !_creature3dView.RefreshItemsInProcess);
            }
        }

        public void ConfigureCorpse(Creature creature, Direction spawnDirection, float visualDelay)
        {
            _creatureData = CreatureSystem.GenerateCorpse(creature);
            _creatureData.LookDirection = spawnDirection;

            // Destroyed creature have no effects
            foreach (var effect in _creatureData.EffectsController)
            {
                if (effect is StatusEffect statusEffect)
                {
                    // Each status effect found on the generated corpse data is removed, by its id,
                    // from the source creature's effects controller.
                    StatusEffectsSystem.RemoveStatusEffect(statusEffect.StatusEffectId,
                        creature.CreatureData.EffectsController);
                }
            }

            SubscribeToInventoryEvents();
            // For example, a delay of 0.5 keeps the body hidden for half a second after the corpse
            // is configured.
            StartCoroutine(ProcessShowAfterDelay(visualDelay));
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // A new corpse always starts as unexplored, whatever the base initialization set.
            mapObstacle.WasExplored = false;
        }

        public override void SetRendering(bool isRendering)
        {
            base.SetRendering(isRendering);
            if (_creature3dView != null)
            {
                _creature3dView.gameObject.SetActive(isRendering);
            }

            // The obstacle's own renderer is always switched off, so the corpse is drawn only
            // through the 3D view.
            _mapObstacle.Renderer.enabled = false;
        }

        public override void DoInteraction()
        {
            // Every obstacle found at this cell that has a corpse storage is marked looted, not
            // only this one.
            foreach (var mapObstacle in _mapObstacles.RaycastMapObstacles(_mapObstacle.pos.X, _mapObstacle.pos.Y))
            {
                if (mapObstacle.CorpseStorage != null)
                {
                    mapObstacle.CorpseStorage.CheckLootTrigger();
                }
            }

            UI.Chain<InventoryScreen>()
                .Show()
                .Invoke(v => v.ConfigureTabs(_mapObstacle))
                .SetBackOnBackgroundClick();
        }

        public override void OnMapObstacleDestroyed()
        {
            base.OnMapObstacleDestroyed();
            UnsubscribeFromInventoryEvents();

            // Items are gathered into a list first and moved to the floor only after the container
            // loops have finished.
            var itemsToKeep = new List<BasePickupItem>();
            foreach (var itemStorage in _creatureData.Inventory.AllContainers)
            {
                foreach (var item in itemStorage.Items)
                {
                    // Implicit items are never dropped, even when they are quest items.
                    if (item.IsImplicit)
                    {
                        continue;
                    }

                    // When DeleteItemsOnDeath is set, only quest items of the current raid
                    // survive; otherwise every non-implicit item is kept.
                    if (DeleteItemsOnDeath && !MissionSystem.IsQuestItem(_raidMetadata, item.Id))
                    {
                        continue;
                    }

                    itemsToKeep.Add(item);
                }
            }

            foreach (var item in itemsToKeep)
            {
                // All kept items go to the single floor pile at this obstacle's position, which is
                // created on the first call.
                _itemsOnFloor.GetOrCreate(_mapObstacle.pos).Storage.AddItemAndReshuffleOptional(item);
            }
        }

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.enabled = false;

            if (_creatureData == null)
            {
                return;
            }

            if (_creature3dView == null)
            {
                // Built once under the obstacle renderer's transform; the later steps set the
                // offset, facing, inventory and corpse mode, render the items and then start
                // loading assets, so IsAssetsLoaded stays false until that loading finishes.
                _creature3dView = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateCreature3dView(
                    _mapObstacle.Renderer.transform, _creatureData.ActorId, CreatureData.SkinIndex,
                    CreatureData.HairType, CreatureData.HairColorHex,
                    true,
                    false
                );
                _creature3dView.ApplyMeshRendererOffset(_creatureViewOffset);
                _creature3dView.UpdateDirection(_creatureData.LookDirection, false);
                _creature3dView.ConfigureInventory(_creatureData.Inventory);
                _creature3dView.ConfigureForCorpse();
                _creature3dView.RefreshItemsRender(false);
                _creature3dView.LoadAssets();
            }

            // Whether the view shows follows the obstacle's current rendering state.
            _creature3dView.gameObject.SetActive(_mapObstacle.IsRendering);
        }

        public override void Highlight(bool val)
        {
            if (_creature3dView == null || _creatureData == null)
            {
                return;
            }

            // The empty and looted states are passed on so the highlight can tell these corpses
            // apart.
            var isEmpty = _creatureData.Inventory.Empty;
            _creature3dView.HighlightAsCorpse(val, isEmpty, _wasLooted);
        }

        public void CheckLootTrigger()
        {
            // The perk action is raised only on the first loot and only for corpses outside the
            // player alliance; the looted flag is set to true in every case.
            if (!_wasLooted)
            {
                if (_creatureData.CreatureAlliance != CreatureAlliance.PlayerAlliance)
                {
                    _creatures.Player.RaisePerkAction(PerkLevelUpActionType.LootUniqCorpse);
                }
            }

            _wasLooted = true;
        }

        private void CreatureViewOnVisualRefreshed()
        {
            // Poses the view in the death animation and turns on burning only if the corpse data
            // still has a BurningEffect.
            _creature3dView.PlayAnimation(AnimationType.Death, true);
            bool hasBurningEffect = _creatureData.EffectsController.HasAnyEffect<BurningEffect>();
            _creature3dView.SetBurning(hasBurningEffect);
        }

        private IEnumerator ProcessShowAfterDelay(float delay)
        {
            _mapObstacle.Renderer.enabled = false;
            // The GameObject is turned back on after the wait, but renderer.enabled stays false,
            // which matches RefreshVisual.
            _mapObstacle.Renderer.gameObject.SetActive(false);
            _delayInProgress = true;
            yield return new WaitForSeconds(delay);
            _delayInProgress = false;
            _mapObstacle.Renderer.gameObject.SetActive(true);
        }

        private void SubscribeToInventoryEvents()
        {
            // Without data or inventory this does nothing, so an early call cannot throw.
            if (_creatureData?.Inventory == null) return;
            _creatureData.Inventory.OnBodyEquipmentSlotChanged += OnBodyEquipmentSlotChanged;
            // Weapon changes use the same handler, so equipment and weapon changes both redraw the
            // carried items.
            _creatureData.Inventory.OnWeaponChanged += OnBodyEquipmentSlotChanged;
        }

        private void UnsubscribeFromInventoryEvents()
        {
            if (_creatureData?.Inventory == null) return;
            _creatureData.Inventory.OnBodyEquipmentSlotChanged -= OnBodyEquipmentSlotChanged;
            _creatureData.Inventory.OnWeaponChanged -= OnBodyEquipmentSlotChanged;
        }

        private void OnBodyEquipmentSlotChanged()
        {
            // Events that arrive before the view exists are ignored; creating the view renders the
            // items anyway.
            _creature3dView?.RefreshItemsRender(false);
        }

        public void OnAfterLoad()
        {
            SubscribeToInventoryEvents();
        }
    }
}
