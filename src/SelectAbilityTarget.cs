/*
 * Runs the target-picking mode for the player's current ability, one Process call per frame. Each
 * call clears the previous frame's drawing and finds the target cell. In mouse mode that is the
 * cell under the cursor; in other modes it is a cell cursor in _x/_y stepped by the movement axis.
 * Confirm calls ProceedTarget and cancel hides the view. Otherwise the player turns toward the
 * cell and the cell is previewed as an explosion area or a single frame. Enabling and every input
 * mode change reset the cell cursor to the cell in front of the player.
 */
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class SelectAbilityTarget : MonoBehaviour, IProcessable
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

        /// <summary>
        /// In mouse mode these are overwritten from the cursor each frame; in other modes they
        /// persist and are stepped by the movement axis.
        /// </summary>
        private int _x;
        private int _y;

        /// <summary>
        /// Passed with the KeyThreshold setting to GetAxis; started once in Awake.
        /// </summary>
        private readonly Timer _keyThresholdTimer = new Timer();

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;

            // Cleared first so each frame shows only the current preview.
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
            // In non-mouse modes UseUltimate also confirms, alongside PrimaryCursorAction.
            if (input.IsKeyDown("PrimaryCursorAction")
                || (input.Mode != InputController.InputMode.KeyboardAndMouse && input.IsKeyDown("UseUltimate")))
            {
                ProceedTarget(cellUnderCursor);
            }
            else if (input.IsKeyDown("SecondaryCursorAction") || input.IsKeyDown("Back", "UI") || input.IsKeyDown("Menu", "UI"))
            {
                UI.Hide<SelectAbilityTarget>();
            }
            else
            {
                _creatures.Player.ChangeDirection(cellUnderCursor);

                var ability = _creatures.Player.Mercenary.CreatureData.CurrentAbility;
                // Abilities with a BExplosion parameter preview an area of IExplosionRadius cells
                // around the target; others frame only the target cell.
                if (ability.HasParameter("BExplosion"))
                {
                    var radius = ability.Get("IExplosionRadius").IntVal;
                    _view.ShowExplosionArea(cellUnderCursor, radius);
                }
                else
                {
                    _view.DrawSingleCell(cellUnderCursor.X, cellUnderCursor.Y, SelectTargetView.BorderColor.Selected);
                }
            }
        }

        private void Awake()
        {
            _keyThresholdTimer.Start();
        }

        private void OnEnable()
        {
            // The UI event system stays disabled while aiming and is re-enabled in OnDisable.
            UI.EventSystem.enabled = false;
            UI.Cursor.MakeAim();
            _hintPanel.Initialize(Localization.Get("ui.label.applyultimate"));
            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
            
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            // Called directly so the hint actions and cell cursor match the current mode without
            // waiting for a change event.
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
            UI.Cursor.MakeNormal();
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
                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.ApplyUltimate");
                _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Cancel");
            }
            else
            {
                _hintPanel.AddAction("UseUltimate", "ui.tooltip.ApplyUltimate");
                _hintPanel.AddAction("Back", "ui.tooltip.Cancel");
            }
            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
        }

        private void ProceedTarget(CellPosition cellPosition)
        {
            var cell = _mapGrid.GetCell(cellPosition);
            var player = _creatures.Player;
            // A null or unexplored cell, or the player's own cell, plays the empty-attack sound
            // and keeps targeting open.
            if (cell == null || !cell.IsExplored || cellPosition.Equals(player.CreatureData.Position))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            // The ability is activated first; the player then turns, the hand action is propagated
            // and the view closes.
            player.ActivateImplant(player.CreatureData.CurrentAbility, cellPosition);
            player.ChangeDirection(cellPosition);
            player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);

            UI.Hide<SelectAbilityTarget>();
        }
    }
}
