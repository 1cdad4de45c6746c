/*
 * Heal station that holds between zero and three energy cells, with the starting count chosen at
 * random. Healing the player or clearing wounds each spend one cell, AddCellCharge adds one up to
 * the cap, and Unplug empties the station. Each change refreshes the animator sprites, the cell
 * indicator and the visual state id. A change of destruction stage stops animation and hides the
 * indicator. That also makes the station non-interactable, and nothing in this class turns it back
 * on. Because the flag is saved, OnAfterLoad reapplies it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class HealStation : MapObstacleComponent, IAfterLoad, IObstacleSpriteState
    {
        [Save]
        private bool _animate = true;
        [SerializeField]
        private FrameAnimator _frameAnimator;
        [SerializeField]
        private Sprite[] _normalSprites;
        [SerializeField]
        private Sprite[] _emptySprites;
        /// <summary>
        /// These are the state ids written to CurrentVisualStateId and recognised by
        /// TrySetSpriteRenderer.
        /// </summary>
        private readonly string _poweredVisualState = "powered";
        private readonly string _unpoweredVisualState = "unpowered";
        public int healVal;
        public int RechargeCost = 5;
        public SpriteRenderer cellsRenderer;
        public Sprite[] cellStateSprites;
        public SoundBank useSoundBank;
        [Inject(false)]
        private readonly Creatures _creatures;
        private ObstacleHealth _obstacleHealth;
        [Save]
        private int _prevStage;

        [Save]
        public int EnergyCellsCount { get; private set; }

        /// <summary>
        /// EnergyCellsCount stays within 0..MaxCellsCount. RefreshVisual indexes cellStateSprites
        /// by 3 - count, so counts 1..3 use sprites 2..0.
        /// </summary>
        public int MaxCellsCount { get; } = 3;

        public List<string> BatteryIds => Data.Global.ValidRechargeBatteries;

        public override bool IsInteractable => _animate;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // Integer Random.Range excludes its max, so the +1 allows any of 0, 1, 2 or 3 cells.
            EnergyCellsCount = Random.Range(0, MaxCellsCount + 1);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            // _prevStage is assigned only here and is saved, so any later stage that differs from
            // this initial one disables the station.
            _prevStage = _obstacleHealth.GetCurrentDestructionStage();
            RefreshVisual();
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            int currentDestructionStage = _obstacleHealth.GetCurrentDestructionStage();
            if (_prevStage != currentDestructionStage)
            {
                _frameAnimator.Stop();
                cellsRenderer.gameObject.SetActive(false);
                // Clearing _animate makes IsInteractable false and keeps later refreshes from
                // touching the animator or the visual state id.
                _animate = false;
            }
        }

        public override void SetRendering(bool isRendering)
        {
            base.SetRendering(isRendering);
            if (isRendering)
            {
                RefreshVisual();
            }
            else
            {
                // When rendering is switched off, only the cell indicator is hidden here.
                cellsRenderer.enabled = false;
            }
        }

        public void AddCellCharge()
        {
            EnergyCellsCount++;
            // The count is clamped, so charging a full station at 3 cells leaves it at 3.
            if (EnergyCellsCount > MaxCellsCount)
            {
                EnergyCellsCount = MaxCellsCount;
            }
            RefreshVisual();
        }

        public void Unplug()
        {
            EnergyCellsCount = 0;
            RefreshVisual();
        }

        public override void RefreshVisual()
        {
            if (_animate)
            {
                _frameAnimator.SetSprites((EnergyCellsCount == 0) ? _emptySprites : _normalSprites);
                _frameAnimator.Play();
            }
            // The collider is matched to the obstacle's Interactable flag on every refresh, even
            // while the obstacle is not rendering.
            _mapObstacle.BoxCollider.enabled = _mapObstacle.Interactable;
            if (_mapObstacle.IsRendering)
            {
                if (EnergyCellsCount == 0)
                {
                    cellsRenderer.enabled = false;
                }
                else
                {
                    cellsRenderer.enabled = true;
                    // For example, 3 cells shows sprite 0 and 1 cell shows sprite 2, while 0 cells
                    // hides the indicator above.
                    cellsRenderer.sprite = cellStateSprites[3 - EnergyCellsCount];
                }
                if (_animate)
                {
                    _mapObstacle.CurrentVisualStateId = ((EnergyCellsCount == 0) ? _unpoweredVisualState : _poweredVisualState);
                }
            }
        }

        public override void DoInteraction()
        {
            // Nothing is spent when the station is empty, when the player's health is full, or
            // once the station has stopped animating.
            if (EnergyCellsCount == 0 || _creatures.Player.CreatureData.Health.IsFull || !_animate)
            {
                return;
            }
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(base.transform.position, useSoundBank, false, false, 0f);
            // The cell is spent before healing, and the updated count decides whether the animator
            // plays the empty or the normal sprites.
            EnergyCellsCount--;
            _mapObstacle.RefreshVisual();
            if (_animate)
            {
                _frameAnimator.SetSprites((EnergyCellsCount == 0) ? _emptySprites : _normalSprites);
                _frameAnimator.Play();
            }
            _creatures.Player.CreatureData.Health.Restore(healVal);
        }

        public void HealAllWounds()
        {
            if (EnergyCellsCount == 0)
            {
                return;
            }
            // Matching effects are gathered into a separate list first, so Effects is not changed
            // while it is being enumerated.
            List<BaseEffect> list = new List<BaseEffect>();
            foreach (BaseEffect item in _creatures.Player.CreatureData.EffectsController.Effects)
            {
                BodyPartWound bodyPartWound = item as BodyPartWound;
                // Only non-amputation body-part wounds and status effects are removed.
                if ((bodyPartWound != null && !bodyPartWound.IsAmputation) || item is StatusEffect)
                {
                    list.Add(item);
                }
            }
            // No cell is spent if the player has no qualifying effect.
            if (list.Count == 0)
            {
                return;
            }
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(base.transform.position, useSoundBank, false, false, 0f);
            EnergyCellsCount--;
            _mapObstacle.RefreshVisual();
            if (_animate)
            {
                _frameAnimator.SetSprites((EnergyCellsCount == 0) ? _emptySprites : _normalSprites);
                _frameAnimator.Play();
            }
            foreach (BaseEffect item2 in list)
            {
                _creatures.Player.CreatureData.EffectsController.Remove(item2);
                if (item2 is BodyPartWound { WoundSlotId: var woundSlotId })
                {
                    // Each removed wound's slot id is passed on so bonus effects for that slot are
                    // reapplied.
                    AugmentationSystem.ReapplyBonusEffects(_creatures.Player.CreatureData, woundSlotId);
                }
            }
        }

        public void OnAfterLoad()
        {
            // Since _animate is saved, a station that was disabled before saving is stopped again
            // and its indicator hidden after load.
            if (!_animate)
            {
                _frameAnimator.Stop();
                cellsRenderer.gameObject.SetActive(false);
            }
        }

        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            // Only the first frame of each sprite array is used, and any other id returns false
            // without touching the renderer.
            if (id == _unpoweredVisualState)
            {
                spriteRenderer.sprite = _emptySprites[0];
                return true;
            }
            if (id == _poweredVisualState)
            {
                spriteRenderer.sprite = _normalSprites[0];
                return true;
            }
            return false;
        }
    }
}
