/*
 * Runs grenade targeting for one vest slot, one Process call per frame while shown. Configure sets
 * the 1-based slot, which is converted to a 0-based index when the grenade is looked up. Each
 * Process call previews a trajectory cut at the target cell plus the explosion area at its end;
 * the result is stored in _ballisticPath. On confirm, ProceedTarget rejects an empty preview,
 * recomputes the path with the maximum overthrow range, and picks the actual range, randomly
 * shifted unless the penalty is ignored. It then trims the path and throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class SelectGrenadeTarget : MonoBehaviour, IProcessable
    {
        [SerializeField] private HintPanel _hintPanel;

        [Inject(false)]
        private readonly GameCamera _gameCamera;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly SelectTargetView _view;

        private readonly Timer _keyThresholdTimer = new Timer();

        /// <summary>
        /// Holds the last preview path; ProceedTarget checks it for emptiness and then reuses it as
        /// the buffer for the real throw.
        /// </summary>
        private BallisticPath _ballisticPath = new BallisticPath();
        private int _slotIndex;
        private int _x;
        private int _y;

        /// <summary>
        /// The slot should be set before the view is enabled, because OnEnable fades that vest
        /// slot.
        /// </summary>
        public void Configure(int slotIndex)
        {
            _slotIndex = slotIndex;
        }

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;

            _view.FreeBorders();
            _view.FreeHitHints();
            _view.HideSingleCell();

            var input = SingletonMonoBehaviour<InputController>.Instance;
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();

            if (input.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                var controllerMovementDirection = InputHelper.GetDirectionFromAxis(
                    input.GetAxis("UI", "Movement", out _,
                    SingletonMonoBehaviour<GameSettings>.Instance.KeyThreshold, _keyThresholdTimer));
                CellPosition.ChangePositionByDir(controllerMovementDirection, ref _x, ref _y);
                cellUnderCursor = new CellPosition(_x, _y);

                PlayerInteractionSystem.ProcessCameraInput(input, _gameCamera);
            }
            else
            {
                _x = cellUnderCursor.X;
                _y = cellUnderCursor.Y;
            }

            // (_x,_y) matches the cursor cell in mouse mode, so the same target is used in both
            // modes.
            if (input.IsKeyDown("PrimaryCursorAction") || input.IsKeyDown("Confirm", "UI"))
            {
                ProceedTarget(new CellPosition(_x, _y));
            }
            else if (input.IsKeyDown("SecondaryCursorAction") || input.IsKeyDown("Back", "UI") || input.IsKeyDown("Menu", "UI"))
            {
                UI.Hide<SelectGrenadeTarget>();
            }
            else
            {
                _creatures.Player.ChangeDirection(cellUnderCursor);

                var startCell = _creatures.Player.CreatureData.Position;
                var grenade = _creatures.Player.CreatureData.Inventory.VestStore.GetItemByIndex(_slotIndex - 1)
                    .Record<GrenadeRecord>();
                var recordExplosion = Data.Explosions.GetRecord(grenade.Explosion);
                var standardThrowRange = grenade.Range;
                // Ricochet and non-ricochet grenades differ only in the last argument passed to
                // the calculator.
                if (grenade.RicochetTrajectory)
                {
                    _ballisticPath = TrajectoryCalculator.CalculateWayWithRicochets(_mapGrid, _mapRenderer, _ballisticPath,
                        startCell, cellUnderCursor, false, 0, standardThrowRange, -1);
                }
                else
                {
                    _ballisticPath = TrajectoryCalculator.CalculateWayWithRicochets(_mapGrid, _mapRenderer, _ballisticPath,
                        startCell, cellUnderCursor, false, 0, standardThrowRange, 0);
                }

                // The preview is cut at the target cell, ignoring any ricochet continuation.
                _ballisticPath = _ballisticPath.GetStoppedAtCellWithoutRicochet(cellUnderCursor);
                _view.ShowGrenadeTrajectory(_ballisticPath);

                // The explosion is centred on the path's last cell, or on the target cell when the
                // path is empty.
                _view.ShowExplosionArea(
                    _ballisticPath.Path.Count > 0 ? _ballisticPath.Path[^1] : cellUnderCursor,
                    recordExplosion.Parameters.Radius);
            }
        }

        private void Awake()
        {
            _keyThresholdTimer.Start();
        }

        private void OnEnable()
        {
            UI.EventSystem.enabled = false;
            UI.Cursor.MakeAim();
            UI.Get<DungeonHudScreen>().VestPanel.MakeFadeVestSlot(_slotIndex, true);
            _hintPanel.Initialize(Localization.Get("ui.label.throwgrenade"));
            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
            UI.Cursor.MakeNormal();
            UI.Get<DungeonHudScreen>().VestPanel.MakeFadeVestSlot(_slotIndex, false);
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= OnInputModeChanged;
            }
        }

        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            _hintPanel.RemoveAllActions();
            if (inputMode == InputController.InputMode.KeyboardAndMouse)
            {
                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Throw");
                _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Cancel");
            }
            else
            {
                _hintPanel.AddAction("Confirm", "ui.tooltip.Throw");
                _hintPanel.AddAction("Back", "ui.tooltip.Cancel");
            }
            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
        }

        private void ProceedTarget(CellPosition cellPosition)
        {
            // The emptiness check uses the preview computed during the previous Process call.
            if (_ballisticPath.Path.Count == 0)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            var startCell = _creatures.Player.CreatureData.Position;
            var grenade = _creatures.Player.CreatureData.Inventory.VestStore.GetItemByIndex(_slotIndex - 1);
            var record = grenade.Record<GrenadeRecord>();
            // The throw uses Range + 1 where the preview uses Range. For example, Range 5 and
            // MaxOverthrowDistance 2 give a standard range of 6 and a maximum of 8.
            var standardThrowRange = record.Range + 1;
            var maxThrowRange = standardThrowRange + record.MaxOverthrowDistance;

            if (record.RicochetTrajectory)
            {
                _ballisticPath = TrajectoryCalculator.CalculateWayWithRicochets(_mapGrid, _mapRenderer, _ballisticPath,
                    startCell, cellPosition, false, 0, maxThrowRange, -1);
            }
            else
            {
                _ballisticPath = TrajectoryCalculator.CalculateWayWithRicochets(_mapGrid, _mapRenderer, _ballisticPath,
                    startCell, cellPosition, false, 0, maxThrowRange, 0);
            }

            var grenadeRange =
                CalculateGrenadeRange(cellPosition, _ballisticPath, standardThrowRange, maxThrowRange, record);

            _ballisticPath = _ballisticPath.GetWithRange(grenadeRange);
            _ballisticPath.CutWalls(_mapGrid);

            // A throw at the player's own cell replaces the path with just that cell.
            if (startCell.Equals(cellPosition))
            {
                _ballisticPath.Clear();
                _ballisticPath.Path.Add(cellPosition);
            }

            _creatures.Player.RaisePerkAction(PerkLevelUpActionType.ThrowGrenade);
            _creatures.Player.ChangeDirection(cellPosition);
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            _creatures.Player.ThrowGrenade(_ballisticPath, grenade);
            UI.Hide<SelectGrenadeTarget>();
        }

        /// <summary>
        /// Without a ricochet before the target, the range is the target's path index plus 1,
        /// searched within the first standardRange cells. A target at index 3 with standardRange 6
        /// gives 4. If the target is not found, the last index examined plus 1 is used, so an empty
        /// path gives 1. With a ricochet first, the range is standardRange. Then, if a roll in
        /// [0,1] exceeds IgnorePenaltyChance, a random offset is added and the result is clamped to
        /// [1, maxRange]. For example, 4 - 2 gives 2, while 4 + 5 with max 8 gives 8.
        /// </summary>
        private int CalculateGrenadeRange(CellPosition cellPosition, BallisticPath ballisticPath, int standardRange, int maxRange, GrenadeRecord grenadeRecord)
        {
            var grenadeRange = 0;
            if (!HasRicochetOnPath(ballisticPath, cellPosition))
            {
                for (var i = 0; i < Mathf.Min(standardRange, ballisticPath.Path.Count); i++)
                {
                    grenadeRange = i;
                    if (ballisticPath.Path[i].Equals(cellPosition))
                    {
                        break;
                    }
                }

                grenadeRange++;
            }
            else
            {
                grenadeRange = standardRange;
            }

            var ignorePenaltyChance = grenadeRecord.IgnorePenaltyChance;
            if (Random.Range(0f, 1f) > ignorePenaltyChance)
            {
                var distancePenalty = GetDistancePenalty(grenadeRecord);
                grenadeRange = Mathf.Clamp(grenadeRange + distancePenalty, 1, maxRange);
            }
            
            return grenadeRange;
        }

        /// <summary>
        /// Returns false when there is no ricochet, or when the target appears before the first
        /// ricochet index (exclusive). Otherwise it returns true.
        /// </summary>
        private bool HasRicochetOnPath(BallisticPath ballisticPath, CellPosition target)
        {
            if (ballisticPath.RicochetIndexes.Count == 0)
            {
                return false;
            }

            var pathToCursorEndIndex = ballisticPath.RicochetIndexes[0];
            for (var i = 0; i < pathToCursorEndIndex; i++)
            {
                if (ballisticPath.Path[i].Equals(target))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Collects every non-zero offset from -MaxUnderthrowDistance to MaxOverthrowDistance, for
        /// example {-2, -1, 1} for 2 and 1, and picks one with GetRandomItem. It returns 0 only
        /// when both limits leave the list empty. The pooled list is released before returning.
        /// </summary>
        private int GetDistancePenalty(GrenadeRecord record)
        {
            var list = CollectionPool<List<int>, int>.Get();
            for (var i = -record.MaxUnderthrowDistance; i < 0; i++)
            {
                list.Add(i);
            }

            for (var i = 1; i <= record.MaxOverthrowDistance; i++)
            {
                list.Add(i);
            }

            var distancePenalty = list.Count > 0 ? list.GetRandomItem() : 0;
            CollectionPool<List<int>, int>.Release(list);
            return distancePenalty;
        }
    }
}
