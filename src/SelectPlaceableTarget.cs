/*
 * Lets the player pick a map cell to deploy a placeable device item. Mines, turrets, cyborgs and
 * quasi-organs need free floor, while ScienceBarter items are applied to a corpse. Configure must
 * run before the view is processed, because it sets the item record and the maximum range. Each
 * Process call moves a cursor cell (from the mouse, or from directional axis input in other
 * modes), checks the placement rules and draws the cell as selectable or red. Confirm input goes
 * to ProceedTarget, which re-checks the rules, then places the object or uses the resurrect kit,
 * consumes the item and ends the player's turn; cancel reopens the inventory.
 */
using System;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class SelectPlaceableTarget : MonoBehaviour, IProcessable
    {
        /// <summary>
        /// Always reports interruptProcessing as true. Every path through it first clears the
        /// previous frame's drawing, so only this call's marker is shown.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
            _view.FreeBorders();
            _view.FreeHitHints();
            _view.HideSingleCell();

            var inputController = InputController.Instance;
            CellPosition targetPosition = _mapRenderer.GetCellUnderCursor();

            // In non-mouse modes the cursor lives in _x/_y and is stepped by the direction read
            // from the Movement axis, which is given the KeyThreshold setting and
            // _keyThresholdTimer; the camera is driven here too. In mouse mode the hovered cell is
            // copied into _x/_y, so the confirm branch below sees the same cell in both modes.
            if (inputController.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                int unusedKeyThresholdNumerator;
                var dir = InputHelper.GetDirectionFromAxis(inputController.GetAxis("UI", "Movement", out unusedKeyThresholdNumerator, GameSettings.Instance.KeyThreshold, _keyThresholdTimer));
                CellPosition.ChangePositionByDir(dir, ref _x, ref _y);
                targetPosition = new CellPosition(_x, _y);

                PlayerInteractionSystem.ProcessCameraInput(inputController, _gameCamera);
            }
            else
            {
                _x = targetPosition.X;
                _y = targetPosition.Y;
            }

            // Confirm returns before the availability preview is computed. ProceedTarget does its
            // own validation, so a red preview does not stop an attempt.
            if (inputController.IsKeyDown("PrimaryCursorAction", null, false) || inputController.IsKeyDown("Confirm", "UI", false))
            {
                ProceedTarget(new CellPosition(_x, _y));
                return;
            }
            else if (inputController.IsKeyDown("SecondaryCursorAction", null, false) ||
                     inputController.IsKeyDown("Back", "UI", false) || inputController.IsKeyDown("Menu", "UI", false))
            {
                // Cancel hides this view and reopens the inventory screen, which also closes when
                // its background is clicked.
                UI.Hide<SelectPlaceableTarget>();
                UI.Chain<InventoryScreen>().Show(true).Invoke((v) =>
                    {
                        v.ConfigureTabs(null);
                    }).SetBackOnBackgroundClick(true);
                // The player's AnyActionProcessedFlag takes the isSpendTurn value passed to
                // Configure.
                _creatures.Player.AnyActionProcessedFlag = _isSpendTurn;
                return;
            }

            // The player turns to face the cursor cell on every call, whether or not the cell is
            // valid.
            _creatures.Player.ChangeDirection(targetPosition, true, true, false);
            // With _maxRange 2, a cell at distance 2 passes and one at distance 3 fails.
            _isAvailable = CellPosition.Distance(_creatures.Player.CreatureData.Position, targetPosition) <= _maxRange;

            // ScienceBarter items only need a valid corpse at the cell. Other devices need a seen
            // floor cell that is not a door and has no blocking object, creature or map entity,
            // plus a clear line from the player. ProceedTarget applies these same rules and also
            // rejects unexplored cells and the player's own cell, so the preview and the confirm
            // result must be changed together.
            if (_record.ItemClass == ItemClass.ScienceBarter)
            {
                _isAvailable = _isAvailable && IsCorpseValid(targetPosition);
            }
            else
            {
                var cell = _mapGrid.GetCell(targetPosition);

                _isAvailable =
                    _isAvailable &&
                    cell != null &&
                    cell.isSeen &&
                    cell.IsFloor &&
                    !cell.IsObjBlockPass &&
                    !cell.IsDoor &&
                    _creatures.GetCreature(targetPosition.X, targetPosition.Y) == null &&
                    _mapEntities.Get(targetPosition.X, targetPosition.Y) == null &&
                    HasClearPlacementLine(_creatures.Player.CreatureData.Position, targetPosition, _maxRange);
            }

            // _isAvailable affects only this colour choice.
            _view.DrawSingleCell(targetPosition.X, targetPosition.Y, _isAvailable ? SelectTargetView.BorderColor.PlaceableSelected : SelectTargetView.BorderColor.Red);
        }

        private void Awake()
        {
            // Started once per component, not per enable, so the timer keeps running across show
            // and hide.
            _keyThresholdTimer.Start();
        }

        /// <summary>
        /// Disables the UI event system while the view is active; OnDisable restores it. The cursor
        /// starts one step from the player in the direction the player is looking.
        /// </summary>
        private void OnEnable()
        {
            UI.EventSystem.enabled = false;

            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);

            _hintPanel.Initialize(Localization.Get("ui.label.placeobject"), false);

            InputController.Instance.InputModeChanged += OnInputModeChanged;
            // Called once at once so that the hints match the current mode before any mode change
            // happens.
            OnInputModeChanged(InputController.Instance.Mode);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;

            _hintPanel.RemoveAllActions();

            if (InputController.Instance != null)
            {
                InputController.Instance.InputModeChanged -= OnInputModeChanged;
            }
        }

        /// <summary>
        /// Rebuilds the hints so they name the same keys that Process accepts in each mode.
        /// </summary>
        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            _hintPanel.RemoveAllActions();

            if (inputMode == InputController.InputMode.KeyboardAndMouse)
            {
                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.PlaceObject");
                _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Cancel");
            }
            else
            {
                _hintPanel.AddAction("Confirm", "ui.tooltip.PlaceObject");
                _hintPanel.AddAction("Back", "ui.tooltip.Cancel");
            }
        }

        /// <summary>
        /// Process and ProceedTarget read _record and _maxRange, so this must run before the view
        /// is processed. ScienceBarter range is fixed at 1; other devices get 1 plus the summed
        /// IPlacementRange perk parameters, so perks summing to 2 give a range of 3.
        /// </summary>
        public void Configure(BasePickupItem item, bool isSpendTurn)
        {
            _item = item;
            _record = item.Record<PlaceableDeviceRecord>();
            _isSpendTurn = isSpendTurn;

            if (_record.ItemClass == ItemClass.ScienceBarter)
            {
                _maxRange = 1;
            }
            else
            {
                _maxRange = 1 + PerkSystem.GetPerkParameterSumInt(_creatures.Player.CreatureData, "IPlacementRange", WeaponClass.None, WeaponSubClass.None);
            }
        }

        /// <summary>
        /// Checks run in order: range, then a cell that exists, is explored, is seen and is not the
        /// player's own cell, then the device-specific rules. Every failure plays the EmptyAttack
        /// sound and leaves the view open for another try.
        /// </summary>
        private void ProceedTarget(CellPosition position)
        {
            _creatures.Player.ChangeDirection(position, true, true, false);

            if (CellPosition.Distance(_creatures.Player.CreatureData.Position, position) > _maxRange)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }

            var cell = _mapGrid.GetCell(position);

            if (cell == null || !cell.IsExplored || !cell.isSeen || position.Equals(_creatures.Player.CreatureData.Position))
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }

            // The floor and occupancy checks below are skipped; TryUseDefibrillator decides
            // validity itself.
            if (_record.ItemClass == ItemClass.ScienceBarter)
            {
                TryUseDefibrillator(cell);
                return;
            }

            if (cell.IsFloor &&
                !cell.IsObjBlockPass &&
                !cell.IsDoor &&
                _creatures.GetCreature(position.X, position.Y) == null &&
                _mapEntities.Get(position.X, position.Y) == null &&
                HasClearPlacementLine(_creatures.Player.CreatureData.Position, position, _maxRange))
            {
                TryPlaceObject(position);
                return;
            }

            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
        }

        /// <summary>
        /// Item classes not listed in the switch place nothing but still reach ConsumeItem and the
        /// end of the turn.
        /// </summary>
        private void TryPlaceObject(CellPosition position)
        {
            switch (_record.ItemClass)
            {
                case ItemClass.Mine:
                    var descriptor = _item.View<PlaceableDeviceDescriptor>();
                    SoundController.Instance.PlaySound(_creatures.Player.GetSoundContext(), descriptor.DeploySB);

                    var mine = MapEntityFactory.Instance.CreateMine(_item, position, 1.0f, true);
                    MapEntitiesSystem.SpawnEntity(_turnController, _mapEntities, _creatures, mine);
                    break;
                case ItemClass.Turret:
                case ItemClass.Cyborg:
                    // Turrets and cyborgs take the mercenary's turret damage multiplier and bonus
                    // health. For example, a monster with 50 maximum health and a bonus of 20 is
                    // reinitialised to 70. A bonus of 0 leaves the health untouched.
                    _creatures.Player.RaisePerkAction(PerkLevelUpActionType.PlaceTurret);
                    var monster = SpawnPlaceableMonster(position);

                    var healthPoints = _creatures.Player.Mercenary.CreatureData.GetTurretHealth();
                    monster.CreatureData.BaseOverallDmgMult = _creatures.Player.Mercenary.CreatureData.GetTurretDamageMult();

                    if (healthPoints != 0)
                    {
                        monster.CreatureData.Health.Reinitialize(monster.CreatureData.Health.MaxValue + healthPoints);
                    }

                    break;
                case ItemClass.QuasiOrgan:
                    SpawnPlaceableMonster(position);
                    break;
            }

            // The order is consume, end the turn, then hide.
            ConsumeItem();
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            UI.Hide<SelectPlaceableTarget>();
        }

        /// <summary>
        /// The HUD is refreshed because consuming the item changes what it shows.
        /// </summary>
        private void ConsumeItem()
        {
            ItemInteractionSystem.ConsumeItem(_item);
            UI.Get<DungeonHudScreen>().RefreshAllHud();
        }

        /// <summary>
        /// True when TakeValidCorpse returns a corpse for this record at the cell.
        /// </summary>
        private bool IsCorpseValid(CellPosition targetPosition)
        {
            return ItemInteractionSystem.TakeValidCorpse(_mapObstacles, _record, targetPosition) != null;
        }

        /// <summary>
        /// When UseResurrectKit returns false, only the EmptyAttack sound plays and the view stays
        /// open. On success the revived monster follows the player. Unlike TryPlaceObject, this
        /// path ends the turn before consuming the item, and then refreshes the inventory drag
        /// controller.
        /// </summary>
        private void TryUseDefibrillator(MapCell cell)
        {
            if (!ItemInteractionSystem.UseResurrectKit(_perkFactory, _difficulty, _turnController, _creatures, _raidMetadata, _mapObstacles, _item, _creatures.Player, cell, out var monster))
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }

            monster.Behaviour.StartFollowing(_creatures.Player);
            UI.Hide<InventoryScreen>();

            var descriptor = _item.View<PlaceableDeviceDescriptor>();
            SoundController.Instance.PlaySound(_creatures.Player.GetSoundContext(), descriptor.DeploySB);

            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            ItemInteractionSystem.ConsumeItem(_item);
            UI.Get<InventoryScreen>().DragControllerRefreshCallback();
            UI.Hide<SelectPlaceableTarget>();
        }

        /// <summary>
        /// Spawns the record's TargetObjectId mob at the cell. It plays the descriptor's deploy
        /// sound, or falls back to the DeployTurret UI sound when there is none. The mob then joins
        /// the player alliance, follows the player, and may shoot if it has a FollowTarget state.
        /// </summary>
        private Monster SpawnPlaceableMonster(CellPosition position)
        {
            var monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, _record.TargetObjectId, position, -1, true, -1, false, -1, -1, null, "", "", "", _creatures.Player);
            var descriptor = _item.View<PlaceableDeviceDescriptor>();
            if (descriptor.DeploySB != null)
            {
                SoundController.Instance.PlaySound(_creatures.Player.GetSoundContext(), descriptor.DeploySB);
            }
            else
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.DeployTurret);
            }

            monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            monster.Behaviour.StartFollowing(_creatures.Player);
            if (monster.Behaviour.TryGetState<FollowTarget>(out var followState))
            {
                followState.CanShoot = true;
            }
            return monster;
        }

        /// <summary>
        /// Fails beyond maxDistance or when the direct trajectory is empty. Otherwise each path
        /// entry except the last must be an existing floor cell with no blocking object. For a
        /// three-entry path, indices 0 and 1 are checked. The last entry is left to the caller's
        /// own cell checks.
        /// </summary>
        private bool HasClearPlacementLine(CellPosition from, CellPosition to, int maxDistance)
        {
            if (CellPosition.Distance(from, to) > maxDistance)
            {
                return false;
            }

            var trajectory = TrajectoryCalculator.CalculateDirectWay(_mapGrid, _tmpBallistic, from, to, 0.0f, maxDistance);
            var path = trajectory.Path;

            if (path.Count == 0)
            {
                return false;
            }

            for (var i = 0; i < path.Count - 1; i++)
            {
                var cellPosition = path[i];
                var cell = _mapGrid.GetCell(cellPosition);
                if (cell == null)
                {
                    return false;
                }

                if (!cell.IsFloor || cell.IsObjBlockPass)
                {
                    return false;
                }
            }

            return true;
        }

        [SerializeField]
        private HintPanel _hintPanel;
        private const int DISTANCE_THRESHOLD = 1;

        [Inject]
        private readonly GameCamera _gameCamera;
        [Inject]
        private readonly MapGrid _mapGrid;
        [Inject]
        private readonly MapRenderer _mapRenderer;
        [Inject]
        private readonly Creatures _creatures;
        [Inject]
        private readonly TurnController _turnController;
        [Inject]
        private readonly RaidMetadata _raidMetadata;
        [Inject]
        private readonly MapObstacles _mapObstacles;
        [Inject]
        private readonly MapEntities _mapEntities;
        [Inject]
        private readonly Difficulty _difficulty;
        [Inject]
        private readonly PerkFactory _perkFactory;
        [Inject]
        private readonly SelectTargetView _view;
        /// <summary>
        /// Passed to GetAxis to pace cursor steps from directional input.
        /// </summary>
        private readonly Timer _keyThresholdTimer = new Timer();

        private bool _isSpendTurn;
        private PlaceableDeviceRecord _record;
        private BasePickupItem _item;
        /// <summary>
        /// A single BallisticPath passed to every CalculateDirectWay call in HasClearPlacementLine.
        /// </summary>
        private readonly BallisticPath _tmpBallistic = new BallisticPath();
        private bool _isAvailable;
        /// <summary>
        /// Set only by Configure.
        /// </summary>
        private int _maxRange;
        /// <summary>
        /// The cursor cell used when a placement is confirmed. In non-mouse modes it persists
        /// between calls.
        /// </summary>
        private int _x;
        private int _y;
    }
}
