/*
 * Runs the target selection for the player's ultimate perk while that view is open. Each frame it
 * clears the previous overlays and updates a cursor cell, from the mouse or from directional
 * input. It then either confirms, cancels, or previews the area with the shared target view.
 * Opening the view sets the aim cursor, the hint panel and the cast effect, and closing it
 * restores them. Confirming a valid cell activates the perk, ends the player's turn and closes the
 * view.
 */
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class SelectUltimateTarget : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private HintPanel _hintPanel;

        [Inject]
        private readonly GameCamera _gameCamera;
        [Inject]
        private readonly MapGrid _mapGrid;
        [Inject]
        private readonly MapRenderer _mapRenderer;
        [Inject]
        private readonly Creatures _creatures;
        [Inject]
        private readonly SelectTargetView _view;

        /// <summary>
        /// Cursor cell for non-mouse input, moved one step per direction; it is reset to the cell
        /// in front of the player when the view opens and whenever the input mode changes.
        /// </summary>
        private int _x;
        private int _y;
        private readonly Timer _keyThresholdTimer = new Timer();

        public void Process(out bool interruptProcessing)
        {
            // Always set to true, so processing of whatever comes after this view is interrupted
            // every frame it is open.
            interruptProcessing = true;
            _view.FreeBorders();
            _view.FreeHitHints();
            _view.HideSingleCell();
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            var position = _mapRenderer.GetCellUnderCursor();
            if (inputController.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                // Without mouse input, the axis is converted to a direction that moves the stored
                // cursor by one cell. The timer and key threshold govern repeats while the input
                // is held.
                var dir = InputHelper.GetDirectionFromAxis(inputController.GetAxis("UI", "Movement", out var pressCount, SingletonMonoBehaviour<GameSettings>.Instance.KeyThreshold, _keyThresholdTimer));
                CellPosition.ChangePositionByDir(dir, ref _x, ref _y);
                position = new CellPosition(_x, _y);
                PlayerInteractionSystem.ProcessCameraInput(inputController, _gameCamera);
            }
            else
            {
                // With mouse input the cursor cell is mirrored into the stored cursor.
                _x = position.X;
                _y = position.Y;
            }

            // Confirming or cancelling returns before the preview is drawn, so nothing is left on
            // screen from this frame.
            if (inputController.IsKeyDown( "PrimaryCursorAction") || inputController.IsKeyDown( "UseUltimate"))
            {
                ProceedTarget(position);
                return;
            }
            if (inputController.IsKeyDown(  "SecondaryCursorAction") || inputController.IsKeyDown("Back", "UI") || inputController.IsKeyDown("Menu", "UI"))
            {
                UI.Hide<SelectUltimateTarget>();
                return;
            }

            _creatures.Player.ChangeDirection(position);
            var ultimate = _creatures.Player.Mercenary.CreatureData.UltimatePerk;

            // An ultimate with an explosion parameter previews its radius around the cursor; any
            // other shows only the selected cell.
            if (ultimate.HasParameter("BExplosion"))
            {
                var radius = ultimate.Get("IExplosionRadius").IntVal;
                
                _view.ShowExplosionArea(position, radius);
            }
            else
            {
                _view.DrawSingleCell(position.X, position.Y, SelectTargetView.BorderColor.Selected);
            }
        }

        /// <summary>
        /// The key-repeat timer is started before the first Process call uses it.
        /// </summary>
        private void Awake() => _keyThresholdTimer.Start();

        private void OnEnable()
        {
            UI.EventSystem.enabled = false;
            UI.Cursor.MakeAim();
            UI.Get<DungeonHudScreen>().MakeFadeUltimatePerk(true);
            _hintPanel.Initialize(Localization.Get("ui.label.applyultimate"), false);
            _creatures.Player.Creature3dView.UltimateCastEffectView.SetActive(true);
            _x = _creatures.Player.CreatureData.Position.X;
            _y = _creatures.Player.CreatureData.Position.Y;

            CellPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection, ref _x, ref _y);
            // Calling the handler directly once sets up the hint actions and cursor for the
            // current mode, not only after a later change.
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
            UI.Cursor.MakeNormal();
            UI.Get<DungeonHudScreen>().MakeFadeUltimatePerk(false);
            _creatures.Player.Creature3dView.UltimateCastEffectView.SetActive(false);
            // The input singleton may already be gone when the view is disabled, so unsubscribing
            // is guarded.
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
            // Off-grid cells, unexplored cells and the player's own cell are rejected with an
            // empty-attack sound, and the view stays open.
            if ( cell == null || !cell.IsExplored || cellPosition.Equals(_creatures.Player.CreatureData.Position))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            _creatures.Player.ActivateUltimatePerk(cellPosition);
            _creatures.Player.ChangeDirection(cellPosition);
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            PlayerInteractionSystem.EndPlayerTurn(_creatures);
            var hudScreen = UI.Get<DungeonHudScreen>();
            hudScreen.RefreshUltimatePerk();
            UI.Hide<SelectUltimateTarget>();
        }
    }
}
