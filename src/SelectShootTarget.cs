/*
 * Lets the player choose a cell or monster to shoot. Each Process call moves a cursor, by mouse or
 * directional axis, and handles input to queue a ShootCommand, cancel, or open an options command
 * for a seen creature. SlideLeft and SlideRight cycle through visible, living, non-allied monsters
 * sorted by distance. Otherwise it draws the trajectory obstacles and shoot borders when a ranged
 * weapon is equipped on a seen cell, highlights the monster under the cursor, and rebuilds the
 * hint panel when the targeted creature changes. _targetCandidates is a scratch list filled by
 * RefreshTargets, and _playerJoystickMonsterTarget holds the current target's UniqueId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class SelectShootTarget : MonoBehaviour, IProcessable
    {
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
            _view.FreeBorders();
            _view.FreeHitHints();
            _view.HideSingleCell();

            var inputController = InputController.Instance;
            CellPosition cursorPosition = _mapRenderer.GetCellUnderCursor();

            // Highlights are cleared on every call and re-applied below, only for the monster
            // under the cursor.
            foreach (var creature in _creatures.Monsters)
            {
                creature.Highlight(false, false);
            }

            // In non-mouse modes the cursor is kept in _x/_y and stepped by axis input; in mouse
            // mode _x/_y copy the hovered cell, so every command below reads _x/_y.
            if (inputController.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                int unusedKeyThresholdNumerator;
                var dir = InputHelper.GetDirectionFromAxis(inputController.GetAxis("UI", "Movement", out unusedKeyThresholdNumerator, GameSettings.Instance.KeyThreshold, _keyThresholdTimer));
                CellPosition.ChangePositionByDir(dir, ref _x, ref _y);
                cursorPosition = new CellPosition(_x, _y);

                PlayerInteractionSystem.ProcessCameraInput(inputController, _gameCamera);
            }
            else
            {
                _x = cursorPosition.X;
                _y = cursorPosition.Y;
            }

            // Only queues the shot at _x/_y and closes the view; PlayerCommandQueue carries it
            // out.
            if (inputController.IsKeyDown("Shoot", null, false) || inputController.IsKeyDown("PrimaryCursorAction", null, false))
            {
                _playerCommandQueue.Add(new ShootCommand(_x, _y));
                UI.Hide<SelectShootTarget>();
                return;
            }

            if (inputController.IsKeyDown("Back", "UI", false) || inputController.IsKeyDown("Menu", "UI", false))
            {
                UI.Hide<SelectShootTarget>();
                return;
            }

            // Cycling only moves _x/_y and returns; the new target is highlighted on the next
            // Process call, because this frame's drawing was already cleared.
            if (inputController.IsKeyDown("SlideLeft", "UI", false))
            {
                ChangeJoystickTarget(-1);
                return;
            }
            else if (inputController.IsKeyDown("SlideRight", "UI", false))
            {
                ChangeJoystickTarget(1);
                return;
            }

            // Options open only for a creature other than the player that is seen, or that is a
            // Monster revealed by sensors. In any other case the key is swallowed and nothing
            // happens.
            if (inputController.IsKeyDown("Inventory", null, false) || inputController.IsKeyDown("SecondaryCursorAction", null, false))
            {
                Creature targetMonster = _creatures.GetCreature(_x, _y);
                if (targetMonster != null && targetMonster != _creatures.Player && (targetMonster.IsSeenByPlayer || targetMonster is Monster { IsSensorRevealed: true }))
                {
                    ShowOptionsMonsterCommand command = new ShowOptionsMonsterCommand(targetMonster, true);
                    _playerCommandQueue.Add(command);
                    UI.Hide<SelectShootTarget>();
                    return;
                }
                return;
            }

            var cell = _mapGrid.GetCell(cursorPosition);
            var player = _creatures.Player;
            var monster = _creatures.GetMonster(cursorPosition.X, cursorPosition.Y);
            var weaponRecord = player.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
            var isRangedWeaponEquipped = player.CreatureData.Inventory.CurrentWeapon != null && weaponRecord != null && !weaponRecord.IsMelee;

            player.ChangeDirection(cursorPosition, true, true, false);

            // With a ranged weapon, a monster on an unseen cell is dropped, so it is neither
            // targeted nor highlighted. With a melee weapon or none, the monster is kept even on
            // unseen cells.
            if (cell != null && cell.isSeen && isRangedWeaponEquipped)
            {
                _view.HighlightObstaclesOnShootTrajectory(cursorPosition.X, cursorPosition.Y);
                _view.RefreshShootBorders(cursorPosition.X, cursorPosition.Y);
            }
            else if (isRangedWeaponEquipped)
            {
                monster = null;
            }

            // Empty cells get a white border when seen and red otherwise. The hint panel falls
            // back to the generic prompt only when a target id was set before this call.
            if (monster == null)
            {
                _view.DrawSingleCell(cursorPosition.X, cursorPosition.Y, cell != null && cell.isSeen ? SelectTargetView.BorderColor.White : SelectTargetView.BorderColor.Red);

                var prevMonsterTarget = _playerJoystickMonsterTarget;
                _playerJoystickMonsterTarget = -1;
                if (prevMonsterTarget != -1)
                {
                    _showedTooltipCreatureId = -1;
                    InitTooltip(null, false, false);
                }
            }
            else
            {
                // The tooltip is rebuilt only when the targeted UniqueId differs from the one last
                // shown, not on every call. Allies are highlighted with false as the second flag.
                SetTarget(monster);

                bool isAlly = monster.IsAlly(_creatures.Player);
                monster.Highlight(true, !isAlly);

                if (_showedTooltipCreatureId != _playerJoystickMonsterTarget)
                {
                    _showedTooltipCreatureId = _playerJoystickMonsterTarget;
                    InitTooltip(monster, true, isRangedWeaponEquipped);
                }
            }
        }

        private void Awake()
        {
            _keyThresholdTimer.Start();
        }

        /// <summary>
        /// Switches to the aim cursor and starts on the nearest candidate. With no candidates, it
        /// starts on the cell in front of the player and sets the target marker to -2. Unlike a
        /// mode change, this does not reset the cursor; the hints are rebuilt from the tooltip
        /// state stored by the last InitTooltip.
        /// </summary>
        private void OnEnable()
        {
            UI.EventSystem.enabled = false;
            UI.Cursor.MakeAim();
            _showedTooltipCreatureId = -1;

            RefreshTargets();
            if (_targetCandidates.Count > 0)
            {
                SetTarget(_targetCandidates[0]);
            }
            else
            {
                _playerJoystickMonsterTarget = -2;
                _x = _creatures.Player.CreatureData.Position.X;
                _y = _creatures.Player.CreatureData.Position.Y;
                CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
            }

            _targetCandidates.Clear();

            InputController.Instance.InputModeChanged += OnInputModeChanged;
            InitTooltip(_tooltipCreature, _tooltipInspect, _tooltipCanShoot);
        }

        /// <summary>
        /// Forces this view's background to transparent on every frame.
        /// </summary>
        private void Update()
        {
            UI.Chain<SelectShootTarget>().SetBackgroundColor(Colors.Transparent);
        }

        /// <summary>
        /// Restores the event system and the normal cursor and unhooks the mode handler. It also
        /// clears every monster highlight, checking for null references first.
        /// </summary>
        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
            UI.Cursor.MakeNormal();
            _hintPanel.RemoveAllActions();

            if (InputController.Instance != null)
            {
                InputController.Instance.InputModeChanged -= OnInputModeChanged;
            }

            if (_creatures != null)
            {
                foreach (var creature in _creatures.Monsters)
                {
                    creature.Highlight(false, false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the hints and moves the cursor back to the cell in front of the player; the
        /// stored target id is kept.
        /// </summary>
        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            InitTooltip(_tooltipCreature, _tooltipInspect, _tooltipCanShoot);

            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
        }

        /// <summary>
        /// The arguments are stored so that OnEnable and mode changes can rebuild the same hints.
        /// The Shoot hint appears only for a non-ally when canShoot is true. The previous and next
        /// hints need at least two candidates, counted by RefreshTargets, which also clears all
        /// highlights and leaves the list filled.
        /// </summary>
        private void InitTooltip(Creature creature, bool inspectMonster, bool canShoot)
        {
            _tooltipCreature = creature;
            _tooltipInspect = inspectMonster;
            _tooltipCanShoot = canShoot;


            bool isAlly = creature != null && creature.IsAlly(_creatures.Player);
            if (creature == null)
            {
                _hintPanel.Initialize(Localization.Get("ui.label.select_target"), false);
            }
            else
            {
                _hintPanel.Initialize(Localization.Get($"monster.{creature.CreatureData.LocalizationId}.name"), creature.CreatureData.IsQuestCreature);
            }

            _hintPanel.RemoveAllActions();
            RefreshTargets();
            if (!isAlly && canShoot)
            {
                _hintPanel.AddAction("Shoot", "ui.tooltip.Attack");
            }
            if (_targetCandidates.Count > 1)
            {
                _hintPanel.AddAction("SlideLeft", "ui.tooltip.PrevTarget");
                _hintPanel.AddAction("SlideRight", "ui.tooltip.NextTarget");
            }
            if (inspectMonster)
            {
                _hintPanel.AddAction("Inventory", "ui.tooltip.Info");
            }
            _hintPanel.AddAction("Back", "ui.tooltip.Cancel");
        }

        /// <summary>
        /// A missing, dead or unseen creature resets the id to -1 and gives null.
        /// </summary>
        private Creature GetJoystickTarget()
        {
            Creature target = _creatures.GetCreature(_playerJoystickMonsterTarget);
            if (target == null || target.CreatureData.Health.Dead || !target.IsSeenByPlayer)
            {
                target = null;
                _playerJoystickMonsterTarget = -1;
            }
            return target;
        }

        /// <summary>
        /// Points both the target id and the cursor at the creature's cell.
        /// </summary>
        private void SetTarget(Creature target)
        {
            _playerJoystickMonsterTarget = target.CreatureData.UniqueId;
            _x = target.CreatureData.Position.X;
            _y = target.CreatureData.Position.Y;
        }

        /// <summary>
        /// Keeps monsters that are seen by the player, alive and not allied with the player, sorted
        /// nearest first.
        /// </summary>
        private void RefreshTargets()
        {
            _targetCandidates.Clear();
            foreach (var monster in _creatures.Monsters)
            {
                monster.Highlight(false, false);
                if (!monster.IsSeenByPlayer)
                {
                    continue;
                }
                if (monster.CreatureData.Health.Dead)
                {
                    continue;
                }
                if (monster.IsAlly(_creatures.Player))
                {
                    continue;
                }
                _targetCandidates.Add(monster);
            }

            _targetCandidates.Sort(CompareTargets);
        }

        /// <summary>
        /// With no valid current target, or an allied one, it jumps to the nearest candidate.
        /// Otherwise it steps by dir and wraps around: with three candidates, index 0 and -1 gives
        /// 2, and index 2 and +1 gives 0. A current target missing from the list leaves the
        /// selection unchanged. The list is always cleared afterwards.
        /// </summary>
        private void ChangeJoystickTarget(int dir)
        {
            var lastTarget = GetJoystickTarget();
            RefreshTargets();

            if (lastTarget == null || lastTarget.IsAlly(_creatures.Player))
            {
                if (_targetCandidates.Count > 0)
                {
                    SetTarget(_targetCandidates[0]);
                }
                _targetCandidates.Clear();
                return;
            }

            var idxPos = _targetCandidates.IndexOf(lastTarget);
            if (idxPos != -1)
            {
                idxPos += dir;

                if (idxPos < 0)
                {
                    idxPos = _targetCandidates.Count - 1;
                }
                else if (idxPos >= _targetCandidates.Count)
                {
                    idxPos = 0;
                }

                SetTarget(_targetCandidates[idxPos]);
            }
            _targetCandidates.Clear();
        }


        /// <summary>
        /// Sorts by ascending distance to the player. List.Sort is not stable, so monsters at equal
        /// distance have no fixed order.
        /// </summary>
        private int CompareTargets(Creature a, Creature b)
        {
            var posPlayer = _creatures.Player.CreatureData.Position;
            var distA = CellPosition.Distance(a.CreatureData.Position, posPlayer);
            var distB = CellPosition.Distance(b.CreatureData.Position, posPlayer);
            return distA.CompareTo(distB);
        }

        [SerializeField]
        private HintPanel _hintPanel;

        [Inject]
        private readonly GameCamera _gameCamera;
        [Inject]
        private readonly Creatures _creatures;
        [Inject]
        private readonly MapRenderer _mapRenderer;
        [Inject]
        private readonly PlayerCommandQueue _playerCommandQueue;
        [Inject]
        private readonly MapGrid _mapGrid;
        [Inject]
        private readonly SelectTargetView _view;
        private int _x;
        private int _y;

        private readonly List<Creature> _targetCandidates = new List<Creature>();
        private readonly Timer _keyThresholdTimer = new Timer();
        /// <summary>
        /// -1 means no target.
        /// </summary>
        private int _playerJoystickMonsterTarget = -1;
        /// <summary>
        /// The id whose tooltip is currently shown; it stops Process from rebuilding the hints on
        /// every call.
        /// </summary>
        private int _showedTooltipCreatureId = -1;
        /// <summary>
        /// The last InitTooltip arguments, replayed by OnEnable and OnInputModeChanged.
        /// </summary>
        private Creature _tooltipCreature;
        private bool _tooltipInspect;
        private bool _tooltipCanShoot;
    }
}
