/*
 * Runs a dungeon UI view that, in any input mode other than keyboard and mouse, lets the player
 * move a highlight across vest slots with the horizontal UI axis. The player then either queues a
 * use command for the highlighted slot or closes the view. OnEnable resets the selection to the
 * first slot, turns off the UI event system and the vest hotkey, and subscribes to input mode
 * changes. OnDisable undoes these. Process moves the zero-based index, which is shown and sent as
 * a one-based slot number.
 */
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class SelectVest : MonoBehaviour, IProcessable
    {
        [SerializeField] private HintPanel _hintPanel;

        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly PlayerCommandQueue _playerCommandQueue;

        private readonly Timer _keyThresholdTimer = new Timer();
        private int _selectedSlotIndex;

        public void Process(out bool interruptProcessing)
        {
            // Set before any early return, so every path through Process reports true.
            interruptProcessing = true;

            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            var inventory = _creatures.Player.CreatureData.Inventory;

            if (inputController.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                // Nothing happens here in this mode, because OnInputModeChanged hides the view
                // when keyboard and mouse becomes active.
                return;
            }

            // The timer started in Awake and the key threshold setting are handed to GetAxis with
            // the axis name.
            var axis = inputController.GetAxis("UI", "Movement", out _, SingletonMonoBehaviour<GameSettings>.Instance.KeyThreshold, _keyThresholdTimer);

            if (axis.x < 0)
            {
                _selectedSlotIndex--;
                // The clamp stops at the ends instead of wrapping: with capacity 4, pressing left
                // at index 0 gives -1, which is clamped back to 0.
                _selectedSlotIndex = Mathf.Clamp(_selectedSlotIndex, 0, inventory.VestStore.MaxCapacity - 1);
            }
            else if (axis.x > 0)
            {
                _selectedSlotIndex++;
                _selectedSlotIndex = Mathf.Clamp(_selectedSlotIndex, 0, inventory.VestStore.MaxCapacity - 1);
            }

            bool confirm = inputController.IsKeyDown("Confirm", "UI");
            bool cancel = inputController.IsKeyDown("Back", "UI") || inputController.IsKeyDown("Menu", "UI");
            // Confirm is tested before cancel, so if both are pressed in one frame the slot is
            // used.
            if (confirm)
            {
                // Index 0 becomes slot number 1.
                _playerCommandQueue.Add(new UseVestSlotCommand(_selectedSlotIndex + 1));
                UI.Hide<SelectVest>();
                return;
            }

            if (cancel)
            {
                UI.Hide<SelectVest>();
                return;
            }

            var vestPanel = UI.Get<DungeonHudScreen>().VestPanel;
            // The highlight is refreshed every frame that neither confirms nor cancels.
            vestPanel.SelectVestSlot(_selectedSlotIndex + 1, true);
        }

        private void Awake()
        {
            _keyThresholdTimer.Start();
        }

        private void OnEnable()
        {
            // Turned back on in OnDisable.
            UI.EventSystem.enabled = false;
            _selectedSlotIndex = 0;
            UI.Get<DungeonHudScreen>().VestPanel.SetActiveVestModeHotkey(false);
            
            _hintPanel.Initialize(Localization.Get("ui.label.select_vest_slot"));

            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            // The handler is called at once so the hints match the current mode, and the view
            // closes immediately if it opens under keyboard and mouse.
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            if (inputController != null)
            {
                inputController.InputModeChanged -= OnInputModeChanged;
            }

            var vestPanel = UI.Get<DungeonHudScreen>().VestPanel;
            vestPanel.SetActiveVestModeHotkey(true);
            // Clears the highlight on the last selected slot.
            vestPanel.SelectVestSlot(_selectedSlotIndex + 1, false);
        }

        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            // Clearing first keeps repeated mode changes from stacking duplicate hints.
            _hintPanel.RemoveAllActions();
            if (inputMode == InputController.InputMode.KeyboardAndMouse)
            {
                UI.Hide<SelectVest>();
            }
            else
            {
                var inventory = _creatures.Player.CreatureData.Inventory;
                // Clamped again, because the selection may exceed the inventory's current
                // capacity.
                _selectedSlotIndex = Mathf.Clamp(_selectedSlotIndex, 0, inventory.VestStore.MaxCapacity - 1);
                _hintPanel.AddAction("Confirm", "ui.tooltip.Confirm");
                _hintPanel.AddAction("Back", "ui.tooltip.Cancel");
            }
        }
    }
}
